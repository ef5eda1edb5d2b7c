/*
 * The base class records a curve element's XML name and optional numeric id. LineGeometry adds the
 * curve's two endpoints, converted from millimetres to feet, plus optional 3D endpoints.
 */
using System.Xml;
using Revit = Autodesk.Revit.DB;
using Autodesk.Revit.DB;//20150918
using System.Windows.Forms;


namespace InterOpVALMEVIO
{
    /// <summary>
    /// 保存和 VALMEVIO 中的曲线对应的坐标信息
    /// </summary>
    public class CurveGeometry
    {
        public string name;
        public long curveId;
        public CurveGeometry(XmlNode curveNode)
        {
            if (curveNode == null) return;
            name = curveNode.Name;
            // Without an id attribute curveId stays 0; a non-numeric id makes long.Parse throw.
            if (curveNode.Attributes["id"] != null) curveId = long.Parse(curveNode.Attributes["id"].Value);
        }
    }
    /// <summary>
    /// 保存和 VALMEVIO 中的 Line 几何对应的坐标信息
    /// </summary>
    public class LineGeometry : CurveGeometry
    {
        public Revit.XYZ startPt, endPt;
        public Revit.XYZ startPt3D, endPt3D;

        public LineGeometry(XmlNode curveNode)
            : base(curveNode)
        {
            if (curveNode == null) return;
            string sStartPt = curveNode.Attributes["start"].Value;
            string sEndPt = curveNode.Attributes["end"].Value;
            startPt = Utility.mmToFeet(Utility.String2Point(sStartPt));
            endPt = Utility.mmToFeet(Utility.String2Point(sEndPt));
            // Only start3d is tested: when it is present, end3d must be too, and when it is absent
            // both 3D points stay null.
            if (curveNode.Attributes["start3d"] != null)
            {
                startPt3D = Utility.mmToFeet(Utility.String2Point(curveNode.Attributes["start3d"].Value));
                endPt3D = Utility.mmToFeet(Utility.String2Point(curveNode.Attributes["end3d"].Value));
            }
        }
    }
}
