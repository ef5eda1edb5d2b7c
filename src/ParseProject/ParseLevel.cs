/*
 * Writes each Level element that Utility.FindElement returns as a Level child under a new Levels
 * section of the InterOpToVALMEVIO root. Each child records the level's id, its name and its
 * elevation converted from feet and formatted with Double2String.
 */
using Autodesk.Revit.DB;
using System;
using System.Windows;
using System.Xml;
using Autodesk.Revit.DB.Architecture;
using System.Collections.Generic;



namespace InterOpVALMEVIO.ParseProject
{
    public class ParseLevel
    {
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public ParseLevel(Document rvtDoc,XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public bool Parse()
        {
            // The only path that returns false; it runs before any XML is created.
            if (null == m_rvtDoc)
            {
                return false;
            }

            try
            {
                // The root must already exist in m_xmlDoc; if it does not, the AppendChild call
                // throws and the exception is caught below.
                XmlNode xnIOToVALMEVIO = m_xmlDoc.SelectSingleNode("InterOpToVALMEVIO");

                XmlElement xeleLevels = m_xmlDoc.CreateElement("Levels");
                xnIOToVALMEVIO.AppendChild(xeleLevels);

                //model Levels
                IList<Element> listElements = Utility.FindElement(m_rvtDoc, typeof(Level));
                foreach (Element element in listElements)
                {
                    // The as-cast guards against FindElement returning anything other than a
                    // Level.
                    Level level = element as Level;
                    if (null == level)
                    {
                        continue;
                    }

                    XmlElement xeleLevel = m_xmlDoc.CreateElement("Level");
                    xeleLevel.SetAttribute("id", level.Id.ToString());
                    xeleLevel.SetAttribute("name", level.Name);
                    // Elevation is read in feet, so FeetTomm is applied before formatting.
                    xeleLevel.SetAttribute("height", Utility.Double2String(Utility.FeetTomm(level.Elevation)));
                    xeleLevels.AppendChild(xeleLevel);
                }

                

            }
            catch(Exception e)
            {
                // The error is shown and Parse still returns true, leaving any levels already
                // appended in place.
                Utility.ShowError(e);
            }
            return true;
        }

    }

}
