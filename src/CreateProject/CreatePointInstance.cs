/*
 * Creates point-based family instances from the PointFamily children of
 * InterOpToRevit/PointFamilys, following the same steps as the other instance converters. In
 * geometry-only mode, the node is imported through ImportDwg under the Generic Models category.
 * Otherwise, Create opens one transaction, advances the progress form, skips nodes of another
 * category and looks up each family symbol. It then calls CreateOnePointInstance, which places,
 * mirrors and rotates the instance and applies its parameters. Unlike the cap converter, success
 * is recorded in Create from the returned element id. CreateOnePointInstance has no try block, so
 * any error there ends the whole loop.
 */
using System;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.DB.Analysis;
using System.Xml;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreatePointInstance
    {
        Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        XmlDocument m_xmlDoc = null;
        Document m_rvtDoc = null;
        InterOpVALMEVIO.Dlg.ProgressForm m_ProgressForm;

        public CreatePointInstance(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// Optional. A null form simply turns off progress updates in Create.
        /// </summary>
        public void setConvertProgressForm(InterOpVALMEVIO.Dlg.ProgressForm progressForm)
        {
            m_ProgressForm = progressForm;
        }

        //生成所有点式族实例
        public bool Create()
        {
            // Returns false for a missing document, XML, root node or empty node list. Every other
            // path returns true, including one where an exception was caught.
            if (m_rvtDoc == null || m_xmlDoc == null) return false;

            Transaction trans = null;
            string failedId = null;

            try
            {
                Utility.IncreaseIndent();

                //从根节点下查找点式族的节点
                XmlNode pointFamilyRootNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/PointFamilys");
                //如果为空则没有点式族
                if (pointFamilyRootNode == null) return false;
                XmlNodeList nodeList = pointFamilyRootNode.SelectNodes("PointFamily");
                //如果没有点式族则返回false
                if (nodeList.Count == 0)
                {
                    return false;
                }

                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    // Imported geometry is assigned the Generic Models category id. No transaction
                    // is opened here.
                    ImportDwg.Import(m_rvtDoc, pointFamilyRootNode, "PointFamily", new ElementId(BuiltInCategory.OST_GenericModel));
                    return true;
                }

                //转换进度条继续往下
                if (m_ProgressForm != null)
                {
                    // The total includes nodes skipped later by the guid check, so the bar
                    // advances before that check.
                    m_ProgressForm.SetUIInfo4Category("转换点式族实例", nodeList.Count);
                }

                XmlDocument doc = LogHelper.GetInstance().XmlLogDoc;

                // One transaction covers all instances. It is committed in finally, so instances
                // created before an exception are kept.
                trans = new Transaction(m_rvtDoc, "Convert_Create_PointInstance");
                trans.Start();
                //创建点式族实例
                foreach (XmlNode pointFamilyNode in nodeList)
                {
                    //进度条进行
                    if (m_ProgressForm != null)
                    {
                        m_ProgressForm.IncrementCategory();
                        m_ProgressForm.IncrementTotal();
                    }

                    //如果类型不是点式族则继续循环
                    if (new Guid(pointFamilyNode.Attributes["guid"].Value) != BuiltInCategories.BIC_POINT_FAMILY)
                    {
                        continue;
                    }

                    //获取点式族的FamilySymbol
                    FamilySymbol familySymbol = Utility.GetFamilySymbol(m_rvtDoc, pointFamilyNode,true);
                    // A missing family is only reported and logged, not passed to
                    // AddConvertFailedObject, and the node is skipped.
                    if (familySymbol == null)  //如果FamilySymbol为null则继续下一个
                    {
                        string content = string.Format(VALMEVIO_TR("找不到族'{0}'"),
                            pointFamilyNode.Attributes["fname"].Value);
                        ReportStatisticsInfomation reportModel = Utility.GenerateStatisticsInfo(m_rvtDoc, pointFamilyNode, VALMEVIO_TR("点式族实例"), content);
                        DataHelper.GetInstance().AddConvertFailedElement(ref reportModel);

                        string str = string.Format(VALMEVIO_TR("Error: 找不到族'{0}', 其类型为'{1}'."), pointFamilyNode.Attributes["fname"].Value, pointFamilyNode.Attributes["type"].Value);
                        Utility.WriteToLog(str);
                        continue;
                    }
                    

                    ElementId eleId;
                    // Stored before creation so that the catch can tag the exception and record
                    // this node as failed.
                    failedId = pointFamilyNode.Attributes["id"].Value; 
                    //如果创建失败则记录为转换失败的
                    if (CreateOnePointInstance(familySymbol, pointFamilyNode, out eleId) == false)
                    {
                        
                        // Reached when no base level is found or NewFamilyInstance returned null.
                        DataHelper.AddConvertFailedObject(long.Parse(failedId));
                            continue;
                    }

                    XmlOperationUtils.AddXmlNodeRecord(ref doc, pointFamilyRootNode.Name, pointFamilyNode, false);
                    // eleId is the final instance id, which is the mirrored copy when mirroring
                    // replaced the original.
                    DataHelper.AddConvertSucceededObject(eleId, long.Parse(pointFamilyNode.Attributes["id"].Value));
                }
            }
            catch (Exception e)
            {
                e.Source = failedId;
                if (failedId != null)
                    DataHelper.AddConvertFailedObject(long.Parse(failedId));
                Utility.ShowError(e);
            }
            finally
            {
                Utility.DecreaseIndent();
                if(trans !=null && trans.HasEnded() == false)
                {
                    // The transaction is committed rather than rolled back, even when the loop
                    // stopped on an exception.
                    trans.Commit();
                }
                //释放内存
                System.GC.Collect();
            }
            return true;
        }


        /// <summary>
        /// 生成一个点式族实例
        /// </summary>
        bool CreateOnePointInstance(FamilySymbol familySymbol, XmlNode pointFamilyNode, out ElementId eleId)
        {
            // Stays InvalidElementId unless an instance survives mirroring and is rotated below.
            eleId = ElementId.InvalidElementId;
            string origin = pointFamilyNode.Attributes["origin"].Value;
            XmlAttribute mirrorAttribute = pointFamilyNode.Attributes["mirror"];

            XYZ originPoint = Utility.String2Point(origin);

            Level baseLevel = CreateLevel.GetLevel(m_rvtDoc, pointFamilyNode);
            // This method has no try block. A missing attribute or a parse error throws to
            // Create's catch, which records this node and stops processing the rest.
            if (baseLevel == null)
            {
                return false;
            }

            // The Z value becomes relative to the level. For example, Z 3500 mm on a level at 3000
            // mm leaves 500 mm, which is converted to feet when placing.
            originPoint = new XYZ(originPoint.X, originPoint.Y, originPoint.Z - Utility.FeetTomm(baseLevel.ProjectElevation));

            FamilyInstance instance = null;
            // Revit requires the symbol to be active before placement.
            familySymbol.Activate();

            instance = m_rvtDoc.Create.NewFamilyInstance(Utility.mmToFeet(originPoint), familySymbol, baseLevel, StructuralType.NonStructural);

            if (instance == null)
            {
                return false;
            }

            // Regenerating brings the new instance up to date before it is mirrored and rotated.
            m_rvtDoc.Regenerate();

            if (instance != null)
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
                        // The mirror creates a new element. The original is deleted and the
                        // mirrored instance is used from here on. A failed mirror keeps the
                        // original.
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
                        // The rotation is read from the node and applied after mirroring, so it
                        // acts on the final instance.
                        InterOpVALMEVIO.Utility.RotateElement(m_rvtDoc, instance.Id, pointFamilyNode);
                        trans1.Commit();
                    }
                    eleId = instance.Id;
                }
            }
            // Parameter values from the node are applied last, after placement, mirroring and
            // rotation.
            Utility.SetInstanceParameter(instance, pointFamilyNode);
            return true;
            
        }

        string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
