using Selreto.Properties;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Selreto.Component.Attributes
{
    /// <summary>
    /// Wraps the attributes of an input object in a SelretoAttributes2. The layer text follows the
    /// "readFullPath" setting, which is toggled from the context menu.
    /// </summary>
    public class Component_GetObjAtt : EF_Component
    {
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        public override void ExpireSolution(bool recompute)
        {
            base.ExpireSolution(recompute);
        }

        private void readFullPath(Object sender, EventArgs e)
        {
            // The setting is stored before the expire, so the recompute uses the new value.
            SetValue("readFullPath", !GetValue("readFullPath", false));
            ExpireSolution(true);
        }
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            ToolStripMenuItem u = Menu_AppendItem(menu, "Read full layer path", readFullPath, true, GetValue("readFullPath", false));
            u.ToolTipText = "When checked, the full layer path will be returned";
        }

        /// <summary>
        /// When full layer paths are on, "Full Path" is shown under the component.
        /// </summary>
        protected override void ValuesChanged()
        {
            bool b = GetValue("readFullPath", false);

            if (b == true)
            {
                Message = "Full Path";
            }
            else
            {
                Message = "";
            }
        }
        private void ComponentUpdate(object sender, EventArgs e)
        {
            ExpireSolution(true);
            Instances.RedrawAll();
        }
        /// <summary>
        /// Initializes a new instance of the Get Attributes component.
        /// </summary>
        public Component_GetObjAtt()
            : base("Get Selreto Attributes (R6)", "GetAtt (R6)",
                "Extract all Selreto attributes from an object",
                 "Selreto (R6)", "03 Attributes")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry to evaluate", GH_ParamAccess.item);
        }

        /// Registers all the output parameters for this component.
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Attributes", "A", "Selreto object attributes");
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input
            IGH_GeometricGoo geoObject = null;
            if (!DA.GetData(0, ref geoObject)) { return; }
            if (geoObject == null) { return; }

            // Input without readable object attributes gives no output.
            ObjectAttributes att = FrontUTFunctions.GetObjAttFromGoo(geoObject);
            if (att == null) { return; }

            SelretoAttributes2 outAtt = new SelretoAttributes2();
            outAtt.ShallowCopyFromAttributes(att);

            // The layer text is only set when the attributes point to a document layer. This
            // relies on the copy above having filled outAtt.Layer in that case.
            if (outAtt.Attributes.LayerIndex != -1)
            {
                bool useFullPath = GetValue("readFullPath", false);
                outAtt.Layer.isFullName = useFullPath;
                // With full path on, TrimmedName is the full layer path, for example
                // "Parent::Child". Otherwise it is just "Child".
                if (useFullPath == true)
                {
                    outAtt.Layer.TrimmedName = outAtt.Layer.Value.FullPath;
                    outAtt.Layer.isFullName = true;
                }
                else
                {
                    outAtt.Layer.TrimmedName = outAtt.Layer.Value.Name;
                    outAtt.Layer.isFullName = false;
                }
            }

            DA.SetData(0, outAtt);
        }



        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.Selreto_GetEfAtt; }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{7ef341f1-de2a-43ef-8fda-c7fcf8a40feb}"); }
        }
    }
}
