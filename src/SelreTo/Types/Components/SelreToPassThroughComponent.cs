/*
 * Base class for Grasshopper components that expose a fixed, ordered set of optional
 * object-property parameters (name, layer, colours, print settings, linetype, material and user
 * attributes) and let the user show or hide any subset of them. CreateParams builds one input
 * instance and one output instance for every name in ParamNames, keyed by that name's position in
 * the list, and GetParam records which of them get value-list autofill. Before each solve the
 * property fields are reset, and SolveInstance then reads whichever inputs are currently
 * registered, matching them by name. The variable-parameter methods and the two context-menu
 * actions take instances back out of the dictionaries by position. After any change,
 * VariableParameterMaintenance recomputes which slots may take an inserted parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Rhino.Geometry;
using Rhino.Display;
using Rhino.Render;
using Rhino.DocObjects;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using System.Drawing;
using Grasshopper.Kernel.Special;
using SelreTo.Interaction;
using SelreTo.Components.Params;

namespace SelreTo.Types.Components
{
    public abstract class SelreToPassThroughComponent : SelreToComponent, IGH_VariableParameterComponent
    {

        /// <summary>
        /// A list that holds the names of all parameters of the object in the order it should appear in
        /// </summary>
        internal List<string> ParamNames;

        /// <summary>
        /// The input parameters for this object, organized by placement index
        /// </summary>
        internal Dictionary<int, IGH_Param> InputParamDict;

        /// <summary>
        /// The ouput parameters for this object, organized by placement index
        /// </summary>
        internal Dictionary<int, IGH_Param> OutputParamDict;

        /// <summary>
        /// Specifies which slots on the Input section are open for insertion of variable params
        /// Used to disable the insert item button on the component menu when nessisary
        /// </summary>
        internal List<int> InsertableInputs = new List<int>();

        /// <summary>
        /// Specifies which slots on the Outut section are open for insertion of variable params
        /// Used to disable the insert item button on the component menu when nessisary
        /// </summary>
        internal List<int> InsertableOutputs = new List<int>();

        /// <summary>
        /// A dictionary that associates the names of parameters on this object with value lists
        /// Used to display a value list after an selreTo component is placed in the canvas
        /// </summary>
        internal Dictionary<string, AutoFillValueList.ValueListType> ValueListTypes = new Dictionary<string, AutoFillValueList.ValueListType>();

        #region "fields"

        private protected SelreToLayer selreToLayer;

        private protected string fullpath;
        private protected bool isHidden;
        /// <summary>
        /// Each IsSet flag holds the return value of the matching DA.GetData call. It tells whether
        /// a value actually arrived, separately from the value itself, which may legitimately be
        /// false, zero or Color.Empty.
        /// </summary>
        private protected bool hiddenIsSet;
        private protected bool isLocked;
        private protected bool lockedIsSet;


        private protected Color objectColor;
        private protected Color layerColor;
        private protected Color displayColor;
        /// <summary>
        /// Set by both the Display Colour and Object Colour inputs. If both are registered, the one
        /// later in input order decides its value.
        /// </summary>
        private protected bool colorIsSet;
        private protected string linetypeName;
        private protected SelreToModelComponent<Linetype> linetypeContainer;
        private protected Color printColor;
        private protected bool printColorIsSet;
        private protected bool prtinColorSourceIsSet;
        private protected string printColorSource;
        private protected double printWidth;
        private protected bool printWidthIsSet;
        private protected List<string> keys;
        private protected List<string> values;
        private protected SelreToData att;
        private protected string _name;
        private protected string colourSource;
        private protected string materialName;
        private protected string materialSource;
        private protected RenderMaterial renderMaterial;


        #endregion


        #region "constructors/initializers"
        public SelreToPassThroughComponent(string name, string nickname, string description, string category, string subCategory) : base(name, nickname, description, category, subCategory)
        {
            // Makes keys and values empty lists rather than null before the first solve.
            ReinitializeFields();
        }

        public override Guid ComponentGuid { get; }

        
        /// <summary>
        /// Must run after ParamNames is filled, and every name must be one GetParam recognizes,
        /// because the default branch reads NickName on the returned parameter, which is null for
        /// unknown names. Input and output entries are separate instances from separate GetParam
        /// calls. Both are stored under the name's position in ParamNames, so key i in either
        /// dictionary corresponds to ParamNames[i].
        /// </summary>
        protected void CreateParams()
        {
            // New dictionaries are created, so calling this again replaces every stored instance
            // instead of failing on duplicate keys.
            InputParamDict = new Dictionary<int, IGH_Param>();
            OutputParamDict = new Dictionary<int, IGH_Param>();

            for(int i = 0; i < ParamNames.Count; i++)
            {
                InputParamDict.Add(i, GetParam(ParamNames[i]));

                switch (ParamNames[i])
                {
                    // The Object Colour input is paired with a Display Colour output, so that
                    // output's Name differs from its ParamNames entry. ShowAllParameters compares
                    // output names through OutputParamDict for this reason.
                    case "Object Colour":
                        OutputParamDict.Add(i, GetParam("Display Colour"));
                        break;
                    default:
                        var param = GetParam(ParamNames[i]);
                        // Output copies drop the "[]" prefix that GetParam puts on the nicknames
                        // of value-list parameters, so "[]Mn" becomes "Mn". The input copies keep
                        // the prefix.
                        if (param.NickName.StartsWith("[]"))
                            param.NickName = param.NickName.Substring(2);
                        OutputParamDict.Add(i, param);
                        break;
                }
            }
        }
        #endregion


        #region "evaluation"

        /// <summary>
        /// Clears all property fields before each solve. Without this, a value read in an earlier
        /// solve from an input that has since been hidden would leak into this one.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            ReinitializeFields();
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {


            // Inputs are dispatched by Name, not by position, so any subset and order of shown
            // parameters works. Fields for inputs that are not registered keep the defaults set by
            // ReinitializeFields.
            for (int i = 0; i < Params.Input.Count; i++)
            {

                var name = Params.Input[i].Name;
                switch (name)
                {
                    case "Name":
                        _name = null;
                        // If no value arrives, GetData returns false and _name stays null.
                        DA.GetData("Name", ref _name);
                        break;
                    case "Layer":
                        object temp = null;
                        DA.GetData("Layer", ref temp);
                        // The incoming object is cast directly, so anything other than a
                        // SelreToLayer arriving on this input throws an InvalidCastException.
                        if (temp != null)
                            this.selreToLayer = (SelreToLayer)temp;
                        else
                        {
                            temp = new SelreToLayer();
                        }
                        break;
                    case "Full Path":
                        fullpath = null;
                        DA.GetData("Full Path", ref fullpath);
                        break;
                    case ("Display Colour"):
                        displayColor = Color.Empty;
                        this.colorIsSet = DA.GetData("Display Colour", ref displayColor);
                        break;
                    case ("Print Colour"):
                        printColor = Color.Empty;
                        this.printColorIsSet = DA.GetData("Print Colour", ref printColor);
                        break;
                    case ("Print Width"):
                        printWidth = 0;
                        printWidthIsSet = DA.GetData("Print Width", ref printWidth);
                        break;
                    case ("Hidden"):
                        isHidden = false;
                        // hiddenIsSet records whether a value arrived. An empty input leaves
                        // isHidden false.
                        hiddenIsSet = DA.GetData("Hidden", ref isHidden);
                        break;
                    case ("Linetype"):
                        linetypeName = null;
                        DA.GetData("Linetype", ref linetypeName);
                        break;
                    case ("Locked"):
                        isLocked = false;
                        lockedIsSet = DA.GetData("Locked", ref isLocked);
                        break;
                    case ("Keys"):

                        keys = new List<string>();
                        // GetDataList fills the fresh list. With nothing connected, the list stays
                        // empty rather than null.
                        DA.GetDataList("Keys", keys);
                        break;
                    case ("Values"):

                        values = new List<string>();
                        DA.GetDataList("Values", values);
                        break;
                    case ("Attributes"):
                        IGH_Goo keyvalgooVal = null;
                        if (DA.GetData("Attributes", ref keyvalgooVal))
                        {
                            // GetSelreToData extracts attribute data from whatever is connected. A
                            // null result aborts the solve with an ArgumentException.
                            att = (SelreTo.Utilities.Attributes.GetSelreToData(keyvalgooVal));
                            if (att == null)
                                throw new ArgumentException("selreTo could not find Attributes on this object");
                            // att then holds a new SelreToData built from the extracted data.
                            att = new SelreToData(att);

                        }
                        else
                        {
                            // With nothing connected, att is a new empty SelreToData rather than
                            // null.
                            att = (new SelreToData());
                        }
                        break;
                    case ("Object Colour"):
                        objectColor = Color.Empty;
                        this.colorIsSet = DA.GetData("Object Colour", ref this.objectColor);

                        break;
                    case ("Colour Source"):
                        colourSource = null;
                        DA.GetData("Colour Source", ref colourSource);
                        break;
                    case ("Material Name"):
                        renderMaterial = null;
                        this.materialName = null;
                        DA.GetData("Material Name", ref materialName);
                        // A null or empty material name means no material: renderMaterial stays
                        // null and no lookup happens.
                        if (String.IsNullOrEmpty(materialName))
                            break;

                        var model = GlobalModelReference.ActiveModel;
                        // Linear search by exact, case-sensitive name over the active model's
                        // render materials. The first match wins, so with duplicate names the one
                        // that comes earlier in enumeration order is used.
                        foreach (var m in model.RenderMaterials.Values)
                        {
                            if (m.Name == materialName)
                            {
                                renderMaterial = m;
                                break;
                            }
                        }

                        // A non-empty name with no match throws, which fails the solve instead of
                        // continuing without a material.
                        if (renderMaterial == null)
                            throw new Exception("selreTo could not find a Render Material with the name " + materialName);
                        break;
                    case ("Material Source"):
                        materialSource = null;
                        DA.GetData("Material Source", ref materialSource);
                        break;
                    case ("Print Colour Source"):
                        printColorSource = null;
                        DA.GetData("Print Colour Source", ref printColorSource);
                        break;

                }
            }
        }


        /// <summary>
        /// Resets the per-solve property fields to their "not supplied" state: null strings,
        /// Color.Empty colours, false flags, zero width, and new empty key and value lists.
        /// </summary>
        private void ReinitializeFields()
        {
            selreToLayer = null;
            fullpath = null;
            isHidden = false;
            hiddenIsSet = false;
            isLocked = false;
            lockedIsSet = false;

            displayColor = Color.Empty;
            colorIsSet = false;
            linetypeName = null;
            printColor = Color.Empty;
            printColorIsSet = false;
            printWidth = 0;
            printWidthIsSet = false;
            printColorSource = null;
            keys = new List<string>();
            values = new List<string>();
            att = null;
            _name = null;
            colourSource = null;
            materialSource = null;
            materialName = null;
            renderMaterial = null;

        }
        #endregion



        #region "IVariableParameters Interface"
        /// <summary>
        /// Insertion is allowed only at slots that the last VariableParameterMaintenance call found
        /// to be gaps in ParamNames order. Any other index returns false, including before the
        /// lists are first computed, when they are empty.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            switch (side)
            {
                case GH_ParameterSide.Input:
                    if (InsertableInputs.Contains(index))
                        return true;
                    break;
                case GH_ParameterSide.Output:
                    if (InsertableOutputs.Contains(index))
                        return true;
                    break;
            }

            return false;
        }


        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Removal is never refused. The removed parameter's instance is still held in
            // InputParamDict or OutputParamDict and can return through CreateParameter or
            // ShowAllParameters.
            return true;
        }

        /// <summary>
        /// Returns the stored instance for the ParamNames entry that fits the gap at index.
        /// Appending at the end takes the entry after the current last parameter; inserting
        /// elsewhere takes the entry before the parameter now at index. Example: ParamNames [Name,
        /// Layer, Hidden] with inputs [Name, Hidden]: inserting at 1 finds Hidden at list position
        /// 2 and returns entry 1, Layer. With inputs [Name, Layer], inserting at 2 finds Layer at
        /// position 1 and returns entry 2, Hidden.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            int listIndex;
            if (GH_ParameterSide.Input == side)
            {
                // Relies on CanInsertParameter having allowed only real gaps, so the neighbouring
                // ParamNames entry exists in the dictionary.
                if(index >= Params.Input.Count)
                {
                    listIndex = ParamNames.IndexOf(Params.Input[index - 1].Name);
                    return InputParamDict[listIndex + 1];
                }
                else
                {
                    listIndex = ParamNames.IndexOf(Params.Input[index].Name);
                    return InputParamDict[listIndex - 1];
                }
                
            }
            else
            {
                if (index >= Params.Output.Count)
                {
                    listIndex = ParamNames.IndexOf(Params.Output[index - 1].Name);
                    return OutputParamDict[listIndex + 1];
                }
                else
                {
                    listIndex= ParamNames.IndexOf(Params.Output[index].Name);
                    return OutputParamDict[listIndex - 1];
                }
            }
               
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Always agrees to destruction. Nothing needs cleaning up here because the
            // dictionaries keep every instance.
            return true;
        }

        /// <summary>
        /// Rebuilds both insertable-slot lists from the parameters now shown. It is called after
        /// the menu actions change the layout.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            SetInsertableIndices(Params.Input, ref InsertableInputs);
            SetInsertableIndices(Params.Output, ref InsertableOutputs);
        }


        #endregion



        #region "util functions"
        /// <summary>
        /// Walks the shown parameters, which are expected to follow ParamNames order, and records
        /// each slot where the next ParamNames entry is missing. Example: ParamNames [A, B, C, D]
        /// with shown [B, D]. At i=0, B sits at position 1, not 0, so slot 0 is added; the next
        /// shown name is D, not C, so slot 1 is added. At i=1, D is the final name, so the walk
        /// stops, giving [0, 1]. An empty parameter list yields no slots.
        /// </summary>
        internal void SetInsertableIndices(List<IGH_Param> paramList, ref List<int> insertableIndices)
        {
            // The caller's list is replaced with a new instance, which is why it is passed by ref.
            insertableIndices = new List<int>();

            for (int i = 0; i < paramList.Count; i++)
            {
                var listIndex = ParamNames.IndexOf(paramList[i].Name);

                if ( i == 0)
                {
                    if (listIndex != 0)
                        insertableIndices.Add(0);
                }
                // Once the final ParamNames entry is shown nothing can follow it, so no later slot
                // is added.
                if (listIndex == ParamNames.Count - 1)
                {
                    return;
                }
                // The last shown parameter is not the final name, so the slot after it at the end
                // is open.
                if ( i == paramList.Count - 1)
                {
                    insertableIndices.Add(i + 1);
                    return;
                }
                if(paramList[i+1].Name != ParamNames[listIndex+1])
                {
                    insertableIndices.Add(i + 1);
                }
            }
        }

        /// <summary>
        /// Builds a new optional parameter instance on every call; unknown names return null.
        /// Parameters whose nicknames start with "[]" also get a ValueListTypes entry under their
        /// Name, a side effect that RegisterAutoFills depends on.
        /// </summary>
        internal IGH_Param GetParam(string type)
        {

            switch (type)
            {
                case "Name":
                    var param = new Param_String();
                    param.Name = "Name";
                    param.NickName = "N";
                    param.Description = "Name";
                    param.Access = GH_ParamAccess.item;
                    param.Optional = true;
                    return param;
                // Keys and Values use list access; every other parameter here uses item access.
                case "Keys":
                    var param1 = new Param_String();
                    param1.Name = "Keys";
                    param1.NickName = "K";
                    param1.Description = "User attribute keys";
                    param1.Access = GH_ParamAccess.list;
                    param1.Optional = true;
                    return param1;
                case "Hidden":
                    var param2 = new Param_Boolean();
                    param2.Name = "Hidden";
                    param2.NickName = "H";
                    param2.Description = "Hidden";
                    param2.Access = GH_ParamAccess.item;
                    param2.Optional = true;
                    return param2;
                case "Locked":
                    var param3 = new Param_Boolean();
                    param3.Name = "Locked";
                    param3.NickName = "Lk";
                    param3.Description = "Locked";
                    param3.Access = GH_ParamAccess.item;
                    param3.Optional = true;
                    return param3;
                case "Values":
                    var param4 = new Param_String();
                    param4.Name = "Values";
                    param4.NickName = "V";
                    param4.Description = "User attribute values";
                    param4.Access = GH_ParamAccess.list;
                    param4.Optional = true;
                    return param4;
                case "Object Colour":
                    var param5 = new Param_Colour();
                    param5.Name = "Object Colour";
                    param5.NickName = "Oc";
                    param5.Description = "Object Colour";
                    param5.Access = GH_ParamAccess.item;
                    param5.Optional = true;
                    return param5;
                case "Material Name":
                    var param6 = new Param_String();
                    param6.Name = "Material Name";
                    param6.NickName = "[]Mn";
                    param6.Description = "Material Name";
                    param6.Access = GH_ParamAccess.item;
                    param6.Optional = true;
                    ValueListTypes[param6.Name] = AutoFillValueList.ValueListType.Materials;
                    return param6;
                case "Colour Source":
                    var param7 = new Param_String();
                    param7.Name = "Colour Source";
                    param7.NickName = "[]CS";
                    param7.Description = "Source of Color(Object, Layer, Parent or Material). Connect ValueList for color sources.";
                    param7.Access = GH_ParamAccess.item;
                    param7.Optional = true;
                    ValueListTypes[param7.Name] = AutoFillValueList.ValueListType.ColorSources;
                    return param7;
                case "Display Colour":
                    var param8 = new Param_Colour();
                    param8.Name = "Display Colour";
                    param8.NickName = "Dc";
                    param8.Description = "Display Colour";
                    param8.Access = GH_ParamAccess.item;
                    param8.Optional = true;
                    return param8;
                case "Linetype":
                    var param9 = new Param_String();
                    param9.Name = "Linetype";
                    param9.NickName = "[]Lt";
                    param9.Description = "Linetype";
                    param9.Access = GH_ParamAccess.item;
                    param9.Optional = true;
                    ValueListTypes[param9.Name] = AutoFillValueList.ValueListType.Linetypes;
                    return param9;
                case "Print Colour":
                    var param10 = new Param_Colour();
                    param10.Name = "Print Colour";
                    param10.NickName = "Pc";
                    param10.Description = "Print Colour";
                    param10.Access = GH_ParamAccess.item;
                    param10.Optional = true;
                    return param10;
                case "Print Width":
                    var param11 = new Param_Number();
                    param11.Name = "Print Width";
                    param11.NickName = "Pw";
                    param11.Description = "Print Width";
                    param11.Access = GH_ParamAccess.item;
                    param11.Optional = true;
                    return param11;
                case "Layer":
                    var param12 = new Param_Layer();
                    param12.Name = "Layer";
                    param12.NickName = "[]L";
                    param12.Description = "Layer";
                    param12.Access = GH_ParamAccess.item;
                    param12.Optional = true;
                    ValueListTypes[param12.Name] = AutoFillValueList.ValueListType.Layers;
                    return param12;
                case "Full Path":
                    var param13 = new Param_String();
                    param13.Name = "Full Path";
                    param13.NickName = "Fp";
                    param13.Description = "Full Path";
                    param13.Access = GH_ParamAccess.item;
                    param13.Optional = true;
                    return param13;
                case "Attributes":
                    var param14 = new Param_GenericObject();
                    param14.Name = "Attributes";
                    param14.NickName = "A";
                    param14.Description = "Attributes or Attributed Object";
                    param14.Access = GH_ParamAccess.item;
                    param14.Optional = true;
                    return param14;
                case "Print Colour Source":
                    var param15 = new Param_String();
                    param15.Name = "Print Colour Source";
                    param15.NickName = "[]Pcs";
                    param15.Description = "Source of Print Color(Object, Layer, Parent or Material). Connect ValueList for color sources.";
                    param15.Access = GH_ParamAccess.item;
                    param15.Optional = true;
                    ValueListTypes[param15.Name] = AutoFillValueList.ValueListType.PrintColorSources;
                    return param15;
                    
                    
                case "Material Source":
                    var param16 = new Param_String();
                    param16.Name = "Material Source";
                    param16.NickName = "[]Ms";
                    param16.Description = "Source of Material (Object, Layer, Parent). Connect ValueList for material sources.";
                    param16.Access = GH_ParamAccess.item;
                    param16.Optional = true;
                    ValueListTypes[param16.Name] = AutoFillValueList.ValueListType.MaterialSources;
                    return param16;


            }
            return null;
        }

        /// <summary>
        /// Only input parameters that are currently registered are offered for autofill, and only
        /// those with a ValueListTypes entry, which GetParam adds.
        /// </summary>
        internal override void RegisterAutoFills()
        {
            foreach (var param in Params.Input)
            {
                if (ValueListTypes.ContainsKey(param.Name))
                {
                    AutoFillValueList.RegisterParam(param, ValueListTypes[param.Name]);
                }
            }
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            // Adds the two layout actions: restoring every parameter and dropping the unconnected
            // ones.
            Menu_AppendItem(menu, "Show all parameters", ShowAllParameters);
            Menu_AppendItem(menu, "Hide unconnected parameters", HideUnconnected);
        }

        internal void ShowAllParameters(object sender, EventArgs e)
        {
            

            // Restores missing parameters in ParamNames order. Each insertion happens before the
            // loop moves on, so at step i the first i inputs already match ParamNames and count
            // tracks i. Example: ParamNames [A, B, C] with inputs [A, C]. A matches; C sits at 1
            // where B belongs, so B is inserted at 1; then C matches at 2, giving [A, B, C].
            int count = 0;
            for(int i = 0; i < ParamNames.Count; i++)
            {
                var name = ParamNames[i];
                // Past the end of the current inputs, each remaining entry is appended. After the
                // first append, every later step also appends.
                if(i >= Params.Input.Count)
                {
                    Params.RegisterInputParam(InputParamDict[i], Params.Input.Count);
                    continue;
                }
                if (name == Params.Input[i].Name)
                {
                    count++;
                    continue;
                }
                Params.RegisterInputParam(InputParamDict[i], count);
                count++;
            }

            count = 0;
            for (int i = 0; i < ParamNames.Count; i++)
            {
                var name = ParamNames[i];
                if (i >= Params.Output.Count)
                {
                    Params.RegisterOutputParam(OutputParamDict[i], Params.Output.Count);
                    continue;
                }
                // Compares against the stored output's Name rather than ParamNames[i], since the
                // Object Colour entry's output is named Display Colour.
                if (OutputParamDict[i].Name == Params.Output[i].Name)
                {
                    count++;
                    continue;
                }
                Params.RegisterOutputParam(OutputParamDict[i], count);
                count++;
            }

            // Recomputes insertable slots for the new layout and expires the solution so
            // SolveInstance reads the restored inputs.
            VariableParameterMaintenance();
            ExpireSolution(true);

        }

        internal void HideUnconnected(object sender, EventArgs e)
        {
            // Walks each side from the end so that removing a parameter does not shift the ones
            // still to be checked. Outputs with no recipients and inputs with no sources are
            // unregistered, while their instances stay in the dictionaries.
            for (int i = Params.Output.Count - 1; i >= 0; i--)
            {
                var param = Params.Output[i];
                if (param.Recipients.Count == 0)
                {
                    Params.UnregisterOutputParameter(param);
                }
            }
            for (int i = Params.Input.Count - 1; i >= 0; i--)
            {
                var param = Params.Input[i];
                if (param.SourceCount == 0)
                {
                    Params.UnregisterInputParameter(param);
                }
            }

            // The layout changed, so insertable slots are recomputed and the solution is expired
            // to run again with only the remaining inputs.
            VariableParameterMaintenance();
            ExpireSolution(true);
        }
        #endregion
    }
}
