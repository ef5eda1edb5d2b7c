/*
 * Creates reference lines in a family document from RefLines XML nodes and registers each XML id
 * in DataHelper's CurveId map, which the path and profile code also use to find existing curves.
 * Create resolves the node's locked sketch plane, draws a Line, Arc or Circle as a model curve on
 * it, turns it into a reference line and sets its reference strength. For elbow component
 * templates, CreateElbowComponentReferenceLine instead maps named nodes to fixed element ids.
 * Because Create skips ids already in CurveId, running it first leaves those nodes alone.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using RFA = Autodesk.Revit.DB.Architecture;

namespace InterOpVALMEVIO.CreateFamily
{
    public class CreateReferenceLine
    {
        /// <summary>
        /// These fields are set once by the constructor. The application is used to build planes,
        /// and the document receives every new element.
        /// </summary>
        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public CreateReferenceLine(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// Returns false only when the id is already registered or the sketch plane cannot be
        /// resolved. An unknown curve name creates nothing, and a caught exception is shown; both
        /// still return true. XML points are converted with Utility.mmToFeet before use.
        /// </summary>
        public bool Create(XmlNode refLineNode)
        {
            try
            {
                string sId = refLineNode.Attributes["id"].Value;
                long refLineId = long.Parse(sId);
                if (DataHelper.GetInstance().CurveId.ContainsKey(refLineId))
                {
                    return false;
                }

                // Any unrecognised type string gives 0, the same value as RPRT_NO_REFERENCE.
                int lineType = GetReferenceLineType(refLineNode.Attributes["refPlaneProjectType"].Value);
                XmlAttribute lockedPlaneId = refLineNode.Attributes["lockedPlaneId"];
                long sketchPlaneId = long.Parse(lockedPlaneId.Value);

                // Converting the locked plane registers it in SketchPlaneId, which the lookup
                // below depends on.
                CreateSketchPlane.ConvertOneSketchPlane(m_rvtApp, m_rvtDoc, m_xmlDoc, sketchPlaneId, refLineId);
                Autodesk.Revit.DB.SketchPlane sp = null;
                if (DataHelper.GetInstance().SketchPlaneId.ContainsKey(sketchPlaneId))
                {
                    Autodesk.Revit.DB.ElementId elementId = DataHelper.GetInstance().SketchPlaneId[sketchPlaneId];
                    sp = m_rvtDoc.GetElement(elementId) as Autodesk.Revit.DB.SketchPlane;
                }

                if (null == sp)
                {
                    return false;
                }

                XmlNode curveNode = refLineNode.FirstChild;
                switch (curveNode.Name)
                {
                    case "Line":
                        XYZ startXYZ = Utility.mmToFeet(Utility.String2Point(curveNode.Attributes["start"].Value));
                        XYZ endXYZ = Utility.mmToFeet(Utility.String2Point(curveNode.Attributes["end"].Value));
                        Autodesk.Revit.DB.Line line = Autodesk.Revit.DB.Line.CreateBound(startXYZ, endXYZ);
                        Autodesk.Revit.DB.ModelLine modelLine = m_rvtDoc.FamilyCreate.NewModelCurve(line, sp) as Autodesk.Revit.DB.ModelLine;
                        modelLine.ChangeToReferenceLine();

                        Utility.SetParameter(modelLine.Parameters, BuiltInParameter.REFERENCE_LINE_IS_REFERENCE, lineType);
                        DataHelper.GetInstance().CurveId.Add(refLineId, modelLine.Id);
                        break;
                    case "Arc":
                        XYZ arcStartXYZ = Utility.mmToFeet(Utility.String2Point(curveNode.Attributes["start"].Value));
                        XYZ arcEndXYZ = Utility.mmToFeet(Utility.String2Point(curveNode.Attributes["end"].Value));
                        XYZ midPoint = Utility.mmToFeet(Utility.String2Point(curveNode.Attributes["midPoint"].Value));
                        // The start and end points bound the arc, and midPoint fixes which way it
                        // bends.
                        Autodesk.Revit.DB.Arc arcCurve = Autodesk.Revit.DB.Arc.Create(arcStartXYZ, arcEndXYZ, midPoint);
                        Autodesk.Revit.DB.ModelArc modelArc = m_rvtDoc.FamilyCreate.NewModelCurve(arcCurve, sp) as Autodesk.Revit.DB.ModelArc;
                        modelArc.ChangeToReferenceLine();

                        Utility.SetParameter(modelArc.Parameters, BuiltInParameter.REFERENCE_LINE_IS_REFERENCE, lineType);
                        DataHelper.GetInstance().CurveId.Add(refLineId, modelArc.Id);
                        break;
                    case "Circle":
                        XYZ circleCenter = Utility.mmToFeet(Utility.String2Point(curveNode.Attributes["center"].Value));
                        // The normal is a direction, so unlike the points it is not passed through
                        // mmToFeet.
                        XYZ circleNormal = Utility.String2Point(curveNode.Attributes["normal"].Value);
                        // The radius attribute is scaled with mmToFeet and used as the radius of a
                        // full 0 to 2π arc on a plane through the centre.
                        double circleDiameter = Utility.mmToFeet(double.Parse(curveNode.Attributes["radius"].Value, CultureInfo.InvariantCulture));

                        Autodesk.Revit.DB.Plane plane = Utility.NewPlane(m_rvtApp, circleNormal, circleCenter);
                        Autodesk.Revit.DB.Arc circle = Autodesk.Revit.DB.Arc.Create(plane, circleDiameter, 0, 2 * Math.PI);
                        Autodesk.Revit.DB.ModelArc modelCircle = m_rvtDoc.FamilyCreate.NewModelCurve(circle, sp) as Autodesk.Revit.DB.ModelArc;
                        modelCircle.ChangeToReferenceLine();

                        Utility.SetParameter(modelCircle.Parameters, BuiltInParameter.REFERENCE_LINE_IS_REFERENCE, lineType);
                        DataHelper.GetInstance().CurveId.Add(refLineId, modelCircle.Id);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }

            return true;
        }

        /// <summary>
        /// Runs only for the MEPElbowComponent template type and only when both documents are
        /// present. It creates no elements. For each RefLines child with a name attribute, the
        /// names 01 to 05 register the node's id against a fixed element id in the document; other
        /// names and unnamed children are skipped.
        /// </summary>
        public bool CreateElbowComponentReferenceLine()
        {
            if (MEPTemplateType.MEPElbowComponent != DataHelper.GetInstance().FamilyContentPartType)
            {
                return false;
            }

            if (null == m_rvtDoc || null == m_xmlDoc)
            {
                return false;
            }

            try
            {
                Utility.IncreaseIndent();

                XmlNode refLineNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/RefLines");
                if (null == refLineNode)
                {
                    return false;
                }

                foreach (XmlNode childNode in refLineNode.ChildNodes)
                {
                    if (null == childNode.Attributes["name"])
                    {
                        continue;
                    }

                    string sId = childNode.Attributes["id"].Value;
                    switch (childNode.Attributes["name"].Value)
                    {
                        case "01":
                            // A duplicate id makes Add throw. The catch shows the error and ends
                            // the loop, and the method still returns true.
                            DataHelper.GetInstance().CurveId.Add(long.Parse(sId), new ElementId(2458));
                            break;
                        case "02":
                            DataHelper.GetInstance().CurveId.Add(long.Parse(sId), new ElementId(2198));
                            break;
                        case "03":
                            DataHelper.GetInstance().CurveId.Add(long.Parse(sId), new ElementId(2202));
                            break;
                        case "04":
                            DataHelper.GetInstance().CurveId.Add(long.Parse(sId), new ElementId(2208));
                            break;
                        case "05":
                            DataHelper.GetInstance().CurveId.Add(long.Parse(sId), new ElementId(2205));
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }
            finally
            {
                Utility.DecreaseIndent();
            }

            return true;
        }

        /// <summary>
        /// Maps the XML projection type to the integer written into REFERENCE_LINE_IS_REFERENCE.
        /// RPRT_WEAK_REFERENCE gives 1, RPRT_STRONG_REFERENCE gives 2, and RPRT_NO_REFERENCE or any
        /// other string gives 0.
        /// </summary>
        private int GetReferenceLineType(string sRefPlaneProjectType)
        {
            int lineType = 0;
            switch (sRefPlaneProjectType)
            {
                case "RPRT_NO_REFERENCE":
                    lineType = 0;
                    break;
                case "RPRT_WEAK_REFERENCE":
                    lineType = 1;
                    break;
                case "RPRT_STRONG_REFERENCE":
                    lineType = 2;
                    break;
            }

            return lineType;
        }
    }
}
