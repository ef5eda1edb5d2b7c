/*
 * Converts profile cushion nodes under InterOpToRevit/cushionFromInstance into floors, using the
 * CreateStructurePlateBase methods ConvertFloorType and CreateOneFloor. Create first fills a map
 * of type ids, then builds one floor per matching node. Each created floor is stored in
 * DataHelper's CushionId map, keyed by node id. GetFloor reads that map back, so it finds a floor
 * only after Create has added it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using InterOpVALMEVIO.Dlg;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreateCushion4Profile : CreateStructurePlateBase
    {
        /// <summary>
        /// Optional; when it is null, Create skips every progress call.
        /// </summary>
        private InterOpVALMEVIO.Dlg.ProgressForm m_ProgressForm;

        #region 构造函数
        /// <summary>
        /// 常用构造函数
        /// </summary>
        /// <param name="rvtApp"></param>
        /// <param name="rvtDoc"></param>
        /// <param name="xmlDoc"></param>
        public CreateCushion4Profile(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, System.Xml.XmlDocument xmlDoc)
            : base(rvtApp, rvtDoc, xmlDoc)
        {
        }
        public void setConvertProgressForm(InterOpVALMEVIO.Dlg.ProgressForm progressForm)
        {
            m_ProgressForm = progressForm;
        }
        #endregion

        #region 公共方法

        /// <summary>
        /// Looks up the floor made for the node's hostId. It returns null when that id is not in
        /// CushionId or the element is not a Floor. A missing or non-numeric hostId throws.
        /// </summary>
        static public Floor GetFloor(Document rvtDoc, XmlNode xmlNode)
        {
            string hostId = xmlNode.Attributes["hostId"].Value;
            long helpId = long.Parse(hostId);
            if (!DataHelper.GetInstance().CushionId.ContainsKey(helpId))
                return null;
            Floor floor = rvtDoc.GetElement(DataHelper.GetInstance().CushionId[helpId]) as Floor;
            return floor;
        }

        /// <summary>
        /// 创建面式垫层
        /// </summary>
        public bool Create()
        {
            if (m_rvtDoc == null || m_xmlDoc == null)
                return false;

            Transaction transaction = null;
            string id = null;
            try
            {
                Utility.IncreaseIndent();
                /****************** 更新面式垫层族************************/
                XmlNode pNode = m_xmlDoc.SelectSingleNode(@"//InterOpToRevit/cushionFromInstance");
                // Only a missing section returns false; with no cushion children an empty
                // transaction is committed.
                if (pNode == null)
                    return false;

                // In geometry-only mode the section goes to ImportDwg, and no floors or types are
                // made.
                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    ImportDwg.Import(m_rvtDoc, pNode, "cushion");
                    return true;
                }

                // Passed to both ConvertFloorType and CreateOneFloor, so the types it gathers are
                // available when each floor is built.
                Dictionary<string, ElementId> dicCushionElementId = new Dictionary<string, ElementId>();

                transaction = new Transaction(m_rvtDoc, "Convert_Create_Cushion");
                transaction.Start();

                // 复制垫层类型
                ConvertFloorType(pNode, "cushion", BuiltInCategories.BICU_CUSHION, ref dicCushionElementId);

                // Types are converted inside the transaction before the progress category is set,
                // so the bar counts only cushion nodes.
                if (m_ProgressForm != null)
                {
                    m_ProgressForm.SetUIInfo4Category("转换面式垫层", pNode.SelectNodes("cushion").Count);
                }

                XmlDocument xmlLogDoc = LogHelper.GetInstance().XmlLogDoc;

                foreach (XmlNode cushionNode in pNode.SelectNodes("cushion"))
                {
                    if (m_ProgressForm != null)
                    {
                        m_ProgressForm.IncrementCategory();
                        m_ProgressForm.IncrementTotal();
                    }

                    Guid nodeGuid = new Guid(cushionNode.Attributes["guid"].Value);
                    // Nodes with another guid or a subType other than 'Profile' are skipped
                    // without any record.
                    if (nodeGuid != BuiltInCategories.BICU_CUSHION || cushionNode.Attributes["subType"].Value != "Profile")
                    {
                        //如果组件格式不正确，则先隔过
                        continue;
                    }

                    id = cushionNode.Attributes["id"].Value;
                    ElementId floorId;

                    // On false, only the node id is recorded as failed.
                    if (!CreateOneFloor(cushionNode, dicCushionElementId, out floorId,true))
                    {
                        DataHelper.AddConvertFailedObject(long.Parse(cushionNode.Attributes["id"].Value));
                        continue;
                    }
                    XmlOperationUtils.AddXmlNodeRecord(ref xmlLogDoc, "cushionFromInstance", cushionNode, false);
                    DataHelper.AddConvertSucceededObject(floorId, long.Parse(cushionNode.Attributes["id"].Value));
                    // Dictionary.Add throws on a node id already in CushionId. That ends the loop
                    // through the catch after success for the node was already recorded.
                    DataHelper.GetInstance().CushionId.Add(long.Parse(cushionNode.Attributes["id"].Value), floorId);
                }

            }
            catch (Exception ex)
            {
                ex.Source = id;
                if (id != null)
                    DataHelper.AddConvertFailedObject(long.Parse(id));
                Utility.ShowError(ex);
            }
            finally
            {
                Utility.DecreaseIndent();
                // The transaction is committed even after an exception, keeping floors made before
                // it.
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

    }
}
