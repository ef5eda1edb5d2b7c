/*
 * Converts one profile curve into XML under a given profile element. It resolves the curve's
 * Reference to its model curve element, checks that both the element and its GeometryCurve have
 * the expected type, and passes the geometry and the element id to the matching ParseCurve writer.
 * All five methods have this shape. Each returns without writing anything when either cast fails,
 * so a curve of another kind, or one whose Reference resolves to a different element type, is
 * dropped silently.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System.Xml;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseProfileCurve
    {
        public static void ProfileLine2Xml(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc, Curve curve, XmlElement eleProfile)
        {
            // The id written is the model element's id, found through curve.Reference. A Reference
            // that resolves to any other element type gives null here, and the method returns.
            ModelLine detailCurve = rvtDoc.GetElement(curve.Reference) as ModelLine;
            if (null == detailCurve)
                return;
            Autodesk.Revit.DB.Line line = detailCurve.GeometryCurve as Autodesk.Revit.DB.Line;
            if (null == line)
                return;

            // Passes null in the position where ParseProfileFamily.Parse passes the curve's sketch
            // plane id, so no sketch plane id is supplied on this path.
            ParseCurve.Line2Xml(xmlDoc, detailCurve.Id, line, eleProfile, null, false, null);
        }

        public static void ProfileArc2Xml(Autodesk.Revit.DB.Document rvtDoc, XmlDocument  xmlDoc, Curve curve, XmlElement eleProfile)
        {
            ModelArc detailCurve = rvtDoc.GetElement(curve.Reference) as ModelArc;
            if (null == detailCurve)
                return;
            Autodesk.Revit.DB.Arc arc = detailCurve.GeometryCurve as Autodesk.Revit.DB.Arc;
            if (null == arc)
                return;

            ParseCurve.Arc2Xml(xmlDoc, detailCurve.Id, arc, eleProfile, null, false, null);
        }

        public static void ProfileEllipse2Xml(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc, Curve curve, XmlElement eleProfile)
        {
            ModelEllipse detailCurve = rvtDoc.GetElement(curve.Reference) as ModelEllipse;
            if (null == detailCurve)
                return;
            Autodesk.Revit.DB.Ellipse ellipse = detailCurve.GeometryCurve as Autodesk.Revit.DB.Ellipse;
            if (null == ellipse)
                return;

            // The ellipse, NURBS and Hermite writers take fewer arguments than the line and arc
            // writers, but each still receives null in the sketch plane id position.
            ParseCurve.Ellipse2Xml(xmlDoc, detailCurve.Id, ellipse, eleProfile, null, null);
        }

        public static void ProfileNurbSpline2Xml(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc, Curve curve, XmlElement eleProfile)
        {
            ModelNurbSpline detailCurve = rvtDoc.GetElement(curve.Reference) as ModelNurbSpline;
            if (null == detailCurve)
                return;
            Autodesk.Revit.DB.NurbSpline nurbSpline = detailCurve.GeometryCurve as Autodesk.Revit.DB.NurbSpline;
            if (null == nurbSpline)
                return;

            ParseCurve.NurbSpline2Xml(xmlDoc, detailCurve.Id, nurbSpline, eleProfile, null);
        }

        public static void ProfileHermiteSpline2Xml(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc, Curve curve, XmlElement eleProfile)
        {
            ModelHermiteSpline detailCurve = rvtDoc.GetElement(curve.Reference) as ModelHermiteSpline;
            if (null == detailCurve)
                return;
            Autodesk.Revit.DB.HermiteSpline hermiteSpline = detailCurve.GeometryCurve as Autodesk.Revit.DB.HermiteSpline;
            if (null == hermiteSpline)
                return;

            ParseCurve.HermiteSpline2Xml(xmlDoc, detailCurve.Id, hermiteSpline, eleProfile, null);
        }

    }
}
