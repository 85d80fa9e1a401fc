/*
 * Runs Component_Workflow end to end against a temporary stage. The constructor copies the preset
 * files into a redirected APPDATA and registers RhinoStandIn.exe as Rhino 6's ExePath. Dispose
 * undoes the registry and APPDATA changes and deletes the temporary folder. Each test builds a
 * stage with MakeStage, which needs the presets copied first, and adds the component with
 * Workflow. It then checks runtime messages, output text, the model's write time, captured console
 * output or the started process.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Microsoft.Win32;
using Rhino.FileIO;
using Selreto.Component.Test;
using Xunit;

namespace Selreto.Tests
{
    /// <summary>
    /// Rhino 6 is the stand-in program stubs/RhinoStandIn, entered in Mono's registry where the
    /// component looks for Rhino's path. The shipped preset files are installed as an install
    /// would: the Selreto folder beside the plug-in, copied into %APPDATA%\Grasshopper\6\Libraries.
    /// </summary>
    public class WorkflowTests : IDisposable
    {
        const string InstallKey = "SOFTWARE\\McNeel\\Rhinoceros\\6.0\\Install";
        /// <summary>
        /// Read during field initialisation, before the constructor creates the key, so Dispose
        /// removes the McNeel tree only when this run created it.
        /// </summary>
        readonly bool hadKey = Registry.LocalMachine.OpenSubKey(InstallKey) != null;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder and the
        /// fixed stage names below never collide.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "selreto-workflow-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the constructor overwrites APPDATA, so Dispose can put back the caller's
        /// value.
        /// </summary>
        readonly string appData = Environment.GetEnvironmentVariable("APPDATA");

        // CodeBase: the tests may run from a shadow copy, without the stand-in and the presets beside them.
        public WorkflowTests()
        {
            // LocalPath turns the CodeBase file URI into a plain directory path.
            string bin = Path.GetDirectoryName(new Uri(typeof(WorkflowTests).Assembly.CodeBase).LocalPath);
            // CreateDirectory also creates folder and every parent under it.
            Directory.CreateDirectory(Presets);
            // File.Copy does not overwrite, which is fine because the folder is new; the copied
            // files include the Template_MM.3dm, Template.gh and StartGrasshopperFile.rvb used
            // below.
            foreach (string f in Directory.GetFiles(Path.Combine(bin, "Selreto")))
                File.Copy(f, Path.Combine(Presets, Path.GetFileName(f)));
            // The preset folder is %APPDATA%\Grasshopper\6\Libraries\Selreto (backslashes: MONO_IOMAP=all).
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(folder, "appdata"));
            // CreateSubKey opens the key if it already exists, so ExePath is set either way.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstallKey))
                key.SetValue("ExePath", Path.Combine(bin, "RhinoStandIn.exe"));
        }

        public void Dispose()
        {
            // DeleteSubKeyTree with false does not throw if the tree is already gone.
            if (!hadKey) Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\McNeel", false);
            Environment.SetEnvironmentVariable("APPDATA", appData);
            // The recursive delete removes the stage files and the copied presets together.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Matches the Libraries path under the redirected APPDATA, so the component finds the
        /// files copied here.
        /// </summary>
        string Presets => Path.Combine(folder, "appdata", "Grasshopper", "6", "Libraries", "Selreto");
        /// <summary>
        /// MakeStage(rvb: false) deletes this file to produce the missing-script cases.
        /// </summary>
        string Script => Path.Combine(Presets, "StartGrasshopperFile.rvb");

        string Model => Path.Combine(folder, "stage.3dm");
        string Rws => Path.Combine(folder, "stage.rws");

        /// <summary>A stage saved an hour ago from the templates: its model, a worksession naming it, its definition; without rvb the startup script is gone.</summary>
        DateTime MakeStage(bool gh = true, bool rvb = true, bool rws = true, bool rwsNamesModel = true)
        {
            // The model's write time is set one hour back so that a later save by Rhino can be
            // told apart: the first test requires a time later than saved plus 59 minutes.
            File.Copy(Path.Combine(Presets, "Template_MM.3dm"), Model);
            DateTime saved = DateTime.Now.AddHours(-1);
            File.SetLastWriteTime(Model, saved);
            // Control characters frame '@' and the path. With rwsNamesModel false the path is
            // "none", so no valid 3dm is named and the third InlineData row fails with that error.
            if (rws) File.WriteAllText(Rws, "\u0003\u0001@" + (rwsNamesModel ? Model : "none") + "\u0000\u0002");
            // Without stage.gh the component warns "No gh file found", which the retry test
            // expects.
            if (gh) File.Copy(Path.Combine(Presets, "Template.gh"), Path.Combine(folder, "stage.gh"));
            if (!rvb) File.Delete(Script);
            return saved;
        }

        /// <summary>The component with its script input (3) added, wired to the stage; retry and timeout set as the menu sets them.</summary>
        Component_Workflow Workflow(Host h, string retry, string timeout)
        {
            Component_Workflow wf = h.Add(new Component_Workflow());
            // Index 3 is checked only after index 2 is registered, so the script input ends up at
            // Input[3] for the Wire call below.
            foreach (int i in new[] { 2, 3 })
            {
                Assert.True(wf.CanInsertParameter(GH_ParameterSide.Input, i));
                wf.Params.RegisterInputParam(wf.CreateParameter(GH_ParameterSide.Input, i));
            }
            h.Wire(wf.Params.Input[0], Rws);
            h.Wire(wf.Params.Input[3], Script);
            // The retry and timeout values arrive as menu text-box key events. In the retry test,
            // "2" and "1" mean two tries of one second each, so the run takes at least two
            // seconds.
            wf.RetryLocalKeyDown(new GH_MenuTextBox { Text = retry }, new KeyEventArgs(Keys.D1));
            wf.TimeoutLocalKeyDown(new GH_MenuTextBox { Text = timeout }, new KeyEventArgs(Keys.Return));
            return wf;
        }

        /// <summary>
        /// Named Console, so the body must write System.Console in full. The finally block restores
        /// the previous writer even if the action throws.
        /// </summary>
        static string Console(Action action)
        {
            TextWriter was = System.Console.Out;
            StringWriter log = new StringWriter();
            System.Console.SetOut(log);
            try { action(); }
            finally { System.Console.SetOut(was); }
            return log.ToString();
        }

        [Fact]
        public void Workflow_ButtonRunsStageInRhino_UntilModelIsSaved()
        {
            DateTime saved = MakeStage();
            Host h = new Host();
            Component_Workflow wf = Workflow(h, "1", "30");
            Component_Workflow_Button button = h.Add(new Component_Workflow_Button());
            // Solving alone must leave the model untouched and only report the stage paths.
            h.Solve();
            Assert.Equal(saved, File.GetLastWriteTime(Model));
            Assert.Empty(Host.Messages(wf, GH_RuntimeMessageLevel.Error));
            // The output text starts with the rws path followed by the gh path, separated by a
            // newline.
            Assert.StartsWith("rws file: " + Rws + "\ngh file:" + Path.Combine(folder, "stage.gh"), (string)Host.Values(wf.Params.Output[0]).Single());

            string log = Console(() => Host.PressButton(button));
            // Comparing against saved plus 59 minutes allows for timestamp resolution while still
            // proving the file was rewritten.
            Assert.True(File.GetLastWriteTime(Model) > saved.AddMinutes(59));
            // The held button solves everything once more when its solution ends: the stage runs once.
            Assert.Single(log.Split('\n'), l => l.StartsWith(Model + " is updated at"));
            Assert.DoesNotContain("timed out", log);
        }

        [Fact]
        public void Workflow_ModelOpenElsewhere_ButtonSaysSoAndRunsNoStage()
        {
            DateTime saved = MakeStage();
            Host h = new Host();
            Component_Workflow wf = Workflow(h, "1", "30");
            Component_Workflow_Button button = h.Add(new Component_Workflow_Button());
            h.Solve();
            bool shown = false;
            // A modal message box blocks PressButton, so this Idle handler finds it by type name,
            // records that it appeared, and closes it.
            EventHandler close = (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null) return;
                shown = true;
                box.Close();
            };
            Application.Idle += close;
            string log;
            try
            {
                // FileShare.None locks the model for the duration of the press, so the component
                // cannot open it.
                using (new FileStream(Model, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    log = Console(() => Host.PressButton(button));
            }
            finally { Application.Idle -= close; }
            Assert.True(shown);
            Assert.Equal("The 3dm might be opened. Check the permission of the 3dm file.", Host.Messages(wf, GH_RuntimeMessageLevel.Error).Single());
            // The model path never appears in the log, which shows that no stage was started.
            Assert.DoesNotContain(Model, log);
            Assert.Equal(saved, File.GetLastWriteTime(Model));
        }

        [Fact]
        public void Workflow_RhinoNeverSavesWithoutDefinition_GivesUpAfterRetries()
        {
            DateTime saved = MakeStage(gh: false);
            Host h = new Host();
            // Two retries with a one-second timeout give a lower bound of two seconds, checked
            // below.
            Component_Workflow wf = Workflow(h, "2", "1");
            Component_Workflow_Button button = h.Add(new Component_Workflow_Button());
            DateTime start = DateTime.Now;
            string log = Console(() => Host.PressButton(button));
            Assert.Contains(Host.Messages(wf, GH_RuntimeMessageLevel.Warning), m => m.StartsWith("No gh file found"));
            Assert.Contains(Model + " update timed out after 2 retry.", log);
            Assert.True(DateTime.Now - start >= TimeSpan.FromSeconds(2));
            // Rhino never saves here, so the write time stays at the value MakeStage set.
            Assert.Equal(saved, File.GetLastWriteTime(Model));
        }

        [Theory]
        [InlineData(true, GH_ObjectResponse.Handled)]
        [InlineData(false, GH_ObjectResponse.Ignore)]
        public void Workflow_DoubleClickOpensStageInRhinoOnce_UnlessInError(bool rvb, GH_ObjectResponse response)
        {
            MakeStage(rvb: rvb);
            Host h = new Host();
            Component_Workflow wf = Workflow(h, "1", "1");
            h.Solve();
            AutorunAttributes attributes = (AutorunAttributes)wf.Attributes;
            GH_CanvasMouseEvent e = new GH_CanvasMouseEvent(MouseButtons.Left, PointF.Empty);
            // A null canvas is passed; only the mouse event is needed. Without the rvb the
            // component is in error and the double-click is ignored.
            Assert.Equal(response, attributes.RespondToMouseDoubleClick(null, e));
            Process rhino = wf.RhinoProcess;
            Assert.Equal(rvb, rhino != null);
            if (rhino == null) return;
            // While that Rhino runs, a second double-click starts no other.
            Assert.Equal(GH_ObjectResponse.Handled, attributes.RespondToMouseDoubleClick(null, e));
            Assert.Same(rhino, wf.RhinoProcess);
            Assert.False(rhino.HasExited);
            // Killed so the started process does not outlive the test.
            rhino.Kill();
        }

        [Theory]
        [InlineData(false, true, true, "No rws file found at the assigned path: ")]
        [InlineData(true, false, true, "No rvb file found at the assigned path: ")]
        [InlineData(true, true, false, "No valid 3dm file found in the worksession file.")]
        public void Workflow_MissingStageFiles_AreErrors(bool rws, bool rvb, bool rwsNamesModel, string error)
        {
            // Each row removes one stage file, or makes the rws name "none" instead of the model.
            MakeStage(rvb: rvb, rws: rws, rwsNamesModel: rwsNamesModel);
            Host h = new Host();
            Component_Workflow wf = Workflow(h, "1", "1");
            h.Solve();
            Assert.StartsWith(error, Host.Messages(wf, GH_RuntimeMessageLevel.Error).Single());
        }

        [Fact]
        public void Workflow_BakeAllButtonInDefinition_ItsIdIsPassedToScript()
        {
            MakeStage();
            Guid id = Guid.NewGuid();
            // Appends a line holding the bake button's ComponentGuid and a fresh id, so the
            // component finds that id in the definition.
            File.AppendAllText(Path.Combine(folder, "stage.gh"), new Param_BakeButton().ComponentGuid + " " + id + "\n");
            Host h = new Host();
            Component_Workflow wf = Workflow(h, "1", "1");
            h.Solve();
            ((AutorunAttributes)wf.Attributes).RespondToMouseDoubleClick(null, new GH_CanvasMouseEvent(MouseButtons.Left, PointF.Empty));
            // StartInfo remains readable after Kill, so the arguments can still be checked.
            wf.RhinoProcess.Kill();
            Assert.Contains(",true,\"\"" + id + "\"\")", wf.RhinoProcess.StartInfo.Arguments);
        }

        [Fact]
        public void Workflow_CreateNewStage_CopiesTemplatesAndRhinoWritesWorksession()
        {
            Host h = new Host();
            Component_Workflow wf = h.Add(new Component_Workflow());
            // Runs on Idle while the modal NewStageForm is open. It fills in the folder, the two
            // name parts, the number 7 and the unit mm, then accepts the form.
            EventHandler fill = (s, e) =>
            {
                NewStageForm form = Application.OpenForms.OfType<NewStageForm>().FirstOrDefault();
                if (form == null) return;
                TextBox[] boxes = form.Controls.OfType<TextBox>().ToArray();
                boxes[0].Text = folder;
                boxes[1].Text = "Part";
                boxes[2].Text = "Base";
                form.Controls.OfType<NumericUpDown>().Single().Value = 7;
                form.Controls.OfType<ComboBox>().Single().SelectedItem = "mm";
                ((Button)form.AcceptButton).PerformClick();
            };
            Application.Idle += fill;
            try
            {
                Host.ClickMenu(wf, "Create a New Stage");
            }
            finally
            {
                Application.Idle -= fill;
                // Kills any Rhino started by the menu action, even if an assertion above fails.
                if (wf.RhinoProcess != null && !wf.RhinoProcess.HasExited) wf.RhinoProcess.Kill();
            }
            // The stage name is the first name part, the number and the second name part joined by
            // underscores.
            string stage = Path.Combine(folder, "Part_7_Base");
            Assert.NotNull(File3dm.Read(stage + ".3dm"));
            Assert.Equal(File.ReadAllText(Path.Combine(Presets, "Template.gh")), File.ReadAllText(stage + ".gh"));
            // The worksession written by Rhino here holds only '@' and the model path, without the
            // framing characters MakeStage uses.
            Assert.Equal("@" + stage + ".3dm", File.ReadAllText(stage + ".rws"));
            // Creating the stage wires a panel holding the stage name into the first input.
            GH_Panel panel = (GH_Panel)wf.Params.Input[0].Sources.Single();
            Assert.Equal("Part_7_Base", panel.UserText);
            Assert.Empty(Host.Messages(wf, GH_RuntimeMessageLevel.Error));
            // The output path uses a backslash separator, matching the MONO_IOMAP path style.
            Assert.StartsWith("rws file: " + folder + "\\Part_7_Base.rws", (string)Host.Values(wf.Params.Output[0]).Single());
        }
    }
}
