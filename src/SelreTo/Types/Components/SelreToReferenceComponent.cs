/*
 * An abstract Grasshopper component base that references Rhino objects, either from the active
 * document or from headless documents opened from file paths given in an optional extra input. It
 * subscribes to static RhinoDoc object events and schedules a delayed re-solve when a changed
 * object matches the component's search input or is one it output last time. BeforeSolveInstance
 * decides from the input count whether file-path mode is on and creates a fresh cache of headless
 * documents. AfterSolveInstance purges and disposes those documents and rebuilds the id cache from
 * the first output. Menu checkboxes are stored with SetValue and read back to build object filters
 * and to gate auto update.
 */
using Grasshopper.Kernel;
using System.Collections.Generic;
using Rhino;
using Rhino.DocObjects;
using System.Linq;
using System.IO;
using Grasshopper.Kernel.Types;
using SelreTo.Utilities;
using System.Windows.Forms;
using System;
using System.Collections;
using Rhino.FileIO;

namespace SelreTo.Types.Components
{
    /// <summary>
    /// The variable-parameter support only adds or removes the input at index 0, which is where the
    /// file-path input lives when present.
    /// </summary>
    public abstract class SelreToReferenceComponent : SelreToComponent, IGH_VariableParameterComponent
    {
        #region Fields

        /// <summary>
        /// Whether or not the component has no selected file(s)
        /// </summary>
        protected bool m_expired = false;

        /// <summary>
        /// Cache of RhinoObjectIds referenced by the component
        /// </summary>
        protected List<System.Guid> m_idCache = new List<System.Guid>();

        /// <summary>
        /// Reset to true at the start of every solve in BeforeSolveInstance; nothing else in this
        /// class changes it.
        /// </summary>
        protected bool _validInputs = true;

        /// <summary>
        /// The RhinoDocs that serve as references to the selected files
        /// </summary>
        protected Dictionary<string, RhinoDoc> modelDictionary;

        /// <summary>
        /// Indicates whether the component is reading from more than the active doc
        /// </summary>
        protected bool _hasFilePaths;

        /// <summary>
        /// Default for the stored "DisableAutoUpdate" value, so auto update stays off until the
        /// user unchecks the menu item, and every Rhino event handler returns early.
        /// </summary>
        protected bool disableAutoUpdate = true;

        /// <summary>
        /// CanRemoveParameter will not go below this count, and BeforeSolveInstance treats any
        /// input beyond it as the file-path input.
        /// </summary>
        private int baseNumberOfInputs;

        private int maxNumberOfInputs;

        internal RhinoDoc _rhinoDoc;
        #endregion Fields

        public bool UseGhostGeometry => booleanToggles[0].State;

        /// <summary>
        /// Inverted because the stored "ignoreCase" value defaults to true, so text matching is
        /// case-insensitive unless that value is set to false.
        /// </summary>
        public bool CaseSensitive => !GetValue("ignoreCase", true);

        public int BaseNumberOfInputs { get => baseNumberOfInputs; set => baseNumberOfInputs = value; }
        public int MaxNumberOfInputs { get => maxNumberOfInputs; set => maxNumberOfInputs = value; }

        /// <summary>
        /// Holds the string form of every item in the search input, flattened across branches; it
        /// is refreshed just before each relevance test.
        /// </summary>
        internal IEnumerable<string> searchMasks = new List<string>();

        #region Constructors

        protected SelreToReferenceComponent(string name, string nickname, string description, string category, string subCategory) : base(name, nickname, description, category, subCategory)
        {
            // Starting expired makes the event handlers ignore Rhino changes until the first solve
            // finishes and AfterSolveInstance clears the flag.
            m_expired = true;
            m_idCache = new List<System.Guid>();
            AddToggleState("lightweight", "Use Ghost Geometry", "", "Ghost", "If checked, will use a bounding box representation of the geometry.", false);
        }

        #endregion Constructors

        #region Overrides & Events

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            ToolStripMenuItem updateItem = Menu_AppendItem(menu, "Update Component", UpdateComponents);
            updateItem.ToolTipText = $"Update component when the Rhino context has changed and you wish to re-reference the appropriate objects";

            ToolStripMenuItem onlyVisibleItem = Menu_AppendItem(menu, "Only Visible Objects", OnOnlyVisibleClicked, true, GetValue("OnlyVisible", false));
            onlyVisibleItem.ToolTipText = $"When checked, OnlyVisible objects will be referenced";

