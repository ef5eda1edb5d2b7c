/*
 * Converts the StructureFloor entries of the loaded XML into Revit floors inside one transaction,
 * reporting progress and recording each result. Create reads the StructureFloors node. In
 * geometry-only mode it hands the whole node to a DWG import; otherwise it first builds floor
 * types through the base class's ConvertFloorType, then calls CreateOneFloor for each matching
 * entry. The type dictionary that ConvertFloorType fills is what CreateOneFloor looks types up in,
 * so that call must come first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Autodesk.Revit.DB;
using InterOpVALMEVIO.Dlg;
using InterOpVALMEVIO.CreateFamily;

namespace InterOpVALMEVIO.CreateProject
{
    /// <summary>
    /// create structural floor
    /// </summary>
    public class CreateStructureFloor : CreateStructurePlateBase
    {
        /// <summary>
        /// Optional; while null, Create runs with no progress updates, so setConvertProgressForm
        /// must be called before Create for progress to show.
        /// </summary>
        private ProgressForm m_ProgressForm = null;
        public CreateStructureFloor(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc) : base(rvtApp,rvtDoc, xmlDoc)
        {
        }
        /// <summary>
        /// set current progressform
        /// </summary>
        /// <param name="progressForm"></param>
        public void setConvertProgressForm(ProgressForm progressForm)
        {
            m_ProgressForm = progressForm;
        }

        public bool Create()
        {
            // This check sits before the try block, so none of the indent or transaction cleanup
            // in finally applies here.
            if (null == m_rvtDoc || null == m_xmlDoc)
                return false;

            Transaction trans = null;
            // 保存上一次单元识别符
            string strLastGuid = null;
            try
            {
                // 错误定位
                Utility.IncreaseIndent();

                XmlNode floorsNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/StructureFloors");
                // A missing StructureFloors node or an empty list returns false; these returns are
                // inside try, so finally still undoes the indent, and no transaction exists yet.
                if (floorsNode == null)
                    return false;
                XmlNodeList floors = floorsNode.SelectNodes("StructureFloor");
                if (floors.Count == 0)
                {
                    return false;
                }

                // In geometry-only mode the whole node goes to the DWG import, and no types or
                // transaction are created.
                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    ImportDwg.Import(m_rvtDoc, floorsNode, "StructureFloor");
                    return true;
                }

                Dictionary<string, ElementId> dicFloorTyps = new Dictionary<string, ElementId>();
                // One transaction wraps type creation and every floor. It is committed in finally
                // even when an exception stops the loop, so floors made before the failure are
                // kept.
                trans = new Transaction(m_rvtDoc, "Convert_Create_Floor");
                trans.Start();
                // Fills dicFloorTyps with one duplicated FloorType per distinct type name, which
                // CreateOneFloor indexes by the same name.
                ConvertFloorType(floorsNode, "StructureFloor", BuiltInCategories.BICU_STRUCTURE_FLOOR,ref dicFloorTyps);

                //create progressform
                if (m_ProgressForm != null)
                {
                    // The category counter is sized to every StructureFloor node, including those
                    // the guid filter skips, because the increments happen before that filter.
                    m_ProgressForm.SetUIInfo4Category("转换板", floors.Count);
                }

                //create log document
                XmlDocument logDoc = LogHelper.GetInstance().XmlLogDoc;

                foreach (XmlNode floorNode in floors)
                {
                    if(m_ProgressForm != null)
                    {
                        m_ProgressForm.IncrementCategory();
                        m_ProgressForm.IncrementTotal();
                    }

                    // Skips entries whose guid attribute differs from the structural floor
                    // category; ConvertFloorType applies the same filter, so types exist only for
                    // entries that pass it.
                    if (new Guid(floorNode.Attributes["guid"].Value) != BuiltInCategories.BICU_STRUCTURE_FLOOR)
                        continue;
                    strLastGuid = floorNode.Attributes["id"].Value;

                    ElementId floorId;
                    // A false result marks the id as failed and moves on. An exception thrown
                    // outside CreateOneFloor's own catches ends the whole loop instead.
                    if (!CreateOneFloor(floorNode, dicFloorTyps, out floorId, true))
                    {
                        DataHelper.AddConvertFailedObject(long.Parse(strLastGuid));
                        continue;
                    }

                    XmlOperationUtils.AddXmlNodeRecord(ref logDoc, floorsNode.Name, floorNode, false);
                    DataHelper.AddConvertSucceededObject(floorId, long.Parse(strLastGuid));
                }
            }
            catch (Exception exc)
            {
                // strLastGuid holds the id of the entry in progress when the exception hit, or
                // null if none had started. It tags the error and marks that entry as failed.
                exc.Source = strLastGuid;
                if (strLastGuid != null)
                    DataHelper.AddConvertFailedObject(long.Parse(strLastGuid));
                Utility.ShowError(exc);
            }
            finally
            {
                // 取消错误定位
                Utility.DecreaseIndent();

                // 结束事务
                if (null != trans && !trans.HasEnded())
                {
                    trans.Commit();
                }
                System.GC.Collect();
            }

            // Also reached after a caught exception; false comes only from the early checks above.
            return true;
        }
    }
}
