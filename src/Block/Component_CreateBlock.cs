/*
 * Builds one block definition per branch and outputs it wrapped in a SelretoBlock. The definition
 * comes from the branch's geometry, per-object attributes, one name and one base plane. On the
 * first iteration, EnableOverwriteAll is called on the shared EF_InstanceDefinitionTable. Each
 * branch then pairs its non-null geometry with attributes and refuses a name already used by a
 * nested block. The definition is added with this component's InstanceGuid and the Grasshopper
 * document id. RemovedFromDocument uses that creator id to drop this component's definitions from
 * the table.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Grasshopper.Kernel.Types;

using System.Drawing;

namespace Selreto.Block
{
    public class Component_CreateBlock : EF_Component
    {
        public Component_CreateBlock()
          : base("Define Block (R6)", "Block (R6)",
              "Define a Block. Block will be created when baked.",
              "Selreto (R6)", "05 Block")
        {

        }
        #region Properties
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{52048c46-5fd4-4e5c-aec5-22e09c3ad658}"); }
        }
        #endregion
        #region Params
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            this.AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry in each block. Each branch will become a block definition.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to geometry in the block", GH_ParamAccess.list);
            pManager.AddTextParameter("Block Name", "N", "Block name for each block. Each branch needs its own name. Overwrites the block if a block with the same name exists in the document.", GH_ParamAccess.list);
            // The default WorldXY plane means the plane list normally holds at least one item.
            pManager.AddPlaneParameter("Base Plane", "P", "Base plane for each block. Each branch needs its own base plane.", GH_ParamAccess.list, Plane.WorldXY);
            // Attributes and Name are optional. Missing attributes fall back to the document
            // defaults. A missing name raises an error, but the branch still runs.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            this.AddParameter<Param_Block>(pManager, "Block", "B", "Block", GH_ParamAccess.list);
        }

        /// <summary>
        /// A null goo gives the active document's default attributes. Any other value is converted
        /// through CastTo.
        /// </summary>
        Rhino.DocObjects.ObjectAttributes CastAttributes(IGH_Goo goo)
        {
            if (goo == null)
                return Rhino.RhinoDoc.ActiveDoc.CreateDefaultAttributes();
            Rhino.DocObjects.ObjectAttributes atts;
            goo.CastTo(out atts);
            return atts;
        }
        #endregion

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (DA.Iteration == 0)
            {
                // Called once per solve, on the shared table, before any branch adds a definition.
                EF_InstanceDefinitionTable.EnableOverwriteAll();
            }

            RhinoDoc doc = RhinoDoc.ActiveDoc;

            List<IGH_GeometricGoo> allGeometries = new List<IGH_GeometricGoo>();
            List<IGH_Goo> allAttributes = new List<IGH_Goo>();
            List<GH_String> names = new List<GH_String>();
            List<GH_Plane> basePlanes = new List<GH_Plane>();

            if (!DA.GetDataList(0, allGeometries)) return;
            List<SelretoAttributes2> efAttributes = new List<SelretoAttributes2>();
            // Given attributes are each converted by GetEfAtt2FromTrueGoo. Without any, one set of
            // document defaults serves every object.
            if (DA.GetDataList(1, allAttributes) && allAttributes.Count != 0)
                efAttributes = allAttributes.ConvertAll(g => FrontUTFunctions.GetEfAtt2FromTrueGoo(g));
            else
                efAttributes.Add(new SelretoAttributes2(doc.CreateDefaultAttributes()));
            // An empty name is added after the error so that names[0] below can still be read.
            if (!DA.GetDataList(2, names) || names.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please specify a block name for each branch.");
                names.Add(new GH_String(string.Empty));
            }
            if (!DA.GetDataList(3, basePlanes)) return;

            // Only the first name and the first plane are used. Extra values raise errors, but the
            // branch still uses the first ones.
            string name = names[0].Value;

            Plane bp = basePlanes[0].Value;

            if (names.Count > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There are more than one Name in each branch.");
            }
            if (basePlanes.Count > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There are more than one Plane in each branch.");
            }

            List<IGH_GeometricGoo> aList = new List<IGH_GeometricGoo>();
            List<SelretoAttributes2> eAList = new List<SelretoAttributes2>();
            // Null geometry is skipped. Attributes cycle by the original index, so with 5 objects
            // and 2 attributes, objects 0, 2 and 4 get the first attribute and objects 1 and 3 get
            // the second.
            for (int g = 0; g < allGeometries.Count; g++)
            {
                if (allGeometries[g] != null)
                {
                    aList.Add(allGeometries[g]);
                    eAList.Add(efAttributes[g % efAttributes.Count]);
                }
            }

            // Gathers the names of all blocks nested inside the input. Reusing one of them as this
            // definition's name is refused with a warning, and the branch gives no output.
            List<string> checkLinkedBlock = new List<string>();
            foreach (IGH_Goo g in aList)
            {
                if (g is SelretoBlock eb)
                {
                    checkLinkedBlock.AddRange(eb.GetNestedBlockName());
                }
            }
            if (checkLinkedBlock.Contains(name))
            {
                //Invalide name as the name is used in the nested block
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Block Name:" + name + " is used in the nested block. Please modify input block name.");
                return;
            }

            try
            {
                GH_Document ghDocument = OnPingDocument();
                // The folder argument is an empty string here. The linked-block component passes
                // its folder path in this place.
                var def = EF_InstanceDefinitionTable.AddInstanceDefinition(aList, eAList, name, bp, InstanceGuid, ghDocument.DocumentID, "");
                // The wrapper gets the definition and a change-of-basis transform between the base
                // plane and world XY.
                SelretoBlock block = new SelretoBlock(def, Transform.ChangeBasis(bp, Plane.WorldXY));

                if (block.IsEfBlock)
                {
                    block.LoadEFGeometry();
                }

                DA.SetData(0, block);
            }
            catch (BlockException e)
            {
                // A BlockException from adding or wrapping becomes a warning, and the branch gives
                // no output.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message);
            }
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // The loop runs backwards so RemoveAt doesn't shift entries that are still to be
            // checked.
            for (int i = EF_InstanceDefinitionTable.InstanceDefinitions.Count - 1; i >= 0; i--)
            {
                if (EF_InstanceDefinitionTable.InstanceDefinitions[i].creatorId == InstanceGuid)
                {
                    EF_InstanceDefinitionTable.InstanceDefinitions.RemoveAt(i);
                }
            }
        }
        #region Properties
        protected override Bitmap Icon
        {
            get { return Properties.Resources.Selreto_Block; }
        }

    
        #endregion
    }
}
