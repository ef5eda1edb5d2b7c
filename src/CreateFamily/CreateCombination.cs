/*
 * Turns one XML combination node into a Revit geometry combination. It looks up member elements
 * that were already created and recorded in the shared DataHelper GenericFormId map, so members
 * must be converted before the combination that uses them. Dimensions that reference those members
 * are converted first, and then the members are combined. The new combination's id is stored in
 * the same map under the node's id, so a later combination can list it as a member.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace InterOpVALMEVIO.CreateFamily
{
    /// <summary>
    /// 创建组合实体
    /// </summary>
    public class CreateCombination : CreateElement
    {
        public CreateCombination(
            Autodesk.Revit.ApplicationServices.Application rvtApp,
            Autodesk.Revit.DB.Document rvtDoc,
            XmlDocument xmlDoc)
            : base(rvtApp, rvtDoc, xmlDoc)
        {
        }

        /// <summary>
        /// Returns false only for a BooleanIntersect node, after logging it. If fewer than two
        /// members resolve, it returns true but combines nothing and records no id. A missing id or
        /// boolType attribute throws.
        /// </summary>
        public override bool Create(XmlNode combinationNode)
        {
            string sCombinationId = combinationNode.Attributes["id"].Value;
            string sBoolType = combinationNode.Attributes["boolType"].Value;
            if ("BooleanIntersect" == sBoolType)
            {
                string sError = string.Format(VALMEVIO_TR("id = {0}, Revit不支持BooleanIntersect"), sCombinationId);
                Utility.WriteToLog(sError);
                return false;
            }

            List<long> lsMemberId = new List<long>();
            CombinableElementArray rvtEleSet = new CombinableElementArray();
            // A child id that is not in the map, or whose element is not a CombinableElement, is
            // skipped without notice. A non-numeric id makes long.Parse throw.
            foreach (XmlNode childNode in combinationNode.ChildNodes)
            {
                string sMemberId = childNode.Attributes["id"].Value;
                long nMemberId = long.Parse(sMemberId);
                if (DataHelper.GetInstance().GenericFormId.ContainsKey(nMemberId))
                {
                    CombinableElement rvtEle = m_rvtDoc.GetElement(DataHelper.GetInstance().GenericFormId[nMemberId]) as CombinableElement;
                    if (rvtEle != null)
                    {
                        lsMemberId.Add(nMemberId);
                        rvtEleSet.Append(rvtEle);
                    }
                }
            }

            // For example, if three children are listed but only one was found in the map, Size is
            // 1 and the node is treated as done.
            if (rvtEleSet.Size < 2)
            {
                return true;
            }

            // 在组合前调整有尺寸的构件使其位置正确
            ConvertDimensionOnForm(lsMemberId);

            // This runs after the dimension step, so members are positioned by their dimensions
            // before they are combined.
            GeomCombination rvtCombination = m_rvtDoc.CombineElements(rvtEleSet);
            DataHelper.GetInstance().GenericFormId.Add(long.Parse(sCombinationId), rvtCombination.Id);

            return true;
        }

        /// <summary>
        /// Collects the parent Dimension node of every Ref whose id matches a member, skipping
        /// members that are themselves combinations. It then regenerates the document and converts
        /// each collected dimension whose id is not yet in DimId.
        /// </summary>
        private void ConvertDimensionOnForm(List<long> lsMemberId)
        {
            if (lsMemberId.Count < 2) return;

            List<XmlNode> dimensionList = new List<XmlNode>();
            foreach (long nMemberId in lsMemberId)
            {
                if (!DataHelper.GetInstance().GenericFormId.ContainsKey(nMemberId))
                {
                    continue;
                }

                CombinableElement rvtComposedEle = m_rvtDoc.GetElement(DataHelper.GetInstance().GenericFormId[nMemberId]) as CombinableElement;
                if (rvtComposedEle is GeomCombination)
                {
                    continue;
                }

                // A dimension that references two members matches once per member, so it can be
                // collected more than once.
                XmlNodeList dimensionNodeList = m_xmlDoc.SelectNodes("//InterOpToRevit/Dimensions/Dimension/Ref[@id='" + nMemberId.ToString() + "']");
                if (dimensionNodeList == null)
                {
                    continue;
                }

                foreach (XmlNode refNode in dimensionNodeList)
                {
                    XmlNode dimensionNode = refNode.ParentNode;
                    dimensionList.Add(dimensionNode);
                }
            }

            // 容易引起创建失败
            try
            {
                m_rvtDoc.Regenerate();

                foreach (XmlNode dimension in dimensionList)
                {
                    long nDimensionId = long.Parse(dimension.Attributes["id"].Value);
                    if (DataHelper.GetInstance().DimId.ContainsKey(nDimensionId))
                    {
                        continue;
                    }

                    CreateDimension createDimension = new CreateDimension(m_rvtApp, m_rvtDoc, m_xmlDoc);
                    createDimension.ConvertOneDimension(dimension);
                }
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }
        }

        /// <summary>
        /// 将指定文本翻译为本地文本
        /// </summary>
        /// <param name="sSourceText">外文文本</param>
        /// <returns>本地文本</returns>
        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
