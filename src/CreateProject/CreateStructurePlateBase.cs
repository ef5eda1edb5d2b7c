/*
 * Builds Revit floor types and floors from XML floor entries, for derived converters such as the
 * structural floor one. ConvertFloorType runs first. It gathers one thickness per distinct type
 * name, picks a base FloorType, duplicates it for each name with its layers scaled to that
 * thickness, and fills a name-to-type-id dictionary. CreateOneFloor then reads one entry and finds
 * its type in that dictionary through the same name transform. It builds a flat floor or a sloped
 * slab from the first Profile and cuts each later Profile as an opening. For sloped slabs, the
 * opening curves are first projected onto the slab's bottom face through getPos and the calProfile
 * helpers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Linq;
using Autodesk.Revit.DB;
using InterOpVALMEVIO.Dlg;
using InterOpVALMEVIO.CreateFamily;

namespace InterOpVALMEVIO.CreateProject
{
    /// <summary>
    /// base for creating structural floors
    /// </summary>
    public class CreateStructurePlateBase
    {
        protected Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        protected XmlDocument m_xmlDoc = null;
        protected Document m_rvtDoc = null;
        /// <summary>
        /// Passed with m_listFloorType to Utility.CheckTypeName in both ConvertFloorType and
        /// CreateOneFloor, so the same fname and type input gives the same dictionary key in both
        /// places.
        /// </summary>
        protected Dictionary<string, string> m_dictFloorTypeName = new Dictionary<string, string>();
        /// <summary>
        /// Null until ConvertFloorType loads the document's FloorType elements; CreateOneFloor
        /// passes it on and relies on it being filled.
        /// </summary>
        protected IList<Element> m_listFloorType = null;

        public CreateStructurePlateBase(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// Creates one floor for an entry and returns its id through floorId, which stays
        /// InvalidElementId on early failure. Returns false when the level is not found, a profile
        /// cannot be converted or has too few curves, or Revit throws while building.
        /// </summary>
        protected bool CreateOneFloor(XmlNode floorNode, Dictionary<string, ElementId> dictFloorType, out ElementId floorId, bool isStructural = true)
        {
            floorId = ElementId.InvalidElementId;
            string id = floorNode.Attributes["id"].Value;
            XmlAttribute thickness = floorNode.Attributes["thickness"];
            // Without a thickness attribute the entry is not modelled. It is imported as geometry
            // at the origin and recorded as a geometry-exchange statistic, and this counts as
            // success.
            if (thickness == null)
            {
                floorId = ImportDwg.Import(m_rvtDoc, floorNode, Utility.GetFamilyXmlDir(floorNode.OwnerDocument), new XYZ(0, 0, 0), ImportPlacement.Origin);
                ReportStatisticsInfomation statistics = Utility.GenerateStatisticsInfo(m_rvtDoc, floorNode, VALMEVIO_TR("板"), VALMEVIO_TR("板厚参数未导出"));
                DataHelper.GetInstance().AddGeoExchangeElement(floorId, ref statistics);
                return true;
            }

            string strLevelId = floorNode.Attributes["levelId"].Value;
            string fName = floorNode.Attributes["fname"].Value;
            string type = floorNode.Attributes["type"].Value;
            string newTypeName = GetNewTypeName(fName, type);
            newTypeName = Utility.CheckTypeName(m_dictFloorTypeName, m_listFloorType, newTypeName);
            XmlAttribute startOffSet = floorNode.Attributes["startOffSet"];
            XmlNode slopeLine = floorNode.SelectSingleNode("SlopeLine");
            long levelId = long.Parse(strLevelId);
            // The source level id is translated to the Revit ElementId that DataHelper recorded
            // for it; anything that is not a Level fails the entry.
            var level = m_rvtDoc.GetElement(DataHelper.GetInstance().LevelId[levelId]) as Level;
            if (null == level)
            {
                return false;
            }
            // The type comes from the dictionary that ConvertFloorType filled; if no type was made
            // for this name, the indexer throws KeyNotFoundException instead of the method
            // returning false.
            var defaultType = m_rvtDoc.GetElement(dictFloorType[newTypeName]) as FloorType;
            // Without a SlopeLine child the floor is flat: the first Profile becomes the boundary
            // and every later Profile becomes an opening.
            if (null == slopeLine)
            {               
                Floor floor= null;
                foreach (XmlNode profileNode in floorNode.SelectNodes("Profile"))
                {
                    List<CurveGeometry> SegList = new List<CurveGeometry>();
                    Autodesk.Revit.DB.CurveArray loop = m_rvtApp.Create.NewCurveArray();
                    if (!CreateProfileCurve.ConvertProfileCurve(profileNode.FirstChild, CurveType.FloorProfileCurve, ref loop, ref SegList))
                        return false;
                    // The first profile (floor still null) needs at least two curves, and each
                    // later opening profile needs at least one. For example, a first loop of one
                    // curve, or a later loop with no curves, is logged and fails the entry.
                    if(!(floor != null || loop.Size >= 2) || floor != null && loop.Size < 1)
                    {
                        string sReason = string.Format(VALMEVIO_TR("Error: 楼板'{0}'轮廓不正确，请检查原文件."), id);
                        Utility.WriteToLog(sReason);
                        return false;
                    }
                    try
                    {  if(floor==null)
                        {
                            // Foundation slab types go through NewFoundationSlab with an upward
                            // normal; all other types go through NewFloor.
                            if (defaultType.IsFoundationSlab)
                            {
                                floor = m_rvtDoc.Create.NewFoundationSlab(loop, defaultType, level, isStructural, new XYZ(0, 0, 1));
                            }
                            else
                            {
                                floor = m_rvtDoc.Create.NewFloor(loop, defaultType, level, isStructural);
                            }

                            floorId = floor.Id;
                            // startOffSet is in millimetres and converted to feet; without it, the
                            // height above the level is set to 0.
                            if (startOffSet != null)
                            {
                                Utility.SetParameter(floor.Parameters, BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, Utility.mmToFeet(double.Parse(startOffSet.Value, CultureInfo.InvariantCulture)));
                            }
                            else
                            {
                                Utility.SetParameter(floor.Parameters, BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, 0d);
                            }
                            Utility.SetParameter(floor.Parameters, BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL, isStructural ? 1 : 0);
                            Utility.SetParameter(floor.Parameters, BuiltInParameter.ELEM_CATEGORY_PARAM_MT, 0);
                        }
                        else
                        {
                            // Regenerates so that changes already made to the floor are applied
                            // before the opening is cut.
                            m_rvtDoc.Regenerate();
                            m_rvtDoc.Create.NewOpening(floor, loop, true);
                        }
                        
                    }
                    catch (Exception exc)
                    {
                        string sReason = string.Format(VALMEVIO_TR("Error: 楼板'{0}'报错'{1}'，请检查原文件."), id,exc.Message);
                        Utility.WriteToLog(sReason);
                        return false;
                    }
                }
            }
            else
            {

                // Sloped case: the SlopeLine's Line supplies the slope arrow, slopeAngle, the
                // start offset, an optional end offset (0 when absent) and defType.
                XmlNode lineNode = slopeLine.SelectSingleNode("Line");
                LineGeometry lineGeo = new LineGeometry(lineNode);
                double angle = double.Parse(lineNode.Attributes["slopeAngle"].Value, CultureInfo.InvariantCulture);
                double startOffSetSlope = double.Parse(lineNode.Attributes["startOffset"].Value, CultureInfo.InvariantCulture);
                string defType = lineNode.Attributes["defType"].Value;
                double dEndOffset = 0;
                XmlAttribute endOffset = lineNode.Attributes["endOffset"];
                if (endOffset != null)
                {
                    dEndOffset = double.Parse(endOffset.Value, CultureInfo.InvariantCulture);
                }
                Floor floor = null;
                foreach (XmlNode profileNode in floorNode.SelectNodes("Profile"))
                {
                    List<CurveGeometry> SegList = new List<CurveGeometry>();
                    Autodesk.Revit.DB.CurveArray loop = m_rvtApp.Create.NewCurveArray();
                    double defHeight = 0;
                    // This overload also returns defHeight, which becomes the Z of both ends of
                    // the slope line below.
                    if (!CreateProfileCurve.ConvertProfileCurve(profileNode.FirstChild, CurveType.FloorProfileCurve, ref defHeight, ref loop, ref SegList))
                        return false;
                    if (!(floor != null || loop.Size >= 2) || floor != null && loop.Size < 1)
                    {
                        string sReason = string.Format(VALMEVIO_TR("Error: 楼板'{0}'轮廓不正确，请检查原文件."), id);
                        Utility.WriteToLog(sReason);
                        return false;
                    }
                    // The angle is replaced by its tangent before it goes to NewSlab; for example,
                    // 0.1 becomes about 0.1003.
                    angle = Math.Tan(angle);
                    try
                    {
                        if (floor == null)
                        {
                            lineGeo.startPt = new XYZ(lineGeo.startPt.X, lineGeo.startPt.Y, defHeight);
                            lineGeo.endPt = new XYZ(lineGeo.endPt.X, lineGeo.endPt.Y, defHeight);
                            Line line = Line.CreateBound(lineGeo.startPt, lineGeo.endPt);                            
                            floor = m_rvtDoc.Create.NewSlab(loop, level, line, angle,isStructural);
                            // NewSlab is given no type, so non-foundation types are assigned
                            // afterwards; with a foundation slab type the slab keeps the type
                            // NewSlab gave it.
                            if (!defaultType.IsFoundationSlab)
                            {
                                floor.FloorType = defaultType;
                            }
                            floorId = floor.Id;
                            if (startOffSet != null)
                            {
                                Utility.SetParameter(floor.Parameters, BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, Utility.mmToFeet(double.Parse(startOffSet.Value, CultureInfo.InvariantCulture)));
                            }
                            else
                            {
                                Utility.SetParameter(floor.Parameters, BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, 0d);
                            }
                            Utility.SetParameter(floor.Parameters, BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL, isStructural ? 1 : 0);
                            Utility.SetParameter(floor.Parameters, BuiltInParameter.ELEM_CATEGORY_PARAM_MT, 0);
                            // The slope's sketch line is changed only when defType is
                            // ElevationDifference or the start offset is positive. Offsets are
                            // converted from mm to feet, and an end offset is applied only when
                            // positive.
                            if ("ElevationDifference" == defType || startOffSetSlope > 0)
                            {//设置坡度线
                                var slopeModelLine = FindSlopeLine(line);
                                if (null == slopeModelLine)
                                {
                                    // With no matching sketch line the loop goes on to the next
                                    // Profile; floor is already set, so that profile becomes an
                                    // opening.
                                    continue;
                                }
                                if ("ElevationDifference" == defType)
                                    Utility.SetParameter(slopeModelLine.Parameters, BuiltInParameter.SPECIFY_SLOPE_OR_OFFSET, 0);
                                if (startOffSetSlope > 0)
                                    Utility.SetParameter(slopeModelLine.Parameters, BuiltInParameter.SLOPE_START_HEIGHT, Utility.mmToFeet(startOffSetSlope));
                                if (dEndOffset > 0)
                                    Utility.SetParameter(slopeModelLine.Parameters, BuiltInParameter.SLOPE_END_HEIGHT, Utility.mmToFeet(dEndOffset));
                            }
                        }
                        else
                        {
                            m_rvtDoc.Regenerate();
                            // Openings in a sloped slab follow the slope. The first bottom face is
                            // taken, and only a planar one is kept; otherwise faceTargeted stays
                            // null.
                            var references = HostObjectUtils.GetBottomFaces(floor);
                            var reference = references.ElementAt(0);
                            var geoObject = floor.GetGeometryObjectFromReference(reference);
                            Face faceTargeted = null;
                            if(geoObject is Face)
                            {
                                var face = geoObject as Face;
                                if(face is PlanarFace)
                                {
                                    faceTargeted = face;
                                }
                            }
                            CurveArray loopNew = m_rvtApp.Create.NewCurveArray();

                            // Lines and arcs are rebuilt on the face. Ellipse and NURBS segments
                            // are only logged and left out of loopNew, and any other kind fails
                            // the entry.
                            foreach (var geo in SegList)
                            {
                                List<XYZ> profile = new List<XYZ>();
                                if (geo is LineGeometry)
                                {
                                    calProfile4Line(geo, loopNew, profile, faceTargeted, getPos);
                                }
                                else if (geo is ArcGeometry)
                                {
                                    calProfile4LArc(geo, loopNew, profile, faceTargeted, getPos);
                                }
                                else if (geo is EllipseGeometry)
                                {
                                    string sReason = string.Format(VALMEVIO_TR("Error: 楼板暂不支持椭圆形洞口，请检查原文件."), new object[0]);
                                    Utility.WriteToLog(sReason);
                                }
                                else if (geo is NurbsGeometry)
                                {
                                    string sReason = string.Format(VALMEVIO_TR("Error: 楼板暂不支持NURBS洞口，请检查原文件."), new object[0]);
                                    Utility.WriteToLog(sReason);
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            // A null opening counts as a failure of the entry.
                            var opening = m_rvtDoc.Create.NewOpening(floor, loopNew, true);
                            if (null == opening)
                            {
                                return false;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // Any exception while building this entry is logged with its message and
                        // turned into false, so it does not reach the caller's catch.
                        string sReason = string.Format(VALMEVIO_TR("Error: 楼板'{0}'报错'{1}'，请检查原文件."), id, exc.Message);
                        Utility.WriteToLog(sReason);
                        return false;
                    }
                }
            }
            
            return true;
        }
        /// <summary>
        /// Projects each point vertically onto face by intersecting it with a line through the
        /// point's X and Y from Z -10000000 to 10000000; the hit's Z replaces the point's own.
        /// Points with no overlap, or with more than one hit, are dropped, so output can be shorter
        /// than input. For example, (5, 3, 0) over a face at Z 1.2 becomes (5, 3, 1.2).
        /// </summary>
        private void getPos(List<XYZ> input,Face face,out List<XYZ> output)
        {
            output = new List<XYZ>();
            foreach(var item in input)
            {
                var line = Line.CreateBound(new XYZ(item.X, item.Y, -10000000), new XYZ(item.X, item.Y, 10000000));
                IntersectionResultArray result;
                var re=face.Intersect(line, out result);
                if(re== SetComparisonResult.Overlap)
                {
                    if(result.Size==1)
                    {
                        output.Add(new XYZ(item.X,item.Y, result[0].XYZPoint.Z));
                    }
                }
            }
        }
        /// <summary>
        /// Projects a segment's two ends through func and appends the line between the projected
        /// points to loopNew. profile is filled here, so callers pass an empty list.
        /// </summary>
        private void calProfile4Line(CurveGeometry curGeo,CurveArray loopNew,List<XYZ> profile,Face face,delGetPos func)
        {
            var line = curGeo as LineGeometry;
            var start = line.startPt;
            var end = line.endPt;
            profile.Add(start);
            profile.Add(end);
            List<XYZ> output;
            func(profile, face, out output);
            var line1 = Line.CreateBound(output.ElementAt(0), output.ElementAt(1));
            loopNew.Append(line1);
        }
        /// <summary>
        /// An open arc supplies start, end and mid, in the end, end, point-on-arc order that
        /// Arc.Create takes. A full circle becomes two half arcs that share the ends at centre ±
        /// xvec·radius, one passing through +yvec and one through -yvec. For example, centre
        /// (0,0,0) and radius 2 give (2,0,0) to (-2,0,0) through (0,2,0), then through (0,-2,0).
        /// </summary>
        private void calProfile4LArc(CurveGeometry curGeo, CurveArray loopNew, List<XYZ> profile, Face face, delGetPos func)
        {
            var arc = curGeo as ArcGeometry;
            if (!arc.isCircle)
            {
                var start = arc.startPt;
                var end = arc.endPt;
                var mid = arc.midPt;
                profile.Add(start);
                profile.Add(end);
                profile.Add(mid);
            }
            else
            {
                var p1 = arc.centerPt + arc.xvec * arc.dRadius;
                var p2 = arc.centerPt - arc.xvec * arc.dRadius;
                var p3 = arc.centerPt + arc.yvec * arc.dRadius;
                var p4 = arc.centerPt - arc.yvec * arc.dRadius;
                profile.Add(p1);
                profile.Add(p2);
                profile.Add(p3);
                profile.Add(p1);
                profile.Add(p2);
                profile.Add(p4);
            }
            List<XYZ> output;
            func(profile, face, out output);
            if (!arc.isCircle)
            {
                var arc1 = Autodesk.Revit.DB.Arc.Create(output.ElementAt(0), output.ElementAt(1), output.ElementAt(2));
                loopNew.Append(arc1);
            }
            else
            {
                var arc1 = Autodesk.Revit.DB.Arc.Create(output.ElementAt(0), output.ElementAt(1), output.ElementAt(2));
                loopNew.Append(arc1);
                arc1 = Autodesk.Revit.DB.Arc.Create(output.ElementAt(3), output.ElementAt(4), output.ElementAt(5));
                loopNew.Append(arc1);
            }
        }
        /// <summary>
        /// Signature of getPos, which the calProfile helpers receive as func.
        /// </summary>
        public delegate void delGetPos(List<XYZ> input, Face face, out List<XYZ> output);
        /// <summary>
        /// Maps the XML node name to the family name searched for as the base type: RaftFoundation
        /// gets its own name, and every other node name gets the default.
        /// </summary>
        protected string ConvertFamilyName(string nodeName)
        {
            string fName = "楼板";
            if ("RaftFoundation" == nodeName)
            {
                fName = "基础底板";
            }
            return fName;
        }

        protected void ConvertFloorType(XmlNode floorsNode,string nodeName,Guid guid, ref Dictionary<string, ElementId> dictFloorType)
        {
            m_listFloorType = Utility.FindElement(m_rvtDoc, typeof(FloorType));
            Dictionary<string, double> dictFloorTyps = new Dictionary<string, double>();
            // First pass, for entries whose guid matches: each distinct type name is collected
            // with its thickness in mm. Entries without a thickness are logged and skipped, and a
            // repeated name keeps its first thickness; for example, two entries with fname Slab
            // and type 200 give a single type.
            foreach (XmlNode floorData in floorsNode.SelectNodes(nodeName))
            {
                if (new Guid(floorData.Attributes["guid"].Value) != guid)
                    continue;
                var fName = floorData.Attributes["fname"].Value;
                var type = floorData.Attributes["type"].Value;
                string newTypeName = GetNewTypeName(fName, type);
                newTypeName = Utility.CheckTypeName(m_dictFloorTypeName, m_listFloorType, newTypeName);
                XmlAttribute thickness = floorData.Attributes["thickness"];
                if (thickness == null)
                {
                    string sReason = string.Format(VALMEVIO_TR("Error: 楼板'{0}'不正确, 此楼板不能正确转换."), newTypeName);
                    Utility.WriteToLog(sReason);
                    continue;
                }
                var strThickness = thickness.Value;
                if (dictFloorTyps.ContainsKey(newTypeName))
                    continue;
                dictFloorTyps.Add(newTypeName, double.Parse(strThickness, CultureInfo.InvariantCulture));
            }
            ElementId typeId = ElementId.InvalidElementId;
            string newName = ConvertFamilyName(nodeName);
            List<string> existTypeName = new List<string>();
            // Second pass picks the base type: the first FloorType whose family name equals
            // newName, replaced by the type with this fixed UniqueId whenever that type is
            // present. Every type name is also collected so clashes can be detected.
            foreach (Element type in m_listFloorType)
            {
                var floorType = type as FloorType;
                if (floorType == null)
                    continue;
                if(typeId== ElementId.InvalidElementId)
                {
                    if(newName == floorType.FamilyName)
                    {
                        typeId = floorType.Id;
                    }
                }
                if (type.UniqueId == "e3e052f9-0156-11d5-9301-0000863f27ad-00000153")
                {
                    typeId = floorType.Id;
                }
                existTypeName.Add(floorType.Name);
            }

            // Without a base type no types are created, and dictFloorType is left unchanged.
            if (ElementId.InvalidElementId == typeId)
                return;
            var newFloorType = m_rvtDoc.GetElement(typeId) as FloorType;

            foreach (var item in dictFloorTyps)
            {
                FloorType nType=null;
                // A name already in the document is duplicated under the name plus the base type's
                // UniqueId, then renamed to the name plus the new element's id. For example, an
                // existing Slab_200 and a new id 45678 give Slab_20045678.
                if (existTypeName.Contains(item.Key))
                {
                    nType = newFloorType.Duplicate(item.Key + newFloorType.UniqueId) as FloorType;
                    nType.Name = item.Key+nType.Id.ToString();
                }
                else
                {
                    nType = newFloorType.Duplicate(item.Key) as FloorType;
                }
                    var _CompoundStructure = nType.GetCompoundStructure();
                // Each layer is scaled in proportion, so the total equals the source thickness.
                Utility.ScaleLayerWidths(_CompoundStructure, Utility.mmToFeet(item.Value));
                nType.SetCompoundStructure(_CompoundStructure);
                // The key is the name before any clash suffix, which is the same key that
                // CreateOneFloor computes.
                dictFloorType.Add(item.Key, nType.Id);
            }
        }

        /// <summary>
        /// Joins family and type names with an underscore; for example, Floor and 200 give
        /// Floor_200.
        /// </summary>
        protected string GetNewTypeName(string sFamilyName, string sTypeName)
        {
            return sFamilyName + "_" + sTypeName;
        }

        /// <summary>
        /// Every user-facing message in this class goes through Utility.VALMEVIO_TR.
        /// </summary>
        protected string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
        /// <summary>
        /// 根据线坐标 查找符合的坡度线
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private ModelLine FindSlopeLine(Line line)
        {
            // Endpoints are compared as XYZ.ToString text. A line matches only when both ends
            // format identically and in the same direction, and only ModelLines in the
            // OST_SketchLines category are checked. The first match is returned, otherwise null.
            string sPoints = line.GetEndPoint(0).ToString();
            string ePoints = line.GetEndPoint(1).ToString();
            IList<Element> modelLines = Utility.FindElement(m_rvtDoc, typeof(CurveElement));
            foreach (Element e in modelLines)
            {
                ModelLine ml = e as ModelLine;
                if (ml == null)
                {
                    continue;
                }
                if ((int)BuiltInCategory.OST_SketchLines != e.Category.Id.IntegerValue)
                {
                    continue;
                }
                Line lineInExsit = (e as CurveElement).GeometryCurve as Line;
                if (null == lineInExsit)
                {
                    continue;
                }
                string sPointStart = lineInExsit.GetEndPoint(0).ToString();
                string ePoint = lineInExsit.GetEndPoint(1).ToString();
                if (sPoints == sPointStart && ePoints == ePoint)
                    return ml;
            }
            return null;
        }
    }
}
