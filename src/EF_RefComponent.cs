/*
 * Serves as a base for components that reference objects in the active Rhino document and re-solve
 * when those objects change. While the component sits in a document unlocked, it listens for Rhino
 * object add, delete, undelete and attribute-change events, and for a Rhino file finishing
 * opening. When a relevant object changes, auto update is on and the component is not already
 * expired, the component is marked expired and a solution is scheduled 50 ms later, whose callback
 * calls ExpireSolution. After each solve, m_expired is cleared and m_idCache is refilled from the
 * reference IDs in the first output, and later events are matched against that cache. Menu toggles
 * stored as component values control auto update and the object enumeration filter.
 */
using Selreto.Properties;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Rhino.Render;
using Grasshopper.Kernel.Types;

namespace Selreto
{
    public abstract class EF_RefComponent : EF_Component
    {
        #region fields
        protected List<Guid> refIds = new List<Guid>();
        /// <summary>
        /// True from construction until a solve finishes. While it is true, Rhino events schedule
        /// nothing, so a burst of changes yields a single pending solution.
        /// </summary>
        protected bool m_expired;
        protected ObjectType m_typeFilter;
        protected string m_layerFilter;
        protected string m_nameFilter = "*";
        /// <summary>
        /// Reference IDs of the last output. An event touching any of these objects counts as
        /// relevant.
        /// </summary>
        protected List<Guid> m_idCache = new List<Guid>();
        /// <summary>
        /// Auto update starts disabled. While no "DisableAutoUpdate" value is stored, the event
        /// handlers return at once and only manual updates re-solve.
        /// </summary>
        protected bool defaultDisableAutoUpdate = true;
        #endregion

        public EF_RefComponent(string name, string nickname, string description, string category, string subCategory) : base(name, nickname, description, category, subCategory)
        {
            m_layerFilter = "*";
            m_nameFilter = "*";
            m_typeFilter = ObjectType.None;
            m_expired = true;
            m_idCache = new List<Guid>();
        }

        protected abstract override void RegisterInputParams(GH_InputParamManager pManager);

        protected abstract override void RegisterOutputParams(GH_OutputParamManager pManager);

        protected abstract override void SolveInstance(IGH_DataAccess DA);

        public abstract override Guid ComponentGuid { get; }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // A locked component drops its handlers so Rhino edits cannot schedule solutions; an
            // unlocked one subscribes again.
            if (Locked)
            {
                RemoveHandlers();
            }
            else
            {
                AddHandlers();
            }
        }

        private void RhinoDoc_CloseDocument(Object sender, DocumentEventArgs e)
        {
            OnPingDocument().ScheduleSolution(100);
        }

        private void RhinoDoc_EndOpenDocument(Object sender, DocumentOpenEventArgs e)
        {
            // After a Rhino file opens, the whole Grasshopper document is scheduled to solve 100
            // ms later.
            OnPingDocument().ScheduleSolution(100);
        }

        /// <summary>
        /// Left empty, so this component adds no Rhino object IDs to the table.
        /// </summary>
        public override void RegisterRemoteIDs(Grasshopper.Kernel.GH_GuidTable table)
        {
        }

        private void OnObjectAdded(System.Object sender, RhinoObjectEventArgs e)
        {
            if (GetValue("DisableAutoUpdate", defaultDisableAutoUpdate)) return; 
            if (!m_expired)
            {
                ExpireIfRelevant(e.TheObject);
            }
        }

        private void OnObjectAttributesChanged(Object sender, RhinoModifyObjectAttributesEventArgs e)
        {
            if (GetValue("DisableAutoUpdate", defaultDisableAutoUpdate)) return;
            if (!m_expired)
            {
                // Both the new and the old attributes are tested, so a change that makes an object
                // relevant, or stops it being relevant, triggers an update either way.
                ExpireIfRelevant(e.NewAttributes);
                ExpireIfRelevant(e.OldAttributes);
            }
        }

        private void RhinoDoc_DeleteRhinoObject(Object sender, RhinoObjectEventArgs e)
        {
            if (GetValue("DisableAutoUpdate", defaultDisableAutoUpdate)) return;
            if (!m_expired)
            {
                ExpireIfRelevant(e.TheObject);
            }
        }

