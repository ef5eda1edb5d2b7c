/*
 * Cuts openings into the first wall of a door or window family, using void extrusions whose sketch
 * planes face along that wall, and checks the opening data in the XML. Create, unless
 * configuration holds dimensions, turns the first profile loop of each such void extrusion into a
 * wall opening and always reports success. CheckOpening runs two static checks in order. First,
 * the opening's sketch plane normal must lie along the Y axis. Second, in its own transaction,
 * each wall is lengthened or raised when the opening's bounding box exceeds it.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System;
using System.Collections;

using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
    /// <summary>
    /// 从XML文件中创建二维族.
    /// </summary>
    public class CreateOpening
    {
        // Revit的Application.
        private Application m_rvtApp = null;

        // Xml文档.
        private XmlDocument m_xmlDoc = null;

        // Revit的Document.
        private Document m_rvtDoc = null;

        /// <summary>
        /// 构造函数.
        /// </summary>
        /// <param name="rvtApp">Revit的Application.</param>
        /// <param name="rvtDoc">Revit的Document.</param>
        /// <param name="xmlDoc">XmlDocument文件.</param>
        public CreateOpening(Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// 创建开洞族.
        /// </summary>
        /// <returns>成功返回true, 失败返回false.</returns>
        public bool Create()
        {
            // When HoldDimension is set, no openings are cut and the call still counts as success.
            if (ConvertConfig.GetInstance().FromVALMEVIO.HoldDimension)
                return true;
            string builtInCategory = Utility.GetBuiltInCategory(m_xmlDoc);
            // Only door and window families get openings; every other category returns true with
            // nothing changed.
            if ("BIC_WINDOW" != builtInCategory && "BIC_DOOR" != builtInCategory)
                return true;
            Wall wallTemp = null;
            // Only the first wall returned becomes the host; any further walls are ignored.
            IList<Element> eleList = Utility.FindElement(m_rvtDoc, typeof(Wall));
            foreach (Element ele in eleList)
            {
                wallTemp = ele as Wall;
                break;
            }
            if (null == wallTemp)
                return true;
            IList<Element> geoList = Utility.FindElement(m_rvtDoc, typeof(Extrusion));
            foreach (Element geoElement in geoList)
            {
                Extrusion extrusion = geoElement as Extrusion;
                if (null == extrusion)
                    continue;
                // Solid extrusions are skipped, so only void extrusions become openings.
                if (extrusion.IsSolid)
                    continue;
                // The sketch plane normal must match the wall's Orientation or its reverse, so
                // only extrusions drawn facing the wall are cut.
                if (!(extrusion.Sketch.SketchPlane.GetPlane().Normal.IsAlmostEqualTo(wallTemp.Orientation) ||
                    extrusion.Sketch.SketchPlane.GetPlane().Normal.IsAlmostEqualTo(wallTemp.Orientation.Negate())))
                    continue;
                // 令Opening的sketchPlane和该轮廓的sketchPlane一致.
                IEnumerator iter = extrusion.Sketch.Profile.GetEnumerator();
                // Because of the break below, only the first CurveArray of the profile becomes an
                // opening; later loops of the same sketch are not cut.
                while (iter.MoveNext())
                {
                    CurveArray sketchRaw = iter.Current as CurveArray;
                    if (null == sketchRaw)
                        continue;
                    CurveArray geomCurveArray = m_rvtApp.Create.NewCurveArray();
                    IEnumerator curveIter = sketchRaw.GetEnumerator();
                    while (curveIter.MoveNext())
                    {
                        Curve curve = curveIter.Current as Curve;
                        geomCurveArray.Append(curve);
                    }
                    // No transaction is started here, so Revit needs the caller to have one open
                    // on m_rvtDoc; the returned Opening is not used further.
                    Opening newOpening = m_rvtDoc.FamilyCreate.NewOpening(wallTemp, geomCurveArray);
                    break;
                }
            }
            // Every path returns true, including when no opening was made.
            return true;
        }

 #region 检查开洞是否正确.

        /// <summary>
        /// 检查开洞是否正确.
        /// </summary>
        /// <param name="rvtDoc">Revit的Document.</param>
        /// <param name="xmlDoc">Xml文档.</param>
        /// <returns>加载成功返回true, 失败返回false.</returns>
        public static bool CheckOpening(Document rvtDoc, XmlDocument xmlDoc)
        {
            try
            {
                // The size check, which edits walls, runs only after the normal check passes; the
                // finally restores the indent level even on an early return.
                Utility.IncreaseIndent();
                // 检查开洞的normal.
                if (!CheckOpeningNormal(xmlDoc))
                    return (false);
                // 检查开洞的尺寸.
                if (!CheckOpeningSize(rvtDoc, xmlDoc))
                    return (false);

            }
            finally
            {
                Utility.DecreaseIndent();
            }
            return (true);
        }

        /// <summary>
        /// 检查开洞的normal.
        /// </summary>
        /// <param name="xmlDoc">Xml文档.</param>
        /// <returns>加载成功返回true, 失败返回false.</returns>
        private static bool CheckOpeningNormal(XmlDocument xmlDoc)
        {
            // Only the first Opening node is checked; with no Opening, or no SketchPlane matching
            // its id, the check passes.
            XmlNode xmlRoot = xmlDoc.SelectSingleNode("//InterOpToRevit/Openings/Opening");
            if (null == xmlRoot)
                return true;
            string sketchPlaneId = xmlRoot.Attributes["sketchPlaneId"].Value;
            XmlNode xmlSketchPlaneNode = xmlDoc.SelectSingleNode("//InterOpToRevit/SketchPlanes/SketchPlane[@id='" + sketchPlaneId + "']");
            if (null == xmlSketchPlaneNode)
                return true;
            // 开洞sketchplane的normal必须平行与墙.
            string strNormal = xmlSketchPlaneNode.Attributes["normal"].Value;
            XYZ normal = Utility.String2Point(strNormal);
            // Accepted normals lie within 0.000001 of (0,-1,0) or (0,1,0); for example, (1,0,0) or
            // (0,0.9,0.1) fail and are logged.
            if (normal.DistanceTo(new XYZ(0, -1, 0)) < 0.000001 ||
                normal.DistanceTo(new XYZ(0, 1, 0)) < 0.000001)
            {
                // 平行.
                return true;
            }
            // 提示开洞的normal和GenericForm上某墙偏差过大.不符合创建条件.
            string warn = String.Format(VALMEVIO_TR("Error: 族'{0}'的扣减体和墙不平行, 此族不能正确转换."),
                Utility.GetFamilyName(xmlDoc));
            Utility.WriteToLog(warn);
            return false;
        }

        /// <summary>
        /// 检查开洞的尺寸.
        /// 要求: 
        /// 1. 开洞的外接盒的x小于等于墙长度.
        /// 2. 开洞的外接盒的z小于等于墙的高度 + 800mm.
        /// </summary>
        /// <param name="rvtDoc">Revit的Document.</param>
        /// <param name="xmlDoc">Xml文档.</param>
        /// <returns>加载成功返回true, 失败返回false.</returns>
        private static bool CheckOpeningSize(Document rvtDoc, XmlDocument xmlDoc)
        {
            XmlNode xmlRoot = xmlDoc.SelectSingleNode("//InterOpToRevit/Openings/Opening");
            if (null == xmlRoot)
                return true;
            IList<Element> eleList = Utility.FindElement(rvtDoc, typeof(Wall));
            if (0 == eleList.Count)
                return true;
            // The bounds start inverted so the first point sets both corners; with no links,
            // length and height stay negative and no wall is changed.
            XYZ ptMax = new XYZ(double.MinValue, double.MinValue, double.MinValue);
            XYZ ptMin = new XYZ(double.MaxValue, double.MaxValue, double.MaxValue);
            XmlNode xmlNode = xmlRoot.FirstChild;
            // Each child of the Opening's first child supplies a start and an end point, and both
            // widen the box. Its X and Z extents are compared with wall sizes converted to
            // millimetres.
            foreach (XmlNode link in xmlNode.ChildNodes)
            {
                XYZ start = Utility.String2Point(link.Attributes["start"].Value);
                XYZ end = Utility.String2Point(link.Attributes["end"].Value);
                ptMax = Utility.GetMaxPoint(ptMax, start);
                ptMin = Utility.GetMinPoint(ptMin, start);
                ptMax = Utility.GetMaxPoint(ptMax, end);
                ptMin = Utility.GetMinPoint(ptMin, end);
            }
            double dOpeningLength = ptMax.X - ptMin.X;
            double dOpeningHeight = ptMax.Z - ptMin.Z;
            // Wall edits run in their own transaction, so this must be called while no other
            // transaction is open on rvtDoc.
            Transaction transaction = new Transaction(rvtDoc, "Convert Wall");
            transaction.Start();
            foreach (Element ele in eleList)
            {
                Wall wallTemp = ele as Wall;
                if (null == wallTemp)
                    continue;
                LocationCurve locCurve = wallTemp.Location as LocationCurve;
                // The wall's location is taken as a LocationCurve, and length and height are
                // converted with FeetTomm so they compare with the XML-derived sizes.
                double lengthMM = Utility.FeetTomm(locCurve.Curve.Length);
                double heightMM = Utility.FeetTomm(wallTemp.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble());
                // A wall is left alone when the opening is no longer than the wall and no taller
                // than the wall height plus 800.
                if (dOpeningLength <= lengthMM && dOpeningHeight <= (heightMM + 800))
                    continue;
                if (dOpeningLength > lengthMM)
                {
                    // The location line is replaced by one centred on the origin along X, reaching
                    // dOpeningLength/1.8 each way. An opening 4000 long gives -2222.2 to 2222.2, a
                    // wall about 4444 long, or 1.11 times the opening.
                    XYZ start = new XYZ(-Utility.mmToFeet(dOpeningLength / 1.8), 0, 0);
                    XYZ end = new XYZ(Utility.mmToFeet(dOpeningLength / 1.8), 0, 0);
                    Line lineTo = Line.CreateBound(start, end);
                    locCurve.Curve = lineTo;
                }
                // 如果开洞高度大于墙高度.
                if (dOpeningHeight > (heightMM + 800))
                {
                    foreach (Parameter param in wallTemp.Parameters)
                    {
                        InternalDefinition definition = param.Definition as InternalDefinition;
                        if (null == definition)
                            continue;
                        // The height parameter is found by comparing each parameter's built-in id
                        // with WALL_USER_HEIGHT_PARAM.
                        if ((int)BuiltInParameter.WALL_USER_HEIGHT_PARAM == (int)definition.BuiltInParameter)
                        {
                            // The new height is mmToFeet of (opening height + 800), times 1.1. For
                            // example, an opening 4000 high on a wall 3000 high exceeds the 3800
                            // limit, so the wall gets mmToFeet(4800) × 1.1.
                            param.Set(Utility.mmToFeet(dOpeningHeight + 800) * 1.1);
                            break;
                        }
                    }
                }
            }

            transaction.Commit();
            GC.Collect();
            // Always returns true; this check only adjusts walls and never rejects the opening.
            return (true);
        }
        #endregion

        #region 杂项函数.

        /// <summary>
        /// 返回国标字符串资源.
        /// </summary>
        /// <param name="sSourceText">输入的字符串.</param>
        /// <returns>对应的国标字符串.</returns>
        private static string VALMEVIO_TR(string sSourceText)
        {
            // Forwards to Utility.VALMEVIO_TR; the result is the String.Format pattern used in
            // CheckOpeningNormal, so it must keep its {0} placeholder.
            return (Utility.VALMEVIO_TR(sSourceText));
        }

        #endregion
    }

}
