/*
 * Lists the IDs of document objects whose effective colour matches an input colour. The effective
 * colour is the layer colour for objects that take colour from their layer, and the object colour
 * otherwise. Two context-menu toggles, stored as component values, narrow the search:
 * "OnlyVisible" and "OnlyReferenced" (worksession objects). Each toggle re-solves the component,
 * and "Update Component" forces a recompute and a redraw. IDlist and myColor keep the last solve's
 * result. OnObjectAttributesChanged uses them, through IsObjectExpired, to raise r_expired when an
 * object's effective colour changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Display;
using Selreto.Properties;


namespace Selreto.Obsolete
{
  public class RefColor2_OBSOLETE : GH_Component
  {
    private List<Guid> IDlist = new List<Guid>();
    /// <summary>
    /// Once this is true, OnObjectAttributesChanged returns at once, and nothing in this class sets
    /// it back to false.
    /// </summary>
    private bool r_expired = false;
    Color myColor;
    public override GH_Exposure Exposure //hides the component from the UI.
    {
      get { return GH_Exposure.hidden; }
    }

    private void onOnlyVisible(Object sender, EventArgs e)
    {
      // Flips the stored setting. Because the value persists with the component, the checkmark
      // drawn in AppendAdditionalMenuItems reflects it.
      bool setting = !this.GetValue("OnlyVisible", false);
      this.SetValue("OnlyVisible", setting);

      this.ExpireSolution(true);
    }
    private void onOnlyReferenced(Object sender, EventArgs e)
    {
      bool setting = !this.GetValue("OnlyReferenced", false);
      this.SetValue("OnlyReferenced", setting);

      this.ExpireSolution(true);
    }

    public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
    {
      base.AppendAdditionalMenuItems(menu);
      ToolStripMenuItem updateItem = GH_DocumentObject.Menu_AppendItem(menu, "Update Component", ComponentUpdate);
      updateItem.ToolTipText = "Update component when the Rhino context has changed and you wish to re-reference the appropriate objects";

      ToolStripMenuItem onlyVisible = GH_DocumentObject.Menu_AppendItem(menu, "Only visible objects", onOnlyVisible, true /* enabled */, this.GetValue("OnlyVisible", false));
      onlyVisible.ToolTipText = "When checked, OnlyVisible objects will be referenced";

      ToolStripMenuItem onlyReferenced = GH_DocumentObject.Menu_AppendItem(menu, "Only referenced objects", onOnlyReferenced, true /* enabled */, this.GetValue("OnlyReferenced", false));
      onlyReferenced.ToolTipText = "When checked, only objects from worksession files will be referenced";
    }

    protected override void ValuesChanged()
    {
      // Only the visibility toggle is shown on the component; the referenced-only toggle has no
      // message.
      bool viewport_settings = this.GetValue("OnlyVisible", false);

      if (viewport_settings)
      {
        Message = "Only Visible";
      }
      else
        Message = "";
    }

    private void ComponentUpdate(Object sender, EventArgs e)
    {
      ExpireSolution(true);
      Instances.RedrawAll();
    }

    public RefColor2_OBSOLETE()
      : base("Reference by Color", "RefCol", "Reference Rhino Objects by Color. Also from worksessions",
          "Selreto", "Z_Obsolete")
    {
      IDlist = new List<Guid>();
    }

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddColourParameter("Color", "C", "Object color to reference", GH_ParamAccess.item);
    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.Register_GenericParam("Guid", "ID", "ID's of referenced objects", GH_ParamAccess.list);

    }

    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
    /// to store data in output parameters.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;

      myColor = System.Drawing.Color.Empty;
      if (!DA.GetData(0, ref myColor))
        return;

      // A fresh list each solve means IDs from a previous colour never leak into the output or
      // into IsObjectExpired.
      IDlist = new List<Guid>();

      Rhino.DocObjects.ObjectEnumeratorSettings ObjEnum = new Rhino.DocObjects.ObjectEnumeratorSettings();

      // With OnlyReferenced on, active objects are excluded while reference objects stay included,
      // so only worksession objects are found.
      ObjEnum.ActiveObjects = !this.GetValue("OnlyReferenced", false);
      // With OnlyVisible on, hidden objects are excluded as well as visibility being filtered.
      ObjEnum.VisibleFilter = this.GetValue("OnlyVisible", false);
      ObjEnum.HiddenObjects = !this.GetValue("OnlyVisible", false);
      ObjEnum.ReferenceObjects = true;

      Rhino.DocObjects.RhinoObject[] objs = doc.Objects.FindByFilter(ObjEnum);

      if (objs != null)
      {
        foreach (RhinoObject rO in objs)
        {
          if (IsRelevantObject(rO, myColor, doc))
          {
            IDlist.Add(rO.Id);
          }
        }
      }

      DA.SetDataList(0, IDlist);
    }

    private bool IsRelevantObject(RhinoObject obj, System.Drawing.Color testColor, RhinoDoc doc)
    {
      int col;
      // Objects coloured by layer are matched on the colour of the layer at their LayerIndex, not
      // on their own ObjectColor.
      if (obj.Attributes.ColorSource == ObjectColorSource.ColorFromLayer)
      {
        col = doc.Layers[obj.Attributes.LayerIndex].Color.ToArgb();
      }
      else
      {
        col = obj.Attributes.ObjectColor.ToArgb();
      }
      // ToArgb includes alpha. For example, an input of opaque red (255,255,0,0) does not match a
      // half-transparent red (128,255,0,0).
      if (col.Equals(testColor.ToArgb()))
      {
        return true;
      }
      else
        return false;
    }

    /// <summary>
    /// True if the object was in the last output or its own ObjectColor equals the last input
    /// colour. This test ignores layer colour, so a by-layer object on a matching layer counts only
    /// through IDlist.
    /// </summary>
    private bool IsObjectExpired(RhinoObject obj)
    {
      if (IDlist.Contains(obj.Id))
      {
        return true;
      }
      if (obj.Attributes.ObjectColor.ToArgb().Equals(myColor.ToArgb()))
      {
        return true;
      }
      return false;
    }

    void OnObjectAttributesChanged(Object sender, RhinoModifyObjectAttributesEventArgs e)
    {
      if (r_expired) { return; }

      RhinoDoc doc = RhinoDoc.ActiveDoc;
      if (null == doc) { return; }

      int newColor;
      // Old and new effective colours are worked out the same way as in IsRelevantObject, so that
      // layer-driven colour changes are noticed.
      if (e.NewAttributes.ColorSource == ObjectColorSource.ColorFromLayer)
      {
        newColor = doc.Layers[e.NewAttributes.LayerIndex].Color.ToArgb();
      }
      else
      {
        newColor = e.NewAttributes.ObjectColor.ToArgb();
      }

      int oldColor;
      if (e.OldAttributes.ColorSource == ObjectColorSource.ColorFromLayer)
      {
        oldColor = doc.Layers[e.OldAttributes.LayerIndex].Color.ToArgb();
      }
      else
      {
        oldColor = e.OldAttributes.ObjectColor.ToArgb();
      }

      // Attribute edits that leave the effective colour unchanged, such as a rename, do not mark
      // the component expired.
      if (oldColor == newColor)
      {
        return;
      }

      RhinoObject obj = doc.Objects.Find(e.NewAttributes.ObjectId);
      if (null == obj) { return; }

      if (IsObjectExpired(obj))
      {
        r_expired = true;
      }
    }


    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon
    {
      get
      {
        return Properties.Resources.RefColor;
      }
    }

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid
    {
      get { return new Guid("{25c2720f-560a-4c5b-a629-0ee1a87e2cd8}"); }
    }
  }
}
