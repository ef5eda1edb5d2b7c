/*
 * Builds pile foundation cap family instances from the pileFoundationCap children of
 * InterOpToRevit/pileFoundationCaps. In geometry-only mode, Create hands the node to ImportDwg
 * instead. Otherwise it opens one transaction, advances the progress form for each node, skips
 * nodes of another category and looks up each node's family symbol. It then calls
 * CreateOnePileFoundationCapInstance, which places the instance relative to its level, sets its
 * height through SetHeight, mirrors and rotates it in sub-transactions, and records success in
 * DataHelper. Failures are recorded by source id, and created nodes are appended to the shared XML
 * log. The finally block commits the transaction even after an exception.
 */
using System;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.DB.Analysis;
using System.Xml;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Windows.Forms;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreatePileFoundationCap
    {
        Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        XmlDocument m_xmlDoc = null;
        Document m_rvtDoc = null;
        /// <summary>
        /// Optional. When setConvertProgressForm was not called, this stays null and Create runs
        /// without any progress updates.
        /// </summary>
        InterOpVALMEVIO.Dlg.ProgressForm m_ProgressForm;

        /// <summary>
        /// 有参构造
        /// </summary>
        public CreatePileFoundationCap(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public void setConvertProgressForm(InterOpVALMEVIO.Dlg.ProgressForm progressForm)
        {
            m_ProgressForm = progressForm;
        }

        /// <summary>
        /// 生成所有桩基础承台
        /// </summary>
        public bool Create()
        {
            // Returns false for a missing document or XML, a missing root node, or a root with no
            // caps. Every other path returns true, including one where an exception was caught.
            if (m_rvtDoc == null || m_xmlDoc == null) return false;

            Transaction trans = null;
            string failedId = null;

            try
            {
                Utility.IncreaseIndent();

                //从根节点下查找桩基础承台的节点
                XmlNode Node = m_xmlDoc.SelectSingleNode("//InterOpToRevit/pileFoundationCaps");
                //如果为空则没有桩基础承台
                if (Node == null) return false;
                XmlNodeList nodeList = Node.SelectNodes("pileFoundationCap");
                //如果没有桩基础承台则返回false
                if (nodeList.Count == 0)
                {
                    return false;
                }

                // Geometry-only mode creates no family instances and opens no transaction here.
                // The node goes to ImportDwg instead.
                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    ImportDwg.Import(m_rvtDoc, Node, "pileFoundationCap");
                    return true;
                }

                //转换桩进度条继续往下
                if (m_ProgressForm != null)
                {
                    // The category total counts every child node, including those skipped below
                    // for a different guid. That is why the bar is advanced before the guid check.
                    m_ProgressForm.SetUIInfo4Category("转换桩基承台", nodeList.Count);
                }

                // Shared log document. Each cap that is created has its node appended here by
                // AddXmlNodeRecord under the root node's name.
                XmlDocument doc = LogHelper.GetInstance().XmlLogDoc;

                // One transaction covers every cap. It is declared outside any using block so the
                // finally block can commit whatever was created, even when an exception stops the
                // loop.
                trans = new Transaction(m_rvtDoc, "Convert_Create_PileFoundationCap");
                trans.Start();
                //创建桩基础承台
                foreach (XmlNode pileFoundationCap in nodeList)
                {
                    //桩基进度条进行
                    if (m_ProgressForm != null)
                    {
                        m_ProgressForm.IncrementCategory();
                        m_ProgressForm.IncrementTotal();
                    }

                    //如果类型不是桩基础承台则继续循环
                    if (new Guid(pileFoundationCap.Attributes["guid"].Value) != BuiltInCategories.BICU_CONCRETE_PILE_FOUNDATION_CAP)
                    {
                        continue;
                    }

                    //获取桩篮hi和承台的FamilySymbol
                    FamilySymbol familySymbol = Utility.GetFamilySymbol(m_rvtDoc, pileFoundationCap,true);
                    // A missing family is reported through GenerateStatisticsInfo and the text
                    // log, not through AddConvertFailedObject, and the node is skipped.
                    if (familySymbol == null)  //如果桩承台FalilySymbol为null则跳转到企划这张你的下一张图块循环（cong continue 跳出来）
                    {
                        string content = string.Format(VALMEVIO_TR("找不到族'{0}'"),
                            pileFoundationCap.Attributes["fname"].Value);
                        ReportStatisticsInfomation reportModel = Utility.GenerateStatisticsInfo(m_rvtDoc, pileFoundationCap, VALMEVIO_TR("桩基承台"), content);
                        DataHelper.GetInstance().AddConvertFailedElement(ref reportModel);

                        string str = string.Format(VALMEVIO_TR("Error: 找不到族'{0}', 其类型为'{1}'."), pileFoundationCap.Attributes["fname"].Value, pileFoundationCap.Attributes["type"].Value);
                        Utility.WriteToLog(str);
                        continue;
                    }

                    ElementId eleId;
                    // failedId is set before creation so that Create's catch can tag the exception
                    // with this node's id and record the node as failed.
                    failedId = pileFoundationCap.Attributes["id"].Value; 

                    //如果桩承台创建失败则再转换桩为转换失败的
                    if (CreateOnePileFoundationCapInstance(familySymbol, pileFoundationCap, out eleId) == false)
                    {
                        // CreateOnePileFoundationCapInstance returns false when no base level is
                        // found or the instance could not be placed. Other errors are caught and
                        // recorded inside it.
                        DataHelper.AddConvertFailedObject(long.Parse(failedId));
                            continue;
                    }

                    // Success bookkeeping in DataHelper happens inside the creation method, so
                    // only the log record is added here.
                    XmlOperationUtils.AddXmlNodeRecord(ref doc, Node.Name, pileFoundationCap, false);
                }
            }
            catch (Exception e)
            {
                // Source is overwritten with the id of the node being processed when the exception
                // occurred, before the error is shown.
                e.Source = failedId;
                // If the exception happens before any id is read, failedId is null and no failed
                // object is recorded.
                if (failedId != null)
                    DataHelper.AddConvertFailedObject(long.Parse(failedId));
                Utility.ShowError(e);
            }
            finally
            {
                Utility.DecreaseIndent();
                if(trans !=null && trans.HasEnded() == false)
                {
                    // The transaction is committed rather than rolled back, so caps created before
                    // a failure stay in the document.
                    trans.Commit();
                }
                //释放内存
                System.GC.Collect();
            }
            return true;
        }

        /// <summary>
        /// 生成一个桩基础承台实例
        /// </summary>
        bool CreateOnePileFoundationCapInstance(FamilySymbol familySymbol, XmlNode pileFoundationCapNode, out ElementId eleId)
        {
            // Holds the node id once it has been read, so the catch can record the failure. It
            // stays null if the exception happens earlier.
            string failedId = null;
            eleId = ElementId.InvalidElementId;
            try
            {
                string origin = pileFoundationCapNode.Attributes["origin"].Value;
                XmlAttribute mirrorAttribute = pileFoundationCapNode.Attributes["mirror"];
                XmlAttribute startOffSetAttribute = pileFoundationCapNode.Attributes["startOffSet"];
                XmlAttribute endOffSetAttribute = pileFoundationCapNode.Attributes["endOffSet"];

                XYZ originPoint = Utility.String2Point(origin);
                failedId = pileFoundationCapNode.Attributes["id"].Value;

                double dStartOffSet = 0;
                double dEndOffSet = 0;

                // Both offsets are optional and default to 0. They are parsed with the invariant
                // culture, so "12.5" reads the same under any locale.
                if (startOffSetAttribute != null)
                    dStartOffSet = double.Parse(startOffSetAttribute.Value, CultureInfo.InvariantCulture);
                if (endOffSetAttribute != null)
                    dEndOffSet = double.Parse(endOffSetAttribute.Value, CultureInfo.InvariantCulture);

                Level baseLevel = CreateLevel.GetLevel(m_rvtDoc, pileFoundationCapNode);
                if (baseLevel == null) return false;
                // The origin's Z is made relative to the base level. The level's project
                // elevation, in feet, is converted to millimetres and subtracted. For example, Z
                // 3500 mm on a level at elevation 3000 mm gives 500 mm, which is then converted to
                // feet for placement.
                originPoint = new XYZ(originPoint.X, originPoint.Y, originPoint.Z - Utility.FeetTomm(baseLevel.ProjectElevation));

                FamilyInstance instance = null;
                // Revit requires the symbol to be active before an instance of it can be placed.
                familySymbol.Activate();

                instance = m_rvtDoc.Create.NewFamilyInstance(Utility.mmToFeet(originPoint), familySymbol, baseLevel, StructuralType.NonStructural);

                if (instance == null)
                {
                    DataHelper.AddConvertFailedObject(long.Parse(failedId));
                    return false;
                }

                // Regenerating brings the new instance up to date before its parameters are set
                // and it is mirrored.
                m_rvtDoc.Regenerate();

                //设置高度
                SetHeight(pileFoundationCapNode, instance, baseLevel.Id, dStartOffSet, dEndOffSet);

                if(instance !=null)
                {
                    //镜像处理
                    if (mirrorAttribute != null && Boolean.Parse(mirrorAttribute.Value))
                    {
                        // 生成镜像的平面
                        Plane plane = InterOpVALMEVIO.Utility.NewPlane(m_rvtApp, XYZ.BasisY, Utility.mmToFeet(originPoint));   //将族实例沿着ＹＺ平面镜像
                        // 镜像该族实例
                        ElementId mirrorFamilyInstanceId = Utility.MirrorElement(m_rvtDoc, instance.Id, plane);

                        // 删除原族实例，并获取镜像后生成的族实例
                        if (mirrorFamilyInstanceId != ElementId.InvalidElementId)
                        {
                            // Mirroring produces a new element. The original is deleted and the
                            // local variable is switched to the mirrored instance. If mirroring
                            // returns InvalidElementId, the unmirrored original is kept.
                            using (SubTransaction trans = new SubTransaction(m_rvtDoc))
                            {
                                trans.Start();
                                m_rvtDoc.Delete(instance.Id);  // 删除镜像前的族实例
                                instance = m_rvtDoc.GetElement(mirrorFamilyInstanceId) as FamilyInstance;  //镜像后生成的族实例
                                trans.Commit();
                            }
                        }
                    }
                    if (instance != null)
                    {
                       using (SubTransaction trans1 = new SubTransaction(m_rvtDoc))
                       {
                           trans1.Start();
                           // Utility.RotateElement reads the rotation from the node. It runs after
                           // mirroring, so it acts on the final instance.
                           InterOpVALMEVIO.Utility.RotateElement(m_rvtDoc, instance.Id, pileFoundationCapNode);
                           trans1.Commit();
                       }
                    }
                }
                
                m_rvtDoc.Regenerate();

                // Parameter values from the node are applied after the regeneration above.
                Utility.SetInstanceParameter(instance, pileFoundationCapNode);
                
                // Success is recorded with the final instance id, which is the mirrored copy when
                // mirroring replaced the original, against the source id.
                DataHelper.AddConvertSucceededObject(instance.Id, long.Parse(failedId));
            }
            catch (Exception e)
            {
                e.Source = failedId;
                if (failedId != null)
                    DataHelper.AddConvertFailedObject(long.Parse(failedId));
                Utility.ShowError(e);
            }

            // Also returns true after a caught exception, because that failure has already been
            // recorded and shown.
            return true;
        }

        /// <summary>
        /// 根据节点设置族实例的高度
        /// </summary>
        void SetHeight(XmlNode node, FamilyInstance instance, ElementId baseLevelId, double dStartOffSet, double dEndOffSet)
        {
            // Does nothing unless HoldDimension is turned on in the conversion config.
            if (ConvertConfig.GetInstance().FromVALMEVIO.HoldDimension == false) return;
            //得到XML节点中的高度
            double height = 0.0;
            // Takes the first Param child whose name equals the height name string, compared
            // ignoring case. If none matches, height stays 0.
            foreach (System.Xml.XmlNode paraNode in node.SelectNodes("Param"))
            {
                string name = paraNode.Attributes["name"].Value;
                if (0 != string.Compare(name, "高度", true))
                    continue;
                height = double.Parse(paraNode.Attributes["value"].Value, CultureInfo.InvariantCulture);
                break;
            }

            // The incoming dEndOffSet is replaced by height minus the start offset. For example,
            // height 1200 with startOffSet 200 gives 1000 mm, which is set as the family height in
            // feet.
            dEndOffSet = height - dStartOffSet;

            // The base level parameter is set to the level used for placement before the height is
            // written.
            Utility.SetParameter(instance.Parameters, BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, baseLevelId);
            Utility.SetParameter(instance.Parameters, BuiltInParameter.FAMILY_HEIGHT_PARAM, Utility.mmToFeet( dEndOffSet ));
        }

        string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
