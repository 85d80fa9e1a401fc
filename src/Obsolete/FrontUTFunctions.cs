/*
 * Static helpers behind the obsolete Grasshopper components. They read, write and blank Rhino user
 * text, look up or build layers, materials, dimension styles and hatch patterns, and route
 * referenced objects into data tree branches by their user-text values. Most helpers work on
 * RhinoDoc.ActiveDoc or a passed-in document and return indices, tags or objects rather than
 * keeping state of their own. nickTag and bakeTag build the Cache(...) and BakeName(...) keys that
 * buildCacheLog, FindNickNameObj and getObjectsToBeDeleted search for, and that dealWithGB leaves
 * out when it copies attribute text onto geometry.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections.Specialized;

//Grasshopper Libraries
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper;

//Rhino Libraries
using Rhino;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Selreto.Obsolete
{
    public class FrontUTFunctions
    {
        #region Exposure
        /// <summary>
        /// Hidden exposure keeps any component that returns this value off the visible Grasshopper
        /// ribbon panels.
        /// </summary>
        public const GH_Exposure obsoleteExposure = GH_Exposure.hidden;
        #endregion

        #region Tag
        /// <summary>
        /// Name of the tab that groups the obsolete components.
        /// </summary>
        public const string obsoleteTab = "Z_Obsolete";
        #endregion
        
        /// <summary>
        /// Returns the existing non-reference layer with this name. When none is found it returns a
        /// new Layer that carries only the name; that layer is not added to the layer table, so its
        /// index means nothing until the caller adds it.
        /// </summary>
        public static Layer FindOrCreateLayer(string name)
        {
            int index = FindLayer(name);
            if (index == -1)
            {
                Layer result = new Layer();
                result.Name = name;
                return result;
            }
            return RhinoDoc.ActiveDoc.Layers[index];
        }

        /// <summary>
        /// A name containing ':' is looked up as a full path, any other name as a plain layer name.
        /// Reference layers count as not found, so the result is either -1 or the index of a
        /// non-reference layer in the active document.
        /// </summary>
        public static int FindLayer(string name)
        {
            int result = -1;
            if (name.Contains(":"))
            {
                result = RhinoDoc.ActiveDoc.Layers.FindByFullPath(name, -1);
                if (result < 0 || RhinoDoc.ActiveDoc.Layers[result].IsReference) { return -1; }
            }
            else
            {
                Layer found = RhinoDoc.ActiveDoc.Layers.FindName(name);
                if (found == null) { return -1; }
                result = found.Index;
                if (RhinoDoc.ActiveDoc.Layers[result].IsReference) { return -1; }
            }
            return result;
        }

        /// <summary>
        /// Builds a tree of object IDs routed by user text. Each value in valTree names an output
        /// branch, and every object whose user-text value for key matches that value is added to
        /// the branch. Values are split into exact strings and wildcard patterns; an exact match
        /// wins, and all patterns are tried only when no exact match exists.
        /// </summary>
        public static DataTree<object> filterUT(System.Collections.Generic.List<RhinoObject> objs, string key, GH_Structure<GH_String> valTree, int iteration, GH_Path rootPath)
        {
            Dictionary<string, List<GH_Path>> keyHashPath = new Dictionary<string, List<GH_Path>>();
            Dictionary<string, List<GH_Path>> keyHashPathPattern = new Dictionary<string, List<GH_Path>>();
            // Grafting puts every value on its own branch, so each value has a distinct path,
            // which later becomes the output branch for objects that match it.
            GH_Structure<GH_String> valTreeGrafted = valTree.Duplicate();
            valTreeGrafted.Graft(GH_GraftMode.GraftAll);

            var headers = valTreeGrafted.Duplicate().Paths;

            string userStr = string.Empty; //Our user text we find the vals for

            var listOfUserStrings = valTreeGrafted.FlattenData();
            if (listOfUserStrings.Count.Equals(1) && listOfUserStrings[0].ToString().Trim().Equals("*")) { userStr = "*"; }

            foreach (var path in headers)
            {
                var branch = valTreeGrafted.get_Branch(path);

                for (int i = 0; i <= branch.Count - 1; i++) 
                {
                    GH_String valueGoo = branch[i];

                    if (valueGoo.IsValid)
                    {
                        userStr = valueGoo.ToString();
                        userStr = userStr.Trim();
                        // The output path is rootPath followed by the grafted path. For example,
                        // rootPath {0} and value path {1;2} give {0;1;2}.
                        List<int> indicesList = new List<int>(rootPath.Indices);
                        indicesList.AddRange(path.Indices);
                        GH_Path newPath = new GH_Path();
                        newPath.Indices = indicesList.ToArray();
                        // Paths that GH_Path reports as invalid are dropped, so their values route
                        // no objects.
                        if (newPath.Valid)
                        {
                            // A value containing * or ? goes to the pattern map and any other
                            // value to the exact map. A value that appears more than once collects
                            // every path it appears at.
                            if (userStr.Contains("*") || userStr.Contains("?"))
                            {
                                if (keyHashPathPattern.ContainsKey(userStr))
                                    keyHashPathPattern[userStr].Add(newPath);
                                else
                                    keyHashPathPattern.Add(userStr, new List<GH_Path>() { newPath });
                            }
                            else
                            {
                                if (keyHashPath.ContainsKey(userStr))
                                    keyHashPath[userStr].Add(newPath);
                                else
                                    keyHashPath.Add(userStr, new List<GH_Path>() { newPath });
                            }
                        }
                    }
                }
            }
            // An object's ID is added once to every path its value maps to, so an ID can appear in
            // several branches.
            DataTree<object> OutputTree = new DataTree<object>();
            for (int ix = 0; ix <= objs.Count - 1; ix++)
            {
                RhinoObject obj = objs[ix];
                Guid ID = obj.Id;
                string keyToUse = key;
                // With a wildcard key, the object's user-text keys are scanned and the last
                // matching key is used. If no key matches, the pattern itself is looked up, and
                // the object is skipped when that lookup returns null.
                if (key.Contains("*") || key.Contains("?"))
                {
                    foreach (string userKey in obj.Attributes.GetUserStrings().AllKeys)
                    {
                        if (isPatternMatch(userKey, key))
                            keyToUse = userKey;
                    }
                }
                string val = obj.Attributes.GetUserString(keyToUse);
                // Objects with no value for the key add nothing to the output.
                if (val == null) { continue; }
                List<GH_Path> pathList = new List<GH_Path>();
                if (keyHashPath.TryGetValue(val, out pathList))
                {
                    foreach (GH_Path path in pathList)
                        OutputTree.Add(ID, path);
                }
                else
                {
                    if (keyHashPathPattern.Count > 0)
                    {
                        // Every pattern is tested, not only the first. A value such as 'A1' that
                        // matches both 'A*' and '?1' is added to the branches of both patterns.
                        foreach (KeyValuePair<string, List<GH_Path>> pair in keyHashPathPattern)
                        {
                            string pattern = pair.Key;
                            if (isPatternMatch(val, pattern))
                            {
                                pathList = pair.Value;
                                foreach (GH_Path path in pathList)
                                    OutputTree.Add(ID, path);
                            }
                        }
                    }
                }
            }
            return OutputTree;
        }

        /// <summary>
        /// Picks the input path for a solve iteration by pooling the paths of every non-empty
        /// source of the first input and cycling through them. With sources holding {0}, {1} and
        /// {2}, iteration 4 gives 4 % 3 = 1, so the path is {1}.
        /// </summary>
        public static GH_Path getBranchPathByIteration(GH_Component thisComponent, int iteration)
        {
            IGH_Param inputParam = thisComponent.Params.Input[0];
            List<GH_Path> sourcesAsPath = new List<GH_Path>();
            //flatten the lacing sources out
            for (int i = 0; i <= inputParam.SourceCount - 1; i++)
            {
                IGH_Param source = inputParam.Sources[i];
                // Sources with no volatile data are skipped, so they add no paths to the rotation.
                if (!source.VolatileData.IsEmpty)
                {
                    IGH_Structure resData = source.VolatileData;

                    sourcesAsPath.AddRange(resData.Paths);
                }
            }
            // With no data on any source, an empty GH_Path is returned instead of dividing by zero
            // in the modulo.
            if (sourcesAsPath.Count == 0) { return new GH_Path(); }
            return sourcesAsPath[iteration % sourcesAsPath.Count];
        }

        /// <summary>
        /// Tests the whole string, because the regex is anchored at both ends: 'Wall*' matches
        /// 'Wall_01' but not 'My Wall'. No RegexOptions are passed, so matching is case sensitive.
        /// </summary>
        public static bool isPatternMatch(string text, string pattern)
        {
            string patternIn = WildcardToRegex(pattern);
            Match match = Regex.Match(text, patternIn);
            return match.Success;
        }

        /// <summary>
        /// Escapes the pattern first so that regex characters in it match literally, then turns the
        /// escaped * and ? into .* and '.'. For example, 'A*B?' becomes '^A.*B.$'.
        /// </summary>
        public static string WildcardToRegex(string pattern)
        {
            return "^" + Regex.Escape(pattern).
             Replace("\\*", ".*").
             Replace("\\?", ".") + "$";
        }

        /// <summary>
        /// Returns the Rhino object ID only for referenced geometric goo that has a non-empty
        /// ReferenceID. Every other input, a GH_Guid included, yields Guid.Empty, which
        /// GetUT2_OBSOLETE takes to mean the input is not a referenced object.
        /// </summary>
        public static Guid get_id(object myObject)
        {
            IGH_GeometricGoo geoGoo = null;
            Guid id = Guid.Empty;

            geoGoo = myObject as IGH_GeometricGoo;

            if (geoGoo == null)
            {
                GH_Guid refGeoGoo = myObject as GH_Guid;

                if (refGeoGoo == null)
                {
                    return Guid.Empty;
                }
                return id;
            }
            if (!geoGoo.IsReferencedGeometry)
            {
                return Guid.Empty;
            }
            id = geoGoo.ReferenceID;
            if (id == Guid.Empty)
            {
                return Guid.Empty;
            }
            return id;
        }

        /// <summary>
        /// A public method for finding all the objects that need to be deleted and deleting them.
        /// </summary>
        public static void deleteObjects(List<RhinoObject> delObjs, ref RhinoDoc doc)
        {
            // A null list does nothing. Each object is shown before Delete is called with quiet
            // set to false.
            if (delObjs != null)
            {
                foreach (RhinoObject obj in delObjs)
                {
                    doc.Objects.Show(obj, true);
                    doc.Objects.Delete(obj, false);
                }
            }
        }

        /// <summary>
        /// A public method for adding a key/value pair to a RhinoObject ObjectAttributes.
        /// </summary>
        public static bool addNickName(string nickName, ref ObjectAttributes att)
        {
            // A null or empty name adds nothing and returns false. Otherwise the Cache(name) key
            // is set on the attributes with the literal text {0} as its value.
            if (string.IsNullOrEmpty(nickName)) { return false; }

            string key = nickTag(nickName);
            string val = "{0}";

            att.SetUserString(key, val); return true;
        }
        
        /// <summary>
        /// Adds Grasshopper component name and time stamp to the geometry strings.
        /// </summary>
        public static void dealWithGB(Guid id, ObjectAttributes att, RhinoDoc doc, bool modified = false)
        {
            // Copies attribute user text onto the object's geometry and stamps it. With modified
            // false, the geometry's existing values are blanked first and CREATED stamps are
            // written. With modified true, existing values stay and MODIFIED stamps are written.
            // An empty id does nothing.
            if (!id.Equals(Guid.Empty))
            {
                RhinoObject rhinoObj = doc.Objects.Find(id);

                GeometryBase geo = rhinoObj.Geometry;
                if (geo != null)
                {

                    NameValueCollection strings = null;
                    strings = geo.GetUserStrings();

                    // ct is the last index, so the loop covers every key present on the geometry
                    // at this point.
                    int ct = strings.Count - 1; string key;
                    if (!modified)
                    {
                        for (int i = 0; i <= ct; i++)
                        {
                            key = strings.GetKey(i).ToString();
                            geo.SetUserString(key, "");
                        }
                    }

                    strings = att.GetUserStrings();
                    ct = strings.Count - 1; string val;
                    for (int i = 0; i <= ct; i++)
                    {
                        key = strings.GetKey(i).ToString();

                        // Cache(...) tags stay off the geometry. For every other key only its
                        // first value is copied.
                        if (!key.Contains("Cache("))
                        {
                            val = strings.GetValues(key)[0];
                            geo.SetUserString(key, val);
                        }
                    }

                    if (modified)
                    {
                        key = "(MODIFIED_ON_DATE:)";
                        val = DateTime.Now.ToString();
                        geo.SetUserString(key, val);

                        key = "(MODIFIED_BY:)";
                        val = System.Environment.UserName;
                        geo.SetUserString(key, val);
                    }
                    else
                    {
                        key = "(CREATED_ON_DATE:)";
                        val = DateTime.Now.ToString();
                        geo.SetUserString(key, val);

                        key = "(CREATED_BY:)";
                        val = System.Environment.UserName;
                        geo.SetUserString(key, val);
                    }
                }
                // CommitChanges writes the edited geometry back to the document object.
                rhinoObj.CommitChanges();
            }
        }

        /// <summary>
        /// A public method for making the DataTrees from two input branches have the same Path structure.
        /// </summary>
        public static void structureMatch(GH_Structure<IGH_Goo> structure1, ref GH_Structure<IGH_Goo> structure2)
        {
            // Both trees are simplified first, so the path lookups below compare paths after
            // overlapping leading indices have been collapsed.
            structure1.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            structure2.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            // An empty structure1 returns early and leaves structure2 simplified but not reshaped.
            if (structure1.DataCount.Equals(0)) { return; }

            // structOut takes structure1's paths and item counts. For each path of structure1 that
            // also holds data in structure2, items come from the structure2 branch at index i
            // modulo its path count. Paths with no data in structure2 are left out.
            GH_Structure<IGH_Goo> structOut = new GH_Structure<IGH_Goo>();

            var headers = structure1.Paths;

            for (int i = 0; i <= headers.Count - 1; i++)
            {
                GH_Path iPath = headers[i];

                List<IGH_Goo> iGoo = new List<IGH_Goo>();
                if (structure2.get_Branch(iPath) != null && !structure2.get_Branch(iPath).Count.Equals(0))
                {
                    iGoo = (List<IGH_Goo>)structure2.get_Branch(i % structure2.PathCount);
                }

                if (iGoo.Count.Equals(0)) { continue; }
                int ct = structure1.get_Branch(iPath).Count;
                for (int j = 0; j < ct; j++)
                {
                    // Items repeat cyclically to fill structure1's count. Three items needed from
                    // a source of [a, b] give [a, b, a].
                    IGH_Goo jGoo = iGoo[j % iGoo.Count];
                    structOut.Append(jGoo, iPath);
                }
                structure2.GetType();
            }
            // structure2 is replaced only after the loop, because the loop still reads its
            // original branches.
            structure2 = structOut;

        }
        
        /// <summary>
        /// A public method for the creation of a user text tag for the NickName strings.
        /// </summary>
        public static string nickTag(string nickName)
        {
            // A null or empty name gives null; otherwise 'Beam' becomes 'Cache(Beam)'.
            if (string.IsNullOrEmpty(nickName)) { return null; }
            else { return $"Cache({nickName})"; }
        }

        /// <summary>
        /// A public method for the creation of a SortedList, using the value in the NickName parameter as they key, and returning the
        /// original RhinoObjects as a value.  Returns empty_cache = False to show that the NickName was usable, and empty_cache 
        /// = True if the NickName was also an empty string.
        /// </summary>
        public static void buildCacheLog(string nickName, ref bool empty_cache, SortedList<string, RhinoObject> cacheLog, ref RhinoDoc doc)
        {
            // A search runs only when empty_cache comes in true and the name is non-empty. In that
            // case empty_cache stays true, and cacheLog gains each object tagged Cache(name),
            // keyed by the tag's value, keeping the first object found for each value. In every
            // other case empty_cache is set to false and cacheLog is left untouched.
            if (empty_cache)
            {
                if (!string.IsNullOrEmpty(nickName))
                {
                    empty_cache = true;

                    // Enumerates active, hidden and locked objects regardless of visibility, but
                    // leaves out reference objects.
                    ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
                    settings.ActiveObjects = true; settings.HiddenObjects = true; settings.LockedObjects = true;
                    settings.VisibleFilter = false; settings.ReferenceObjects = false;

                    string cacheTag = null;

                    cacheTag = nickTag(nickName);

                    // The value '*' accepts any value. The booleans ask for a case-insensitive
                    // search of attribute user text only, not geometry user text.
                    var cacheObjs = doc.Objects.FindByUserString(cacheTag, "*", false, false, true, settings);

                    foreach (RhinoObject cacheObj in cacheObjs)
                    {
                        string val = cacheObj.Attributes.GetUserString(cacheTag);
                        // A value already in the sorted list keeps its first object; later objects
                        // with the same value are dropped.
                        if (!cacheLog.ContainsKey(val))
                            cacheLog.Add(val, cacheObj);
                    }
                    return;
                }
                else
                {
                    empty_cache = false; return;
                }
            }
            empty_cache = false; return;
        }

        /// <summary>
        /// A public method for the creation of a user text tag for the NickName/BakeName strings.
        /// </summary>
        public static string bakeTag(string nickName)
        {
            // A null or empty name gives null; otherwise 'Beam' becomes 'BakeName(Beam)'.
            if (string.IsNullOrEmpty(nickName)) { return null; }
            else { return $"BakeName({nickName})"; }
        }

        /// <summary>
        /// Collects objects in the active document whose attributes carry either Cache(name) or
        /// BakeName(name), with any value. The two arrays are concatenated without removing
        /// duplicates, so an object carrying both tags appears twice.
        /// </summary>
        public static RhinoObject[] FindNickNameObj(string name, bool caseSensitive, Rhino.DocObjects.ObjectEnumeratorSettings settings)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;

            RhinoObject[] objs_Cache, objs_BakeName;
            string cacheTag = nickTag(name); string bakeTag_string = bakeTag(name);
            objs_Cache = doc.Objects.FindByUserString(cacheTag, "*", caseSensitive, false, true, settings);
            objs_BakeName = doc.Objects.FindByUserString(bakeTag_string, "*", caseSensitive, false, true, settings);
            objs_Cache = objs_Cache.Concat(objs_BakeName).ToArray();
            return objs_Cache;
        }

        /// <summary>
        /// Stamps the object's geometry with its own ID string and a MODIFIED_BY value that joins
        /// the user name and the current time, then commits. Unlike dealWithGB, it copies no
        /// attribute text and blanks nothing.
        /// </summary>
        public static void dealWithGBSimplify(Guid id)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            if (!id.Equals(Guid.Empty))
            {
                RhinoObject rhinoObj = doc.Objects.Find(id);

                GeometryBase geo = rhinoObj.Geometry;
                if (geo != null)
                {
                    geo.SetUserString("(OBJECT_ID)", id.ToString());

                    string key = "(MODIFIED_BY:)";
                    string val = System.Environment.UserName + " on " + DateTime.Now.ToString();
                    geo.SetUserString(key, val);
                }
                rhinoObj.CommitChanges();
            }
        }

        /// <summary>
        /// A public method for finding all the objects to get deleted by name and returning the key/val pair.
        /// </summary>
        public static List<RhinoObject> getObjectsToBeDeleted(string nickName, ref bool empty_cache)
        {
            // Follows the same flag rules as buildCacheLog, but searches the active document for
            // both Cache and BakeName tags and returns null whenever no search runs.
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            if (empty_cache)
            {
                if (!string.IsNullOrEmpty(nickName))
                {
                    empty_cache = true;

                    ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
                    settings.ActiveObjects = true; settings.HiddenObjects = true; settings.LockedObjects = true;
                    settings.VisibleFilter = false; settings.ReferenceObjects = false;

                    return FindNickNameObj(nickName, false, settings).ToList();
                }
                else
                {
                    empty_cache = false; return null;
                }
            }
            empty_cache = false; return null;
        }

        /// <summary>
        /// A public method for finding all the objects to get deleted by name.  You have to bring a doc to this one.
        /// </summary>
        public static List<RhinoObject> getObjectsToBeDeleted(string nickName, ref bool empty_cache, ref RhinoDoc doc)
        {
            // Same flag rules, but searches the given document for the Cache tag only, so objects
            // tagged only with BakeName are not returned.
            if (empty_cache)
            {
                if (!string.IsNullOrEmpty(nickName))
                {
                    empty_cache = true;

                    ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
                    settings.ActiveObjects = true; settings.HiddenObjects = true; settings.LockedObjects = true;
                    settings.VisibleFilter = false; settings.ReferenceObjects = false;

                    string cacheTag = null;

                    cacheTag = nickTag(nickName);

                    return new List<RhinoObject>(doc.Objects.FindByUserString(cacheTag, "*", false, false, true, settings));
                }
                else
                {
                    empty_cache = false; return null;
                }
            }
            empty_cache = false; return null;
        }

        /// <summary>
        /// Matches a name that has * only at its ends, using plain string tests: '*abc*' needs
        /// systemName to contain 'abc', '*abc' to end with it, and 'abc*' to start with it. A lone
        /// '*' becomes an empty string, which every systemName contains. Empty inputs give false.
        /// </summary>
        public static bool StringMatch(string userName, string systemName)
        {
            if (userName.Equals(string.Empty)) { return false; }
            if (systemName.Equals(string.Empty)) { return false; }

            bool val = false;
            string pattern = "*"; char[] seperator = pattern.ToCharArray();
            int last = userName.Length - 1;

            if (userName.IndexOf("*").Equals(0) & userName.LastIndexOf("*").Equals(last))
            {
                if (systemName.Contains(userName.Replace("*", "")))
                {
                    val = true;
                }
            }
            else if (userName.IndexOf("*").Equals(0) & !userName.LastIndexOf("*").Equals(last))
            {
                if (systemName.EndsWith(userName.Replace("*", "")))
                {
                    val = true;
                }
            }
            else if (userName.LastIndexOf("*").Equals(last) & !userName.IndexOf("*").Equals(0))
            {
                if (systemName.StartsWith(userName.Replace("*", "")))
                {
                    val = true;
                }
            }
            else if (!userName.IndexOf("*").Equals(0) & !userName.LastIndexOf("*").Equals(last))
            {
                // A name with no * at either end must start with its first *-separated piece and
                // end with its last one, so 'ab*yz' matches 'ab-12-yz'. A name with no * at all
                // must be both a prefix and a suffix of systemName.
                if (systemName.StartsWith(userName.Split(seperator, StringSplitOptions.RemoveEmptyEntries)[0]) &
                                systemName.EndsWith(userName.Split(seperator, StringSplitOptions.RemoveEmptyEntries)
                                [userName.Split(seperator, StringSplitOptions.RemoveEmptyEntries).Length - 1]))
                {
                    val = true;
                }
            }
            return val;
        }

        /// <summary>
        /// Returns the index of the named dimension style, or the current style's index when the
        /// name is empty or not found. Nothing is added to the table.
        /// </summary>
        public static int FindOrAddStyleIndexByName(string dimStyle, ref RhinoDoc doc)
        {
            if (string.IsNullOrEmpty(dimStyle))
            {
                return doc.DimStyles.Current.Index;
            }
            else
            {
                var ds = doc.DimStyles.FindName(dimStyle);
                if (ds != null)
                {
                    return ds.Index;
                }
                else
                {
                    return doc.DimStyles.Current.Index;
                }
            }
        }

        /// <summary>
        /// Returns the index of the named hatch pattern, or the current pattern index when the name
        /// is empty or not found.
        /// </summary>
        public static int FindHatchPatternByName(string patternName, ref RhinoDoc doc)
        {
            if (!string.IsNullOrEmpty(patternName))
            {
                var foundPattern = doc.HatchPatterns.FindName(patternName);
                int index = foundPattern == null ? -1 : foundPattern.Index;
                if (!index.Equals(-1))
                {
                    return index;
                }
            }
            return doc.HatchPatterns.CurrentHatchPatternIndex;
        }

        /// <summary>
        /// Resolves att.Material to a document material index by name, ignoring deleted materials,
        /// and adds the material when no name matches. A null Material leaves MaterialIndex
        /// unchanged.
        /// </summary>
        public static void addMaterial(ref SelretoAttributes att, RhinoDoc doc)
        {
            Material material = att.Material;

            if (material == null) { return; }

            int matIndex = doc.Materials.Find(material.Name, true);

            if (matIndex.Equals(-1))
            {
                matIndex = doc.Materials.Add(material);
                att.MaterialIndex = matIndex;
                return;
            }
            att.MaterialIndex = matIndex;
        }


        public static double DegreeToRadian(double angle)
        {
            // For example, 90 gives π/2, about 1.5708.
            return System.Math.PI * angle / 180.0;
        }

        /// <summary>
        /// Builds a Material from a display material, a colour or a name string and stores it on
        /// att with the material source set to the object. Any other input type returns without
        /// changing att.
        /// </summary>
        public static void defineMaterial(object material, ref SelretoAttributes att)
        {
            if (string.IsNullOrEmpty(material.ToString())) { return; }
            bool isString = material is GH_String; bool isColour = material is GH_Colour;
            bool isDisplayMaterial = false;

            GH_Goo<DisplayMaterial> disMatGoo = material as GH_Goo<DisplayMaterial>;
            if (disMatGoo != null) { isDisplayMaterial = true; }

            Rhino.DocObjects.Material matOut = new Rhino.DocObjects.Material();

            if (isDisplayMaterial)
            {
                DisplayMaterial insertMat = disMatGoo.Value;

                matOut.DiffuseColor = insertMat.Diffuse;
                matOut.EmissionColor = insertMat.Emission;
                matOut.SpecularColor = insertMat.Specular;
                matOut.Transparency = insertMat.Transparency;
                // Display material values are copied straight across, except shine, which is
                // multiplied by 100.
                matOut.Shine = insertMat.Shine * 100.0;


            }
            else if (isColour)
            {
                GH_Colour colorVal = material as GH_Colour;
                if (colorVal == null) { return; }
                var insertColor = colorVal.Value;
                matOut.DiffuseColor = insertColor;
            }
            else if (isString)
            {
                GH_String nameGoo = material as GH_String;
                if (nameGoo == null) { return; }
                string materialName = nameGoo.Value;
                if (materialName != null)
                {
                    materialName = materialName.Trim();
                    matOut.Name = materialName;
                }
            }
            else
            {
                return;
            }

            // For non-string inputs the name is built from the colours, transparency and shine.
            // Equal appearances therefore get the same name, and addMaterial reuses one document
            // material for them.
            if (!isString)
            {
                matOut.Name = string.Format("D:{0}-E:{1}-S:{2}-T:{3}-S:{4}", matOut.DiffuseColor.ToString(),
                                                                            matOut.EmissionColor.ToString(),
                                                                            matOut.SpecularColor.ToString(),
                                                                            matOut.Transparency.ToString(),
                                                                            matOut.Shine.ToString());
            }
            att.MaterialSource = ObjectMaterialSource.MaterialFromObject;
            att.Material = matOut;
        }

        /// <summary>
        /// Copies user text from a non-referenced geometry's GeometryBase onto att, leaving out
        /// keys that contain the created-date or created-by markers. Input that cannot be
        /// converted, or geometry that is invalid, leaves att unchanged.
        /// </summary>
        public static void geometryBaseData(object myObject, ref ObjectAttributes att)
        {
            GeometryBase geo = GH_Convert.ToGeometryBase(myObject);

            if (geo == null) { return; }
            if (geo.IsValid)
            {
                foreach (string key in new List<string>(geo.GetUserStrings().AllKeys))
                {
                    if (!(key.Contains("(CREATED_ON_DATE:)") | key.Contains("CREATED_BY:")))
                    {
                        string val = geo.GetUserString(key);
                        att.SetUserString(key, val);
                    }
                }
            }
        }

        /// <summary>
        /// Blanks every user-text value by setting each key to an empty string, first on the
        /// object's attributes and then on its geometry. A null object is ignored.
        /// </summary>
        public static void removeUserText(ref RhinoObject obj)
        {
            if (obj == null) { return; }

            ObjectAttributes att = obj.Attributes;
            NameValueCollection strings = null;
            strings = att.GetUserStrings();
            int ct;
            if (strings.Count > 0)
            {
                ct = strings.Count - 1;
                for (int i = 0; i <= ct; i++)
                {
                    string key = strings.GetKey(i).ToString();
                    att.SetUserString(key, "");
                }
            }

            GeometryBase geo = obj.Geometry;
            if (geo == null) { return; }
            strings = geo.GetUserStrings();
            ct = strings.Count - 1;
            for (int i = 0; i <= ct; i++)
            {
                string key = strings.GetKey(i).ToString();
                geo.SetUserString(key, "");
            }
        }

        /// <summary>
        /// Does the same blanking for the geometry converted from a Grasshopper value. Input that
        /// is not geometry, or geometry that is invalid, is left alone.
        /// </summary>
        public static void removeUserStrings(ref object myObject)
        {
            GeometryBase geo = GH_Convert.ToGeometryBase(myObject);

            if (geo == null) { return; }
            if (!geo.IsValid) { return; }

            NameValueCollection strings = null;
            strings = geo.GetUserStrings();

            if (geo == null) { return; }

            strings = geo.GetUserStrings();
            int ct = strings.Count - 1;
            for (int i = 0; i <= ct; i++)
            {
                string key = strings.GetKey(i).ToString();
                geo.SetUserString(key, "");
            }
        }

        /// <summary>
        /// Sets att.LayerIndex from att.LayerName. An empty or invalid name uses the current layer.
        /// A found non-reference layer is used as it is. Otherwise the path is built level by
        /// level, and a reference layer found at the start lends its colour, plot colour, plot
        /// weight and render material to every layer created.
        /// </summary>
        public static void addLayer(ref SelretoAttributes att, RhinoDoc doc)
        {
            LayerTable layerTable = doc.Layers;
            int layerIndex = layerTable.CurrentLayerIndex;
            string layer = string.Empty;

            if (string.IsNullOrEmpty(att.LayerName)) { att.LayerIndex = layerIndex; return; }

            layerIndex = -1;
            layer = att.LayerName; //This should be the printed full path.

            if (!string.IsNullOrEmpty(layer) && Rhino.DocObjects.Layer.IsValidName(layer))
            {
                Rhino.DocObjects.Layer existingLayer = new Rhino.DocObjects.Layer();
                Rhino.DocObjects.Layer refBaseLayer = new Rhino.DocObjects.Layer();

                // A name containing '::' is looked up by full path; any other name is looked up by
                // plain name.
                if (layer.Contains("::"))
                {
                    layerIndex = layerTable.FindByFullPath(layer, -1);
                }
                else
                {
                    Rhino.DocObjects.Layer foundLayer = layerTable.FindName(layer);
                    layerIndex = foundLayer == null ? -1 : foundLayer.Index;
                }

                if (layerIndex > -1)
                {
                    existingLayer = layerTable[layerIndex];
                    if (!(existingLayer).IsReference)
                    {
                        if (existingLayer.IsDocumentControlled)
                        {
                            layerIndex = existingLayer.Index;
                        }
                    }
                    else
                    {
                        // A matched reference layer is kept as the style source, and the index is
                        // reset so that a local copy of its path is built below.
                        refBaseLayer = existingLayer;
                        layerIndex = -1;
                    }
                }
                if (layerIndex < 0)
                {

                    var splitOptions = StringSplitOptions.RemoveEmptyEntries;
                    string[] pathParts = layer.Split(new string[] { "::" }, splitOptions);

                    Rhino.DocObjects.Layer pLayer = new Rhino.DocObjects.Layer();

                    Guid parentLayerID = Guid.Empty;

                    string partsString = string.Empty;
                    string partialPath = string.Empty;

                    partialPath = pathParts[0];

                    // For 'A::B::C' the loop looks up 'A', then 'A::B', then 'A::B::C'. Existing
                    // levels are reused, and each missing level is added as a child of the level
                    // before it.
                    for (int level = 0; level < pathParts.Length; level++)
                    {
                        partsString = pathParts[level];

                        if (level > 0)
                        {
                            partialPath = partialPath + "::" + pathParts[level];
                        }

                        layerIndex = doc.Layers.FindByFullPath(partialPath, -1);

                        if (layerIndex > -1)
                        {
                            existingLayer = layerTable[layerIndex];
                        }
                        // A reference layer or a layer not controlled by the document is not
                        // reused at this level; a new layer is created in its place.
                        if (existingLayer.IsReference || !existingLayer.IsDocumentControlled)
                        {
                            layerIndex = -1;
                        }
                        if (layerIndex == -1) //We didn't find it and we need to create it.
                        {
                            pLayer = new Rhino.DocObjects.Layer();

                            if (refBaseLayer.IsReference)
                            {
                                pLayer.Color = refBaseLayer.Color;
                                pLayer.PlotColor = refBaseLayer.PlotColor;
                                pLayer.PlotWeight = refBaseLayer.PlotWeight;
                                pLayer.RenderMaterialIndex = refBaseLayer.RenderMaterialIndex;
                            }

                            pLayer.Name = partsString;

                            if (!parentLayerID.Equals(Guid.Empty))
                            {
                                pLayer.ParentLayerId = parentLayerID;
                            }
                            layerIndex = doc.Layers.Add(pLayer);
                            // If Add fails, parentLayerID keeps the previous level's Id, and -1
                            // reaches att.LayerIndex when this was the last level.
                            if (!layerIndex.Equals(-1)) { parentLayerID = doc.Layers[layerIndex].Id; }
                        }
                        else
                        {
                            parentLayerID = doc.Layers[layerIndex].Id;
                        }
                    }
                }
                // After the walk, layerIndex is the index of the deepest level.
                att.LayerIndex = layerIndex;
                return;
            }
            att.LayerIndex = layerTable.CurrentLayerIndex;
        }

        /// <summary>
        /// Returns an ObjRef only when the ID resolves to an object that belongs to a document, and
        /// null otherwise.
        /// </summary>
        public static ObjRef get_objRef(Guid id)
        {
            ObjRef objRef = new ObjRef(id);
            if (objRef.Object() == null) { return null; }
            if (objRef.Object().Document == null) { return null; }
            return objRef;
        }
    }
}
