/*
 * Mirrors the plain Define Block component, but takes an extra Folder Path input that is passed to
 * AddInstanceDefinition in place of an empty string. The folder is read first, and if it ends
 * without a backslash one is added. Geometry, attributes, name and plane are then handled as in
 * the plain component. The non-null objects are paired with cycled attributes, and a name taken by
 * a nested block is refused. On the first iteration, EnableOverwriteAll resets nothing of its own
 * here. It is called on the shared table that both components use, and RemovedFromDocument removes
 * the entries whose creator id is this component's InstanceGuid.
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
    public class Component_CreateBlockEx : EF_Component
    {
        public Component_CreateBlockEx()
          : base("Define Linked Block (R6)", "LinkedBlock (R6)",
              "Define a linked Block. Block will be created when baked.",
              "Selreto (R6)", "05 Block")
        {

        }
        #region Properties
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        #endregion

        #region Params
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            this.AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry in each block. Each branch will become a block definition.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to geometry in the block", GH_ParamAccess.list);
            pManager.AddTextParameter("Block Name", "N", "Block name for each block. Each branch needs its own name. Overwrites the block if a block with the same name exists in the document.", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Base Plane", "P", "Base plane for each block. Each branch needs its own base plane.", GH_ParamAccess.list, Plane.WorldXY);
            // The default "" means the folder list normally holds one item. An empty folder is
            // passed on unchanged.
            pManager.AddTextParameter("Folder Path", "F", "Folder for Exporting Block.", GH_ParamAccess.list, "");
            // Attributes, Name and Folder Path are optional. The folder default still supplies a
            // value when nothing is connected.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[4].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            this.AddParameter<Param_Block>(pManager, "Block", "B", "Block", GH_ParamAccess.list);
        }

        /// <summary>
        /// Unlike the plain component's version, this one has no null branch that returns document
        /// default attributes.
        /// </summary>
        Rhino.DocObjects.ObjectAttributes CastAttributes(IGH_Goo goo)
        {
            Rhino.DocObjects.ObjectAttributes atts;
            goo.CastTo(out atts);
            return atts;
        }

        #endregion

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (DA.Iteration == 0)
            {
                EF_InstanceDefinitionTable.EnableOverwriteAll();
            }


            RhinoDoc doc = RhinoDoc.ActiveDoc;

            List<IGH_GeometricGoo> allGeometries = new List<IGH_GeometricGoo>();
            List<IGH_Goo> allAttributes = new List<IGH_Goo>();
            List<GH_String> names = new List<GH_String>();
            List<GH_Plane> basePlanes = new List<GH_Plane>();

            List<GH_String> folderPath = new List<GH_String>();
            // If the folder list can't be read, the branch ends before any other input is read.
            if (!DA.GetDataList(4, folderPath)) return;
            // Only the first folder value is used. Any extra values are ignored without a message.
            string f = folderPath[0].Value;
            if (f != "")
            {
                // A backslash is added only to a non-empty folder, so "D:\Lib" becomes "D:\Lib\",
                // while "" stays "".
                if (f.ToCharArray()[f.Length - 1] != '\\')
                {
                    f += "\\";
                }
            }

            if (!DA.GetDataList(0, allGeometries)) return;
            List<SelretoAttributes2> efAttributes = new List<SelretoAttributes2>();
            // Given attributes are converted one by one. With none, a single set of document
            // defaults is shared by all objects.
            if (DA.GetDataList(1, allAttributes) && allAttributes.Count != 0)
                efAttributes = allAttributes.ConvertAll(g => FrontUTFunctions.GetEfAtt2FromTrueGoo(g));
            else
                efAttributes.Add(new SelretoAttributes2(doc.CreateDefaultAttributes()));
            // After the error, an empty name stands in so that names[0] can be read and the branch
            // keeps going.
            if (!DA.GetDataList(2, names) || names.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please specify a block name for each branch.");
                names.Add(new GH_String(string.Empty));
            }
            if (!DA.GetDataList(3, basePlanes)) return;

            // Only the first name and plane are used. Extra values only raise errors.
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
            // Nulls are dropped while attributes keep their original index, so 4 objects with 3
            // attributes use attributes 0, 1, 2, 0.
            for (int g = 0; g < allGeometries.Count; g++)
            {
                if (allGeometries[g] != null)
                {
                    aList.Add(allGeometries[g]);
                    eAList.Add(efAttributes[g % efAttributes.Count]);
                }
            }

            // If a nested block already uses the requested name, the branch gives a warning and no
            // output.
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
                // The normalised folder f is passed as the last argument. This is the only change
                // from the plain component's call.
                var def = EF_InstanceDefinitionTable.AddInstanceDefinition(aList, eAList, name, bp, InstanceGuid, ghDocument.DocumentID, f);
                SelretoBlock block = new SelretoBlock(def, Transform.ChangeBasis(bp, Plane.WorldXY));

                if (block.IsEfBlock)
                {
                    block.LoadEFGeometry();
                }

                DA.SetData(0, block);
            }
            catch (BlockException e)
            {
                // A BlockException is shown as a warning, and this branch then gives no output.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message);
            }

        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // The backward loop keeps indices valid while entries created by this component are
            // removed.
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
            get { return Properties.Resources.Selreto_LinkedBlock; }
        }

        public override Guid ComponentGuid
        {
            // This fixed GUID identifies the component type in saved files, so it must not change.
            get { return new Guid("{89f559ee-39aa-445e-be5f-020f6292634a}"); }
        }

        #endregion
    }
}
