/*
 * Hands the whole InterOpToRevit/OtherInstances node to ImportDwg.Import with the child name
 * "OtherInstance", so these entries are brought in as imported geometry rather than built one by
 * one here. Create returns false only when the document, the XML or that node is missing. A caught
 * exception is shown, and Create still returns true. VALMEVIO_TR forwards text to
 * Utility.VALMEVIO_TR.
 */
using System;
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
    /// 生成杂项节点对应的实例
    /// </summary>
    public class CreateOtherInstance
    {
        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public CreateOtherInstance(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// 生成杂项节点对应的实例
        /// </summary>
        public bool Create()
        {
            if (m_rvtDoc == null || m_xmlDoc == null) return false;

            try
            {
                Utility.IncreaseIndent();

                //查找杂项节点
                XmlNode Node = m_xmlDoc.SelectSingleNode("//InterOpToRevit/OtherInstances");
                if (Node == null) return false;

                // Create starts no transaction of its own around this import.
                ImportDwg.Import(m_rvtDoc, Node, "OtherInstance");
                return true;
            }
            catch (Exception e)
            {
                Utility.ShowError(e);
            }
            finally
            {
                Utility.DecreaseIndent();
            }
            return true;
        }

        string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
