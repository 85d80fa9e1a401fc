// Stands in for Rhino 6's executable (Rhino.exe) as the Workflow component starts it:
//   RhinoStandIn.exe /runscript="!-_Loadscript ""S.rvb"" -_Runscript (OpenFile""D.gh"",false,""id"")" "W.rws"
//   RhinoStandIn.exe /runscript="!-_Loadscript ""S.rvb"" -_Runscript (NewWorksession""D.gh"",""W.rws"")" "M.3dm"
// It opens the file (a worksession names its model as the first "….3dm" path in its text), and when the
// script file defines the subroutine called (Sub OpenFile / Sub NewWorksession) and the definition exists,
// it does what that subroutine would: OpenFile(gh, false, id)
// solves and saves the model (here: the model is rewritten, so its write time changes), OpenFile(gh, true, id)
// only opens it, NewWorksession(gh, rws) writes a worksession naming the model. Then it stays open, as Rhino
// does, until it is killed (at most 60 s).
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

static class Program
{
    static void Main(string[] args)
    {
        string file = args.LastOrDefault(a => !a.StartsWith("/runscript=")) ?? "";
        string run = (args.FirstOrDefault(a => a.StartsWith("/runscript=")) ?? "").Replace("\"", "");
        Match m = Regex.Match(run, @"Loadscript\s+(.+?)\s+-_Runscript\s+\((OpenFile|NewWorksession)(.*)\)\s*$");
        string model = file.EndsWith(".rws", StringComparison.OrdinalIgnoreCase) && File.Exists(file)
            ? Regex.Match(File.ReadAllText(file), @"[^@\x00-\x1f]+\.3dm").Value : file;
        string[] call = m.Groups[3].Value.Split(',');
        if (m.Success && call.Length > 1 && File.Exists(m.Groups[1].Value) && File.Exists(call[0]) && File.Exists(model)
            && Regex.IsMatch(File.ReadAllText(m.Groups[1].Value), @"(?im)^\s*Sub\s+" + m.Groups[2].Value + @"\b"))
        {
            if (m.Groups[2].Value == "OpenFile" && call[1] == "false")
            {
                File.WriteAllBytes(model, File.ReadAllBytes(model));
                File.SetLastWriteTime(model, DateTime.Now);
            }
            else if (m.Groups[2].Value == "NewWorksession")
                File.WriteAllText(call[1], "@" + model);
        }
        Thread.Sleep(60000);
    }
}
