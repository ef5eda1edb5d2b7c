/*
 * Converts the Stairs entries of the interchange XML by handing the Stairs node and its Stair
 * children to a CreateFamily instance; this class opens no transaction itself.
 */
using System;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using InterOpVALMEVIO.Dlg;
using static InterOpVALMEVIO.Utility;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreateStair
    {
        Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        XmlDocument m_xmlDoc = null;
        Document m_rvtDoc = null;

        public CreateStair(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// Returns false for a missing document, XML or Stairs node, or when CreateFamily reports
        /// failure. With no family XML directory nothing is done and true is returned, and a caught
        /// exception is shown and also ends with true.
        /// </summary>
        public bool Create()
        {
            if (m_rvtDoc == null || m_xmlDoc == null)
                return false;

            try
            {
                Utility.IncreaseIndent();
                XmlNode beamsNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Stairs");
                if (beamsNode == null)
                    return false;

                string xmlFamiliesDir = Utility.GetFamilyXmlDir(m_xmlDoc);
                if (string.IsNullOrEmpty(xmlFamiliesDir))
                    return true;

                CreateFamily createFamily = new CreateFamily(m_rvtApp, m_rvtDoc, m_xmlDoc);
                bool isSucceeded = false;
                isSucceeded = createFamily.CreateFromBmkFamilyInstanceDwgBodyWithXmlNodes(beamsNode, "Stair", VALMEVIO_TR("楼梯"));
                if(!isSucceeded)
                {
                    return isSucceeded;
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

        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
