/*
 * Plain holder for a frame: three axis vectors and an origin, unchecked.
 */
using Revit = Autodesk.Revit.DB;

namespace InterOpVALMEVIO
{
    /// <summary>
    /// 坐标系：三个轴向和原点
    /// </summary>
    public class Coordinate
    {
        public Revit.XYZ X;
        public Revit.XYZ Y;
        public Revit.XYZ Z;
        public Revit.XYZ Origin;
    }
}