        private void RhinoDoc_UndeleteRhinoObject(Object sender, RhinoObjectEventArgs e)
        {
            if (GetValue("DisableAutoUpdate", defaultDisableAutoUpdate)) return;
            if (!m_expired)
            {
                ExpireIfRelevant(e.TheObject);
            }
        }

        private void ExpireIfRelevant(RhinoObject rhinoObject)
        {
            if (IsRelevantObject(rhinoObject))
            {
                if (!m_expired)
                {
                    // The flag is set before scheduling, so further events arriving before the
                    // solve skip this branch and add no second callback.
                    m_expired = true;
                    //update scheduleSolution for real time updating
                    OnPingDocument().ScheduleSolution(50, UpdateCallBack);
                }
            }
        }

        private void ExpireIfRelevant(ObjectAttributes att)
        {
            if (IsRelevantObject(att))
            {
                if (!m_expired)
                {
                    m_expired = true;
                    //update scheduleSolution for real time updating
                    OnPingDocument().ScheduleSolution(50, UpdateCallBack);
                }
            }
        }

        /// <summary>
        /// Runs as the scheduled callback. It expires without recomputing because the scheduled
        /// solution performs the solve itself.
        /// </summary>
        public void UpdateCallBack(GH_Document doc)
        {
            ExpireSolution(false);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            RemoveHandlers();
        }

        private void AddHandlers()
        {
            // Removing first keeps a repeated AddHandlers call from subscribing each handler
            // twice. Removing a handler that was never added does nothing.
            RemoveHandlers();
            RhinoDoc.AddRhinoObject += OnObjectAdded;
            RhinoDoc.DeleteRhinoObject += RhinoDoc_DeleteRhinoObject;
            RhinoDoc.ModifyObjectAttributes += OnObjectAttributesChanged;
            RhinoDoc.UndeleteRhinoObject += RhinoDoc_UndeleteRhinoObject;

            RhinoDoc.EndOpenDocument += RhinoDoc_EndOpenDocument;

        }

        private void RemoveHandlers()
        {
            RhinoDoc.AddRhinoObject -= OnObjectAdded;
            RhinoDoc.ModifyObjectAttributes -= OnObjectAttributesChanged;
            RhinoDoc.DeleteRhinoObject -= RhinoDoc_DeleteRhinoObject;
            RhinoDoc.UndeleteRhinoObject -= RhinoDoc_UndeleteRhinoObject;
            RhinoDoc.EndOpenDocument -= RhinoDoc_EndOpenDocument;
        }

        public override void ExpireSolution(bool recompute)
        {
            // Every expiry, including ones from menus or from Grasshopper itself, sets the flag.
            // Events during the pending solve are therefore ignored until AfterSolveInstance
            // clears it.
            m_expired = true;
            base.ExpireSolution(recompute);
        }

        protected bool IsRelevantObject(RhinoObject obj)
        {
            //if the doc ID for 'do not trigger update' is TRUE
            string userString = obj.Attributes.GetUserString("Do_Not_Trigger_Update");
            // Objects tagged with the user string "Do_Not_Trigger_Update" set to "True" never
            // trigger an update, even when their ID is cached.
            if (userString == "True") return false;

            if (m_idCache.Contains(obj.Id)) return true;
            // Otherwise the attribute test decides. The base version returns false, so unless a
            // subclass overrides it, only cached IDs trigger updates.
            return IsRelevantObject(obj.Attributes);
        }

        protected virtual bool IsRelevantObject(ObjectAttributes att)
        {
            return false;
        }

        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();
            m_expired = false;
            m_idCache.Clear();
            // Output 0 must hold IGH_GeometricGoo items. AllData(true) skips nulls, and each
            // remaining item's ReferenceID is cached for event matching.
            var data = Params.Output[0].VolatileData;

