/*
 * Writes each Sketch found by Utility.FindElement as a Sketch node with id, name and sketch plane
 * id, under a Sketchs node appended to the XML root. Parse returns false only for a null XML
 * document. Exceptions are shown through Utility.ShowError, and true is still returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseSketch
    {
        private XmlDocument m_xmlDoc = null;
        private Autodesk.Revit.DB.Document m_rvtDoc = null;

        public ParseSketch(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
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
                XmlElement eleSketchs = m_xmlDoc.CreateElement("Sketchs");
                root.AppendChild(eleSketchs);

                IList<Element> listSketch = Utility.FindElement(m_rvtDoc, typeof(Sketch));
                foreach (Element e in listSketch)
                {
                    Sketch sketch = e as Sketch;
                    if (null == sketch)
                        continue;

                    XmlElement eleSketch = m_xmlDoc.CreateElement("Sketch");
                    eleSketch.SetAttribute("id", sketch.Id.ToString());
                    eleSketch.SetAttribute("name", sketch.Name);
                    // Written with the same Id.ToString() form that ParseSketchPlane uses for its
                    // id attribute, so the two can be matched.
                    eleSketch.SetAttribute("sketchPlaneId", sketch.SketchPlane.Id.ToString());
                    eleSketchs.AppendChild(eleSketch);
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
