/*
 * Keeps the Revit and XML documents given to its constructor; Parse writes nothing to the XML and
 * returns true.
 */
using System.Xml;

using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseFloor
    {
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public ParseFloor(Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public bool Parse()
        {
            return true;
        }
    }
}