            ToolStripMenuItem onlyReferentItem = Menu_AppendItem(menu, "Only Referenced Objects", OnOnlyReferencedClicked, true, GetValue("OnlyReferenced", false));
            onlyReferentItem.ToolTipText = $"When checked, only objects from worksession files will be referenced";

            ToolStripMenuItem autoUpdateItem = Menu_AppendItem(menu, "Disable Auto Update of referenced objects", OnAutoUpdateClicked, true, GetValue("DisableAutoUpdate", disableAutoUpdate));
            autoUpdateItem.ToolTipText = $"When checked, Auto update will be disabled. Press Update button to update manually.";
        }

        protected virtual void UpdateComponents(object sender, EventArgs e)
        {
            ExpireSolution(true);
            Grasshopper.Instances.RedrawAll();
        }

        protected void OnOnlyVisibleClicked(object sender, EventArgs e)
        {
            SetValue("OnlyVisible", !GetValue("OnlyVisible", false));
            ExpireSolution(true);
        }

        protected void OnOnlyReferencedClicked(object sender, EventArgs e)
        {
            SetValue("OnlyReferenced", !GetValue("OnlyReferenced", false));
            ExpireSolution(true);
        }

        protected void OnAutoUpdateClicked(object sender, EventArgs e)
        {
            SetValue("DisableAutoUpdate", !GetValue("DisableAutoUpdate", disableAutoUpdate));
            ExpireSolution(true);
        }

