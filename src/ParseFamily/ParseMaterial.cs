/*
 * Appends a Material container under the XML root and writes one Material child for each Material
 * element that Utility.FindElement returns, with id, name, colour channels, transparency,
 * shininess, smoothness and material class. The container and its children share the element name
 * Material. Parse returns nothing, and an exception is reported through Utility.ShowError and ends
 * the walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;

namespace InterOpVALMEVIO.ParseFamily
{
    class ParseMaterial
    {
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public ParseMaterial(Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public void Parse()
        {
            // Without an XML document nothing is written and no error is reported.
            if (null == m_xmlDoc)
                return;

            try
            {
                XmlNode rootNode = Utility.GetRootNode(m_xmlDoc);
                XmlElement xmlMaterial = m_xmlDoc.CreateElement("Material");
                rootNode.AppendChild(xmlMaterial);

                IList<Element> materials = Utility.FindElement(m_rvtDoc, typeof(Material));
                ISet<ElementId> hsMaterialIds = new HashSet<ElementId>();
                foreach (Element ele in materials)
                {
                    Material material = ele as Material;
                    if (null == material)
                        continue;

                    if (hsMaterialIds.Contains(ele.Id))
                        continue;

                    XmlElement xmlAmterial = m_xmlDoc.CreateElement("Material");
                    xmlAmterial.SetAttribute("id", ele.Id.ToString());
                    xmlAmterial.SetAttribute("name", ele.Name);
                    // Red, green and blue are written as separate attributes using the default
                    // ToString of each channel value.
                    xmlAmterial.SetAttribute("colorRed", material.Color.Red.ToString());
                    xmlAmterial.SetAttribute("colorGreen", material.Color.Green.ToString());
                    xmlAmterial.SetAttribute("colorBlue", material.Color.Blue.ToString());
                    xmlAmterial.SetAttribute("transparency", material.Transparency.ToString());
                    xmlAmterial.SetAttribute("shininess", material.Shininess.ToString());
                    xmlAmterial.SetAttribute("smoothness", material.Smoothness.ToString());
                    xmlAmterial.SetAttribute("class", material.MaterialClass);

                    xmlMaterial.AppendChild(xmlAmterial);
                }
            }
            catch (Exception e)
            {
                // Children appended before the exception stay in the XML.
                Utility.ShowError(e);
            }
        }
    }
}
