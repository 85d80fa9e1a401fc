/*
 * Bakes angular dimensions into the active Rhino document when Bake is true, one per origin item,
 * measuring the angle at the origin between the directions to Point 1 and Point 2. Input trees are
 * simplified and paired branch by branch and item by item with cyclic reuse. Each dimension arc is
 * placed at the offset distance. To honour Flip, its through point and end order are tried in
 * turn, then nudged if the angle is still on the wrong side. After each add, the geometry's user
 * strings are replaced by the attributes' strings, and objects tagged by an earlier run with the
 * same Nickname are deleted at the end.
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
using Rhino;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;

namespace Selreto.Obsolete
{
    public class addAngDim_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Toggled from the context menu. When true, the dimension points are reflected through the
        /// origin, so the arc lies on the opposite side.
        /// </summary>
        private bool mirrorDim;
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }
        protected override void AppendAdditionalComponentMenuItems( ToolStripDropDown menu )
        {
            // The menu item's check mark shows the current mirrorDim value.
            GH_DocumentObject.Menu_AppendItem(menu, "Mirror dimension line", new EventHandler(onMirrorDimension), true, mirrorDim).ToolTipText = "When checked, the dimension line will be mirrored to the other side";
        }
        public addAngDim_OBSOLETE() : base("Add angular dimension [OBSOLETE]", "addAngularDim", "Add angular dimension object to Rhino document", "Selreto", "Annotations")
        {
            mirrorDim = false;
        }
        protected override void RegisterInputParams( GH_InputParamManager pManager )
        {
            pManager.AddPointParameter("Origin", "PO", "Center of angular dimension", GH_ParamAccess.tree);
            pManager.AddPointParameter("Point 1", "P1", "First dimension point", GH_ParamAccess.tree);
            pManager.AddPointParameter("Point 2", "P2", "Second dimension point", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Offset", "O", "Dimension offset from plane origin", GH_ParamAccess.tree, 100);
            // Flip, style, attributes and nickname are optional. Offset defaults to 100 and Bake
            // defaults to false.
            pManager.AddBooleanParameter("Flip", "F", "Flip dimension to return largest angle", GH_ParamAccess.tree);
            pManager.AddTextParameter("Dimension style", "S", "Dimension style. If the provided style is not found, the active style will be used", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked dimension", GH_ParamAccess.tree);
            pManager.AddTextParameter("Nickname", "N", "Specify this name for the component to be compatible with Grasshopper Geometry Cache. Also lets you delete all objects that were previously baked with the same Nickname", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Bake", "B", "Activate. Bake all dimensions to Rhino", GH_ParamAccess.item, false);
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
        }
        protected override void RegisterOutputParams( GH_OutputParamManager pManager )
        {
        }
        protected override void SolveInstance( IGH_DataAccess DA )
        {
            bool bake = false;
            // With Bake false nothing is read or baked, and each solution that runs while Bake is
            // true bakes again.
            DA.GetData("Bake", ref bake);

            if (bake == false)
            {
                return;
            }

            Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;

            GH_Structure<GH_Point> OriginList = new GH_Structure<GH_Point>();
            bool getOrigin = DA.GetDataTree("Origin", out OriginList);

            if (getOrigin == false)
            {
                return;
            }
            // Origin, Point 1 and Point 2 are all required, and failing to read any of them
            // returns before the cache cleanup.
            OriginList.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            GH_Structure<GH_Point> point1List = new GH_Structure<GH_Point>();
            bool getP1 = DA.GetDataTree("Point 1", out point1List);

            if (getP1 == false)
            {
                return;
            }
            point1List.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            GH_Structure<GH_Point> point2List = new GH_Structure<GH_Point>();
            bool getP2 = DA.GetDataTree("Point 2", out point2List);

            if (getP2 == false)
            {
                return;
            }
            point2List.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            GH_Structure<GH_Number> offsetList = new GH_Structure<GH_Number>();
            DA.GetDataTree("Offset", out offsetList);
            offsetList.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            GH_Structure<GH_Boolean> flipList = new GH_Structure<GH_Boolean>();
            DA.GetDataTree("Flip", out flipList);
            flipList.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            GH_Structure<GH_String> dimStyleList = new GH_Structure<GH_String>();
            DA.GetDataTree("Dimension style", out dimStyleList);
            dimStyleList.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            GH_Structure<IGH_Goo> attributesList = new GH_Structure<IGH_Goo>();
            bool getAttributes = DA.GetDataTree("Attributes", out attributesList);
            if (getAttributes == false)
            {
                attributesList = new GH_Structure<IGH_Goo>();
            }
            else
            {
                // Attribute branches are compared against the origin tree, which drives the loop,
                // and a single attribute item never warns.
                if ((attributesList.DataCount > 1) && (attributesList.Branches.Count != OriginList.Branches.Count))
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The Attribute Data Tree does not match the Objects Data Tree. Attributes are not assigned as expected");
                }
            }
            attributesList.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            string txtCache = null;
            DA.GetData("Nickname", ref txtCache);

            string nicknameS = txtCache;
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
            SortedList<string, RhinoObject> objectsByTag = new SortedList<string, RhinoObject>();
            // Both cache calls receive tagForCache by reference, so the flag tested after the loop
            // reflects whatever they leave. The delete list is filled before this run bakes
            // anything.
            FrontUTFunctions.buildCacheLog(nicknameS, ref tagForCache, objectsByTag, ref doc);
            objectToDelete = FrontUTFunctions.getObjectsToBeDeleted(nicknameS, ref tagForCache, ref doc);

            if (OriginList.DataCount.Equals(0))
            {
                return;
            }

            //outerloop
            IList<GH_Path> paths = OriginList.Paths;
            // Origin branches drive the loop, and every other tree is indexed with i modulo its
            // own branch count, so shorter trees repeat their branches.
            for (int i = 0; i < paths.Count; i++)
            {
                GH_Path path = paths[i];

                if (OriginList.DataCount.Equals(0))
                {
                    break;
                }

                List<GH_Point> originPL = OriginList.get_DataList(i % OriginList.PathCount);

                // An empty Point 1 or Point 2 tree leaves the loop with break, not return, so the
                // cleanup after the loop still runs.
                if (point1List.DataCount.Equals(0))
                {
                    break;
                }

                List<GH_Point> point1PL = point1List.get_DataList(i % point1List.PathCount);

                if (point2List.DataCount.Equals(0))
                {
                    break;
                }

                List<GH_Point> point2PL = point2List.get_DataList(i % point2List.PathCount);

                List<GH_Number> offsetPL = new List<GH_Number>();

                if (!(offsetList.DataCount.Equals(0)))
                {
                    offsetPL = offsetList.get_DataList(i % offsetList.PathCount);
                }

                List<GH_Boolean> flipPL = new List<GH_Boolean>();

                if (!(flipList.DataCount.Equals(0)))
                {
                    flipPL = flipList.get_DataList(i % flipList.PathCount);
                }

                List<GH_String> dimStylePL = new List<GH_String>();

                if (!(dimStyleList.DataCount.Equals(0)))
                {
                    dimStylePL = dimStyleList.get_DataList(i % dimStyleList.PathCount);
                }

                List<IGH_Goo> attribPL = new List<IGH_Goo>();

                if (!(attributesList.DataCount.Equals(0)))
                {
                    attribPL = attributesList.get_DataList(i % attributesList.PathCount);
                }

                int group = -1;
                // A group is created only for branches with more than one origin. group stays -1
                // otherwise, which skips AddToGroup below.
                if (originPL.Count > 1)
                    group = doc.Groups.Add();


                //innerloop
                for (int j = 0; j < originPL.Count; j++)
                {
                    // Point 1 and Point 2 are reused cyclically by item index. Items are skipped
                    // when either branch is empty.
                    if ((originPL[j] != null) && (point1PL.Count > 0) && (point2PL.Count > 0) && (point1PL[j % point1PL.Count] != null) && (point2PL[j % point2PL.Count] != null))
                    {

                        //ATTRIBUTES INITIALIZATION

                        SelretoAttributes bakeAttrib = new SelretoAttributes();

                        // Items without attributes bake with a fresh SelretoAttributes and skip
                        // layer and material setup.
                        if ((!attribPL.Count.Equals(0)) && (attribPL[j % attribPL.Count] != null))
                        {
                            IGH_Goo att = attribPL[j % attribPL.Count].Duplicate();
                            att.CastTo<SelretoAttributes>(out bakeAttrib);

                            FrontUTFunctions.addLayer(ref bakeAttrib, doc);
                            FrontUTFunctions.addMaterial(ref bakeAttrib, doc);
                        }

                        //CACHE

                        string cacheTag, cacheValue;
                        if (!string.IsNullOrEmpty(nicknameS))
                        {
                            cacheTag = FrontUTFunctions.nickTag(nicknameS);
                            cacheValue = path.ToString() + "(" + j.ToString() + ")";
                            if ((!string.IsNullOrEmpty(cacheTag)) & (!string.IsNullOrEmpty(cacheValue)))
                            {
                                bakeAttrib.SetUserString(cacheTag, cacheValue);
                            }
                        }
                        //ANGULAR DIMENSION

                        double offsetD = 0;

                        // Without data, offset stays 0, flip stays false and the style stays
                        // empty. The registered Offset default of 100 normally keeps the offset
                        // tree filled.
                        if (!(offsetPL.Count.Equals(0)))
                        {
                            offsetD = offsetPL[j % offsetPL.Count].Value;
                        }

                        bool flipL = false;

                        if (!(flipPL.Count.Equals(0)))
                        {
                            flipL = flipPL[j % flipPL.Count].Value;
                        }
                        else
                        {
                            flipL = false;
                        }

                        string dimStyleS = string.Empty;

                        if (!(dimStylePL.Count.Equals(0)))
                        {
                            dimStyleS = dimStylePL[j % dimStylePL.Count].Value;
                        }

                        //VECTOR COMPUTING

                        Rhino.Geometry.Point3d O3d = new Rhino.Geometry.Point3d(originPL[j].Value);
                        // The origin is indexed by j directly because j walks originPL, while the
                        // two points repeat cyclically by item index.
                        Rhino.Geometry.Point3d P13d = new Rhino.Geometry.Point3d(point1PL[j % point1PL.Count].Value);
                        Rhino.Geometry.Point3d P23d = new Rhino.Geometry.Point3d(point2PL[j % point2PL.Count].Value);
                        Rhino.Geometry.Point3d offPoint3d = new Rhino.Geometry.Point3d();

                        // Only directions from the origin matter. For O (0,0,0), P1 (10,0,0), P2
                        // (0,5,0) and offset 100, v1 becomes (100,0,0) and v2 becomes (0,100,0),
                        // so the ends move to (100,0,0) and (0,100,0).
                        Rhino.Geometry.Vector3d v1 = P13d - O3d;
                        Rhino.Geometry.Vector3d v2 = P23d - O3d;

                        v1.Unitize();
                        v2.Unitize();
                        v1 = v1 * offsetD;
                        v2 = v2 * offsetD;

                        // Mirroring reflects both ends through the origin, so the example ends
                        // become (-100,0,0) and (0,-100,0).
                        if (mirrorDim)
                        {
                            P13d = O3d - v1;
                            P23d = O3d - v2;
                        }
                        else
                        {
                            P13d = O3d + v1;
                            P23d = O3d + v2;
                        }

                        // midOff points along the bisector. In the example, (50,50,0) unitizes to
                        // about (0.707,0.707,0), and scaling by 100 puts offPoint3d near
                        // (70.7,70.7,0), on the same circle as the ends. When the ends are
                        // opposite, their midpoint is the origin, Unitize fails, and a direction
                        // perpendicular to v1 is used instead.
                        Vector3d midOff = (P13d + P23d) / 2 - O3d;
                        if (!midOff.Unitize()) { midOff.PerpendicularTo(v1); midOff.Unitize(); }
                        midOff = midOff * offsetD;
                        offPoint3d = O3d + midOff;

                        //DIMENSION OBJECT + POSITIONNING

                        
                        Rhino.Geometry.AngularDimension adim = angDim3Pt(P13d, offPoint3d, P23d, 0);
                        // The arc runs from P13d through offPoint3d to P23d, so the through point
                        // decides which of the two arcs is measured. In the example it is the
                        // quarter arc, whose value is below 180.
                        double angle = adim.NumericValue;

                        double nudgeFactor = 0;

                        // Without Flip a value of at most 180 is wanted, and with Flip at least
                        // 180. A wrong first result is retried with the through point reflected to
                        // O - midOff, which selects the other arc.
                        if ((flipL ? angle < 180 : angle > 180))
                        {
                            offPoint3d = O3d - midOff;
                            adim = angDim3Pt(P13d, offPoint3d, P23d, 0);
                            angle = adim.NumericValue;

                            if  ((flipL ? angle < 180 : angle > 180))
                            {
                                offPoint3d = O3d + midOff;
                                // The third try restores the original through point but swaps the
                                // ends, reversing the arc.
                                adim = angDim3Pt(P23d, offPoint3d, P13d, 0);
                                angle = adim.NumericValue;

                                int attemptCount = 1;

                                // At most 100 nudges run. v1, v2 and midOff are rescaled in place,
                                // so the factors compound: with offset 100, P13d moves by 1, then
                                // 0.02, then 0.0006. If the angle is still on the wrong side after
                                // the last step, that dimension is baked as it stands.
                                while ((flipL ? angle < 180 : angle > 180))
                                {
                                    nudgeFactor = attemptCount * 0.01;
                                    v1 = v1 * nudgeFactor;
                                    v2 = v2 * nudgeFactor;
                                    midOff = midOff * nudgeFactor;
                                    P13d = P13d + v1;
                                    P23d = P23d + v2;
                                    offPoint3d = offPoint3d + midOff;
                                    adim = angDim3Pt(P23d, offPoint3d, P13d, 0);
                                    angle = adim.NumericValue;

                                    attemptCount++;
                                    if (attemptCount > 100)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        // nudgeFactor is only above zero when the last retry loop ran. The message
                        // reports the final step factor used.
                        if (nudgeFactor > 0)
                        {
                            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "A dimension had to be offset by " + nudgeFactor.ToString() + " in order to align it correctly");
                        }

                        // The dimension is added with the prepared attributes, and in a multi-item
                        // branch it also joins that branch's group.
                        Guid dimID = doc.Objects.AddAngularDimension(adim, bakeAttrib );
                        if (!group.Equals(-1))
                        { doc.Groups.AddToGroup(group, dimID); }

                        if (!dimID.Equals(Guid.Empty))
                        {
                            // The attributes' user strings are mirrored onto the dimension
                            // geometry. Existing geometry keys are blanked first, then each
                            // attribute key not containing "Cache(" is written with its first
                            // value, so the cache key stays only on the attributes.
                            RhinoObject obj = doc.Objects.Find(dimID);
                            GeometryBase geo = obj.Geometry;
                            if (geo != null)
                            {
                                NameValueCollection coll = null;
                                coll = geo.GetUserStrings();
                                // Count - 1 with an inclusive bound visits every key, and an empty
                                // collection gives -1, so the loop body does not run.
                                int countColl = coll.Count-1;
                                for (int k = 0; k <= countColl ; k++)
                                {
                                    string key = coll.GetKey(k).ToString();
                                    geo.SetUserString(key, "");
                                }

                                coll = bakeAttrib.GetUserStrings();
                                countColl = coll.Count - 1;
                                for (int k = 0; k <= countColl; k++)
                                {
                                    string key = coll.GetKey(k).ToString();
                                    if (!key.Contains("Cache("))
                                    {
                                        string value = coll.GetValues(key)[0];                                        
                                        geo.SetUserString(key, value);
                                    }
                                }
                            }
                            // CommitChanges writes the edited geometry back to the document
                            // object.
                            obj.CommitChanges();
                        }
                    }
                }
            }
      
            if (tagForCache)
            {
                FrontUTFunctions.deleteObjects(objectToDelete, ref doc);
            }

        }
        /// <summary>
        /// Records an undo event before toggling so the menu change can be undone, then expires the
        /// solution. With Bake true, this bakes again.
        /// </summary>
        private void onMirrorDimension( object sender, EventArgs e )
        {
            RecordUndoEvent("Check Mirror Dimension");
            mirrorDim = !mirrorDim;
            ExpireSolution(true);
        }

        /// <summary>
        /// Builds the dimension from a three-point arc: P1 is the start, P2 a point the arc passes
        /// through, and P3 the end. Order and through point choose which arc, and so which angle,
        /// is measured. Every caller here passes 0 as offset.
        /// </summary>
        private Rhino.Geometry.AngularDimension angDim3Pt(Point3d P1, Point3d P2, Point3d P3, double offset )
        {            
            Rhino.Geometry.Arc arc = new Rhino.Geometry.Arc(P1, P2, P3);
            return new Rhino.Geometry.AngularDimension(arc, offset);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.addAngDim;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{ff097309-bc21-417f-8eba-40730e3c4952}"); }
        }
    }
}
