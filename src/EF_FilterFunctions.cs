/*
 * Static helpers that move data between Grasshopper goo and Rhino object attributes for the bake
 * and filter components. ModifyEfAttributes writes name, color, layer, user text, material and
 * display defaults into a SelretoAttributes2 passed by ref, and reports problems as a returned
 * string. filterGeo sorts items into a DataTree by comparing each item's value against a tree of
 * exact values and wildcard patterns. It also returns one path list per item, which the
 * List<List<GH_Path>> CreateTree overload replays to place other data the same way. The other
 * helpers read user strings from geometry, referenced objects or attribute wrappers, strip
 * bake-name keys, and build short type labels.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Microsoft.VisualBasic;
using System.Collections.Specialized;

namespace Selreto
{
    public class EF_FilterFunctions
    {
        /// <summary>
        /// Fills efAtt in place. Returns an empty string on success, or an error message when keys
        /// and values differ in count. Every other step runs either way, so the attributes are
        /// still updated when the message is returned.
        /// </summary>
        public static string ModifyEfAttributes(List<string> keys, List<string> values, string name, SelretoLayer efLayer, SelretoColor efColor, object material, ref SelretoAttributes2 efAtt)
        {
            string Error = string.Empty;

            #region name
            if (!string.IsNullOrEmpty(name))
            {
                name.Trim();
                efAtt.Attributes.Name = name;
            }



            #endregion

            #region object color
            // A valid color in BySource mode keeps its own source, and any other mode forces
            // ColorFromObject. The object color value is written in both cases.
            if (efColor.IsValid)
            {
                if (efColor.mode == SelretoColor.ColorMode.BySource)
                {
                    efAtt.Attributes.ColorSource = efColor.source;
                }
                else
                {
                    efAtt.Attributes.ColorSource = ObjectColorSource.ColorFromObject;
                }
                efAtt.Attributes.ObjectColor = efColor.Value;

                // Plot color source mirrors efColor.source even when the mode forced
                // ColorFromObject above. Any source other than object, layer or parent maps to the
                // object plot color.
                if (efColor.source == ObjectColorSource.ColorFromObject)
                {
                    efAtt.Attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
                }
                else if (efColor.source == ObjectColorSource.ColorFromLayer)
                {
                    efAtt.Attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromLayer;
                }
                else if (efColor.source == ObjectColorSource.ColorFromParent)
                {
                    efAtt.Attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromParent;
                }
                else
                {
                    efAtt.Attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
                }
                efAtt.Attributes.PlotColor = efColor.Value;

            }
            else
            {
                // Without a valid color the object falls back to its layer color, and the object
                // color is set to fully transparent black.
                efAtt.Attributes.ColorSource = ObjectColorSource.ColorFromLayer;
                efAtt.Attributes.ObjectColor = Color.FromArgb(0, 0, 0, 0);
            }
            #endregion

            #region layer

            // A null layer leaves the layer efAtt already carries. Otherwise a new SelretoLayer
            // wrapper is built through the copy constructor.
            if (efLayer != null)
            {
                SelretoLayer temp = new SelretoLayer(efLayer);
                efAtt.Layer = temp;
            }


            #endregion

            #region user text

            string key;
            string value;

            // User strings are written only when keys and values pair up one to one. An empty key
            // list writes nothing and raises no error.
            if (keys.Count > 0)
            {
                if (keys.Count == values.Count)
                {
                    for (int i = 0; i <= values.Count - 1; i++)
                    {
                        key = keys[i].ToString();
                        if (!string.IsNullOrEmpty(key))
                        {
                            key = key.Trim();
                            // The reserved keys @Nickname and @BakeName are never stored as user
                            // text. Pairs with a null value, or with a key or trimmed value that
                            // is empty, are also dropped.
                            if (!key.Equals("@Nickname"))
                            {
                                if (!key.Equals("@BakeName"))
                                {
                                    if (values[i] != null)
                                    {

                                        value = values[i].ToString();
                                        value = value.Trim();


                                        if ((!string.IsNullOrEmpty(key) & (!string.IsNullOrEmpty(value))))
                                        {
                                            efAtt.Attributes.SetUserString(key, value);

                                        }
                                    }
                                }

                            }

                        }

                    }
                }
                else
                {
                    Error = "The number of keys should match the number of values. Make sure that each branch of your tree has an equal number of keys and values.";
                }

            }
            #endregion

            #region more object propertiesSt
            // Plot weight source and wire density are reset on every call, whatever efAtt held
            // before.
            efAtt.Attributes.PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromLayer;
            #endregion

            #region material

            // A null material leaves efAtt.Material unchanged; anything else is converted through
            // FrontUTFunctions.defineMaterial.
            if (material != null)
            {
                Material thisMaterial = FrontUTFunctions.defineMaterial(material);
                efAtt.Material = thisMaterial;


            }



            #endregion

            #region wire

            efAtt.Attributes.WireDensity = -1;
            #endregion

            return Error;



        }



        /// <summary>
        /// Places each item of goos on every branch whose filter value matches getValue(item, key).
        /// Values in valTree without * or ? are exact matches, compared upper-cased unless
        /// caseSensitive. Values that contain * or ? are patterns tested with
        /// FrontUTFunctions.isPatternMatch. pathLists gets one entry per item, in item order.
        /// </summary>
        public static DataTree<T> filterGeo<T>(List<T> goos, string key, GH_Structure<GH_String> valTree, GH_Path rootPath, Func<T, string, string> getValue, out List<List<GH_Path>> pathLists, bool caseSensitive = false)
        {
            pathLists = new List<List<GH_Path>>();
            Dictionary<string, List<GH_Path>> pathDict = new Dictionary<string, List<GH_Path>>();
            Dictionary<string, List<GH_Path>> pathDictContain = new Dictionary<string, List<GH_Path>>();
            DataTree<T> newTree = new DataTree<T>();
            // The value tree is duplicated before grafting, so valTree itself is not restructured.
            // Grafting gives every value its own branch: a branch {0} holding "A" and "B*" becomes
            // {0;0} and {0;1}.
            GH_Structure<GH_String> newValTree = valTree.Duplicate();
            newValTree.Graft(GH_GraftMode.GraftAll);

            IList<GH_Path> newValPaths = newValTree.Paths;
            string pathValue = string.Empty;

            List<GH_String> valList = newValTree.FlattenData();
            // A value tree holding a single null item yields an empty tree containing only that
            // branch path, without the root prefix, and pathLists stays empty.
            if (valList.Count.Equals(1))
            {
                if(valList[0] == null)
                {
                    newTree.EnsurePath(newValPaths[0]);
                    return newTree;
                }
                if (valList[0].ToString().Trim().Equals("*"))
                {
                    pathValue = "*";
                    
                }
            }


            foreach (GH_Path vPath in newValPaths)
            {

                // Each output path is rootPath followed by the grafted value path, so with
                // rootPath {2} the path {0;1} becomes {2;0;1}. Invalid combined paths are skipped,
                // so their values never match anything.
                List<int> indices = new List<int>(rootPath.Indices);
                indices.AddRange(vPath.Indices);
                GH_Path tempValPath = new GH_Path();
                tempValPath.Indices = indices.ToArray();
                if (tempValPath.Valid)
                {
                    // Every value branch is created even when no item lands on it, which keeps the
                    // output tree aligned with the value tree.
                    newTree.EnsurePath(tempValPath);
                    IList branch = newValTree.get_Branch(vPath);
                    for (int i = 0; i <= branch.Count - 1; i++)//exam each value from a given path
                    {
                        GH_String val = (GH_String)branch[i];
                        if (val != null && val.IsValid)
                        {
                            pathValue = val.ToString();
                            pathValue = pathValue.Trim();
                            //setup value paths here
                            if (pathValue.Contains("*") || pathValue.Contains("?"))//contain key
                            {
                                // A value or pattern that appears on several branches collects all
                                // of its paths under one key, so a matching item is added to each
                                // of those branches.
                                if (pathDictContain.ContainsKey(pathValue))
                                {
                                    pathDictContain[pathValue].Add(tempValPath);

                                }
                                else
                                {
                                    pathDictContain.Add(pathValue, new List<GH_Path> { tempValPath });

                                }
                            }
                            else// without star is the same value
                            {
                                // Exact values are upper-cased here and item values are
                                // upper-cased below, so "wall" and "WALL" match when caseSensitive
                                // is false. Pattern keys are stored as written.
                                if (!caseSensitive)
                                {
                                    pathValue = pathValue.ToUpper();
                                }
                                if (pathDict.ContainsKey(pathValue))
                                {
                                    pathDict[pathValue].Add(tempValPath);

                                }
                                else
                                {
                                    pathDict.Add(pathValue, new List<GH_Path> { tempValPath });

                                }
                            }



                        }
                    }

                }


            }

            //value paths setup, go on to the first tree
            for (int i = 0; i <= goos.Count - 1; i++)
            {
                // A null item keeps its slot in pathLists with a single null path, so the indices
                // stay aligned with goos.
                if (goos[i] == null)
                {
                    pathLists.Add(new List<GH_Path> { (GH_Path)null });
                    continue;
                }
                string value = getValue(goos[i], key);
                List<GH_Path> tempValPaths;
                // An item whose value is null is not placed and adds a single null path to pathLists.
                if (value != null)
                {
                    if (!caseSensitive)
                    {
                        value = value.ToUpper();
                    }
                    // Example: with an exact value "A" on {2;0;0} and caseSensitive false, an item
                    // whose value is "a" becomes "A", is added to {2;0;0}, and its pathLists entry
                    // is [{2;0;0}].
                    if (pathDict.TryGetValue(value, out tempValPaths))
                    {
                        List<GH_Path> tempPaths = new List<GH_Path>();
                        foreach (GH_Path vPath in tempValPaths)
                        {
                            newTree.Add(goos[i], vPath);
                            tempPaths.Add(vPath);
                        }
                        pathLists.Add(tempPaths);

                    }
                    else
                    {
                        // Without an exact match the entry starts as [null]. Pattern matches then
                        // append real paths after that null, and the CreateTree overloads skip the
                        // null.
                        pathLists.Add(new List<GH_Path> { (GH_Path)null });//no value path found
                    }
                    // Patterns are tested even after an exact match. Each matching pattern adds
                    // its paths to the item's list in pathLists, so each item adds one list.
                    if (pathDictContain.Count > 0)
                    {
                        foreach (KeyValuePair<string, List<GH_Path>> item in pathDictContain)
                        {
                            string varVal = item.Key;
                            if (FrontUTFunctions.isPatternMatch(value, varVal, caseSensitive))
                            {
                                tempValPaths = item.Value;
                                List<GH_Path> tempPaths = new List<GH_Path>();
                                foreach (GH_Path vPath in tempValPaths)
                                {
                                    newTree.Add(goos[i], vPath);
                                    tempPaths.Add(vPath);
                                }
                                // The last entry of pathLists is the one just added for this item,
                                // so pattern paths join that item's list.
                                pathLists[pathLists.Count - 1].AddRange(tempPaths);

                            }

                        }

                    }
                }
                else
                {
                    pathLists.Add(new List<GH_Path> { (GH_Path)null });
                }



            }
            return newTree;

        }
        /// <summary>
        /// Splits a user-string collection into parallel keys and values lists, dropping every key
        /// that contains "Cache(" or "BakeName(". The returned name is the text between the first (
        /// and ) of the last such key, so "BakeName(Wall)" gives "Wall". With no such key it is
        /// empty.
        /// </summary>
        public static string RemoveBakeName(NameValueCollection userStrs, out List<string> keys, out List<string> values)
        {
            string bakeName = string.Empty;
            keys = new List<string>(userStrs.AllKeys);
            values = new List<string>();
            for (int i = 0; i < keys.Count; i++)
            {
                string oneKey = keys[i];
                if (oneKey.Contains("Cache(") || oneKey.Contains("BakeName("))
                {
                    bakeName = oneKey.Split('(', ')')[1];
                    keys.Remove(oneKey);
                    // Removing a key shifts the later keys down one place, so the index steps back
                    // to test the key that moved into slot i.
                    i--;
                    
                }
                else
                {
                    values.Add(userStrs[oneKey]);

                }

            }
            return bakeName;
        }
        /// <summary>
        /// Builds a short label by appending a fragment for each word found in the lower-cased
        /// ToString of goo. Text and mesh are detected from the lower-cased TypeName instead.
        /// Several fragments can combine: a string containing "linear" and "dimension" yields
        /// "LnrDimension".
        /// </summary>
        public static string getTypeName(IGH_GeometricGoo goo)
        {
            string typename = goo.TypeName.ToLower();
            string ghtypename = goo.ToString().ToLower();
            string newName = "";
            // Breps are told apart by face count: one face appends Surface and more faces append
            // Polysrf. If the conversion fails, only Brep is appended before the later checks.
            if (ghtypename.Contains("brep"))
            {
                newName += "Brep";
                GeometryBase geo = EF_GH_Convert.ToGeometryBase(goo);
                if(geo != null && geo is Brep)
                {
                    if(((Brep)geo).Faces.Count == 1)
                    {
                        newName += "Surface";
                    }
                    else
                    {
                        newName += "Polysrf";
                    }
                }
                
            }
            if (ghtypename.Contains("surface"))
            {
                newName += "Surface";
            }
            if (ghtypename.Contains("point"))
            {
                newName += "Point";
            }
            // Polyline is tested first because "polyline" also contains "line". The else chain
            // keeps a polyline from also getting Line.
            if (ghtypename.Contains("polyline"))
            {
                newName += "Polyln";
            }
            else
            if (ghtypename.Contains("linear"))
            {
                newName += "Lnr";
            }
            else
            if (ghtypename.Contains("line"))
            {
                newName += "Line";
            }
            if (ghtypename.Contains("curve"))
            {
                newName += "Curve";
            }
            if (ghtypename.Contains("arc"))
            {
                newName += "Arc";
            }
            if (ghtypename.Contains("elliptical"))
            {
                newName += "Ellipse";
            }
            if (ghtypename.Contains("circular"))
            {
                newName += "Circle";
            }
            if (ghtypename.Contains("hatch"))
            {
                newName += "Hatch";
            }

            //new objects
            if (ghtypename.Contains("angular"))
            {
                newName += "Angular";
            }
            if (ghtypename.Contains("dimension"))
            {
                newName += "Dimension";
            }

            if (ghtypename.Contains("dot"))
            {
                newName += "Dot";
            }
            if (ghtypename.Contains("block"))
            {
                newName += "Block";
            }
            if (ghtypename.Contains("leader"))
            {
                newName += "Leader";
            }
            if (typename.Contains("textentity"))
            {
                newName += "Text";
            }
            if (typename.Contains("mesh"))
            {
                newName += "Mesh";
            }

            return newName;
        }

        /// <summary>
        /// Reads the user text that belongs to goo. Referenced geometry reads the attributes of its
        /// document object. Other geometry is traced back through its own (OBJECT_ID) user string.
        /// If (DEF_NAME) is also present, the attributes come from
        /// EF_InstanceDefinitionTable.FindAtt; otherwise they come from the active document object
        /// with that id. Null is returned when goo is null, when nothing is found, or when there is
        /// no (OBJECT_ID).
        /// </summary>
        public static NameValueCollection GetUTFromGoo(IGH_GeometricGoo goo)
        {
            if (goo == null)
            {
                return null;
            }
            RhinoDoc doc = RhinoDoc.ActiveDoc;

            if (goo.IsReferencedGeometry)
            {

                RhinoObject obj = doc.Objects.Find(goo.ReferenceID);
                if (obj == null)
                {
                    return null;
                }
                return (obj.Attributes.GetUserStrings());


            }
            else
            {
                GeometryBase geo = EF_GH_Convert.ToGeometryBase(goo);
                if (geo == null)
                {
                    return null;
                }
                geo.GetUserStrings();
                if (geo.GetUserStrings().AllKeys.Contains("(OBJECT_ID)"))
                {
                    // The stored id must be a Guid string, because the Guid constructor throws on
                    // any other format.
                    Guid guid = new Guid(geo.GetUserStrings()["(OBJECT_ID)"]);
                    if (geo.GetUserStrings().AllKeys.Contains("(DEF_NAME)"))
                    {
                        SelretoAttributes2 defObj = EF_InstanceDefinitionTable.FindAtt(geo.GetUserString("(DEF_NAME)"), guid);
                        if (defObj != null)
                        {
                            return defObj.Attributes.GetUserStrings();
                        }

                    }
                    else
                    {
                        RhinoObject obj = doc.Objects.Find(guid);
                        if (obj == null)
                        {
                            return null;
                        }
                        return obj.Attributes.GetUserStrings();
                    }

                }
            }

            return null;

        }
        /// <summary>
        /// Both overloads return null for a null wrapper. Otherwise they return the user strings of
        /// its attributes: this one reads Attribute, the next reads Attributes.
        /// </summary>
        public static NameValueCollection GetUTFromEfAtt(SelretoAttributes goo)
        {
            if (goo == null)
            {
                return null;
            }
            return (goo.Attribute.GetUserStrings());
            

        }

        public static NameValueCollection GetUTFromEfAtt(SelretoAttributes2 goo)
        {
            if (goo == null)
            {
                return null;
            }
            return (goo.Attributes.GetUserStrings());


        }

        /// <summary>
        /// Places dataList[i % dataList.Count] on pathList[i] and skips null paths, so a shorter
        /// data list repeats: 2 items over 5 paths place items 0,1,0,1,0. dataList must be
        /// non-empty whenever any path is non-null, or the modulo divides by zero.
        /// </summary>
        public static DataTree<T> CreateTree<T>(List<T> dataList, List<GH_Path> pathList, IList<GH_Path> matchPaths = null)
        {

            DataTree<T> newTree = new DataTree<T>();

            for (int i = 0; i <= pathList.Count - 1; i++)
            {
                GH_Path path = pathList[i];
                if (path != null)
                {
                    newTree.Add(dataList[i % dataList.Count], path);
                }


            }

            // matchPaths adds empty branches so the output keeps the branch layout of another tree
            // even where nothing was placed.
            if (matchPaths != null)
            {
                foreach (GH_Path path in matchPaths)
                {
                    newTree.EnsurePath(path);
                }
            }


            return newTree;

        }
        /// <summary>
        /// Replays the pathLists produced by filterGeo: item i goes to every non-null path in
        /// pathLists[i]. pathLists therefore needs at least as many entries as dataList, and the
        /// modulo never changes the index here.
        /// </summary>
        public static DataTree<T> CreateTree<T>(List<T> dataList, List<List<GH_Path>> pathLists, IList<GH_Path> matchPaths = null)
        {


            DataTree<T> newTree = new DataTree<T>();

            for (int i = 0; i <= dataList.Count - 1; i++)
            {


                foreach (GH_Path path in new List<GH_Path>(pathLists[i]))
                {
                    if (path != null)
                    {
                        newTree.Add(dataList[i % dataList.Count], path);

                    }
                }

            }

            if (matchPaths != null)
            {
                foreach (GH_Path path in matchPaths)
                {
                    newTree.EnsurePath(path);
                }
            }

            return newTree;

        }
    }



}
