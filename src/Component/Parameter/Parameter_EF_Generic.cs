/*
 * Provides a generic parameter whose TypeName is "EF_Data", the marker the data components check
 * when they take output names from their sources. It keeps nicknames consistent along chains of
 * these parameters: on a NickName or Description change it takes a name from its last source, then
 * pushes its own nickname down through every EF_Data recipient recursively. Its "Link/Propagate"
 * menu item creates another hidden instance, wires it to this one, places it on the canvas and
 * pans the view. Incoming data is cast with EF_GH_Convert.ToGoo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;

using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Gradient;

using GH_IO.Serialization;

using Selreto;

// End Namespaces
namespace Selreto.Component.Parameter
{
    public class Parameter_EF_Generic : Param_GenericObject
    {
        /// <summary>
        /// Holds the nickname as it stood at the end of the most recent change event.
        /// </summary>
        private string _oldNick;

        public Parameter_EF_Generic()
        {
            // The handler is attached in the constructor, so every instance reacts, including
            // those created by Propagate.
            ObjectChanged += EF_Generic_ObjectChanged;
        }

    #region Parameter Exoposure
        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.Selreto_DataDescription;
            }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // The parameter is hidden from the toolbar when a type by this name resolves, and
                // otherwise it appears in the primary section.
                if (Type.GetType("Parameter_AG_Generic") != null)
                {
                    return GH_Exposure.hidden;
                }
                else
                {
                    return GH_Exposure.primary;
                }
                
            }
        }
    #endregion

    #region Add Additional Menu Items       
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            GH_DocumentObject.Menu_AppendItem(menu, "Link/Propagate", Propagate).ToolTipText = "Add another description to the canvas and connect to this instance";

        }

    #endregion

    #region Additional Menu Methods
        /// <summary>
        /// A new instance is placed below the existing EF_Data recipients, or else to the right of
        /// this parameter. For example, recipients at (400,100) and (380,220) put the new one at
        /// (380,345) with no pan. Without EF_Data recipients it goes to (pivot.X+150, pivot.Y) and
        /// the view pans 150 to the right.
        /// </summary>
        void Propagate(object sender, EventArgs e)
        {
            GH_Canvas canvas = Instances.ActiveCanvas;
            GH_Document ghdoc = Instances.ActiveCanvas.Document;
            PointF parentPivot = Attributes.Pivot;
            float inX = 0;
            float inY = 0;
            float offsetX = 150;
            float offsetY = 125;
            float panY = 0;
            // This 150 is the horizontal pan, matching the 150 offset to the right.
            float panX = offsetX;
            IList<IGH_Param> recipients = Recipients;
            if (recipients.Count > 0)
            {
                List<float> YLocs = new List<float>();
                List<float> XLocs = new List<float>();
                foreach (IGH_Param recipientParam in recipients)
                {
                    String typeName = recipientParam.TypeName;
                    if (typeName == "EF_Data")
                    {
                        YLocs.Add(recipientParam.Attributes.Pivot.Y);
                        XLocs.Add(recipientParam.Attributes.Pivot.X);
                    }
                }
                if (YLocs.Count == 0 || XLocs.Count == 0)
                {
                    inY = parentPivot.Y;
                    inX = parentPivot.X + offsetX;
                }
                else
                {
                    // X and Y are sorted separately, so the leftmost X and the lowest Y can come
                    // from different recipients.
                    YLocs.Sort();
                    XLocs.Sort();
                    float maxY = YLocs[YLocs.Count - 1];
                    float commonX = XLocs[0];
                    inY = maxY + offsetY;
                    inX = commonX;
                    panY = 0;
                    panX = 0;
                }
            }
            else
            {
                inY = parentPivot.Y;
                inX = parentPivot.X + offsetX;
            }
            
            IGH_Param childParam = AddParam(new PointF(inX, inY), canvas, ghdoc);
            // The wire is added before ExpireSolution, so the new parameter solves with this
            // parameter's data.
            childParam.AddSource(this);
            childParam.ExpireSolution(true);
            moveView(canvas, panX, panY);
        }

        /// <summary>
        /// The view is moved to the current midpoint shifted by the offsets, at the same zoom,
        /// through a position-type named view applied with SetToViewport. Zero offsets leave the
        /// view where it is.
        /// </summary>
        private void moveView(GH_Canvas canvas, float transX, float transY)
            {
                PointF mid = canvas.Viewport.MidPoint;
                PointF Pt = new PointF(mid.X + transX, mid.Y + transY);
                float z = canvas.Viewport.Zoom;
                GH_NamedView nPt = new GH_NamedView();
                nPt.Type = GH_NamedViewType.Position;
                nPt.Point = Pt;
                nPt.Zoom = z;
                int tSteps = 100;
                nPt.SetToViewport(canvas, tSteps);
            }
            
        /// <summary>
        /// The pivot is set after AddObject, once the object is in the document.
        /// </summary>
        private static IGH_Param AddParam(PointF myPt, GH_Canvas myCanvas, GH_Document grasshopperDocument)
            {
                Parameter_EF_Generic ec = new Parameter_EF_Generic();

                // Hide the component  
                ec.Hidden = true;

                // Add the component to the current document.  This function adds the object and 
                // automatically calls instantiation methods under the hood.
                grasshopperDocument.AddObject(ec,
                                              false,
                                              Instances.ActiveCanvas.Document.ObjectCount + 1);

                // Move the object to the desired location.
                ec.Attributes.Pivot = myPt;

                return ec;
            }

    #endregion

    #region AddToDoc, PreferredCast, EventHandler, PropagateName
        
        /// <summary>
        /// Every instance added to a document is forced hidden, whether pasted, opened or created
        /// by Propagate.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            Hidden = true;
        }
     
        protected override IGH_Goo PreferredCast(object data)
        {
            return EF_GH_Convert.ToGoo(data);
        }

        /// <summary>
        /// Only NickName and Description events cause propagation, but every event updates _oldNick
        /// and expires the preview.
        /// </summary>
        void EF_Generic_ObjectChanged(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e)
        {

            switch (e.Type)
            {
                case GH_ObjectEventType.NickName:
                    {
                        PropagateParamNames(this, _oldNick);
                        break;                         
                    }
                case GH_ObjectEventType.Description:
                    {
                        PropagateDescriptionNames(this, _oldNick);
                        break;
                    }
            }
            // Keep track of the edited name
            _oldNick = NickName;
            this.ExpirePreview(true);

        }


        /// <summary>
        /// The name comes from the last source. An EF_Data source, or one whose ToString contains
        /// "Grasshopper.Kernel.Special", gives its NickName, a proxy parameter stops everything,
        /// and any other source gives its Name. An unchanged name returns before recipients are
        /// renamed. With no sources, nothing happens.
        /// </summary>
        private void PropagateParamNames(IGH_Param currParam, string oldNick)
        {
            int sourceCount = currParam.SourceCount;

            if (sourceCount > 0)
            {
                IGH_Param sourceParam = currParam.Sources[sourceCount - 1];
                String newName = string.Empty;
                string sourceType = sourceParam.ToString();
                if(sourceParam.TypeName.Equals("EF_Data") || sourceType.Contains("Grasshopper.Kernel.Special"))
                {
                    newName = sourceParam.NickName;
                }
                else if (sourceParam is GH_ProxyParameter)
                {
                    return;
                }
                else if (sourceParam != null)
                {
                    if(!sourceParam.TypeName.Equals("EF_Data"))
                    {
                        newName = sourceParam.Name;
                    }

                }

                // Evaluate if it should be changed
                if (newName != string.Empty)
                {
                    if (currParam.NickName == newName) return;
                    currParam.NickName = newName;
                }
                // Do the changing
                renameAllRecipients(currParam);
                
            }
        }

        /// <summary>
        /// Only an EF_Data last source supplies a name. Unlike PropagateParamNames, this method
        /// renames recipients even when there is no source or the name did not change.
        /// </summary>
        private void PropagateDescriptionNames(IGH_Param currParam, string oldNick)
        {
            int sourceCount = currParam.SourceCount;
            if (sourceCount > 0)
            {
                IGH_Param sourceParam = currParam.Sources[sourceCount - 1];
                String newName = string.Empty;
                if (sourceParam.TypeName.Equals("EF_Data"))
                {
                    newName = sourceParam.NickName;
                }

                // Evaluate if it should be changed
                if (newName != string.Empty)
                {
                    currParam.NickName = newName;
                }
            }
            renameAllRecipients(currParam);

        }

        /// <summary>
        /// This walks depth first through EF_Data recipients only, giving each one the nickname of
        /// its parent. ExpireLayout makes each renamed parameter redraw at the width its new label
        /// needs.
        /// </summary>
        private void renameAllRecipients(IGH_Param currParam)
        {
            IList<IGH_Param> recipients = currParam.Recipients;
            foreach (IGH_Param childParam in recipients)
            {
                string type = childParam.TypeName;
                if(type.Equals("EF_Data"))
                {
                    childParam.NickName = currParam.NickName;
                    childParam.Attributes.ExpireLayout();
                    renameAllRecipients(childParam);
                }
            }
        }
    #endregion

        public override string TypeName
        {
            get
            {
                return "EF_Data";
            }
        }

        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("{d56d9dc8-d811-4aea-876b-171460ce6004}");
            }
        }

    }
}
