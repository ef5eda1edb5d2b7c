/*
 * Exports the elements that Utility.FindElement returns for Railing and for ContinuousRail under
 * one Railings section of the InterOpToVALMEVIO root. Each becomes a Railing child holding its id,
 * its element name as type, its level id and the GGP strings written by Utility.WriteGGPStrings.
 */
using Autodesk.Revit.DB;
using System;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB.Architecture;
using System.Xml;
using System.Collections.Generic;


namespace InterOpVALMEVIO.ParseProject
{
    public class ParseRailings
    {
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public ParseRailings(Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public bool Parse()
        {
            try
            {
                XmlNode xnIOToVALMEVIO = m_xmlDoc.SelectSingleNode("InterOpToVALMEVIO");

                XmlElement xeleRailings = m_xmlDoc.CreateElement("Railings");
                xnIOToVALMEVIO.AppendChild(xeleRailings);

                IList<Element> listRailing1s = Utility.FindElement(m_rvtDoc, typeof(Railing));
                IList<Element> listRailing2s = Utility.FindElement(m_rvtDoc, typeof(ContinuousRail));

                // Railing elements come first, followed by continuous rails; both kinds share the
                // same Railing element name.
                IList<Element> listRailings = listRailing1s.Concat(listRailing2s).ToList();

                foreach (Element element in listRailings)
                {
                    // No cast is made, so every element returned is written without a null-type
                    // check.
                    XmlElement xeleRailing = m_xmlDoc.CreateElement("Railing");
                    xeleRailings.AppendChild(xeleRailing);

                    xeleRailing.SetAttribute("id", element.Id.ToString());
                    xeleRailing.SetAttribute("type", element.Name);
                    // The level id is written as the element reports it, even when that is an
                    // invalid id.
                    xeleRailing.SetAttribute("levelId", element.LevelId.ToString());

                    bool bHasGGPs;
                    // The flag is not used; only the GGP attributes written by the helper matter
                    // here.
                    Utility.WriteGGPStrings(m_rvtDoc, m_xmlDoc, element, xeleRailing, out bHasGGPs);
                }

            }
            catch (Exception e)
            {
                Utility.ShowError(e);
            }
            return true;
        }
        
    }

}
