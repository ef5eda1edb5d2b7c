/*
 * Places independent-foundation family instances from the independentFoundations element of the
 * source XML. Create first checks that a family XML directory exists. It hands the whole element
 * to ImportDwg when only geometry is to be converted. Otherwise it walks each
 * independentFoundation node inside one transaction, driving the progress form when one was
 * supplied. Nodes whose guid is not the concrete independent-foundation category are skipped.
 * Nodes that have a matching DWG file go through CreateFamily, and the rest are placed by
 * CreateOneIndependentFoundationInstance, which adjusts height to the level, optionally mirrors,
 * rotates and copies parameters. Successes and failures are reported through DataHelper and the
 * shared log document.
 */
using System;
using System.Globalization;
using Autodesk.Revit.DB;
using System.Xml;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.ApplicationServices;
using InterOpVALMEVIO.Dlg;
using Autodesk.Revit.Exceptions;
using InterOpVALMEVIO.CreateProject;

namespace InterOpVALMEVIO.CreateProject
{
    /// <summary>
    /// 创建独立基础
    /// </summary>
    public class CreateIndependentFoundation
    {
        /// <summary>
        /// 转换进度条
        /// </summary>
        private ProgressForm m_ProgressForm;

        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public CreateIndependentFoundation(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }
        /// <summary>
        /// 设置转换进度条
        /// </summary>
        public void setConvertProgressForm(ProgressForm progressForm)
        {
            m_ProgressForm = progressForm;
        }
        /// <summary>
        /// Returns false only when the document, the XML or the independentFoundations element is
        /// missing. Every other path returns true, including an empty family directory, a
        /// geometry-only import and a caught exception.
        /// </summary>
        public bool Create()
        {
            if (m_rvtDoc == null || m_xmlDoc == null)
                return false;
            Transaction tr = null;
            string strElemID = null;
            try
            {
                Utility.IncreaseIndent();
                string dwgFilePath = Utility.GetFamilyXmlDir(m_xmlDoc);
                // Without a family XML directory the call ends successfully before any transaction
                // starts.
                if (string.IsNullOrEmpty(dwgFilePath)) return true;
                // 获取独立基础节点
                XmlNode devicesNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/independentFoundations");
                if (devicesNode == null)
                {
                    return false;
                }
                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    ImportDwg.Import(m_rvtDoc, devicesNode, "IndependentFoundation");
                    return true;
                }

                if (m_ProgressForm != null)
                {
                    // The category total counts every independentFoundation node, including those
                    // later skipped for a different guid.
                    m_ProgressForm.SetUIInfo4Category("转换独立基础", devicesNode.SelectNodes("independentFoundation").Count);
                }

                XmlDocument logXmlDoc = LogHelper.GetInstance().XmlLogDoc;

                tr = new Transaction(m_rvtDoc, "Convert_Create_IndependentFoundation");
                tr.Start();

                foreach (XmlNode pointFamilyNode in devicesNode.SelectNodes("independentFoundation"))
                {
                    if (m_ProgressForm != null)
                    {
                        m_ProgressForm.IncrementCategory();
                        m_ProgressForm.IncrementTotal();
                    }
                    // The guid attribute must parse as a Guid; a malformed value throws and ends
                    // the loop through the catch block.
                    if (new Guid(pointFamilyNode.Attributes["guid"].Value) != BuiltInCategories.BICU_CONCRETE_INDEPENDENT_FOUNDATION)
                    {
                        continue;
                    }
                    strElemID = pointFamilyNode.Attributes["id"].Value;
                    // An existing DWG body for this id takes precedence over a library family;
                    // such nodes are handed to CreateFamily and are not added to the log document
                    // here.
                    if (Utility.IsExistedDwgFile(dwgFilePath, strElemID))
                    {
                        CreateFamily createFamily = new CreateFamily(m_rvtApp, m_rvtDoc, m_xmlDoc);
                        createFamily.CreateFromBmkFamilyInstanceDwgBodyWithXmlNode(pointFamilyNode, null);
                        continue;
                    }
                    FamilySymbol familySymbol = Utility.GetFamilySymbol(m_rvtDoc, pointFamilyNode, true);
                    // A missing family is reported both as a failed element with a hint and as a
                    // log line, then the node is skipped.
                    if (familySymbol == null)
                    {
                        string strHintInfo = String.Format(VALMEVIO_TR("找不到族'{0}'"), pointFamilyNode.Attributes["fname"].Value);
                        ReportStatisticsInfomation repoInfo = Utility.GenerateStatisticsInfo(m_rvtDoc, pointFamilyNode, VALMEVIO_TR("独立基础"), strHintInfo);
                        DataHelper.GetInstance().AddConvertFailedElement(ref repoInfo);

                        string strMessage = String.Format(VALMEVIO_TR("Error: 找不到族'{0}', 其类型为'{1}'."), pointFamilyNode.Attributes["fname"].Value, pointFamilyNode.Attributes["type"].Value);
                        Utility.WriteToLog(strMessage);
                        continue;
                    }
                    ElementId elemID;
                    if (!CreateOneIndependentFoundationInstance(familySymbol, pointFamilyNode, out elemID))
                    {
                        DataHelper.AddConvertFailedObject(long.Parse(strElemID));
                        continue;
                    }

                    //记录已经转换成功的XmlNode
                    XmlOperationUtils.AddXmlNodeRecord(ref logXmlDoc, devicesNode.Name, pointFamilyNode, false);
                    DataHelper.AddConvertSucceededObject(elemID, long.Parse(strElemID));
                }
            }
            catch (Exception ex)
            {
                // The last id read from a node is stored in Source and, if set, marked as failed;
                // the transaction is still committed in finally, so instances placed earlier are
                // kept.
                ex.Source = strElemID;
                if (!string.IsNullOrEmpty(strElemID))
                {
                    DataHelper.AddConvertFailedObject(long.Parse(strElemID));
                }
                Utility.ShowError(ex);
            }
            finally
            {
                Utility.DecreaseIndent();
                if (tr != null && !tr.HasEnded())
                {
                    tr.Commit();
                }
                System.GC.Collect();
            }
            return true;
        }

