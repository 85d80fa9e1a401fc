/*
 * A hidden button that, while held down, drives Component_Workflow objects: at each solution start
 * it asks every unlocked workflow whether its files lack write permission, and at each solution
 * end it starts another solution unless that check failed. The handlers are attached when the
 * button is added to a document and detached when it is removed; compReadOnly carries the start
 * check's result to the end handler.
 */
#region Using Directives

using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using System;
using System.Collections.Generic;
using System.Linq;
#endregion

namespace Selreto.Component.Test
{
    #region Class Declarations
    public class Component_Workflow_Button : GH_ButtonObject
    {

        /// <summary>
        /// Set while a new solution is being started, so a SolutionEnd raised during that call does
        /// not start yet another.
        /// </summary>
        bool terminate;
        /// <summary>
        /// Result of the latest permission check, read by the SolutionEnd handler.
        /// </summary>
        bool compReadOnly;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public Component_Workflow_Button()
        {
            this.Category = "Selreto (R6)";
            this.SubCategory = "08 Params";

            this.Name = "Activate Workflow(Beta)";
            this.NickName = "Activate WF(Beta)";
            this.Description = "Click to activate workflow components.";
        }

        public override void AddedToDocument(GH_Document document)
        {
            document.SolutionEnd += Document_SolutionEnd;
            document.SolutionStart += Document_SolutionStart;

        }

        public override void RemovedFromDocument(GH_Document document)
        {
            document.SolutionEnd -= Document_SolutionEnd;
            document.SolutionStart -= Document_SolutionStart;
        }


        void Document_SolutionStart(object sender, GH_SolutionEventArgs e)
        {
            if (!ButtonDown)
                return;
            else
            {
                List<Component_Workflow> wfList = OnPingDocument().Objects.OfType<Component_Workflow>().ToList();
                bool allWritable = true;

                foreach (var wf in wfList)
                {
                    if (wf.Locked) continue;
                    // A true result marks a workflow as not writable; every unlocked workflow is
                    // still checked before the message is shown.
                    if (wf.SetPermissionWarning()) allWritable = false;
                }
                if (!allWritable)
                {
                    compReadOnly = true;

                    System.Windows.Forms.MessageBox.Show("Some of the 3dm files do not have write permission. Please check if the files are opened.");
                    return;
                }
                else
                {
                    compReadOnly = false;
                }
            }
        }

        void Document_SolutionEnd(object sender, GH_SolutionEventArgs e)
        {
            if (!ButtonDown)
                return;
            else
            {
                // A failed permission check at start stops the repeat here.
                if (compReadOnly) return;

                if (!terminate)
                {
                    terminate = true;
                    // Starts the next solution from inside the end handler, which keeps solving as
                    // long as the button is held.
                    e.Document.NewSolution(true);
                    terminate = false;
                }

            }
        }

        protected override void OnVolatileDataCollected()
        {
            base.OnVolatileDataCollected();

        }

        protected override void CollectVolatileData_Custom()
        {
            base.CollectVolatileData_Custom();
        }


        public override Guid ComponentGuid => new Guid("{fa929a4c-3442-4cbe-8ae0-9648dc770f62}");

    }
    #endregion
}
