/*
 * Converts door and window nodes into wall-hosted family instances. CreateDoor and CreateWindow
 * each find their section under InterOpToRevit and pass it to ConvertDoorWindow. That method picks
 * the child tag from the section name, then either imports geometry or opens one transaction and
 * calls ConvertOneDoorWindow for each node. ConvertOneDoorWindow needs both a host wall and a
 * level; it places the instance, flips it when mirrored and applies node parameters. No exception
 * is caught in this class, so an exception leaves the using block without reaching Commit and
 * propagates to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Xml;
using InterOpVALMEVIO.Dlg;
using Autodesk.Revit.ApplicationServices;
using System.Windows.Forms;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreateDoorWindow
    {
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
        public CreateDoorWindow(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, System.Xml.XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }
        public void setConvertProgressForm(InterOpVALMEVIO.Dlg.ProgressForm progressForm)
        {
            m_ProgressForm = progressForm;
        }
        #endregion

        #region 公共方法

        /// <summary>
        /// Returns false only for missing input or a missing Doors section. An empty section, or
        /// one that converts nothing, still returns true.
        /// </summary>
        public bool CreateDoor()
        {
            if (m_rvtDoc == null || m_xmlDoc == null)
                return false;

            try
            {
                Utility.IncreaseIndent();
                /****************** 更新门族************************/
                XmlNode pNode = m_xmlDoc.SelectSingleNode(@"//InterOpToRevit/Doors");
                if (pNode == null)
                    return false;

                ConvertDoorWindow(pNode);
            }
            finally
            {
                // Restores the indent even when ConvertDoorWindow throws.
                Utility.DecreaseIndent();
            }


            return true;
        }

        /// <summary>
        /// Same flow as CreateDoor, for the Windows section.
        /// </summary>
        public bool CreateWindow()
        {
            if (m_rvtDoc == null || m_xmlDoc == null)
                return false;

            try
            {
                Utility.IncreaseIndent();
                /****************** 更新窗族************************/
                XmlNode pNode = m_xmlDoc.SelectSingleNode(@"//InterOpToRevit/Windows");
                if (pNode == null)
                    return false;

                ConvertDoorWindow(pNode);
            }
            finally
            {
                Utility.DecreaseIndent();
            }

            return true;
        }

        private void ConvertDoorWindow(XmlNode doorsOrWindowsNode)
        {
            if (doorsOrWindowsNode == null) return;

            XmlNodeList nDoorsOrWindows = null;
            string strTR_Hint = string.Empty;
            // Only 'Doors' and 'Windows' are recognised; any other name leaves the list null and
            // returns early. strTR_Hint labels the progress category and the failure statistics.
            if (doorsOrWindowsNode.Name == "Doors")
            {
                nDoorsOrWindows = doorsOrWindowsNode.SelectNodes("Door");
                strTR_Hint = "门";
            }
            else if (doorsOrWindowsNode.Name == "Windows")
            {
                nDoorsOrWindows = doorsOrWindowsNode.SelectNodes("Window");
                strTR_Hint = "窗";
            }

            if (nDoorsOrWindows == null || nDoorsOrWindows.Count == 0)
                return;

            if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
            {
                // The child tag is the section name without its last character; 'Doors' gives
                // 'Door'.
                ImportDwg.Import(m_rvtDoc, doorsOrWindowsNode, doorsOrWindowsNode.Name.Substring(0, doorsOrWindowsNode.Name.Length - 1));
            }
            else
            {
                XmlDocument xmlLogDoc = LogHelper.GetInstance().XmlLogDoc;

                Transaction transaction = null;
                string id = null;
                // Commit is reached only when the loop finishes without an exception.
                using (transaction = new Transaction(m_rvtDoc, "Convert_Create_DoorWindow"))
                {
                    transaction.Start();

                    // Records symbols already regenerated for, so each distinct symbol costs one
                    // extra Regenerate, before its first placement.
                    HashSet<ElementId> hsFamilySymbolId = new HashSet<ElementId>();

                    if (m_ProgressForm != null)
                    {
                        m_ProgressForm.SetUIInfo4Category("转换" + strTR_Hint, nDoorsOrWindows.Count);
                    }

                    foreach (XmlNode xmlNode in nDoorsOrWindows)
                    {
                        if (m_ProgressForm != null)
                        {
                            m_ProgressForm.IncrementCategory();
                            m_ProgressForm.IncrementTotal();
                        }

                        Guid nodeGuid = new Guid(xmlNode.Attributes["guid"].Value);
                        // Either guid is accepted in either section, so a node with the window
                        // guid under Doors is still converted.
                        if (nodeGuid != BuiltInCategories.BIC_NEW_DOOR && nodeGuid != BuiltInCategories.BIC_NEW_WINDOW)
                        {
                            //如果组件格式不正确，则先隔过
                            continue;
                        }

                        // A missing family gets a statistics entry and a log line, and the node is
                        // skipped without an id-based failure record.
                        FamilySymbol familySymbol = Utility.GetFamilySymbol(m_rvtDoc, xmlNode, true);
                        if (familySymbol == null)
                        {
                            string sourceErrorInfo = string.Format(VALMEVIO_TR("找不到族'{0}'"), xmlNode.Attributes["fname"].Value);
                            ReportStatisticsInfomation failedInfo = Utility.GenerateStatisticsInfo(m_rvtDoc, xmlNode, strTR_Hint, sourceErrorInfo);
                            DataHelper.GetInstance().AddConvertFailedElement(ref failedInfo);

                            string oneLog = string.Format(VALMEVIO_TR("Error: 找不到族'{0}', 其类型为'{1}'."), xmlNode.Attributes["fname"].Value, xmlNode.Attributes["type"].Value);
                            Utility.WriteToLog(oneLog);
                            continue;
                        }

                        id = xmlNode.Attributes["id"].Value;
                        ElementId doorOrWindowId;
                        // On false, only the node id is recorded as failed and no log record is
                        // added.
                        if (!ConvertOneDoorWindow(familySymbol, xmlNode, hsFamilySymbolId, out doorOrWindowId))
                        {
                            DataHelper.AddConvertFailedObject(long.Parse(id));
                            continue;
                        }

                        // Successful nodes are logged under the section name, Doors or Windows.
                        XmlOperationUtils.AddXmlNodeRecord(ref xmlLogDoc, doorsOrWindowsNode.Name, xmlNode, false);

                        DataHelper.AddConvertSucceededObject(doorOrWindowId, long.Parse(id));
                    }

                    transaction.Commit();
                    System.GC.Collect();
                }
            }
        }

        /// <summary>
        /// Returns false, leaving doorOrWindowId invalid, when the host wall or the level cannot be
        /// resolved or placement returns null.
        /// </summary>
        private  bool ConvertOneDoorWindow(FamilySymbol familySymbol, XmlNode doorOrWindowNode, HashSet<ElementId> hsFamilySymbolId, out ElementId doorOrWindowId)
        {
            doorOrWindowId = ElementId.InvalidElementId;

            string origin = doorOrWindowNode.Attributes["origin"].Value;
            XmlAttribute mirrorAtt = doorOrWindowNode.Attributes["mirror"];
            // The origin stays in millimetres and is converted to feet only at placement.
            XYZ pt = Utility.String2Point(origin);

            Wall elWall = CreateWall.GetWall(m_rvtDoc, doorOrWindowNode);
            Level lev = CreateLevel.GetLevel(m_rvtDoc, doorOrWindowNode);
            if (elWall == null || lev == null)
            {
                return false;
            }

            FamilyInstance doorInstance = null;
            familySymbol.Activate();
            if (!hsFamilySymbolId.Contains(familySymbol.Id))
            {
                hsFamilySymbolId.Add(familySymbol.Id);
                m_rvtDoc.Regenerate();
            }

            // The instance is hosted on the wall and placed on the level as non-structural, and
            // regeneration follows before any flip.
            doorInstance = m_rvtDoc.Create.NewFamilyInstance(Utility.mmToFeet(pt), familySymbol, elWall, lev, StructuralType.NonStructural);
            if (doorInstance == null)
            {
                return false;
            }
            m_rvtDoc.Regenerate();

            if (mirrorAtt != null && bool.Parse(mirrorAtt.Value))
            {
                // A mirror flag is handled by calling flipHand() on the instance instead of using a
                // mirror plane.
                doorInstance.flipHand();
            }

            // The id is taken after any flip, and node parameters are applied last.
            doorOrWindowId = doorInstance.Id;
            Utility.SetInstanceParameter(doorInstance, doorOrWindowNode);

            return true;
        }

        /// <summary>
        /// 获取字符串的多种语言版本
        /// </summary>
        /// <param name="sSourceText"></param>
        /// <returns></returns>
        private string VALMEVIO_TR(string sSourceText)
        {
            // Routes labels and format strings through the shared Utility lookup.
            return Utility.VALMEVIO_TR(sSourceText);
        }

        #endregion
    }
}