        /// <summary>
        /// Returns false only when Revit returns no instance; parse errors in levelId, origin, the
        /// offsets or mirror propagate to the catch block in Create.
        /// </summary>
        private bool CreateOneIndependentFoundationInstance(FamilySymbol familySymbol, XmlNode pointFamilyNode, out ElementId eleId)
        {
            #region 解析XML标记并赋以初值
            eleId = ElementId.InvalidElementId;
            string strElemID = pointFamilyNode.Attributes["id"].Value;
            string strOrigin = pointFamilyNode.Attributes["origin"].Value;
            XmlAttribute attrMirror = pointFamilyNode.Attributes["mirror"];
            XmlAttribute startOffsetValue = pointFamilyNode.Attributes["startOffSet"];
            XmlAttribute endOffsetValue = pointFamilyNode.Attributes["endOffSet"];
            XYZ pointOrigin = Utility.String2Point(strOrigin);

            double dStartOffSetValue = 0;
            double dEndOffSetValue = 0;

            // Offsets default to 0 when absent and are parsed with the invariant culture, so a
            // decimal point is expected whatever the system locale.
            if (startOffsetValue != null) dStartOffSetValue = Double.Parse(startOffsetValue.Value, CultureInfo.InvariantCulture);
            if (endOffsetValue != null) dEndOffSetValue = Double.Parse(endOffsetValue.Value, CultureInfo.InvariantCulture);
            #endregion

            // 确定标高
            Level level = CreateLevel.GetLevel(m_rvtDoc, pointFamilyNode);
            if (level != null)
            {
                //取高度的偏移量，调整点的位置。以标高为基础的族设计会使实体上移一个层高
                pointOrigin = new XYZ(pointOrigin.X, pointOrigin.Y, pointOrigin.Z - Utility.FeetTomm(level.ProjectElevation));
            }

            FamilyInstance instance = null;
            // A family symbol must be active before NewFamilyInstance can place it.
            familySymbol.Activate();
            instance = m_rvtDoc.Create.NewFamilyInstance(Utility.mmToFeet(pointOrigin), familySymbol, level, StructuralType.NonStructural);
            if (instance == null)
            {
                return false;
            }
            m_rvtDoc.Regenerate();
            // The height and base level are only set when the level is known.
            if (level != null)
                SetHeight(pointFamilyNode, instance, level.Id, dStartOffSetValue, dEndOffSetValue);
            DataHelper.AddConvertSucceededObject(instance.Id, long.Parse(strElemID));
            // Mirroring happens only when the mirror attribute parses as true (bool.Parse ignores
            // case). The plane is built from the Y basis vector and the level-adjusted origin
            // converted to feet.
            if (attrMirror != null && bool.Parse(attrMirror.Value))
            {
                Plane mirrorPlane = Utility.NewPlane(m_rvtApp, XYZ.BasisY, Utility.mmToFeet(pointOrigin));
                ElementId newElementId = Utility.MirrorElement(m_rvtDoc, instance.Id, mirrorPlane);
                if (newElementId != ElementId.InvalidElementId)
                {
                    // When a mirrored copy was produced, the original is deleted and the copy
                    // replaces it, so the rotation and parameters below apply to the copy.
                    using (SubTransaction subTx = new SubTransaction(m_rvtDoc))
                    {
                        subTx.Start();
                        m_rvtDoc.Delete(instance.Id);
                        instance = m_rvtDoc.GetElement(newElementId) as FamilyInstance;
                        subTx.Commit();
                    }
                }
            }

            Utility.RotateElement(m_rvtDoc, instance.Id, pointFamilyNode);
            Utility.SetInstanceParameter(instance, pointFamilyNode);
            return true;
        }

        //对结构条形基础，结构独立基础，结构桩
        private void SetHeight(XmlNode node, FamilyInstance instance, ElementId baseLevelId, double dStartOffSet, double dEndOffSet)
        {
            if (!ConvertConfig.GetInstance().FromVALMEVIO.HoldDimension) return;

            double height = 0;

            foreach (XmlNode paramNode in node.SelectNodes("Param"))
            {
                string strParam = paramNode.Attributes["name"].Value;
                if (String.Compare(strParam, "高度", true) != 0)
                {
                    continue;
                }
                height = Double.Parse(paramNode.Attributes["value"].Value, CultureInfo.InvariantCulture);

                break;
            }
            dEndOffSet = height - dStartOffSet;
            Utility.SetParameter(instance.Parameters, (BuiltInParameter)(-1001350), baseLevelId);
            Utility.SetParameter(instance.Parameters, (BuiltInParameter)(-1001357), Utility.mmToFeet(dEndOffSet));
        }


        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }

    }
}
