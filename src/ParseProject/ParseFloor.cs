/*
 * Writes a Floors element under the InterOpToVALMEVIO root with one Floor child for each Floor in
 * the Revit document. Each Floor gets the plane of its first upward-facing planar face, its id,
 * type name and level id. It also gets thickness and level offset when those parameters can be
 * read, an origin when it has a point location, one Profile child per sketch loop, and finally
 * whatever Utility.WriteGGPStrings adds. The sketch loops are found by deleting the floor inside a
 * transaction that is rolled back, so the project is left unchanged.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Xml;

namespace InterOpVALMEVIO.ParseProject
{
    public class ParseFloor
    {
        private XmlDocument m_xmlDoc = null;
        private Autodesk.Revit.DB.Document m_rvtDoc = null;

        public ParseFloor(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public bool Parse()
        {
            try
            {
                // If the document has no InterOpToVALMEVIO root, rootNode is null and the append
                // below throws, ending in the catch with nothing written.
                XmlNode rootNode = m_xmlDoc.SelectSingleNode("InterOpToVALMEVIO");

                XmlElement eleFloors = m_xmlDoc.CreateElement("Floors");
                rootNode.AppendChild(eleFloors);

                IList<Element> ListFloor = Utility.FindElement(m_rvtDoc, typeof(Floor));

                foreach (Element e in ListFloor)
                {
                    Floor floor = e as Floor;
                    if (floor == null) continue;

                    XmlElement eleFloor = m_xmlDoc.CreateElement("Floor");

                    // 楼板平面
                    GetFloorPlane(floor, eleFloor);

                    // The element is attached before its attributes are set; because GetFloorPlane
                    // already wrote the plane attributes, they come first in the element's
                    // attribute order.
                    eleFloors.AppendChild(eleFloor);
                    eleFloor.SetAttribute("id", floor.Id.ToString());
                    eleFloor.SetAttribute("type", floor.FloorType.Name);
                    eleFloor.SetAttribute("levelId", floor.LevelId.ToString());
                    // 楼板厚度
                    double thickness = 0.0;
                    // Each of these attributes is written only when Utility.GetParameter returns
                    // true; otherwise it is left out rather than written with the 0.0 default.
                    if (Utility.GetParameter(floor.Parameters,
                        Autodesk.Revit.DB.BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM,
                        ref thickness))
                    {
                        eleFloor.SetAttribute("thickness", Utility.Double2String(Utility.FeetTomm(thickness)));
                    }
                    // 偏移起始层(mm)
                    double startOffSet = 0.0;
                    if (Utility.GetParameter(floor.Parameters,
                        Autodesk.Revit.DB.BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM,
                        ref startOffSet))
                    {
                        eleFloor.SetAttribute("startOffSet", Utility.Double2String(Utility.FeetTomm(startOffSet)));
                    }
                    LocationPoint lp = floor.Location as LocationPoint;
                    if (lp != null)
                    {
                        eleFloor.SetAttribute("origin", Utility.Point2String(Utility.FeetTomm(lp.Point)));
                    }

                    bool bSwitched = false;

                    // 楼板轮廓
                    GetFloorProfile(floor, eleFloor);

                    // ggp 写入
                    Utility.WriteGGPStrings(m_rvtDoc, m_xmlDoc, floor, eleFloor, out bSwitched);
                }

            }
            catch (Exception ex)
            {
                // An exception on one floor stops the loop; floors appended before it stay in the
                // tree and the method still returns true.
                Utility.ShowError(ex);
            }
            return true;
        }

        /// <summary>
        /// Scans the solids of the floor geometry at medium detail and writes planeNormal and
        /// planeOrigin from the first planar face whose normal has Z above 0.001. For a flat slab,
        /// the top face with normal (0,0,1) qualifies, while the bottom face (Z = -1) and vertical
        /// edges (Z = 0) do not. If no face qualifies, neither attribute is written.
        /// </summary>
        private void GetFloorPlane(Floor floor, XmlElement eleFloor)
        {
            Options ops = new Options();
            ops.ComputeReferences = true;
            ops.DetailLevel = ViewDetailLevel.Medium;
            GeometryElement geomElement = floor.get_Geometry(ops);
            System.Collections.IEnumerator geomEle = geomElement.GetEnumerator();
            while (geomEle.MoveNext())
            {
                GeometryObject geomObj = geomEle.Current as GeometryObject;
                Solid geomSolid = geomObj as Solid;

                if (geomSolid != null && geomSolid.Faces.Size > 0)
                {
                    PlanarFace geomPlanarFace = null;
                    foreach (Face geomFace in geomSolid.Faces)
                    {
                        geomPlanarFace = geomFace as PlanarFace;
                        if (null != geomPlanarFace)
                        {
                            // The threshold accepts any face tilted even slightly upward, so on a
                            // sloped floor the first such face in the Faces order is used, not
                            // necessarily the largest.
                            if (Utility.GetNormal(geomPlanarFace).Z > 0.001)
                            {
                                eleFloor.SetAttribute("planeNormal", Utility.Point2String(Utility.FeetTomm(Utility.GetNormal(geomPlanarFace))));
                                eleFloor.SetAttribute("planeOrigin", Utility.Point2String(Utility.FeetTomm(geomPlanarFace.Origin)));
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Revit's Delete returns the ids of the floor and every element deleted with it, including
        /// its Sketch. Rolling the transaction back restores them all, so the Sketch can then be
        /// fetched by id from the unchanged document.
        /// </summary>
        private void GetFloorProfile(Floor floor, XmlElement eleFloor)
        {
            ICollection<ElementId> deleteEIds = null;
            using (Transaction tx = new Transaction(m_rvtDoc))
            {
                tx.Start("Get Floor Profile");
                deleteEIds = m_rvtDoc.Delete(floor.Id);
                tx.RollBack();
            }

            // A null result means nothing was deleted, so no profile can be found.
            if (deleteEIds == null) return;

            Sketch sketch = null;
            // 临时楼板已被删除, Sketch 元素留存
            foreach (ElementId eid in deleteEIds)
            {
                sketch = m_rvtDoc.GetElement(eid) as Sketch;
                if (sketch != null)
                {
                    break;
                }
            }

            if (sketch == null) return;

            // Sketch.Profile holds one CurveArray per closed loop, such as the outer boundary and
            // each opening, and each becomes its own Profile element.
            System.Collections.IEnumerator enumSketchProfile = sketch.Profile.GetEnumerator();
            while (enumSketchProfile.MoveNext())
            {
                CurveArray curveArr = enumSketchProfile.Current as CurveArray;
                if (curveArr == null)
                {
                    continue;
                }

                XmlElement eleProfile = m_xmlDoc.CreateElement("Profile");
                eleFloor.AppendChild(eleProfile);
                System.Collections.IEnumerator enumCurves = curveArr.GetEnumerator();
                while (enumCurves.MoveNext())
                {
                    Curve curve = enumCurves.Current as Curve;
                    Line line = curve as Line;
                    Arc arc = curve as Arc;

                    // Only Line and Arc segments are exported; any other curve type in a loop is
                    // passed over without an element.
                    if (null != line)
                    {
                        XmlDocument ndFloorProfile = m_xmlDoc;
                        XmlNode ndFloors = eleProfile;

                        XmlElement eleLine = ndFloorProfile.CreateElement("Line");

                        XYZ start = Utility.FeetTomm(line.GetEndPoint(0));
                        eleLine.SetAttribute("start", Utility.Point2String(start));
                        XYZ end = Utility.FeetTomm(line.GetEndPoint(1));
                        eleLine.SetAttribute("end", Utility.Point2String(end));
                        ndFloors.AppendChild(eleLine);
                    }
                    else if (null != arc)
                    {
                        XmlDocument ndFloorProfile = m_xmlDoc;
                        XmlNode ndFloors = eleProfile;

                        XmlElement eleArc = ndFloorProfile.CreateElement("Arc");

                        XYZ center = Utility.FeetTomm(arc.Center);
                        eleArc.SetAttribute("center", Utility.Point2String(center));

                        eleArc.SetAttribute("isbound", arc.IsBound.ToString());

                        XYZ normal = arc.Normal;
                        // A bound arc is written by its endpoints and normal. An unbound one, a
                        // full circle, is written by radius and the X and Y directions, which are
                        // unit vectors and are not passed through FeetTomm.
                        if (arc.IsBound)
                        {
                            XYZ start = Utility.FeetTomm(arc.GetEndPoint(0));
                            eleArc.SetAttribute("start", Utility.Point2String(start));
                            XYZ end = Utility.FeetTomm(arc.GetEndPoint(1));
                            eleArc.SetAttribute("end", Utility.Point2String(end));
                            eleArc.SetAttribute("normal", Utility.Point2String(Utility.FeetTomm(normal)));
                        }
                        else
                        {
                            double radius = Utility.FeetTomm(arc.Radius);
                            eleArc.SetAttribute("radius", Utility.Double2String(radius));
                            XYZ xDir = arc.XDirection;
                            eleArc.SetAttribute("xDir", Utility.Point2String(xDir));
                            XYZ yDir = arc.YDirection;
                            eleArc.SetAttribute("yDir", Utility.Point2String(yDir));
                        }
                        ndFloors.AppendChild(eleArc);
                    }
                }
            }
        }
    }
}
