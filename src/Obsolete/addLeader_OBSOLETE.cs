/*
 * Grasshopper component, hidden from the toolbar and with no outputs, that bakes leaders straight
 * into the active Rhino document while Bake is true. SolveInstance reads the text, point, plane,
 * style and attribute trees and simplifies each. It then walks the point tree branch by branch:
 * every point branch becomes one leader, paired with the text, plane and attribute branch at the
 * same position modulo that tree's branch count. When a nickname is given, objects collected for
 * it before baking are deleted after the loop. Each new leader is tagged with a user string built
 * from that nickname. fitPlaneThroughPts supplies a plane when a branch's plane is not valid.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;
using System.Data;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;


namespace Selreto.Obsolete
{
    public class addLeader_OBSOLETE : GH_Component
    {
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }

        public addLeader_OBSOLETE()
          : base("add Leader [OBSOLETE]", "addLeader",
              "Add Leader object to Rhino document",
              "Selreto", "Annotations")
        {
        }

        #region INPUT
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // All data inputs use tree access, so SolveInstance pairs branches itself instead of
            // letting Grasshopper iterate the component.
            pManager.AddTextParameter("Text", "T", "Text to add to leader", GH_ParamAccess.tree);
            pManager.AddPointParameter("Points", "P", "Points that define leader, starting with the arrow point", GH_ParamAccess.tree);
            // World XY is the default, so an unconnected plane input yields a valid plane; fitting
            // only happens for planes that arrive invalid.
            pManager.AddPlaneParameter("Plane", "P", "Plane for leader placement. If omitted, a plane will be fit through the points", GH_ParamAccess.tree, Plane.WorldXY);
            pManager.AddTextParameter("Dimension style", "S", "NOT FUNCTIONAL YET", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked leader", GH_ParamAccess.tree);

            pManager.AddTextParameter("Nickname", "N", "Specify this name for the component to be compatible with Grasshopper Geometry Cache. Also lets you delete all objects that were previously baked with the same Nickname", GH_ParamAccess.item);
            // Bake defaults to false, and SolveInstance returns at once until it is set.
            pManager.AddBooleanParameter("Bake", "B", "Activate. Bake all text to Rhino", GH_ParamAccess.item, false);

            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }
        #endregion

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool bake = false;
            // Inputs are read by parameter name, so renaming a registered parameter breaks these
            // lookups.
            DA.GetData("Bake", ref bake);
            if (!bake) { return; }

            RhinoDoc doc = RhinoDoc.ActiveDoc;

            GH_Structure<GH_String> textTree = new GH_Structure<GH_String>();
            if (!DA.GetDataTree("Text", out textTree)) { return; }
            // Each tree is simplified before use; text, plane and attribute branches are
            // afterwards picked by position, so only the point tree's paths reach the nickname
            // tag.
            textTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            GH_Structure<GH_Point> ptTree = new GH_Structure<GH_Point>();
            if (!DA.GetDataTree("Points", out ptTree)) { return; }
            ptTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            GH_Structure<GH_Plane> plTree = new GH_Structure<GH_Plane>();
            if (!DA.GetDataTree("Plane", out plTree)) { return; }
            plTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            //add an additional GHStructure for all the other defined parameters as customize in the UI
            GH_Structure<GH_String> styleTree = new GH_Structure<GH_String>();
            DA.GetDataTree("Dimension style", out styleTree);
            styleTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            GH_Structure<IGH_Goo> attTree = new GH_Structure<IGH_Goo>();
            // Attributes are optional, and a missing tree becomes an empty one. The warning fires
            // only when more than one attribute item arrives with a branch count different from
            // the point tree's, since a single item in one branch is reused for every point branch
            // through the modulo below.
            if (!DA.GetDataTree("Attributes", out attTree)) { attTree = new GH_Structure<IGH_Goo>(); }
            else if (attTree.DataCount > 1 && !attTree.Branches.Count.Equals(ptTree.Branches.Count))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The Attribute Data Tree does not match the Objects Data Tree. Attributes are not assigned as expected");
            }
            attTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            GH_String nicknameGoo = new GH_String();
            DA.GetData<GH_String>("Nickname", ref nicknameGoo);
            string nickname = nicknameGoo.Value;
            bool delete = false;
            // A non-empty nickname turns deletion on; the helper below receives the flag by
            // reference.
            if (string.IsNullOrEmpty(nickname)) { delete = false; }
            else { delete = true; }

            List<RhinoObject> objsToDelete = new List<RhinoObject>();
            // The objects to delete are collected before any leader is baked, so the leaders
            // created in this run do not exist yet when the list is built.
            objsToDelete = FrontUTFunctions.getObjectsToBeDeleted(nickname, ref delete, ref doc);

            //create the Leader and bake it
            if (ptTree.DataCount.Equals(0)) { return; }
            var paths = ptTree.Paths;

            for (int i = 0; i <= paths.Count - 1; i++)
            {
                GH_Path path = paths[i];
                //get the text from the input tree even if its path is different
                List<GH_String> textList = new List<GH_String>();
                if (!(textTree.DataCount.Equals(0)))
                {
                    // Point branch i takes text branch i modulo the text branch count; e.g. with 3
                    // point branches and 1 text branch, all three use text branch 0. A text branch
                    // that does not hold exactly one item skips the leader.
                    textList = textTree.get_DataList(i % textTree.PathCount);
                    if (!(textList.Count).Equals(1)) { continue; }
                }

                //get the points and the one plane per ptlist path - defined with modulo operator
                List<GH_Point> ptList = new List<GH_Point>();
                if ((!ptTree.DataCount.Equals(0)))
                {
                    // Points are fetched by their actual path, while planes and attributes use
                    // position modulo their branch counts; e.g. 2 plane branches serve three point
                    // branches as 0, 1, 0.
                    ptList = ptTree.get_DataList(path);
                    var plList = new List<GH_Plane>();
                    if (!(plTree.DataCount.Equals(0))) { plList = plTree.get_DataList(i % plTree.PathCount); }


                    //additional lists and styling for "other" input params customized by user
                    var attributeGoos = new List<IGH_Goo>();
                    if (!(attTree.DataCount.Equals(0))) { attributeGoos = attTree.get_DataList(i % attTree.PathCount); }

                    // index stays 0, so only the first item of each text, plane and attribute
                    // branch is used.
                    int index = 0;
                    SelretoAttributes attributes = new SelretoAttributes();
                    if (!attributeGoos.Count.Equals(0))
                    {
                        // An attribute branch must hold exactly one item, or the leader is
                        // skipped.
                        if (!(attributeGoos.Count).Equals(1)) { continue; }
                        if (attributeGoos[index % attributeGoos.Count] != null)
                        {
                            // The item is cast from a duplicate of the input goo into
                            // SelretoAttributes, and the layer and material helpers then receive
                            // it by reference.
                            attributeGoos[index % attributeGoos.Count].Duplicate().CastTo(out attributes);
                            //create the layer if it doesn't exist and add it to the attribute
                            FrontUTFunctions.addLayer(ref attributes, doc);

                            //do the same for material and color
                            FrontUTFunctions.addMaterial(ref attributes, doc);
                        }
                    }
                    //STORE THE NICKANME
                    //if the nickname is defined, attach a userString to each attribute
                    if (!string.IsNullOrEmpty(nickname))
                    {
                        string userStrKey = FrontUTFunctions.nickTag(nickname);
                        // The tag value joins the point branch path and the item index; e.g. path
                        // {0;1} gives "{0;1}(0)".
                        string userStrValue = path.ToString() + "(" + index.ToString() + ")";
                        if (!string.IsNullOrEmpty(userStrKey) && !string.IsNullOrEmpty(userStrValue))
                        {
                            attributes.SetUserString(userStrKey, userStrValue);
                        }
                    }

                    //creating the Leader to bake
                    if (ptList.Count >= 1)
                    {
                        string leaderText = textList[index].Value;
                        // The text must be non-empty and the first plane and point entries
                        // non-null before a leader is made.
                        if (!string.IsNullOrEmpty(leaderText) && plList[index] != null && ptList[index] != null)
                        {
                            Plane listPlane_i = plList[index].Value;
                            // An invalid plane is replaced by one fitted through all of the
                            // branch's points, and the leader is skipped if that plane is also
                            // invalid.
                            if (!listPlane_i.IsValid) { listPlane_i = fitPlaneThroughPts(ptList); }
                            if (listPlane_i.IsValid)
                            {
                                //create a list of projected point2ds to add to the leader
                                Point3d pt = new Point3d();
                                Point2d ptProjected = new Point2d();
                                List<Point2d> projectedPoints2d = new List<Point2d>();

                                for (int j = 0; j <= ptList.Count - 1; j++)
                                {
                                    // Each point's plane X and Y become a 2D leader vertex, and
                                    // its distance from the plane is dropped.
                                    listPlane_i.RemapToPlaneSpace(ptList[j].Value, out pt);
                                    ptProjected.X = pt.X; ptProjected.Y = pt.Y;
                                    projectedPoints2d.Add(ptProjected);
                                }
                                // AddLeader returns the new object's id, which dealWithGB receives
                                // together with the attributes and the document.
                                FrontUTFunctions.dealWithGB(doc.Objects.AddLeader(leaderText, listPlane_i, projectedPoints2d, attributes), attributes, doc, false);
                            }
                        }
                    }
                }
            }
            //rhino objects to be deleted
            if (delete) { FrontUTFunctions.deleteObjects(objsToDelete, ref doc); }
        }
        #region HELPER FUNCTIONS
        /// <summary>
        /// Returns an invalid default Plane for an empty list and skips null or invalid points. One
        /// usable point gives a plane parallel to world XY at that point. More points give a
        /// best-fit plane with its origin moved onto the first usable point.
        /// </summary>
        Plane fitPlaneThroughPts(List<GH_Point> ptList)
        {
            int gh_pointsListCount = ptList.Count;
            if ((gh_pointsListCount).Equals(0)) { return default(Plane); }
            List<Point3d> points = new List<Point3d>();
            for (int i = 0; i <= ptList.Count - 1; i++)
            {
                if (ptList[i] != null && ptList[i].IsValid) { points.Add(ptList[i].Value); }
            }
            int ptsCount = points.Count;
            if ((ptsCount).Equals(1))
            {
                return new Plane(points[0], Vector3d.XAxis, Vector3d.YAxis);
            }
            else
            {
                Plane iPlane;
                Plane.FitPlaneToPoints(points, out iPlane);
                iPlane.Origin = points[0];
                return iPlane;
            }
        }
        #endregion

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.addLeader;
            }
        }
        public override Guid ComponentGuid
        {
            // Fixed identifier Grasshopper uses to match saved definitions to this component.
            get { return new System.Guid("{c0a371ba-877c-43a6-8fae-3fe7fd12b6bd}"); }
        }
    }
}
