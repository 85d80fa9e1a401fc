/*
 * Static helpers that read SelreTo metadata, attributes, user strings and layer paths from
 * Grasshopper goo. SelreTo wrappers answer for themselves, while referenced geometric goo is
 * resolved by its ReferenceID in RhinoDoc.ActiveDoc and read from the document object.
 * Non-referenced or unrecognised goo yields null. The rest matches geometry against type names by
 * substrings of the lowercased ToString text, matches text against wildcards through a regex,
 * turns loose input into a SelreToLayer, and splits worksession layer paths at the ".3dm" file
 * name.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using SelreTo.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Rhino.UI;
using System.Windows.Forms;

namespace SelreTo.Utilities
{
  /// <summary>
  /// Each lookup tries SelreTo wrappers first and then falls back to the referenced object in the
  /// active document.
  /// </summary>
  static class Attributes
  {
    // Get the SelreToData stored in the userstring of the Goo
    public static SelreToData GetSelreToData(IGH_Goo ighGoo)
    {
      // ISelreToAttObject is tested before IGH_GeometricGoo, so a SelreTo wrapper that is also
      // geometric goo supplies its own data instead of going through a document lookup.
      switch (ighGoo)
      {
        // case for all goos based on ISelreToAttObject
        case ISelreToAttObject selreTo:
          return selreTo.GetSelreToData();

        // special case for references
        case IGH_GeometricGoo geometricGoo:
          {
            // Geometry that is not referenced has no document object to read, so the result is
            // null.
            if (!geometricGoo.IsReferencedGeometry) return null;

            var rhinoObj = RhinoDoc.ActiveDoc.Objects.FindId(geometricGoo.ReferenceID);
            // The data is built from the live document object, so it reflects that object's
            // current state rather than a copy held by the goo.
            var selreToData = new SelreToData(rhinoObj, RhinoDoc.ActiveDoc);

            return selreToData;
          }

        default:
          return null;
      }
    }

    // Get the SelreToAttributes of the Goo
    public static ObjectAttributes GetAttributes(IGH_Goo ighGoo)
    {
      // Cases are tried top to bottom, and the SelreToGeometricGoo<GeometryBase> case must stay
      // ahead of the general IGH_GeometricGoo case to be reached at all.
      switch (ighGoo)
      {
        // case for all goos based on ISelreToAttObject
        case ISelreToAttObject selreTo:
          return selreTo.GetObjectAttributes();

        // another case for anything else that is a geometric goo
        case SelreToGeometricGoo<GeometryBase> selreToGeometricGoo:
          {
            if (!selreToGeometricGoo.IsReferencedGeometry) return null;

            var rhinoObj = RhinoDoc.ActiveDoc.Objects.FindId(selreToGeometricGoo.ReferenceID);

            return rhinoObj.Attributes;
          }

        // special case for references
        case IGH_GeometricGoo geometricGoo:
          {
            if (!geometricGoo.IsReferencedGeometry) return null;

            var rhinoObj = RhinoDoc.ActiveDoc.Objects.FindId(geometricGoo.ReferenceID);

            return rhinoObj.Attributes;
          }

        default:
          return null;

      }
    }

    /// <summary>
    /// Reads one user string by key, using the same wrapper-first, then-reference lookup as the
    /// other getters.
    /// </summary>
    public static string GetUserString(IGH_Goo ighGoo, string key)
    {
      switch (ighGoo)
      {
        // case for all goos based on ISelreToAttObject
        case ISelreToAttObject selreTo:
          return selreTo.GetUserString(key);

        // special case for references
        case IGH_GeometricGoo geometricGoo:
          {
            if (!geometricGoo.IsReferencedGeometry) return null;

            var rhinoObj = RhinoDoc.ActiveDoc.Objects.FindId(geometricGoo.ReferenceID);
            var userString = rhinoObj.Attributes.GetUserString(key);

            return userString;
          }

        default:
          return null;
      }
    }

    // Create SelreToData from JSON
    public static SelreToData FromJSON(string json)
    {
      // The JSON is loaded into a fresh instance, so nothing carries over from earlier data.
      var result = new SelreToData();
      result.FromJSON(json);
      return result;
    }

    // Get the path of the layer containing the goo
    public static string GetFullLayerPath(IGH_Goo ighGoo)
    {
      switch (ighGoo)
      {
        // case for all goos based on ISelreToAttObject
        case ISelreToAttObject selreTo:
          return selreTo.GetFullPath();
        // special case for references
        case IGH_GeometricGoo geometricGoo:
          {
            if (!geometricGoo.IsReferencedGeometry) return null;

            var rhinoObj = RhinoDoc.ActiveDoc.Objects.FindId(geometricGoo.ReferenceID);
            // The object's LayerIndex is looked up in the layer table, and FullPath gives the
            // nested path of that layer.
            var layerPath = RhinoDoc.ActiveDoc.Layers.FindIndex(rhinoObj.Attributes.LayerIndex).FullPath;

            return layerPath;
          }

        default:
          return null;
      }
    }

    // Get all user values from a list of keys
    public static List<string> GetUserValues(IGH_Goo ighGoo, List<string> searchKeys)
    {
      // A null result here means the goo has no attributes at all, which is kept apart from an
      // empty list.
      var attributes = GetAttributes(ighGoo);
      if (attributes == null) return null;

      var userValues = new List<string>();
      // One entry is added per search key, in key order, so index i of the result belongs to
      // searchKeys[i].
      foreach (string value in searchKeys.Select(key => attributes.GetUserString(key)))
      {
        // An empty value is turned into null, so callers see blank values as absent.
        userValues.Add(value == string.Empty ? null : value);
      }

      return userValues;
    }

    // Recover the export name stored in the object attributes
    public static string GetBakeName(ObjectAttributes objectAttributes)
    {
      var exportName = string.Empty;

      // A plain "BakeName" key takes priority over the bracketed form below.
      exportName = objectAttributes.GetUserString("BakeName");

      if (!string.IsNullOrEmpty(exportName)) return exportName;

      var userKeys = objectAttributes.GetUserStrings().AllKeys;
      const string prefix = "BakeName(";
      // A key shaped like "BakeName(Wall)" has length 14, and Substring(9, 4) strips the
      // 9-character prefix and the closing bracket to give "Wall". If several keys match, the last
      // one wins. If none match, the value read above is returned.
      foreach (var key in from key in userKeys
        where key.StartsWith(prefix)
        select key)
      {
        exportName = key.Substring(9, key.Length - 10);
      }

      return exportName;
    }

    #region Geometry

    // Return the rhino type name from geometric goo
    public static string GetRhinoTypeFromGeometricGoo(IGH_GeometricGoo goo)
    {
      // Null is checked first, and the SelreTo wrapper types come before the default case, which
      // converts to RhinoCommon geometry.
      switch(goo)
      {
        case null:
          return null;

        case SelreToAttributedGeometry attributedGeometry:
          return attributedGeometry.TypeName;
        
        case SelreToGhost ghost:
          return ghost.TypeName;

        case SelreToGeometricGoo<GeometryBase> unboundGoo:
          return unboundGoo.TypeName;

        default:
          string rhinoTypeName = GH_Convert.ToGeometryBase(goo).ToString();
          // The namespace is removed, along with the dot after it, so "Rhino.Geometry.Brep"
          // becomes "Brep".
          if (rhinoTypeName.StartsWith("Rhino.Geometry")) rhinoTypeName = rhinoTypeName.Substring(15, rhinoTypeName.Length - 15);
          return rhinoTypeName;
      }
    }

    // Return the rhino geometry subtype
    internal static string GetGeometrySubType(IGH_GeometricGoo ighGeometricGoo)
    {
      // A ghost reports its stored type name without any geometry conversion.
      if (ighGeometricGoo is SelreToGhost ghost) return ghost.TypeName;

      var geometry = GH_Convert.ToGeometryBase(ighGeometricGoo);

      switch (geometry)
      {
        case null:
          return "null";
        case Brep brep:
          // A Brep with one face counts as a "Surface" and one with more faces as a "Polysurface".
          return brep.Faces.Count > 1 ? "Polysurface" : "Surface";
        case PolylineCurve polylineCurve:
          return "Polyline";
        default:
          return geometry.ToString();
      }
    }

    // Return true if the geometry is the provided rhino type
    public static bool IsGeometryTypeMatch(IGH_GeometricGoo ighGeometricGoo, string searchGeometryType)
    {
      // if no object provided return false
      if (ighGeometricGoo == null) return false;

      // Matching works on substrings of the lowercased ToString text, so the order and wording of
      // those strings decide each result.
      var objectType = ighGeometricGoo.ToString().ToLower();

      // workaround for Point.ToString not outputting 'point'.
      if (objectType.StartsWith("{")) objectType = "point";

      switch (searchGeometryType)
      {
        case "Point":
          return objectType.Contains("point");
        case "Curve":
          return objectType.Contains("curve");
        case "Surface":
          // The EndsWith test is case-sensitive, so "Polysurface" does not end with "Surface" and
          // is left out, while names such as "NurbsSurface" are kept.
          if (GetGeometrySubType(ighGeometricGoo) == "Surface") return true;
          return GetGeometrySubType(ighGeometricGoo).EndsWith("Surface");
        case "Polysurface":
          return GetGeometrySubType(ighGeometricGoo).EndsWith("Polysurface");
        case "Brep":
          // "urface" matches both "surface" and "polysurface" in the lowercased text.
          return objectType.EndsWith("brep") || objectType.Contains("urface");
        case "Block":
          return objectType.Contains("block") || objectType.Contains("instancereference");
          case "Mesh":
          return objectType.Contains("mesh");
        case "Dimension":
          return objectType.Contains("dimension");
        case "LinearDimension":
          return objectType.Contains("lineardimension");
        case "AngularDimension":
          return objectType.Contains("angular");
        case "RadialDimension":
          return objectType.Contains("radialdimension");
        case "Hatch":
          return objectType.Contains("hatch");
        case "TextDot":
          return objectType.Contains("textdot");
        case "SubD":
          return objectType.Contains("subd");
        case "Circle":
          return objectType.Contains("circ");
        case "Ellipse":
          return objectType.Contains("ellip");
        case "Line":
          // Text containing "line" counts as a line unless it is a linear dimension or its subtype
          // is a polyline.
          return (objectType.Contains("line") && !objectType.Contains("linear") && !GetGeometrySubType(ighGeometricGoo).EndsWith("Polyline"));
        case "Polyline":
          return GetGeometrySubType(ighGeometricGoo).EndsWith("Polyline");
        case "Extrusion":
          return objectType.Contains("extrusion");
        case "Arc":
          return objectType.Contains("arc");
        case "Leader":
          return objectType.Contains("leader");
        case "Text":
          return objectType.EndsWith("textentity");
        case "TextEntity":
          return objectType.EndsWith("textentity");
        case "*":
          // "*" accepts any geometry.
          return true;
      }
      // A search type outside the listed cases throws instead of returning false.
      throw new ArgumentOutOfRangeException("searchGeometryType", searchGeometryType, @"No valid search type provided");
    }

    #endregion

    #region wildcard search

    // method for text wildcard search
    public static bool IsTextMatch(string text, string searchPattern, bool caseSensitive = false)
    {
      // Null text never matches, whatever the pattern is.
      if (text == null) return false;

      var pattern = WildcardToRegex(searchPattern);

      return caseSensitive ? Regex.Match(text, pattern).Success : Regex.Match(text, pattern, RegexOptions.IgnoreCase).Success;
    }

    // wildcard conversion function
    public static string WildcardToRegex(string pattern)
    {
      // Regex.Escape turns * and ? into \* and \?, which are then swapped for .* and . in turn,
      // and the anchors force a match on the whole string. For example, "wall*" becomes
      // "^wall.*$".
      return "^" + Regex.Escape(pattern).
          Replace("\\*", ".*").
          Replace("\\?", ".") + "$";
    }
    #endregion

    #region Layer match

    /// <summary>
    /// Turns loose input into a SelreToLayer: an existing layer is passed through, a name is
    /// resolved against the model when it can be, and anything else becomes a default layer.
    /// </summary>
    public static SelreToLayer GetSelreToLayerFromGeneric(object boxedData)
    {
      switch (boxedData)
      {
        case SelreToLayer selreToLayer:
          return selreToLayer;
        case string layerName:
          {
            // With no active document there is no table to search, so a layer that holds only the
            // name is returned.
            if (RhinoDoc.ActiveDoc == null) return new SelreToLayer(layerName);

            // "Walls*" is looked up as "Walls", and the fallback layers below also get the name
            // without the star.
            if (layerName.EndsWith("*")) layerName = layerName.Substring(0, layerName.Length - 1); // remove final star
            var rhinoLayer = GlobalModelReference.ActiveModel.LayerTable.FindByName(layerName);
            if (rhinoLayer == null) return new SelreToLayer(layerName);
            // Falls back to a name-only layer when the table gives no SelreToLayer match.
            return GlobalModelReference.ActiveModel.LayerTable.GetMatch(rhinoLayer) is SelreToLayer match ? match : new SelreToLayer(layerName);
          }
        default:
          // Input that is neither a layer nor a string produces a default SelreToLayer.
          return new SelreToLayer();
      }
    }
    #endregion

    // Get the model file path from the layer path of an object in a worksession
    public static string GetParentPathOfObjectFromWorksession(RhinoObject rhinoObject, RhinoDoc sourceDoc)
    {
      int li = rhinoObject.Attributes.LayerIndex;
      string path = sourceDoc.Layers.FindIndex(li).FullPath;
      // In a worksession, the layer path starts with the model file name, so a path without ".3dm"
      // is taken as not coming from an attached model.
      if (!path.Contains(".3dm")) return null;
      var parts = path.Split(new string[] { ".3dm" }, StringSplitOptions.RemoveEmptyEntries);
      // For "site.3dm::Walls", the split gives "site", and re-appending the extension returns
      // "site.3dm".
      return parts[0] + ".3dm";
    }

    public static string RemoveFileNameFromLayer(string layerFullPath)
    {
      if (string.IsNullOrEmpty(layerFullPath)) return null;
      // "site.3dm::Walls::Doors" gives "Walls::Doors", while a path without ".3dm::" comes back
      // unchanged. Only the part after the first separator is kept.
      return layerFullPath.Split(new string[] { ".3dm::" }, StringSplitOptions.RemoveEmptyEntries).Length > 1 ?
        layerFullPath.Split(new string[] { ".3dm::" }, StringSplitOptions.RemoveEmptyEntries)[1]:
        layerFullPath.Split(new string[] { ".3dm::" }, StringSplitOptions.RemoveEmptyEntries)[0];
    }
  }
}
