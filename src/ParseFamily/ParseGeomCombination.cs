/*
 * Collects every GeomCombination element in the Revit document and writes them under a new
 * "GeomCombinations" element on the XML root. Each combination becomes a "GeomCombination" element
 * with one "Member" child per combined element. Members that are generic forms also record whether
 * they are solid.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Xml;
using System.Windows.Forms;

namespace InterOpVALMEVIO.ParseFamily
{
    /// <summary>
    /// Parse the geometry combination in family.
    /// </summary>
    public class ParseGeomCombination
    {
        /// <summary>
        /// The xml document.
        /// </summary>
        private XmlDocument m_xmlDoc = null;

        /// <summary>
        /// The current revit document.
        /// </summary>
        private Document m_rvtDoc = null;

        /// <summary>
        /// Stores both documents as given, with no null check.
        /// </summary>
        public ParseGeomCombination(Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// Writes each geometry combination and its members to the xml document.
        /// </summary>
        /// <returns></returns>
        public bool Parse()
        {
            try
            {
                XmlNode rootNode = Utility.GetRootNode(m_xmlDoc);

                // The container is appended even when no combinations exist, leaving it empty.
                // Each call to Parse adds another container.
                XmlElement eleGeoms = m_xmlDoc.CreateElement("GeomCombinations");
                rootNode.AppendChild(eleGeoms);

                IList<Autodesk.Revit.DB.Element> elementSet = Utility.FindElement(m_rvtDoc, typeof(GeomCombination));
                foreach(Element ele in elementSet)
                {
                    GeomCombination geomComb = ele as GeomCombination;
                    // Elements that do not cast to GeomCombination are skipped.
                    if ( null == geomComb )
                    {
                        continue;
                    }

                    XmlElement eleComb = m_xmlDoc.CreateElement("GeomCombination");
                    eleComb.SetAttribute("id", geomComb.Id.ToString());
                    eleGeoms.AppendChild(eleComb);

                    CombinableElementArray allMembers = geomComb.AllMembers;
                    foreach (CombinableElement combElement in allMembers)
                    {
                        XmlElement eleMember = m_xmlDoc.CreateElement("Member");
                        eleMember.SetAttribute("id", combElement.Id.ToString());
                        // Only GenericForm members get an isSolid attribute, written as "True" or
                        // "False". Other members carry just their id.
                        GenericForm genericForm = combElement as GenericForm;
                        if (genericForm != null)
                        {
                            eleMember.SetAttribute("isSolid", genericForm.IsSolid.ToString());
                        }
                        eleComb.AppendChild(eleMember);
                    }
                }
            }
            catch (Exception ex)
            {
                // Elements already appended before the exception stay in the XML document, so
                // output can be partial.
                Utility.ShowError(ex);
            }

            // Returns true even after an exception, so callers cannot detect failure from the
            // result.
            return true;

        }
    }
}
