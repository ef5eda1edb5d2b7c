/*
 * Builds Revit swept blends from one XML node. The number of Profile children marked
 * topSketch='true' decides the shape. One such profile gives a single blend; several give
 * alternating solid and void blends, which are combined into one GeomCombination. Each blend joins
 * the i-th top-marked and the i-th bottom-marked profile along one path, with 3D end points of
 * curve profiles put into chain order. The vertex connection map is set from XML pairs only when
 * every pair is matched, and the resulting element id is registered under the node's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;

namespace InterOpVALMEVIO.CreateFamily
{
    ///<summary> 放样融合体 </summary>
    public class CreateSweptBlend : CreateGenericForm
    {
        ///<summary> 构造函数</summary>
        /// <param name="rvtApp"> </param>
        /// <param name="rvtDoc"> </param>
        /// <param name="xmlDoc"> </param>
        public CreateSweptBlend(Autodesk.Revit.ApplicationServices.Application rvtApp, 
            Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
            : base(rvtApp, rvtDoc, xmlDoc)
        {
        }
      //<summary>构造放样融合体</summary>
        /// <param name="sweptBlendNode"> </param>
        /// <returns> </returns>
        public override bool Create(XmlNode sweptBlendNode)
        {
            // Returns false only when no top-marked profile exists. Failures inside the helpers,
            // and caught exceptions, still end in true.
            try
            {
                XmlNodeList nodeListRecycleProfile = sweptBlendNode.SelectNodes("Profile[@topSketch='true']");
                if (nodeListRecycleProfile.Count == 0)
                {
                    string msg = string.Format(VALMEVIO_TR("id = {0}, 放样融合体轮廓线为空"),
                                sweptBlendNode.Attributes["id"].Value);
                    Utility.WriteToLog(msg);
                    return false;
                }// end if

                if (nodeListRecycleProfile.Count == 1)
                {
                    ConvertOneLoopSweptBlend(sweptBlendNode);
                }
                else if (nodeListRecycleProfile.Count > 1)
                {
                    ConvertMultiLoopSweptBlend(sweptBlendNode);
                }
            }
            catch (Exception e)
            {
                Utility.ShowError(e);
            }

            return true;
        }
       //<summary>转换单轮廓放样融合体</summary>
        /// <param name="sweptBlendNode"> </param>
        private void ConvertOneLoopSweptBlend(XmlNode sweptBlendNode)
        {
            // Only the single-loop case reads isSolid, defaulting to solid.
            bool isSolid = true;
            XmlNode attribute = sweptBlendNode.Attributes["isSolid"];
            if (attribute != null)
            {
                isSolid = bool.Parse(attribute.Value);
            }

            SweptBlend sweptBlend = ConvertOneSweptBlend(sweptBlendNode, 0, isSolid);
            // Null means a profile or the path could not be converted; nothing is then registered.
            if (sweptBlend != null)
            {
                CreateMaterial.SetMaterialId(sweptBlendNode, sweptBlend);

                DataHelper.GetInstance().GenericFormId.Add(long.Parse(
                            sweptBlendNode.Attributes["id"].Value), sweptBlend.Id);

                SetSweptBlendAssociateParameter(sweptBlendNode, sweptBlend);
            }
        }
        //<summary>转换多轮廓放样融合体</summary>
        /// <param name="sweptBlendNode"> </param>
        private void ConvertMultiLoopSweptBlend(XmlNode sweptBlendNode)
        {
            // Create calls this only with two or more top profiles; the guard stops a smaller call
            // from creating anything.
            XmlNodeList nodeListProfile = sweptBlendNode.SelectNodes("Profile[@topSketch='true']");
            if (nodeListProfile.Count <= 1)
            {
                return;
            }

            CombinableElementArray combinableElementArray = new CombinableElementArray();
            for (int i = 0; i < nodeListProfile.Count; i++)
            {
                bool isSolid = true;
                // Even indices are solids and odd ones voids; e.g. three profiles give solid,
                // void, solid.
                if (i % 2 != 0)
                    isSolid = false;

                SweptBlend sweptBlend = ConvertOneSweptBlend(sweptBlendNode, i, isSolid);

                // ConvertOneSweptBlend can return null. Such a swept blend is skipped and not appended.
                if (null == sweptBlend) continue;
                combinableElementArray.Append(sweptBlend);

                // 用实体创建构件的材料
                if (isSolid)
                {
                    // Material and parameters go to solids only; voids get neither.
                    CreateMaterial.SetMaterialId(sweptBlendNode, sweptBlend);
                    SetSweptBlendAssociateParameter(sweptBlendNode, sweptBlend);
                }
            }

            // Combining needs two elements; with fewer, any single blend stays uncombined and the
            // node's id is not registered.
            if (combinableElementArray.Size >= 2)
            {
                GeomCombination geomCombination = m_rvtDoc.CombineElements(combinableElementArray);

                DataHelper.GetInstance().GenericFormId.Add(long.Parse(
                            sweptBlendNode.Attributes["id"].Value), geomCombination.Id);
            }
        }
       //<summary>转换单轮廓放样融合体</summary>
        /// <param name="sweptBlendNode"> </param>
        /// <param name="iIndex"> </param>
        /// <returns> </returns>
        private SweptBlend ConvertOneSweptBlend(XmlNode sweptBlendNode, int iIndex, bool isSolid)
        {
            // Returns null before creating anything when either profile or the path is missing.
            long sketchPlaneId0 = -1;
            List<CurveGeometry> lsGeometry0 = new List<CurveGeometry>();
            CurveArrArray arrProfile0 = m_rvtApp.Create.NewCurveArrArray();
            SweepProfile topSweepProfile = null;

            if (!ConvertSweptBlendProfile(sweptBlendNode, true, iIndex,
                        ref arrProfile0, ref lsGeometry0, ref sketchPlaneId0, ref topSweepProfile))
                return null;

            // 转换底部Profile
            long sketchPlaneId1 = -1;
            List<CurveGeometry> lsGeometry1 = new List<CurveGeometry>();
            CurveArrArray arrProfile1 = m_rvtApp.Create.NewCurveArrArray();
            SweepProfile bottomSweepProfile = null;
            if (!ConvertSweptBlendProfile(sweptBlendNode, false, iIndex,
                        ref arrProfile1, ref lsGeometry1, ref sketchPlaneId1, ref bottomSweepProfile))
                return null;

            // 转换路径
            Curve pathCurve = null;
            SketchPlane pathSketchPlane = null;
            Reference pathReference = null;
            List<CurveGeometry> lsPathGeometry = new List<CurveGeometry>();
            // Yields either pathCurve with pathSketchPlane, or pathReference; the check below
            // accepts either form.
            CreatePathCurve.ConvertSweptBlendPath(m_rvtApp, m_rvtDoc,
                        m_xmlDoc, sweptBlendNode, ref pathCurve, ref pathSketchPlane,
                        ref pathReference, ref lsPathGeometry);
            
            if ((topSweepProfile == null || bottomSweepProfile == null))
                return null;

            if ((null == pathCurve || pathSketchPlane == null) && null == pathReference)
                return null;

            // 创建放样融合体
            SweptBlend sweptBlend = null;
            // A path curve takes precedence when both forms are set.
            if (null != (pathCurve))
            {
                // Revit's NewSweptBlend takes the bottom profile before the top one, so the
                // topSketch='true' profile becomes the blend's bottom. This is why lsGeometry0
                // pairs with BottomSketch below.
                sweptBlend = m_rvtDoc.FamilyCreate.NewSweptBlend(isSolid,
                        pathCurve, pathSketchPlane, topSweepProfile, bottomSweepProfile);
            }
            else
            {
                sweptBlend = m_rvtDoc.FamilyCreate.NewSweptBlend(isSolid,
                        pathReference, topSweepProfile, bottomSweepProfile);
            }

            // 关联放样融合体上下表面的顶点
            SetSweptBlendVertexIndexMap(sweptBlend, sweptBlendNode, iIndex, lsGeometry0, lsGeometry1);

            // An end whose profile is a family symbol has no sketch curves to map.
            if (sweptBlend.TopProfileSymbol == null)
            {
                CreateProfileCurve.GetSketchCurveMap(m_rvtDoc,
                    sweptBlend.TopSketch.Profile.GetEnumerator(), lsGeometry1);
            }

            if (sweptBlend.BottomProfileSymbol == null)
            {
                CreateProfileCurve.GetSketchCurveMap(m_rvtDoc,
                    sweptBlend.BottomSketch.Profile.GetEnumerator(), lsGeometry0);
            }

            return sweptBlend;
        }
       //<summary>转换放样融合体轮廓</summary>
        /// <param name="sweptBlendNode"> </param>
        /// <param name="bTopSketch"> </param>
        /// <param name="arrProfile"> </param>
        /// <param name="lsCurveGeometry"> </param>
        /// <param name="iSketchPlaneId"> </param>
        /// <param name="sweptBlendProfile"> </param>
        /// <returns> </returns>
        private bool ConvertSweptBlendProfile(XmlNode sweptBlendNode, bool bTopSketch, int iIndex,
            ref CurveArrArray arrProfile, ref List<CurveGeometry> lsCurveGeometry,
            ref long iSketchPlaneId, ref SweepProfile sweptBlendProfile)
        {
            // Reset first, so a family-symbol profile or an early exit reports -1. When the first
            // matching node has an id, the profile is a family instance and iIndex is ignored.
            iSketchPlaneId = -1;

            if (sweptBlendNode == null)
                return false;

            string sSketchPlaneId = string.Empty;
            // Nodes without a topSketch attribute match neither side.
            XmlNodeList nodeListProfile = sweptBlendNode.SelectNodes("Profile[@topSketch='" + (bTopSketch ? "true" : "false") + "']");

            if (nodeListProfile.Count > 0 && nodeListProfile[0].Attributes["id"] != null)
            {
                string sFormId = nodeListProfile[0].Attributes["id"].Value;
                XmlNode formNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Instances/Instance[@id=" + sFormId + "]");

                if (formNode == null)
                    return false;

                FamilySymbol familySymbol = Utility.GetFamilySymbol(m_rvtDoc, formNode, false);
                if (familySymbol == null)
                {
                    string msg = string.Format(VALMEVIO_TR("Error: 找不到族'{0}', 其类型为'{1}'."),
                                formNode.Attributes["fname"].Value, formNode.Attributes["type"].Value);
                    Utility.WriteToLog(msg);
                    return false;
                }
                sweptBlendProfile = m_rvtApp.Create.NewFamilySymbolProfile(familySymbol);
            }
            else
            {
                XmlNode profileNode = nodeListProfile.Item(iIndex);
                sSketchPlaneId = profileNode.Attributes["sketchPlaneId"].Value;
                iSketchPlaneId = long.Parse(sSketchPlaneId);

                CurveArray curveArray = m_rvtApp.Create.NewCurveArray();
                if (!CreateProfileCurve.ConvertProfileCurve(profileNode.FirstChild,
                        CurveType.SweptBlendProfileCurve, ref curveArray, ref lsCurveGeometry))
                    return false;

                // Reorders only the stored 3D end points; curveArray is already built and is not
                // affected.
                SortSweptBlendProfilePoint(profileNode, ref lsCurveGeometry);

                arrProfile.Append(curveArray);
                // arrProfile is new for each call, so this profile holds exactly one loop.
                sweptBlendProfile = m_rvtApp.Create.NewCurveLoopsProfile(arrProfile);
            }// end if

            return true;
        }
      //<summary>关联放样融合体上下表面的顶点</summary>
        /// <param name="sweptBlend"> </param>
        /// <param name="sweptBlendNode"> </param>
        private void SetSweptBlendVertexIndexMap(SweptBlend sweptBlend, XmlNode sweptBlendNode, int iIndex,
            List<CurveGeometry> lsTopCurveGeometry, List<CurveGeometry> lsBottomCurveGeometry)
        {
            // Vertex pairs apply only when both ends are curve loops. Each XML list must yield one
            // indexed point per curve, or nothing is set.
            if (lsBottomCurveGeometry.Count == 0 || sweptBlend.TopProfileSymbol != null ||
                       sweptBlend.BottomProfileSymbol != null)
                return;

            List<Tuple<int, XYZ>> VALMEVIOTopVertexIndexPoint = new List<Tuple<int, XYZ>>();
            List<Tuple<int, XYZ>> VALMEVIOBottomVertexIndexPoint = new List<Tuple<int, XYZ>>();
            GetVALMEVIOVertexIndexPoint(lsTopCurveGeometry, ref VALMEVIOTopVertexIndexPoint);
            GetVALMEVIOVertexIndexPoint(lsBottomCurveGeometry, ref VALMEVIOBottomVertexIndexPoint);

            if (lsTopCurveGeometry.Count != VALMEVIOTopVertexIndexPoint.Count ||
                   lsBottomCurveGeometry.Count != VALMEVIOBottomVertexIndexPoint.Count)
                return;

            List<Tuple<int, XYZ>> RevitTopVertexIndexPoint = new List<Tuple<int, XYZ>>();
            List<Tuple<int, XYZ>> RevitBottomVertexIndexPoint = new List<Tuple<int, XYZ>>();
            GetRevitVertexIndexPoint(sweptBlend.TopSketch.Profile, ref RevitTopVertexIndexPoint);
            GetRevitVertexIndexPoint(sweptBlend.BottomSketch.Profile, ref RevitBottomVertexIndexPoint);

            VertexIndexPairArray vertexIndexPairArray = GetVALMEVIOVertexIndexPair(sweptBlendNode, iIndex);

            // Crossed: XML top points are matched against Revit's BottomSketch and XML bottom
            // points against TopSketch, following the profile order given to NewSweptBlend.
            Dictionary<int, int> dicVALMEVIOToRevitTop = GetVertexIndexMap(
                VALMEVIOTopVertexIndexPoint, RevitBottomVertexIndexPoint);
            Dictionary<int, int> dicVALMEVIOToRevitBottom = GetVertexIndexMap(
                VALMEVIOBottomVertexIndexPoint, RevitTopVertexIndexPoint);

            if (dicVALMEVIOToRevitTop.Count == 0 || dicVALMEVIOToRevitBottom.Count == 0)
                return;

            VertexIndexPairArray inputVertexPairArray = new VertexIndexPairArray();
            foreach (VertexIndexPair pair in vertexIndexPairArray)
            {
                if (dicVALMEVIOToRevitTop.ContainsKey(pair.Top) &&
                        dicVALMEVIOToRevitBottom.ContainsKey(pair.Bottom))
                {
                    // Builds the Revit pair as (mapped bottom, mapped top), so the XML bottom
                    // index lands on Revit's top side.
                    inputVertexPairArray.Append(new VertexIndexPair(
                        dicVALMEVIOToRevitBottom[pair.Bottom], dicVALMEVIOToRevitTop[pair.Top]));
                }
            }

            // All or nothing: for example, four XML pairs with three matched give sizes 3 and 4,
            // so no map is set.
            if (inputVertexPairArray.Size != vertexIndexPairArray.Size)
                return;

            try
            {
                // A rejected map is only logged, and the blend is kept as created.
                sweptBlend.SetVertexConnectionMap(inputVertexPairArray);
            }
            catch (Exception e)
            {
                Utility.WriteToLog(e.Message);
                Utility.WriteToLog("Error: 设置放样融合体的顶点对应关系出错。");
            }
        }
        ///<summary>对放样轮廓上的点排序</summary>
        /// <param name="profileNode"></param>
        /// <param name="lsCurveGeometry"></param>
        private void SortSweptBlendProfilePoint(XmlNode profileNode, ref List<CurveGeometry> lsCurveGeometry)
        {
            // Gathers end points of lines and non-circular arcs that carry 3D points, and
            // optionally reverses the first curve. Each later curve is then flipped when its start
            // misses the previous end, and the points are written back into the same objects.
            if (lsCurveGeometry.Count < 2)
                return;

            bool needReverse = false;
            XmlNode needReverseNode = profileNode.Attributes["needReverse"];
            if (needReverseNode != null)
            {
                needReverse = bool.Parse(needReverseNode.Value);
            }

            List<XYZ> lsStartPoint = new List<XYZ>();
            List<XYZ> lsEndPoint = new List<XYZ>();

            foreach (CurveGeometry geometry in lsCurveGeometry)
            {
                LineGeometry line = geometry as LineGeometry;
                ArcGeometry arc = geometry as ArcGeometry;
                EllipseGeometry ellipse = geometry as EllipseGeometry;
                if (line != null)
                {
                    // Curves without 3D points, full circles and ellipses add nothing, so the
                    // count check below leaves the list untouched.
                    if (line.startPt3D != null)
                    {
                        lsStartPoint.Add(line.startPt3D);
                        lsEndPoint.Add(line.endPt3D);
                    }
                }
                else if (arc != null)
                {
                    if (arc.isCircle)
                    {
                    }
                    else
                    {
                        if (arc.startPt3D != null)
                        {
                            lsStartPoint.Add(arc.startPt3D);
                            lsEndPoint.Add(arc.endPt3D);
                        }
                    }
                }
                else if(ellipse != null)
                {

                }// end if-else
            }// end foreach

            int iCount = lsCurveGeometry.Count;

            if (lsStartPoint.Count != iCount || lsEndPoint.Count != iCount)
                return;

            if (needReverse)
            {
                XYZ ptTemp = lsStartPoint[0];
                lsStartPoint[0] = lsEndPoint[0];
                lsEndPoint[0] = ptTemp;
            }

            // Example: A→B, C→B, C→D: the second start C misses B, so that curve becomes B→C; the
            // third start C then matches. A flip is made without checking that the new start
            // matches.
            for (int i = 0; i < iCount - 1; i++)
            {
                if (lsStartPoint[i + 1].IsAlmostEqualTo(lsEndPoint[i]) == false)
                {
                    XYZ ptTemp = lsStartPoint[i + 1];
                    lsStartPoint[i + 1] = lsEndPoint[i + 1];
                    lsEndPoint[i + 1] = ptTemp;
                }
            }

            for (int i = 0; i < lsCurveGeometry.Count; i++)
            {
                LineGeometry line = lsCurveGeometry[i] as LineGeometry;
                ArcGeometry arc = lsCurveGeometry[i] as ArcGeometry;
                XYZ pt0 = lsStartPoint[i];
                XYZ pt1 = lsEndPoint[i];

                if (line != null && line.startPt3D != null)
                {
                    line.startPt3D = pt0;
                    line.endPt3D = pt1;
                }
                else if (arc != null)
                {
                    if (arc.isCircle)
                    {
                    }
                    else
                    {
                        if (arc.startPt3D != null)
                        {
                            arc.startPt3D = pt0;
                            arc.endPt3D = pt1;
                        }
                    }
                }// end if-else
            }// end for
        }
        ///<summary>设置放样融合体数据关联参数</summary>
        /// <param name="xmlNode"></param>
        /// <param name="ele"></param>
        private void SetSweptBlendAssociateParameter(XmlNode xmlNode, Element ele)
        {
            // Links materialParam to the blend's material-id parameter, as the sweep does.
            SetAssociateParameter(ele, xmlNode.Attributes["materialParam"],
                BuiltInParameter.MATERIAL_ID_PARAM);
        }

        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
