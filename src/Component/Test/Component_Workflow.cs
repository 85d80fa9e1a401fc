/*
 * Drives a staged Rhino/Grasshopper workflow from a Grasshopper component: it resolves a
 * worksession (.rws), its Grasshopper definition, a startup RhinoScript and the active 3dm inside
 * the worksession, then launches Rhino 6 with a command line that runs that script. Menu handlers
 * create new stages from template files, pick files and folders, and store timeout and retry
 * values through GetValue/SetValue; SolveInstance reads those values back. Paths are shared
 * through instance fields that the menu handlers set before they start Rhino and SolveInstance
 * refills on each solve. Rhino is launched only when every Component_Workflow_Button in the
 * document is down, and a run counts as successful once the 3dm's last-write time changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Rhino.Geometry;
using System.Diagnostics;
using Selreto.Properties;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.AccessControl;
using Rhino;

namespace Selreto.Component.Test
{
    public class Component_Workflow : EF_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Holds the Rhino process most recently started by OpenFile or CreateRWS. It is null until
        /// one of them runs, and SolveInstance's own launches do not update it.
        /// </summary>
        public Process RhinoProcess { get; set; }
        /// <summary>
        /// Initializes a new instance of the Component_Workflow class.
        /// </summary>
        public Component_Workflow()
          : base("Workflow(Beta) (R6)", "Workflow(Beta) (R6)", "Control the workflow of multiple grasshopper stages.", "Selreto (R6)", "08 Params")
        {
            // Default startup script path, with environment variables in the preset folder setting
            // expanded. SolveInstance replaces it on every solve with the stored "scriptPath"
            // value, or with input 3 when that input exists.
            scriptPath = System.Environment.ExpandEnvironmentVariables(Properties.Settings.Default.PresetFolder) + "\\StartGrasshopperFile.rvb";
            RhinoProcess = null;
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Input 0 takes either a full .rws path or a bare name, which SolveInstance joins to
            // the working folder. Only inputs 0 and 1 are registered here; inputs 2 to 4 are added
            // through the variable-parameter members below.
            pManager.AddTextParameter("Rhino Worksession File Name", "N", "Rhino Worksession File Name (without extension) or Full Path", GH_ParamAccess.item);
            pManager.AddTextParameter("Last Stage", "L", "Last Stage", GH_ParamAccess.list, "none");
            pManager[0].Optional = false;
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Message", "M", "Message", GH_ParamAccess.item);

        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendItem(menu, "Set Worksession File", new EventHandler(SetFileClicked));
            Menu_AppendItem(menu, "Set Worksession Folder", new EventHandler(SetFolderClicked));
            Menu_AppendItem(menu, "Set Rhinoscript File Path", new EventHandler(SetScriptClicked));
            Menu_AppendSeparator(menu);
            ToolStripMenuItem localTimeoutMenu = Menu_AppendItem(menu, "Timeout");
            ToolStripMenuItem localRetryMenu = Menu_AppendItem(menu, "Retry");
            // Each text box starts with the value stored on this component, or the settings
            // default when none is stored. Its key handler writes the value back.
            Menu_AppendTextItem(localTimeoutMenu.DropDown, GetValue("timeout", Properties.Settings.Default.Timeout).ToString(), TimeoutLocalKeyDown, null, true, 200, true);
            Menu_AppendTextItem(localRetryMenu.DropDown, GetValue("retry", Properties.Settings.Default.Retry).ToString(), RetryLocalKeyDown, null, true, 200, true);
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Create a New Stage", new EventHandler(CreateStageClicked));


        }
        /// <summary>
        /// These path fields are shared state. Menu handlers set them before calling OpenFile or
        /// CreateRWS, which read them rather than taking arguments, and SolveInstance overwrites
        /// them on each solve.
        /// </summary>
        private string folderPath = "";
        private string tdmPath = "";
        private string ghPath = "";
        private string rwsPath = "";
        public void TestClicked(Object sender, EventArgs e)
        {
            OpenRhino();
        }
        public void CreateStageClicked(Object sender, EventArgs e)
        {
            NewStageForm f = new NewStageForm();

            if (f.ShowDialog() == DialogResult.OK)
            {
                // The stage's 3dm, gh and rws paths all come from the path chosen in the form,
                // with the extension swapped. For example, C:\\work\\stage2 gives
                // C:\\work\\stage2.3dm, .gh and .rws. An existing file is left untouched.
                tdmPath = System.IO.Path.ChangeExtension(f.Path, "3dm");
                if (System.IO.File.Exists(tdmPath))
                {
                    MessageBox.Show(tdmPath + " already exists. No file is created.");
                }
                else
                {
                    if (!createBlankRhinoFile(tdmPath, f.Unit))
                    {
                        MessageBox.Show(tdmPath + " cannot be created. Check if you have write permission.");
                    }
                }
                ghPath = System.IO.Path.ChangeExtension(f.Path, "gh");
                if (System.IO.File.Exists(ghPath))
                {
                    MessageBox.Show(ghPath + " already exists. No file is created.");
                }
                else
                {
                    if (!createBlankGHFile(ghPath))
                    {
                        MessageBox.Show(ghPath + " cannot be created. Check if you have write permission.");
                    }
                }
                rwsPath = System.IO.Path.ChangeExtension(tdmPath, "rws");
                // Because of short-circuiting, exactly one Rhino launch happens. An existing
                // worksession is opened with OpenOnly set to true; otherwise Rhino is started with
                // a script that builds a new worksession from the gh and 3dm files.
                if ((System.IO.File.Exists(rwsPath) && OpenFile(true)) || (!System.IO.File.Exists(rwsPath) && CreateRWS()))
                {
                    // The stage counter is bumped, and the folder and name are pointed at the new
                    // worksession, only when Process.Start returned a process.
                    Settings.Default.Stage += 1;
                    SetValue("folderPath", System.IO.Path.GetDirectoryName(rwsPath));
                    AddOrModifyPanelInput(System.IO.Path.GetFileNameWithoutExtension(rwsPath));
                    DateTime st = DateTime.Now;
                    // The launched Rhino writes the .rws itself, so this polls every 100 ms for up
                    // to 60 seconds before re-solving. The wait blocks the calling thread.
                    while (!System.IO.File.Exists(rwsPath) && DateTime.Now - st < TimeSpan.FromSeconds(60))
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    ExpireSolution(true);
                    
                }

            }
        }

        /// <summary>
        /// Acts only on Enter. Text that parses as an integer is stored as this component's timeout
        /// in seconds, and empty text resets it to the settings default. Other text is ignored.
        /// </summary>
        public void TimeoutLocalKeyDown(GH_MenuTextBox sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                int value;
                if (int.TryParse(sender.Text, out value))
                {
                    SetValue("timeout", value);
                }
                if (sender.Text == "")
                {
                    SetValue("timeout", Properties.Settings.Default.Timeout);
                }
            }
        }

        /// <summary>
        /// Changes the application-wide timeout setting rather than this component's stored value.
        /// </summary>
        public void TimeoutDefaultKeyDown(GH_MenuTextBox sender, KeyEventArgs e)
        {
            int value;
            if (e.KeyCode == Keys.Return)
            {
                if (int.TryParse(sender.Text, out value))
                {
                    Properties.Settings.Default.Timeout = value;
                }
            }
        }

        /// <summary>
        /// Unlike the timeout handler, this runs on every key event without waiting for Enter, so
        /// the stored retry count follows the text as it is typed.
        /// </summary>
        public void RetryLocalKeyDown(GH_MenuTextBox sender, KeyEventArgs e)
        {
            int value;
            if (int.TryParse(sender.Text, out value))
            {
                SetValue("retry", value);
            }
            if (sender.Text == "")
            {
                SetValue("retry", Properties.Settings.Default.Retry);
            }
        }

        public void RetryDefaultKeyDown(GH_MenuTextBox sender, KeyEventArgs e)
        {
            int value;
            if (e.KeyCode == Keys.Return)
            {
                if (int.TryParse(sender.Text, out value))
                {
                    Properties.Settings.Default.Retry = value;
                }
            }
        }

        private void SetFolderClicked(Object sender, EventArgs e)
        {
            FolderBrowserDialog fd = new FolderBrowserDialog();
            

            if (fd.ShowDialog() == DialogResult.OK)
            {
                // Only the folder is stored here. The file name still comes from input 0 and is
                // joined to this folder in SolveInstance.
                SetValue("folderPath", fd.SelectedPath);
                ExpireSolution(true);
            }
        }
        private void SetFileClicked(Object sender, EventArgs e)
        {
            OpenFileDialog op = new OpenFileDialog();
            op.Filter = "worksession files (*.rws)|*.rws";

            if (op.ShowDialog() == DialogResult.OK)
            {

                SetValue("folderPath", System.IO.Path.GetDirectoryName(op.FileName));
                AddOrModifyPanelInput(System.IO.Path.GetFileNameWithoutExtension(op.FileName));
                ExpireSolution(true);
            }
        }


        /// <summary>
        /// Writes the worksession name into input 0. A connected object whose Name is "Panel" gets
        /// its text replaced. With no source, a new panel is placed to the left of the component,
        /// sized by name length: a 6-character name gives an 80-wide panel whose pivot sits 130
        /// units left of and 28 above the component pivot. Any other connected source is left
        /// unchanged.
        /// </summary>
        private void AddOrModifyPanelInput(string name)
        {
            if (Params.Input[0].Sources.Count > 0 && Params.Input[0].Sources[0].Name == "Panel")
            {
                Grasshopper.Kernel.Special.GH_Panel para = (Grasshopper.Kernel.Special.GH_Panel)Params.Input[0].Sources[0];
                para.SetUserText(name);
            }
            else if (Params.Input[0].Sources.Count == 0)
            {
                Grasshopper.Kernel.Special.GH_Panel p = new Grasshopper.Kernel.Special.GH_Panel();
                p.SetUserText(name);
                int nameLength = name.Length;
                // The panel must be in the document before it is positioned and wired as a source
                // of input 0.
                this.OnPingDocument().AddObject(p, false, Grasshopper.Instances.ActiveCanvas.Document.ObjectCount + 1);
                p.Attributes.Pivot = this.Attributes.Pivot + new System.Drawing.SizeF(-(nameLength * 10 + 70), -28);
                p.Attributes.Bounds = new System.Drawing.RectangleF(this.Attributes.Pivot, new System.Drawing.SizeF(nameLength * 10 + 20, 15));
                Params.Input[0].AddSource(p);
            }
            else
            {
                MessageBox.Show("Input is connected to source. Only the folder setting is modified.");
            }
            
        }

        private void SetScriptClicked(Object sender, EventArgs e)
        {
            OpenFileDialog op = new OpenFileDialog();

            if (op.ShowDialog() == DialogResult.OK)
            {
                SetValue("scriptPath", op.FileName);
                ExpireSolution(true);
            }
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Stored settings are reloaded first, so optional inputs read in the loop below
            // override them.
            scriptPath = GetValue("scriptPath", System.Environment.ExpandEnvironmentVariables(Properties.Settings.Default.PresetFolder) + "\\StartGrasshopperFile.rvb");
            folderPath = GetValue("folderPath", "");
            bool ghInput = false;
            // Inputs 2, 3 and 4 exist only after they are added at the end of the input list (see
            // CanInsertParameter), so checking by index is enough to read the gh path, script path
            // and working folder.
            for (int i = 0; i < Params.Input.Count; i++)
            {
                if (i == 0)
                {
                    DA.GetData(i, ref rwsPath);
                }
                else if (i == 4)
                {
                    DA.GetData(i, ref folderPath);
                }
                else if (i == 2)
                {
                    DA.GetData(i, ref ghPath);
                    if (DA.GetData(i, ref ghPath))
                    {
                        // ghInput records that a gh path arrived through input 2. Without it, the
                        // gh path is derived from the rws path further down.
                        ghInput = true;
                    }
                }
                else if (i == 3)
                {
                    DA.GetData(i, ref scriptPath);
                }
            }

            // A value that is not an existing file is treated as a name relative to the working
            // folder. For example, "stage1" with folder C:\\work becomes C:\\work\\stage1.rws.
            // When no folder is set, the value is kept as it is and fails the existence check
            // below.
            if (!System.IO.File.Exists(rwsPath))
            {
                if (folderPath != "")
                {
                    if (!rwsPath.Contains(".rws"))
                    {
                        rwsPath += ".rws";
                    }
                    rwsPath = folderPath + "\\" + rwsPath;
                }
            }
            if (!System.IO.File.Exists(rwsPath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No rws file found at the assigned path: " + rwsPath + " Right click on the component to set working folder path and use input to set file name.");
                return;
            }
            if (!ghInput)
            {
                // For example, C:\\work\\stage1.rws becomes C:\\work\\stage1.gh.
                ghPath = rwsPath.Replace("rws", "gh");
            }
            if (!System.IO.File.Exists(ghPath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No gh file found at the assigned path: " + ghPath + " Right click on the component to set working folder path and use input to set file name OR add input for grasshopper path.");
            }
            else
            {
                // The definition is read only to find the "Bake All Selreto (R6)" object, whose id is
                // passed to the startup script. If no such object is found, the id from an earlier
                // solve, or Guid.Empty, is kept.
                GH_DocumentIO documentIO = new GH_DocumentIO();
                if (documentIO.Open(ghPath))
                {
                    foreach (IGH_DocumentObject obj in documentIO.Document.Objects)
                    {
                        if (obj.Name == "Bake All Selreto (R6)")
                        {
                            BakeAllID = obj.InstanceGuid;
                        }
                    }
                }
            }
            if (!System.IO.File.Exists(scriptPath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No rvb file found at the assigned path: " + scriptPath + " Right click on the component to set rvb script path OR add input for script path.");
            }
            // The message output is set before the launch checks below, so it still reports the
            // resolved paths when no launch happens.
            string message = "rws file: " + rwsPath + "\n" + "gh file:" + ghPath + "\n" + "rvb file:" + scriptPath;

            DA.SetData(0, message);

            List<Component_Workflow_Button> buttonList = this.OnPingDocument().Objects.OfType<Component_Workflow_Button>().ToList();
            // The active 3dm inside the worksession is the file whose write time is watched to
            // detect a finished run, so the solve stops when none can be found.
            tdmPath = GetActive3dmFileFromRWS(rwsPath);
            if (tdmPath == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid 3dm file found in the worksession file.");
                return;
            }
            // Rhino is launched only if at least one workflow button exists and every one of them
            // is down. A single released button ends the solve here.
            if (buttonList.Count == 0)
            {
                return;
            }
            foreach (var b in buttonList)
            {
                if (!b.ButtonDown)
                {
                    return;
                }
            }

            // The Rhino 6 executable path is read from the local-machine registry install key.
            // OpenFile and CreateRWS use the same lookup.
            string RhinoPath = Registry.LocalMachine.OpenSubKey("SOFTWARE\\McNeel\\Rhinoceros\\6.0\\Install").GetValue("ExePath").ToString();
            string ScriptCall = LoadOpenFileCommand(scriptPath, ghPath, rwsPath, false);

            int retry = GetValue("retry", Properties.Settings.Default.Retry);
            bool fileChanged = false;
            // Each attempt starts a new Rhino process and waits for the 3dm to be rewritten. With
            // a retry value of 0 or less, no attempt runs and the timed-out message is printed.
            for (int i = 0; i < retry; i++)
            {
                Process process = Process.Start(RhinoPath, ScriptCall);
                DateTime tdmTime = System.IO.File.GetLastWriteTime(tdmPath);
                DateTime startTime = DateTime.Now;
                // currentTime starts at a value earlier than any real file time, so the loop polls
                // at least once. It ends when the 3dm's write time moves past the recorded one or
                // when the timeout in seconds elapses.
                DateTime currentTime = new DateTime(1);
                while (currentTime <= tdmTime && DateTime.Now - startTime < TimeSpan.FromSeconds(GetValue("timeout", Properties.Settings.Default.Timeout)))
                {
                    System.Threading.Thread.Sleep(100);
                    currentTime = System.IO.File.GetLastWriteTime(tdmPath);
                    // If Rhino exits before the 3dm changes, or the user presses Escape, the whole
                    // solution is aborted with no further retries.
                    if (process.HasExited || GH_Document.IsEscapeKeyDown())
                    {
                        this.OnPingDocument().RequestAbortSolution();
                        Rhino.RhinoApp.WriteLine(tdmPath + " aborted at " + DateTime.Now.ToString());
                        return;
                    }
                }
                // The Rhino instance is ended after each attempt, whether the file changed or the
                // wait timed out. The write time is then compared once more to decide whether to
                // stop or retry.
                process.Kill();
                if (System.IO.File.GetLastWriteTime(tdmPath) != tdmTime)
                {
                    fileChanged = true;
                    break;
                }
            }

            if (fileChanged)
            {
                Rhino.RhinoApp.WriteLine(tdmPath + " is updated at " + System.IO.File.GetLastWriteTime(tdmPath).ToString());
                return;
            }
            else
            {
                Rhino.RhinoApp.WriteLine(tdmPath + " update timed out after " + retry.ToString() + " retry. Consider modifying the wait time by right click on the component.");
            }
        }

        /// <summary>
        /// Launches Rhino with the worksession and the open-file script, using the current field
        /// values. It returns false only when Process.Start gives back null.
        /// </summary>
        public bool OpenFile(bool OpenOnly)
        {
            string RhinoPath = Registry.LocalMachine.OpenSubKey("SOFTWARE\\McNeel\\Rhinoceros\\6.0\\Install").GetValue("ExePath").ToString();
            string ScriptCall = LoadOpenFileCommand(scriptPath, ghPath, rwsPath, OpenOnly);
            RhinoProcess = Process.Start(RhinoPath, ScriptCall);
            if (RhinoProcess == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Launches Rhino on the 3dm and asks the script to create a new worksession linking it to
        /// the gh file at rwsPath. The .rws appears later, written by that Rhino process.
        /// </summary>
        public bool CreateRWS()
        {
            string RhinoPath = Registry.LocalMachine.OpenSubKey("SOFTWARE\\McNeel\\Rhinoceros\\6.0\\Install").GetValue("ExePath").ToString();
            string ScriptCall = LoadNewWSCommand(scriptPath, ghPath, tdmPath, rwsPath);
            RhinoProcess = Process.Start(RhinoPath, ScriptCall);
            
            if (RhinoProcess == null)
            {
                return false;
            }
            return true;
        }
        string scriptPath = "";

        /// <summary>
        /// Scans the worksession file for a rooted path to the active 3dm. It reads the file as
        /// text, drops every character with a code of 30 or less, and splits the rest on the listed
        /// separators.
        /// </summary>
        public string GetActive3dmFileFromRWS(string rwsPath)
        {
            char[] allChar = System.IO.File.ReadAllText(rwsPath).ToCharArray();
            List<char> newChar = new List<char>();
            for (int i = 0; i < allChar.Length; i++)
            {
                if (allChar[i] > 30)
                {
                    newChar.Add(allChar[i]);
                }
            }
            string rwsFullText = new string(newChar.ToArray());
            var words = rwsFullText.Split(new string[] { "@", "�", ".\\" }, StringSplitOptions.RemoveEmptyEntries);
            string out3dm = "";
            foreach (var w in words)
            {
                string tryPath = w;
                try
                {
                    // A word whose third character is a colon is taken as a drive path preceded by
                    // one extra character, so the first character is dropped. For example,
                    // "xC:\\a\\b.3dm" yields C:\\a\\b.3dm.
                    if (w.Length > 2 && w.Substring(2, 1) == ":")
                    {
                        tryPath = w.Substring(1);
                        if (w.Length > 2 && System.IO.Path.IsPathRooted(tryPath))
                        {
                            out3dm = tryPath;
                            break;
                        }
                    }
                    tryPath = w;
                    // Otherwise everything after the last "3dm" is cut off. For example,
                    // C:\\a\\b.3dmjunk becomes C:\\a\\b.3dm, and it is accepted if rooted. The
                    // first accepted word wins.
                    if (tryPath.Contains("3dm"))
                    {
                        tryPath = tryPath.Substring(0, tryPath.LastIndexOf("3dm")+3);
                    }
                    if (tryPath.Length > 1 && System.IO.Path.IsPathRooted(tryPath))
                    {
                        out3dm = tryPath;
                        break;
                    }
                }
                catch
                {
                    int badIndex = tryPath.IndexOfAny(System.IO.Path.GetInvalidPathChars());
                    char badChar = tryPath.Substring(badIndex, 1).ToCharArray()[0];
                }

            }
            // When the found path does not exist, the same file name is looked for in the
            // worksession's own folder, which covers worksessions moved together with their 3dm.
            // The method returns null if neither location exists.
            if (System.IO.File.Exists(out3dm))
            {
                return out3dm;
            }
            try
            {
                string check = ".\\" + System.IO.Path.GetFileName(out3dm);
                out3dm = System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(rwsPath) + check);
            }
            catch
            {
            }
            if (System.IO.File.Exists(out3dm))
            {
                return out3dm;
            }
            return null;
        }

        /// <summary>
        /// Copies a unit template from the preset folder without overwriting. A unit other than
        /// "inch" or "mm" leaves the template path empty, so File.Copy throws and the method
        /// returns false.
        /// </summary>
        private bool createBlankRhinoFile(string path, String unit)
        {
            string folder = System.Environment.ExpandEnvironmentVariables(Properties.Settings.Default.PresetFolder);
            string templatePath = "";
            if (unit == "inch")
            {
                templatePath = folder + "\\Template_Inch.3dm";
            }
            else if (unit == "mm")
            {
                templatePath = folder + "\\Template_MM.3dm";
            }

            if (System.IO.File.Exists(path))
            {
                return false;
            }
            try
            {
                System.IO.File.Copy(templatePath, path, false);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        private bool createBlankGHFile(string path)
        {
            string templatePath = System.Environment.ExpandEnvironmentVariables(Properties.Settings.Default.PresetFolder) + "\\Template.gh";

            if (System.IO.File.Exists(path))
            {
                return false;
            }
            try
            {
                System.IO.File.Copy(templatePath, path, false);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// True only when both the worksession path and the script path are non-empty. Neither file
        /// is checked for existence.
        /// </summary>
        public bool CheckPath()
        {
            if (rwsPath == "")
            {
                return false;
            }
            if (scriptPath == "")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds Rhino's command-line arguments. /runscript loads the script and calls OpenFile
        /// with the gh path, the OpenOnly flag and the Bake All id, and the trailing quoted rws
        /// path is the file Rhino opens. Doubled quotes nest string arguments inside the quoted
        /// /runscript value.
        /// </summary>
        private string LoadOpenFileCommand(string scriptPath, string ghPath, string rwsPath, bool OpenOnly)
        {
            if (OpenOnly)
            {
                return " /runscript=\"!-_Loadscript \"\"" + scriptPath + "\"\" -_Runscript (OpenFile\"\"" + ghPath + "\"\",true,\"\"" + BakeAllID.ToString() + "\"\")\" \"" + rwsPath + "\"";
            }
            return " /runscript=\"!-_Loadscript \"\"" + scriptPath + "\"\" -_Runscript (OpenFile\"\"" + ghPath + "\"\",false,\"\"" + BakeAllID.ToString() + "\"\")\" \"" + rwsPath + "\"";
        }

        /// <summary>
        /// Same pattern, but it calls NewWorksession with the gh and rws paths and has Rhino open
        /// the 3dm.
        /// </summary>
        private string LoadNewWSCommand(string scriptPath, string ghPath, string tdmPath, string rwsPath)
        {
            return " /runscript=\"!-_Loadscript \"\"" + scriptPath + "\"\" -_Runscript (NewWorksession\"\"" + ghPath + "\"\",\"\"" + rwsPath + "\"\")\" \"" + tdmPath + "\"";
        }

        /// <summary>
        /// Id of the "Bake All Selreto (R6)" object found in the definition, passed to the startup
        /// script. It stays Guid.Empty until one is found and keeps its last value between solves.
        /// </summary>
        System.Guid BakeAllID = System.Guid.Empty;

        /// <summary>
        /// Starts Rhino through its COM ProgID and polls IsInitialized every 100 ms, giving up
        /// after a little over 15 seconds. It then shows Rhino, opens the Grasshopper editor and
        /// disables its solver. Failures are only written to the console.
        /// </summary>
        private void OpenRhino()
        {
            Type oType = Type.GetTypeFromProgID("Rhino.Application");
            dynamic oRhinoApp = null;
            try
            {
                oRhinoApp = Activator.CreateInstance(oType);
            }
            catch { }
            if (oRhinoApp == null)
            {
                Console.WriteLine("Failed to create Rhino application");
                return;
            }
            // Wait until Rhino is initialized
            int sleepTime = 0;
            while (0 == oRhinoApp.IsInitialized())
            {
                System.Threading.Thread.Sleep(100);
                sleepTime += 100;
                if (sleepTime > 15000)
                {
                    Console.WriteLine("Rhino initialization failed");
                    return;
                }
            }

            // Make Rhino visible
            oRhinoApp.Visible = 1;

            RhinoScript.IRhinoScript script = oRhinoApp.GetScriptObject();
            script.Print("test print");
            dynamic temp = null;
            temp = script.GetPlugInObject("Grasshopper");
            temp.ShowEditor();
            temp.DisableSolver();
        }
        /// <summary>
        /// File.Open with only a mode requests read-write access with no sharing, so it fails while
        /// another process, such as Rhino, holds the 3dm. That failure is reported as true. An
        /// empty or null path returns false.
        /// </summary>
        public bool isReadOnlyPermission()
        {
            Boolean rtn = true;
            if (tdmPath == null || tdmPath == "")
            {
                return false;
            }
            try
            {
                using (System.IO.FileStream fileStream = System.IO.File.Open(tdmPath, System.IO.FileMode.Open))
                {
                    rtn = false;
                    fileStream.Close();
                }
            }
            catch (Exception) { }

            return rtn;
        }
        public bool SetPermissionWarning()
        {
            if (isReadOnlyPermission())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The 3dm might be opened. Check the permission of the 3dm file.");
                return true;
            }
            return false;
        }

        #region IGH_VariableParameterComponent
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Inputs can only be appended at the end and never beyond five, so input 2 is always
            // the gh path, input 3 the script and input 4 the folder.
            return side == GH_ParameterSide.Input && Params.Input.Count < 5 && Params.Input.Count == index;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Only the last input can be removed, and inputs 0 and 1 are always kept.
            return side != GH_ParameterSide.Output && Params.Input.Count - 1 == index && Params.Input.Count > 2;
        }

        /// <summary>
        /// The index decides which optional string input is created. Any index other than 2 to 4
        /// gets an unnamed string parameter.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            Grasshopper.Kernel.Parameters.Param_String nParam0 = new Grasshopper.Kernel.Parameters.Param_String();

            if (index == 2)
            {
                Grasshopper.Kernel.Parameters.Param_String gh = new Grasshopper.Kernel.Parameters.Param_String();
                gh.Name = "Grasshopper Definition Path";
                gh.NickName = "G";
                gh.Description = "Set Grasshopper Definition Path";
                gh.Optional = true;
                return gh;
            }
            else if (index == 3)
            {
                Grasshopper.Kernel.Parameters.Param_String gh = new Grasshopper.Kernel.Parameters.Param_String();
                gh.Name = "Startup Rhinoscript Path";
                gh.NickName = "S";
                gh.Description = "Startup Rhinoscript Path";
                gh.Optional = true;
                return gh;
            }
            else if(index == 4)
            {
                Grasshopper.Kernel.Parameters.Param_String gh = new Grasshopper.Kernel.Parameters.Param_String();
                gh.Name = "Working Folder Path";
                gh.NickName = "F";
                gh.Description = "Set Working Folder Path";
                gh.Optional = true;
                return gh;
            }
            return nParam0;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        public void VariableParameterMaintenance()
        {
        }
        #endregion

        #region "attributes"
        public override void CreateAttributes()
        {
            m_attributes = new AutorunAttributes(this);
        }
        #endregion "attributes"

        protected override System.Drawing.Bitmap Icon
        {
            get { return Selreto.Properties.Resources.Attributes; }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper uses this id to identify the component in saved definitions, so changing
            // it breaks existing files that contain it.
            get { return new Guid("{6f3e48b8-f170-4206-bab8-54e5bbbd5b2f}"); }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                // Hidden exposure keeps the component off the toolbar tabs.
                return GH_Exposure.hidden;
            }
        }
    }
}
