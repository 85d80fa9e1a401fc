/*
 * Lists the IDs of Rhino objects in the active document whose stored object colour equals the
 * given colour. It reads a colour and an optional Update flag and writes a list of GUIDs. Each
 * solve enumerates the objects again, taking in hidden objects and objects from reference
 * (worksession) files, and keeps no state between solves.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Grasshopper;
using System.Windows.Forms;
using System.Drawing;
using Grasshopper.Kernel.Data;

namespace Selreto.Obsolete
{

    public class RefColor_OBSOLETE : GH_Component
    {
        public RefColor_OBSOLETE()
          : base("Reference by Color [OBSOLETE]", "RefCol", "Reference Rhino Objects by Color. Also from worksessions", "Selreto", "Attributes")
        {
        }

        /// <summary>
        /// Hidden exposure keeps the component off the toolbar while definitions that already
        /// contain it still load and run.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddColourParameter("Color", "C", "Object color to reference", GH_ParamAccess.item);
            // While Update is true, the solve returns without setting the output, so ID stays
            // empty. The default false lets matching run when nothing is connected.
            pManager.AddBooleanParameter("Update", "U", "Update component", GH_ParamAccess.item, false);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Guid", "ID", "ID's of referenced objects", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            RhinoDoc rd = RhinoDoc.ActiveDoc;

            System.Drawing.Color referencedColor = System.Drawing.Color.Empty;
            // With no colour on the input the whole solve is skipped and ID stays empty.
            if (!DA.GetData(0, ref referencedColor)) return;

            bool r_update = false;
            DA.GetData(1, ref r_update);

            if (r_update == false)

            {

                List<Guid> IDlist = new List<Guid>();

                ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
                // On top of the settings' defaults, objects from reference files and hidden
                // objects are enumerated too.
                settings.ReferenceObjects = true;
                settings.HiddenObjects = true;

                RhinoObject[] objs = rd.Objects.FindByFilter(settings);

                if (objs != null)
                {

                    foreach (RhinoObject obj in objs)
                    {
                        ObjectAttributes att = obj.Attributes;
                        // This is the colour stored in the attributes. It is read whatever the
                        // object's colour source is, so an object displayed by layer colour is
                        // still matched on its own stored value.
                        System.Drawing.Color c = att.ObjectColor;

                        // Color.Equals compares the ARGB value together with the colour's name and
                        // known-colour state, so alpha counts as well as the red, green and blue
                        // channels.
                        if (c.Equals(referencedColor))
                        {
                            IDlist.Add(obj.Id);
                        }
                    }
                }

                DA.SetDataList(0, IDlist);
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.RefColor;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component in saved definitions by this GUID, so changing
            // it stops existing files from finding it.
            get { return new Guid("{63328b13-53d5-4903-9761-7369806592ca}"); }
        }
    }
}
