// Stand-in for Grasshopper's SDK: kernel enumerations and event argument types.
using System;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item = 0, list = 1, tree = 2 }
    [Flags]
    public enum GH_Exposure { hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, quinary = 32, senary = 64, septenary = 128, obscure = 65536 }
    public enum GH_ParameterSide { Input, Output }
    public enum GH_ParamKind { unknown, floating, input, output }
    public enum GH_GetterResult { cancel, success, accept }
    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }
    public enum GH_SolutionPhase { Blank, Collecting, Collected, Computing, Computed, Failed }
    public enum GH_ProcessStep { PreProcess, Process, PostProcess }
    public enum GH_ObjectEventType { NickName, NickNameAccepted, Description, Icon, IconDisplayMode, Sources, Selected, Enabled, Preview, PersistentData, DataMapping, DataMatching, Layout, Options, Custom }
    public enum GH_DocumentContext { None, Loaded, Unloaded, Open, Close, Lock, Unlock }

    public class GH_ObjectChangedEventArgs : EventArgs
    {
        public GH_ObjectChangedEventArgs(GH_ObjectEventType type) { Type = type; }
        public GH_ObjectEventType Type { get; }
    }

    public class GH_SolutionExpiredEventArgs : EventArgs
    {
        public GH_SolutionExpiredEventArgs(bool recompute) { Recompute = recompute; }
        public bool Recompute { get; }
    }

    public class GH_ParamServerEventArgs : EventArgs
    {
        public GH_ParamServerEventArgs(IGH_Param parameter, GH_ParameterSide side, int index, GH_ObjectChangedEventArgs original)
        {
            Parameter = parameter; ParameterSide = side; ParameterIndex = index; OriginalArguments = original;
        }
        public IGH_Param Parameter { get; }
        public GH_ParameterSide ParameterSide { get; }
        public int ParameterIndex { get; }
        public GH_ObjectChangedEventArgs OriginalArguments { get; }
    }

    public class GH_SolutionEventArgs : EventArgs
    {
        public GH_SolutionEventArgs(GH_Document document) { Document = document; }
        public GH_Document Document { get; }
    }

}
