/*
 * Converts path curves described in XML into Revit geometry for sweeps and swept blends; Line and
 * Arc nodes are handled, and Ellipse nodes produce nothing. The 2D converter collects plain curves
 * into a CurveArray. The 3D and swept-blend converters produce References instead: they first try
 * Get3DPathReference to reuse an element already registered in the shared DataHelper maps, and
 * otherwise draw a new model curve on a sketch plane. Parsed geometry goes into lsCurveGeometry
 * alongside each curve or reference so that callers can pair them by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace InterOpVALMEVIO.CreateFamily
{
    public class CreatePathCurve
    {
        /// <summary>
        /// Walks pathCurveNode and every following sibling, so the caller passes the first curve
        /// node of a path rather than the path node itself. Each Line or Arc is appended to
        /// pathCurve and its parsed geometry to lsCurveGeometry in the same step, which keeps the
        /// two lists index-aligned. Ellipse nodes and any other names add nothing.
        /// </summary>
        public static void Convert2DPathCurve(XmlNode pathCurveNode, ref Autodesk.Revit.DB.CurveArray pathCurve, ref List<CurveGeometry> lsCurveGeometry)
        {
            while (null != pathCurveNode)
            {
                string sCurveType = pathCurveNode.Name;
                if ("Line" == sCurveType)
                {
                    LineGeometry lg = new LineGeometry(pathCurveNode);
                    Autodesk.Revit.DB.Line line = Autodesk.Revit.DB.Line.CreateBound(lg.startPt, lg.endPt);
                    pathCurve.Append(line);

                    lsCurveGeometry.Add(lg);
                }
                else if ("Arc" == sCurveType)
                {
                    ArcGeometry arcg = new ArcGeometry(pathCurveNode, CurveType.SweepPathCurve);

                    Autodesk.Revit.DB.Arc arc = null;
                    // An arc whose angular span is within 1e-6 of 2π is a closed circle, so its
                    // start and end points coincide and cannot define it by three points. It is
                    // built from the centre, radius and axes instead. For example, start 0 and end
                    // 6.2831850 differ from 2π by about 3e-7 and take this branch, while a half
                    // turn of π does not.
                    if (Math.Abs(Math.Abs(arcg.dEndAngle - arcg.dStartAngle) - 2 * Math.PI) < 0.000001)
                    {
                        arc = Autodesk.Revit.DB.Arc.Create(arcg.centerPt, arcg.dRadius, arcg.dStartAngle, arcg.dStartAngle + 2 * Math.PI, arcg.xvec, arcg.yvec);
                    }
                    else
                    {
                        arc = Autodesk.Revit.DB.Arc.Create(arcg.startPt, arcg.endPt, arcg.midPt);
                    }

                    // The geometry is added only together with the arc, so both lists keep the
                    // same length.
                    if (null != (GeometryObject)arc)
                    {
                        pathCurve.Append(arc);

                        lsCurveGeometry.Add(arcg);
                    }
                }
                else if ("Ellipse" == sCurveType)
                {
                }

                // Non-element siblings such as XML comments are also visited; they match no name
                // and are passed over.
                pathCurveNode = pathCurveNode.NextSibling;
            }       
        }

        /// <summary>
        /// Uses the same sibling walk as the 2D version but yields References, as 3D sweeps need.
        /// Each curve first tries to reuse an existing element, and only when none is found is a
        /// new model curve drawn in the family document. Geometry is added in both cases, so
        /// lsCurveGeometry stays aligned with pathRefArray.
        /// </summary>
        public static void Convert3DPathCurve(Autodesk.Revit.ApplicationServices.Application rvtApp, Autodesk.Revit.DB.Document rvtDoc, XmlNode pathCurveNode, ref Autodesk.Revit.DB.ReferenceArray pathRefArray, ref List<CurveGeometry> lsCurveGeometry)
        {
            while (null != pathCurveNode)
            {
                string sCurveType = pathCurveNode.Name;
                if ("Line" == sCurveType)
                {
                    LineGeometry lg = new LineGeometry(pathCurveNode);

                    Autodesk.Revit.DB.Reference reference = Get3DPathReference(rvtDoc, pathCurveNode, lg);
                    if (null == reference)
                    {
                        Autodesk.Revit.DB.Line line = Autodesk.Revit.DB.Line.CreateBound(lg.startPt, lg.endPt);
                        Autodesk.Revit.DB.ModelLine modelLine = rvtDoc.FamilyCreate.NewModelCurve(line, Utility.CreateSketchPlanePassLine(rvtApp, rvtDoc, line)) as Autodesk.Revit.DB.ModelLine;
                        pathRefArray.Append(modelLine.GeometryCurve.Reference);
                    }
                    else
                    {
                        pathRefArray.Append(reference);
                    }

                    lsCurveGeometry.Add(lg);
                }
                else if ("Arc" == sCurveType)
                {
                    ArcGeometry arcg = new ArcGeometry(pathCurveNode, CurveType.SweepPathCurve);

                    Autodesk.Revit.DB.Reference reference = Get3DPathReference(rvtDoc, pathCurveNode, arcg);
                    if (null == reference)
                    {
                        Autodesk.Revit.DB.Arc arc = null;
                        if (Math.Abs(Math.Abs(arcg.dEndAngle - arcg.dStartAngle) - 2 * Math.PI) < 0.000001)
                        {
                            arc = Autodesk.Revit.DB.Arc.Create(arcg.centerPt, arcg.dRadius, arcg.dStartAngle, arcg.dStartAngle + 2 * Math.PI, arcg.xvec, arcg.yvec);
                        }
                        else
                        {
                            arc = Autodesk.Revit.DB.Arc.Create(arcg.startPt, arcg.endPt, arcg.midPt);
                        }

                        // A plane through the arc's centre with the arc's normal contains the
                        // whole arc, so the new model arc can lie on it.
                        Autodesk.Revit.DB.Plane plane = Utility.NewPlane(rvtApp, arc.Normal, arc.Center);
                        Autodesk.Revit.DB.SketchPlane spPath = Autodesk.Revit.DB.SketchPlane.Create(rvtDoc, plane);
                        Autodesk.Revit.DB.ModelArc modelArc = rvtDoc.FamilyCreate.NewModelCurve(arc, spPath) as Autodesk.Revit.DB.ModelArc;

                        pathRefArray.Append(modelArc.GeometryCurve.Reference);
                    }
                    else
                    {
                        pathRefArray.Append(reference);
                    }

                    lsCurveGeometry.Add(arcg);
                }
                else if ("Ellipse" == sCurveType)
                {
                }

                pathCurveNode = pathCurveNode.NextSibling;
            }
        }

        /// <summary>
        /// Reads only the first child of the Path element, because a swept blend has a single path
        /// curve. If an existing element can be referenced, refPath is set, pathCurve is left as
        /// passed in and no geometry is added. Otherwise refPath stays null, and pathCurve,
        /// pathSketchPlane and lsCurveGeometry describe a new curve for the caller to place. If
        /// there is no Path child, nothing is changed.
        /// </summary>
        public static void ConvertSweptBlendPath(Autodesk.Revit.ApplicationServices.Application rvtApp, Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc, XmlNode sweptBlendNode, ref Autodesk.Revit.DB.Curve pathCurve, ref Autodesk.Revit.DB.SketchPlane pathSketchPlane, ref Autodesk.Revit.DB.Reference refPath, ref List<CurveGeometry> lsCurveGeometry)
        {
            XmlNode pathNode = sweptBlendNode.SelectSingleNode("Path");
            if (null == pathNode)
            {
                return;
            }

            // The plane passed in is discarded. It is set again only when the XML sketch plane id
            // is positive and has been registered in SketchPlaneId.
            pathSketchPlane = null;
            string sketchPlaneId = pathNode.Attributes["sketchPlaneId"].Value;
            long spID = long.Parse(sketchPlaneId);

            long swID = long.Parse(sweptBlendNode.Attributes["id"].Value);
            // The sketch plane must be converted first, keyed by its XML id, so that the
            // SketchPlaneId lookup below can find it.
            CreateSketchPlane.ConvertOneSketchPlane(rvtApp, rvtDoc, xmlDoc, spID, swID);
            if (spID > 0 && DataHelper.GetInstance().SketchPlaneId.ContainsKey(spID))
            {
                Autodesk.Revit.DB.ElementId elementId = DataHelper.GetInstance().SketchPlaneId[spID];
                pathSketchPlane = rvtDoc.GetElement(elementId) as Autodesk.Revit.DB.SketchPlane;
            }

            XmlNode pathCurveNode = pathNode.FirstChild;
            string sCurveType = pathCurveNode.Name;
            if ("Line" == sCurveType)
            {
                LineGeometry lg = new LineGeometry(pathCurveNode);

                refPath = Get3DPathReference(rvtDoc, pathCurveNode, lg);
                if (null == refPath) //// 沿线族上没有可以引用的曲线
                {
                    pathCurve = Autodesk.Revit.DB.Line.CreateBound(lg.startPt, lg.endPt);

                    lsCurveGeometry.Add(lg);

                    // A plane derived from the curve is used only when the XML sketch plane could
                    // not be resolved.
                    if (null == pathSketchPlane)
                    {
                        pathSketchPlane = Utility.CreateSketchPlanePassLine(rvtApp, rvtDoc, pathCurve as Autodesk.Revit.DB.Line);
                    }
                }
            }
            else if ("Arc" == sCurveType)
            {
                ArcGeometry arcg = new ArcGeometry(pathCurveNode, CurveType.SweepPathCurve);

                refPath = Get3DPathReference(rvtDoc, pathCurveNode, arcg);
                if (null == refPath) //// 沿线族上没有可以引用的曲线
                {
                    if (Math.Abs(Math.Abs(arcg.dEndAngle - arcg.dStartAngle) - 2 * Math.PI) < 0.000001)
                    {
                        pathCurve = Autodesk.Revit.DB.Arc.Create(arcg.centerPt, arcg.dRadius, arcg.dStartAngle, arcg.dStartAngle + 2 * Math.PI, arcg.xvec, arcg.yvec);
                    }
                    else
                    {
                        pathCurve = Autodesk.Revit.DB.Arc.Create(arcg.startPt, arcg.endPt, arcg.midPt);
                    }

                    lsCurveGeometry.Add(arcg);

                    if (null == pathSketchPlane)
                    {
                        Autodesk.Revit.DB.Arc arc = pathCurve as Autodesk.Revit.DB.Arc;
                        Autodesk.Revit.DB.Plane plane = Utility.NewPlane(rvtApp, arc.Normal, arc.Center);
                        pathSketchPlane = Autodesk.Revit.DB.SketchPlane.Create(rvtDoc, plane);
                    }
                }
            }
            else if ("Ellipse" == sCurveType)
            {
            }
        }

        /// <summary>
        /// Returns null when there is no refId, when the id is in neither the CurveId nor the
        /// GenericFormId map, or when no match is found. CurveId is checked first, and its element
        /// must be a ModelCurve, whose own reference is returned. For a generic form, the form's
        /// solid edges are searched for one equal to curveGeometry.
        /// </summary>
        private static Autodesk.Revit.DB.Reference Get3DPathReference(Autodesk.Revit.DB.Document rvtDoc, XmlNode pathCurveNode, CurveGeometry curveGeometry)
        {
            XmlAttribute refIdXA = pathCurveNode.Attributes["refId"];
            if (null == refIdXA)
            {
                return null;
            }

            long refId = long.Parse(refIdXA.Value);
            if (!DataHelper.GetInstance().CurveId.ContainsKey(refId) && !DataHelper.GetInstance().GenericFormId.ContainsKey(refId))
            {
                return null;
            }

            Autodesk.Revit.DB.Element element = null;
            if (DataHelper.GetInstance().CurveId.ContainsKey(refId))
            {
                Autodesk.Revit.DB.ModelCurve modelCurve = rvtDoc.GetElement(DataHelper.GetInstance().CurveId[refId]) as Autodesk.Revit.DB.ModelCurve;
                if (null == modelCurve)
                {
                    return null;
                }

                return modelCurve.GeometryCurve.Reference;
            }
            else
            {
                element = rvtDoc.GetElement(DataHelper.GetInstance().GenericFormId[refId]);
            }

            if (null == element)
            {
                return null;
            }

            // Regenerating makes the form's geometry current, and ComputeReferences is needed for
            // face.Reference below to be available.
            rvtDoc.Regenerate();

            Autodesk.Revit.DB.Options option = new Autodesk.Revit.DB.Options();
            option.ComputeReferences = true;

            Autodesk.Revit.DB.GeometryElement geometryElement = element.get_Geometry(option);
            IEnumerator<Autodesk.Revit.DB.GeometryObject> geoIter = geometryElement.GetEnumerator();
            while (geoIter.MoveNext())
            {
                Autodesk.Revit.DB.GeometryObject geoObj = geoIter.Current;
                if (!(geoObj is Autodesk.Revit.DB.Solid))
                {
                    continue;
                }

                Autodesk.Revit.DB.Solid solid = geoObj as Autodesk.Revit.DB.Solid;
                Autodesk.Revit.DB.EdgeArray egArray = solid.Edges;
                foreach (Autodesk.Revit.DB.Edge edge in egArray)
                {
                    Autodesk.Revit.DB.Curve curve = edge.AsCurve();
                    if (null == curve)
                    {
                        continue;
                    }

                    if (!CreateProfileCurve.IsCurveEqual(curve, curveGeometry))
                    {
                        continue;
                    }

                    // Face 1 is preferred over face 0. If neither face along the matching edge is
                    // planar, the search ends with null instead of trying later edges.
                    Autodesk.Revit.DB.Face face = null;
                    if (edge.GetFace(1) is Autodesk.Revit.DB.PlanarFace)
                    {
                        face = edge.GetFace(1);
                    }
                    else if (edge.GetFace(0) is Autodesk.Revit.DB.PlanarFace)
                    {
                        face = edge.GetFace(0);
                    }

                    if (null == face)
                    {
                        return null;
                    }

                    // Draws a new model curve along the edge, on a sketch plane hosted by the
                    // face, and returns that curve's reference rather than the edge itself. Every
                    // call that gets here adds a sketch plane and a model curve to the document.
                    Autodesk.Revit.DB.SketchPlane sketchPlane = Autodesk.Revit.DB.SketchPlane.Create(rvtDoc, face.Reference);
                    Autodesk.Revit.DB.ModelCurve newModelCurve = rvtDoc.FamilyCreate.NewModelCurve(curve, sketchPlane);

                    return newModelCurve.GeometryCurve.Reference;
                }
            }

            return null;
        }

        static string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
