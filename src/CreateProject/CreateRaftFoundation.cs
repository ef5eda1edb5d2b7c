/*
 * Builds raft foundation floors from the RaftFoundation children of
 * InterOpToRevit/RaftFoundations, using the plate helpers inherited from CreateStructurePlateBase.
 * In geometry-only mode, the node is handed to ImportDwg. Otherwise, Create first converts the
 * floor types into a map inside the transaction and then creates one floor per node with
 * CreateOneFloor. Each created floor is registered in DataHelper.RaftFoundationId, keyed by its
 * source id. GetFloor reads that map so later conversions can find a host floor by hostId. It only
 * finds floors that Create has already registered.
 */
using System;
using System.Collections.Generic;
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
    /// <summary>
    /// 筏板基础
    /// </summary>
    public class CreateRaftFoundation : CreateStructurePlateBase
    {
        /// <summary>
        /// Optional. A null form turns off progress updates in Create.
        /// </summary>
        InterOpVALMEVIO.Dlg.ProgressForm m_ProgressForm;

        public CreateRaftFoundation(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
            : base(rvtApp, rvtDoc, xmlDoc)
        {
        }

        public void setConvertProgressForm(InterOpVALMEVIO.Dlg.ProgressForm progressForm)
        {
            m_ProgressForm = progressForm;
        }

        /// <summary>
        /// 获取筏板基础实例所依附的筏板基础
        /// </summary>
        public static Floor GetFloor(Document rvtDoc, XmlNode xmlNode)
        {
            // The hostId attribute must exist and parse as a long. An id that has not been
            // registered returns null instead of throwing.
            string hostId = xmlNode.Attributes["hostId"].Value;
            long lHostId = long.Parse(hostId);
            if (DataHelper.GetInstance().RaftFoundationId.ContainsKey(lHostId) == false)
                return null;

            // The as cast yields null if the stored element is not a Floor.
            Floor floor = rvtDoc.GetElement(DataHelper.GetInstance().RaftFoundationId[lHostId]) as Floor;

            return floor;
        }

        /// <summary>
        /// 生成筏板基础
        /// </summary>
        public bool Create()
        {
            if (m_rvtDoc == null || m_xmlDoc == null) return false;

            Transaction trans = null;
            string failedId = null;

            try
            {
                Utility.IncreaseIndent();

                XmlNode Node = m_xmlDoc.SelectSingleNode("//InterOpToRevit/RaftFoundations");
                if (Node == null) return false;
                XmlNodeList nodeList = Node.SelectNodes("RaftFoundation");
                if (nodeList.Count == 0)
                {
                    return false;
                }

                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    ImportDwg.Import(m_rvtDoc, Node, "RaftFoundation");
                    return true;
                }

                // Filled by ConvertFloorType and then read by CreateOneFloor for every node.
                Dictionary<string, ElementId> floorTypes = new Dictionary<string, ElementId>();

                //创建筏板之前，首先创建Floor类型
                trans = new Transaction(m_rvtDoc, "Convert_Create_Floor");
                // Floor types are created in the same transaction before any floor, so
                // CreateOneFloor can look them up.
                trans.Start();
                ConvertFloorType( Node, "RaftFoundation", BuiltInCategories.BICU_STRUCTURE_FOUNDATION, ref floorTypes);

                //转换进度条继续往下
                if (m_ProgressForm != null)
                {
                    // The progress category is set only after the floor types exist. Its total
                    // counts every child node.
                    m_ProgressForm.SetUIInfo4Category("转换筏板基础", nodeList.Count);
                }

                XmlDocument doc = LogHelper.GetInstance().XmlLogDoc;
                foreach (XmlNode geoNode in nodeList)
                {
                    //筏板基础进度条进行
                    if (m_ProgressForm != null)
                    {
                        m_ProgressForm.IncrementCategory();
                        m_ProgressForm.IncrementTotal();
                    }

                    // Nodes whose guid is not the structure foundation category are skipped. Bad
                    // guid text throws to the catch.
                    if (new Guid(geoNode.Attributes["guid"].Value) != BuiltInCategories.BICU_STRUCTURE_FOUNDATION)
                    {
                        continue;
                    }

                    failedId = geoNode.Attributes["id"].Value;
                    ElementId elementId;
                    if ( CreateOneFloor(geoNode, floorTypes, out elementId, true) == false)
                    {
                        DataHelper.AddConvertFailedObject(long.Parse(failedId));
                        continue;
                    }

                    XmlOperationUtils.AddXmlNodeRecord(ref doc, Node.Name, geoNode, false);
                    DataHelper.AddConvertSucceededObject(elementId, long.Parse(failedId));
                    // Dictionary.Add throws ArgumentException when two nodes share an id. The
                    // catch then records that id as failed, and the remaining nodes are not
                    // processed.
                    DataHelper.GetInstance().RaftFoundationId.Add( long.Parse(failedId), elementId);
                }
            }
            catch (Exception e)
            {
                e.Source = failedId;
                // If the failure happens before any id is read, failedId is null and no
                // failed object is recorded.
                if (failedId != null)
                    DataHelper.AddConvertFailedObject(long.Parse(failedId));
                Utility.ShowError(e);
            }
            finally
            {
                Utility.DecreaseIndent();
                if(trans !=null  && trans.HasEnded() == false)
                {
                    // The transaction is committed even after an exception, so floor types and
                    // floors already created are kept.
                    trans.Commit();
                }
                //释放内存
                System.GC.Collect();
            }
            return true;
        }
    }
}
