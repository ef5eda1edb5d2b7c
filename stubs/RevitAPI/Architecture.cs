// Stand-in for Revit's API (RevitAPI.dll / RevitAPIUI.dll): only what src/ calls; not Revit itself.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Architecture
{
    public partial class Railing : Element { }

    public partial class ContinuousRail : Element { }

    public partial class TopographySurface : Element
    {
        readonly List<XYZ> points = new List<XYZ>();
        public static TopographySurface Create(Document document, IList<XYZ> points)
        {
            var s = new TopographySurface();
            s.points.AddRange(points);
            return document.Add(s);
        }
        public IList<XYZ> GetBoundaryPoints() { return new List<XYZ>(points); }
    }
}
