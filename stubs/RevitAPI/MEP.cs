// Stand-in for Revit's API (RevitAPI.dll / RevitAPIUI.dll): only what src/ calls; not Revit itself.
namespace Autodesk.Revit.DB.Mechanical
{
    public enum DuctSystemType { UndefinedSystemType, SupplyAir, ReturnAir, ExhaustAir, Fitting }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public enum PipeSystemType { UndefinedSystemType, Fitting }
}

namespace Autodesk.Revit.DB.Electrical
{
    public enum ElectricalSystemType { UndefinedSystemType, PowerCircuit, SwitchSystem, FireAlarm }
}
