/*
 * Builds the shared ElementsOnWorkPlane object from an XML document, then sorts it inside
 * DataHelper.
 */
using System;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
    public class SortElementByWorkPlane
    {
        private XmlDocument m_xmlDoc = null;

        public SortElementByWorkPlane(XmlDocument xmlDoc)
        {
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// Returns false only when no document was given; an exception goes to Utility.ShowError,
        /// and true is still returned.
        /// </summary>
        public bool Sort()
        {
            if (m_xmlDoc == null)
                return false;

            try
            {
                DataHelper.GetInstance().ElementsOnWorkPlane = new VALMEVIOElementsOnWorkPlane(m_xmlDoc);

                DataHelper.GetInstance().ElementsOnWorkPlane.SortElements();
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }
            return true;
        }
    }
}
