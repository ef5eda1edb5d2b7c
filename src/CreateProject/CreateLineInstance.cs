/*
 * Places line-based family instances from one XML group. The group and entry element names, the
 * accepted category guid and the progress caption come from virtual methods, so a subclass can
 * reuse the same Create loop. In geometry-only mode the group is passed to ImportDwg as generic
 * models. Otherwise each valid entry gets its family symbol and is placed by CreateOneLineInstance
 * inside one transaction; missing families are reported and failed ids are recorded in DataHelper.
 * An entry is placed along its start-end line only when it has no mid point and HoldDimension is
 * on; otherwise it is placed at its origin and reported as a geometry exchange.
 */
using System;
using System.Globalization;
using Autodesk.Revit.DB;
using System.Xml;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.ApplicationServices;
using InterOpVALMEVIO.Dlg;
using InterOpVALMEVIO.CreateProject;

namespace InterOpVALMEVIO.CreateProject
{
    /// <summary>
    /// 创建线型点位元件族
    /// </summary>
    public class CreateLineInstance
    {
        /// <summary>
        /// 转换进度条
        /// </summary>
        private ProgressForm m_ProgressForm;
        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;
        public CreateLineInstance(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }
        /// <summary>
        /// 设置转换进度条
        /// </summary>
        public virtual void setConvertProgressForm(ProgressForm progressForm)
        {
            m_ProgressForm = progressForm;
        }
        /// <summary>
        /// 判断是否是线式族
        /// </summary>
        public virtual bool isValidNode(XmlNode lineFamilyNode)
        {
            return new Guid(lineFamilyNode.Attributes["guid"].Value) == BuiltInCategories.BIC_LINE_FAMILY;
        }
        public virtual string getHintInfo()
        {
            return VALMEVIO_TR("转换线式族实例");
        }
        /// <summary>
        /// With the base names, the group is looked up as //InterOpToRevit/LineFamilys and its
        /// entries as LineFamily.
        /// </summary>
        public virtual string getTypeNodeName()
        {
            return "LineFamilys";
        }
        public virtual string getInstanceNodeName()
        {
            return "LineFamily";
        }
        /// <summary>
        /// Returns false only when the document, the XML or the group element is missing; otherwise
        /// it returns true, including after a caught and shown exception. The transaction commits
        /// in finally, so instances placed before a failure are kept.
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
                // 获取线式族节点
                XmlNode devicesNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/" + getTypeNodeName());
                if (devicesNode == null)
                {
                    return false;
                }
                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    ImportDwg.Import(m_rvtDoc, devicesNode, getInstanceNodeName(), new ElementId(BuiltInCategory.OST_GenericModel));
                    return true;
                }

                XmlNodeList lineFamilyNodes = devicesNode.SelectNodes(getInstanceNodeName());
                if (m_ProgressForm != null)
                {
                    // The category total counts every entry, including those later rejected by
                    // isValidNode.
                    m_ProgressForm.SetUIInfo4Category(getHintInfo(), lineFamilyNodes.Count);
                }

                XmlDocument logXmlDoc = LogHelper.GetInstance().XmlLogDoc;

                tr = new Transaction(m_rvtDoc, "Convert_Create_LineInstance");

                tr.Start();

