/*
 * Exports each TopographySurface that Utility.FindElement returns under a Surfaces section of the
 * InterOpToVALMEVIO root. Each surface becomes a Surface element with its id and one Point child
 * per boundary point, and each point is converted from feet and formatted with Point2String.
 */
using Autodesk.Revit.DB;
using System;
using System.Windows;
using Autodesk.Revit.DB.Architecture;
using System.Xml;
using System.Collections.Generic;


namespace InterOpVALMEVIO.ParseProject
{
    public class ParseSurface
    {
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public ParseSurface(Document rvtDoc,XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public bool Parse()
        {
            try
            {
                XmlNode xnIOToVALMEVIO = m_xmlDoc.SelectSingleNode("InterOpToVALMEVIO");

                XmlElement xeleSurfaces = m_xmlDoc.CreateElement("Surfaces");
                xnIOToVALMEVIO.AppendChild(xeleSurfaces);

                IList<Element> listElements = Utility.FindElement(m_rvtDoc, typeof(TopographySurface));
                foreach (Element element in listElements)
                {
                    // The as-cast skips anything in the list that is not a topography surface.
                    TopographySurface surface = element as TopographySurface;
                    if (null == surface)
                    {
                        continue;
                    }

                    XmlElement xeleSurface = m_xmlDoc.CreateElement("Surface");
                    xeleSurfaces.AppendChild(xeleSurface);

                    xeleSurface.SetAttribute("id", surface.Id.ToString());

                    // Only boundary points are exported; interior points of the surface do not
                    // appear in the XML.
                    IList<XYZ> listPoints = surface.GetBoundaryPoints();
                    foreach(XYZ point in listPoints)
                    {
                        // One Point child is appended per boundary point, in the order
                        // GetBoundaryPoints returns them.
                        XmlElement xelePoint = m_xmlDoc.CreateElement("Point");
                        xeleSurface.AppendChild(xelePoint);

                        xelePoint.SetAttribute("value", Utility.Point2String(Utility.FeetTomm(point)));
                    }



                }             
            }
            catch (Exception e)
            {
                // The error is shown, the surfaces already written stay in the document, and true
                // is still returned.
                Utility.ShowError(e);
            }
            return true;
        }
        
    }

}
