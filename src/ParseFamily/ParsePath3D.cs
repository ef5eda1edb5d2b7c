/*
 * Adds a Path3Ds container to the XML root and writes one Path3D child per Path3d element in the
 * document, recording only its id and name; no curve geometry is written here.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Autodesk.Revit.DB;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParsePath3D
    {
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;
     
        public ParsePath3D(Document rvtDoc, XmlDocument xmlDoc)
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
                XmlNode eleRoot = Utility.GetRootNode(m_xmlDoc);

                XmlElement eleOpenings = m_xmlDoc.CreateElement("Path3Ds");
                eleRoot.AppendChild(eleOpenings);

                IList<Element> elePath3Ds = Utility.FindElement(m_rvtDoc, typeof(Path3d));

                foreach (Element elePath3D in elePath3Ds)
                {
                    Path3d path3d = elePath3D as Path3d;
                    // Elements that do not cast to Path3d are skipped without output.
                    if (null == path3d) continue;

                    XmlElement elePath = m_xmlDoc.CreateElement("Path3D");                   
                    elePath.SetAttribute("id", elePath3D.Id.ToString());

                    elePath.SetAttribute("name", elePath3D.Name);

                    eleOpenings.AppendChild(elePath);                

                }


            }
            catch (System.Exception ex)
            {
                // An exception stops the loop and is reported, but Parse still returns true; false
                // comes only from a missing XmlDocument.
                Utility.ShowError(ex);
            }
            return true;
        }
    }
}
