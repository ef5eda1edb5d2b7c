/*
 * Reads one NURBS curve from an XML node into Revit units: its end points, degree, closed and
 * rational flags, and the optional control point, weight and knot lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;
using Revit = Autodesk.Revit.DB;

namespace InterOpVALMEVIO
{
    /// <summary>
    /// 保存和 VALMEVIO 中的 Nurbs 几何对应的坐标信息
    /// </summary>
    public class NurbsGeometry : CurveGeometry
    {
        /// <summary>
        /// Points and knots are converted to feet; a list whose attribute is missing stays null.
        /// </summary>
        public Revit.XYZ startPt, endPt;
        public int Degree;
        public bool isClosed, isRational;
        public List<Revit.XYZ> CtrlPoints;
        public List<double> Weights, Knots;

        public NurbsGeometry(XmlNode curveNode)
            : base(curveNode)
        {
            // A null node leaves every field at its default: Degree 0, both flags false, and all
            // points and lists null.
            if (curveNode == null) return;
            startPt = Utility.mmToFeet(Utility.String2Point(curveNode.Attributes["start"].Value));
            endPt = Utility.mmToFeet(Utility.String2Point(curveNode.Attributes["end"].Value));
            // Parsed as a double and then truncated, so "3" and "3.0" give 3 and "2.9" gives 2; a
            // missing attribute throws NullReferenceException.
            Degree = (int)Double.Parse(curveNode.Attributes["degree"].Value, CultureInfo.InvariantCulture);
            isClosed = bool.Parse(curveNode.Attributes["closed"].Value);
            isRational = bool.Parse(curveNode.Attributes["rational"].Value);
            // 分号分隔的列表，格式与导出的 NurbSpline 相同
            XmlAttribute attr = curveNode.Attributes["ctrlPoints"];
            if (attr != null) CtrlPoints = attr.Value.Split(';').Select(s => Utility.mmToFeet(Utility.String2Point(s))).ToList();
            attr = curveNode.Attributes["weights"];
            // Weights stay unitless. A trailing ';' leaves an empty item, which Double.Parse
            // rejects with a FormatException.
            if (attr != null) Weights = attr.Value.Split(';').Select(s => Double.Parse(s, CultureInfo.InvariantCulture)).ToList();
            attr = curveNode.Attributes["knots"];
            if (attr != null) Knots = attr.Value.Split(';').Select(s => Utility.mmToFeet(Double.Parse(s, CultureInfo.InvariantCulture))).ToList();
        }
    }
}
