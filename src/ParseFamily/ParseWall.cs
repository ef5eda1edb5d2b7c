/*
 * Adds a Walls element under the XML root and appends one wall child for each element returned by
 * Utility.FindElement for the Wall type, carrying the wall's id and its width passed through
 * Utility.FeetTomm and Utility.Double2String.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Xml;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseWall
    {
        private XmlDocument m_xmlDoc = null;
        private Autodesk.Revit.DB.Document m_rvtDoc = null;

        public ParseWall(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public bool Parse()
        {
            // Without an XML document there is nowhere to write, so false is returned; only the
            // XML document is checked here.
            if (m_xmlDoc == null) return false;

            try
            {
                XmlNode rootNode = Utility.GetRootNode(m_xmlDoc);
                XmlElement eleWalls = m_xmlDoc.CreateElement("Walls");
                rootNode.AppendChild(eleWalls);

                IList<Element> ListWall = Utility.FindElement(m_rvtDoc, typeof(Wall));

                foreach (Element e in ListWall)
                {
                    Wall wall = e as Wall;
                    if (wall == null) continue;

                    XmlElement eleWall = m_xmlDoc.CreateElement("wall");
                    eleWall.SetAttribute("id", wall.Id.ToString());

                    // 墙的厚度
                    eleWall.SetAttribute("width", Utility.Double2String(Utility.FeetTomm(wall.Width)));

                    eleWalls.AppendChild(eleWall);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception, even partway through the loop, is reported here and the method
                // still returns true; walls appended before the failure stay in the tree.
                Utility.ShowError(ex);
            }
            return true;
        }
    }
}
