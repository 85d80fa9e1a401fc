/*
 * Bakes linear dimensions straight into the active Rhino document from trees of point pairs, with
 * optional planes, offsets, style names and attributes, and draws a preview line in the viewport.
 * SolveInstance does all the work, and only while Bake is true. It reads and simplifies each input
 * tree, walks the Point 1 branches, pairs each item with its Point 2 item, cycles the other inputs
 * by modulo, and adds one dimension per pair. The fields myRhinoLine and prevBoundingBox carry
 * what the preview and clipping-box members show between solves. When a nickname is given, the
 * objects collected for it before baking are deleted only after the new ones have been added.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Display;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using Rhino.DocObjects;
using Grasshopper.GUI.Gradient;
using Rhino;
using System.Windows.Forms;
using System.Linq;
using Grasshopper.Kernel.Data;


namespace Selreto.Obsolete
{
    /// <summary>
    /// Component with no outputs; its whole effect is the objects it adds to the Rhino document and
    /// the single preview line it draws.
    /// </summary>
    public class AddLinDim_OBSOLETE : GH_Component
    {

        /// <summary>
        /// Gets the Exposure of the component.
        /// This controls where the element will show up in the toolbar panels.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                // Hidden exposure keeps the component out of the toolbar panels, though documents
                // that already contain it can still hold it.
                return GH_Exposure.hidden;
            }
        }

        public override void ClearData()
        {
            // Only the base data is cleared; the preview line and box are reset inside
            // SolveInstance instead.
            base.ClearData();
        }

        /// <summary>
        /// Segment from P1 to P2 of the last dimension handled; SolveInstance resets it to a
        /// zero-length default line on every call, so after a solve with Bake off only that empty
        /// line is drawn.
        /// </summary>
        private Line myRhinoLine = new Line();
        /// <summary>
        /// Union of the P1–P2 boxes of every dimension made since iteration 0; it is reset to
        /// BoundingBox.Empty only on the first iteration, so later iterations add to it.
        /// </summary>
        private BoundingBox prevBoundingBox;


        public override bool IsPreviewCapable
        {
            get { return true; }
        }

        public override BoundingBox ClippingBox
        {
            // Returning the accumulated box lets viewports take the preview lines into account
            // when setting their clipping.
            get { return prevBoundingBox; }
        }

        /// <summary>
        /// Draws just the one stored line, in the selected colour when the component is selected; a
        /// locked component draws nothing.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (Locked)
            {
                return;
            }

            System.Drawing.Color wireCol = args.WireColour;

            if (Attributes.Selected)
            {
                wireCol = args.WireColour_Selected;
            }

            args.Display.DrawLine(myRhinoLine, wireCol);
        }

        public AddLinDim_OBSOLETE()
            : base("Add Linear Dimension [OBSOLETE]", "addLinearDim", "Add linear dimension object to Rhino document", "Selreto", "Annotations")
        {
        }

        /// <summary>
        /// Geometry inputs use tree access so SolveInstance can match branches itself; Nickname and
        /// Bake use item access, so Grasshopper may run SolveInstance once per item of those
        /// inputs, which is why the iteration index is checked below.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Point 1", "P1", "First dimension point",GH_ParamAccess.tree);
            pManager.AddPointParameter("Point 2", "P2", "Second dimension point", GH_ParamAccess.tree);
            pManager.AddPlaneParameter("Dimension plane", "P", "Plane for dimension. If omitted, dimension will be aligned", GH_ParamAccess.tree);
            // With the default of 0, the dimension line gets a plane-space y of 0, which for the
            // auto-built plane is the line through P1 and P2.
            pManager.AddNumberParameter("Offset", "O", "Dimension offset from P1", GH_ParamAccess.tree, 0);
            pManager.AddTextParameter("Dimension style", "S", "Dimension style. If the provided style is not found, the active style will be used", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked geometry",GH_ParamAccess.tree);
            pManager.AddTextParameter("Nickname", "N", "Specify this name for the component to be compatible with Grasshopper Geometry Cache. Also lets you delete all objects that were previously baked with the same Nickname", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Bake", "B", "Activate. Bake all dimensions to Rhino", GH_ParamAccess.item, false);

            // Plane, style, attributes and nickname may stay empty; both point inputs are
            // required, while Offset and Bake fall back to their defaults of 0 and false.
            pManager[2].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Only the first iteration resets the box, so dimensions from later iterations widen
            // it instead of replacing it.
            if (DA.Iteration == 0)
            {
                prevBoundingBox = BoundingBox.Empty;
            }

            // Cleared on every call, so the preview shows at most the last pair handled in the
            // latest iteration.
            myRhinoLine = new Line();

            bool myBake = false;
            DA.GetData("Bake", ref myBake);

            // Nothing is read, added or deleted unless Bake is true; returning here leaves the
            // cleared line in place.
            if (!myBake)
            {
                return;
            }

            var doc = RhinoDoc.ActiveDoc;

            //input data trees from GH----------------------------------
            GH_Structure<GH_Point> myPt1Tree = new GH_Structure<GH_Point>();
            // Missing Point 1 or Point 2 data ends the solve before any change to the document,
            // including deletion of earlier objects.
            if (!DA.GetDataTree("Point 1", out myPt1Tree))
            {
                return;
            }
            // Simplify strips path elements common to all branches so trees from different sources
            // line up; all matching below is by branch index, not by path.
            myPt1Tree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            GH_Structure<GH_Point> myPt2Tree = new GH_Structure<GH_Point>();
            if (!DA.GetDataTree("Point 2", out myPt2Tree))
            {
                return;
            }
            myPt2Tree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            GH_Structure<GH_Plane> myPlaneTree = new GH_Structure<GH_Plane>();
            // The results of these three reads are not checked; when a tree has no items, the loop
            // falls back to an auto plane, a zero offset or the current style.
            DA.GetDataTree("Dimension plane", out myPlaneTree);
            myPlaneTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            GH_Structure<GH_Number> myOffsetTree = new GH_Structure<GH_Number>();
            DA.GetDataTree("Offset", out myOffsetTree);
            myOffsetTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            GH_Structure<GH_String> myDimStyleTree = new GH_Structure<GH_String>();
            DA.GetDataTree("Dimension style", out myDimStyleTree);
            myDimStyleTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            GH_Structure<IGH_Goo> myAttTree = new GH_Structure<IGH_Goo>();
            // A missing attribute input becomes a new empty tree so the later DataCount checks
            // have a tree to read. The warning appears only when more than one attribute item is
            // given and its branch count differs from Point 1's, e.g. 3 point branches against 2
            // attribute branches.
            if (!DA.GetDataTree("Attributes", out myAttTree))
            {
                myAttTree = new GH_Structure<IGH_Goo>();
            }
            else if (myAttTree.DataCount > 1 && myAttTree.Branches.Count != myPt1Tree.Branches.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The Attribute Data Tree does not match the Objects Data Tree. Attributes are not assigned as expected");
            }
            myAttTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            //-----------------------------------

            //grab the nickname
            GH_String myNickname = new GH_String();
            DA.GetData("Nickname", ref myNickname);
            string nickname = myNickname.Value;

            //previously baked objects are only deleted when a nickname is provided
            bool deletePrevious = false;
            // The flag starts true for any non-empty nickname; the helper then receives it by
            // reference and may change it before the final check.
            if (string.IsNullOrEmpty(nickname))
            {
                deletePrevious = false;
            }
            else
            {
                deletePrevious = true;
            }

            //list of previously baked objects with the same document userstring nickname
            List<RhinoObject> rhObjs = new List<RhinoObject>();

            //find the objects to be deleted
            rhObjs = FrontUTFunctions.getObjectsToBeDeleted(nickname, ref deletePrevious, ref doc);


            // An empty Point 1 tree ends the solve after the helper has already collected objects
            // but before any deletion, so the previous objects stay.
            if (myPt1Tree.DataCount.Equals(0))
            {
                return;
            }

            // Each Point 1 branch drives one pass. The other trees are indexed by i modulo their
            // branch count, so a tree with fewer branches repeats them: with 3 point branches and
            // 1 plane branch, every pass uses plane branch 0.
            var listOfPaths = myPt1Tree.Paths;
            //iterate through branches//
            for (int i = 0; i < listOfPaths.Count; i++)
            {
                // The Point 1 path is kept to build the nickname tag value below.
                GH_Path p = listOfPaths[i];
                if (!myPt1Tree.DataCount.Equals(0))
                {
                    List<GH_Point> myCurPt1List = myPt1Tree.get_DataList(i % myPt1Tree.PathCount);
                    // An empty Point 2 tree skips every branch, so no group or dimension is made.
                    if (!myPt2Tree.DataCount.Equals(0))
                    {
                        List<GH_Point> myCurPt2List = myPt2Tree.get_DataList(i % myPt2Tree.PathCount);

                        // Optional lists start empty so the per-item code can test Count and
                        // choose a fallback.
                        List<GH_Plane> myCurPlaneList = new List<GH_Plane>();
                        if (!myPlaneTree.DataCount.Equals(0))
                        {
                            myCurPlaneList = myPlaneTree.get_DataList(i % myPlaneTree.PathCount);
                        }

                        List<GH_Number> myCurOffsetList = new List<GH_Number>();
                        if (!myOffsetTree.DataCount.Equals(0))
                        {
                            myCurOffsetList = myOffsetTree.get_DataList(i % myOffsetTree.PathCount);
                        }

                        List<GH_String> myCurDimStyleList = new List<GH_String>();
                        if (!myDimStyleTree.DataCount.Equals(0))
                        {
                            myCurDimStyleList = myDimStyleTree.get_DataList(i % myDimStyleTree.PathCount);
                        }

                        List<IGH_Goo> myCurAttList = new List<IGH_Goo>();
                        if (!myAttTree.DataCount.Equals(0))
                        {
                            myCurAttList = myAttTree.get_DataList(i % myAttTree.PathCount);
                        }

                        //for multiple input curves with the same nickname
                        int groupIndex = -1;
                        // A group is made only when the branch holds more than one point, so the
                        // dimensions from that branch are grouped together.
                        if (myCurPt1List.Count > 1)
                        {
                            groupIndex = doc.Groups.Add();
                        }


                        //------------------------
                        for (var j = 0; j < myCurPt1List.Count; j++)
                        {

                            // A pair is used only when the branch's Point 1 and Point 2 lists have
                            // the same length; when they differ, every item of the branch is
                            // skipped.
                            if (!myCurPt1List.Count.Equals(myCurPt2List.Count))
                            {
                                continue;
                            }

                            // A null in either list skips just that pair.
                            if (myCurPt1List[j] == null)
                            {
                                continue;
                            }

                            if (myCurPt2List[j] == null)
                            {
                                continue;
                            }


                            //------attributes---------
                            SelretoAttributes finalAtt = new SelretoAttributes();
                            // Attributes cycle through the list with j modulo its count. With no
                            // attributes, a default SelretoAttributes is used. The duplicate is
                            // what gets cast, so the input item is not altered.
                            if (!myCurAttList.Count.Equals(0))
                            {
                                if (myCurAttList[j % myCurAttList.Count] != null)
                                {
                                    myCurAttList[j % myCurAttList.Count].Duplicate().CastTo(out finalAtt);

                                    //-----Next, we need to add layer if there is not one already-----------
                                    FrontUTFunctions.addLayer(ref finalAtt, doc);
                                    FrontUTFunctions.addMaterial(ref finalAtt, doc);
                                }
                            }
                            //---------------

                            //Setting the nickname
                            if (!string.IsNullOrEmpty(nickname))
                            {
                                // The tag value is the branch path plus the item index, e.g. path
                                // {0;1} with item 2 gives "{0;1}(2)", so each baked dimension gets
                                // its own value under the nickname key.
                                string tag = FrontUTFunctions.nickTag(nickname);
                                string tagValue = p + "(" + j + ")";

                                if (!string.IsNullOrEmpty(tag) & !string.IsNullOrEmpty(tagValue))
                                {
                                    finalAtt.SetUserString(tag, tagValue);
                                }
                            }



                            Point3d myPt1 = myCurPt1List[j].Value;
                            Point3d myPt2 = myCurPt2List[j].Value;

                            Plane myPlane = new Plane();
                            // Planes cycle by j modulo the list count; a default-constructed plane
                            // has zero axes and is invalid, so the auto plane below is built when
                            // no plane is given.
                            if (!myCurPlaneList.Count.Equals(0))
                            {
                                myPlane = myCurPlaneList[j % myCurPlaneList.Count].Value;
                            }
                            
                            //create plane if user did not provide
                            if (!myPlane.IsValid)
                            {
                                // The x-axis runs from P1 to P2, and the y-axis is that direction
                                // crossed with -Z, a quarter turn of its horizontal part in world
                                // XY. For example, P1 (0,0,0) and P2 (10,0,0) give an x-axis of
                                // (10,0,0) and a y-axis of (0,10,0), which is world XY placed at
                                // P1.
                                Vector3d localAxis = new Vector3d(myPt2.X-myPt1.X, myPt2.Y-myPt1.Y, myPt2.Z-myPt1.Z);
                                Vector3d crossProdRef = new Vector3d(0,0,-1);
                                Vector3d localAxis2 = new Vector3d();
                                localAxis2 = Vector3d.CrossProduct(localAxis, crossProdRef);

                                myPlane = new Plane(myPt1, localAxis, localAxis2);
                            }
                           

                            double myOffset = 0;
                            if (!myCurOffsetList.Count.Equals(0))
                            {
                                // Offsets cycle by j modulo the list count and stay 0 when none
                                // are given.
                                myOffset = myCurOffsetList[j % myCurOffsetList.Count].Value;
                            }

                            string myDimStyleStr = string.Empty;
                            if (!myCurDimStyleList.Count.Equals(0))
                            {
                                // Style names cycle the same way; with none given, the empty name
                                // leads to the fallback below.
                                myDimStyleStr = myCurDimStyleList[j % myCurDimStyleList.Count].Value;
                            }


                            Point3d remap1 = new Point3d();
                            Point3d remap2 = new Point3d();

                            // Both points are expressed in plane coordinates, and only their X and
                            // Y are passed on, so any distance off the plane is dropped.
                            myPlane.RemapToPlaneSpace(myPt1, out remap1);
                            myPlane.RemapToPlaneSpace(myPt2, out remap2);

                            LinearDimension myRhDim = new LinearDimension(myPlane, new Point2d(remap1.X, remap1.Y), new Point2d(remap2.X, remap2.Y), new Point2d(500, myOffset));
                            // Each pair overwrites the preview line, so only the last one remains.
                            myRhinoLine = new Line(myPt1, myPt2);

                            BoundingBox myBb = new BoundingBox(myPt1, myPt2);
                            prevBoundingBox.Union(myBb);

                            // The style is looked up by name in the active document; when the
                            // lookup returns null, the current style is used instead.
                            DimensionStyle myDimStyle = Rhino.RhinoDoc.ActiveDoc.DimStyles.FindName(myDimStyleStr);
                            if (myDimStyle == null)
                            {
                                myDimStyle = Rhino.RhinoDoc.ActiveDoc.DimStyles.Current;
                            }


                            myRhDim.ParentDimensionStyle = myDimStyle;
                            // The new object's id is added to the branch group when one exists and
                            // is then passed with the attributes to the helper.
                            var newGuid = doc.Objects.AddLinearDimension(myRhDim, finalAtt);
                            if (!groupIndex.Equals(-1))
                            {
                                doc.Groups.AddToGroup(groupIndex, newGuid);
                            }

                            FrontUTFunctions.dealWithGB(newGuid, finalAtt, doc, false);
                        }

                    }
                }
            }

            // Earlier objects are removed only after every new dimension has been added.
            if (deletePrevious)
            {
                FrontUTFunctions.deleteObjects(rhObjs, ref doc);
            }
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.addLinDim;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{4ffc560c-b1df-4ef7-b43e-bfaa186fb576}"); }
        }
    }
}
