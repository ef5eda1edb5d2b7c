/*
 * Writes each SketchPlane found by Utility.FindElement as a SketchPlane node under a SketchPlanes
 * node appended to the XML root. Each node holds the plane's id, name, origin, normal and X and Y
 * direction vectors. Parse returns false only for a null XML document. Exceptions are shown
 * through Utility.ShowError, and true is still returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseSketchPlane
    {
        private XmlDocument m_xmlDoc = null;
        private Autodesk.Revit.DB.Document m_rvtDoc = null;        

        public ParseSketchPlane(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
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
                XmlElement eleSketchPlanes = m_xmlDoc.CreateElement("SketchPlanes");
                root.AppendChild(eleSketchPlanes);

                IList<Element> listSketchPlane = Utility.FindElement(m_rvtDoc, typeof(SketchPlane));
                foreach (Element e in listSketchPlane)
                {
                    SketchPlane sketchPlane = e as SketchPlane;
                    if (null == sketchPlane)
                        continue;

                    Autodesk.Revit.DB.Plane plane = sketchPlane.GetPlane();
                    XmlElement eleSketchPlane = m_xmlDoc.CreateElement("SketchPlane");
                    eleSketchPlane.SetAttribute("id", sketchPlane.Id.ToString());
                    eleSketchPlane.SetAttribute("name", sketchPlane.Name);
                    // Only the origin, a position, goes through Utility.FeetTomm. The normal, xvec
                    // and yvec are directions and are written unscaled.
                    eleSketchPlane.SetAttribute("origin", Utility.Point2String(Utility.FeetTomm(plane.Origin)));
                    eleSketchPlane.SetAttribute("normal", Utility.Point2String(plane.Normal));
                    eleSketchPlane.SetAttribute("xvec", Utility.Point2String(plane.XVec));
                    eleSketchPlane.SetAttribute("yvec", Utility.Point2String(plane.YVec));
                    
                    eleSketchPlanes.AppendChild(eleSketchPlane);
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
