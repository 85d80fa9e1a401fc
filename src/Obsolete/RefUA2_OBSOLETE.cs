using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Display;
using Selreto.Properties;

namespace Selreto.Obsolete
{
  /// <summary>
  /// Hidden component that finds document objects carrying a user text key, filtered by value.
  /// Context-menu toggles limit the search to visible objects or to worksession objects.
  /// </summary>
  public class RefUA2_OBSOLETE : GH_Component
  {
    public override GH_Exposure Exposure //hides the component from the UI.
    {
      get { return GH_Exposure.hidden; }
    }

    public override void ExpireSolution(bool recompute)
    {
      base.ExpireSolution(recompute);
    }

    /// <summary>
    /// Each toggle flips a value stored on the component and expires the solution, so the search
    /// reruns with the new filter.
    /// </summary>
    private void onOnlyVisible(Object sender, EventArgs e)
    {
      bool setting = !GetValue("OnlyVisible", false);
      SetValue("OnlyVisible", setting);

      ExpireSolution(true);
    }
    private void onOnlyReferenced(Object sender, EventArgs e)
    {
      bool setting = !GetValue("OnlyReferenced", false);
      SetValue("OnlyReferenced", setting);

      ExpireSolution(true);
    }

    /// <summary>
    /// The check state of each menu item is read from the stored value, so it matches the filter
    /// used in the last solve.
    /// </summary>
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

    /// <summary>
    /// Only the visible-objects toggle shows a message under the component; the worksession toggle
    /// shows none.
    /// </summary>
    protected override void ValuesChanged()
    {
      bool viewport_settings = this.GetValue("OnlyVisible", false);

      if (viewport_settings)
      {
        Message = "Only Visible";
      }
      else
        Message = "";
    }

    /// <summary>
    /// Reruns the search on request after the Rhino document has changed.
    /// </summary>
    private void ComponentUpdate(Object sender, EventArgs e)
    {
      ExpireSolution(true);
      Instances.RedrawAll();
    }

    public RefUA2_OBSOLETE()
      : base("Reference by User Atributes", "RefUA", "Reference objects from Rhino based on Key-Value attributes",
          "Selreto", "Z_Obsolete")
    {
    }

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddTextParameter("Key", "K", "Key to match with referenced objects", GH_ParamAccess.item);
      // The default value "*" stands for any value of the key.
      pManager.AddTextParameter("Val", "V", "Value to match with referenced objects", GH_ParamAccess.tree, "*");
    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.Register_GenericParam("Guid", "ID", "ID of referenced object", GH_ParamAccess.list);
    }

    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
    /// to store data in output parameters.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;

      //Get input defined by key
      string szKey = string.Empty;

      if (!DA.GetData(0, ref szKey))
        return;
      // The key is trimmed before the search, so " Type " finds objects keyed "Type".
      szKey = szKey.Trim();

      //Retreive list of values and, if validated, process this
      GH_Structure<GH_String> szValue = new GH_Structure<GH_String>();
      if (!DA.GetDataTree(1, out szValue))
        return;
      string myValue = string.Empty;

      List<GH_String> myStrings = szValue.FlattenData();
      if (myStrings.Count.Equals(1))
      {
        string testStinger = myStrings[0].ToString().Trim();
        if (testStinger.Equals("*"))
          myValue = null;
      }

      DataTree<object> retval = new DataTree<object>();

      //setup the enumerator settings to find 
      RhinoObject[] objs = new RhinoObject[] { };
      ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
      // Turning on OnlyReferenced switches off normal objects, which leaves only worksession
      // reference objects. Reference objects are always allowed. Turning on OnlyVisible enables
      // the visibility filter and excludes hidden objects.
      settings.ActiveObjects = !this.GetValue("OnlyReferenced", false);
      settings.VisibleFilter = this.GetValue("OnlyVisible", false);
      settings.HiddenObjects = !this.GetValue("OnlyVisible", false);
      settings.ReferenceObjects = true;
      //use the version with enumerator settings to filter against visible, hidden, and workessioned things
      objs = doc.Objects.FindByUserString(szKey, "*", false, false, true, settings);
      // When no object has the key, the output is left unset.
      if (objs.Length.Equals(0))
      {
        return;
      }

      List<RhinoObject> existingObjects = new List<RhinoObject>(objs);

      int currentIteration = DA.Iteration;
      // The branch path comes from the iteration, so each iteration writes its matches to its own
      // branch.
      GH_Path iterationPath = FrontUTFunctions.getBranchPathByIteration(this, currentIteration);
      //also, filter against found objects with the key, filtering against value.
      retval = FrontUTFunctions.filterUT(existingObjects, szKey, szValue, currentIteration,iterationPath);

      DA.SetDataTree(0, retval);
    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon
    {
      get
      {
        return Properties.Resources.RefUT;
      }
    }

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override System.Guid ComponentGuid
    {
      get { return new System.Guid("{26986b07-f4df-4d83-90b2-5ea060870945}"); }
    }
  }
}
