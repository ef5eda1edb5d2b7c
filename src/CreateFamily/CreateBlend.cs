/*
 * Builds Revit family blends from a Blend node of the interchange XML. Create counts the node's
 * top Profile children and either converts a single blend or builds alternating solid and void
 * blends, which are then merged with CombineElements. Each blend comes from ConvertOneBlend: the
 * top and bottom profiles at the same index become CurveArrays, with the top one moved along its
 * sketch plane normal by the end offset. The bottom sketch plane is resolved through
 * CreateSketchPlane and DataHelper, and after NewBlend the vertex connection map, the start and
 * end offsets and the sketch-curve mapping are applied. Created elements are recorded in
 * DataHelper's GenericFormId under the XML id, and the inherited m_rvtApp, m_rvtDoc and m_xmlDoc
 * fields supply the Revit context.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;

namespace InterOpVALMEVIO.CreateFamily
{
    public class CreateBlend : CreateGenericForm
    {
        public CreateBlend(Autodesk.Revit.ApplicationServices.Application rvtApp,
           Document rvtDoc, XmlDocument xmlDoc)
            : base(rvtApp, rvtDoc, xmlDoc)
        {
        }

        /// <summary>
        /// Dispatches on the number of top Profile children: none logs the blend id and returns
        /// false, one builds a single blend, and more build a combined solid/void set. Exceptions
        /// from either path are shown through Utility.ShowError and the method still returns true,
        /// so only the empty-profile case reports false.
        /// </summary>
        public override bool Create(XmlNode blendNode)
        {
            try
            {
                // Only top profiles are counted here. ConvertOneBlend later fetches the bottom
                // profile at the same position, so the XML needs a bottom profile for every top
                // profile index.
                XmlNodeList profileNodeList = blendNode.SelectNodes("Profile[@topSketch='true']");
                if (profileNodeList.Count == 0)
                {                    
                    string sLog = string.Format(VALMEVIO_TR("id = {0}, 融合体轮廓线为空"),
                        blendNode.Attributes["id"].Value);
                    Utility.WriteToLog(sLog);
                    return false;
                }
                else if (profileNodeList.Count == 1)
                {
                    ConvertOneLoopBlend(blendNode);
                }
                else if (profileNodeList.Count > 1)
                {
                    ConvertMultiLoopBlend(blendNode);
                }
            }
            catch (System.Exception ex)
            {
                Utility.ShowError(ex);
            }
            
            return true;
        }

        #region 转换一套轮廓线的融合体

        private void ConvertOneLoopBlend(XmlNode blendNode)
        {
            // isSolid defaults to true when the attribute is absent. bool.Parse accepts True or
            // False in any letter case and throws on any other text, which Create's catch then
            // reports.
            bool bSolid = true;
            XmlNode attSolid = blendNode.Attributes["isSolid"];
            if (attSolid != null)
            {
                bSolid = bool.Parse(attSolid.Value);
            }

            Blend revitBlend = ConvertOneBlend(blendNode, 0, bSolid);
            if (null != revitBlend)
            {
                CreateMaterial.SetMaterialId(blendNode, revitBlend);
                // The blend is registered under the XML id only after it was created, so a
                // conversion that returns null leaves no GenericFormId entry.
                DataHelper.GetInstance().GenericFormId.Add(
                    long.Parse(blendNode.Attributes["id"].Value), revitBlend.Id);

                SetBlendAssociateParameter(blendNode, revitBlend);
            }
        }

        #endregion

        /// <summary>
        /// 设置使用父参数的form
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="ele"></param>
        private void SetBlendAssociateParameter(XmlNode xmlNode, Element ele)
        {
            // 融合体起始偏移面
            SetAssociateParameter(ele, xmlNode.Attributes["startParam"],
                BuiltInParameter.BLEND_STARTOFFSET_PARAM);
            // 融合体终止偏移面
            SetAssociateParameter(ele, xmlNode.Attributes["endParam"],
                BuiltInParameter.BLEND_ENDOFFSET_PARAM);
            // 材质
            SetAssociateParameter(ele, xmlNode.Attributes["materialParam"],
                BuiltInParameter.MATERIAL_ID_PARAM);
        }


        #region 转换有多套轮廓线的融合体     
        /// <summary>
        /// 转换有多套轮廓线的融合体
        /// </summary>
        /// <param name="blendNode"></param>
        private void ConvertMultiLoopBlend(XmlNode blendNode)
        {
            XmlNodeList profileNodeList = blendNode.SelectNodes("Profile[@topSketch='true']");
            // Guard for direct calls; Create only routes here when there are two or more top
            // profiles.
            if (profileNodeList.Count <= 1) return;

            CombinableElementArray ceOneLoopBlends = new CombinableElementArray();

            for (int nIndex = 0; nIndex < profileNodeList.Count; nIndex++)
            {
                bool bSolid = true;
                // Loops alternate by position: even indices are solid and odd ones are voids, so
                // three top profiles give solid, void, solid. Material and associated parameters
                // are set only on the solid ones.
                if (nIndex % 2 != 0) bSolid = false;

                Blend revitBlend = ConvertOneBlend(blendNode, nIndex, bSolid);
                // ConvertOneBlend can return null. Such a blend is skipped and not appended.
                if (null == revitBlend) continue;
                ceOneLoopBlends.Append(revitBlend);
                if (bSolid)
                {
                    CreateMaterial.SetMaterialId(blendNode, revitBlend);

                    SetBlendAssociateParameter(blendNode, revitBlend);
                }
            }

            // CombineElements needs at least two elements, so if fewer than two blends were
            // created nothing is combined and nothing is recorded. Otherwise the combination, not
            // the single blends, is registered under the XML id.
            if (ceOneLoopBlends.Size < 2) return;
            GeomCombination revitGeomCombination = m_rvtDoc.CombineElements(ceOneLoopBlends);
            DataHelper.GetInstance().GenericFormId.Add(
                long.Parse(blendNode.Attributes["id"].Value), revitGeomCombination.Id);
        }
        #endregion

        #region 转换一套轮廓线的融合体
        private Blend ConvertOneBlend(XmlNode blendNode, int iIndex, bool isSolid)
        {
            // 需要设置已经连接的VertexIndexPair，从Revit获取的法线方向可能与实际的
            // 不一致，需要进行调整
            // 获取融合体的起始/终点偏移值
            string sStartOffset = blendNode.Attributes["startOffset"].Value;
            string sEndOffset = blendNode.Attributes["endOffset"].Value;
            string sId = blendNode.Attributes["id"].Value;
            // Offsets are parsed with the invariant culture, so a decimal point is expected
            // whatever the machine's locale.
            double dStartOffset = double.Parse(sStartOffset, CultureInfo.InvariantCulture);
            double dEndOffset = double.Parse(sEndOffset, CultureInfo.InvariantCulture);
            long lId = long.Parse(sId);

            // 转换融合体第一个为顶部轮廓线
            long lTopSketchPlaneId = -1;
            List<CurveGeometry> lsTopCurveGeometry = new List<CurveGeometry>();
            CurveArray arrTopProfile = m_rvtApp.Create.NewCurveArray();
            // The top and bottom profiles are paired by their position iIndex among Profile nodes
            // that have the same topSketch value. A false return from either conversion yields a
            // null blend.
            if (!ConvertBlendProfile(blendNode, true, iIndex, ref arrTopProfile, ref lsTopCurveGeometry, ref lTopSketchPlaneId))
                return null;

            // 转换融合体第二个为底部轮廓线
            long lBottomSketchPlaneId = -1;
            List<CurveGeometry> lsBottomCurveGeometry = new List<CurveGeometry>();
            CurveArray arrBottomProfile = m_rvtApp.Create.NewCurveArray();
            if (!ConvertBlendProfile(blendNode, false, iIndex, ref arrBottomProfile, ref lsBottomCurveGeometry, ref lBottomSketchPlaneId))
                return null;

            // A profile can stay empty when all its child nodes have unknown names or are NURBS
            // curves lacking control data. NewBlend is not attempted in that case.
            if (0 == arrTopProfile.Size || 0 == arrBottomProfile.Size)
            {
                return null;
            }

            SketchPlane revitSketchPlane = null;
            // The bottom profile's sketch plane is converted through CreateSketchPlane and then
            // read back from DataHelper's SketchPlaneId map. If there is no entry, or the element
            // is not a SketchPlane, no blend is created.
            CreateSketchPlane.ConvertOneSketchPlane(m_rvtApp, m_rvtDoc, m_xmlDoc, lBottomSketchPlaneId, lId);
            if (DataHelper.GetInstance().SketchPlaneId.ContainsKey(lBottomSketchPlaneId))
            {
                ElementId sketchPlaneId = DataHelper.GetInstance().SketchPlaneId[lBottomSketchPlaneId];
                revitSketchPlane = m_rvtDoc.GetElement(sketchPlaneId) as SketchPlane;
            }
            if (null == revitSketchPlane)
            {
                return null;
            }

            // 创建融合体
            Blend revitBlend = null;
            try
            {
                revitBlend = m_rvtDoc.FamilyCreate.NewBlend(isSolid, arrTopProfile, arrBottomProfile, revitSketchPlane);                
            }
            catch (Exception ex)
            {
                Utility.WriteToLog(ex.Message);
                // If NewBlend throws, the message is logged and the call is retried once with the
                // top profile reversed. A second failure propagates to Create's catch.
                CurveArray caReversedTop = Utility.CreateReversed(m_rvtApp, arrTopProfile);
                revitBlend = m_rvtDoc.FamilyCreate.NewBlend(isSolid, caReversedTop, arrBottomProfile, revitSketchPlane);                
            }

            // 设置融合体的顶点对应关系
            SetBlendVertexIndexMap(revitBlend, blendNode, iIndex, lsTopCurveGeometry, lsBottomCurveGeometry);
            // 修改法线方向，处理起始偏移与终止偏移
            XmlNode skNode = blendNode.OwnerDocument.SelectSingleNode("//InterOpToRevit/SketchPlanes/SketchPlane[@id=" + lBottomSketchPlaneId.ToString() + "]");
            // The XML normal is negated and compared with +Z, so the offsets flip sign when the
            // XML normal points along -Z. For example, normal (0,0,-1) with startOffset 100 and
            // endOffset 300 gives -100 and -300 before Utility.mmToFeet.
            XYZ ptNormal = Utility.String2Point(skNode.Attributes["normal"].Value);
            ptNormal = ptNormal.Negate();
            if (ptNormal.IsAlmostEqualTo(XYZ.BasisZ))
            {
                dStartOffset *= -1;
                dEndOffset *= -1;
            }
            Utility.SetParameter(revitBlend.Parameters,
                BuiltInParameter.BLEND_STARTOFFSET_PARAM,
                Utility.mmToFeet(dStartOffset));
            Utility.SetParameter(revitBlend.Parameters,
                BuiltInParameter.BLEND_ENDOFFSET_PARAM,
                Utility.mmToFeet(dEndOffset));
            
            // 创建轮廓线的曲线与实际曲线的对应关系
            CreateProfileCurve.GetSketchCurveMap(m_rvtDoc,
                revitBlend.TopSketch.Profile.GetEnumerator(), lsTopCurveGeometry);
            CreateProfileCurve.GetSketchCurveMap(m_rvtDoc,
                revitBlend.BottomSketch.Profile.GetEnumerator(), lsBottomCurveGeometry);

            return revitBlend;
        }

        /// <summary>
        /// 转换融合体的轮廓，包括顶部轮廓和底部轮廓
        /// </summary>
        /// <param name="blendNode"></param>
        /// <param name="arrProfile"></param>
        /// <param name="iSketchPlaneId"></param>
        /// <returns></returns>
        private bool ConvertBlendProfile(XmlNode blendNode, bool bTopSketch, int iIndex,
            ref CurveArray arrProfile, ref List<CurveGeometry> lsCurveGeometry, ref long iSketchPlaneId)
        {
            // iSketchPlaneId is reset to -1 first, so the caller sees -1 on an early false return.
            iSketchPlaneId = -1;
            if (null == blendNode) return false;
            string sSketchPlaneId = string.Empty;
            // bool.ToString gives True or False, so the text is lower-cased to match topSketch
            // attribute values written as true and false.
            XmlNodeList profileNodeList = blendNode.SelectNodes("Profile[@topSketch='" + bTopSketch.ToString().ToLower() + "']");            
            XmlNode profileNode = profileNodeList.Item(iIndex);

            // 获取草图平面的引用编号
            sSketchPlaneId = profileNode.Attributes["sketchPlaneId"].Value;
            iSketchPlaneId = long.Parse(sSketchPlaneId);
            // The sketch plane's normal is read from the SketchPlanes section of the same XML
            // document. It sets the direction in which top-profile curves are shifted.
            XmlNode skNode = blendNode.OwnerDocument.SelectSingleNode(
                "//InterOpToRevit/SketchPlanes/SketchPlane[@id=" + sSketchPlaneId + "]");
            string sSketchPlaneNormal = skNode.Attributes["normal"].Value;

            if (!ConvertBlendProfileCurve(profileNode, bTopSketch,
                Utility.String2Point(sSketchPlaneNormal),
                CurveType.BlendProfileCurve, ref arrProfile, ref lsCurveGeometry)) return false;

            // With exactly two curves where the second is an Arc and the first is not, the two are
            // swapped so the arc comes first. All other profiles keep their XML order.
            if (2 == arrProfile.Size)
            {
                Arc arcNew0 = arrProfile[0] as Arc;
                Arc arcNew1 = arrProfile[1] as Arc;
                if (arcNew0 == null && arcNew1 != null)
                {
                    // Error Code：-2147467259。试图创建无效的融合草图。
                    // 说明两条曲线连接不上，C#不存在交换值传递，需要进行值交换传递
                    // 由于arrTopProfile为引用传递，因此这个值被改变
                    Curve curTemp = arrProfile[0];
                    arrProfile[0] = arrProfile[1];
                    arrProfile[1] = curTemp;
                }
            }

            // 检查顺时针问题
            CheckClockSign(iIndex, lsCurveGeometry, ref arrProfile);

            return true;
        }

        /// <summary>
        /// 根据轮廓线信息，返回一个轮廓曲线曲线并返回起始点
        /// </summary>
        /// <param name="profileNode">轮廓Profile节点</param>
        /// <param name="normal">当前的Normal方向</param>
        /// <param name="curveArray">综合曲线</param>
        private bool ConvertBlendProfileCurve(XmlNode profileNode, bool bTopSketch,
            XYZ normal, CurveType curveType,
            ref CurveArray curveArray, ref List<CurveGeometry> lsCurveGeometry)
        {
            // Only the top profile is shifted. For the bottom profile dEndOffset stays 0; for the
            // top it is the parent Blend node's endOffset passed through Utility.mmToFeet.
            double dEndOffset = 0;
            if (bTopSketch)
            {
                string sEndOffset = profileNode.ParentNode.Attributes["endOffset"].Value;
                dEndOffset = Utility.mmToFeet(double.Parse(sEndOffset, CultureInfo.InvariantCulture));
            }
            XmlNode curveNode = profileNode.FirstChild;
            // Child nodes are handled in document order, and names other than Line, Arc, Ellipse
            // and Nurbs are skipped. Only a failed Nurbs conversion stops the profile with false.
            for (; null != curveNode; curveNode = curveNode.NextSibling)
            {
                string sCurveNodeName = curveNode.Name;
                if ("Line" == sCurveNodeName)
                {
                    ConvertLine(curveNode, bTopSketch, normal, dEndOffset,
                        ref curveArray, ref lsCurveGeometry);
                }
                else if ("Arc" == sCurveNodeName)
                {
                    ConvertArc(curveNode, bTopSketch, normal, curveType, dEndOffset,
                        ref curveArray, ref lsCurveGeometry);
                }
                else if ("Ellipse" == sCurveNodeName)
                {
                    ConvertEllipse(curveNode, bTopSketch, normal, dEndOffset,
                        ref curveArray, ref lsCurveGeometry);
                }
                else if ("Nurbs" == sCurveNodeName)
                {
                    if (!ConvertNurbs(curveNode, bTopSketch, normal, dEndOffset, ref curveArray, ref lsCurveGeometry)) return false;
                }
            }

            return true;
        }


        private void ConvertLine(XmlNode curveNode, bool bTopSketch, XYZ normal, double dEndOffset,
            ref CurveArray curveArray, ref List<CurveGeometry> lsCurveGeometry)
        {
            LineGeometry lineGeometry = new LineGeometry(curveNode);
            XYZ revitStartPoint = lineGeometry.startPt;
            XYZ revitEndPoint = lineGeometry.endPt;
            // Both end points move by normal * dEndOffset. For example, a top line at z=0 with
            // normal +Z and an offset of 1 ends up at z=1. The stored LineGeometry keeps the
            // unshifted points.
            if (bTopSketch)
            {
                revitStartPoint += normal * dEndOffset;
                revitEndPoint += normal * dEndOffset;
            }
            Line revitLine = Line.CreateBound(revitStartPoint, revitEndPoint);
            curveArray.Append(revitLine);

            lsCurveGeometry.Add(lineGeometry);
        }

        private void ConvertArc(XmlNode curveNode, bool bTopSketch, XYZ normal,
            CurveType curveType, double dEndOffset,
            ref CurveArray curveArray, ref List<CurveGeometry> lsCurveGeometry)
        {
            ArcGeometry arcGeometry = new ArcGeometry(curveNode, curveType);

            // A span of 2π within 1e-6 radians, for example angles 0 and 6.2831853, counts as a
            // full circle. It is rebuilt from centre, radius and the xvec/yvec axes, because a
            // three-point arc whose start equals its end is degenerate.
            if (Math.Abs(Math.Abs(arcGeometry.dEndAngle - arcGeometry.dStartAngle) - 2 * Math.PI) < 0.000001)
            {
                // 起始角度和结束角度相差360度时，按圆心和半径创建整圆
                XYZ revitStartPoint = arcGeometry.centerPt;
                if (bTopSketch)
                {
                    revitStartPoint += normal * dEndOffset;
                }

                Arc revitArc = Arc.Create(revitStartPoint, arcGeometry.dRadius,
                    arcGeometry.dStartAngle, arcGeometry.dStartAngle + 2 * Math.PI,
                    arcGeometry.xvec, arcGeometry.yvec);
                curveArray.Append(revitArc);

                lsCurveGeometry.Add(arcGeometry);                
            }
            else
            {
                XYZ startPt = arcGeometry.startPt;
                XYZ endPt = arcGeometry.endPt;
                XYZ midPt = arcGeometry.midPt;
                if (bTopSketch)
                {
                    startPt += normal * dEndOffset;
                    endPt += normal * dEndOffset;
                    midPt += normal * dEndOffset;
                }

                // Any other arc is built through its start, end and mid points, all shifted for
                // the top profile. The ArcGeometry itself is stored unshifted.
                Arc revitArc = Arc.Create(startPt, endPt, midPt);
                curveArray.Append(revitArc);

                lsCurveGeometry.Add(arcGeometry);
            }
        }

        private void ConvertEllipse(XmlNode curveNode, bool bTopSketch, XYZ normal, double dEndOffset,
            ref CurveArray curveArray, ref List<CurveGeometry> lsCurveGeometry)
        {
            EllipseGeometry ellipseGeometry = new EllipseGeometry(curveNode);
            if (bTopSketch)
            {
                // The shift is written into ellipseGeometry itself, so the stored geometry for a
                // top ellipse carries the offset centre.
                ellipseGeometry.centerPt = ellipseGeometry.centerPt + normal * dEndOffset;
            }

            // The split happens at the mean angle: 0 to 2π becomes 0..π and π..2π. This gives two
            // curves in curveArray but only one entry in lsCurveGeometry.
            if (Math.Abs(Math.Abs(ellipseGeometry.dEndAngle - ellipseGeometry.dStartAngle) - 2 * Math.PI) < 0.000001)
            {
                // 如果起始角度和结束角度相差360度，Revit无法处理，需要分解为2个椭圆弧
                double dMidAngle = (ellipseGeometry.dEndAngle + ellipseGeometry.dStartAngle) / 2;
                Curve curve1 = Utility.CreateEllipse(ellipseGeometry.centerPt,
                    ellipseGeometry.dRadiusX, ellipseGeometry.dRadiusY,
                    ellipseGeometry.xDirection, ellipseGeometry.yDirection,
                    ellipseGeometry.dStartAngle, dMidAngle);

                Curve curve2 = Utility.CreateEllipse(ellipseGeometry.centerPt,
                    ellipseGeometry.dRadiusX, ellipseGeometry.dRadiusY,
                    ellipseGeometry.xDirection, ellipseGeometry.yDirection,
                    dMidAngle, ellipseGeometry.dEndAngle);
                
                curveArray.Append(curve1);
                curveArray.Append(curve2);

                lsCurveGeometry.Add(ellipseGeometry);
            }
            else
            {
                Curve curve = Utility.CreateEllipse(ellipseGeometry.centerPt,
                    ellipseGeometry.dRadiusX, ellipseGeometry.dRadiusY,
                    ellipseGeometry.xDirection, ellipseGeometry.yDirection,
                    ellipseGeometry.dStartAngle, ellipseGeometry.dEndAngle);
                
                curveArray.Append(curve);

                lsCurveGeometry.Add(ellipseGeometry);
            }
        }


        private bool ConvertNurbs(XmlNode curveNode, bool bTopSketch, XYZ normal, double dEndOffset,
            ref CurveArray curveArray, ref List<CurveGeometry> lsCurveGeometry)
        {
            NurbsGeometry nurbsGeometry = new NurbsGeometry(curveNode);
            // A degree below 3 logs the id of the enclosing Blend node (the curve's grandparent)
            // and returns false, which aborts this profile and so the whole blend.
            if (nurbsGeometry.Degree < 3)
            {
                string sLog = string.Format(VALMEVIO_TR("Error: 融合体{0}中, NurbSpline曲线的Degree小于3，无法正确转换。"),
                    curveNode.ParentNode.ParentNode.Attributes["id"].Value);
                Utility.WriteToLog(sLog);
                return false;
            }

            // If control points, weights or knots are missing, no curve is appended, but the
            // method still returns true.
            if (nurbsGeometry.CtrlPoints != null && nurbsGeometry.Weights != null && nurbsGeometry.Knots != null)
            {
                if (bTopSketch)
                {
                    // For the top profile, the stored start and end points and every control point
                    // are shifted in place, so the direction test below compares against the
                    // shifted start.
                    nurbsGeometry.startPt = nurbsGeometry.startPt + normal * dEndOffset;
                    nurbsGeometry.endPt = nurbsGeometry.endPt + normal * dEndOffset;
                    for (int i = 0; i < nurbsGeometry.CtrlPoints.Count; i++)
                    {
                        nurbsGeometry.CtrlPoints[i] = nurbsGeometry.CtrlPoints[i] + normal * dEndOffset;
                    }
                }

                // 创建曲线，需要检查方向
                Curve curve = Utility.CreateNurbs(nurbsGeometry.CtrlPoints,
                    nurbsGeometry.Weights, nurbsGeometry.Knots,
                    nurbsGeometry.Degree, nurbsGeometry.isClosed, nurbsGeometry.isRational);
                // If the created curve does not begin within 1e-6 of the expected start point, it
                // is reversed so that it runs from the XML start point.
                if (curve.GetEndPoint(0).DistanceTo(nurbsGeometry.startPt) > 0.000001)
                {
                    curve = Utility.CreateReversed(curve);
                }
                curveArray.Append(curve);
                        
                lsCurveGeometry.Add(nurbsGeometry);
            }
            return true;
        }

        /// <summary>
        /// 检查顺时针逆时针方向，可能曲线首尾连接的方向并不一致
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="lsCurveGeometry"></param>
        /// <param name="arrProfile"></param>
        private void CheckClockSign(int iIndex, List<CurveGeometry> lsCurveGeometry, ref CurveArray arrProfile)
        {
            // Reversal is skipped for loop index 0, for profiles with fewer than two curves, and
            // for a single source geometry such as one full ellipse split into two curves. Past
            // these guards the profile is always reversed; no winding test is made.
            if (iIndex < 1 || arrProfile.Size < 2) return;
            if (lsCurveGeometry.Count == 1) return;

            CurveArray caTemp = m_rvtApp.Create.NewCurveArray();
            // Curves are visited from last to first and each one is reversed, so the new array
            // traces the same loop backwards. For example, lines A→B and B→C become C→B and B→A.
            for (int i = arrProfile.Size - 1; i >= 0; i--)
            {
                Curve curve = arrProfile[i];
                Line line = curve as Line;
                Arc arc = curve as Arc;
                Ellipse ellipse = curve as Ellipse;

                if (null != line)
                {
                    XYZ ptStart = line.GetEndPoint(0);
                    XYZ ptEnd = line.GetEndPoint(1);

                    caTemp.Append(Line.CreateBound(ptEnd, ptStart));
                }
                else if (null != arc)
                {
                    // The arc is rebuilt from its own end points and midpoint, so it does not
                    // depend on the order of lsCurveGeometry.
                    XYZ ptMid = arc.Evaluate(0.5, true);

                    caTemp.Append(Arc.Create(arc.GetEndPoint(1), arc.GetEndPoint(0), ptMid));
                }
                else if (null != ellipse)
                {
                    // An ellipse is reversed by negating its Y direction and mapping each
                    // parameter t to 2π - t, with the ends swapped. The point at t on the old
                    // curve equals the point at 2π - t on the new one, so a range 0..π/2 becomes
                    // 3π/2..2π.
                    caTemp.Append(Utility.CreateEllipse(ellipse.Center, ellipse.RadiusX, ellipse.RadiusY, ellipse.XDirection, ellipse.YDirection.Negate(),
                        2 * Math.PI - ellipse.GetEndParameter(1), 2 * Math.PI - ellipse.GetEndParameter(0)));
                }
                else
                {
                    // Other curve types, such as NURBS, are reversed through
                    // Utility.CreateReversed.
                    caTemp.Append(Utility.CreateReversed(curve));
                }
            }

            // 清除数据
            arrProfile.Clear();
            // Because arrProfile is passed by ref, the caller's variable now refers to the
            // reversed array. The old array was emptied first.
            arrProfile = caTemp;
        }

        /// <summary>
        /// 设置融合体的顶点映射关系
        /// </summary>
        /// <param name="blend"></param>
        /// <param name="blendNode"></param>
        private void SetBlendVertexIndexMap(Blend blend, XmlNode blendNode, int iIndex,
            List<CurveGeometry> lsTopCurveGeometry, List<CurveGeometry> lsBottomCurveGeometry)
        {
            // 获取GBMP顶部和底部轮廓线的起点
            List<Tuple<int, XYZ>> lsVALMEVIOTopVertexIndexPoint = new List<Tuple<int, XYZ>>();
            List<Tuple<int, XYZ>> lsVALMEVIOBottomVertexIndexPoint = new List<Tuple<int, XYZ>>();
            // The XML vertex points are gathered from the stored geometry lists. If either point
            // list ends up with a different count than its geometry list, the method returns and
            // no vertex connection map is set.
            GetVALMEVIOVertexIndexPoint(lsTopCurveGeometry, ref lsVALMEVIOTopVertexIndexPoint);
            GetVALMEVIOVertexIndexPoint(lsBottomCurveGeometry, ref lsVALMEVIOBottomVertexIndexPoint);
            if (lsTopCurveGeometry.Count != lsVALMEVIOTopVertexIndexPoint.Count
                || lsBottomCurveGeometry.Count != lsVALMEVIOBottomVertexIndexPoint.Count)
            {
                return;
            }            
                        
            // 获取轮廓线Revit中顶部和底部轮廓线的起点
            List<Tuple<int, XYZ>> lsRevitTopVertexIndexPoint = new List<Tuple<int, XYZ>>();
            List<Tuple<int, XYZ>> lsRevitBottomVertexIndexPoint = new List<Tuple<int, XYZ>>();
            GetRevitVertexIndexPoint(blend.TopSketch.Profile, ref lsRevitTopVertexIndexPoint);
            GetRevitVertexIndexPoint(blend.BottomSketch.Profile, ref lsRevitBottomVertexIndexPoint);

            // The XML vertex pairs for loop iIndex are translated through two dictionaries, one
            // for the top sketch and one for the bottom. Each is keyed by XML vertex index and
            // holds the matching Revit vertex index; an empty dictionary stops the method.
            VertexIndexPairArray arrVertexIndexPair = GetVALMEVIOVertexIndexPair(blendNode, iIndex);

            Dictionary<int, int> dicTopVertexIndex = GetVertexIndexMap(lsVALMEVIOTopVertexIndexPoint, lsRevitTopVertexIndexPoint);
            Dictionary<int, int> dicBottomVertexIndex = GetVertexIndexMap(lsVALMEVIOBottomVertexIndexPoint, lsRevitBottomVertexIndexPoint);
            if (0 == dicTopVertexIndex.Count || 0 == dicBottomVertexIndex.Count) return;

            VertexIndexPairArray arrNewVertexIndexPair = new VertexIndexPairArray();
            foreach (VertexIndexPair vertexIndexPair in arrVertexIndexPair)
            {
                // 比较值
                if (dicTopVertexIndex.ContainsKey(vertexIndexPair.Top)
                    && dicBottomVertexIndex.ContainsKey(vertexIndexPair.Bottom))
                {
                    arrNewVertexIndexPair.Append(new VertexIndexPair(dicTopVertexIndex[vertexIndexPair.Top],
                        dicBottomVertexIndex[vertexIndexPair.Bottom]));
                }
            }
            // The map is all-or-nothing: if any XML pair has an index missing from either
            // dictionary, the translated array is shorter and nothing is applied.
            if (arrNewVertexIndexPair.Size != arrVertexIndexPair.Size) return;

            try
            {
                // A failure in SetVertexConnectionMap is only logged, so the blend is kept with
                // its offsets and curve mapping still applied afterwards.
                blend.SetVertexConnectionMap(arrNewVertexIndexPair);
            }
            catch (System.Exception ex)
            {
                Utility.WriteToLog("Error: 设置融合体的顶点对应关系出错。");
                Utility.WriteToLog(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Translation of the log message formats in this class goes through Utility.VALMEVIO_TR.
        /// </summary>
        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
