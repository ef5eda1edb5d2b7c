/*
 * Appends a Levels element under the XML root and writes one Level child, with id, name and
 * elevation, for each Level that Utility.FindElement returns. Parse returns false only when there
 * is no XML document.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Autodesk.Revit.DB;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseLevel
    {
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public ParseLevel(Document rvtDoc, XmlDocument xmlDoc)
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
                XmlNode rootNode = Utility.GetRootNode(m_xmlDoc);
                XmlElement xmlLevels = m_xmlDoc.CreateElement("Levels");
                rootNode.AppendChild(xmlLevels);

                IList<Element> levels = Utility.FindElement(m_rvtDoc, typeof(Level));
                foreach (Element ele in levels)
                {
                    Level level = ele as Level;
                    if (null == level)
                        continue;

                    XmlElement xmlLevel = m_xmlDoc.CreateElement("Level");
                    xmlLevel.SetAttribute("id", ele.Id.ToString());
                    xmlLevel.SetAttribute("name", ele.Name);
                    // Elevation is stored in Revit's internal feet and is converted to millimetres
                    // before formatting.
                    xmlLevel.SetAttribute("elevation", Utility.Double2String(Utility.FeetTomm(level.Elevation)));

                    xmlLevels.AppendChild(xmlLevel);
                }
            }
            catch (Exception e)
            {
                // An exception stops the walk, but Parse still returns true and keeps the levels
                // already appended.
                Utility.ShowError(e);
            }

            return true;
        }
    }
}
