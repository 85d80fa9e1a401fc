/*
 * Builds one SelretoAttributes bundle from optional name, layer, colour, material and paired user
 * key/value inputs. It outputs the bundle only when at least one of these actually contributed
 * data. Text inputs are trimmed. A layer name is used only if Rhino accepts it. User strings are
 * applied only when the key and value counts match. The material is resolved by
 * FrontUTFunctions.defineMaterial, and it counts as data only if it leaves the material source set
 * to the object. Plot weight and wire density are set on every solve, but they never make the
 * bundle count as data.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Rhino.Geometry;
using Rhino.DocObjects;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Selreto.Properties;


namespace Selreto.Obsolete
{
  public class ObjAtt2_OBSOLETE : GH_Component
  {
    public override GH_Exposure Exposure
    {
      get { return GH_Exposure.hidden; }
    }

    public ObjAtt2_OBSOLETE()
      : base("Object Attributes", "Attributes", "Create a set of attributes to bake with objects",
          "Selreto", "Z_Obsolete")
    {
    }

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddTextParameter("Name", "N", "Name of baked object", GH_ParamAccess.item);
      pManager.AddTextParameter("Layer", "L", "Layer to bake to. ParentLayer::SubLayer will bake to SubLayer. If left blank, objects will be baked to active layer.", GH_ParamAccess.item);
      pManager.AddColourParameter("Color", "C", "Color of baked object. Omitting will set color to byLayer", GH_ParamAccess.item);
      pManager.AddGenericParameter("Material", "M", "Material of baked object", GH_ParamAccess.item);
      pManager.AddTextParameter("User Keys", "K", "User keys to relate to user values of the next input", GH_ParamAccess.list);
      pManager.AddTextParameter("User Values", "V", "User values to relate to user keys of the previous input", GH_ParamAccess.list);

      // Every input is optional, so a solve with nothing connected still runs and simply produces
      // no attributes.
      pManager[0].Optional = true;
      pManager[1].Optional = true;
      pManager[2].Optional = true;
      pManager[3].Optional = true;
      pManager[4].Optional = true;
      pManager[5].Optional = true;
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.Register_GenericParam("Object Attributes", "A", "Attributes to bake with Geometry");
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      string objName = null;
      DA.GetData(0, ref objName);
      if (!string.IsNullOrEmpty(objName))
      {
        objName = objName.Trim();
      }
      string szLayer = null;
      DA.GetData(1, ref szLayer);
      if (!string.IsNullOrEmpty(szLayer))
      {
        szLayer = szLayer.Trim();
      }
      // If no colour arrives, the component keeps this default instance, and the IsValid test
      // below decides between object colour and layer colour.
      GH_Colour objColor = new GH_Colour();
      DA.GetData(2, ref objColor);
      // With no material input, this placeholder object is what defineMaterial receives.
      object Mat = new object();
      DA.GetData(3, ref Mat);
      List<string> usrKeys = new List<string>();
      DA.GetDataList(4, usrKeys);
      List<string> usrValues = new List<string>();
      DA.GetDataList(5, usrValues);

      SelretoAttributes attributes = new SelretoAttributes();
      // Set by each input that contributes something; only the material source, not plot weight or
      // wire density, can also set it later.
      bool objHasData = false;




      if (!string.IsNullOrEmpty(objName))
      {
        objName.Trim();

        attributes.Name = objName;
        objHasData = true;

      }
      if (objColor.IsValid)
      {
        // Display colour and plot colour are both taken from the object, so prints match the
        // viewport colour.
        attributes.ColorSource = ObjectColorSource.ColorFromObject;
        attributes.ObjectColor = objColor.Value;

        attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
        attributes.PlotColor = objColor.Value;

        objHasData = true;

      }
      else
      {
        // Falling back to layer colour with a fully transparent black keeps a stale object colour
        // out of the bundle.
        attributes.ColorSource = ObjectColorSource.ColorFromLayer;
        attributes.ObjectColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
      }
      if (!string.IsNullOrEmpty(szLayer) && Layer.IsValidName(szLayer))
      {
        attributes.LayerName = szLayer;

        objHasData = true;
      }

      if (usrKeys.Count > 0)
      {
        // Keys and values pair by index. For example, 3 keys with 2 values adds nothing and only
        // raises the warning.
        if (usrKeys.Count == usrValues.Count)
        {
          for (int i=0; i<=usrKeys.Count-1; i++)
          {
            string key = usrKeys[i].ToString();
            if (string.IsNullOrEmpty(key))
              continue;
            key = key.Trim();
            //ignore the check for nickname attributes, becaues the set method in attributes already knows how to deal with adding this as nickname.
            if (key.Equals("@Nickname"))
              continue;
            if (usrValues[i] == null)
              continue;
            string value = usrValues[i].ToString();
            value = value.Trim();

            // A value made only of spaces trims to empty and is dropped. For example, keys ["a",
            // "b"] with values ["1", "  "] store only a=1.
            if (string.IsNullOrEmpty(key) | string.IsNullOrEmpty(value))
              continue;
            attributes.SetUserString(key, value);
            objHasData = true;
          }
        }
        else
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The number of keys should match the number of values. Make sure that each branch of your tree has an equal number of keys and values.");
        }
      }

      // Plot weight is forced to come from the object with a value of 0.0, on every solve.
      attributes.PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromObject;
      attributes.PlotWeight = 0.0;

      FrontUTFunctions.defineMaterial(Mat, ref attributes);



      // Only a material that set the source to the object counts as data; a layer-sourced material
      // alone produces no output.
      if (attributes.MaterialSource == ObjectMaterialSource.MaterialFromObject)
      {
        objHasData = true;
      }
      //A wireDensity of -1 is "locked" to obey the display settings of the objects.  The default when the attributes are created is -1, unlike PlotWeightSource which in the attributes class is "FromLayer".
      attributes.WireDensity = -1;
      // When nothing contributed, the output is left unset for this iteration instead of holding
      // an empty bundle.
      if (objHasData)
      {
        DA.SetData(0, attributes);
        return;
      }
    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon
    {
      get
      {
        return Properties.Resources.ObjAttr;
      }
    }

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid
    {
      get { return new Guid("{e902655c-c21f-4ed0-b532-49a2a17c3673}"); }
    }
  }
}
