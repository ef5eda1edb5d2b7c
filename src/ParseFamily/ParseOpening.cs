/*
 * Adds an Openings container to the XML root and writes one Opening element per Opening in the
 * document, with its boundary lines as start and end points converted from feet to millimetres.
 * The sketch plane and sketch ids are not read from Revit. They are looked up in XML already
 * present under ModelLines/Line and Sketchs/Sketch, so those sections must be written before Parse
 * runs for these attributes to appear.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseOpening
    {
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;
     
        public ParseOpening(Document rvtDoc, XmlDocument xmlDoc)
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

                XmlElement eleOpenings = m_xmlDoc.CreateElement("Openings");
                eleRoot.AppendChild(eleOpenings);


                IList<Element> eleOpens = Utility.FindElement(m_rvtDoc ,typeof(Opening));
               

                foreach (Element eleOpen in eleOpens)
                {
                    Opening opening = eleOpen as Opening;
                    if (null == opening) continue;
                    XmlElement eleOpening = m_xmlDoc.CreateElement("Opening");
                    eleOpening.SetAttribute("id", eleOpen.Id.ToString());
                    eleOpenings.AppendChild(eleOpening);
                    // An empty string marks that no sketch plane has been found yet; the lookup
                    // repeats for each boundary curve until one matches a line already in
                    // ModelLines.
                    string sketchPlaneId = string.Empty;
                    foreach (Curve curve in opening.BoundaryCurves)
                    {
                        // The boundary curve's reference is resolved to its element so its id can
                        // be matched against the ids written for model lines.
                        ElementId eleCurveId = m_rvtDoc.GetElement(curve.Reference).Id;

                        if (string.Empty == sketchPlaneId)
                        {
                            XmlNode eleLine = Utility.GetRootNode(m_xmlDoc).SelectSingleNode("ModelLines/Line[@id=" + eleCurveId.ToString() + "]");
                            if (null != eleLine)
                            {
                                sketchPlaneId = eleLine.Attributes["sketchPlaneId"].Value; 
                                eleOpening.SetAttribute("sketchPlaneId", sketchPlaneId);

                                // The sketch id comes from the Sketch whose sketchPlaneId equals
                                // the one just found; without a match only sketchPlaneId is set.
                                XmlNode eleSketch = Utility.GetRootNode(m_xmlDoc).SelectSingleNode("Sketchs/Sketch[@sketchPlaneId=" + sketchPlaneId + "]");
                               if(null != eleSketch)
                               {
                                   string id = eleSketch.Attributes["id"].Value;
                                   eleOpening.SetAttribute("sketchId", id);
                               }
                            }
                        }


                      
                        // Only straight boundary curves are written as Line children; other curve
                        // kinds can still supply the sketch plane but add no geometry.
                        Line line = curve as Line;
                        if (null != line)
                        {
                            XmlElement eleLine = m_xmlDoc.CreateElement("Line");
                            eleLine.SetAttribute("start", Utility.Point2String(Utility.FeetTomm(line.GetEndPoint(0))));
                            eleLine.SetAttribute("end", Utility.Point2String(Utility.FeetTomm(line.GetEndPoint(1))));
                            eleLine.SetAttribute("id", eleCurveId.ToString());
                            eleOpening.AppendChild(eleLine);
                            
                        }
                    }
                }

                
            }
            catch (System.Exception ex)
            {
                Utility.ShowError(ex);
            }
            return true;
        }
    }
}
