// Stand-in for Revit's API (RevitAPI.dll / RevitAPIUI.dll): only what src/ calls; not Revit itself.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Architecture
{
    public partial class Railing : Element { }

    public partial class ContinuousRail : Element { }

    public partial class TopographySurface : Element
    {
        // Nothing in src/ makes a topography surface, so it has no boundary points.
        public IList<XYZ> GetBoundaryPoints() { return new List<XYZ>(); }
    }
}