            foreach (IGH_GeometricGoo goo in data.AllData(true))
            {
                m_idCache.Add(goo.ReferenceID);
            }
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }

        #region menu
        protected void onOnlyVisible(Object sender, EventArgs e)
        {
            // Each toggle flips the stored value, which defaults to false, and re-solves so the
            // new filter applies at once.
            SetValue("OnlyVisible", !GetValue("OnlyVisible", false));
            ExpireSolution(true);
        }

        protected void onOnlyReferenced(Object sender, EventArgs e)
        {
            SetValue("OnlyReferenced", !GetValue("OnlyReferenced", false));
            ExpireSolution(true);
        }

        protected void onDisableAutoUpdate(Object sender, EventArgs e)
        {
            // Flips the auto update flag using the same default the event handlers read, so the
            // checkbox and the handlers agree.
            SetValue("DisableAutoUpdate", !GetValue("DisableAutoUpdate", defaultDisableAutoUpdate));
            ExpireSolution(true);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            ToolStripMenuItem refreshComponent_Item = Grasshopper.Kernel.GH_DocumentObject.Menu_AppendItem(menu, "Update Component", new EventHandler(this.ComponentUpdate));
            refreshComponent_Item.ToolTipText = "Update component when the Rhino context has changed and you wish to re-reference the appropriate objects";

            Grasshopper.Kernel.GH_DocumentObject.Menu_AppendItem(menu, "Only visible objects", onOnlyVisible, true, GetValue("OnlyVisible", false)).ToolTipText= "When checked, OnlyVisible objects will be referenced";
            ToolStripMenuItem itemOnlyReferenced = Grasshopper.Kernel.GH_DocumentObject.Menu_AppendItem(menu, "Only referenced objects", onOnlyReferenced, true, GetValue("OnlyReferenced", false));
            itemOnlyReferenced.ToolTipText= "When checked, only objects from worksession files will be referenced";

            ToolStripMenuItem itemDisableAutoUpdate = Grasshopper.Kernel.GH_DocumentObject.Menu_AppendItem(menu, "Disable auto update referenced objects", onDisableAutoUpdate, true, GetValue("DisableAutoUpdate", defaultDisableAutoUpdate));
            itemDisableAutoUpdate.ToolTipText = "When checked, Auto update will be disabled. Press update button to activate manual update.";
        }

        protected virtual void ComponentUpdate(object sender, EventArgs e)
        {
            ExpireSolution(true);
            Grasshopper.Instances.RedrawAll();
        }

        /// <summary>
        /// Expires without recomputing, then schedules a document solve in 100 ms and redraws the
        /// canvas.
        /// </summary>
        public void ExternalUpdateCallBack(GH_Document doc)
        {
            ExpireSolution(false);
            doc.ScheduleSolution(100);
            Grasshopper.Instances.RedrawAll();
        }
        #endregion

        protected ObjectEnumeratorSettings FilterSettings
        {
            get
            {
                // For example, with OnlyReferenced checked and OnlyVisible unchecked,
                // ActiveObjects is false while HiddenObjects and ReferenceObjects are true. Only
                // worksession reference objects are then enumerated, hidden ones included. Lights
                // are always included.
                return new ObjectEnumeratorSettings()
                {
                    ActiveObjects = !GetValue("OnlyReferenced", false),
                    VisibleFilter = GetValue("OnlyVisible", false),
                    HiddenObjects = !GetValue("OnlyVisible", false),
                    ReferenceObjects = true,
                    IncludeLights = true,
                };
            }
        }

        protected List<GH_ValueListItem> GetLayerList()
        {
            List<GH_ValueListItem> layerItems = new List<GH_ValueListItem>();

            LayerTable layers = RhinoDoc.ActiveDoc.Layers;
            // Layer filtering mirrors FilterSettings: OnlyReferenced keeps only reference layers,
            // and OnlyVisible keeps only visible layers.
            bool skipInactive = !FilterSettings.ActiveObjects;
            bool skipHidden = !FilterSettings.HiddenObjects;

            foreach (var layer in layers)
            {
                // A layer whose checks or item creation throw is left out, and the loop continues
                // with the next layer.
                try
                {
                    if (skipInactive && !layer.IsReference) continue;
                    if (skipHidden && !layer.IsVisible) continue;
                    if (layer.IsDeleted) continue;

                    string itemName = layer.FullPath;
                    // The expression is the full path wrapped in double quotes. For example, the
                    // path Walls::Ext gives the name Walls::Ext and the expression "Walls::Ext",
                    // quotes included.
                    string itemExpression = "\"" + itemName + "\"";
                    GH_ValueListItem listItem = new GH_ValueListItem(itemName, itemExpression);
                    layerItems.Add(listItem);

                }
                catch { }
            }

            // Items are returned sorted by full layer path.
            return layerItems.OrderBy(x => x.Name).ToList();

        }
    }
}
