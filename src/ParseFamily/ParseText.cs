/*
 * Writes each ModelText as a Text node with its id, name and text content under a Texts node
 * appended to the XML root. Each node is then passed to Utility.WriteGGPStrings together with both
 * documents. Parse returns false only for a null XML document. Exceptions are shown through
 * Utility.ShowError, and true is still returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseText
    {
        private XmlDocument m_xmlDoc = null;
        private Autodesk.Revit.DB.Document m_rvtDoc = null;        

        public ParseText(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public bool Parse()
        {
            if (null == m_xmlDoc)
                return false;

            try
            {
                XmlNode root = Utility.GetRootNode(m_xmlDoc);
                XmlElement eleText = m_xmlDoc.CreateElement("Texts");
                root.AppendChild(eleText);

                IList<Element> listModelText = Utility.FindElement(m_rvtDoc, typeof(ModelText));
                foreach (Element e in listModelText)
                {
                    ModelText mt = e as ModelText;
                    if (null == mt)
                        continue;                        

                    XmlElement eleModelText = m_xmlDoc.CreateElement("Text");
                    eleModelText.SetAttribute("id", mt.Id.ToString());
                    eleModelText.SetAttribute("name", mt.Name);
                    eleModelText.SetAttribute("text", mt.Text);                    

                    // convert gg params strings.
                    bool bAllStringAssociated = false;
                    Utility.WriteGGPStrings(m_rvtDoc, m_xmlDoc, mt, eleModelText, out bAllStringAssociated);
                    // The node is attached only after Utility.WriteGGPStrings has been given it,
                    // so any exception thrown there leaves this text node out of the output.
                    eleText.AppendChild(eleModelText);
                }
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }

            return true;
        }        

    }
}