                foreach (XmlNode pointFamilyNode in lineFamilyNodes)
                {
                    if (m_ProgressForm != null)
                    {
                        m_ProgressForm.IncrementCategory();
                        m_ProgressForm.IncrementTotal();
                    }
                    if (!isValidNode(pointFamilyNode))
                    {
                        continue;
                    }
                    FamilySymbol familySymbol = Utility.GetFamilySymbol(m_rvtDoc, pointFamilyNode, true);

                    if (familySymbol == null)
                    {
                        string strHintInfo = String.Format(VALMEVIO_TR("找不到族'{0}'"), pointFamilyNode.Attributes["fname"].Value);
                        ReportStatisticsInfomation repoInfo = Utility.GenerateStatisticsInfo(m_rvtDoc, pointFamilyNode, VALMEVIO_TR("线式族实例"), strHintInfo);
                        DataHelper.GetInstance().AddConvertFailedElement(ref repoInfo);

                        string strMessage = String.Format(VALMEVIO_TR("Error: 找不到族'{0}', 其类型为'{1}'."), pointFamilyNode.Attributes["fname"].Value, pointFamilyNode.Attributes["type"].Value);
                        Utility.WriteToLog(strMessage);
                        continue;
                    }
                    // The id is read only after the family lookup, so a missing family is reported
                    // through the statistics and the log but not recorded as a failed id.
                    strElemID = pointFamilyNode.Attributes["id"].Value;
                    ElementId elemID;
                    if (!CreateOneLineInstance(familySymbol, pointFamilyNode, out elemID))
                    {
                        DataHelper.AddConvertFailedObject(long.Parse(strElemID));
                        continue;
                    }
                    //记录已经成功转换的
                    XmlOperationUtils.AddXmlNodeRecord(ref logXmlDoc, devicesNode.Name, pointFamilyNode, false);
                }
            }
            catch (Exception ex)
            {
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

        #region 创建线式族实例

        /// <summary>
        /// Requires origin, start and end attributes and a mapped level; returns false when any of
        /// them is missing or when Revit returns no instance.
        /// </summary>
        private bool CreateOneLineInstance(FamilySymbol familySymbol, XmlNode lineFamilyNode, out ElementId eleId)
        {
            eleId = ElementId.InvalidElementId;
            XmlAttribute attrOrigin = lineFamilyNode.Attributes["origin"];
            XmlAttribute attrStart = lineFamilyNode.Attributes["start"];
            XmlAttribute attrEnd = lineFamilyNode.Attributes["end"];

            if (attrOrigin == null || attrStart == null || attrEnd == null)
            {
                return false;
            }

            //再取得其原点位置，其中“origin”属性为族实例放置的位置
            string strOrigin = attrOrigin.Value;
            XYZ pointOrigin = Utility.String2Point(strOrigin);
            //确定标高
            Level level = CreateLevel.GetLevel(m_rvtDoc, lineFamilyNode);
            if (level == null)
            {
                return false;
            }

            bool bOnlyPoint = true;
            string strElemID = lineFamilyNode.Attributes["id"].Value;
            XmlAttribute attrMid = lineFamilyNode.Attributes["mid"];
            // A mid attribute switches to a family that CreateFamily builds from the entry's DWG
            // body; that family is always placed at the origin, and a null result fails the entry.
            if (attrMid!=null)
            {
                string fname = lineFamilyNode.Attributes["fname"].Value;
                string type = lineFamilyNode.Attributes["type"].Value;
                CreateFamily createFamily=new CreateFamily( m_rvtApp,  m_rvtDoc,  m_xmlDoc);
                familySymbol = createFamily.CreateFromBmkFamilyInstanceDwgBody(fname, type, strElemID);
                if (familySymbol==null)
                {
                    return false;
                }   
                bOnlyPoint = false;
            }
            FamilyInstance instance = null;
            familySymbol.Activate();
            //如果以基于线的方式绘制，则依据起点(start)和终点(end)的属性 绘制出族实例，否则依据原始点(origin)绘制
            if (bOnlyPoint == true && ConvertConfig.GetInstance().FromVALMEVIO.HoldDimension && attrStart != null && attrEnd != null)
            {
                XYZ startPoint = Utility.mmToFeet(Utility.String2Point(attrStart.Value));
                XYZ endPoint = Utility.mmToFeet(Utility.String2Point(attrEnd.Value));
                Curve curve = Line.CreateBound(startPoint, endPoint);
                instance = m_rvtDoc.Create.NewFamilyInstance(curve, familySymbol, level, StructuralType.NonStructural);
                if (instance == null)
                {
                    return false;
                }
                DataHelper.AddConvertSucceededObject(instance.Id, long.Parse(strElemID));
            }
            else
            {
                // Placed by origin only, so this branch reports the entry as converted by shape
                // rather than as a plain success.
                instance = m_rvtDoc.Create.NewFamilyInstance(Utility.mmToFeet(pointOrigin), familySymbol, level, StructuralType.NonStructural);
                if (instance == null)
                {
                    return false;
                }
                ReportStatisticsInfomation repoInfo = Utility.GenerateStatisticsInfo(m_rvtDoc, lineFamilyNode, VALMEVIO_TR("线式族实例"), VALMEVIO_TR("按形体转换族实例"));
                DataHelper.GetInstance().AddGeoExchangeElement(instance.Id, ref repoInfo);
            }
            m_rvtDoc.Regenerate();
            SetStartOffSet(instance.Parameters, lineFamilyNode);
            Utility.SetInstanceParameter(instance, lineFamilyNode);
            m_rvtDoc.Regenerate();
            return true;
        }

        /// <summary>
        /// Writes the startOffSet attribute, given in mm, to one built-in parameter in feet, or
        /// writes 0 when the attribute is absent: 500 becomes about 1.64 feet.
        /// </summary>
        private void SetStartOffSet(ParameterSet parameterSet, XmlNode xmlNode)
        {
            XmlAttribute startOffSetAttr = xmlNode.Attributes["startOffSet"];
            if (startOffSetAttr != null)
            {
                Utility.SetParameter(parameterSet, (BuiltInParameter)(-1001364), Utility.mmToFeet(double.Parse(startOffSetAttr.Value, CultureInfo.InvariantCulture)));
            }
            else
            {
                Utility.SetParameter(parameterSet, (BuiltInParameter)(-1001364), 0d);
            }
        }

        #endregion
        protected string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }

    }
}
