/*
 * Converts XML profile curve nodes into Revit curves, and later links each resulting sketch curve
 * back to the XML curve it came from. Both ConvertProfileCurve overloads walk a run of sibling
 * nodes. Each converted node adds a Revit line, arc, ellipse or NURBS curve to the caller's
 * CurveArray and its parsed CurveGeometry to lsCurveGeometry, so within one call the two grow in
 * step. After Revit has built the sketch, GetSketchCurveMap matches each sketch curve against that
 * list through IsCurveEqual. It records the pairing in the shared DataHelper CurveId map. All
 * matching uses a fixed 1e-06 tolerance in Revit internal units.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System;

namespace InterOpVALMEVIO.CreateFamily
{
    public class CreateProfileCurve
    {
        /// <summary>
        /// Converts curveNode and all its following siblings, appending to both lists in place. It
        /// returns false only for a NURBS of degree below 3, leaving curves already appended in the
        /// array. A line under 0.75 mm is dropped, and its start point is handed to the next line
        /// or open arc so the loop stays joined. Example: a 0.5 mm line P0-P1 followed by P1-P2
        /// yields a single line P0-P2.
        /// </summary>
        public static bool ConvertProfileCurve(XmlNode curveNode, CurveType curveType, ref CurveArray curveArray, ref List<CurveGeometry> lsCurveGeometry)
        {
            // isDashed marks a dropped short line whose gap the next curve must absorb; preEndPt
            // holds the point where that curve should start.
            bool isDashed = false;
            XYZ preEndPt = new XYZ(0, 0, 0);
            // Index where this call's entries begin in lsCurveGeometry, since the list may already
            // hold entries from earlier calls.
            int iFirstGeometry = lsCurveGeometry.Count;
            while (curveNode != null)
            {
                string name = curveNode.Name;

                if (name == "Line")
                {
                    LineGeometry lineGeometry = new LineGeometry(curveNode);
                    if (isDashed)
                    {
                        // Pulls this line's start back to where the dropped line began.
                        lineGeometry.startPt = preEndPt;
                        isDashed = false;
                    }
                    if (Utility.FeetTomm(lineGeometry.startPt.DistanceTo(lineGeometry.endPt)) <= 0.75)//短曲线线段跳过不进行转化，导致族生成失败
                    {
                        isDashed = true;
                        // This start may already be a point carried from an earlier dropped line,
                        // so a chain of short lines collapses onto the first one's start.
                        preEndPt = lineGeometry.startPt;
                        curveNode = curveNode.NextSibling;
                        continue;
                    }

                    // A line reaching this point is longer than 0.75 mm, measured after any
                    // stretch.
                    Line newLine = Line.CreateBound(lineGeometry.startPt, lineGeometry.endPt);
                    curveArray.Append(newLine);

                    lsCurveGeometry.Add(lineGeometry);
                }
                else if (name == "Arc")
                {
                    ArcGeometry arcGeometry = new ArcGeometry(curveNode, curveType);
                    // A sweep within 1e-06 of 2π is a full circle whose start and end coincide, so
                    // it is built from center, radius, start angle and the two axis vectors
                    // instead of three points.
                    if (Math.Abs(Math.Abs(arcGeometry.dEndAngle - arcGeometry.dStartAngle) - 2 * Math.PI) < 0.000001)
                    {
                        Arc newArc = Arc.Create(arcGeometry.centerPt, arcGeometry.dRadius, arcGeometry.dStartAngle, arcGeometry.dStartAngle + 2 * Math.PI, arcGeometry.xvec, arcGeometry.yvec);
                        curveArray.Append(newArc);
                    }
                    else
                    {
                        // An open arc takes over a pending gap the same way a line does, then is
                        // built through its start, end and mid points.
                        if (isDashed)
                        {
                            arcGeometry.startPt = preEndPt;
                            isDashed = false;
                        }

                        Arc newArc = Arc.Create(arcGeometry.startPt, arcGeometry.endPt, arcGeometry.midPt);
                        curveArray.Append(newArc);
                    }

                    // Both arc branches record the geometry, so full circles can also be mapped
                    // later.
                    lsCurveGeometry.Add(arcGeometry);
                }
                else if (name == "Ellipse")
                {
                    EllipseGeometry ellipseGeometry = new EllipseGeometry(curveNode);

                    Curve curve = Utility.CreateEllipse(ellipseGeometry.centerPt,
                                                           ellipseGeometry.dRadiusX,
                                                           ellipseGeometry.dRadiusY,
                                                           ellipseGeometry.xDirection,
                                                           ellipseGeometry.yDirection,
                                                           ellipseGeometry.dStartAngle,
                                                           ellipseGeometry.dEndAngle);

                    curveArray.Append(curve);

                    lsCurveGeometry.Add(ellipseGeometry);
                    // An ellipse clears a pending gap without moving its own start.
                    isDashed = false;
                }
                else if (name == "Nurbs")
                {
                    NurbsGeometry nurbsCurve = new NurbsGeometry(curveNode);
                    isDashed = false;

                    if (nurbsCurve.Degree < 3)
                    {
                        // Logs an error naming the id attribute of the curve node's grandparent,
                        // then stops the whole conversion.
                        string sOut = string.Format(VALMEVIO_TR("Error: 体{0}中, NurbSpline曲线的Degree小于3，无法正确转换。"), curveNode.ParentNode.ParentNode.Attributes["id"].Value);
                        Utility.WriteToLog(sOut);
                        return false;
                    }

                    // If control points, weights or knots are missing, the node adds nothing to
                    // either list.
                    if (nurbsCurve.CtrlPoints != null && nurbsCurve.Weights != null && nurbsCurve.Knots != null)
                    {

                        var curve = Utility.CreateNurbs(nurbsCurve.CtrlPoints, nurbsCurve.Weights, nurbsCurve.Knots, nurbsCurve.Degree, nurbsCurve.isClosed, nurbsCurve.isRational);
                        // If the built curve does not start at the parsed start point, it is
                        // reversed so its direction follows the XML.
                        if (curve.GetEndPoint(0).DistanceTo(nurbsCurve.startPt) > 1e-06)
                        {
                            curve = Utility.CreateReversed(curve);
                        }
                        curveArray.Append(curve);

                        lsCurveGeometry.Add(nurbsCurve);
                    }

                }
                curveNode = curveNode.NextSibling;
            }
            // A short line at the end of the profile has no later curve to take its gap, so the
            // first line of this profile is stretched back to its start instead.
            LineGeometry firstLine = lsCurveGeometry.Count > iFirstGeometry ? lsCurveGeometry[iFirstGeometry] as LineGeometry : null;
            // Runs only when the loop ended with a gap still pending, and only if this call's
            // first entry is a line and the array's first curve is a Line; curveArray[0] is then
            // rebuilt from the stretched points.
            if (isDashed && firstLine != null && curveArray.Size > 0 && curveArray[0] is Line)
            {
                firstLine.startPt = preEndPt;
                curveArray[0] = Line.CreateBound(firstLine.startPt, firstLine.endPt);
            }
            return true;
        }
        /// <summary>
        /// Same conversion with no gap bridging: a short line returns false at once, and earlier
        /// curves stay appended. elevation is reset to 0, then holds the Z of the last converted
        /// curve's start point, or of an ellipse's center. A full circle leaves elevation
        /// unchanged.
        /// </summary>
        public static bool ConvertProfileCurve(XmlNode curveNode, CurveType curveType, ref double elevation, ref CurveArray curveArray, ref List<CurveGeometry> lsCurveGeometry)
        {
            elevation = 0;
            while (curveNode != null)
            {
                string name = curveNode.Name;

                if (name == "Line")
                {
                    LineGeometry lineGeometry = new LineGeometry(curveNode);
                    //短曲线线段跳过不进行转化，导致族被分割后，原本对齐的两条短线变成了3条长线（连接线不转化），从而导致族生成失败。
                    if (Utility.FeetTomm(lineGeometry.startPt.DistanceTo(lineGeometry.endPt)) <= 0.75)
                    {
                        return false;
                    }

                    Line newLine = Line.CreateBound(lineGeometry.startPt, lineGeometry.endPt);
                    curveArray.Append(newLine);

                    lsCurveGeometry.Add(lineGeometry);

                    elevation = lineGeometry.startPt.Z;
                }
                else if (name == "Arc")
                {
                    ArcGeometry arcGeometry = new ArcGeometry(curveNode, curveType);
                    if (Math.Abs(Math.Abs(arcGeometry.dEndAngle - arcGeometry.dStartAngle) - 2 * Math.PI) < 0.000001)
                    {
                        Arc newArc = Arc.Create(arcGeometry.centerPt, arcGeometry.dRadius, arcGeometry.dStartAngle, arcGeometry.dStartAngle + 2 * Math.PI, arcGeometry.xvec, arcGeometry.yvec);
                        curveArray.Append(newArc);
                    }
                    else
                    {
                        // No pending-gap handling here; the arc goes straight through its three
                        // points.
                        Arc newArc = Arc.Create(arcGeometry.startPt, arcGeometry.endPt, arcGeometry.midPt);
                        curveArray.Append(newArc);
                        elevation = arcGeometry.startPt.Z;
                    }

                    lsCurveGeometry.Add(arcGeometry);
                }
                else if (name == "Ellipse")
                {
                    EllipseGeometry ellipseGeometry = new EllipseGeometry(curveNode);

                    Curve curve = Utility.CreateEllipse(ellipseGeometry.centerPt,
                                                           ellipseGeometry.dRadiusX,
                                                           ellipseGeometry.dRadiusY,
                                                           ellipseGeometry.xDirection,
                                                           ellipseGeometry.yDirection,
                                                           ellipseGeometry.dStartAngle,
                                                           ellipseGeometry.dEndAngle);

                    curveArray.Append(curve);

                    lsCurveGeometry.Add(ellipseGeometry);

                    // An ellipse has no parsed start point here, so its center supplies the
                    // elevation.
                    elevation = ellipseGeometry.centerPt.Z;
                }
                else if (name == "Nurbs")
                {
                    NurbsGeometry nurbsCurve = new NurbsGeometry(curveNode);

                    if (nurbsCurve.Degree < 3)
                    {
                        string sOut = string.Format(VALMEVIO_TR("Error: 体{0}中, NurbSpline曲线的Degree小于3，无法正确转换。"), curveNode.ParentNode.ParentNode.Attributes["id"].Value);
                        Utility.WriteToLog(sOut);
                        return false;
                    }

                    if (nurbsCurve.CtrlPoints != null && nurbsCurve.Weights != null && nurbsCurve.Knots != null)
                    {

                        var curve = Utility.CreateNurbs(nurbsCurve.CtrlPoints, nurbsCurve.Weights, nurbsCurve.Knots, nurbsCurve.Degree, nurbsCurve.isClosed, nurbsCurve.isRational);
                        if (curve.GetEndPoint(0).DistanceTo(nurbsCurve.startPt) > 1e-06)
                        {
                            curve = Utility.CreateReversed(curve);
                        }
                        curveArray.Append(curve);

                        lsCurveGeometry.Add(nurbsCurve);

                        elevation = nurbsCurve.startPt.Z;
                    }
                }

                curveNode = curveNode.NextSibling;
            }

            return true;
        }

        /// <summary>
        /// Maps each curve of each CurveArray the enumerator yields; other item types are skipped,
        /// and a null enumerator does nothing.
        /// </summary>
        public static void GetSketchCurveMap(Document rvtDoc, IEnumerator itrProfile, List<CurveGeometry> lsCurveGeometry)
        {
            if (itrProfile == null) return;
            while (itrProfile.MoveNext())
            {
                CurveArray curves = itrProfile.Current as CurveArray;
                if (curves == null)
                {
                    continue;
                }
                IEnumerator itrCurve = curves.GetEnumerator();
                while (itrCurve.MoveNext())
                {
                    Curve curve = itrCurve.Current as Curve;
                    GetSketchCurveMap(rvtDoc, curve, lsCurveGeometry);
                }
            }
        }
        /// <summary>
        /// Maps a model curve through its GeometryCurve; a null model curve or null geometry is
        /// ignored.
        /// </summary>
        public static void GetSketchCurveMap(Document rvtDoc, ModelCurve modelCurve, List<CurveGeometry> lsCurveGeometry)
        {
            if (modelCurve == null) return;
            Curve curve = modelCurve.GeometryCurve;
            if (null == curve) return;
            GetSketchCurveMap(rvtDoc, curve, lsCurveGeometry);
        }
        /// <summary>
        /// Stores the curveId of the first list entry equal to curve, paired with the element
        /// curve.Reference resolves to. An id already in the map keeps its first element, and a
        /// curve with no match adds nothing.
        /// </summary>
        public static void GetSketchCurveMap(Document rvtDoc, Curve curve, List<CurveGeometry> lsCurveGeometry)
        {
            if (null == curve) return;
            for (int i = 0; i < lsCurveGeometry.Count; i++)
            {
                if (IsCurveEqual(curve, lsCurveGeometry[i]))
                {
                    // curve.Reference must resolve to an element in rvtDoc, because its Id is read
                    // directly.
                    ElementId id = rvtDoc.GetElement(curve.Reference).Id;
                    //对动作库导出的模型文件转换稍微复杂的模型时转出的族报错，调试发现是由于回退导致映射表的长度小于线段数目，因此创建回退族后，需要将之前的映射关系去退ing
                    if (!DataHelper.GetInstance().CurveId.ContainsKey(lsCurveGeometry[i].curveId))
                    {
                        DataHelper.GetInstance().CurveId.Add(lsCurveGeometry[i].curveId, id);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Dispatches on the pair of runtime types; a Revit curve is compared only with the
        /// matching geometry kind, and any other pairing is unequal.
        /// </summary>
        public static bool IsCurveEqual(Curve curve1, CurveGeometry curve2)
        {
            Line line1 = curve1 as Line;
            Arc arc1 = curve1 as Arc;
            Ellipse ellipse1 = curve1 as Ellipse;
            NurbSpline nurbSpline1 = curve1 as NurbSpline;

            LineGeometry line2 = curve2 as LineGeometry;
            ArcGeometry arc2 = curve2 as ArcGeometry;
            EllipseGeometry ellipse2 = curve2 as EllipseGeometry;
            NurbsGeometry nurbSpline2 = curve2 as NurbsGeometry;
            if (line1 != null && line2 != null)
            {
                return IsLineEqual(line1, line2);
            }
            else if (arc1 != null && arc2 != null)
            {
                return IsArcEqual(arc1, arc2);
            }
            else if (ellipse1 != null && ellipse2 != null)
            {
                return IsEllipseEqual(ellipse1, ellipse2);
            }
            else if (nurbSpline1 != null && nurbSpline2 != null)
            {
                return IsNurbSplineEqual(nurbSpline1, nurbSpline2);
            }
            return false;
        }

        /// <summary>
        /// Endpoints may match in either order, so a line drawn the other way still counts as
        /// equal.
        /// </summary>
        private static bool IsLineEqual(Line line1, LineGeometry line2)
        {
            XYZ ep11 = line1.GetEndPoint(0);
            XYZ ep12 = line1.GetEndPoint(1);
            XYZ ep21 = line2.startPt;
            XYZ ep22 = line2.endPt;
            // When startPt3D is set, endPt3D replaces endPt as well.
            if (line2.startPt3D != null)
            {
                ep21 = line2.startPt3D;
                ep22 = line2.endPt3D;
            }
            if ((ep11.DistanceTo(ep21) < 1e-06 && ep12.DistanceTo(ep22) < 1e-06)
                || (ep11.DistanceTo(ep22) < 1e-06 && ep12.DistanceTo(ep21) < 1e-06))
            {
                return true;
            }

            return false;
        }
        private static bool IsArcEqual(Arc arc1, ArcGeometry arc2)
        {
            // A full circle has no distinct endpoints, so only center and radius are compared.
            if (arc2.isCircle)
            {
                XYZ centerPt1 = arc1.Center;
                XYZ centerPt2 = arc2.centerPt;
                double dRadius1 = arc1.Radius;
                double dRadius2 = arc2.dRadius;
                if (arc2.centerPt3D != null)
                {
                    centerPt2 = arc2.centerPt3D;
                }
                if (centerPt1.DistanceTo(centerPt2) < 1e-06 && Math.Abs(dRadius1 - dRadius2) < 1e-06)
                {
                    return true;
                }
            }
            else
            {
                XYZ ep11 = arc1.GetEndPoint(0);
                XYZ ep12 = arc1.GetEndPoint(1);
                XYZ ep21 = arc2.startPt;
                XYZ ep22 = arc2.endPt;
                XYZ centerPt1 = arc1.Center;
                XYZ centerPt2 = arc2.centerPt;
                double dRadius1 = arc1.Radius;
                double dRadius2 = arc2.dRadius;
                // startPt3D decides for all three values: when it is set, endPt3D and centerPt3D
                // are used too.
                if (arc2.startPt3D != null)
                {
                    ep21 = arc2.startPt3D;
                    ep22 = arc2.endPt3D;
                    centerPt2 = arc2.centerPt3D;
                }
                if ((ep11.DistanceTo(ep21) < 1e-06 && ep12.DistanceTo(ep22) < 1e-06)
                    || (ep11.DistanceTo(ep22) < 1e-06 && ep12.DistanceTo(ep21) < 1e-06))
                {
                    if (centerPt1.DistanceTo(centerPt2) < 1e-06 && Math.Abs(dRadius1 - dRadius2) < 1e-06)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Center, both axis directions and both radii must each agree within 1e-06; start and end
        /// angles are not compared.
        /// </summary>
        private static bool IsEllipseEqual(Ellipse ellipse1, EllipseGeometry ellipse2)
        {
            XYZ centerPt1 = ellipse1.Center;
            XYZ centerPt2 = ellipse2.centerPt;
            XYZ xdir1 = ellipse1.XDirection;
            XYZ xdir2 = ellipse2.xDirection;
            XYZ ydir1 = ellipse1.YDirection;
            XYZ ydir2 = ellipse2.yDirection;
            double dRadiusX1 = ellipse1.RadiusX;
            double dRadiusX2 = ellipse2.dRadiusX;
            double dRadiusY1 = ellipse1.RadiusY;
            double dRadiusY2 = ellipse2.dRadiusY;

            if (centerPt1.DistanceTo(centerPt2) < 1e-06
                && xdir1.DistanceTo(xdir2) < 1e-06
                && ydir1.DistanceTo(ydir2) < 1e-06
                && Math.Abs(dRadiusX1 - dRadiusX2) < 1e-06
                && Math.Abs(dRadiusY1 - dRadiusY2) < 1e-06)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Requires equal counts and degree, then compares control points, weights and knots in
        /// that order, returning false at the first mismatch.
        /// </summary>
        private static bool IsNurbSplineEqual(NurbSpline nurbSpline1, NurbsGeometry nurbSpline2)
        {
            IList<XYZ> CtrlPts1 = nurbSpline1.CtrlPoints;
            List<XYZ> CtrlPts2 = nurbSpline2.CtrlPoints;
            DoubleArray Weights1 = nurbSpline1.Weights;
            List<double> Weights2 = nurbSpline2.Weights;
            DoubleArray Knots1 = nurbSpline1.Knots;
            List<double> Knots2 = nurbSpline2.Knots;
            int Degree1 = nurbSpline1.Degree;
            int Degree2 = nurbSpline2.Degree;

            // With equal sizes, the index-by-index loops below stay within range of both
            // collections.
            if (CtrlPts1.Count != CtrlPts2.Count || Weights1.Size != Weights2.Count || Knots1.Size != Knots2.Count || Degree1 != Degree2)
                return false;

            bool bFlag = true;
            for (int i = 0; i < CtrlPts1.Count; i++)
            {
                if (CtrlPts1[i].DistanceTo(CtrlPts2[i]) > 1e-06)
                {
                    bFlag = false;
                    break;
                }
            }
            if (!bFlag)
            {
                bFlag = true;
                // Second pass pairs point i with point Count-1-i, so control points stored in
                // reverse order also match.
                for (int i = 0; i < CtrlPts1.Count; i++)
                {
                    if (CtrlPts1[i].DistanceTo(CtrlPts2[CtrlPts2.Count - i - 1]) > 1e-06)
                    {
                        bFlag = false;
                        break;
                    }
                }
            }
            if (!bFlag)
                return false;

            // Weights and knots are compared index by index in stored order.
            for (int i = 0; i < Weights1.Size; i++)
            {
                if (Math.Abs(Weights1[i] - Weights2[i]) > 1e-06)
                {
                    bFlag = false;
                    break;
                }
            }

            if (!bFlag)
                return false;

            for (int i = 0; i < Knots1.Size; i++)
            {
                if (Math.Abs(Knots1[i] - Knots2[i]) > 1e-06)
                {
                    bFlag = false;
                    break;
                }
            }

            if (!bFlag)
                return false;

            return true;
        }

        /// <summary>
        /// Passes the text through Utility.VALMEVIO_TR.
        /// </summary>
        private static string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
