/*
 * Exports the stair instances under a Stairs section of the InterOpToVALMEVIO root, each as a
 * Stair child with its id, its element name as type, its level id and its GGP strings. The
 * elements come from GetStairs, which filters by category and not by class, so every instance in
 * the stairs category is included.
 */
using Autodesk.Revit.DB;
using System;
using System.Windows;
using Autodesk.Revit.DB.Architecture;
using System.Xml;
using System.Collections.Generic;


namespace InterOpVALMEVIO.ParseProject
{
    public class ParseStairs
    {
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public ParseStairs(Document rvtDoc,XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public bool Parse()
        {
            try
            {
                XmlNode xnIOToVALMEVIO = m_xmlDoc.SelectSingleNode("InterOpToVALMEVIO");

                XmlElement xeleStairs = m_xmlDoc.CreateElement("Stairs");
                xnIOToVALMEVIO.AppendChild(xeleStairs);

                // Unlike the other exports, this list is built by a local category query instead
                // of Utility.FindElement.
                IList<Element> listElements =  GetStairs();
                foreach (Element element in listElements)
                {
                    XmlElement xeleStair = m_xmlDoc.CreateElement("Stair");
                    xeleStairs.AppendChild(xeleStair);

                    xeleStair.SetAttribute("id", element.Id.ToString());
                    // The element's own name is written as the type.
                    xeleStair.SetAttribute("type", element.Name);
                    xeleStair.SetAttribute("levelId", element.LevelId.ToString());

                    bool bHasGGPs;
                    // The GGP flag is not used; the helper writes its attributes directly on the
                    // Stair element.
                    Utility.WriteGGPStrings(m_rvtDoc,m_xmlDoc, element, xeleStair, out bHasGGPs);




                }             
            }
            catch (Exception e)
            {
                Utility.ShowError(e);
            }
            return true;
        }

        /// <summary>
        /// Collects by category, not by class, so every element in the stairs category is returned,
        /// excluding type elements, since an instance-only filter is applied.
        /// </summary>
        private IList<Element> GetStairs()
        {
            ElementCategoryFilter erFloorsFilter = new ElementCategoryFilter(BuiltInCategory.OST_Stairs);
            IList<ElementFilter> listCategoryFilters = new List<ElementFilter>();
            listCategoryFilters.Add(erFloorsFilter);

            // With a single entry, the OR filter passes exactly what the stairs category filter
            // alone would pass.
            LogicalOrFilter zeroCategoryFilter = new LogicalOrFilter(listCategoryFilters);

            FilteredElementCollector fec = new FilteredElementCollector(m_rvtDoc);
            // WhereElementIsNotElementType removes stair types, so only placed instances are
            // returned.
            IList<Element> FloorComponentList = fec.WherePasses(zeroCategoryFilter).WhereElementIsNotElementType().ToElements();

            return FloorComponentList;
        }
        
    }

}
