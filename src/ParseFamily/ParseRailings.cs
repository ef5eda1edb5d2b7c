/*
 * Stores a Revit document and an XML document for railings; Parse writes nothing and returns true.
 */
using System.Xml;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseRailings
    {
        private XmlDocument m_xmlDoc = null;
        private Autodesk.Revit.DB.Document m_rvtDoc = null;        

        public ParseRailings(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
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
