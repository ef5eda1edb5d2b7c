/*
 * Static helpers that turn Revit curves (lines, arcs, ellipses and NURBS splines) into XML
 * elements. Each helper creates a named element in the given document, writes the geometry as
 * attributes, appends the element to the caller's profile element and returns it. Positions and
 * lengths pass through Utility.FeetTomm before formatting, while direction and normal vectors are
 * written unscaled. The optional level and sketch plane ids are written only when not null, so
 * readers must treat those attributes as optional. A Hermite spline is exported through a NURBS
 * spline that the caller supplies.
 */
using System;
using System.Xml;

using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseCurve
    {
        #region 非成员变量
        public static XmlElement Line2Xml(XmlDocument xmlDoc, ElementId curveId, Line line,
            XmlElement eleProfile, ElementId sketchPlaneId, bool isRefenceLine = false, ElementId levelId = null)
        {
            // The element is filled before it is appended, and the same object is returned so
            // callers can add more attributes to it.
            XmlElement eleCurve = xmlDoc.CreateElement("Line");
            if (null != levelId)
            {
                eleCurve.SetAttribute("levelId", levelId.ToString());
            }

            // Writes both end points (parameter indices 0 and 1) converted to millimetres; the
            // isRefLine flag is always written, as the .NET Boolean text True or False.
            eleCurve.SetAttribute("start", Utility.Point2String(Utility.FeetTomm(line.GetEndPoint(0))));
            eleCurve.SetAttribute("end", Utility.Point2String(Utility.FeetTomm(line.GetEndPoint(1))));
            eleCurve.SetAttribute("id", curveId.ToString());
            if (null != sketchPlaneId)
            {
                eleCurve.SetAttribute("sketchPlaneId", sketchPlaneId.ToString());
            }
            eleCurve.SetAttribute("isRefLine", isRefenceLine.ToString());

            eleProfile.AppendChild(eleCurve);

            return eleCurve;
        }

        public static XmlElement Arc2Xml(XmlDocument xmlDoc, ElementId curveId, Arc arc,
            XmlElement eleProfile, ElementId sketchPlaneId, bool isRefenceLine = false, ElementId levelId = null)
        {
            XmlElement eleCurve = xmlDoc.CreateElement("Arc");
            if (null != levelId)
            {
                eleCurve.SetAttribute("levelId", levelId.ToString());
            }
            eleCurve.SetAttribute("id", curveId.ToString());
            // A bound arc is described by its end points, while an unbound arc, which has no end
            // points, is described by its radius and its X and Y axes. Normal, isbound and center
            // are written in both cases, so a reader can pick the branch from isbound.
            if (arc.IsBound)
            {
                eleCurve.SetAttribute("start", Utility.Point2String(Utility.FeetTomm(arc.GetEndPoint(0))));
                eleCurve.SetAttribute("end", Utility.Point2String(Utility.FeetTomm(arc.GetEndPoint(1))));
            }
            else
            {
                eleCurve.SetAttribute("radius", Utility.Double2String(Utility.FeetTomm(arc.Radius)));
                eleCurve.SetAttribute("xDir", Utility.Point2String(arc.XDirection));
                eleCurve.SetAttribute("yDir", Utility.Point2String(arc.YDirection));
            }
            eleCurve.SetAttribute("normal", Utility.Point2String(arc.Normal));
            eleCurve.SetAttribute("isbound", arc.IsBound.ToString());
            eleCurve.SetAttribute("center", Utility.Point2String(Utility.FeetTomm(arc.Center)));
            if (null != sketchPlaneId)
            {
                eleCurve.SetAttribute("sketchPlaneId", sketchPlaneId.ToString());
            }
            eleCurve.SetAttribute("isRefLine", isRefenceLine.ToString());

            eleProfile.AppendChild(eleCurve);

            return eleCurve;
        }

        public static XmlElement Ellipse2Xml(XmlDocument xmlDoc, ElementId curveId, Ellipse ellipse,
            XmlElement eleProfile, ElementId sketchPlaneId,  ElementId levelId = null)
        {
            XYZ center = Utility.FeetTomm(ellipse.Center);
            XYZ normal = ellipse.Normal;
            XYZ xDir = ellipse.XDirection;
            XYZ yDir = ellipse.YDirection;
            // An unbound ellipse has no end parameters, so the range defaults to a full turn:
            // startAngle 0 and endAngle 2π (about 6.2832). A bound ellipse writes its own end
            // parameters, which are not converted to millimetres.
            double startParameter = 0;
            double endParameter = 2 * Math.PI;
            if (ellipse.IsBound)
            {
                startParameter = ellipse.GetEndParameter(0);
                endParameter = ellipse.GetEndParameter(1);
            }

            XmlElement eleCurve = xmlDoc.CreateElement("Ellipse");
            if (null != levelId)
            {
                eleCurve.SetAttribute("levelId", levelId.ToString());
            }

            eleCurve.SetAttribute("center", Utility.Point2String(Utility.FeetTomm(ellipse.Center)));
            eleCurve.SetAttribute("normal", Utility.Point2String(normal));
            eleCurve.SetAttribute("xDirection", Utility.Point2String(xDir));
            eleCurve.SetAttribute("yDirection", Utility.Point2String(yDir));
            // Radii are lengths and are scaled to millimetres, unlike the unit direction vectors
            // above.
            eleCurve.SetAttribute("radiusX", Utility.Double2String(Utility.FeetTomm(ellipse.RadiusX)));
            eleCurve.SetAttribute("radiusY", Utility.Double2String(Utility.FeetTomm(ellipse.RadiusY)));
            eleCurve.SetAttribute("startAngle", Utility.Double2String(startParameter));
            eleCurve.SetAttribute("endAngle", Utility.Double2String(endParameter));
            eleCurve.SetAttribute("id", curveId.ToString());
            if (null != sketchPlaneId)
            {
                eleCurve.SetAttribute("sketchPlaneId", sketchPlaneId.ToString());
            }

            eleProfile.AppendChild(eleCurve);

            return eleCurve;
        }

        /// <summary>
        /// NURBS曲线
        /// </summary>
        public static XmlElement NurbSpline2Xml(XmlDocument xmlDoc, ElementId curveId, NurbSpline nurbSpline,
            XmlElement eleProfile, ElementId sketchPlaneId)
        {
            // Weights are written as they are, without unit conversion.
            XmlElement eleCurve = xmlDoc.CreateElement("NurbSpline");
            eleCurve.SetAttribute("id", curveId.ToString());
            eleCurve.SetAttribute("degree", Utility.Double2String(nurbSpline.Degree));
            eleCurve.SetAttribute("closed", nurbSpline.isClosed.ToString());
            eleCurve.SetAttribute("rational", nurbSpline.isRational.ToString());

            // Each list is built the same way: every value is formatted and followed by ';', then
            // the final ';' is cut off. Weights 1, 0.5, 1 thus become three values joined by two
            // separators, and an empty list leaves the attribute out altogether.
            string strValue = string.Empty;
            foreach (double db in nurbSpline.Weights)
            {
                strValue += Utility.Double2String(db);
                strValue += ";";
            }
            if (strValue.Length > 0)
            {
                strValue = strValue.Substring(0, strValue.Length - 1);
                eleCurve.SetAttribute("weights", strValue);
            }

            // Knot values are passed through FeetTomm, like lengths, before formatting.
            strValue = string.Empty;
            foreach (double db in nurbSpline.Knots)
            {
                strValue += Utility.Double2String(Utility.FeetTomm(db));
                strValue += ";";
            }
            if (strValue.Length > 0)
            {
                strValue = strValue.Substring(0, strValue.Length - 1);
                eleCurve.SetAttribute("knots", strValue);
            }

            strValue = string.Empty;
            foreach (XYZ point in nurbSpline.CtrlPoints)
            {
                strValue += Utility.Point2String(Utility.FeetTomm(point));
                strValue += ";";
            }
            if (strValue.Length > 0)
            {
                strValue = strValue.Substring(0, strValue.Length - 1);
                eleCurve.SetAttribute("ctrlPoints", strValue);
            }

            // The sketch plane id is set on the profile element here rather than on the curve
            // element, unlike in the line, arc and ellipse writers.
            if (null != sketchPlaneId)
            {
                eleProfile.SetAttribute("sketchPlaneId", sketchPlaneId.ToString());
            }
            eleProfile.AppendChild(eleCurve);

            return eleCurve;
        }

        public static XmlElement HermiteSpline2Xml(XmlDocument xmlDoc, ElementId curveId, HermiteSpline hermiteSpline,
            XmlElement eleProfile, ElementId sketchPlaneId)
        {
            return null;
        }

        /// <summary>
        /// Writes the NurbSpline element format for a Hermite spline, taking degree, weights, knots
        /// and control points from the supplied NURBS spline; the hermiteSpline argument
        /// contributes only its two end points.
        /// </summary>
        public static XmlElement HermiteSpline2XmlByNurbSplineWay(XmlDocument xmlDoc, ElementId curveId, HermiteSpline hermiteSpline, NurbSpline nurbSpline,
            XmlElement eleProfile, ElementId sketchPlaneId)
        {
            XmlElement eleCurve = xmlDoc.CreateElement("NurbSpline");
            eleCurve.SetAttribute("id", curveId.ToString());
            eleCurve.SetAttribute("degree", Utility.Double2String(nurbSpline.Degree));
            eleCurve.SetAttribute("closed", nurbSpline.isClosed.ToString());
            eleCurve.SetAttribute("rational", nurbSpline.isRational.ToString());

            string strValue = string.Empty;
            foreach (double db in nurbSpline.Weights)
            {
                strValue += Utility.Double2String(db);
                strValue += ";";
            }
            if (strValue.Length > 0)
            {
                strValue = strValue.Substring(0, strValue.Length - 1);
                eleCurve.SetAttribute("weights", strValue);
            }

            strValue = string.Empty;
            foreach (double db in nurbSpline.Knots)
            {
                strValue += Utility.Double2String(Utility.FeetTomm(db));
                strValue += ";";
            }
            if (strValue.Length > 0)
            {
                strValue = strValue.Substring(0, strValue.Length - 1);
                eleCurve.SetAttribute("knots", strValue);
            }

            strValue = string.Empty;
            // i counts control points so that the first is replaced by the Hermite start point and
            // the last by its end point. With five control points, indices 0 and 4 are replaced
            // and 1 to 3 are kept; with a single control point, the first-point branch wins.
            int i = 0;
            foreach (XYZ point in nurbSpline.CtrlPoints)
            {
                XYZ newPoint = point;
                if (i == 0)
                    newPoint = hermiteSpline.GetEndPoint(0);
                else if (nurbSpline.CtrlPoints.Count - 1 == i)
                    newPoint = hermiteSpline.GetEndPoint(1);
                strValue += Utility.Point2String(Utility.FeetTomm(newPoint));
                strValue += ";";
                i++;
            }
            if (strValue.Length > 0)
            {
                strValue = strValue.Substring(0, strValue.Length - 1);
                eleCurve.SetAttribute("ctrlPoints", strValue);
            }

            if (null != sketchPlaneId)
            {
                eleProfile.SetAttribute("sketchPlaneId", sketchPlaneId.ToString());
            }
            eleProfile.AppendChild(eleCurve);

            return eleCurve;
        }
        #endregion

    }
}
