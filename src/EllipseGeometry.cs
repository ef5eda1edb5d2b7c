/*
 * Parses one ellipse element into Revit values: the center and both radii are converted from
 * millimetres to feet, while the axis directions and angles are kept unconverted.
 */
using System;
using System.Xml;
using System.Globalization;
using Revit = Autodesk.Revit.DB;
using Autodesk.Revit.DB;//20150918
using Autodesk.Revit.DB.Architecture;

namespace InterOpVALMEVIO
{
    /// <summary>
    /// 保存和 VALMEVIO 中的 Ellipse 几何对应的坐标信息
    /// </summary>
    public class EllipseGeometry : CurveGeometry
    {
        public Revit.XYZ centerPt;
        public Revit.XYZ xDirection, yDirection;
        public double dRadiusX, dRadiusY, dStartAngle, dEndAngle;

        public EllipseGeometry(XmlNode curveNode)
            : base(curveNode)
        {
            if (curveNode == null) return;
            string sCenter = curveNode.Attributes["center"].Value;
            string sXDirection = curveNode.Attributes["xDirection"].Value;
            string sYDirection = curveNode.Attributes["yDirection"].Value;
            string sRadiusX = curveNode.Attributes["radiusX"].Value;
            string sRadiusY = curveNode.Attributes["radiusY"].Value;
            string sStartAngle = curveNode.Attributes["startAngle"].Value;
            string sEndAngle = curveNode.Attributes["endAngle"].Value;
            centerPt = Utility.mmToFeet(Utility.String2Point(sCenter));
            xDirection = Utility.String2Point(sXDirection);
            yDirection = Utility.String2Point(sYDirection);
            dRadiusX = Utility.mmToFeet(Double.Parse(sRadiusX, CultureInfo.InvariantCulture));
            dRadiusY = Utility.mmToFeet(Double.Parse(sRadiusY, CultureInfo.InvariantCulture));
            dStartAngle = Double.Parse(sStartAngle, CultureInfo.InvariantCulture);
            dEndAngle = Double.Parse(sEndAngle, CultureInfo.InvariantCulture);
            // Reversed angles are swapped so that dStartAngle is the smaller.
            if (dStartAngle > dEndAngle)
            {
                double dAngle = dStartAngle;
                dStartAngle = dEndAngle;
                dEndAngle = dAngle;
            }
            else if (Math.Abs(dStartAngle - dEndAngle) < 1E-6)
            {
                // Angles equal within 1e-6 mean a whole ellipse. Example: 1.0 and 1.0 become 0 and
                // 2π (about 6.2832); this test runs only when no swap happened.
                dStartAngle = 0f;
                dEndAngle = 2.0 * Math.PI;
            }
        }
    }
}