        public override void CreateAttributes()
        {
            m_attributes = new ComponentButton(this, "Update");
        }

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Insertion is allowed only at input index 0, so when the file-path input exists the
            // search input shifts to index 1, as ExpireIfRelevant assumes.
            return side == GH_ParameterSide.Input && Params.Input.Count < maxNumberOfInputs && index == 0;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            return side == GH_ParameterSide.Input && Params.Input.Count > baseNumberOfInputs && index == 0;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            return AddFilePathInput();
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        public void VariableParameterMaintenance()
        {
        }
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // AddHandlers unsubscribes before subscribing, so reaching it more than once does not
            // attach duplicate handlers.
            if (Locked) { RemoveHandlers(); }
            else { AddHandlers(); }
        }

        void OnObjectAdded(object sender, RhinoObjectEventArgs e)
        {
            if (GetValue("DisableAutoUpdate", disableAutoUpdate)) return;
            // While expired, a solution is already pending, so later events are ignored; a burst
            // of edits in one operation thus causes a single re-solve.
            if (!m_expired)
                ExpireIfRelevant(e.TheObject);
        }

        void OnObjectAttributesChanged(object sender, RhinoModifyObjectAttributesEventArgs e)
        {
            if (GetValue("DisableAutoUpdate", disableAutoUpdate)) return;
            if (!m_expired)
            {
                // Both the new and the old attributes are tested so an object that starts matching
                // or stops matching the masks triggers an update.
                ExpireIfRelevant(e.NewAttributes);
                ExpireIfRelevant(e.OldAttributes);
            }
        }

        void RhinoDoc_DeleteRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            if (GetValue("DisableAutoUpdate", disableAutoUpdate)) return;
            if (!m_expired)
                ExpireIfRelevant(e.TheObject);
        }

        void RhinoDoc_UndeleteRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            if (GetValue("DisableAutoUpdate", disableAutoUpdate)) return;
            if (!m_expired)
                ExpireIfRelevant(e.TheObject);
        }

        void ExpireIfRelevant(RhinoObject rhinoObject)
        {
            // Index 1 when a file-path input is present, because that input occupies index 0; the
            // Select is lazy and is enumerated each time the masks are tested.
            searchMasks = Params.Input[_hasFilePaths ? 1 : 0].VolatileData.AllData(true).Select(mask => (mask).ToString());
            if (!m_expired && IsRelevantObject(rhinoObject))
            {
                m_expired = true;
                // The flag is set before scheduling so events arriving during the 50 ms delay are
                // ignored; the callback expires without recomputing because the scheduled solution
                // performs the solve.
                OnPingDocument().ScheduleSolution(50, UpdateCallBack);
            }
        }

        void ExpireIfRelevant(ObjectAttributes att)
        {
            searchMasks = Params.Input[_hasFilePaths ? 1 : 0].VolatileData.AllData(true).Select(mask => (mask).ToString());
            if (!m_expired && IsRelevantObject(att))
            {
                m_expired = true;
                OnPingDocument().ScheduleSolution(50, UpdateCallBack);
            }
        }

        public void UpdateCallBack(GH_Document doc)
        {
            ExpireSolution(false);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            RemoveHandlers();
        }

        void AddHandlers()
        {
            // The RhinoDoc events are static, so removing first keeps a second delegate from being
            // added for the same component.
            RemoveHandlers();
            RhinoDoc.AddRhinoObject += OnObjectAdded;
            RhinoDoc.DeleteRhinoObject += RhinoDoc_DeleteRhinoObject;
            RhinoDoc.ModifyObjectAttributes += OnObjectAttributesChanged;
            RhinoDoc.UndeleteRhinoObject += RhinoDoc_UndeleteRhinoObject;
            RhinoDoc.EndOpenDocument += RhinoDoc_EndOpenDocument;
        }

        void RemoveHandlers()
        {
            RhinoDoc.AddRhinoObject -= OnObjectAdded;
            RhinoDoc.ModifyObjectAttributes -= OnObjectAttributesChanged;
            RhinoDoc.DeleteRhinoObject -= RhinoDoc_DeleteRhinoObject;
            RhinoDoc.UndeleteRhinoObject -= RhinoDoc_UndeleteRhinoObject;
            RhinoDoc.EndOpenDocument -= RhinoDoc_EndOpenDocument;
        }

        public override void ExpireSolution(bool recompute)
        {
            // Every expiry, whether from the menu, the button or a Rhino event, sets the flag so
            // events are ignored until AfterSolveInstance clears it.
            m_expired = true;
            base.ExpireSolution(recompute);
        }

        protected bool IsRelevantObject(RhinoObject obj)
        {
            // Objects carrying the user string "Do_Not_Trigger_Update" with value "True" never
            // trigger an update, even if they are in the id cache.
            if (obj.Attributes.GetUserString("Do_Not_Trigger_Update") == "True")
                return false;
            if (m_idCache.Contains(obj.Id))  // must check first in case this is reference to something that no longer status automatic match
                return true;
            // Only Component_RefType matches by geometry type; every other subclass matches by
            // attributes.
            if (!(this is SelreTo.Components.Reference.Component_RefType))
                return IsRelevantObject(obj.Attributes);

            IGH_GeometricGoo igh = SelreTo.Utilities.Convert.RhinoObjectToGeoGoo(obj, RhinoDoc.ActiveDoc);
            // The object is converted against the active document and tested against each mask;
            // any single match makes it relevant.
            return searchMasks.Any(searchMask => SelreTo.Utilities.Attributes.IsGeometryTypeMatch(igh, searchMask));
        }

        protected virtual bool IsRelevantObject(ObjectAttributes att)
        {
            // In file-path mode attribute-based matching always fails, so only ids already in
            // m_idCache can trigger an update.
            if (_hasFilePaths) return false;  // cannot determine which file the relevant object may have come from
            if (this is SelreTo.Components.Reference.Component_ReferenceByKeyValue)
            {
                // For the key/value reference subclass, reaching attribute matching throws a
                // missing-feature exception instead of returning a result.
                throw SelreToException.MissingFeatureException("Auto Update is not enabled for Reference by KeyValue");
            }
            else
            {
                // A "*" mask matches every object without building the test string.
                if (searchMasks.Contains("*")) return true;
                string testString = GetStringForAutoUpdate(att);
                return searchMasks.Any(searchMask => SelreTo.Utilities.Attributes.IsTextMatch(testString, searchMask, CaseSensitive));
            }
        }

        /// <summary>
        /// Subclasses override this to supply the attribute text compared against the masks; the
        /// base returns an empty string.
        /// </summary>
        protected virtual string GetStringForAutoUpdate(ObjectAttributes att)
        {
            return "";
        }

        void RhinoDoc_EndOpenDocument(object sender, DocumentOpenEventArgs e)
        {
            // This reschedule is not gated by the auto-update setting, so any opened document
            // triggers a solve after 100 ms.
            OnPingDocument().ScheduleSolution(100);
        }

        protected Rhino.DocObjects.ObjectEnumeratorSettings FilterSettings
        {
            get
            {
                // With OnlyReferenced on, active objects are excluded and only reference objects
                // remain; with OnlyVisible on, the visible filter is set and hidden objects are
                // excluded; lights and reference objects are always included.
                var es = new ObjectEnumeratorSettings()
                {
                    ActiveObjects = !GetValue("OnlyReferenced", false),
                    VisibleFilter = GetValue("OnlyVisible", false),
                    HiddenObjects = !GetValue("OnlyVisible", false),
                    ReferenceObjects = true,
                    IncludeLights = true
                };
                return es;
            }
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            _validInputs = true;
            // A fresh dictionary each solve means every file is opened at most once per solve and
            // never reused across solves.
            if (Params.Input.Count() > BaseNumberOfInputs)
            {
                _hasFilePaths = true;
                modelDictionary = new Dictionary<string, RhinoDoc>();
            }
            else
            {
                _hasFilePaths = false;
                modelDictionary = null;
            }
        }

        protected override void AfterSolveInstance()
        {
            // Clearing the flag here makes Rhino events relevant again from the end of this solve
            // onward.
            m_expired = false;
            m_idCache.Clear();
            if (modelDictionary == null) return;
            foreach (var f in modelDictionary.Keys)
            {
                var options = new ObjectEnumeratorSettings();
                options.NormalObjects = true;
                options.HiddenObjects = true;
                options.LockedObjects = true;
                // Normal, hidden and locked objects are all purged from each headless document
                // before it is disposed.
                var rhinoObjects = modelDictionary[f].Objects.GetObjectList(options);
                foreach (var o in rhinoObjects)
                {
                    modelDictionary[f].Objects.Purge(o);
                }
                modelDictionary[f].Dispose();
            }

            // The cache is rebuilt from the first output only, and each item is cast to
            // IGH_GeometricGoo, so that output must hold geometric goo.
            foreach (var igh in Params.Output[0].VolatileData.AllData(true))
            {
                Guid g = ((IGH_GeometricGoo)igh).ReferenceID;
                m_idCache.Add(g);
            }
        }

        /// <summary>
        /// Returns null when the file does not exist; otherwise returns the cached document for
        /// that exact path string, opening it headless on the first request, so the same path asked
        /// twice in one solve yields the same document.
        /// </summary>
        public static RhinoDoc GetRhinoDoc(ref Dictionary<string, RhinoDoc> localModelDictionary, string filepath, bool adjustUnitSystem = true)
        {
            if (!File.Exists(filepath))
            {
                return null;
            }
            else
            {
                RhinoDoc rhinoDoc;
                if (localModelDictionary.ContainsKey(filepath))
                {
                    rhinoDoc = localModelDictionary[filepath];
                }
                else
                {
                    rhinoDoc = RhinoDoc.CreateHeadless(filepath);
                    // Because != binds tighter than &, the rescale runs only when an active
                    // document exists, the units differ and adjustUnitSystem is true.
                    if (RhinoDoc.ActiveDoc != default && rhinoDoc.ModelUnitSystem != RhinoDoc.ActiveDoc.ModelUnitSystem & adjustUnitSystem)
                    {
                        foreach (var o in rhinoDoc.Objects)
                        {
                            rhinoDoc.Objects.Purge(o);//if we don't delete the objects coming from the file here they will stay duplicated permanently
                        }
                        // After purging, the headless document is switched to the active
                        // document's units and the file is imported again into it.
                        rhinoDoc.AdjustModelUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem, true);
                        rhinoDoc.Import(filepath);
                    }
                    localModelDictionary.Add(filepath, rhinoDoc);
                    rhinoDoc = localModelDictionary[filepath];
                }
                return rhinoDoc;
            }
        }

        protected void AssignRhinoDoc(ref RhinoDoc rhinoDoc, IGH_DataAccess DA)
        {
            if (_hasFilePaths)
            {
                string filepath = string.Empty;
                // When the file-path input has no value, rhinoDoc is left unchanged and no warning
                // is added.
                if (!DA.GetData(0, ref filepath)) return;
                rhinoDoc = GetRhinoDoc(ref modelDictionary, filepath);
                if (rhinoDoc == default)
                {
                    // A null document gets a warning whose text comes from Files.WhyRhinoDocIsNull
                    // for that path.
                    var mes = Files.WhyRhinoDocIsNull(filepath);
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, mes);
                }
            }
            else
            {
                // Without a file-path input every lookup reads from the active Rhino document.
                rhinoDoc = RhinoDoc.ActiveDoc;
            }
        }
        #endregion Overrides
    }
}
