/*
 * Bakes closed planar curves into the active Rhino document as hatches, but only when Bake is
 * true, then deletes objects from earlier runs tagged with the same Nickname if one is given.
 * Every input arrives as a data tree and is simplified. Each curve branch is paired with a
 * pattern, rotation, scale and attribute branch by cycling the branch index, and items inside a
 * branch are paired the same way by item index. Each hatch gets its matching attributes and a
 * cache user string built from its branch path and item index. When a branch holds several curves,
 * its hatches are grouped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.UI;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino;

namespace Selreto.Obsolete
{
    /// <summary>
    /// Registers no outputs, so its only effect is on the Rhino document.
    /// </summary>
    public class AddHatch_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar, while the class itself, and so its
        /// ComponentGuid, still exists for documents that already contain it.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }
        public AddHatch_OBSOLETE()
          : base("Add Hatch [OBSOLETE]", "AddHatch",
            "Add hatch object to Rhino model",
            "Selreto", "Annotations")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Curve, pattern, rotation, scale and attributes use tree access so SolveInstance can
            // pair branches itself, while Nickname and Bake are read as single items.
            pManager.AddCurveParameter("Curve", "C", "Planar curve that represents hatch boundary", GH_ParamAccess.tree);
            pManager.AddTextParameter("Pattern", "P", "Hatch pattern name", GH_ParamAccess.tree, "Solid");
            pManager.AddNumberParameter("Rotation", "R", "Pattern rotation degrees", GH_ParamAccess.tree, 0);
            pManager.AddNumberParameter("Scale", "S", "Pattern scale", GH_ParamAccess.tree, 1);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked text", GH_ParamAccess.tree);
            pManager.AddTextParameter("Nickname", "N", "Specify this name for the component to be compatible with Grasshopper Geometry Cache. Also lets you delete all objects that were previously baked with the same Nickname", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Bake", "B", "Bake hatch to Rhino document", GH_ParamAccess.item, false);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //---boolean parameter---

            bool bake = false;

            // Inputs are read by name in SolveInstance, so these strings must match the names
            // registered in RegisterInputParams.
            DA.GetData("Bake", ref bake);

            // With Bake false nothing is read or baked, and every solution that runs while Bake is
            // true bakes again.
            if (bake == false)
            {
                return;
            }

            Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;

            //---Curve
            GH_Structure<GH_Curve> crvList = new GH_Structure<GH_Curve>();

            if (DA.GetDataTree("Curve", out crvList) == false)
            {
                return;
            }
            // CollapseAllOverlaps removes the path indices that all branches share, and the
            // simplified paths are the ones written into the cache values below.
            crvList.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            //---text parameter---
            GH_Structure<GH_String> pattList = new GH_Structure<GH_String>();

            if (DA.GetDataTree("Pattern", out pattList) == false)
            {
                return;
            }
            pattList.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            //rotation
            GH_Structure<GH_Number> rotList = new GH_Structure<GH_Number>();
            // Rotation and scale reads are not checked, and an empty tree leaves the per-branch
            // list empty.
            DA.GetDataTree("Rotation", out rotList);
            rotList.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            //scale
            GH_Structure<GH_Number> scList = new GH_Structure<GH_Number>();
            DA.GetDataTree("Scale", out scList);
            scList.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            //---attributes list---
            GH_Structure<IGH_Goo> attributesList = new GH_Structure<IGH_Goo>();
            bool getAttributes = DA.GetDataTree("Attributes", out attributesList);
            if (getAttributes == false)
            {
                attributesList = new GH_Structure<IGH_Goo>();
            }
            else
            {
                // A single attribute item never triggers the warning, because it is reused for
                // every object.
                if ((attributesList.DataCount > 1) && (attributesList.Branches.Count != crvList.Branches.Count))
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The Attribute Data Tree does not match the Objects Data Tree. Attributes are not assigned as expected");
                }
            }
            attributesList.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            //---nick param---

            GH_String nicknameGoo = new GH_String();

            DA.GetData("Nickname", ref nicknameGoo);

            string nicknameS = nicknameGoo.Value;


            bool tagForCache;
            if (string.IsNullOrEmpty(nicknameS))
            {
                tagForCache = false;
            }
            else
            {
                tagForCache = true;
            }

            List<RhinoObject> objectToDelete = new List<RhinoObject>();

            // The delete list is gathered before anything is baked, so hatches added by this run
            // are not in it. tagForCache is passed by reference, so the value tested after the
            // loop is whatever this call leaves.
            objectToDelete = FrontUTFunctions.getObjectsToBeDeleted(nicknameS, ref tagForCache, ref doc);

            // An empty curve tree returns before the cleanup at the end, so objects from earlier
            // runs stay in the document.
            if (crvList.DataCount.Equals(0))
            {
                return;
            }

            IList<GH_Path> paths = crvList.Paths;
            // Because i walks crvList's own paths, i % crvList.PathCount equals i. The modulo
            // matters for the other trees: a tree with fewer branches is reused cyclically, so two
            // pattern branches serving three curve branches give branches 0, 1, 0.
            for (int i = 0; i < paths.Count; i++)
            {
                GH_Path path = paths[i];

                if (crvList.DataCount.Equals(0))
                {
                    break;
                }

                List<GH_Curve> curveL = crvList.get_DataList(i % crvList.PathCount);

                List<GH_String> pattList2 = new List<GH_String>();

                if (!(pattList.DataCount.Equals(0)))
                {
                    pattList2 = pattList.get_DataList(i % pattList.PathCount);
                }

                List<GH_Number> rotList2 = new List<GH_Number>();

                if (!(rotList.DataCount.Equals(0)))
                {
                    rotList2 = rotList.get_DataList(i % rotList.PathCount);
                }

                List<GH_Number> scList2 = new List<GH_Number>();

                if (!(scList.DataCount.Equals(0)))
                {
                    scList2 = scList.get_DataList(i % scList.PathCount);

                }
                List<IGH_Goo> attribPL = new List<IGH_Goo>();

                if (!(attributesList.DataCount.Equals(0)))
                {
                    attribPL = attributesList.get_DataList(i % attributesList.PathCount);

                }

                int group = -1;
                // A group is created only when the branch holds more than one curve. Otherwise
                // group stays -1 and hatches are not grouped.
                if (curveL.Count > 1)
                    group = doc.Groups.Add();

                for (int j = 0; j < curveL.Count; j++)
                {
                    Curve curve = curveL[j % curveL.Count].Value;
                    Plane plane;

                    // Null curves, curves that are not planar within document tolerance and open
                    // curves are skipped without a message.
                    if ((curve != null) && (curve.TryGetPlane(out plane, DocumentTolerance()) && curve.IsClosed))
                    {

                        // Items repeat cyclically within the branch, so five curves with two
                        // pattern names get names 0, 1, 0, 1, 0.
                        string pattName = pattList2[j % pattList2.Count].Value;
                        double rot = rotList2[j % rotList2.Count].Value;
                        // Hatch.Create below takes its rotation in radians, so the degree input is
                        // converted here.
                        rot = FrontUTFunctions.DegreeToRadian(rot);
                        double sc = scList2[j % scList2.Count].Value;


                        //ANALYSE

                        SelretoAttributes bakeAttrib = new SelretoAttributes();

                        if ((!attribPL.Count.Equals(0)) && (attribPL[j % attribPL.Count] != null))
                        {
                            // The goo is duplicated before casting, so the layer and material work
                            // below acts on a copy rather than on the upstream item.
                            IGH_Goo att = attribPL[j % attribPL.Count].Duplicate();
                            att.CastTo<SelretoAttributes>(out bakeAttrib);

                            FrontUTFunctions.addLayer(ref bakeAttrib, doc);
                            FrontUTFunctions.addMaterial(ref  bakeAttrib, doc);
                        }

                        //cache

                        string cacheTag, cacheValue;
                        if (!string.IsNullOrEmpty(nicknameS))
                        {
                            cacheTag = FrontUTFunctions.nickTag(nicknameS);
                            // With path {1} and j = 2 the value is "{1}(2)", so each baked object
                            // carries a key naming its branch and item.
                            cacheValue = path.ToString() + "(" + j.ToString() + ")";
                            if ((!string.IsNullOrEmpty(cacheTag)) & (!string.IsNullOrEmpty(cacheValue)))
                            {
                                bakeAttrib.SetUserString(cacheTag, cacheValue);
                            }
                        }

                        // This addLayer call runs for every item, including items that bake with
                        // default attributes.
                        FrontUTFunctions.addLayer(ref bakeAttrib, doc);

                        string hatchName = string.Empty;
                        // An empty pattern name or an unknown pattern ends the whole solve, not
                        // just this item: later curves are not baked and the nickname cleanup
                        // after the loop does not run.
                        if (string.IsNullOrEmpty(pattName))
                        {
                            return;
                        }
                        hatchName = pattName;
                        hatchName = hatchName.Trim();
                        // The lookup uses the trimmed name against the active document's hatch
                        // pattern table.
                        HatchPattern pattern = RhinoDoc.ActiveDoc.HatchPatterns.FindName(hatchName);
                        if (pattern == null)
                        {
                            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Hatch pattern not found: " + hatchName);
                            return;
                        }

                        // One boundary can yield several hatches, and each one is added with the
                        // same attributes and group.
                        Rhino.Geometry.Hatch[] hatchs = Rhino.Geometry.Hatch.Create(curve, pattern.Index, rot, sc, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

                        for (int h = 0; h < hatchs.Length; h++)
                        {
                            Guid hatchGuid = new Guid();
                            hatchGuid = doc.Objects.AddHatch(hatchs[h], bakeAttrib);
                            if (!group.Equals(-1))
                            { doc.Groups.AddToGroup(group, hatchGuid); }
                            FrontUTFunctions.dealWithGB(hatchGuid, bakeAttrib, doc, false);
                        }
                    }
                }

            }

            // Deletion runs after the loop, so old objects are removed only once their
            // replacements have been added.
            if (tagForCache)
            {
                FrontUTFunctions.deleteObjects(objectToDelete, ref doc);
            }

        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.addHatch;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{bae66843-49e6-4bc1-8116-ff3674a25ae8}"); }
        }
    }
}
