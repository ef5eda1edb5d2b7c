/*
 * Parses one arc or circle element of the exchange XML into Revit points and scalars, converting
 * lengths from millimetres to feet and keeping angles as given. The base constructor records the
 * element name and id first, then the angles are ordered so that dStartAngle is the smaller. A
 * span within 1e-6 of 2π marks a full circle, whose plane axes come from a SketchPlane node found
 * through the curve type. Any other span is read as an arc from its start, end and mid points.
 * Optional 3D points are read last for both kinds.
 */
using System;
using System.Xml;
using System.Globalization;
using Revit = Autodesk.Revit.DB;
using Autodesk.Revit.DB;//20150918
using Autodesk.Revit.DB.Architecture;//20150918
using Autodesk.Revit.DB.Structure;//20150917
using System.Windows.Forms;

namespace InterOpVALMEVIO
{
    /// <summary>
    /// 保存和 VALMEVIO 中的 Arc 几何对应的坐标信息
    /// </summary>
    public class ArcGeometry : CurveGeometry
    {
        /// <summary>
        /// startPt, endPt and midPt are set only on the arc path and stay null for a circle;
        /// centerPt is set for both.
        /// </summary>
        public Revit.XYZ startPt, endPt, midPt, centerPt;
        /// <summary>
        /// Once a node has been parsed, dStartAngle &lt;= dEndAngle holds because reversed input is
        /// swapped; dRadius is in feet.
        /// </summary>
        public double dStartAngle, dEndAngle, dRadius;// 角度是弧或者圆绕轴旋转的角度从k开始到k+1位置，小-大，3d里面转换为弧度
        /// <summary>
        /// Set only for a circle: BasisX/BasisY unless a sketch plane supplies its own vectors.
        /// These are directions, so they get no unit conversion. An arc leaves them null.
        /// </summary>
        public Revit.XYZ xvec, yvec;// 弧或者圆所在平面的x、y方向向量
        public bool isCircle;
        public double length;
        /// <summary>
        /// These stay null unless the node has a start3d attribute.
        /// </summary>
        public Revit.XYZ startPt3D, endPt3D, centerPt3D;

        /// <summary>
        /// 读取和 VALMEVIO 中的 Arc 几何对应的坐标信息
        /// </summary>
        /// <param name="curveNode"></param>
        /// <param name="curveType"></param>
        public ArcGeometry(XmlNode curveNode, CurveType curveType)
            : base(curveNode)
        {
            // A null node leaves every field at its default, just as the base constructor did.
            if (curveNode == null) return;
            string sStartAngle = curveNode.Attributes["startAngle"].Value;
            string sEndAngle = curveNode.Attributes["endAngle"].Value;
            string sCenter = curveNode.Attributes["center"].Value;
            string sRadius = curveNode.Attributes["radius"].Value;
            dStartAngle = Double.Parse(sStartAngle, CultureInfo.InvariantCulture);
            dEndAngle = Double.Parse(sEndAngle, CultureInfo.InvariantCulture);
            centerPt = Utility.mmToFeet(Utility.String2Point(sCenter));
            dRadius = Utility.mmToFeet(Double.Parse(sRadius, CultureInfo.InvariantCulture));
            // Example: startAngle 4.0 and endAngle 1.0 become 1.0 and 4.0, so the span test below
            // gives the same result in either order.
            if (dStartAngle > dEndAngle)
            {
                double dAngle = dStartAngle;
                dStartAngle = dEndAngle;
                dEndAngle = dAngle;
            }

            // Example: 0 and 6.2831853 differ from 2π by less than 1e-6, so the element is a
            // circle; 0 and 3.1416 gives an arc.
            if (Math.Abs(Math.Abs(dEndAngle - dStartAngle) - 2.0 * Math.PI) < 1e-6)
            {
                isCircle = true;
                xvec = Revit.XYZ.BasisX;
                yvec = Revit.XYZ.BasisY;
                string sketchPlaneId = string.Empty;
                // Curves with enum value 0 and revolution profiles read sketchPlaneId from the
                // grandparent node; sweep and swept-blend profiles keep the default axes.
                if ((int)curveType == 0 || CurveType.RevolutionProfileCurve == curveType)//拉伸和放样共用sketchPlane
                {
                    sketchPlaneId = curveNode.ParentNode.ParentNode.Attributes["sketchPlaneId"].Value;
                }
                else if (CurveType.SweepProfileCurve == curveType)
                {
                    sketchPlaneId = string.Empty;
                }
                else if (CurveType.SweptBlendProfileCurve == curveType)
                {
                    sketchPlaneId = string.Empty;
                }
                else if (CurveType.SweepPathCurve == curveType)
                {
                    sketchPlaneId = curveNode.ParentNode.ParentNode.Attributes["pathSketchPlaneId"].Value;
                    // A negative path sketch plane id means none and leaves the default axes; a
                    // non-numeric value makes long.Parse throw.
                    if (long.Parse(sketchPlaneId) < 0)
                    {
                        sketchPlaneId = string.Empty;
                    }
                }
                else if (CurveType.BlendProfileCurve == curveType)
                {
                    // Blend profiles carry the id one level up, on the direct parent.
                    sketchPlaneId = curveNode.ParentNode.Attributes["sketchPlaneId"].Value;
                }

                if (string.Empty != sketchPlaneId)
                {
                    // The id is placed unquoted in the XPath predicate, so it matches as a number;
                    // a missing SketchPlane makes the attribute reads below throw.
                    XmlNode node = curveNode.OwnerDocument.SelectSingleNode("//InterOpToRevit/SketchPlanes/SketchPlane[@id=" + sketchPlaneId + "]");
                    string sxvec = node.Attributes["xvec"].Value;
                    string syvec = node.Attributes["yvec"].Value;
                    xvec = Utility.String2Point(sxvec);
                    yvec = Utility.String2Point(syvec);
                }
            }
            else
            {
                isCircle = false;
                // Arcs need start, end and midPoint attributes; a missing one throws on .Value.
                string sStartPt = curveNode.Attributes["start"].Value;
                string sEndPt = curveNode.Attributes["end"].Value;
                string sMidPt = curveNode.Attributes["midPoint"].Value;
                startPt = Utility.mmToFeet(Utility.String2Point(sStartPt));
                endPt = Utility.mmToFeet(Utility.String2Point(sEndPt));
                midPt = Utility.mmToFeet(Utility.String2Point(sMidPt));
            }

            // Only start3d is tested; when it is present, end3d and center3d must also exist.
            if (curveNode.Attributes["start3d"] != null)
            {
                startPt3D = Utility.mmToFeet(Utility.String2Point(curveNode.Attributes["start3d"].Value));
                endPt3D = Utility.mmToFeet(Utility.String2Point(curveNode.Attributes["end3d"].Value));
                centerPt3D = Utility.mmToFeet(Utility.String2Point(curveNode.Attributes["center3d"].Value));
            }
        }
    }
}
