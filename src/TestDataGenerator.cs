/*
 * Counts the elements of a Revit document and records the counts as XML. convertToXml starts a
 * fresh document with a TestData root, adds one child element per listed element class and one per
 * category that has family instances, each carrying a Count attribute, and then writes their sum
 * on the root as TotalCount. Groups with no matching elements add no node. getXml and getXmlFile
 * read the result afterwards; before any conversion they return an empty string or write nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Autodesk.Revit.DB;

namespace InterOpVALMEVIO
{
    class TestDataGenerator
    {
        XmlDocument m_xmlDoc = null;
        Document m_rvtDoc = null;

        public TestDataGenerator()
        { }

        /// <summary>
        /// m_rvtDoc is stored before the build because findAllOtherElementsInDoc reads the field,
        /// not its argument. Any exception is swallowed, so a partly built document can remain in
        /// m_xmlDoc.
        /// </summary>
        public void convertToXml(Document rvtDoc)
        {
            m_rvtDoc = rvtDoc;
            try
            {
                initXml();

                generateXml(m_rvtDoc);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Each call replaces the earlier document, so repeated conversions do not pile up nodes
        /// from previous runs.
        /// </summary>
        private void initXml()
        {
            try
            {
                m_xmlDoc = new XmlDocument();
                m_xmlDoc.LoadXml("<TestData></TestData>");
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }
        }

        /// <summary>
        /// The class filter and the category filter are joined with a logical AND, so only
        /// FamilyInstance elements in the given category pass; the category id is cast to
        /// BuiltInCategory for the filter.
        /// </summary>
        private IList<Element> findAllFamilyInstanceInDoc(Document doc, Category category)
        {
            ElementClassFilter famInstFilter = new ElementClassFilter(typeof(FamilyInstance));
            ElementCategoryFilter intFilter = new ElementCategoryFilter((BuiltInCategory)category.Id.IntegerValue);

            LogicalAndFilter Filter = new LogicalAndFilter(famInstFilter, intFilter);

            FilteredElementCollector fel = new FilteredElementCollector(doc);
            IList<Element> familyInstList = fel.WherePasses(Filter).ToElements();

            return familyInstList;
        }

        private IList<Element> findAllOtherElementsInDoc(Document doc, Type type)
        {
            IList<Element> allList = Utility.FindElement(m_rvtDoc, type);

            return allList;
        }

        /// <summary>
        /// TotalCount equals the sum of every Count written, because an empty group adds zero. For
        /// example, 3 walls and 5 family instances in a single category give two child nodes with
        /// Count 3 and 5, and TotalCount 8.
        /// </summary>
        private void generateXml(Document doc)
        {
            Categories cats = doc.Settings.Categories;
            int allTotalCount = 0;

            //get all built-in elements in revit, not include Annotation, Annotation contain
            //family instance
            System.Type[] types = { typeof(Wall), typeof(Floor), typeof(FootPrintRoof), typeof(Opening), typeof(ImportInstance) };
            foreach (Type type in types)
            {
                allTotalCount += createNode4Type(doc, type);
            }

            //get all family instances in revit
            foreach (Category category in cats)
            {
                allTotalCount += createNode4Catagory(doc, category);
            }

            createNode4Total(allTotalCount);
        }

        private int createNode4Catagory(Document doc, Category category)
        {
            IList<Element> allElems = findAllFamilyInstanceInDoc(doc, category);
            if (allElems.Count == 0)
                return 0;

            try
            {

                // The count is returned even when node creation throws, so the total can include
                // groups that have no node in the XML.
                XmlNode rootNode = m_xmlDoc.SelectSingleNode("TestData");
                // The category name is encoded into a valid XML element name, so characters such
                // as spaces are escaped rather than rejected.
                XmlElement categoryNode = m_xmlDoc.CreateElement(XmlConvert.EncodeLocalName(category.Name));

                rootNode.AppendChild(categoryNode);

                categoryNode.SetAttribute("Count", allElems.Count.ToString());
            }
            catch (Exception)
            {
            }

            return allElems.Count;
        }

        private int createNode4Type(Document doc, Type type)
        {
            IList<Element> allElems = findAllOtherElementsInDoc(doc, type);
            if (allElems.Count == 0)
                return 0;

            try
            {
                XmlNode rootNode = m_xmlDoc.SelectSingleNode("TestData");
                // The CLR type name becomes the element name directly, without the encoding used
                // for category names.
                XmlElement categoryNode = m_xmlDoc.CreateElement(type.Name);

                rootNode.AppendChild(categoryNode);

                categoryNode.SetAttribute("Count", allElems.Count.ToString());
            }
            catch (Exception)
            {
            }

            return allElems.Count;
        }

        private void createNode4Total(int totalCount)
        {
            try
            {
                XmlNode rootNode = m_xmlDoc.SelectSingleNode("TestData");

                // The total goes on the root as an attribute, not as a child node, so it sits
                // apart from the per-group counts.
                XmlAttribute totalAttr = m_xmlDoc.CreateAttribute("TotalCount");
                totalAttr.Value = totalCount.ToString();
                rootNode.Attributes.Append(totalAttr);
            }
            catch (Exception)
            {
            }
        }

        public void getXmlFile(String filepath)
        {
            try
            {
                if (m_xmlDoc != null)
                    m_xmlDoc.Save(filepath);
            }
            catch (Exception)
            {
            }
        }

        public String getXml()
        {
            if (m_xmlDoc != null)
                return  m_xmlDoc.OuterXml;

            return "";
        }
    }
}
