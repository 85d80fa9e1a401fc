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
  /// Hidden component that returns the user text values for a list of keys from one document object
  /// or from geometry that is not in the document.
  /// </summary>
  public class GetUV_OBSOLETE : GH_Component
  {
    public override GH_Exposure Exposure //hides the component from the UI
    {
      get { return GH_Exposure.hidden; }
    }
    /// <summary>
    /// Initializes a new instance of the GetUV_OBSOLETE class.
    /// </summary>
    public GetUV_OBSOLETE()
      : base("Get User Value [OBSOLETE]", "GetUV", "Returns a user text value corresponding to a user text key",
          "Selreto", "Attributes")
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

      System.Guid geomid_G = System.Guid.Empty;
      geomid_G = FrontUTFunctions.get_id(geom);

      // An empty id means the input is not a document object, so the attributes come from the
      // geometry itself.
      if (geomid_G.Equals(System.Guid.Empty))
      {
        FrontUTFunctions.geometryBaseData(geom, ref att);
      }
      else
      {
        att = FrontUTFunctions.get_objRef(geomid_G).Object().Attributes;
      }

      List<string> retval = new List<string>();
      // No user strings on the object is handled like missing input.
      if (att.UserStringCount.Equals(0))
        work = false;
      //making one big check here as we're sending the same 'null' parameter in each case.

      if (!work)
      {
        // A single key gives one null item; otherwise the output is an empty list.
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
        // The key is used untrimmed. The nickname test ignores case, and the lookup below uses the
        // key as given.
        if (key.ToLower().Contains("@nickname"))
        {                  
          // The nickname key gathers the text between the parentheses of each key containing
          // "Cache", for example "Box" from "Cache(Box)".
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
          string resultOfKey = att.GetUserString(key);
          retval.Add(resultOfKey);
        }
      }
      
      
      // The output shape follows the number of collected values, not the number of keys. One
      // nickname key that matches several "Cache(...)" keys therefore gives a list, and exactly
      // one value gives a single item.
      if (retval.Count > 1)
      {
        DA.SetDataList(0, retval);
        return;
      }
      else if (retval.Count.Equals(1))
      {
        DA.SetData(0, retval[0]);
        return;
      }
      else
      {
        DA.SetData(0, null);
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
      get { return new Guid("{f496d683-a42b-4de7-97a6-254c0528503c}"); }
    }
  }
}
