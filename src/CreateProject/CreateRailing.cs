/*
 * Converts InterOpToRevit/Railings by handing the node to
 * CreateFamily.CreateFromBmkFamilyInstanceDwgBodyWithXmlNodes, with the child name "Railing" and a
 * translated label. Create returns false when the document, the XML or the node is missing, or
 * when that call returns false. It returns true when the family XML directory is empty or after an
 * exception has been shown. VALMEVIO_TR forwards text to Utility.VALMEVIO_TR.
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
    /// 栏杆扶手
    /// </summary>
    public class CreateRailing
    {
        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public CreateRailing(Autodesk.Revit.ApplicationServices.Application rvtApp,
            Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public bool Create()
        {
            if (m_rvtDoc == null || m_xmlDoc == null) return false;

            try
            {
                Utility.IncreaseIndent();

                XmlNode Node = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Railings");
                if (Node == null) return false;

                string xmlFamilyDir = Utility.GetFamilyXmlDir(m_xmlDoc);
                // With no family XML directory, nothing is created but true is returned. A missing
                // Railings node returns false instead.
                if (string.IsNullOrEmpty(xmlFamilyDir)) return true;

                CreateFamily createFamily = new CreateFamily(m_rvtApp, m_rvtDoc, m_xmlDoc);

                bool rtn = true;

                // No transaction is started here, so any document changes are left to
                // CreateFamily.
                rtn = createFamily.CreateFromBmkFamilyInstanceDwgBodyWithXmlNodes(Node, "Railing", VALMEVIO_TR("扶手"));
                if (rtn == false)
                {
                    return false;
                }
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
