/*
 * Helpers shared by Grasshopper components that bake geometry into the active Rhino document and
 * read it back. Data-tree helpers strip null items from one tree and keep a second tree aligned
 * with it. Lookup helpers turn goo into a referenced object id or into ObjectAttributes, trying in
 * turn the goo's wrapper type, its reference id and the user strings stored on its geometry. Layer
 * helpers resolve a "::" full path to a layer index and add any missing levels parent first.
 * Material helpers turn colours, names or display materials into document materials matched by
 * name. The class keeps no state, and several methods read RhinoDoc.ActiveDoc instead of taking a
 * document.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

using Grasshopper.Kernel.Types.Transforms;
using Grasshopper.Kernel.Data;

using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

using Rhino.Geometry;

using FrontUtilities = Selreto.FrontUTFunctions;


namespace Selreto
{
    /// <summary>
    /// Every member is static, so nothing is kept between calls; the effect of each call is on the
    /// passed trees, attributes or the Rhino document.
    /// </summary>
    public class FrontUTFunctions
    {
        /// <summary>
        /// Walks tree1 branch by branch, drops null items, and drops the tree2 items at the same
        /// positions so both outputs stay aligned. Kept items are appended under tree1's path in
        /// both outputs. It returns an empty string on success or a message when list lengths
        /// differ, and in that case the outputs may already be partly filled. Example: tree1 branch
        /// {a, null, c} with tree2 branch {x, y, z} gives kept1 {a, c} and kept2 {x, z}.
        /// </summary>
        public static string cleanParallel(GH_Structure<IGH_Goo> tree1, GH_Structure<IGH_Goo> tree2, ref GH_Structure<IGH_Goo> tree1Out, ref GH_Structure<IGH_Goo> tree2Out, bool removeBranches)
        {
            string text = string.Empty;
            // A tree1Out passed in with branches is left untouched, so a caller that already has
            // its tree1 output gets only tree2Out written.
            bool fillTree1Out = tree1Out.Branches.Count == 0;
            // Tested on DataCount, not on branch count. When tree2 holds no items, no tree2 branch
            // is read and every kept2 stays empty.
            bool tree2Empty = tree2.DataCount.Equals(0);
            // With no tree1 branches this is -1, the loop does not run, and both outputs are left
            // as they were.
            int lastBranchIndex = checked(tree1.Branches.Count - 1);
            int i = 0;
            while(i <= lastBranchIndex)
            {
                bool allNull = false;
                GH_Path path = tree1.Paths[i];
                List<IGH_Goo> branch = tree1.Branches[i];
                List<IGH_Goo> tree2Branch = new List<IGH_Goo>();
                if (!tree2Empty)
                {
                    // tree2 branches repeat cyclically when tree2 has fewer of them. Example: with
                    // 3 tree1 branches and 2 tree2 branches, tree1 branch 2 pairs with tree2
                    // branch 0.
                    tree2Branch = tree2.Branches[i % tree2.Branches.Count];
                }
                List<IGH_Goo> kept1 = new List<IGH_Goo>();
                List<IGH_Goo> kept2 = new List<IGH_Goo>();
                // An empty branch counts as all-null, so removeBranches drops it. Without that
                // flag it is still appended, as an empty branch.
                if (branch.Count == 0)
                {
                    allNull = true;
                } else if (branch.Count == 0x1)
                {
                    // A single non-null item keeps the whole tree2 branch. Its length is not
                    // compared here, and kept2 becomes that same list object, not a copy.
                    if(branch[0] != null)
                    {
                        if(fillTree1Out)
                        {
                            kept1.Add(branch[0]);
                        }
                        kept2 = tree2Branch;
                    } else
                    {
                        // A branch holding one null item is handled like an empty branch.
                        allNull = true;
                    }
                }else if (branch.Count > 1)
                {
                    // Lengths are checked only when tree2 has data. With an empty tree2, tree2Branch
                    // stays empty and no index into it is read.
                    if (branch.Count != tree2Branch.Count && !tree2Empty)
                    {
                        return "Lists within branches must have equal lengths";
                    }
                    // Starts as all-null and is cleared by the first non-null item, so a branch
                    // such as {null, null} is still dropped under removeBranches.
                    allNull = true;
                    int num2 = 0;
                    int lastItemIndex = checked(branch.Count - 1);
                    for(int j = num2; j <= lastItemIndex; j = checked(j + 1))
                    {
                        if (branch[j] != null)
                        {
                            allNull = false;
                            if (fillTree1Out)
                            {
                                kept1.Add(branch[j]);
                            }
                            if (!tree2Empty)
                            {
                                // Reading tree2Branch[j] is in range because the lengths were
                                // checked equal just above.
                                kept2.Add(tree2Branch[j]);
                            }
                        }
                    }
                }
                if(fillTree1Out)
                {
                    // removeBranches drops only branches with no kept item. Without it every
                    // branch path is kept, even with an empty list, so path counts match tree1.
                    if (removeBranches)
                    {
                        if(!allNull)
                        {
                            tree1Out.AppendRange(kept1, path);
                        }
                    } else
                    {
                        tree1Out.AppendRange(kept1, path);
                    }
                }
                // tree2Out follows the same removeBranches rule, whether or not tree1Out is being
                // filled.
                if (removeBranches)
                {
                    if (!allNull)
                    {
                        tree2Out.AppendRange(kept2, path);
                    }
                }
                else
                {
                    tree2Out.AppendRange(kept2, path);
                }
                i = checked(i + 1);
            }
            return text;

        }

        /// <summary>
        /// Picks the path of the first input's volatile data for a solve iteration, wrapping around
        /// with modulo. Example: 4 paths and iteration 6 give path index 2. A PathCount of zero
        /// makes the modulo throw DivideByZeroException.
        /// </summary>
        public static GH_Path getBranchPathByIteration(GH_Component thisComponent, int iteration)
        {
            IGH_Param param = thisComponent.Params.Input[0];
            return param.VolatileData.get_Path(iteration % param.VolatileData.PathCount);
        }

        /// <summary>
        /// Turns the wildcard pattern into an anchored regex, so the whole text must match.
        /// Example: "Wall*" matches "Wall01" but not "MyWall".
        /// </summary>
        public static bool isPatternMatch(string text, string pattern, bool caseSensitive) 
        {
            string regexPattern = WildcardToRegex(pattern);
            if(caseSensitive)
            {
                return System.Text.RegularExpressions.Regex.Match(text, regexPattern).Success;
            }
            return System.Text.RegularExpressions.Regex.Match(text, regexPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success;
        }

        public static string WildcardToRegex(string pattern)
        {
            // Escape turns "*" into "\*" and "?" into "\?", and those are then replaced by ".*"
            // and "."; every other character stays literal. Example: "A?.txt" becomes "^A.\.txt$".
            return "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
        }

        /// <summary>
        /// Finds document objects that carry the user-string key built by bakeTag for this name,
        /// with the value given as "*" so any value matches. The enumerator settings decide which
        /// hidden, locked or reference objects are included.
        /// </summary>
        public static RhinoObject[] FindNickNameObj(string name, bool caseSensitive, ObjectEnumeratorSettings settings)
        {
            RhinoDoc activeDoc = RhinoDoc.ActiveDoc;
            string tagKey = FrontUtilities.bakeTag(name);
            return activeDoc.Objects.FindByUserString(tagKey, "*", caseSensitive, false, true, settings);
        }

        /// <summary>
        /// Gives the document id behind a goo: the reference id of referenced geometry, or the Guid
        /// wrapped in a GH_Guid. Geometry made inside Grasshopper, with no reference, and any other
        /// type give Guid.Empty.
        /// </summary>
        public static Guid get_id(object myObject)
        {
            IGH_GeometricGoo igh_GeometricGoo;
            Guid id = Guid.Empty;
            igh_GeometricGoo = (myObject as IGH_GeometricGoo);
            Guid result;
            if(igh_GeometricGoo == null)
            {
                GH_Guid gh_Guid = myObject as GH_Guid;
                if(gh_Guid == null)
                {
                    result = Guid.Empty;
                } else
                {
                    gh_Guid.CastTo<Guid>(ref id);
                    result = id;
                }
            }else if(!igh_GeometricGoo.IsReferencedGeometry)
            {
                result = Guid.Empty;
            }else
            {
                id = igh_GeometricGoo.ReferenceID;
                if(id == Guid.Empty)
                {
                    result = Guid.Empty;
                }
                else
                {
                    result = id;
                }
            }
            return result;
        }

        /// <summary>
        /// The list normally comes from getObjectsToBeDeleted, whose settings include hidden and
        /// locked objects. Each object is shown and unlocked before Delete so those states do not
        /// keep it in the document. A null list does nothing.
        /// </summary>
        public static void deleteObjects(List<RhinoObject> delObjs, ref RhinoDoc doc)
        {
            if (delObjs != null)
            {
                foreach (RhinoObject current in delObjs)
                {
                    doc.Objects.Show(current, true);
                    doc.Objects.Unlock(current, true);
                    doc.Objects.Delete(current, false);
                }
                delObjs = new List<RhinoObject>();
            }
        }

        /// <summary>
        /// Writes two user strings onto the geometry of the document object with this id: its own
        /// id under "(OBJECT_ID)", and the user name with the current time under "(MODIFIED_BY:)".
        /// CommitChanges then writes the edit back. GetObjAttFromGoo and GetEleAttFromGoo later
        /// read "(OBJECT_ID)" to get back from unreferenced geometry to this object. An empty id
        /// does nothing.
        /// </summary>
        public static void dealWithGBSimplify(Guid id)
        {
            RhinoDoc activeDoc = RhinoDoc.ActiveDoc;
            if(!id.Equals(Guid.Empty))
            {
                RhinoObject rhinoObject = activeDoc.Objects.Find(id);
                GeometryBase geometry = rhinoObject.Geometry;
                if (geometry != null)
                {
                    geometry.SetUserString("(OBJECT_ID)", id.ToString());
                    string key = "(MODIFIED_BY:)";
                    string value = Environment.UserName + " on " + DateTime.Now.ToString();
                    geometry.SetUserString(key, value);
                }
                rhinoObject.CommitChanges();
            }
        }

        /// <summary>
        /// Builds the "Cache(...)" key for a nickname. Example: "Walls" gives "Cache(Walls)". A
        /// null or empty nickname gives null.
        /// </summary>
        public static string nickTag(string nickName)
        {
            string result;
            if(string.IsNullOrEmpty(nickName))
            {
                result = null;
            } else
            {
                result = string.Format("Cache({0})", nickName);
            }
            return result;
        }

        /// <summary>
        /// Builds the user-string key that FindNickNameObj searches for. Example: "Walls" gives
        /// "BakeName(Walls)". A null or empty nickname gives null.
        /// </summary>
        public static string bakeTag(string nickName)
        {
            string result;
            if (string.IsNullOrEmpty(nickName))
            {
                result = null;
            }
            else
            {
                result = string.Format("BakeName({0})", nickName);
            }
            return result;
        }

        /// <summary>
        /// Collects previously baked objects only when empty_cache is true and a nickname is given.
        /// In every other case empty_cache is set to false and null is returned, so the caller
        /// learns through the ref flag that nothing is to be deleted.
        /// </summary>
        public static List<RhinoObject> getObjectsToBeDeleted(string nickName, ref bool empty_cache)
        {
            RhinoDoc activeDoc = RhinoDoc.ActiveDoc;
            List<RhinoObject> result;
            if(empty_cache)
            {
                if(!string.IsNullOrEmpty(nickName))
                {
                    empty_cache = true;
                    // Active, hidden and locked objects are gathered, and reference objects are
                    // left out. The visible filter is off so objects that are not visible are
                    // still found.
                    ObjectEnumeratorSettings objectEnumeratorSettings = new ObjectEnumeratorSettings();
                    objectEnumeratorSettings.ActiveObjects = true;
                    objectEnumeratorSettings.HiddenObjects = true;
                    objectEnumeratorSettings.LockedObjects = true;
                    objectEnumeratorSettings.VisibleFilter = false;
                    objectEnumeratorSettings.ReferenceObjects = false;
                    // The nickname is matched without case sensitivity.
                    result = FindNickNameObj(nickName, false, objectEnumeratorSettings).ToList<RhinoObject>();
                    return result;
                }
                // A true flag with no nickname is cleared, because no key can be built to search
                // with.
                empty_cache = false;
                result = null;
            }
            else
            {
                empty_cache = false;
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Looks up a dimension style by name and falls back to the document's current style.
        /// warning is set only when the name matched nothing.
        /// </summary>
        public static Rhino.DocObjects.DimensionStyle FindStyleByName(string dimStyle, RhinoDoc doc, out bool warning)
        {
            warning = false;
            DimensionStyle dimensionStyle = doc.DimStyles.Current;
            DimensionStyle dimensionStyle2 = doc.DimStyles.FindName(dimStyle);
            if(dimensionStyle2 != null)
            {
                dimensionStyle = dimensionStyle2;
            } else
            {
                warning = true;
            }
            return dimensionStyle;
        }

        /// <summary>
        /// Same fallback to the current style, on the active document and without a warning flag.
        /// </summary>
        public static DimensionStyle FindStyleByName(string dimStyle)
        {
            RhinoDoc activeDoc = RhinoDoc.ActiveDoc;
            DimensionStyle result = RhinoDoc.ActiveDoc.DimStyles.Current;
            DimensionStyle dimensionStyle = activeDoc.DimStyles.FindName(dimStyle);
            if(dimensionStyle != null)
            {
                result = dimensionStyle;
            }
            return result;
        }

        /// <summary>
        /// Returns a style index rather than the style. An empty name quietly gives the current
        /// style's index, while a name that is not found gives the current index and sets warning.
        /// No style is added to the document.
        /// </summary>
        public static int FindOrAddStyleIndexByName(string dimStyle, ref RhinoDoc doc, out bool warning)
        {
            warning = false;
            int result;
            if(!string.IsNullOrEmpty(dimStyle))
            {
                DimensionStyle dimensionStyle = doc.DimStyles.FindName(dimStyle);
                if(dimensionStyle != null)
                {
                    result = dimensionStyle.Index;
                }else
                {
                    warning = true;
                    result = doc.DimStyles.Current.Index;
                }
            }else
            {
                result = doc.DimStyles.Current.Index;
            }
            return result;
        }

        /// <summary>
        /// Matches a material by name only and adds it to the table when the name is missing, so a
        /// second material with the same name reuses the first one's index. A null material gives
        /// -1.
        /// </summary>
        public static int findMaterialIndex(Material mat, RhinoDoc doc)
        {
            int result;
            if(mat == null)
            {
                result = -1;
            }else
            {
                int index = doc.Materials.Find(mat.Name, true);
                if(index == -1)
                {
                    index = doc.Materials.Add(mat);
                }
                result = index;
            }
            return result;
        }
        /// <summary>
        /// Same name lookup as findMaterialIndex, writing the index onto the attributes. When
        /// att.Material is null, MaterialIndex is left as it was.
        /// </summary>
        public static void addMaterial(ref SelretoAttributes att, RhinoDoc doc)
        {
            Material material = att.Material;
            if (material != null)
            {
                int index = doc.Materials.Find(material.Name, true);
                if(index.Equals(-1))
                {
                    index = doc.Materials.Add(material);
                    att.MaterialIndex = index;
                }else
                {
                    att.MaterialIndex = index;
                }
            }
        }

        /// <summary>
        /// Builds a display material from a Rhino material. Shine is divided by 100 and clamped to
        /// 0–1, and the ambient colour is black. Example: Shine 50 gives 0.5, and Shine 150 gives
        /// 1.5, which is clamped to 1.0. A null material returns a default GH_Material.
        /// </summary>
        public static GH_Material rhinoMatToGHMat(Material RhinoMat)
        {
            GH_Material result = new GH_Material();
            if (RhinoMat != null)
            {
                Color specularColor = Color.White;
                Color emissionColor = Color.Black;
                double transparency = 0.0;
                Color diffColor = RhinoMat.DiffuseColor;
                specularColor = RhinoMat.SpecularColor;
                emissionColor = RhinoMat.EmissionColor;
                double shine = RhinoMat.Shine;
                transparency = RhinoMat.Transparency;
                double rhinoShine = shine / 100.0;
                if (rhinoShine < 0.0)
                {
                    rhinoShine = 0.0;
                }
                if (rhinoShine > 1.0)
                {
                    rhinoShine = 1.0;
                }
                result = new GH_Material(new DisplayMaterial(diffColor, specularColor, Color.Black, emissionColor, rhinoShine, transparency));
            }
            return result;
        }

        /// <summary>
        /// Converts a Grasshopper value into a Rhino Material by checking its wrapper type: a
        /// display material, a colour, a material name, or a Rhino material. Null and any other
        /// type return null. The result is not added to the document; findMaterialIndex or
        /// addMaterial does that later by name.
        /// </summary>
        public static Material defineMaterial(object material)
        {
            if (material == null)
            {
                return null;
            }
            bool isString = material is GH_String;
            bool isColour = material is GH_Colour;
            // A plain Rhino material is recognised by its ToString text, not by a type test, and
            // is converted through IGH_Goo.CastTo further down.
            bool isRhinoMaterial = material.ToString() == "Rhino.DocObjects.Material";
            bool isGhMaterial = material is GH_Material;
            Material result = new Material();
            if ( isGhMaterial)
            {
                GH_Material gh_material = material as GH_Material;
                // An invalid GH_Material leaves a blank Material, which still gets the built name
                // below.
                if(gh_material.IsValid)
                {
                    DisplayMaterial displayMaterial = gh_material.Value;
                    result.DiffuseColor = displayMaterial.Diffuse;
                    result.EmissionColor = displayMaterial.Emission;
                    result.SpecularColor = displayMaterial.Specular;
                    result.Transparency = displayMaterial.Transparency;
                    // Multiplying by 100 undoes the division in rhinoMatToGHMat, so a round trip
                    // keeps Shine values within 0–100.
                    result.Shine = displayMaterial.Shine * 100.0;
                }
            }
            else if (isColour)
            {
                GH_Colour gh_Colour = material as GH_Colour;
                if (gh_Colour == null)
                {
                    return null;
                }
                Color value = gh_Colour.Value;
                result.DiffuseColor = value;
            }else if (isString)
            {
                // A name that matches a document material returns that material itself. Otherwise
                // a new material carries only the trimmed name, with default colours.
                string materialName = ((GH_String)material).Value;
                int materialIndex = RhinoDoc.ActiveDoc.Materials.Find(materialName, false);
                if(materialIndex >= 0)
                {
                    result = RhinoDoc.ActiveDoc.Materials[materialIndex];
                }else
                {
                    GH_String gH_String= material as GH_String;
                    if (gH_String == null)
                    {
                        return null;
                    }
                    string name = gH_String.Value;
                    if (name != null)
                    {
                        name = name.Trim();
                        result.Name = name;
                    }
                }

            }else if (isRhinoMaterial)
            {
                (material as IGH_Goo).CastTo<Material>(out result);
            }else
            {
                return null;
            }
            // Colour and display-material inputs are named after their own properties. Because
            // materials are matched by name, identical settings then share one document material.
            // Example: a diffuse colour built with Color.FromArgb gives a name that starts
            // "D:Color [A=255, R=…, G=…, B=…]".
            if(!isString && !isRhinoMaterial)
            {
                result.Name = string.Format("D:{0}-E:{1}-S:{2}-T:{3}-S:{4}", new object[]
                    {
                        result.DiffuseColor.ToString(),
                        result.EmissionColor.ToString(),
                        result.SpecularColor.ToString(),
                        result.Transparency.ToString(),
                        result.Shine.ToString()
                    });
            }
            return result;
        }

        public static void defineMaterial(object material, ref SelretoAttributes att)
        {
            // The material source is set to the object even when defineMaterial returns null, so
            // att.Material may end up null.
            att.MaterialSource = ObjectMaterialSource.MaterialFromObject;
            att.Material = FrontUtilities.defineMaterial(material);
        }

        /// <summary>
        /// Indexes the document material table directly with the attributes' MaterialIndex.
        /// </summary>
        public static Material getMaterial(ObjectAttributes att, RhinoDoc doc)
        {
            int materialIndex = att.MaterialIndex;
            Material material = doc.Materials[materialIndex];
            return material;
        }

        /// <summary>
        /// Parses a colour name in the System.Drawing Color.ToString form. Example: "Color [A=255,
        /// R=10, G=20, B=30]" splits on "[", "]", "," and "=" into "Color ", "A", "255", " R",
        /// "10", " G", "20", " B", "30", so parts 2, 4, 6 and 8 give ARGB 255,10,20,30. A name from
        /// defineMaterial splits the same way, so its diffuse colour is what gets read.
        /// </summary>
        public static Material CreateMaterial(string name)
        {
            Material material = new Material();
            string[] parts = name.Split(new char[]
            {
                '[',
                ']',
                ',',
                '='
            });
            // Fewer than nine parts throws IndexOutOfRangeException, and non-numeric text throws
            // FormatException. addLayerFromAtt turns either one into a MaterialException.
            int a = int.Parse(parts[2]);
            int r = int.Parse(parts[4]);
            int g = int.Parse(parts[6]);
            int b = int.Parse(parts[8]);
            material.DiffuseColor = Color.FromArgb(a, r, g, b);
            material.Name = name;
            return material;
        }

        /// <summary>
        /// Resolves att.Layer.Name to a layer index, adding any missing levels of a "::" path, and
        /// writes the index onto the attributes. An empty name or an invalid name gives the current
        /// layer.
        /// </summary>
        public static void addLayer_OBSOLETE(ref SelretoAttributes att, RhinoDoc doc)
        {
            LayerTable layers = doc.Layers;
            int layerIndex = layers.CurrentLayerIndex;
            string strLayer = string.Empty;
            if (string.IsNullOrEmpty(att.Layer.Name))
            {
                att.LayerIndex = layerIndex;
                return;
            }
            // From here layerIndex is the index of the target layer, or -1 until one is found or created.
            layerIndex = -1;
            strLayer = att.Layer.Name;
            if (!string.IsNullOrEmpty(strLayer) && Layer.IsValidName(strLayer))
            {
                Layer layer = new Layer();
                Layer layer2 = new Layer();
                // A name containing "::" is looked up as a full path, and a bare name is looked up
                // with FindName.
                if(strLayer.Contains("::"))
                {
                    layerIndex = layers.FindByFullPath(strLayer, -1);
                } else
                {
                    // A null result from FindName becomes -1 through the null-conditional and
                    // coalescing operators.
                    layerIndex = layers.FindName(strLayer, RhinoMath.UnsetIntIndex)?.Index ?? -1;
                    if(layerIndex != -1)
                    {
                        // Reference layers, such as those from linked files, are passed over by
                        // searching again from the index after the current match.
                        while(layers[layerIndex].IsReference && layerIndex != -1)
                        {
                            layerIndex = layers.FindName(strLayer, layerIndex + 1).Index;
                        }
                    }
                }
                // Nothing usable was found, so the path is built one level at a time. Example:
                // "A::B::C" tries "A", then "A::B", then "A::B::C", and each level that is missing
                // is added under the previous level's id.
                if (layerIndex < 0)
                {
                    StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries;
                    string[] levels = strLayer.Split(new string[]
                   {
                       "::"
                   }, options);
                    Layer layer3 = new Layer();
                    Guid parentLayerId = Guid.Empty;
                    string name = string.Empty;
                    string pathSoFar = levels[0];

                    for (int i = 0; i < levels.Length; i++)
                    {
                        name = levels[i];
                        if (i > 0)
                        {
                            pathSoFar = string.Concat(new string[]
                           {
                               pathSoFar,
                               "::",
                               levels[i]
                           });
                        }
                        layerIndex = doc.Layers.FindByFullPath(pathSoFar, -1);

                        if (layerIndex > -1)
                        {
                            layer = layers[layerIndex];
                        }
                        // A matching layer that is a reference layer or not document controlled
                        // counts as missing, so a document layer is created instead.
                        if (layer.IsReference || !layer.IsDocumentControlled)
                        {
                            layerIndex = -1;
                        }
                        if (layerIndex == -1)
                        {
                            layer3 = new Layer();

                            if(layer2.IsReference)
                            {
                                layer3.Color = layer2.Color;
                                layer3.PlotColor = layer2.PlotColor;
                                layer3.PlotWeight = layer2.PlotWeight;
                                layer3.RenderMaterialIndex = layer2.RenderMaterialIndex;
                            }
                            layer3.Name = name;
                            if(parentLayerId != Guid.Empty)
                            {
                                layer3.ParentLayerId = parentLayerId;
                            }

                            // parentLayerId moves on only when Add succeeds. After a failed add,
                            // the next level is placed under the last level that was found or
                            // created.
                            layerIndex = doc.Layers.Add(layer3);
                            if(layerIndex != -1)
                            {
                                parentLayerId = doc.Layers[layerIndex].Id;
                            }
                        }else
                        {
                            parentLayerId = doc.Layers[layerIndex].Id;
                        }
                    }
                }
                // This is the deepest level's index, or -1 if adding the last level failed.
                att.LayerIndex = layerIndex;
                return;
            }
            att.LayerIndex = layers.CurrentLayerIndex;
        }

        /// <summary>
        /// Returns -1, leaving the current layer index in att.Attributes, when there is no layer or
        /// no name. Otherwise it returns the resolved or created index, which is also written to
        /// att.Attributes.LayerIndex. The lookup uses the layer's FullPath.
        /// </summary>
        public static int addLayerFromAtt(SelretoAttributes2 att, RhinoDoc doc)
        {
            int num2 = -1;
            LayerTable layers = doc.Layers;
            int layerIndex = layers.CurrentLayerIndex;
            string strLayer = string.Empty;
            if (att.Layer == null || string.IsNullOrEmpty(att.Layer.Name))
            {
                att.Attributes.LayerIndex = layerIndex;
                return num2;
            }
            layerIndex = -1;
            strLayer = att.Layer.Value.FullPath;
            if (att.Layer != null && !string.IsNullOrEmpty(strLayer) && Layer.IsValidName(strLayer))
            {
                Layer found = new Layer();
                if (strLayer.Contains("::"))
                {
                    layerIndex = layers.FindByFullPath(strLayer, -1);
                    while (layerIndex != -1 && layers[layerIndex].IsReference)
                    {
                        layerIndex = layers.FindName(strLayer, layerIndex + 1).Index;
                    }
                }
                else
                {
                    layerIndex = layers.FindName(strLayer, RhinoMath.UnsetIntIndex)?.Index ?? -1;
                    if (layerIndex != -1)
                    {
                        while (layers[layerIndex].IsReference && layerIndex != -1)
                        {
                            layerIndex = layers.FindName(strLayer, layerIndex + 1).Index;
                        }
                    }
                }


                //Setting material from user atts
                string userMaterial = att.Layer.Value.GetUserString("Material");
                // When the layer's "Material" user string is set, the material is found by name,
                // or parsed with CreateMaterial and added. Its index is stored on the attributes'
                // own Layer value, not on a document layer. Any failure while parsing or adding
                // surfaces as MaterialException.
                if (userMaterial != "" && userMaterial != null)
                {
                    int materialIndex = RhinoDoc.ActiveDoc.Materials.Find(userMaterial, true);
                    if (materialIndex == -1)
                    {
                        try
                        {
                            Material mat = FrontUtilities.CreateMaterial(userMaterial);
                            materialIndex = RhinoDoc.ActiveDoc.Materials.Add(mat);
                        }
                        catch (Exception)
                        {
                            throw new MaterialException("Material:\" " + userMaterial + "\" not found");
                        }
                    }
                    att.Layer.Value.RenderMaterialIndex = materialIndex;
                }

                // Missing levels are created as plain Layer objects that carry only a name and a
                // parent id.
                if (layerIndex < 0)
                {
                    StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries;
                    string[] levels = strLayer.Split(new string[]
                   {
                       "::"
                   }, options);
                    Layer layer3 = new Layer();
                    Guid parentLayerId = Guid.Empty;
                    string name = string.Empty;
                    string pathSoFar = levels[0];

                    for (int i = 0; i < levels.Length; i++)
                    {
                        name = levels[i];
                        if (i > 0)
                        {
                            pathSoFar = string.Concat(new string[]
                           {
                               pathSoFar,
                               "::",
                               levels[i]
                           });
                        }
                        layerIndex = layers.FindByFullPath(pathSoFar, -1);

                        if (layerIndex > -1)
                        {
                            found = layers[layerIndex];
                        }
                        if (found.IsReference || !found.IsDocumentControlled)
                        {
                            layerIndex = -1;
                        }
                        if (layerIndex == -1)
                        {
                            layer3 = new Layer();

                            layer3.Name = name;
                            if (parentLayerId != Guid.Empty)
                            {
                                layer3.ParentLayerId = parentLayerId;
                            }

                            layerIndex = layers.Add(layer3);
                            
                            
                            if (i == levels.Length - 1)
                            {
                                Layer source = layers[layerIndex];
                            }
                            
                            
                            num2 = layerIndex;
                            if (layerIndex != -1)
                            {
                                parentLayerId = doc.Layers[layerIndex].Id;
                            }
                        }
                        else
                        {
                            parentLayerId = doc.Layers[layerIndex].Id;
                        }
                    }
                }
                else
                {
                    Layer current2 = layers[layerIndex];
                }
                // After a successful lookup or creation this is the deepest level's index.
                att.Attributes.LayerIndex = layerIndex;
            }
            else
            {
                // An invalid path name falls back to the current layer.
                att.Attributes.LayerIndex = layers.CurrentLayerIndex;
            }
            return layerIndex;
        }

        /// <summary>
        /// Same resolution as the SelretoAttributes2 overload, writing LayerIndex directly on the
        /// attributes.
        /// </summary>
        public static int addLayerFromAtt(SelretoAttributes att, RhinoDoc doc)
        {
            int num2 = -1;
            LayerTable layers = doc.Layers;
            int layerIndex = layers.CurrentLayerIndex;
            string strLayer = string.Empty;
            if (att.Layer == null || string.IsNullOrEmpty(att.Layer.Name))
            {
                att.LayerIndex = layerIndex;
                return num2;
            }
            layerIndex = -1;
            // Resolution uses FullPath, while the early exit above tests only Name.
            strLayer = att.Layer.Value.FullPath;
            if (att.Layer != null && !string.IsNullOrEmpty(strLayer) && Layer.IsValidName(strLayer))
            {
                Layer found = new Layer();
                if (strLayer.Contains("::"))
                {
                    layerIndex = layers.FindByFullPath(strLayer, -1);
                    while (layerIndex != -1 && layers[layerIndex].IsReference)
                    {
                        layerIndex = layers.FindName(strLayer, layerIndex + 1).Index;
                    }
                }
                else
                {
                    layerIndex = layers.FindName(strLayer, RhinoMath.UnsetIntIndex)?.Index ?? -1;
                    if (layerIndex != -1)
                    {
                        while (layers[layerIndex].IsReference && layerIndex != -1)
                        {
                            layerIndex = layers.FindName(strLayer, layerIndex + 1).Index;
                        }
                    }
                }


                // Same "Material" user-string handling as the other overload, including the
                // MaterialException when CreateMaterial cannot parse the name.
                string userMaterial = att.Layer.Value.GetUserString("Material"); 
                if (userMaterial != "" && userMaterial != null)
                {
                    int materialIndex = RhinoDoc.ActiveDoc.Materials.Find(userMaterial, true);
                    if (materialIndex == -1)
                    {
                        try
                        {
                            Material mat = FrontUtilities.CreateMaterial(userMaterial);
                            materialIndex = RhinoDoc.ActiveDoc.Materials.Add(mat);
                        }
                        catch (Exception)
                        {
                            throw new MaterialException("Material:\" " + userMaterial + "\" not found");
                        }
                    }
                    att.Layer.Value.RenderMaterialIndex = materialIndex;
                }
                if (layerIndex < 0)
                {
                    StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries;
                    string[] levels = strLayer.Split(new string[]
                   {
                       "::"
                   }, options);
                    Layer targetLayer = new Layer();
                    Guid parentLayerId = Guid.Empty;
                    string name = string.Empty;
                    string pathSoFar = levels[0];

                    for (int i = 0; i < levels.Length; i++)
                    {
                        name = levels[i];
                        if (i > 0)
                        {
                            pathSoFar = string.Concat(new string[]
                           {
                               pathSoFar,
                               "::",
                               levels[i]
                           });
                        }
                        layerIndex = layers.FindByFullPath(pathSoFar, -1);

                        if (layerIndex > -1)
                        {
                            found = layers[layerIndex];
                        }
                        if (found.IsReference || !found.IsDocumentControlled)
                        {
                            layerIndex = -1;
                        }
                        if (layerIndex == -1)
                        {
                            targetLayer = new Layer();
                            targetLayer.Name = name;
                            if (parentLayerId != Guid.Empty)
                            {
                                targetLayer.ParentLayerId = parentLayerId;
                            }
                            layerIndex = layers.Add(targetLayer);
                            if (i == levels.Length - 1)
                            {
                                Layer source = layers[layerIndex];
                            }
                            num2 = layerIndex;
                            if (layerIndex != -1)
                            {
                                parentLayerId = layers[layerIndex].Id;
                            }
                        }
                        else
                        {
                            parentLayerId = layers[layerIndex].Id;
                        }
                    }
                }
                else
                {
                    Layer current2 = layers[layerIndex];
                }
                // The resolved index is written straight onto these attributes, because this type
                // is itself ObjectAttributes.
                att.LayerIndex = layerIndex;
            }
            else
            {
                att.LayerIndex = layers.CurrentLayerIndex;
            }
            return layerIndex;
        }

        /// <summary>
        /// Resolves a SelretoLayer to a document layer index and builds any missing levels of its
        /// path. The layer's overrides are copied onto the deepest newly created level. With modify
        /// set, they are copied onto an existing layer instead. An invalid layer or an empty name
        /// returns the current layer index.
        /// </summary>
        public static int addLayer(SelretoLayer layer, RhinoDoc doc, bool modify = false)
        {
            LayerTable layers = doc.Layers;
            int layerIndex = layers.CurrentLayerIndex;
            if(!layer.IsValid)
            {
                return layerIndex;
            }
            string strLayer = string.Empty;
            if (layer == null || string.IsNullOrEmpty(layer.Value.Name) || !layer.IsValid)
            {
                return layerIndex;
            }
            layerIndex = -1;
            strLayer = layer.removeReferenceFileName();
            strLayer = layer.trimSubStrings();
            if (layer.Value != null && !string.IsNullOrEmpty(strLayer) && Layer.IsValidName(strLayer))
            {
                Layer found = new Layer();
                // The trimmed path is tried first, then the layer's FullName.
                layerIndex = layers.FindByFullPath(strLayer, -1);
                if (layerIndex == -1)
                {
                    layerIndex = layers.FindByFullPath(layer.FullName, -1);
                }
                if (layerIndex != -1)
                {
                    while (layers[layerIndex].IsReference && layerIndex != -1)
                    {
                        layerIndex = layers.FindName(strLayer, layerIndex + 1).Index;
                    }
                }
                
                if (layerIndex < 0)
                {
                    StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries;
                    string[] levels = strLayer.Split(new string[]
                   {
                       "::"
                   }, options);
                    Layer composingLayer = new Layer();
                    Guid parentLayerId = Guid.Empty;
                    string name = string.Empty;
                    string pathSoFar = levels[0];

                    for (int i = 0; i < levels.Length; i++)
                    {
                        name = levels[i];
                        if (i > 0)
                        {
                            pathSoFar = string.Concat(new string[]{
                               pathSoFar,
                               "::",
                               levels[i]
                           });

                        }
                        layerIndex = layers.FindByFullPath(pathSoFar, -1);

                        if (layerIndex > -1)
                        {
                            found = layers[layerIndex];
                        }
                        if (found.IsReference || !found.IsDocumentControlled)
                        {
                            layerIndex = -1;
                        }
                        if (layerIndex == -1)
                        {
                            // findMaterialIndex adds the layer's material to the document if it is
                            // missing. Its index is stored on the source layer value before each
                            // level is created.
                            layer.Value.RenderMaterialIndex = FrontUtilities.findMaterialIndex(layer.Material, doc);
                            
                            composingLayer = new Layer();
                            composingLayer.Name = name;
                            if (parentLayerId != Guid.Empty)
                            {
                                composingLayer.ParentLayerId = parentLayerId;
                            }

                            layerIndex = layers.Add(composingLayer);
                            // Only the deepest level receives the copied overrides, and
                            // intermediate parents keep default settings. CommitChanges is needed
                            // because edits to a layer taken from the table are not stored until
                            // committed.
                            if (i == levels.Length - 1)
                            {
                                Layer layer3 = layers[layerIndex];
                                DuplicateLayerAtt(layer, layer3);
                                layer3.CommitChanges();
                            }
                            if (layerIndex != -1)
                            {
                                parentLayerId = layers[layerIndex].Id;
                            }
                        }
                        else
                        {
                            parentLayerId = layers[layerIndex].Id;
                        }
                    }
                }
                else
                {
                    // An existing layer is changed only when modify is true. Otherwise it is
                    // returned as it is.
                    if (modify)
                    {
                        //Modifying existing layers
                        Layer layer2 = layers[layerIndex];
                        DuplicateLayerAtt(layer, layer2);
                        layer2.CommitChanges();
                    }
                }
            }
            return layerIndex;
        }

        /// <summary>
        /// Returns a reference to the object with this id only when the object exists and belongs
        /// to a document, otherwise null.
        /// </summary>
        public static ObjRef get_objRef(Guid id)
        {
            ObjRef objRef = new ObjRef(id);
            ObjRef result;
            if (objRef.Object() == null)
            {
                result = null;
            }
            else
            {
                if (objRef.Object().Document == null)
                {
                    result = null;
                }
                else
                {
                    result = objRef;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a temporary text entity from the style's height and the given plane and
        /// justification, then explodes it into curves. The entity is never added to the document.
        /// </summary>
        public static Curve[] CreateTextCurve(string text, Plane pln, DimensionStyle s, TextJustification just)
        {
            TextEntity textEntity = new TextEntity();
            textEntity.Plane = pln;
            textEntity.TextHeight = s.TextHeight;
            textEntity.ParentDimensionStyle = s;
            textEntity.Justification = just;
            textEntity.PlainText = text;
            return textEntity.Explode();
        }

        /// <summary>
        /// True when the plane's normal points the same way as the camera's view direction, which
        /// means the plane is seen from behind. Example: Z axis (0,0,1) with a camera looking down
        /// (0,0,-1) gives a dot of -1, so false.
        /// </summary>
        public static bool ScreenFlipX(Plane pln)
        {
            RhinoViewport activeViewport = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport;
            double normalDotCamera = pln.ZAxis * activeViewport.CameraDirection;
            bool result;
            if(normalDotCamera > 0.0)
            {
                result = true;
            }else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Client coordinates grow downward on screen, so a Y-axis tip with a larger client Y than
        /// the origin means the plane's Y axis points down in the active view.
        /// </summary>
        public static bool ScreenFlipY(Plane pln)
        {
            RhinoViewport activeViewport = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport;
            Point3d origin = pln.Origin;
            Point3d yTip = origin + pln.YAxis;
            Point2d originOnScreen = activeViewport.WorldToClient(origin);
            Point2d yTipOnScreen = activeViewport.WorldToClient(yTip);
            bool result;
            if(yTipOnScreen.Y > originOnScreen.Y)
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Marks a box with two lines across opposite corners and a closed four-point polyline.
        /// Corner(true,true,true) is the minimum corner and Corner(false,false,false) the maximum,
        /// so pt–pt2 and pt3–pt4 are two space diagonals.
        /// </summary>
        public static List<Curve> BoundingBoxPlaceHolder(Rhino.Geometry.BoundingBox b)
        {
            List<Curve> list = new List<Curve>();
            Point3d pt = b.Corner(true, true, true);
            Point3d pt2 = b.Corner(false, false, false);
            Point3d pt3 = b.Corner(true, false, true);
            Point3d pt4 = b.Corner(false, true, false);
            list.Add(new LineCurve(pt, pt2));
            list.Add(new LineCurve(pt3, pt4));
            list.Add(new PolylineCurve(new Point3d[]
            {
                pt,
                pt3,
                pt2,
                pt4,
                pt
            }));
            return list;
        }

        /// <summary>
        /// Duplicates the object and transforms the copy with deleteOriginal set, so the returned
        /// id is that of the transformed copy and the source object is unchanged. The given
        /// attributes then replace the copy's attributes and are committed.
        /// </summary>
        public static Guid DuplicateObjAttRhino(RhinoDoc doc, Guid id, ObjectAttributes att, Transform xform)
        {
            Guid guid = doc.Objects.Duplicate(id);
            guid = doc.Objects.Transform(guid, xform, true);
            RhinoObject rhinoObject = doc.Objects.Find(guid);
            rhinoObject.Attributes = att;
            rhinoObject.CommitChanges();
            return guid;
        }

        /// <summary>
        /// Copies standard attribute fields, the material found through MaterialIndex, and every
        /// user string into a new SelretoAttributes. Enumerating the NameValueCollection yields its
        /// keys, and each key's value is read back by indexer.
        /// </summary>
        public static SelretoAttributes EfAttFromRhAttributes(ObjectAttributes att)
        {
            SelretoAttributes selretoAttributes = new SelretoAttributes();
            RhinoDoc activeDoc = RhinoDoc.ActiveDoc;
            if(att is SelretoAttributes)
            {
                selretoAttributes.Layer = ((SelretoAttributes)att).Layer;
            }
            selretoAttributes.ColorSource = att.ColorSource;
            selretoAttributes.LayerIndex = att.LayerIndex;
            // When a layer index above zero is present, a wrapper of the document layer replaces
            // the layer carried over from SelretoAttributes.
            if(att.LayerIndex > 0)
            {
                SelretoLayer layer = new SelretoLayer(RhinoDoc.ActiveDoc.Layers[att.LayerIndex]);
                selretoAttributes.Layer = layer;
            }
            // The material comes from the document table at att.MaterialIndex.
            selretoAttributes.Material = getMaterial(att, activeDoc);
            selretoAttributes.MaterialIndex = att.MaterialIndex;
            selretoAttributes.MaterialSource = att.MaterialSource;
            selretoAttributes.Name = att.Name;
            selretoAttributes.ObjectColor = att.ObjectColor;
            selretoAttributes.ObjectId = att.ObjectId;
            selretoAttributes.PlotColor = att.PlotColor;
            NameValueCollection uptAtts = att.GetUserStrings();

            foreach (string item in uptAtts)
            {
                selretoAttributes.SetUserString(item, uptAtts[item]);
            }
            return selretoAttributes;
        }

        /// <summary>
        /// Dispatches on type names. Null input gives null, and geometry without findable
        /// attributes gives null. Any other type falls through and returns a fresh, empty
        /// SelretoAttributes.
        /// </summary>
        public static SelretoAttributes GetEfAttFromTrueGoo(IGH_Goo goo)
        {
            SelretoAttributes selretoAttributes = new SelretoAttributes();
            if (goo == null)
            {
                return null;
            }
            Type type = goo.GetType();
            // Only the immediate base class name is compared. Example: a type derived from
            // GH_GeometricGoo<T> has base name "GH_GeometricGoo`1", which contains "GeometricGoo".
            string baseTypeStr = type.BaseType.Name;
            if (goo.TypeName.Equals("SelretoAttributes"))
            {
                selretoAttributes = (SelretoAttributes)goo;
            }
            else if (baseTypeStr.Equals("ObjectAttributes"))
            {
                selretoAttributes = new SelretoAttributes((ObjectAttributes)goo);
            }
            else if (baseTypeStr.Contains("GeometricGoo"))
            {
                IGH_GeometricGoo iGH_GeometricGoo = goo as IGH_GeometricGoo;
                if (GetObjAttFromGoo(iGH_GeometricGoo) != null)
                {
                    selretoAttributes = new SelretoAttributes(GetObjAttFromGoo(iGH_GeometricGoo));
                }
                else
                {
                    selretoAttributes = null;
                }
            }
            return selretoAttributes;
        }

        /// <summary>
        /// Unlike GetEfAttFromTrueGoo, an unrecognised non-geometric goo gives null here. The exact
        /// SelretoAttributes2 type is tested before the SelretoAttributes type name.
        /// </summary>
        public static SelretoAttributes2 GetEfAtt2FromTrueGoo(IGH_Goo goo)
        {
            SelretoAttributes2 atttributes2 = new SelretoAttributes2();
            if (goo == null)
            {
                return null;
            }
            Type type = goo.GetType();
            // The exact runtime type name is checked, so a subclass of SelretoAttributes2 falls
            // through to the later tests.
            string typeStr = type.Name;
            string baseTypeStr = type.BaseType.Name;
            if (typeStr.Equals("SelretoAttributes2"))
            {
                atttributes2 = (SelretoAttributes2)goo;
            }
            else if (goo.TypeName.Equals("SelretoAttributes"))
            {
                // SelretoAttributes input is copied into the new wrapper, not stored by reference.
                atttributes2.ShallowCopyFromAttributes((SelretoAttributes)goo);
            }
            else if (baseTypeStr.Equals("ObjectAttributes"))
            {
                atttributes2.Attributes = (ObjectAttributes)goo;
            }
            else
            {
                // Geometry lookup goes through GetObjAttFromGoo, and its null result becomes a
                // null return.
                IGH_GeometricGoo geoGoo = goo as IGH_GeometricGoo;
                if (geoGoo == null)
                {
                    return null;
                }

                ObjectAttributes objAtt = GetObjAttFromGoo(geoGoo);
                if (objAtt != null)
                {
                    atttributes2.ShallowCopyFromAttributes(objAtt);
                }
                else
                {
                    atttributes2 = null;
                }
            }
            return atttributes2;
        }

        public static ObjectAttributes GetObjAttFromTrueGoo(IGH_Goo goo)
        {
            // goo is dereferenced without a null check, so callers must pass a non-null value.
            string value = goo.GetType().BaseType.Name;
            ObjectAttributes result;
            if (value.Equals("ObjectAttributes"))
            {
                result = (goo as ObjectAttributes);
            }
            else if (goo.GetType() == typeof(SelretoAttributes2))
            {
                result = ((SelretoAttributes2)goo).Attributes;
            }
            else if (goo.GetType() == typeof(SelretoAttributes))
            {
                result = (SelretoAttributes)goo;
            }
            else
            {
                // Non-geometric goo becomes null through the as cast, and GetObjAttFromGoo then
                // returns null.
                result = FrontUtilities.GetObjAttFromGoo(goo as IGH_GeometricGoo);
            }
            return result;
        }

        /// <summary>
        /// Finds the attributes behind geometric goo, in this order: attributes carried by the
        /// wrapper, then the referenced document object. Otherwise it reads an "(OBJECT_ID)" user
        /// string written by dealWithGBSimplify, sending it to the instance definition table when
        /// "(DEF_NAME)" is also present and to the document otherwise. null is returned when
        /// nothing matches.
        /// </summary>
        public static ObjectAttributes GetObjAttFromGoo(IGH_GeometricGoo goo)
        {
            if (goo == null)
            {
                return null;
            }
            ObjectAttributes result;
            RhinoDoc activeDoc = RhinoDoc.ActiveDoc;
            if (goo is SelretoAttributedGeometry)
            {
                result = (goo as SelretoAttributedGeometry).Attribute;
            }
            else if (goo is SelretoAttributes)
            {
                result = (SelretoAttributes)goo;
            }
            else if (goo.IsReferencedGeometry)
            {
                RhinoObject rhinoObject = activeDoc.Objects.Find(goo.ReferenceID);
                if (rhinoObject == null)
                {
                    result = null;
                }
                else
                {
                    result = rhinoObject.Attributes;
                }
            }
            else
            {
                GeometryBase geoBase = EF_GH_Convert.ToGeometryBase(goo);
                if (geoBase == null)
                {
                    result = null;
                }
                else
                {
                    string[] allKeys = geoBase.GetUserStrings().AllKeys;
                    if (allKeys.Contains("(OBJECT_ID)"))
                    {
                        // A malformed "(OBJECT_ID)" value makes the Guid constructor throw
                        // FormatException.
                        Guid guid = new Guid(geoBase.GetUserStrings()["(OBJECT_ID)"]);
                        if (allKeys.Contains("(DEF_NAME)"))
                        {
                            ObjectAttributes defObjAtt = EF_InstanceDefinitionTable.FindAtt(geoBase.GetUserString("(DEF_NAME)"), guid).Attributes;
                            if (defObjAtt != null)
                                return defObjAtt;
                            // With a definition name present the document is not searched, so a
                            // miss in the definition table gives null.
                            result = null;
                        }
                        else
                        {
                            RhinoObject rhinoObject = activeDoc.Objects.Find(guid);
                            if (rhinoObject == null)
                            {
                                result = null;
                            }
                            else
                            {
                                result = rhinoObject.Attributes;
                            }
                        }
                    }
                    else
                    {
                        result = null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same lookup order as GetObjAttFromGoo but returns SelretoAttributes2 copies, and
        /// SelretoAttributedGeometry is not tested separately. Unlike GetObjAttFromGoo, a miss in
        /// the definition table falls back to searching the document by id.
        /// </summary>
        public static SelretoAttributes2 GetEleAttFromGoo(IGH_GeometricGoo goo)
        {
            if (goo == null)
            {
                return null;
            }
            SelretoAttributes2 result;
            RhinoDoc activeDoc = RhinoDoc.ActiveDoc;
            if (goo is SelretoAttributes)
            {
                SelretoAttributes2 att2 = new SelretoAttributes2();
                att2.ShallowCopyFromAttributes((SelretoAttributes)goo);
                return att2;
            }
            else if (goo.IsReferencedGeometry)
            {
                RhinoObject rhinoObject = activeDoc.Objects.Find(goo.ReferenceID);
                if (rhinoObject == null)
                {
                    return null;
                }
                SelretoAttributes2 att = new SelretoAttributes2();
                att.ShallowCopyFromAttributes(rhinoObject.Attributes);
                return att;
            }
            else
            {
                GeometryBase geoBase = EF_GH_Convert.ToGeometryBase(goo);
                if (geoBase == null)
                {
                    return null;
                }
                if (geoBase.GetUserStrings().AllKeys.Contains("(OBJECT_ID)"))
                {
                    Guid guid = new Guid(geoBase.GetUserStrings()["(OBJECT_ID)"]);
                    SelretoAttributes2 defObjAtt = null;
                    if (geoBase.GetUserStrings().AllKeys.Contains("(DEF_NAME)"))
                    {
                        defObjAtt = EF_InstanceDefinitionTable.FindAtt(geoBase.GetUserString("(DEF_NAME)"), guid);
                        if (defObjAtt != null)
                            return defObjAtt;
                    }
                    RhinoObject rhinoObject = activeDoc.Objects.Find(guid);
                    if (rhinoObject == null)
                    {
                        return null;
                    }
                    defObjAtt = new SelretoAttributes2();
                    defObjAtt.ShallowCopyFromAttributes(rhinoObject.Attributes);
                    return defObjAtt;
                }
                return null;
            }
        }

        /// <summary>
        /// BoundingBox is a struct passed by value, so MakeValid changes only this copy. Invalid
        /// edges, such as zero-length edges of a flat box, are skipped. Two space diagonals are
        /// added, from corners 0 and 1 to the opposite corners 6 and 7.
        /// </summary>
        public static List<Curve> BoundingboxPreview(BoundingBox box)
        {
            box.MakeValid();
            Line[] edges = box.GetEdges();
            List<Curve> list = new List<Curve>();

            for (int i = 0; i < edges.Length; i++)
            {
                Line line = edges[i];
                if (line.IsValid)
                {
                    list.Add(new LineCurve(line));
                }
            }
            Point3d[] corners = box.GetCorners();
            list.Add(new LineCurve(corners[0], corners[6]));
            list.Add(new LineCurve(corners[1], corners[7]));

            return list;
        }

        /// <summary>
        /// Keeps the text after the last ':' and trims it. Example: "Lib::Door " splits into "Lib",
        /// "", "Door " and gives "Door". A name with no colon comes back whole but trimmed.
        /// </summary>
        public static string BlockShortName(string name)
        {
            string[] nameArray = name.Split(new char[]
            {
                ':'
            });
            string text = nameArray[nameArray.Length - 1];
            return text.Trim();
        }

        /// <summary>
        /// Formats the effective display colour as "R,G,B" and drops alpha. Example: pure red gives
        /// "255,0,0". With a layer index, DrawColor resolves the colour source against the active
        /// document. Without one, the object colour is used unless the colour comes from the
        /// parent. Null attributes or an empty colour give "empty".
        /// </summary>
        public static string strColorFromAtt(ObjectAttributes att)
        {
            if (att == null)
                return "empty";
            Color value = Color.Empty;
            if (att.LayerIndex != -1)
            {
                Layer layer = RhinoDoc.ActiveDoc.Layers[att.LayerIndex];
                value = att.DrawColor(RhinoDoc.ActiveDoc);
            }
            else if (att.ColorSource != ObjectColorSource.ColorFromParent)
            {
                value = att.ObjectColor;
            }
            if (value != Color.Empty)
            {
                return string.Format("{0},{1},{2}", value.R, value.G, value.B);
            }
            return "empty";
        }

        /// <summary>
        /// Same "R,G,B" format with alpha dropped, and "empty" for Color.Empty.
        /// </summary>
        public static string strFromColor(Color color)
        {
            if (color != Color.Empty)
            {
                return string.Format("{0},{1},{2}", color.R, color.G, color.B);
            }
            return "empty";
        }

        /// <summary>
        /// Finds a layer by full path, then skips reference and deleted layers by searching again
        /// from the next index. Returns -1 when the path is not found.
        /// </summary>
        public static int FindLayer(string name)
        {
            int result = -1;
            result = RhinoDoc.ActiveDoc.Layers.FindByFullPath(name, -1);
            if (result != -1)
            {
                while ((RhinoDoc.ActiveDoc.Layers[result].IsReference && result != -1) || (RhinoDoc.ActiveDoc.Layers[result].IsDeleted && result != -1))
                {
                    result = RhinoDoc.ActiveDoc.Layers.FindName(name, result + 1).Index;
                }
            }
            return result;
        }

        /// <summary>
        /// A layer that is not found is returned as a new Layer named with the whole string. It is
        /// not added to the table, so the caller must add it.
        /// </summary>
        public static Layer FindOrCreateLayer(string name)
        {
            int index = FindLayer(name);
            Layer result;
            if (index == -1)
            {
                Layer layer = new Layer();
                layer.Name = name;
                result = layer;
            }
            else
            {
                result = RhinoDoc.ActiveDoc.Layers[index];
            }
            return result;
        }

        /// <summary>
        /// Returns the existing layer for the name, or else a Layer object built for the deepest
        /// level with its name and a parent id. This method never adds layers, so the returned
        /// object is outside the table until the caller adds it.
        /// </summary>
        public static Layer FindOrDefineLayer(string layerName)
        {
            Layer composition = new Layer();
            int compositionIndex = -1;
            LayerTable layersTable = RhinoDoc.ActiveDoc.Layers;
            if (layerName.Contains("::"))
            {
                compositionIndex = layersTable.FindByFullPath(layerName, -1);

                while (compositionIndex != -1 && layersTable[compositionIndex].IsReference)
                {
                    compositionIndex = layersTable.FindName(layerName, compositionIndex + 1).Index;
                }
            }
            else
            {
                compositionIndex = layersTable.FindName(layerName, RhinoMath.UnsetIntIndex)?.Index ?? -1;
                if (compositionIndex != -1)
                {
                    while (layersTable[compositionIndex].IsReference && compositionIndex != -1)
                    {
                        compositionIndex = layersTable.FindName(layerName, compositionIndex + 1).Index;
                    }
                }
            }
            if (compositionIndex < 0)
            {
                StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries;

                string[] splitName = layerName.Split(new string[]
               {
                   "::"
               }, options);
                Guid parentLayerId = Guid.Empty;
                string name = string.Empty;
                string pathSoFar = splitName[0];
                for (int i = 0; i < splitName.Length; i++)
                {
                    name = splitName[i];
                    if (i > 0)
                    {
                        pathSoFar = string.Concat(new string[]
                       {
                           pathSoFar,
                           "::",
                           splitName[i]
                       });
                    }
                    // Each prefix of the path is looked up. Since nothing is added, parentLayerId
                    // advances only through levels that already exist.
                    compositionIndex = layersTable.FindByFullPath(pathSoFar, -1);

                    if (compositionIndex > -1)
                    {
                        composition = layersTable[compositionIndex];
                    }
                    if (composition.IsReference || !composition.IsDocumentControlled)
                    {
                        compositionIndex = -1;
                    }

                    if (compositionIndex == -1)
                    {
                        composition = new Layer();
                        composition.Name = name;
                        if (parentLayerId != Guid.Empty)
                        {
                            composition.ParentLayerId = parentLayerId;
                        }

                        if (compositionIndex != -1)
                        {
                            parentLayerId = layersTable[compositionIndex].Id;
                        }
                    }
                    else
                    {
                        parentLayerId = layersTable[compositionIndex].Id;
                    }

                }
            }
            else
            {
                composition = layersTable[compositionIndex];
            }
            return composition;
        }

        /// <summary>
        /// Copies a SelretoLayer's overrides onto a Rhino layer; the caller must call CommitChanges
        /// afterwards, as addLayer does. int.MinValue, Double.MinValue and ColorUnset act as
        /// markers meaning "not overridden".
        /// </summary>
        public static void DuplicateLayerAtt(SelretoLayer from, Rhino.DocObjects.Layer to)
        {
            // Stores original plot color
            System.Drawing.Color originalPlotColor = to.PlotColor;

            // Changes layer linetype if from is overridden
            if (from.Value.LinetypeIndex != int.MinValue)
            {
                to.LinetypeIndex = from.Value.LinetypeIndex;
            }

            // Changes layer plotweight if from is overridden
            if (from.Value.PlotWeight != Double.MinValue)
            {
                to.PlotWeight = from.Value.PlotWeight;
            }
            // Changes material of layer
            to.RenderMaterialIndex = findMaterialIndex(from.Material, RhinoDoc.ActiveDoc);
            
            if (from.Value.Color != ColorUnset)
            {
                to.Color = from.Value.Color;
            }
            
            if (from.Value.PlotColor != ColorUnset)
            {
                to.PlotColor = from.Value.PlotColor;
            }
            else
            {
                to.PlotColor = originalPlotColor;
            }
        }

        /// <summary>
        /// A fixed ARGB colour used only as the marker for a colour that has not been set. Each get
        /// builds a new Color, and System.Drawing.Color compares these by value, so the != tests
        /// above work.
        /// </summary>
        public static Color ColorUnset
        {
            get
            {
                return Color.FromArgb(255, 41, 221, 111);
            }
        }
    }
}
