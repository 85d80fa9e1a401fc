using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Documentation;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Special;

using Microsoft.VisualBasic;
using Selreto.Properties;

namespace Selreto.Component.Attributes
{
    /// <summary>
    /// Collects objects from the whole active document, not from an input list. The search is set
    /// by an ObjectEnumeratorSettings built from the boolean inputs.
    /// </summary>
    public class Component_Filter_Setting : EF_Component
    {
        /// <summary>
        /// Collects the document objects that match the given object settings
        /// </summary>
        public Component_Filter_Setting()
            : base("Filter By Setting (R6)", "FilterSetting (R6)", "Filter Objects by Setting", "Selreto (R6)", "03 Attributes")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Hidden exposure keeps the component off the toolbar. Files that already contain
                // it still load.
                return (GH_Exposure.hidden);
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("ActiveObjects", "Active", "Description", GH_ParamAccess.item);
            pManager.AddBooleanParameter("HiddenObjects", "Hidden", "Description", GH_ParamAccess.item);
            pManager.AddBooleanParameter("ReferenceObjects", "Reference", "Description", GH_ParamAccess.item);
            pManager.AddBooleanParameter("LockedObjects", "Locked", "Description", GH_ParamAccess.item);
            pManager.AddBooleanParameter("NormalObjects", "Normal", "Description", GH_ParamAccess.item);
            pManager.AddBooleanParameter("VisibleFilter", "Visible", "Description", GH_ParamAccess.item);

            // Every input is optional, so any combination of settings can be left to the
            // enumerator's own defaults.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry of passed object", GH_ParamAccess.list);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {


            //Filter Settings Code goes here.
            //Rhino Common 6 change: We will use ObjectEnumeratorSettings to create the list
            //The ObjectEnumeratorSettings will actually dictate the search functionality

            //Now, our interface is mapped in a much simpler fashion.
            //RhinoCommon Should: 
            //ActiveObjects = ObjectEnumeratorSettings.ActiveObjects 
            //HiddenObjects = ObjectEnumeratorSettings.HiddenObjects
            //ReferenceObjects= ObjectEnumeratorSettings.ReferenceObjects
            //LockedObjects = ObjectEnumeratorSettings.LockedObjects
            //NormalObjects: New Feature!
            //VisibleFilter = ObjectEnumeratorSettings.VisibleFilter
            ObjectEnumeratorSettings searcher = new ObjectEnumeratorSettings();


            // These false values are only placeholders. A setting is assigned only when its input
            // supplies data, so unconnected inputs keep the ObjectEnumeratorSettings defaults.
            Boolean activeObjects = false;
            Boolean hiddenObjects = false;
            Boolean referenceObjects = false;
            Boolean lockedObjects = false;
            Boolean normalObjects = false;
            Boolean visibleFilter = false;

            //Active
            if (DA.GetData("ActiveObjects", ref activeObjects))
                searcher.ActiveObjects = activeObjects;

            //Hidden
            if (DA.GetData("HiddenObjects", ref hiddenObjects))
                searcher.HiddenObjects = hiddenObjects;

            if (DA.GetData("ReferenceObjects", ref referenceObjects))
                searcher.ReferenceObjects = referenceObjects;

            if (DA.GetData("LockedObjects", ref lockedObjects))
                searcher.LockedObjects = lockedObjects;

            if (DA.GetData("NormalObjects", ref normalObjects))
                searcher.NormalObjects = normalObjects;

            if (DA.GetData("VisibleFilter", ref visibleFilter))
                searcher.VisibleFilter = visibleFilter;

            // The full document is searched on every solve. The output follows the order of the
            // returned array.
            RhinoObject[] searchObjs = RhinoDoc.ActiveDoc.Objects.FindByFilter(searcher);


            List<IGH_GeometricGoo> goos = new List<IGH_GeometricGoo>();


            foreach (RhinoObject obj in searchObjs)
            {
                // Each found object is turned into goo through its id, giving one output item per
                // object.
                goos.Add(EF_GH_Convert.IDToGoo(obj.Id));


            }

            DA.SetDataList(0, goos);

            return;

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.Selreto_FilterType;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{36571371-77FA-47A7-9420-0CA274A2BDDD}"); }
        }
    }
}
