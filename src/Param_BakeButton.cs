/*
 * A canvas button parameter that, when its solution expires, tells every bake component attribute
 * in the Grasshopper document to activate. Its boolean value is kept as both persistent and
 * volatile data through the Data property. A true Data value is a one-shot trigger that is cleared
 * after use, while ButtonPressed triggers on every expiry for as long as it stays true. Only one
 * instance per document is kept: a second copy shows a message and removes itself. It draws
 * through EF_ButtonObjectAttributes.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Rhino.FileIO;

namespace Selreto
{
    public class Param_BakeButton : GH_PersistentParam<GH_Boolean>, IGH_InstanceGuidDependent
    {
        private int _limit = 20;
        List<Component.Attributes.BakeAtt> allBakeComps = new List<Component.Attributes.BakeAtt>();
        #region Properties

        // This region overrides the typical component layout
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.Param_BakeButton;
            }
        }

        // GUID for uniquely identifying this parameter
        public override Guid ComponentGuid
        {
            get { return new Guid("{A6528B8F-F5BF-422F-8ACD-99D4C3E83C48}"); }
        }
        #endregion

        // Defines description strings as well as the parameter category and subcategory
        public Param_BakeButton()
          : base(new GH_InstanceDescription("Bake All Selreto (R6)", "Bake All (R6)", "Bake all Selreto objects with this button", "Selreto (R6)", "08 Params"))
        {
            // Both flags start false, so placing the button does not trigger a bake.
            ButtonPressed = false;
            Data = false;
            // The component handles its own expiry, so each recompute of this parameter runs the
            // activation logic below.
            SolutionExpired += Param_BakeButton_SolutionExpired;


        }

        public bool ButtonPressed { get; set; }

        public bool Data
        {
            get
            {
                // Reads the first stored value, counting null items, and casts it to bool; with no
                // stored data the value is false.
                if (PersistentData != null && PersistentData.DataCount > 0)
                {
                    bool p;
                    var data = PersistentData.AllData(true).FirstOrDefault();

                    data.CastTo<bool>(out p);
                    return p;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                // Replaces any stored value with a single boolean, and mirrors it into volatile
                // data at path {0}, index 0. This lets downstream objects see the new value
                // without waiting for a solve to copy persistent data.
                if (PersistentData != null)
                {
                    this.PersistentData.ClearData();
                    this.PersistentData.Append(new GH_Boolean(value));

                    this.VolatileData.ClearData();
                    this.AddVolatileData(new GH_Path(0), 0, new GH_Boolean(value));
                }
            }
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Boolean> values)
        {
            // Reports success without changing the value, so menu set commands leave the button
            // state as it is.
            return Grasshopper.Kernel.GH_GetterResult.success;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Boolean value)
        {
            return Grasshopper.Kernel.GH_GetterResult.success;
        }

        /// <summary>
        /// Collects all bake component attributes in the current document.
        /// </summary>
        public void FindAllBakeComp()
        {
            var doc = this.OnPingDocument();
            // Stores the list in the field; the expiry handler builds its own fresh list instead
            // of using this one.
            this.allBakeComps = doc.Objects.OfType<Component.Attributes.BakeAtt>().ToList();
        }

        private void Param_BakeButton_SolutionExpired(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e)
        {
            var doc = this.OnPingDocument();
            if (doc == null) return;

            // The list is rebuilt on every expiry, so bake components added after the button also
            // receive the activation.
            List<Component.Attributes.BakeAtt> allBakeComps = doc.Objects.OfType<Component.Attributes.BakeAtt>().ToList();

            try
            {
                if (ButtonPressed)
                {

                    foreach (var item in allBakeComps)
                    {
                        item.ExternalActivate = true;
                    }
                }
                else if (!ButtonPressed && Data)
                {

                    foreach (var item in allBakeComps)
                    {
                        item.ExternalActivate = true;
                    }
                    Data = false;
                }

            }
            catch (Exception)
            {
                foreach (var item in allBakeComps)
                {
                    item.ExternalActivate = false;
                }
                ButtonPressed = false;

                throw new SelretoException("Somehow this button cannot complete the task");
            }
        }

        public override void AddedToDocument(GH_Document document)
        {
            var doc = this.OnPingDocument();
            // Any other object with this component GUID means a button already exists. This copy
            // is removed and returns before base.AddedToDocument and FindAllBakeComp run.
            foreach (var item in doc.Objects)
            {
                if (item.ComponentGuid == this.ComponentGuid)
                {
                    if (item.InstanceGuid != this.InstanceGuid)
                    {
                        MessageBox.Show("Only one bake all component is allowed on the canvas. Removing the excessive component.");
                        doc.RemoveObject(this, false);

                        return;
                    }
                }
            }
            FindAllBakeComp();
            base.AddedToDocument(document);
        }

        /// <summary>
        /// Runs when instance GUIDs are remapped, as on copy and paste. It repeats the one-button
        /// check against the active canvas document.
        /// </summary>
        public void InstanceGuidsChanged(SortedDictionary<Guid, Guid> map)
        {
            var doc = Grasshopper.Instances.ActiveCanvas.Document;
            foreach (var item in doc.Objects)
            {

                if (item.ComponentGuid == this.ComponentGuid)
                {
                    if (item.InstanceGuid != this.InstanceGuid)
                    {
                        MessageBox.Show("Only one bake all component is allowed on the canvas. Removing the excessive component.");
                        doc.RemoveObject(this, false);

                        return;
                    }
                }
            }
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            base.RemovedFromDocument(document);
        }

        /// <summary>
        /// Create a new object-level attributes for this parameter. Override this method to provide your own.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new EF_ButtonObjectAttributes(this);
        }
    }
}
