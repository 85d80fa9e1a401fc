/*
 * Lists the IDs of Rhino objects whose name matches the Object name text through
 * FrontUTFunctions.StringMatch. An optional Update input suppresses the search and output while
 * true. While it sits unlocked in a Grasshopper document, the component subscribes to Rhino
 * document, object and undo/redo events. Object events only set the r_expired flag when they touch
 * a relevant object, and the end of an undo, redo or recording turns that flag into a re-solve. A
 * completed open of a document or reference file re-solves directly. AddedToDocument and
 * DocumentContextChanged attach or detach the handlers.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Grasshopper;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Grasshopper.Kernel.Data;

namespace Selreto.Obsolete
{
    public class RefName_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Set to true by the object handlers when a change touches a relevant object. OnUndoRedo
        /// reads it to decide whether to re-solve.
        /// </summary>
        bool r_expired;

        /// <summary>
        /// IDs from the last solve; IsRelevantObject treats any object listed here as relevant.
        /// </summary>
        List<Guid> IDlist = new List<Guid>();
        /// <summary>
        /// Name read in SolveInstance and matched, untrimmed, by IsRelevantObject.
        /// </summary>
        private String objName;

        #region GUICustom

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        #endregion




        public RefName_OBSOLETE()
          : base("Reference by Name [OBSOLETE]", "RefName", "Reference Rhino objects by name. Also from worksessions", "Selreto", "Attributes")
        {
            IDlist = new List<Guid>();
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Object name", "N", "Object name to reference", GH_ParamAccess.item);
            // While Update is true, SolveInstance sets no output, so ID stays empty.
            pManager.AddBooleanParameter("Update", "U", "Update component", GH_ParamAccess.item, false);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Guid", "ID", "ID's of referenced objects", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Cleared before the input is read, so a failed read also leaves no stale IDs for
            // IsRelevantObject.
            IDlist.Clear();

            RhinoDoc rd = RhinoDoc.ActiveDoc;

            if (!DA.GetData(0, ref objName)) return;

            bool r_update = false;
            DA.GetData(1, ref r_update);

            if (r_update == false)
            {

                ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
                // On top of the defaults, objects from reference files and hidden objects are
                // enumerated. The menu toggles of the other variants are not consulted here.
                settings.ReferenceObjects = true;
                settings.HiddenObjects = true;



                RhinoObject[] objs = rd.Objects.FindByFilter(settings);
                if (objs != null)
                {

                    foreach (RhinoObject obj in objs)
                    {
                        string name = obj.Name;

                        // The pattern is passed first and the object's name second.
                        if (FrontUTFunctions.StringMatch(objName, name))
                        {
                            IDlist.Add(obj.Id);
                        }
                    }
                }

                DA.SetDataList(0, IDlist);
            }
        }

        #region ReferenceFilePartFunctionality
        public override void AddedToDocument(GH_Document document)

        {

            // A locked component receives no Rhino events. Removal runs first so any handlers left
            // from an earlier state are dropped.
            if (Locked)

            {

                RemoveHandlers();

                return;

            }



            AddHandlers();

        }





        public override void RemovedFromDocument(GH_Document document)

        {

            // Detaches the handlers so a removed component no longer reacts to Rhino changes.
            RemoveHandlers();

        }



        public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)

        {

            // Loaded, Open and Unlock attach handlers when the component is unlocked. Unloaded,
            // Close and Lock detach them. Other contexts leave the subscriptions as they are.
            switch (context)

            {

                case GH_DocumentContext.Loaded:

                case GH_DocumentContext.Open:

                case GH_DocumentContext.Unlock:

                    if (Locked)

                    {

                        RemoveHandlers();

                    }

                    else

                    {

                        AddHandlers();

                    }

                    break;

                case GH_DocumentContext.Unloaded:

                case GH_DocumentContext.Close:

                case GH_DocumentContext.Lock:

                    RemoveHandlers();

                    break;

            }

        }



        private void AddHandlers()

        {

            // Removing first keeps repeated calls from subscribing each handler twice. Removing a
            // delegate that is not subscribed does nothing.
            RemoveHandlers();

            RhinoDoc.BeginOpenDocument += new EventHandler<DocumentOpenEventArgs>(OnBeginOpenDocument);

            RhinoDoc.EndOpenDocument += new EventHandler<DocumentOpenEventArgs>(OnEndOpenDocument);

            Rhino.Commands.Command.UndoRedo += new EventHandler<Rhino.Commands.UndoRedoEventArgs>(OnUndoRedo);

            RhinoDoc.AddRhinoObject += new EventHandler<RhinoObjectEventArgs>(OnObjectAdded);

            RhinoDoc.DeleteRhinoObject += new EventHandler<RhinoObjectEventArgs>(OnObjectDeleted);

            RhinoDoc.UndeleteRhinoObject += new EventHandler<RhinoObjectEventArgs>(OnObjectUndeleted);

            RhinoDoc.ModifyObjectAttributes += new EventHandler<RhinoModifyObjectAttributesEventArgs>(OnObjectAttributesChanged);

        }



        private void RemoveHandlers()

        {

            // Each new delegate compares equal to the one added earlier for the same method on
            // this instance, so -= removes that earlier subscription.
            RhinoDoc.BeginOpenDocument -= new EventHandler<DocumentOpenEventArgs>(OnBeginOpenDocument);

            RhinoDoc.EndOpenDocument -= new EventHandler<DocumentOpenEventArgs>(OnEndOpenDocument);

            Rhino.Commands.Command.UndoRedo -= new EventHandler<Rhino.Commands.UndoRedoEventArgs>(OnUndoRedo);

            RhinoDoc.AddRhinoObject -= new EventHandler<RhinoObjectEventArgs>(OnObjectAdded);

            RhinoDoc.DeleteRhinoObject -= new EventHandler<RhinoObjectEventArgs>(OnObjectDeleted);

            RhinoDoc.UndeleteRhinoObject -= new EventHandler<RhinoObjectEventArgs>(OnObjectUndeleted);

            RhinoDoc.ModifyObjectAttributes -= new EventHandler<RhinoModifyObjectAttributesEventArgs>(OnObjectAttributesChanged);

        }



        private void OnObjectAttributesChanged(object sender, RhinoModifyObjectAttributesEventArgs e)

        {

            // Once the flag is set, later events skip the lookup work.
            if (r_expired) return;



            RhinoDoc rd = RhinoDoc.ActiveDoc;

            if (rd == null) return;



            // Only a name change matters here. A change of colour or layer alone returns at this
            // point.
            if (e.NewAttributes.Name == e.OldAttributes.Name) return;



            // Looks the object up by ID in the active document; an ID not found there ends the
            // handler.
            RhinoObject obj = rd.Objects.Find(e.NewAttributes.ObjectId);

            if (obj == null) return;



            if (IsRelevantObject(obj))

            {

                r_expired = true;

            }

        }



        private void OnBeginOpenDocument(object sender, DocumentOpenEventArgs e)

        {

        }



        private void OnEndOpenDocument(object sender, DocumentOpenEventArgs e)

        {

            // Loading a reference file re-solves, and so does a plain open. A merge that is not a
            // reference, such as an import, has Merge true and Reference false, so no re-solve
            // happens.
            if (e.Reference)

            {

                ExpireSolution(true);

            }

            else if (!e.Merge)

            {

                ExpireSolution(true);

            }

        }



        private void OnUndoRedo(object sender, Rhino.Commands.UndoRedoEventArgs e)

        {

            // Acts only when a recording, undo or redo finishes, so the object handlers' flag is
            // acted on once per operation rather than per object event.
            if (e.IsEndRecording || e.IsEndUndo || e.IsEndRedo)

            {

                // NOTE:

                // We really only have to test if objects are affected

                // when the Rhino user undoes or redoes an operation

                // because OnObjectDeleted(), OnObjectUndeleted(), and

                // OnObjectAttributeChanged()capture the complement of

                // user actions that could modify relevantObjects

                if (r_expired)

                {

                    GH_Document doc = OnPingDocument();

                    // OnPingDocument returns null when the component is not in a Grasshopper
                    // document.
                    if (doc == null) return;



                    // Only skip calling expire

                    // if we are currently being solved.

                    if (doc.SolutionState != GH_ProcessStep.Process)

                        ExpireSolution(true);

                }

            }

        }



        private void OnObjectAdded(object sender, RhinoObjectEventArgs e)

        {

            if (r_expired) return;



            // Relevant means the object was in the last result or its name fits the stored
            // pattern.
            if (IsRelevantObject(e.TheObject))

            {

                r_expired = true;

            }

        }



        private void OnObjectDeleted(object sender, RhinoObjectEventArgs e)

        {

            if (r_expired) return;



            // A deleted object that was in the last result is relevant through its ID, whatever
            // its name.
            if (IsRelevantObject(e.TheObject))

            {

                r_expired = true;

            }

        }



        private void OnObjectUndeleted(object sender, RhinoObjectEventArgs e)

        {

            if (r_expired) return;



            if (IsRelevantObject(e.TheObject))

            {

                r_expired = true;

            }

        }

        #endregion

        private bool IsRelevantObject(RhinoObject obj)
        {
            if (IDlist.Contains(obj.Id)) return true;

            // Like with CompareMethod.Binary is case-sensitive and understands *, ?, # and [list].
            // For example, "Col*" matches "Col_3" but not "col_3". Objects with no document are
            // not matched by name.
            if (obj.Document != null && Operators.LikeString(obj.Name, objName, CompareMethod.Binary))
            {
                return true;
            }

            return false;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Shares the name-reference icon from the assembly resources.
                return Selreto.Properties.Resources.RefName;
            }
        }

        public override Guid ComponentGuid
        {
            // Saved definitions find the component by this GUID, so it must stay fixed.
            get { return new Guid("{534476c4-4de8-4ae9-8355-34d63409725d}"); }
        }
    }
}
