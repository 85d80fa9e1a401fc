using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using Rhino.Geometry;
using Rhino.DocObjects;
using Grasshopper.Kernel;
using Selreto.Properties;

namespace Selreto.Obsolete
{
  /// <summary>
  /// Hidden component that reads the user text values for a list of keys from one object. The
  /// object is either a document object found by id or geometry that is not in the document.
  /// </summary>
  public class GetUV2_OBSOLETE : GH_Component
  {
    public override GH_Exposure Exposure
    {
      get { return GH_Exposure.hidden; }
    }
    /// <summary>
    /// Initializes a new instance of the GetUV2_OBSOLETE class.
    /// </summary>
    public GetUV2_OBSOLETE()
      : base("Get User Value", "GetUV", "Returns a User Attributes value corresponding to a User Attributes key",
          "Selreto", "Z_Obsolete")
    {
    }

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddGenericParameter("Geometry", "G", "Geometry to evaluate", GH_ParamAccess.item);
      pManager.AddTextParameter("Key", "K", "Key(s) to return Value for", GH_ParamAccess.list);
    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.Register_StringParam("Values", "V", "Values associated with Keys", GH_ParamAccess.tree);
    }

    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
    /// to store data in output parameters.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      //bool that will determine if something worthwhile should be done next
      bool work = true;

      //need to collect input from all the input parameters
      object geom = null;
      if (!DA.GetData(0, ref geom))
        work = false;

      List<string> keys = new List<string>();
      if (!DA.GetDataList(1, keys))
        work = false;

      Rhino.DocObjects.ObjectAttributes att = new Rhino.DocObjects.ObjectAttributes();

      List<string> UAKeys = new List<string>();

      Guid geomid_G = Guid.Empty;
      // An empty id means the input is not a document object, so the attributes are read from the
      // geometry itself instead.
      geomid_G = FrontUTFunctions.get_id(geom);

      if (geomid_G.Equals(Guid.Empty))
      {
        FrontUTFunctions.geometryBaseData(geom, ref att);
      }
      else
      {
        att = FrontUTFunctions.get_objRef(geomid_G).Object().Attributes;
      }

      List<string> retval = new List<string>();
      // An object with no user strings ends the solve the same way as missing input.
      if (att.UserStringCount.Equals(0))
        work = false;
      //making one big check here as we're sending the same 'null' parameter in each case.

      if (!work)
      {
        // With exactly one key the output is a single null item; with any other key count it is an
        // empty list.
        if (keys.Count.Equals(1))
          DA.SetData(0, null);
        else
          DA.SetDataList(0, retval);
        return;
      }

      UAKeys = new List<string>(att.GetUserStrings().AllKeys);

      //call function to return all the values available for the input list of keys.
      for (int i=0; i<=keys.Count-1; i++)
      {
        string key = keys[i];
        // Surrounding whitespace is removed from the key before both the nickname test and the
        // lookup.
        if (!string.IsNullOrEmpty(key))
          key = key.Trim();
        // Any key containing "@nickname", in any case, does no lookup. It collects the text inside
        // the parentheses of every key that contains "Cache". For "Cache(Box)" the split gives
        // ["Cache","Box"] and "Box" is added. Keys with nothing after the first part are skipped.
        if (key != null && key.ToLower().Contains("@nickname"))
        {
          foreach (string userKey in UAKeys)
          {
            if (userKey.Contains("Cache"))
            {
              char[] characters = ("()").ToCharArray();
              string[] split = userKey.Split(characters, StringSplitOptions.RemoveEmptyEntries);
              if (split.Length <= 1) continue;
              retval.Add(split[1]);
            }
          }
        }
        else
        {
          string value = key == null ? null : att.GetUserString(key);
          // A missing or empty value still adds a null, so each looked-up key keeps its own slot
          // in key order.
          if (String.IsNullOrEmpty(value))
            retval.Add(null);
          else
            retval.Add(value);
        }


      }
      
      // The output shape follows the number of keys: more than one key gives a list, and one key
      // gives its first value or null.
      if (keys.Count > 1)
      {
        DA.SetDataList(0, retval);
          return;
      }
      else
      {
        if (retval.Count.Equals(0))
          DA.SetData(0, null);
        else
          DA.SetData(0, retval[0]);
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
        return Properties.Resources.GetUV;
      }
    }

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid
    {
      get { return new Guid("{d5703b91-4843-4aa3-8816-d40faf05f3cb}"); }
    }
  }
}
