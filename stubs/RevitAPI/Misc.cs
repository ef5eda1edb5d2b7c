// Stand-in for Revit's API (RevitAPI.dll / RevitAPIUI.dll): only what src/ calls; not Revit itself.
// src/ only names these namespaces in using directives; each needs one type to exist.
namespace Autodesk.Revit.DB.IFC { public partial class ExporterIFC { } }

namespace Autodesk.Revit.DB.Analysis { public partial class AnalysisDisplayStyle : Element { } }

namespace Autodesk.Revit.DB.Visual { public partial class Asset { } }

namespace Autodesk.Revit.DB.ExtensibleStorage { public partial class Schema { } }
