/*
 * Base for element builders: it holds the Revit application, the family document and the shared
 * XML document. Subclasses override Create to build one element from an XML node, and can use a
 * helper that ties an element's built-in parameter to a family parameter.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System.Windows.Forms;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
    public class CreateElement
    {
        protected Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        protected System.Xml.XmlDocument m_xmlDoc = null;
        protected Document m_rvtDoc = null;

        public CreateElement(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, System.Xml.XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public virtual bool Create(XmlNode xmlNode)
        {
            return true;
        }

        protected void SetAssociateParameter(Element ele, XmlAttribute attParameter, BuiltInParameter builtInParameter)
        {
            if (null == attParameter)
                return;

            Parameter rvtParameter = ele.get_Parameter(builtInParameter);
            FamilyParameter rvtFamilyParameter = m_rvtDoc.FamilyManager.get_Parameter(attParameter.Value);

            if (null != rvtParameter && null != rvtFamilyParameter)
            {
                // The attribute value is a family parameter name. The name ExtrusionLength is
                // never associated, and a missing attribute or a missing parameter on either side
                // changes nothing.
                if ("ExtrusionLength" != attParameter.Value)
                {
                    m_rvtDoc.FamilyManager.AssociateElementParameterToFamilyParameter(rvtParameter, rvtFamilyParameter);
                }
            }
        }

    }
}
