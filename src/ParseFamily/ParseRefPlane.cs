/*
 * Writes each ReferencePlane found by Utility.FindElement as a RefPlane node under a RefPlanes
 * node appended to the XML root. Each node carries the origin, the normal, the length between the
 * bubble and free ends, the name and the id, plus isRef and defOrigin taken from built-in
 * parameters. Parse returns false only for a null XML document. Exceptions are shown through
 * Utility.ShowError, and true is still returned.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System.Xml;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseRefPlane
    {
        private XmlDocument m_xmlDoc = null;
        private Autodesk.Revit.DB.Document m_rvtDoc = null;        

        public ParseRefPlane(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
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
                XmlElement eleRefPlanes = m_xmlDoc.CreateElement("RefPlanes");
                root.AppendChild(eleRefPlanes);

                IList<Element> listRefPlane = Utility.FindElement(m_rvtDoc, typeof(ReferencePlane));
                foreach (Element e in listRefPlane)
                { 
                    ReferencePlane refPlane = e as ReferencePlane;
                    if (null == refPlane)
                        continue;
                    
                    XYZ left = refPlane.BubbleEnd;
                    XYZ right = refPlane.FreeEnd;
                    XYZ origin = Utility.GetPlane(refPlane).Origin;
                    // The length is the straight distance between the two ends. Like the origin,
                    // it passes through Utility.FeetTomm; the normal is a direction and is written
                    // without conversion.
                    double length = left.DistanceTo(right);
                    
                    XmlElement eleRefPlane = m_xmlDoc.CreateElement("RefPlane");
                    eleRefPlane.SetAttribute("origin", Utility.Point2String(Utility.FeetTomm(origin)));
                    eleRefPlane.SetAttribute("normal", Utility.Point2String(refPlane.Normal));
                    eleRefPlane.SetAttribute("length", Utility.Double2String(Utility.FeetTomm(length)));
                    eleRefPlane.SetAttribute("name", refPlane.Name);
                    eleRefPlane.SetAttribute("id", refPlane.Id.ToString());

                    // Only built-in parameters have an InternalDefinition, so shared and project
                    // parameters are skipped.
                    foreach(Parameter param in refPlane.Parameters)
                    {
                        InternalDefinition def = param.Definition as InternalDefinition;
                        if (null == def)
                            continue;

                        if ((int)BuiltInParameter.ELEM_REFERENCE_NAME == (int)def.BuiltInParameter)
                        {
                            // Stores the integer value of the Is Reference parameter as isRef.
                            eleRefPlane.SetAttribute("isRef", param.AsInteger().ToString());
                        }
                        else if ((int)BuiltInParameter.DATUM_DEFINE_ORIGIN == (int)def.BuiltInParameter)
                        {
                            // defOrigin is written only when the parameter equals 1, so the
                            // attribute is either absent or "1".
                            if (1 == param.AsInteger())
                            {
                                eleRefPlane.SetAttribute("defOrigin", param.AsInteger().ToString());
                            }
                        }
                    }

                    eleRefPlanes.AppendChild(eleRefPlane);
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
