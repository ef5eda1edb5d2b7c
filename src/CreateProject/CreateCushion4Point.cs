/*
 * Converts point cushion nodes under InterOpToRevit/cushionFromFamily into non-structural family
 * instances, inside one transaction that the finally block commits. Create filters nodes by guid
 * and subType 'Point', resolves each family symbol and calls CreateOneCushionInstance. That method
 * places the instance relative to its level and sets base level and height through SetHeight. It
 * then optionally mirrors the instance, records success, and finally rotates it and applies node
 * parameters. Missing families and failures are recorded in Create, and the optional progress form
 * advances once per node.
 */
using System;
using System.Globalization;
using System.Linq;

using System.Xml;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Windows;
using System.Runtime.InteropServices;
using InterOpVALMEVIO.Dlg;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreateCushion4Point
    {
        /// <summary>
        /// Raw integer values that SetHeight casts to BuiltInParameter for the instance's base
        /// level and height.
        /// </summary>
        private const int FamilyBaseLevelParam = -1001350;
        private const int FamilyHeightParam = -1001357;

        private InterOpVALMEVIO.Dlg.ProgressForm m_ProgressForm;

        #region 入口参数
        /// <summary>
        /// Revit Application
        /// </summary>
        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;

        /// <summary>
        /// XmlDocument
        /// </summary>
        private XmlDocument m_xmlDoc = null;

        /// <summary>
        /// Revit Document
        /// </summary>
        private Document m_rvtDoc = null;

        #endregion

        #region 构造函数
        /// <summary>
        /// 常用构造函数
        /// </summary>
        /// <param name="rvtApp"></param>
        /// <param name="rvtDoc"></param>
        /// <param name="xmlDoc"></param>
        public CreateCushion4Point(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, System.Xml.XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        #endregion

        public void setConvertProgressForm(InterOpVALMEVIO.Dlg.ProgressForm progressForm)
        {
            m_ProgressForm = progressForm;
        }


        #region 公共方法

        /// <summary>
        /// 创建点式垫层
        /// </summary>
        public bool Create()
        {
            // This return comes before the try block, so the indent is not raised and finally does
            // not run.
            if (m_rvtDoc == null || m_xmlDoc == null)
                return false;

            Transaction transaction = null;
            string id = null;
            try
            {
                Utility.IncreaseIndent();


                /****************** 更新點式垫层族************************/
                XmlNode pNode = m_xmlDoc.SelectSingleNode(@"//InterOpToRevit/cushionFromFamily");
                // Only a missing cushionFromFamily section returns false. With no cushion children
                // the loop runs zero times and an empty transaction is committed.
                if (pNode == null)
                    return false;

                // In geometry-only mode the section goes to ImportDwg, and no transaction or
                // progress happens here.
                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    ImportDwg.Import(m_rvtDoc, pNode, "cushion");
                    return true;
                }

                if (m_ProgressForm != null)
                {
                    // The total counts every cushion child, including those later skipped for
                    // another subtype.
                    m_ProgressForm.SetUIInfo4Category("转换点式垫层", pNode.SelectNodes("cushion").Count);
                }

                XmlDocument xmlLogDoc = LogHelper.GetInstance().XmlLogDoc;
                // One transaction covers all nodes. An exception stops the loop, and finally
                // commits what was created so far.
                transaction = new Transaction(m_rvtDoc, "Convert_Create_Cushion");
                transaction.Start();
                // Success is recorded in CreateOneCushionInstance, not here, so the id it saves is
                // the final instance, the mirrored one when mirroring replaced the original.
                foreach (XmlNode cushionNode in pNode.SelectNodes("cushion"))
                {
                    if (m_ProgressForm != null)
                    {
                        m_ProgressForm.IncrementCategory();
                        m_ProgressForm.IncrementTotal();
                    }

                    // Nodes with another guid or a subType other than 'Point' are skipped with no
                    // failure record; a missing subType attribute throws.
                    if (new Guid(cushionNode.Attributes["guid"].Value) != BuiltInCategories.BICU_CUSHION || cushionNode.Attributes["subType"].Value != "Point")
                    {
                        //如果组件格式不正确，则先隔过
                        continue;
                    }

                    // A missing family is recorded as a failed element with a statistics entry and
                    // a log line, and the node is skipped.
                    FamilySymbol familySymbol = Utility.GetFamilySymbol(m_rvtDoc, cushionNode, true);
                    if (familySymbol == null)
                    {
                        string sourceErrorInfo = string.Format(VALMEVIO_TR("找不到族'{0}'"), cushionNode.Attributes["fname"].Value);
                        ReportStatisticsInfomation failedInfo = Utility.GenerateStatisticsInfo(m_rvtDoc, cushionNode, VALMEVIO_TR("点式垫层"), sourceErrorInfo);
                        DataHelper.GetInstance().AddConvertFailedElement(ref failedInfo);

                        string oneLog = string.Format(VALMEVIO_TR("Error: 找不到族'{0}', 其类型为'{1}'."), cushionNode.Attributes["fname"].Value, cushionNode.Attributes["type"].Value);
                        Utility.WriteToLog(oneLog);
                        continue;
                    }

                    id = cushionNode.Attributes["id"].Value;
                    ElementId newFamilyinstanceId;
                    // On false, only the node id is recorded as failed and no log record is
                    // written.
                    if (!CreateOneCushionInstance(familySymbol, cushionNode, out newFamilyinstanceId))
                    {
                        DataHelper.AddConvertFailedObject(long.Parse(id));
                        continue;
                    }
                    // The log record is filed under the section's own name, cushionFromFamily.
                    XmlOperationUtils.AddXmlNodeRecord(ref xmlLogDoc, pNode.Name, cushionNode, false);
                }
            }
            catch (Exception ex)
            {
                // The failing node id travels to Utility.ShowError in ex.Source.
                ex.Source = id;
                if (id != null)
                    DataHelper.AddConvertFailedObject(long.Parse(id));
                Utility.ShowError(ex);
            }
            finally
            {
                Utility.DecreaseIndent();
                // The transaction is committed even after an exception, unless it has already
                // ended.
                if (transaction != null && !transaction.HasEnded())
                {
                    transaction.Commit();
                }
                System.GC.Collect();
            }

            // True is also returned after a caught exception.
            return true;
        }


        #endregion

        #region 私有方法

        /// <summary>
        /// Creates, positions and records one cushion instance; returns false only when
        /// NewFamilyInstance returns null.
        /// </summary>
        private bool CreateOneCushionInstance(FamilySymbol familySymbol, XmlNode pointFamilyNode, out ElementId eleId)
        {
            eleId = ElementId.InvalidElementId;

            string sOrigin = pointFamilyNode.Attributes["origin"].Value;
            // 检查是否需要镜像,//镜像
            XmlAttribute mirrorAtt = pointFamilyNode.Attributes["mirror"];

            XmlAttribute startOffSetAtt = pointFamilyNode.Attributes["startOffSet"];
            XmlAttribute endOffSetAtt = pointFamilyNode.Attributes["endOffSet"];

            // The origin stays in millimetres until placement, so the level subtraction below also
            // works in millimetres.
            XYZ pt = Utility.String2Point(sOrigin);
            double dStartOffSet = 0;
            double dEndOffSet = 0;
            // Missing offsets default to 0; present ones are parsed with invariant culture.
            if (startOffSetAtt != null) dStartOffSet = double.Parse(startOffSetAtt.Value, CultureInfo.InvariantCulture);
            if (endOffSetAtt != null) dEndOffSet = double.Parse(endOffSetAtt.Value, CultureInfo.InvariantCulture);

            Level lev = CreateLevel.GetLevel(m_rvtDoc, pointFamilyNode);
            // The subtraction and the height are skipped when lev is null.
            if (lev != null)
            {
                // Makes Z relative to the level by converting its project elevation from feet to
                // mm and subtracting it. For example, origin Z 3500 mm on a level at 3000 mm gives
                // 500 mm.
                pt = new XYZ(pt.X, pt.Y, pt.Z - Utility.FeetTomm(lev.ProjectElevation));
            }

            FamilyInstance ssesInstance = null;
            familySymbol.Activate();
            // The level-relative point is converted to feet for placement; lev may be null here.
            ssesInstance = m_rvtDoc.Create.NewFamilyInstance(Utility.mmToFeet(pt), familySymbol,
                    lev, StructuralType.NonStructural);
            if (ssesInstance == null)
            {
                return false;
            }
            m_rvtDoc.Regenerate();

            // Base level and height are set only when a level was found.
            if (lev != null)
                SetHeight(pointFamilyNode, ssesInstance, lev.Id, dStartOffSet, dEndOffSet);

            if (mirrorAtt != null && bool.Parse(mirrorAtt.Value))//需要镜像
            {
                // The mirror plane is built from XYZ.BasisY and the placement point in feet.
                Plane mirrorPlane = Utility.NewPlane(m_rvtApp, XYZ.BasisY, Utility.mmToFeet(pt));
                ElementId mirroredElementId = Utility.MirrorElement(m_rvtDoc, ssesInstance.Id, mirrorPlane);
                // When mirroring returns a valid id, the original is deleted and ssesInstance
                // switches to the mirrored copy, so all later steps act on it. An invalid id keeps
                // the original.
                if (mirroredElementId != ElementId.InvalidElementId)
                {
                    using (Transaction transaction = new Transaction(m_rvtDoc, "Remove old Family Instance"))
                    {
                        m_rvtDoc.Delete(ssesInstance.Id);
                        ssesInstance = m_rvtDoc.GetElement(mirroredElementId) as FamilyInstance;
                    }
                }
            }
            // 保存信息
            DataHelper.AddConvertSucceededObject(ssesInstance.Id, long.Parse(pointFamilyNode.Attributes["id"].Value));

            // Rotation and node parameters are applied after mirroring, so they act on the
            // surviving instance.
            Utility.RotateElement(m_rvtDoc, ssesInstance.Id, pointFamilyNode);
            Utility.SetInstanceParameter(ssesInstance, pointFamilyNode);
            return true;
        }
        /// <summary>
        /// Does nothing unless the HoldDimension option is on.
        /// </summary>
        private void SetHeight(XmlNode node, FamilyInstance instance, ElementId baseLevelId, double dStartOffSet, double dEndOffSet)
        {
            if (!ConvertConfig.GetInstance().FromVALMEVIO.HoldDimension) return;

            double dHeight = 0;
            // Takes the first Param child whose name matches '高度', ignoring case, as the height in
            // millimetres, or 0 if there is none.
            foreach (XmlNode paramNode in node.SelectNodes("Param"))
            {
                string name = paramNode.Attributes["name"].Value;
                if (string.Compare(name, "高度", true) != 0)
                {
                    continue;
                }

                dHeight = double.Parse(paramNode.Attributes["value"].Value, CultureInfo.InvariantCulture);
                break;
            }
            // The height written is the found height minus the start offset. For example, 600 mm
            // with a start offset of 100 mm gives 500 mm, about 1.64 ft.
            dEndOffSet = dHeight - dStartOffSet;
            Utility.SetParameter(instance.Parameters, (BuiltInParameter)FamilyBaseLevelParam, baseLevelId);
            Utility.SetParameter(instance.Parameters, (BuiltInParameter)FamilyHeightParam, Utility.mmToFeet(dEndOffSet));
        }

        /// <summary>
        /// 获取字符串的多种语言版本
        /// </summary>
        /// <param name="sSourceText"></param>
        /// <returns></returns>
        private string VALMEVIO_TR(string sSourceText)
        {
            // Routes this class's labels through the shared Utility lookup.
            return Utility.VALMEVIO_TR(sSourceText);
        }

        #endregion
    }
}
