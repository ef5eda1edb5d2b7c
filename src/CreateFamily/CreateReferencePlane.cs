/*
 * Maps the reference planes listed under the XML RefPlanes node onto a Revit family document. For
 * each node that is not an aided plane, a matcher chosen by the DataHelper convert method looks
 * for an existing built-in plane. A match is recorded in DataHelper.RefPlaneId together with its
 * offset from the node's origin, and a miss creates a new plane through CreateRefPlaneUtility.
 * Create then shifts the new planes by the offsets recorded for their normal and runs the sump
 * pit, MEP transition and beam passes, in that order, before it regenerates. All passes read
 * shared settings from the DataHelper singleton.
 */
using System;
using System.Globalization;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
    /// <summary>
    /// 创建族的参考平面
    /// </summary>
    public class CreateReferencePlane//建立参照平面
    {
        //XML文档
        private XmlDocument m_xmlDoc = null;
        //创建的族文件
        private Document m_rvtDoc = null;
       
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="rvtDoc">文档</param>
        /// <param name="xmlDoc">XML文档</param>
        public CreateReferencePlane(Document rvtDoc, XmlDocument xmlDoc)
        {
            //初始化成员变量
            m_rvtDoc = rvtDoc;
            // Both references are stored as given. Create checks them for null before it does any
            // work.
            m_xmlDoc = xmlDoc;
        }
        /// <summary>
        /// 创建方法
        /// </summary>
        /// <returns></returns>
        public bool Create()
        {
            // Without either document nothing can be matched, so the call reports failure before
            // the indent level is raised.
            if (null == m_rvtDoc || null == m_xmlDoc)
                return false;

            try
            {
                // This is paired with DecreaseIndent in the finally block, so every exit from the
                // try restores the indent level. That includes the early return when RefPlanes is
                // missing and the catch path.
                Utility.IncreaseIndent();

                // Holds the names of the reference planes already in the family. They are
                // collected once, before any plane is created, and handed to each creation call.
                List<string> lsRefPlaneName = new List<string>();
                // This list is fetched once and passed unchanged to every matcher for every node.
                IList<Element> listRefPlane = Utility.FindElement(m_rvtDoc, typeof(ReferencePlane));
                foreach (Element refPlane in listRefPlane)
                {
                    ReferencePlane rp = refPlane as ReferencePlane;
                    if (null == rp)
                        continue;

                    lsRefPlaneName.Add(rp.Name);
                }

                // A missing RefPlanes node fails the whole call, and the return still passes
                // through finally.
                XmlNode refPlanes = m_xmlDoc.SelectSingleNode("//InterOpToRevit/RefPlanes");
                if (null == refPlanes)
                    return false;

                // Holds the ids of planes created for nodes that had no built-in match. Only these
                // planes get the offset shift below.
                List<ElementId> lsNewRefPlaneId = new List<ElementId>();
                // Holds the built-in planes to move later for MEP transition families, keyed by
                // plane id with the move vector as the value.
                Dictionary<ElementId, XYZ> dictMoveOldRefPlane = new Dictionary<ElementId, XYZ>();
                // Holds, per node normal, the offset between a matched built-in plane and its
                // node's origin. Only the first offset stored under a key is kept.
                Dictionary<XYZ, double> dictRefPlaneDistance = new Dictionary<XYZ, double>();

                // Each child is passed together with the full child list, which the window matcher
                // needs to rank nodes by Y.
                foreach (XmlNode refPlaneNode in refPlanes.ChildNodes)
                {
                    CreateOneReferencePlane(refPlaneNode, refPlanes.ChildNodes, listRefPlane, lsRefPlaneName, lsNewRefPlaneId,
                        dictMoveOldRefPlane, dictRefPlaneDistance);
                }

                // Runs only when at least one built-in plane sat off its node's origin and at
                // least one plane was created.
                if (dictRefPlaneDistance.Count > 0 && lsNewRefPlaneId.Count > 0)
                {
                    foreach (ElementId id in lsNewRefPlaneId)
                    {
                        ReferencePlane rp = m_rvtDoc.GetElement(id) as ReferencePlane;
                        if (null == rp)
                            continue;

                        // The first recorded normal parallel to the plane decides the shift. The
                        // break stops a second entry from shifting the same plane again.
                        foreach (KeyValuePair<XYZ, double> pair in dictRefPlaneDistance)
                        {
                            XYZ normal = pair.Key;
                            // Testing the negated normal as well accepts a created plane that
                            // faces the opposite way from the recorded normal.
                            if (!normal.IsAlmostEqualTo(rp.Normal) && !normal.IsAlmostEqualTo(rp.Normal.Negate()))
                                continue;

                            // The step runs opposite the recorded normal by the offset recorded
                            // along it, the same move the built-in plane needed. With normal
                            // (0,-1,0) and distance 2.5 the plane moves by (0,2.5,0).
                            XYZ moveDir = normal.Negate();
                            moveDir = moveDir.Multiply(pair.Value);
                            ElementTransformUtils.MoveElement(m_rvtDoc, id, moveDir);

                            break;
                        }
                    }
                }

                // Each follow-up pass checks its own condition in DataHelper and returns at once
                // when it does not apply, so calling all three leaves other families unchanged.
                ConvertSumpPitReferencePlane();

                MoveMEPTransitionRefPlane(dictMoveOldRefPlane);

                MoveBeamReferencePlane();

                // Regenerates once, after all moves, so the document geometry reflects every shift
                // before Create returns.
                m_rvtDoc.Regenerate();
            }
            catch(Exception ex)
            {
                // Any exception from a matcher, a parsed id or number, or a move is shown through
                // Utility and turned into a false result.
                Utility.ShowError(ex);
                return false;
            }
            finally
            {
                Utility.DecreaseIndent();
            }

            return true;
        }

        private void ConvertSumpPitReferencePlane()
        {
            // Only sump pit conversions need the foundation bottom plane id and the floor bottom
            // reference.
            if (DataHelper.GetInstance().VALMEVIOCategory != "BIC_SUMP_PIT")
                return;

            {
                string str = "筏板基础底面参考平面";
                // Looks up the node by its name attribute. When no such node exists, the stored id
                // is left as it was.
                XmlNode refPlaneNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/RefPlanes/RefPlane[@name='" + str + "']");
                if (null != refPlaneNode)
                {
                    // long.Parse throws on a non-numeric id, and that exception surfaces in
                    // Create's catch.
                    DataHelper.GetInstance().SumpPitFoundationBottomPlaneId = long.Parse(refPlaneNode.Attributes["id"].Value);
                }
            }

            // Only the first floor in the family is examined, and nothing is stored when the
            // family has no floor.
            IList<Element> listFloor = Utility.FindElement(m_rvtDoc, typeof(Floor));
            if (0 != listFloor.Count)
            {
                Floor rvtFloor = listFloor[0] as Floor;
                if (null == rvtFloor)
                    return;

                Options opt = new Options();
                // Faces carry references only when ComputeReferences is set, and the face
                // reference is what gets stored below.
                opt.ComputeReferences = true;
                GeometryElement geoElem = listFloor[0].get_Geometry(opt);
                IEnumerator<GeometryObject> geoIter = geoElem.GetEnumerator();
                while (geoIter.MoveNext())
                {
                    GeometryObject geoObject = geoIter.Current;
                    if (geoObject is Solid)
                    {
                        Solid solid = geoObject as Solid;
                        FaceArray faceArray = solid.Faces;
                        foreach (Face face in faceArray)  // go though each face of the Solid
                        {
                            PlanarFace plane = face as PlanarFace;
                            if (null == plane)
                                continue;

                            XYZ normal = Utility.GetNormal(plane);
                            // A planar face whose normal points straight down, (0,0,-1), is taken
                            // as the floor's bottom face.
                            if (normal.IsAlmostEqualTo(XYZ.BasisZ.Negate()))
                            {
                                DataHelper.GetInstance().SumpPitRevitFloorBottomRef = plane.Reference;
                                // The break leaves only the face loop. If a later solid also has a
                                // downward face, its reference replaces the stored one.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 取参考平面的参数:平面类型和定义原点
        /// </summary>
        /// <param name="refPlane">参考平面</param>
        /// <param name="refPlaneType">平面类型</param>
        /// <param name="bDefOrigin">是否定义原点</param>
        /// <returns></returns>
        public static bool GetReferencePlaneParameter(ReferencePlane refPlane, ref ReferencePlaneType refPlaneType, ref bool bDefOrigin)
        {
            // The defaults apply when the plane has neither parameter. The method always returns
            // true, and its callers ignore the result.
            refPlaneType = ReferencePlaneType.NoReference;
            bDefOrigin = false;

            foreach (Parameter param in refPlane.Parameters)
            {
                InternalDefinition def = param.Definition as InternalDefinition;
                if (null == def)
                    continue;

                // The built-in parameter is compared by its integer id, and that parameter's
                // integer value is cast straight to ReferencePlaneType.
                if (-1004003 == (int)def.BuiltInParameter)
                {
                    refPlaneType = (ReferencePlaneType)param.AsInteger();
                }
                else if (-1004002 == (int)def.BuiltInParameter)
                {
                    // Any value other than 1 counts as not defining the origin.
                    bDefOrigin = 1 == param.AsInteger();
                }
            }

            return true;
        }

        /// <summary>
        /// 取外公共参考平面的Y距离最大的参考平面
        /// </summary>
        /// <param name="refPlaneNodes">RefPlane节点</param>
        /// <param name="isExt">是否外公共参考平面</param>
        /// <returns>返回Y距离最大的参考平面的Id</returns>
        private string GetPlaneId(XmlNodeList refPlaneNodes, bool isExt)
        {
            // An empty id is returned when no node lies on the requested side of Y = 0.
            string strPlaneId = string.Empty;
            double dY = 0.0;
            // The sign flips the comparison: +1 keeps the largest positive Y and -1 keeps the most
            // negative Y. With node Y values 100, 250, -80 and -300, the exterior call returns the
            // node at 250 and the interior call returns the node at -300.
            int iSign = isExt ? 1 : -1;

            foreach (XmlNode refPlaneNode in refPlaneNodes)
            {
                // A node without an id or origin attribute throws here, because the missing
                // attribute is null.
                string id = refPlaneNode.Attributes["id"].Value;
                double planeY = Utility.String2Point(refPlaneNode.Attributes["origin"].Value).Y;
                // The comparison is strict and starts from 0, so a node exactly at Y = 0 never
                // wins, and among nodes with equal Y the first one is kept.
                if (iSign * planeY > iSign * dY)
                {
                    dY = planeY;
                    strPlaneId = id;
                }
            }

            return strPlaneId;
        }

        /// <summary>
        /// 找窗构件的某一内建参考平面。
        /// </summary>
        /// <param name="refPlaneNode">xml节点中的参考平面</param>
        /// <param name="listRefPlane">族中的平面集合</param>
        /// <returns> 找到则返回对应参考平面的Id,否则返回ElementId.InvalidElementId</returns>
        private ElementId FindWindowReferencePlane(XmlNode refPlaneNode, XmlNodeList refPlaneNodes, IList<Element> listRefPlane)
        {
            // Both rankings are recomputed for every node, and their result does not depend on
            // which node is being matched.
            string strMaxExtPlaneId = GetPlaneId(refPlaneNodes, true);
            string strMaxIntPlaneId = GetPlaneId(refPlaneNodes, false);
            string id = refPlaneNode.Attributes["id"].Value;

            string strPlaneType = refPlaneNode.Attributes["refPlaneType"].Value;
            // Only built-in nodes are matched. Every other type returns InvalidElementId, so the
            // caller creates a new plane.
            if ("RPT_BUILDIN" != strPlaneType)
                return ElementId.InvalidElementId;

            string strProjectType = refPlaneNode.Attributes["refPlaneProjectType"].Value;
            XYZ normal = Utility.String2Point(refPlaneNode.Attributes["normal"].Value);
            XYZ origin = Utility.String2Point(refPlaneNode.Attributes["origin"].Value);
            // Revit planes are tried in list order, and the first one that passes any test is
            // returned, so the order of the tests decides ties.
            foreach (Element e in listRefPlane)
            {
                ReferencePlane rp = e as ReferencePlane;
                if (null == rp)
                    continue;

                bool bDefOrigin = false;
                ReferencePlaneType planeType = ReferencePlaneType.NoReference;
                GetReferencePlaneParameter(rp, ref planeType, ref bDefOrigin);

                Plane plane = Utility.GetPlane(rp);
                // The node's origin is in millimetres and the plane's origin is in feet. This test
                // compares them only at the zero origin, where the units do not matter.
                if (normal.IsAlmostEqualTo(new XYZ(0, -1.0, 0)) && 
                    origin.IsAlmostEqualTo(XYZ.Zero) && 
                    plane.Origin.IsAlmostEqualTo(origin) && 
                    rp.Normal.IsAlmostEqualTo(normal))
                {
                    return rp.Id;
                }

                if ("RPRT_LEFT_RIGHT_CENTER" == strProjectType && ReferencePlaneType.LeftRightCenter == planeType)
                {
                    return rp.Id;
                }
                else if ("RPRT_LEFT" == strProjectType && planeType == ReferencePlaneType.Left)
                {
                    return rp.Id;
                }
                else if ("RPRT_RIGHT" == strProjectType && ReferencePlaneType.Right == planeType)
                {
                    return rp.Id;
                }

                // Only sign tests apply here, and they hold in either unit. Of all positive-Y
                // nodes, only the one farthest out is mapped onto a built-in plane. The others
                // fall through and later get new planes.
                if (normal.IsAlmostEqualTo(new XYZ(0, -1.0, 0)) &&
                    origin.Y > MathHelper.EpsilonEx && 
                    plane.Origin.Y > MathHelper.EpsilonEx && 
                    rp.Normal.IsAlmostEqualTo(normal))
                {
                    if (strMaxExtPlaneId == id)
                        return rp.Id;
                }
                else if (normal.IsAlmostEqualTo(new XYZ(0, -1.0, 0)) && 
                    origin.Y < -MathHelper.EpsilonEx && 
                    plane.Origin.Y < -MathHelper.EpsilonEx && 
                    rp.Normal.IsAlmostEqualTo(normal))
                {
                    if (strMaxIntPlaneId == id)
                        return rp.Id;
                }
                else if (normal.IsAlmostEqualTo(new XYZ(0, 0, 1.0)) && 
                    origin.IsAlmostEqualTo(XYZ.Zero) && 
                    ReferencePlaneType.Bottom == planeType)
                {
                    return rp.Id;
                }
                else if ("RPRT_TOP" == strProjectType && ReferencePlaneType.Top == planeType)
                {
                    return rp.Id;
                }
            }

            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// 找门构件的某一内建参考平面。
        /// </summary>
        /// <param name="refPlaneNode">xml节点中的参考平面</param>
        /// <param name="listRefPlane">族中的平面集合</param>
        /// <returns>找到则返回对应参考平面的Id,否则返回ElementId.InvalidElementId</returns>
        private ElementId FindDoorReferencePlane(XmlNode refPlaneNode, IList<Element> listRefPlane)
        {
            string strPlaneType = refPlaneNode.Attributes["refPlaneType"].Value;
            if ("RPT_BUILDIN" != strPlaneType)
                return ElementId.InvalidElementId;

            string strProjectType = refPlaneNode.Attributes["refPlaneProjectType"].Value;
            string name = refPlaneNode.Attributes["name"].Value;
            XYZ normal = Utility.String2Point(refPlaneNode.Attributes["normal"].Value);
            XYZ origin = Utility.String2Point(refPlaneNode.Attributes["origin"].Value);
            // As with windows, the first Revit plane that passes any branch wins.
            foreach (Element e in listRefPlane)
            {
                ReferencePlane rp = e as ReferencePlane;
                if (null == rp)
                    continue;

                bool bDefOrigin = false;
                ReferencePlaneType planeType = ReferencePlaneType.NoReference;
                GetReferencePlaneParameter(rp, ref planeType, ref bDefOrigin);

                Plane plane = Utility.GetPlane(rp);
                if ("RPRT_LEFT_RIGHT_CENTER" == strProjectType && ReferencePlaneType.LeftRightCenter == planeType)
                {
                    return rp.Id;
                }
                else if ("RPRT_LEFT" == strProjectType && (int)planeType == 0 || VALMEVIO_TR("左") == name && planeType == ReferencePlaneType.Left)
                {
                    return rp.Id;
                }
                else if ("RPRT_RIGHT" == strProjectType && ReferencePlaneType.Right == planeType || VALMEVIO_TR("右") == name && ReferencePlaneType.Right == planeType)
                {
                    return rp.Id;
                }
                else if (normal.IsAlmostEqualTo(new XYZ(0, -1.0, 0)) && 
                    origin.Y > MathHelper.EpsilonEx && 
                    plane.Origin.Y > MathHelper.EpsilonEx && 
                    rp.Normal.IsAlmostEqualTo(normal))
                {
                    return rp.Id;
                }
                else if (normal.IsAlmostEqualTo(new XYZ(0, -1.0, 0)) && 
                    origin.Y < -MathHelper.EpsilonEx && 
                    plane.Origin.Y < -MathHelper.EpsilonEx && 
                    rp.Normal.IsAlmostEqualTo(normal))
                {
                    return rp.Id;
                }
                else if (normal.IsAlmostEqualTo(new XYZ(0, -1.0, 0)) && 
                    origin.IsAlmostEqualTo(XYZ.Zero) && 
                    plane.Origin.IsAlmostEqualTo(origin) && 
                    rp.Normal.IsAlmostEqualTo(normal))
                {
                    return rp.Id;
                }
                else if ("RPRT_TOP" == strProjectType && ReferencePlaneType.Top == planeType || VALMEVIO_TR("门的高度") == name && ReferencePlaneType.Top == planeType)
                {
                    return rp.Id;
                }
                else if ("RPRT_TOP_BOTTOM_CENTER" == strProjectType)
                {
                    return CreateLevel.FindDoorLevel(m_rvtDoc, refPlaneNode);
                }
            }

            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// 找柱构件的内建参考平面
        /// </summary>
        /// <param name="refPlaneNode">xml节点中的参考平面</param>
        /// <param name="listRefPlane">族中的平面集合</param>
        /// <returns>找到则返回对应参考平面的Id,否则返回ElementId.InvalidElementId</returns>
        private ElementId FindColumnReferencePlane(XmlNode refPlaneNode, IList<Element> listRefPlane)
        {
            string strPlaneType = refPlaneNode.Attributes["refPlaneType"].Value;
            if ("RPT_BUILDIN" != strPlaneType)
                return ElementId.InvalidElementId;

            string strProjectType = refPlaneNode.Attributes["refPlaneProjectType"].Value;
            string name = refPlaneNode.Attributes["name"].Value;
            XYZ normal = Utility.String2Point(refPlaneNode.Attributes["normal"].Value);
            XYZ origin = Utility.String2Point(refPlaneNode.Attributes["origin"].Value);
            foreach (Element e in listRefPlane)
            {
                ReferencePlane rp = e as ReferencePlane;
                if (null == rp)
                    continue;

                bool bDefOrigin = false;
                ReferencePlaneType planeType = ReferencePlaneType.NoReference;
                GetReferencePlaneParameter(rp, ref planeType, ref bDefOrigin);

                Plane plane = Utility.GetPlane(rp);
                if ("RPRT_LEFT_RIGHT_CENTER" == strProjectType && ReferencePlaneType.LeftRightCenter == planeType)
                {
                    return rp.Id;
                }
                else if ("RPRT_FRONT_BACK_CENTER" == strProjectType && ReferencePlaneType.FrontBackCenter == planeType)
                {
                    return rp.Id;
                }
                else if ("RPRT_LEFT" == strProjectType && (int)planeType == 0 || VALMEVIO_TR("左") == name && planeType == ReferencePlaneType.Left)
                {
                    return rp.Id;
                }
                else if ("RPRT_RIGHT" == strProjectType && ReferencePlaneType.Right == planeType || VALMEVIO_TR("右") == name && ReferencePlaneType.Right == planeType)
                {
                    return rp.Id;
                }
                else if ("RPRT_FRONT" == strProjectType && ReferencePlaneType.Front == planeType || VALMEVIO_TR("高底") == name && ReferencePlaneType.Front == planeType)
                {
                    return rp.Id;
                }
                else if ("RPRT_BACK" == strProjectType && ReferencePlaneType.Back == planeType || VALMEVIO_TR("高顶") == name && ReferencePlaneType.Back == planeType)
                {
                    return rp.Id;
                }
                else if ("RPRT_TOP_BOTTOM_CENTER" == strProjectType &&
                    normal.IsAlmostEqualTo(new XYZ(0, 0, 1)) &&
                    origin.IsAlmostEqualTo(XYZ.Zero) &&
                    plane.Origin.IsAlmostEqualTo(origin) &&
                    rp.Normal.IsAlmostEqualTo(normal))
                {
                    return rp.Id;
                }
                else if (normal.IsAlmostEqualTo(new XYZ(0, 0, 1)) && 
                    origin.Z > MathHelper.EpsilonEx)
                {
                    return CreateLevel.FindColumnLevel(m_rvtDoc);
                }
            }

            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// 找梁构件的内建参考平面
        /// </summary>
        /// <param name="refPlaneNode">xml节点中的参考平面</param>
        /// <param name="listRefPlane">族中的平面集合</param>
        /// <returns>找到则返回对应参考平面的Id,否则返回ElementId.InvalidElementId</returns>
        private ElementId FindBeamReferencePlane(XmlNode refPlaneNode, IList<Element> listRefPlane)
        {
            string strPlaneType = refPlaneNode.Attributes["refPlaneType"].Value;
            if ("RPT_BUILDIN" != strPlaneType)
                return ElementId.InvalidElementId;

            string strProjectType = refPlaneNode.Attributes["refPlaneProjectType"].Value;
            XYZ normal = Utility.String2Point(refPlaneNode.Attributes["normal"].Value);
            XYZ origin = Utility.String2Point(refPlaneNode.Attributes["origin"].Value);
            foreach (Element e in listRefPlane)
            {
                ReferencePlane rp = e as ReferencePlane;
                if (null == rp)
                    continue;

                bool bDefOrigin = false;
                ReferencePlaneType planeType = ReferencePlaneType.NoReference;
                GetReferencePlaneParameter(rp, ref planeType, ref bDefOrigin);

                Plane plane = Utility.GetPlane(rp);
                // Plane types are compared here by integer codes. Codes 32 and 33 are the same
                // ones that MoveBeamReferencePlane later re-spaces by width.
                if ("RPRT_LEFT_RIGHT_CENTER" == strProjectType && 32 == (int)planeType)
                {
                    return rp.Id;
                }
                else if ("RPRT_FRONT_BACK_CENTER" == strProjectType && ReferencePlaneType.FrontBackCenter == planeType)
                {
                    return rp.Id;
                }
                else if ("RPRT_TOP_BOTTOM_CENTER" == strProjectType && ReferencePlaneType.TopBottomCenter == planeType)
                {
                    return rp.Id;
                }
                else if (normal.IsAlmostEqualTo(new XYZ(-1.0, 0, 0)) && 
                    origin.X > MathHelper.EpsilonEx && 
                    33 == (int)planeType)
                {
                    return rp.Id;
                }
            }

            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// 找风管配件建的内建参考平面
        /// </summary>
        /// <param name="refPlaneNode">xml节点中的参考平面</param>
        /// <param name="listRefPlane">族中的平面集合</param>
        /// <returns>找到则返回对应参考平面的Id,否则返回ElementId.InvalidElementId</returns>
        private ElementId FindDuctFittingReferencePlane(XmlNode refPlaneNode, IList<Element> listRefPlane)
        {
            string strPlaneType = refPlaneNode.Attributes["refPlaneType"].Value;
            if ("RPT_BUILDIN" != strPlaneType)
                return ElementId.InvalidElementId;

            string strProjectType = refPlaneNode.Attributes["refPlaneProjectType"].Value;
            XYZ normal = Utility.String2Point(refPlaneNode.Attributes["normal"].Value);
            XYZ origin = Utility.String2Point(refPlaneNode.Attributes["origin"].Value);

            // Only elbow and transition templates have matching rules. For any other template
            // every built-in node gets a new plane.
            if (MEPTemplateType.MEPElbowComponent == DataHelper.GetInstance().FamilyContentPartType)
            {
                foreach (Element e in listRefPlane)
                {
                    ReferencePlane rp = e as ReferencePlane;
                    if (null == rp)
                        continue;

                    Plane plane = Utility.GetPlane(rp);

                    bool bDefOrigin = false;
                    ReferencePlaneType planeType = ReferencePlaneType.NoReference;
                    GetReferencePlaneParameter(rp, ref planeType, ref bDefOrigin);

                    // In elbows, the three centre nodes map to planes that define the origin and
                    // whose normal is -Y, +X or +Z respectively.
                    if (("RPRT_FRONT_BACK_CENTER" == strProjectType && bDefOrigin && rp.Normal.IsAlmostEqualTo(new XYZ(0, -1.0, 0))))
                    {
                        return rp.Id;
                    }

                    if (("RPRT_LEFT_RIGHT_CENTER" == strProjectType && bDefOrigin && rp.Normal.IsAlmostEqualTo(new XYZ(1.0, 0, 0))))
                    {
                        return rp.Id;
                    }
                    else if (("RPRT_TOP_BOTTOM_CENTER" == strProjectType && bDefOrigin && 
                        rp.Normal.IsAlmostEqualTo(new XYZ(0, 0, 1)))) 
                    {
                        return rp.Id;
                    }
                    else if (normal.IsAlmostEqualTo(new XYZ(0, -1.0, 0)) && 
                        rp.Normal.IsAlmostEqualTo(normal) && 
                        origin.Y > MathHelper.EpsilonEx && 
                        plane.Origin.Y > MathHelper.EpsilonEx)
                    {
                        return rp.Id;
                    }
                    else if (normal.IsAlmostEqualTo(new XYZ(1.0, 0, 0)) && 
                        rp.Normal.IsAlmostEqualTo(normal) && 
                        origin.X < -MathHelper.EpsilonEx && 
                        plane.Origin.X < -MathHelper.EpsilonEx)
                    {
                        return rp.Id;
                    }
                }
            }
            else if (MEPTemplateType.MEPTransitionComponent == DataHelper.GetInstance().FamilyContentPartType)
            {
                foreach (Element e in listRefPlane)
                {
                    ReferencePlane rp = e as ReferencePlane;
                    if (null == rp)
                        continue;

                    Plane plane = Utility.GetPlane(rp);

                    bool bDefOrigin = false;
                    ReferencePlaneType planeType = ReferencePlaneType.NoReference;
                    GetReferencePlaneParameter(rp, ref planeType, ref bDefOrigin);

                    if (("RPRT_FRONT_BACK_CENTER" == strProjectType && bDefOrigin && rp.Normal.IsAlmostEqualTo(new XYZ(0, -1.0, 0))))
                    {
                        return rp.Id;
                    }
                    else if (normal.IsAlmostEqualTo(new XYZ(0, -1.0, 0)) && 
                        origin.Y < -301 && 
                        !bDefOrigin && 
                        rp.Normal.IsAlmostEqualTo(new XYZ(0, 1.0, 0)) && 
                        Utility.FeetTomm(plane.Origin.Y) < -305)
                    {
                        return rp.Id;
                    }
                    else if (normal.IsAlmostEqualTo(new XYZ(0, 1.0, 0)) && 
                        origin.IsAlmostEqualTo(XYZ.Zero) && 
                        !bDefOrigin && 
                        rp.Normal.IsAlmostEqualTo(new XYZ(0, 1.0, 0)) && 
                        Math.Abs(plane.Origin.Y) < MathHelper.EpsilonEx)
                    {
                        return rp.Id;
                    }

                    // A plane that failed every branch of the first chain is still tested against
                    // the centre and remaining side rules below.
                    if ("RPRT_LEFT_RIGHT_CENTER" == strProjectType && bDefOrigin && rp.Normal.IsAlmostEqualTo(new XYZ(1.0, 0, 0)))
                    {
                        return rp.Id;
                    }
                    else if ("RPRT_TOP_BOTTOM_CENTER" == strProjectType && bDefOrigin && 
                        rp.Normal.IsAlmostEqualTo(new XYZ(0, 0, 1)) &&
                        Math.Abs(plane.Origin.Z) < MathHelper.EpsilonEx)
                    {
                        return rp.Id;
                    }
                    else if (normal.IsAlmostEqualTo(new XYZ(0, 0, -1.0)) && 
                        origin.IsAlmostEqualTo(XYZ.Zero) && 
                        !bDefOrigin && 
                        rp.Normal.IsAlmostEqualTo(new XYZ(0, 0, 1)) && 
                        Math.Abs(plane.Origin.Z) < MathHelper.EpsilonEx)
                    {
                        return rp.Id;
                    }
                    else if (normal.IsAlmostEqualTo(new XYZ(0, 0, -1.0)) && 
                        origin.Z < -301 && 
                        !bDefOrigin && 
                        rp.Normal.IsAlmostEqualTo(new XYZ(0, 0, 1)) && 
                        Utility.FeetTomm(plane.Origin.Z) < -305)
                    {
                        return rp.Id;
                    }
                    else if (normal.IsAlmostEqualTo(new XYZ(1.0, 0, 0)) && 
                        origin.X > MathHelper.EpsilonEx && 
                        !bDefOrigin && 
                        rp.Normal.IsAlmostEqualTo(new XYZ(1.0, 0, 0)) && 
                        plane.Origin.X > MathHelper.EpsilonEx)
                    {
                        return rp.Id;
                    }
                }
            }

            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// 找线构件的内建参考平面。
        /// </summary>
        /// <param name="refPlaneNode">xml节点中的参考平面</param>
        /// <param name="listRefPlane">族中的平面集合</param>
        /// <returns>找到则返回对应参考平面的Id,否则返回ElementId.InvalidElementId</returns>
        private ElementId FindLineReferencePlane(XmlNode refPlaneNode, IList<Element> listRefPlane)
        {
            string strPlaneType = refPlaneNode.Attributes["refPlaneType"].Value;
            if ("RPT_BUILDIN" != strPlaneType)
                return ElementId.InvalidElementId;

            string strProjectType = refPlaneNode.Attributes["refPlaneProjectType"].Value;
            XYZ normal = Utility.String2Point(refPlaneNode.Attributes["normal"].Value);
            foreach (Element e in listRefPlane)
            {
                ReferencePlane rp = e as ReferencePlane;
                if (null == rp)
                    continue;

                bool bDefOrigin = false;
                ReferencePlaneType planeType = ReferencePlaneType.NoReference;
                GetReferencePlaneParameter(rp, ref planeType, ref bDefOrigin);

                // Only front-back centre, left-right centre, right and top-bottom centre nodes can
                // match here. Other built-in nodes get new planes.
                if ("RPRT_FRONT_BACK_CENTER" == strProjectType && ReferencePlaneType.FrontBackCenter == planeType)
                {
                    return rp.Id;
                }
                else if ("RPRT_LEFT_RIGHT_CENTER" == strProjectType && planeType == ReferencePlaneType.Left)
                {
                    return rp.Id;
                }
                else if ("RPRT_RIGHT" == strProjectType && ReferencePlaneType.Right == planeType)
                {
                    return rp.Id;
                }
                else if ("RPRT_TOP_BOTTOM_CENTER" == strProjectType && 
                    ReferencePlaneType.NoReference == planeType && 
                    bDefOrigin && 
                    rp.Normal.IsAlmostEqualTo(normal))
                {
                    return rp.Id;
                }
            }

            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// 找构件的某一内建参考平面。
        /// </summary>
        /// <param name="refPlaneNode">xml节点中的参考平面</param>
        /// <param name="listRefPlane">族中的平面集合</param>
        /// <returns>找到则返回对应参考平面的Id,否则返回ElementId.InvalidElementId</returns>
        private ElementId FindReferencePlane(XmlNode refPlaneNode, IList<Element> listRefPlane)
        {
            string strPlaneType = refPlaneNode.Attributes["refPlaneType"].Value;
            if ("RPT_BUILDIN" != strPlaneType)
                return ElementId.InvalidElementId;

            string strProjectType = refPlaneNode.Attributes["refPlaneProjectType"].Value;
            XYZ normal = Utility.String2Point(refPlaneNode.Attributes["normal"].Value);
            foreach (Element e in listRefPlane)
            {
                ReferencePlane rp = e as ReferencePlane;
                if (null == rp)
                    continue;

                bool bDefOrigin = false;
                ReferencePlaneType planeType = ReferencePlaneType.NoReference;
                GetReferencePlaneParameter(rp, ref planeType, ref bDefOrigin);

                // Only the three centre nodes can match, and every other built-in node gets a new
                // plane.
                if ("RPRT_FRONT_BACK_CENTER" == strProjectType && ReferencePlaneType.FrontBackCenter == planeType)
                {
                    return rp.Id;
                }
                else if ("RPRT_LEFT_RIGHT_CENTER" == strProjectType && ReferencePlaneType.LeftRightCenter == planeType)
                {
                    return rp.Id;
                }
                else if ("RPRT_TOP_BOTTOM_CENTER" == strProjectType && 
                    ReferencePlaneType.NoReference == planeType && 
                    bDefOrigin && 
                    rp.Normal.IsAlmostEqualTo(normal))
                {
                    return rp.Id;
                }
            }

            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// 根据内建参考平面移动修改后的MEP转换构件
        /// </summary>
        /// <param name="dictMoveOldRefPlane"></param>
        private void MoveMEPTransitionRefPlane(Dictionary<ElementId, XYZ> dictMoveOldRefPlane)
        {
            // Nothing happens unless this is a transition family and CreateOneReferencePlane
            // queued at least one built-in plane to move.
            if (MEPTemplateType.MEPTransitionComponent != DataHelper.GetInstance().FamilyContentPartType || 0 == dictMoveOldRefPlane.Count)
                return;

            List<ElementId> lstLockDim = new List<ElementId>();

            IList<ElementFilter> filterList = new List<ElementFilter>();
            // Constraint elements are collected too, but only those that cast to Dimension and sit
            // in the dimension category are handled below.
            filterList.Add(new ElementCategoryFilter(BuiltInCategory.OST_Dimensions));
            filterList.Add(new ElementCategoryFilter(BuiltInCategory.OST_Constraints));
            LogicalOrFilter logicOrFilter = new LogicalOrFilter(filterList);

            FilteredElementCollector elementCollector = new FilteredElementCollector(m_rvtDoc);
            var problemElements = elementCollector.WherePasses(logicOrFilter).ToElements();
            foreach (Element e in problemElements)
            {
                Dimension dim = e as Dimension;
                if (null == dim)
                    continue;

                if (null == dim.References)
                    continue;

                if ((int)BuiltInCategory.OST_Dimensions != dim.Category.Id.IntegerValue)
                    continue;

                // Only linear dimensions are unlocked and relocked.
                if (DimensionShape.Linear != dim.DimensionShape)
                    continue;

                foreach (Reference r in dim.References)
                {
                    // A dimension is unlocked as soon as one of its references is a plane about to
                    // move. On a second such reference it is already unlocked and skipped, so its
                    // id is recorded once.
                    if (!dictMoveOldRefPlane.ContainsKey(r.ElementId))
                        continue;

                    if (!dim.IsLocked)
                        continue;

                    // A locked dimension holds the distance between its references, so it is
                    // released before the planes move.
                    dim.IsLocked = false;
                    lstLockDim.Add(dim.Id);
                }
            }

            foreach (KeyValuePair<ElementId, XYZ> pair in dictMoveOldRefPlane)
            {
                // Each vector was computed in CreateOneReferencePlane as the negated node normal
                // times the measured spacing.
                ElementTransformUtils.MoveElement(m_rvtDoc, pair.Key, pair.Value);
            }

            foreach (ElementId id in lstLockDim)
            {
                Dimension dim = m_rvtDoc.GetElement(id) as Dimension;
                if (null == dim)
                    continue;

                // Locks are restored only on dimensions this method unlocked. Dimensions that were
                // unlocked beforehand stay unlocked.
                dim.IsLocked = true;
            }
        }

        /// <summary>
        /// 根据宽度调整梁构件的参考平面
        /// </summary>
        private void MoveBeamReferencePlane()
        {
            // Only structural framing families are re-spaced.
            if (BuiltInCategory.OST_StructuralFraming != DataHelper.GetInstance().ConvertMethod)
                return;

            // Takes the value of the first family parameter with this bpName in any family type.
            // Without that parameter or its value, nothing moves.
            XmlNode lineFamilyLengthBuiltInParameterParam = m_xmlDoc.SelectSingleNode("//InterOpToRevit/FamilyTypes/FamilyType/familyParameter[@bpName='LineFamilyLengthBuiltInParameter']");
            if (null == lineFamilyLengthBuiltInParameterParam)
                return;

            XmlAttribute valueAttr = lineFamilyLengthBuiltInParameterParam.Attributes["value"];
            if (null == valueAttr)
                return;

            // The value is parsed with the invariant culture, so a decimal point is expected in
            // every locale. It is treated as millimetres and converted to feet below, and a bad
            // value throws into Create's catch.
            double width = double.Parse(valueAttr.Value, CultureInfo.InvariantCulture);

            XYZ movePlane1 = null;
            XYZ movePlane2 = null;

            IList<Element> listRefPlane = Utility.FindElement(m_rvtDoc, typeof(ReferencePlane));
            foreach (Element e in listRefPlane)
            {
                ReferencePlane rp = e as ReferencePlane;
                if (null == rp)
                    continue;

                foreach (Parameter param in rp.Parameters)
                {
                    InternalDefinition def = param.Definition as InternalDefinition;
                    if (null == def)
                        continue;

                    if (-1004003 != (int)def.BuiltInParameter)
                        continue;

                    // A code 32 plane is moved so that its X equals -width/2. With a width of 300
                    // mm the target is -150 mm, about -0.492 ft, so a plane at X = 0 moves by
                    // -0.492 ft along X.
                    if (32 == param.AsInteger())
                    {
                        XYZ point = Utility.mmToFeet(-XYZ.BasisX * (width / 2.0));
                        // The signed X offset to the target is used, so the plane moves outward
                        // or inward as needed.
                        double dist = point.X - Utility.GetPlane(rp).Origin.X;
                        movePlane1 = XYZ.BasisX * dist;

                        ElementTransformUtils.MoveElement(m_rvtDoc, rp.Id, movePlane1);
                        break;
                    }
                    else if (33 == param.AsInteger())
                    {
                        XYZ point = Utility.mmToFeet(XYZ.BasisX * (width / 2.0));
                        double dist = point.X - Utility.GetPlane(rp).Origin.X;
                        movePlane2 = XYZ.BasisX * dist;

                        ElementTransformUtils.MoveElement(m_rvtDoc, rp.Id, movePlane2);
                        break;
                    }
                }

                // The loop stops once both vectors exist. If either plane is missing, the whole
                // list is scanned.
                if (null != movePlane1 && null != movePlane2)
                    break;
            }

            // In the second pass, a code 34 plane takes the code 32 shift and a code 35 plane
            // takes the code 33 shift, so each pair moves together.
            foreach (Element e in listRefPlane)
            {
                ReferencePlane rp = e as ReferencePlane;
                if (null == rp)
                    continue;

                foreach (Parameter param in rp.Parameters)
                {
                    InternalDefinition def = param.Definition as InternalDefinition;
                    if (null == def)
                        continue;

                    if (-1004003 != (int)def.BuiltInParameter)
                        continue;

                    if (34 == param.AsInteger())
                    {
                        if (null != movePlane1)
                        {
                            ElementTransformUtils.MoveElement(m_rvtDoc, rp.Id, movePlane1);
                            // Clearing the vector means each shift is applied to one plane only,
                            // and a second code 34 plane is left in place.
                            movePlane1 = null;
                        }

                        break;
                    }
                    else if (35 == param.AsInteger())
                    {
                        if (null != movePlane2)
                        {
                            ElementTransformUtils.MoveElement(m_rvtDoc, rp.Id, movePlane2);
                            movePlane2 = null;
                        }

                        break;
                    }
                }

                // The loop ends once neither vector is pending. A vector that was never computed
                // counts as used, so with no code 32 or 33 planes the loop ends after its first
                // plane.
                if (null == movePlane1 && null == movePlane2)
                    break;
            }
        }

        /// <summary>
        /// 通过输入的refPlaneNode节点创建一个参考平面
        /// </summary>
        /// <param name="refPlaneNode">RefPlane节点</param>
        /// <param name="refPlaneNodes">所有RefPlane节点</param>
        /// <param name="listRefPlane">此族中的所有参考平面</param>
        /// <param name="lsRefPlaneName">此族中的所有参考平面名称</param>
        /// <param name="lsNewRefPlaneId">此族中新创建的参考平面Id列表</param>
        /// <param name="dictMoveOldRefPlane">MEP转换构件相关信息</param>
        /// <param name="dictRefPlaneDistance">参考平面方向与距离的对应关系</param>
        private void CreateOneReferencePlane(XmlNode refPlaneNode, XmlNodeList refPlaneNodes, IList<Element> listRefPlane, List<string> lsRefPlaneName,
            List<ElementId> lsNewRefPlaneId, Dictionary<ElementId, XYZ> dictMoveOldRefPlane, Dictionary<XYZ, double> dictRefPlaneDistance)
        {
            // Every node must have id and name attributes, and a missing one throws before any
            // matching.
            string id = refPlaneNode.Attributes["id"].Value;
            string name = refPlaneNode.Attributes["name"].Value;

            // 过滤辅助参考平面
            string strPlaneType = refPlaneNode.Attributes["refPlaneType"].Value;
            // Aided planes are neither matched nor created, so they get no entry in RefPlaneId.
            if ("RPT_AIDED" == strPlaneType)
                return;

            ElementId refPlaneId;

            // 找Revit族中已有的内建参考平面
            switch (DataHelper.GetInstance().ConvertMethod)
            {
                case BuiltInCategory.OST_DuctFitting:
                    refPlaneId = FindDuctFittingReferencePlane(refPlaneNode, listRefPlane);
                    break;
                case BuiltInCategory.OST_StructuralFraming:
                    refPlaneId = FindBeamReferencePlane(refPlaneNode, listRefPlane);
                    break;
                case BuiltInCategory.OST_StructuralColumns:
                case BuiltInCategory.OST_Columns:
                    refPlaneId = FindColumnReferencePlane(refPlaneNode, listRefPlane);
                    break;
                case BuiltInCategory.OST_Doors:
                    refPlaneId = FindDoorReferencePlane(refPlaneNode, listRefPlane);
                    break;
                case BuiltInCategory.OST_Windows:
                    refPlaneId = FindWindowReferencePlane(refPlaneNode, refPlaneNodes, listRefPlane);
                    break;
                default:
                    {
                        if (RevitCategory.LineCategory == DataHelper.GetInstance().PointOrLineCategory)
                        {
                            refPlaneId = FindLineReferencePlane(refPlaneNode, listRefPlane);
                        }
                        else
                        {
                            refPlaneId = FindReferencePlane(refPlaneNode, listRefPlane);
                        }
                        break;
                    }
            }

            if (ElementId.InvalidElementId != refPlaneId)
            {//如果参考平面已经存在，记录其ID到语义xml中 且 修改原有内建参考平面 到本次创建的参考平面的距离
                // The key is the node id parsed as a long, and a non-numeric id throws here and
                // ends Create.
                DataHelper.GetInstance().RefPlaneId.Add(long.Parse(id), refPlaneId);

                XYZ origin = Utility.String2Point(refPlaneNode.Attributes["origin"].Value);
                ReferencePlane refPlane = m_rvtDoc.GetElement(refPlaneId) as ReferencePlane;
                // Ids returned by CreateLevel are levels rather than planes, so they are recorded
                // above and this step stops here.
                if (null == refPlane)
                    return;

                // The node origin is converted from millimetres to feet before its distance from
                // the matched plane is measured.
                double spacing = Utility.Distance(Utility.GetPlane(refPlane), Utility.mmToFeet(origin));
                // Offsets within MathHelper.EpsilonEx count as no offset, and nothing is recorded
                // for them.
                if (Math.Abs(spacing) > MathHelper.EpsilonEx)
                {
                    XYZ normal = Utility.String2Point(refPlaneNode.Attributes["normal"].Value);
                    if (!(dictRefPlaneDistance.ContainsKey(normal)))
                        dictRefPlaneDistance.Add(normal, spacing * normal.DotProduct(refPlane.Normal));

                    if (MEPTemplateType.MEPTransitionComponent == DataHelper.GetInstance().FamilyContentPartType)
                    {
                        // Dictionary.Add throws if two nodes matched the same built-in plane, and
                        // Create's catch turns that into a false result.
                        dictMoveOldRefPlane.Add(refPlaneId, -normal * spacing);
                    }
                }
            }
            else
            {//如果参考平面不存在，则创建新的参考平面
                // Creation receives the node and the names collected at the start. If it returns
                // InvalidElementId, the node stays unmapped.
                if ((refPlaneId = CreateRefPlaneUtility.NewReferencePlane(m_rvtDoc, refPlaneNode, lsRefPlaneName)) != ElementId.InvalidElementId)
                {
                    DataHelper.GetInstance().RefPlaneId.Add(long.Parse(id), refPlaneId);
                    // Only created planes enter this list, which Create then uses for the offset
                    // shift.
                    lsNewRefPlaneId.Add(refPlaneId);
                }
            }
        }

        private string VALMEVIO_TR(String sSourceText)
        {
            // Forwards to Utility.VALMEVIO_TR. The door and column matchers compare its result
            // with the node's name attribute.
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
