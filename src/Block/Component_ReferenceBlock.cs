/*
 * Outputs the block instances in the active Rhino document whose definition matches a given block
 * name: only direct top-level placements, or, in All mode, also copies nested inside other blocks.
 * Before each solution, BeforeSolveInstance rebuilds a map from short block names to full
 * definition names and a set of permitted instance ids. SolveInstance then resolves the input name
 * through that map, falling back to an exact name match, and collects the references. It keeps
 * only ids in the set and converts them. Nested copies are found by walking definitions
 * recursively and applying each enclosing instance's transform. The mode is stored under the
 * "referenceAll" key and shown in the component Message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

using System.Drawing;

namespace Selreto.Block
{
    public class Component_ReferenceBlock : EF_RefButtonComponent
    {
        protected override Bitmap Icon => Properties.Resources.Selreto_ReferenceBlock;

        public override Guid ComponentGuid => new Guid("{cacfd440-9a00-4571-b2cd-476d635fb0f4}");

        /// <summary>
        /// Maps a short name (the text after the last ':', trimmed) to every full definition name
        /// ending in it; it is rebuilt in BeforeSolveInstance so it reflects definitions added or
        /// renamed since the last solution.
        /// </summary>
        private Dictionary<string, List<string>> dict;

        /// <summary>
        /// String ids of instance-reference objects that pass the visibility and reference filters;
        /// FilterObjs keeps only instances whose id is in this set.
        /// </summary>
        private IEnumerable<string> filteredIDs;

        /// <summary>
        /// Sets the label from the stored mode so a new component shows All or TopLevel before any
        /// menu click; with nothing stored the mode is All.
        /// </summary>
        public Component_ReferenceBlock() : base("Reference Block by Name (R6)", "RefBlock (R6)", "Reference Block Instance by Block Name", "Selreto (R6)", "05 Block")
            => Message = GetValue("referenceAll", true) ?  "All": "TopLevel";

        protected override void RegisterInputParams(GH_InputParamManager pManager) 
            => pManager.AddTextParameter("Block Name", "N", "Block Names to Reference", GH_ParamAccess.item);

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
            => AddParameter<Param_Block>(pManager, "Block", "B", "Block in the active document", GH_ParamAccess.list);

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            // The two items act as a radio pair: both read the same key with the same default, so
            // exactly one is checked.
            Menu_AppendItem(menu, "All", Menu_Clicked, true, GetValue("referenceAll", true));
            Menu_AppendItem(menu, "TopLevel", Menu_Clicked, true, !GetValue("referenceAll", true));
        }
        
        private void Menu_Clicked(object sender, EventArgs e)
        {
            // ToString on the clicked menu item returns its text, so the choice is read from the
            // item label.
            var _new = sender.ToString() == "All" ? true : false;
            var old = GetValue("referenceAll", true);
            // Clicking the already checked item returns early, so no undo record is made and
            // nothing recomputes.
            if (_new == old)
                return;
            RecordUndoEvent("reference mode");
            // Because _new differs from old here, !old is the chosen mode.
            SetValue("referenceAll", !old);
            Message = GetValue("referenceAll", true) ? "All" : "TopLevel";
            ExpireSolution(true);
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            // Both caches are built once per solution rather than per iteration, and SolveInstance
            // reads them without null checks, so they must be set before any iteration runs.
            dict = NameDict();
            filteredIDs = getFilteredIds();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var doc = RhinoDoc.ActiveDoc;
            string name = "";
            if (!DA.GetData(0, ref name))
                return;
            if (name == null)
                return;

            var InstanceDefinitions = new List<InstanceDefinition>();
            // Example: input "Chair" with definitions "LibA:Chair" and "LibB : Chair" gathers
            // both; an input containing ':' is never a key, since short names have no colon, so it
            // falls to the exact lookup below.
            if (dict.ContainsKey(name))
            {
                foreach (string fullName in dict[name])
                {
                    InstanceDefinition idef = doc.InstanceDefinitions.Find(fullName);
                    if (idef != null)
                        InstanceDefinitions.Add(idef);
                }
            }
            if (InstanceDefinitions.Count==0)
            {
                InstanceDefinition idef = doc.InstanceDefinitions.Find(name);
                if (idef != null)
                    InstanceDefinitions.Add(idef);
            }
            // No matching definition leaves the output empty for this item.
            if (InstanceDefinitions.Count == 0)
                return;

            var blocks = new List<IGH_GeometricGoo>();

            foreach (var def in InstanceDefinitions)
            {
                // Argument 0 asks for top-level references; only those passing the filter set are
                // converted directly by id.
                InstanceObject[] objs = def.GetReferences(0);
                foreach (var obj in FilterObjs(objs))
                    blocks.Add(EF_GH_Convert.IDToBlock(obj.Id));
            }
            // In All mode each definition is queried again with argument 1, and every passing
            // instance is walked by GetInstanceNested to collect copies of the definition placed
            // inside other blocks.
            if (GetValue("referenceAll", true))
            {
                foreach (var def in InstanceDefinitions)
                {
                    InstanceObject[] objs = def.GetReferences(1);
                    foreach (var obj in FilterObjs(objs))
                        blocks.AddRange(GetInstanceNested(def, obj));
                }
            }

            DA.SetDataList(0, blocks);
        }

        private IEnumerable<string> getFilteredIds()
        {
            var doc = RhinoDoc.ActiveDoc;
            // OnlyReferenced turns off ordinary active objects so only reference objects remain;
            // OnlyVisible limits the search to visible objects and drops hidden ones. With both
            // false, active, reference, visible and hidden instances are all listed.
            var st = new ObjectEnumeratorSettings()
            {
                ActiveObjects = !GetValue("OnlyReferenced", false),
                VisibleFilter = GetValue("OnlyVisible", false),
                HiddenObjects = !GetValue("OnlyVisible", false),
                ObjectTypeFilter = ObjectType.InstanceReference,
                ReferenceObjects = true
            };
            var objs = doc.Objects.FindByFilter(st);
            // A HashSet makes each membership test in FilterObjs a hash lookup instead of a scan.
            var ids = new HashSet<string>();
            foreach (var o in objs)
                ids.Add(o.Id.ToString());
            return ids;
        }

        private IEnumerable<InstanceObject> FilterObjs(InstanceObject[] objs)
            => objs.Where((p) => filteredIDs.Contains(p.Id.ToString()));

        private Dictionary<string, List<string>> NameDict()
        {
            var names = new List<string>();
            var shortNames = new List<string>();
            foreach (var b in RhinoDoc.ActiveDoc.InstanceDefinitions)
            {
                // Definitions flagged as deleted are skipped so their names cannot be matched.
                if (!b.IsDeleted)
                    names.Add(b.Name);
            }

            foreach (var n in names)
            {
                var split = n.Split(':');
                // The last colon-separated segment, trimmed, is the short name; a name without ':'
                // maps to itself, trimmed.
                shortNames.Add(split[split.Length - 1].Trim());
            }

            var dict = new Dictionary<string, List<string>>();
            for (int i = 0; i < names.Count; i++)
            {
                // Definitions sharing a short name are appended to one list, so a lookup returns
                // all of them.
                if (!dict.ContainsKey(shortNames[i]))
                    dict.Add(shortNames[i], new List<string> { names[i] });
                else
                    dict[shortNames[i]].Add(names[i]);
            }

            return dict;
        }

        public List<IGH_GeometricGoo> GetInstanceNested(InstanceDefinition def,InstanceObject instanceObj)
        {
            // Walks the objects of this instance's definition; only instance references are
            // considered, and other geometry is ignored.
            RhinoObject[] rhobjs = instanceObj.InstanceDefinition.GetObjects();
            Transform transform = instanceObj.InstanceXform;
            List<IGH_GeometricGoo> blocks = new List<IGH_GeometricGoo>();
            foreach (RhinoObject rhobj in rhobjs)
            {
                if (rhobj.ObjectType == Rhino.DocObjects.ObjectType.InstanceReference)
                {
                    InstanceObject insObj =(InstanceObject)rhobj;
                    // A direct copy of the target definition is converted with an identity
                    // transform here; any other nested block is searched recursively, so copies
                    // several levels deep are found.
                    if (insObj.InstanceDefinition.Id == def.Id)
                    {
                        var block = EF_GH_Convert.ObjToGooWithAtt(insObj, Transform.Identity);
                        if (block != null)
                            blocks.Add(block);
                    }
                    else
                    {
                        var innerblocks = GetInstanceNested(def, insObj);
                        foreach(var block in innerblocks)
                            if (block != null)
                                blocks.Add(block);
                    }
                }
            }
            // Applying this instance's transform after the recursive calls composes transforms
            // outward: for A containing B containing the target, the copy gets B's transform
            // inside the B call, then A's here.
            foreach (var b in blocks)
                b.Transform(transform);
            return blocks;
        }

        public void GetInstanceNested(InstanceDefinition def, InstanceObject instanceObj,
            out List<Transform> transforms, out List<ObjectAttributes> attributes)
        {
            // Same walk as the overload above, but it returns transforms and attributes instead of
            // converted geometry; the two lists stay index-aligned.
            RhinoObject[] rhobjs = instanceObj.InstanceDefinition.GetObjects();
            Transform transform = instanceObj.InstanceXform;
            List<ObjectAttributes> atts =  new List<ObjectAttributes>();
            List<Transform> t = new List<Transform>();
            foreach (RhinoObject rhobj in rhobjs)
            {
                if (rhobj.ObjectType == Rhino.DocObjects.ObjectType.InstanceReference)
                {
                    InstanceObject insObj = (InstanceObject)rhobj;
                    if (insObj.InstanceDefinition.Id == def.Id)
                    {
                        t.Add(insObj.InstanceXform);
                        atts.Add(insObj.Attributes);
                    }
                    else
                    {
                        GetInstanceNested(def, insObj,out List<Transform> t2,out List<ObjectAttributes> atts2);
                        t.AddRange(t2);
                        atts.AddRange(atts2);
                    }
                }
            }
            attributes = atts;
            
            for (int i = 0; i < t.Count; i++)
                t[i] = transform * t[i];
            transforms = t;
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            var output = base.Read(reader);
            // After loading, the label is refreshed from the restored value, which the constructor
            // could not see.
            Message = GetValue("referenceAll", true) ? "All" : "TopLevel";
            return output;
        }
    }
}
