using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;
using Grasshopper.Kernel.Types;

namespace Selreto.Component.Annotation
{
    /// <summary>
    /// Splits a linear dimension, angular dimension or leader into its parts. Every output is a
    /// list, so a part a type lacks, such as a leader's measured value, comes out empty rather than
    /// null.
    /// </summary>
    public class Component_DeconstructDimension : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public Component_DeconstructDimension()
          : base("Deconstruct Dimension (R6)", "DeDim (R6)",
              "Deconstruct dimension object",
              "Selreto (R6)", "04 Annotations")
        {
        }

        public override Guid ComponentGuid
        {
            // Saved definitions find this component by this GUID, so it must never change.
            get { return new Guid("{87e1d9c8-12a8-4fab-b813-9f6857d848de}"); }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary;
            }
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Dimension Object", "D", "Dimension object to deconstruct", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_DoubleParam("Value", "V","Measured value");
            pManager.Register_StringParam("Text", "T", "Text override");
            pManager.Register_PlaneParam("Plane", "P", "Base plane of text object");            
            pManager.Register_PointParam("Points", "C", "Dimension control points");
            pManager.Register_StringParam("Style", "S", "Dimension style");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_GeometricGoo dimensionIn = null;

            // With no input, or input that cannot be read, the component sets no outputs.
            if (!DA.GetData(0, ref dimensionIn))
                return;

            // Each list gets at most one entry per run, except the control points, which for a
            // leader take one entry per leader point.
            List<double> values     = new List<double>();
            List<string> texts      = new List<string>();
            List<Plane> planes      = new List<Plane>();
            List<Point3d> ctrlPts   = new List<Point3d>();
            List<string> styleNames = new List<string>();

            //test type
            if(dimensionIn is SelretoLinearDimension)
            {
                SelretoLinearDimension lDim = (SelretoLinearDimension) dimensionIn;
                values.Add(lDim.Value.NumericValue);
                texts.Add(lDim.Value.PlainText);

                //Plane/Vector info
                //The Plane property of a GenericAnnotation takes the dimensions plane!! the StaticPlane property belongs to the hook
                Plane pln = lDim.Value.Plane;
                planes.Add(pln); //dimension plane

                // Arrowhead ends are 2D coordinates in the dimension plane and are mapped into
                // world space here.
                ctrlPts.Add(PtOnPln(lDim.Value.Arrowhead1End, pln)); //Start from plane Location
                ctrlPts.Add(PtOnPln(lDim.Value.Arrowhead2End, pln)); //Start from plane Location

                // A new default style stands in when none is assigned, so reading Name never hits
                // a null here.
                DimensionStyle dimStyle = new DimensionStyle();
                if (lDim.Value.DimensionStyle != null)
                {
                    dimStyle = lDim.Value.DimensionStyle;
                }
                styleNames.Add(dimStyle.Name);

            } else if(dimensionIn is SelretoAngularDimension)
            {
                SelretoAngularDimension aDim = (SelretoAngularDimension)dimensionIn;
                values.Add(aDim.Value.NumericValue);
                texts.Add(aDim.Value.PlainText);

                //Plane/Vector info
                //The Plane property of a GenericAnnotation takes the dimensions plane!! the StaticPlane property belongs to the hook
                Plane pln = aDim.Value.Plane;
                planes.Add(pln); //dimension plane

                Arc arc = aDim.arc;

                // An invalid arc adds no points, so Points stays empty for that input.
                if (arc.IsValid)
                {
                    ctrlPts.Add(arc.StartPoint);
                    ctrlPts.Add(arc.EndPoint);
                }

                DimensionStyle dimStyle = new DimensionStyle();
                if (aDim.Value.DimensionStyle != null)
                {
                    dimStyle = aDim.Value.DimensionStyle;
                }
                styleNames.Add(dimStyle.Name);

            }else if(dimensionIn is SelretoLeader)
            {
                SelretoLeader ldrIn = (SelretoLeader)dimensionIn;

                texts.Add(ldrIn.Text);

                //Plane/Vector info
                //The Plane property of a GenericAnnotation takes the dimensions plane!! the StaticPlane property belongs to the hook
                Plane pln = ldrIn.Plane;
                planes.Add(pln); //dimension plane

                // Every leader point is passed through, so the number of control points follows
                // the leader.
                Point3d[] leaderPoints = ldrIn.pts;

                ctrlPts.AddRange(leaderPoints);

                DimensionStyle dimStyle = new DimensionStyle();
                dimStyle = ldrIn.DimStyle;                
                styleNames.Add(dimStyle.Name);

            } else
            {
                // Unsupported input only raises a warning and sets no outputs.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input is not a compatible dimension");
                return;
            }

            DA.SetDataList(0, values);
            DA.SetDataList(1, texts);
            DA.SetDataList(2, planes);
            DA.SetDataList(3, ctrlPts);
            DA.SetDataList(4, styleNames);
        }

        /// <summary>
        /// Maps plane-local (X, Y) to world space. For example, (3, 2) on a plane at (10, 0, 0)
        /// with world X and Y axes gives (13, 2, 0).
        /// </summary>
        public Point3d PtOnPln(Point2d pt2d, Plane pln)
        {
            return pln.PointAt(pt2d.X, pt2d.Y);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                 return Properties.Resources.Component_DeDim;
            }
        }
    }
}
