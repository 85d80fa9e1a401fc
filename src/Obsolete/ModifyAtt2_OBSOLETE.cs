using System;
using System.Collections.Generic;
using System.Resources;
using System.Collections.Specialized;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Selreto.Properties;

namespace Selreto.Obsolete
{
  /// <summary>
  /// Hidden component that writes name, layer, material, color and user strings onto an existing
  /// document object. It only does this while Modify is true.
  /// </summary>
  public class ModifyAtt2_OBSOLETE : GH_Component
  {
    /// <summary>
    /// This flag persists between solves. It is cleared at the end of a full run, when the
    /// attributes are missing, when the geometry is not a document object and when a reference
    /// object is found. If a solve returns early for missing geometry while the flag is true, the
    /// next solve skips reading Modify and stays active.
    /// </summary>
    private bool activate = false;
    public override GH_Exposure Exposure //hides the component from the UI.
    {
      get { return GH_Exposure.hidden; }
    }
    /// <summary>
    /// Initializes a new instance of the ModifyAtt2_OBSOLETE class.
    /// </summary>
    public ModifyAtt2_OBSOLETE()
      : base("Modify Attributes", "ModifyAtt", "Modify Rhino object attributes",
          "Selreto", "Z_Obsolete")
    {
    }

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddGenericParameter("Geometry", "G", "Geometry to modify", GH_ParamAccess.item);
      pManager.AddGenericParameter("Attributes", "A", "Object attributes to modify", GH_ParamAccess.item);
      pManager.AddBooleanParameter("Modify", "M", "Activate. Modify Rhino object attributes", GH_ParamAccess.item, false);

      pManager[1].Optional = true;
      pManager[2].Optional = true;

    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.list);
    }

    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
    /// to store data in output parameters.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {

      if (!activate)
      {
        if (!DA.GetData("Modify", ref activate))
          return;
      }
      if (!activate)
        return;

      RhinoDoc doc = RhinoDoc.ActiveDoc;

      //need to collect input from all the input parameters
      object geom = null;
      if (!DA.GetData(0, ref geom))
        return;

      SelretoAttributes F_UA = new SelretoAttributes();
      if (!DA.GetData(1, ref F_UA))
      {
        activate = false;
        return;
      }

      if (activate)
      {
        List<string> retval = new List<string>();

        System.Guid geomid_G = new System.Guid();
        geomid_G = FrontUTFunctions.get_id(geom);
        // Only document objects can be changed; geometry outside the document gives an empty id
        // and nothing is written.
        if (geomid_G.Equals(System.Guid.Empty))
        {
          activate = false;
          return;
        }


        Rhino.DocObjects.RhinoObject returnedObject = FrontUTFunctions.get_objRef(geomid_G).Object();
        // Objects coming from worksession files are read-only here, so the flag is reset and a
        // warning is shown.
        if (returnedObject.IsReference)
        {
          //The object cannot be modified
          this.activate = false;
          this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Object is in a worksessioned file and cannot be modified");
          return;
        }
        Rhino.DocObjects.ObjectAttributes attributes = returnedObject.Attributes;


        string layerName = F_UA.LayerName;
        // The layer is applied only for a non-empty valid name. The call beforehand fills in the
        // layer index that is copied.
        if (!string.IsNullOrEmpty(layerName) && Rhino.DocObjects.Layer.IsValidName(layerName))
        {
          FrontUTFunctions.addLayer(ref F_UA, doc);
          attributes.LayerIndex = F_UA.LayerIndex;
        }


        FrontUTFunctions.addMaterial(ref F_UA, doc);
        // An index of -1 means no material, and the object keeps its current one.
        if (F_UA.MaterialIndex > -1)
          attributes.MaterialIndex = F_UA.MaterialIndex;


        string name = F_UA.Name;
        if (!string.IsNullOrEmpty(name))
        {
          name = name.Trim();
          attributes.Name = name;
        }

        // Color is written only when the attributes do not ask for layer color and hold a
        // non-empty color. The plot color is set to the same color.
        if (F_UA.ColorSource != ObjectColorSource.ColorFromLayer)
        {
          System.Drawing.Color col = F_UA.ObjectColor;
          if (!col.IsEmpty)
          {
            attributes.ColorSource = ObjectColorSource.ColorFromObject;
            attributes.ObjectColor = col;

            attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
            attributes.PlotColor = col;
          }
        }

        NameValueCollection userStrings;
        //deal with geometry base data such as wire density, curve start & end and dimension, without exposing them to the user attributes.
        FrontUTFunctions.dealWithGB(geomid_G, F_UA, doc, true);
        userStrings = F_UA.GetUserStrings();

        if (userStrings.Count > 0)
        {
          for (int k = 0; k <= userStrings.Count - 1; k++)
          {
            string key = userStrings.GetKey(k).ToString();
            // Only the first value of each key is written, even when the collection holds several
            // values for that key.
            string value = userStrings.GetValues(key)[0];
            attributes.SetUserString(key, value);
          }
        }

        DA.SetDataList(0, retval);

        // Nothing reaches the document until this commit. The attributes copy is disposed only
        // after it. The message output is always an empty list.
        returnedObject.CommitChanges();

        attributes.Dispose();
      }
      activate = false;
    }

    protected override System.Drawing.Bitmap Icon
    {
      get
      {
        return Properties.Resources.ChangeAtt;
      }
    }

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid
    {
      get { return new Guid("{5155553a-0f4b-436d-be56-a028940e3eba}"); }
    }
  }
}
