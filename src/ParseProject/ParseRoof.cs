/*
 * Exports the RoofBase elements returned by Utility.FindElement under a Roofs section of the
 * InterOpToVALMEVIO root. Each Roof child records the roof's id, its roof type name, its level id
 * and the GGP strings written by Utility.WriteGGPStrings.
 */
using Autodesk.Revit.DB;
using System;
using System.Windows;
using Autodesk.Revit.DB.Architecture;
using System.Xml;
using System.Collections.Generic;


namespace InterOpVALMEVIO.ParseProject
{
    public class ParseRoof
    {
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public ParseRoof(Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public bool Parse()
        {
            try
            {
                XmlNode xnIOToVALMEVIO = m_xmlDoc.SelectSingleNode("InterOpToVALMEVIO");

                XmlElement xeleRoofs = m_xmlDoc.CreateElement("Roofs");
                xnIOToVALMEVIO.AppendChild(xeleRoofs);

                // Collecting by RoofBase picks up every roof class that derives from it, such as
                // footprint and extrusion roofs.
                IList<Element> listElements = Utility.FindElement(m_rvtDoc, typeof(RoofBase));
                foreach (Element element in listElements)
                {
                    RoofBase floor = element as RoofBase;
                    if (null == floor)
                    {
                        continue;
                    }

                    XmlElement xeleRoof = m_xmlDoc.CreateElement("Roof");
                    xeleRoofs.AppendChild(xeleRoof);

                    xeleRoof.SetAttribute("id", floor.Id.ToString());
                    // The type attribute comes from RoofType rather than from the element name
                    // used by the stairs and railings exports.
                    xeleRoof.SetAttribute("type", floor.RoofType.Name);
                    xeleRoof.SetAttribute("levelId", floor.LevelId.ToString());

                    bool bHasGGPs;
                    Utility.WriteGGPStrings(m_rvtDoc,m_xmlDoc, floor, xeleRoof, out bHasGGPs);





                }             
            }
            catch (Exception e)
            {
                // The error is shown and true is returned, with the roofs already written left in
                // place.
                Utility.ShowError(e);
            }
            return true;
        }
        
    }

}
