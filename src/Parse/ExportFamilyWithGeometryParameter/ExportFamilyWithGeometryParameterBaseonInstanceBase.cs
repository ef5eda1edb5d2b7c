/*
 * Caches, per family type name, the parameter sets gathered from placed instances, then re-exports
 * a family to numbered XML files, one per cached configuration. AddInstanceGeometryParameter2Cache
 * runs first for each instance and fills three dictionaries keyed by type name, which both
 * ExportFamily overloads later read. Each ExportFamily call may rename the family in the project
 * and then opens it with EditFamily. For every cached type it makes that type current and applies
 * values inside a transaction before handing the family document to InterOpToVALMEVIOFamily. The
 * list overload reports each file as a NonParametricFamilyInfo, while the XmlNode overload writes
 * alias elements into a shared XML document; both restore the original current type and close the
 * family document without saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;


namespace InterOpVALMEVIO.Parse.ExportFamilyWithGeometryParameter
{
    // base obj which include basic methold for operating family with geometry parameter 
    abstract class ExportFamilyWithGeometryParameterBaseonInstanceBase : InterfaceExportFamilyWithGeometryParameterBaseonInstance
    {
        /// <summary>
        /// Numbers the files of one export. It is reset to 0 at the start of each ExportFamily and
        /// incremented before each file, so files are named Family1.xml, Family2.xml, and so on.
        /// </summary>
        protected int m_fileNamePostfix = 0;
        /// <summary>
        /// Maps a type name to a list of configurations. Item1 maps parameter names to the values
        /// passed to UpdateFamilyAccordingtoGeometryParameter, and Item2 holds the instance ids
        /// recorded with that file. Nothing in this class adds to the lists, so a type with an
        /// empty list gets no files from the geometry loop.
        /// </summary>
        protected Dictionary<string, List<Tuple<Dictionary<string, double>, HashSet<string>>>> m_CacheType2ValueMap = new Dictionary<string, List<Tuple<Dictionary<string, double>, HashSet<string>>>>();
        /// <summary>
        /// A false entry makes ExportFamily also write one file per cached instance from the
        /// special-parameter cache; this class itself only ever stores true.
        /// </summary>
        protected Dictionary<string, bool> m_CacheIsTypeWithGeometryParameter = new Dictionary<string, bool>();
        // family typename --> family instanceid
        // --> instance special parameters

        protected Dictionary<string, Dictionary<string, Dictionary<string, Tuple<string, string>>>> m_CacheTypeAndInstanceSpecialParameter = new Dictionary<string, Dictionary<string, Dictionary<string, Tuple<string, string>>>>();

        public virtual void AddInstanceGeometryParameter2Cache(Autodesk.Revit.DB.Document rvtDoc, Autodesk.Revit.DB.FamilyInstance fInstance)
        {
            
            // Instances missing a symbol or a family are skipped without caching anything.
            if (fInstance != null && fInstance.Symbol != null && fInstance.Symbol.Family != null)
            {
                string typeName = fInstance.Symbol.Name;
           
                // Keys are the symbol name alone, so same-named types from different families
                // share one entry. The flag is set only when the type is first seen, so a value
                // stored later is not reset here.
                if (!m_CacheType2ValueMap.ContainsKey(typeName))
                {
                    m_CacheType2ValueMap[typeName] = new List<Tuple<Dictionary<string, double>, HashSet<string>>>();
                    m_CacheIsTypeWithGeometryParameter[typeName] = true;
                }

                // get special parameters
                if (!m_CacheTypeAndInstanceSpecialParameter.ContainsKey(typeName))
                {
                    m_CacheTypeAndInstanceSpecialParameter[typeName] = new Dictionary<string, Dictionary<string, Tuple<string, string>>>();

                }
                // Keyed by the instance id text; caching the same instance again overwrites its
                // earlier entry.
                m_CacheTypeAndInstanceSpecialParameter[typeName][fInstance.Id.ToString()] = GetInstanceSpecialParameter(rvtDoc, fInstance);
            }
        }
        /// <summary>
        /// Both ExportFamily overloads call this inside an open transaction on the family document,
        /// after making the type current; here it changes nothing.
        /// </summary>
        public virtual void UpdateFamilyAccordingtoGeometryParameter(Autodesk.Revit.DB.Document rvtDoc, Dictionary<string, double> dic)
        {
        }
        public void ExportFamily(Autodesk.Revit.DB.Document rvtDoc, Autodesk.Revit.DB.Family family, ref List<NonParametricFamilyInfo> listFInfos, string sFamilyXmlPath, string sParentFamilyName, string sTempDir)
        {
            // Same steps as the XmlNode overload, but the files go straight into sFamilyXmlPath and
            // the type aliases are returned in listFInfos for the parent family's XML.
            string sNewName = Utility.CheckFamilyName(sParentFamilyName, family.Name);
            if (string.Compare(sNewName, family.Name, true) != 0)
            {
                using (Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(rvtDoc, "Modify family name"))
                {
                    transaction.Start();
                    family.Name = sNewName;
                    transaction.Commit();
                }
            }
            // A family that cannot be edited keeps any rename but produces no files.
            if (!family.IsEditable) return;
            Autodesk.Revit.DB.Document docFamilyEdit = rvtDoc.EditFamily(family);
            Autodesk.Revit.DB.FamilyManager manager = docFamilyEdit.FamilyManager;
            // Nothing is written for a family with no types.
            if (manager.Types.IsEmpty) return;
            // Kept so the family's original current type can be restored after all exports.
            Autodesk.Revit.DB.FamilyType typeCurr = manager.CurrentType;
            m_fileNamePostfix = 0;
            foreach (Autodesk.Revit.DB.FamilyType fType in manager.Types)
            {
                // Types for which no instance was cached produce no files.
                if (!m_CacheType2ValueMap.ContainsKey(fType.Name))
                    continue;
                // types without geometry parameters: one file per instance with its special parameters
                if (!m_CacheIsTypeWithGeometryParameter[fType.Name])
                {
                    // Looks up the type in the special-parameter cache without a ContainsKey
                    // check. AddInstanceGeometryParameter2Cache creates that entry whenever it
                    // creates the type's list, so the key is present for types cached that way.
                    foreach (KeyValuePair<string, Dictionary<string, Tuple<string, string>>> entry in m_CacheTypeAndInstanceSpecialParameter[fType.Name])
                    {
                        Autodesk.Revit.DB.Transaction transactionInstance = new Autodesk.Revit.DB.Transaction(docFamilyEdit, "Dump Instance Special Parameter");
                        transactionInstance.Start();
                        // Setting CurrentType changes the family document, so it happens inside
                        // the transaction, before the instance's values are applied.
                        manager.CurrentType = fType;
                        UpdateFamilyAccordingtoInstanceSpecialParameter(docFamilyEdit, entry.Value);
                        transactionInstance.Commit();
                        // The entry key, the instance id, becomes the ids recorded for this file.
                        ExportOneFile(docFamilyEdit, family, fType, entry.Key, listFInfos, sFamilyXmlPath, sTempDir);
                    }
                }
                // Runs for every cached type, including a false-flag type after its per-instance
                // files.
                foreach (Tuple<Dictionary<string, double>, HashSet<string>> dic in m_CacheType2ValueMap[fType.Name])
                {
                    Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(docFamilyEdit, "Dump family and type and geometry parameters ");
                    transaction.Start();
                    manager.CurrentType = fType;
                    UpdateFamilyAccordingtoGeometryParameter(docFamilyEdit, dic.Item1);
                    transaction.Commit();
                    // The id set is joined with commas: {"101","205"} gives "101,205".
                    ExportOneFile(docFamilyEdit, family, fType, string.Join(",", dic.Item2), listFInfos, sFamilyXmlPath, sTempDir);
                }
            }
            Autodesk.Revit.DB.Transaction transaction1 = new Autodesk.Revit.DB.Transaction(docFamilyEdit, "Reset current type");
            transaction1.Start();
            manager.CurrentType = typeCurr;
            transaction1.Commit();
            // Passing false closes without saving, so edits made for export are not saved back to
            // the family.
            docFamilyEdit.Close(false);
        }

        // writes Name<postfix>.xml of the family in its current state and records its alias
        private void ExportOneFile(Autodesk.Revit.DB.Document docFamilyEdit, Autodesk.Revit.DB.Family family, Autodesk.Revit.DB.FamilyType fType, string sIds, List<NonParametricFamilyInfo> listFInfos, string sFamilyXmlPath, string sTempDir)
        {
            m_fileNamePostfix = m_fileNamePostfix + 1;
            NonParametricFamilyInfo info = new NonParametricFamilyInfo();
            info.Set(family.Name, fType.Name, m_fileNamePostfix.ToString(), sIds);
            listFInfos.Add(info);
            InterOpToVALMEVIOFamily convert = new InterOpToVALMEVIOFamily();
            convert.CreateSrcXmlTempDir(sTempDir);
            convert.ConvertToVALMEVIO(docFamilyEdit, System.IO.Path.Combine(sFamilyXmlPath, family.Name + m_fileNamePostfix.ToString() + ".xml"), family.Name);
        }
        public void ExportFamily(Autodesk.Revit.DB.Document rvtDoc,  Autodesk.Revit.DB.Family family, XmlNode rootNode, XmlDocument xmlDoc, string sFamilyXmlPath, string sParentFamilyName)
        {
            // firstly, check whether the family name is valid
            string sNewName = Utility.CheckFamilyName("", family.Name);
            if (string.Compare(sNewName, family.Name, true) != 0)
            {
                using (Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(rvtDoc, "Modify family name"))
                {
                    transaction.Start();

                    family.Name = sNewName;
                    transaction.Commit();
                }
            }


            if (!family.IsEditable) return;
            Autodesk.Revit.DB.Document docFamilyEdit = rvtDoc.EditFamily(family);
            Autodesk.Revit.DB.FamilyManager manager = docFamilyEdit.FamilyManager;
            // Nothing is written for a family with no types.
            if (manager.Types.IsEmpty)
            {
                // it means that current family have no types.


            }
            else
            {
                // it means that current family have types or params.
                string sFamilyXmlPath1 = System.IO.Path.Combine(sFamilyXmlPath, Guid.NewGuid().ToString("B"));
                if (!System.IO.Directory.Exists(sFamilyXmlPath1))
                {
                    System.IO.Directory.CreateDirectory(sFamilyXmlPath1);
                }
                string sFullPath = System.IO.Path.Combine(sFamilyXmlPath1, family.Name + ".xml");

                // All exports share one FamilyTypeAliass element, which is created under rootNode
                // only when the path finds none.
                XmlNode nodeTypeAlias = xmlDoc.SelectSingleNode("//InterOpToVALMEVIO/FamilyTypeAliass");
                if (nodeTypeAlias == null)
                {
                    XmlElement xmlTypeAlias = xmlDoc.CreateElement("FamilyTypeAliass");
                    rootNode.AppendChild(xmlTypeAlias);
                    // The node is re-selected rather than using xmlTypeAlias. This only finds it
                    // if rootNode is the InterOpToVALMEVIO element.
                    nodeTypeAlias = xmlDoc.SelectSingleNode("//InterOpToVALMEVIO/FamilyTypeAliass");

                }
                Autodesk.Revit.DB.FamilyType typeCurr = manager.CurrentType;
                m_fileNamePostfix = 0;
                foreach (Autodesk.Revit.DB.FamilyType fType in manager.Types)
                {
                    if (!m_CacheType2ValueMap.ContainsKey(fType.Name))
                        continue;
                    // if this is not geometry paramter controled type ,it means that the type has not geometry dependent parameters,but need to consider
                    // the special situation that the instance has some special parameters ,which have beem cached.
                    // if this type have not any special parameters defined by instances ,it just need to write the type properties and geometry information.
                    if (!m_CacheIsTypeWithGeometryParameter[fType.Name])
                    {
                        // Only the current type changes in this transaction; no values are applied
                        // in this case.
                        Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(docFamilyEdit, "Dump family and type");
                        transaction.Start();
                        manager.CurrentType = fType;
                        transaction.Commit();
                        // When the type has no cached instance entry, a single file is written
                        // with the type as it stands.
                        if (!m_CacheTypeAndInstanceSpecialParameter.ContainsKey(fType.Name))
                        {
                            // it indicates that the type has not any special parameters defined by instances. 
                            m_fileNamePostfix = m_fileNamePostfix + 1;
                            string sPath2 = System.IO.Path.Combine(sFamilyXmlPath1, family.Name + m_fileNamePostfix.ToString() + ".xml");

                            WriteBasicInfo(xmlDoc, nodeTypeAlias, family, fType, m_fileNamePostfix);
                            InterOpToVALMEVIOFamily convert = new InterOpToVALMEVIOFamily();
                            convert.CreateSrcXmlTempDir();
                            convert.ConvertToVALMEVIO(docFamilyEdit, sPath2, "");
                        }
                        else
                        {
                            // output the instance and its corresponding special parameters cached into xml files.
                            foreach (KeyValuePair<string, Dictionary<string, Tuple<string, string>>> entry in m_CacheTypeAndInstanceSpecialParameter[fType.Name])
                            {
                                Autodesk.Revit.DB.Transaction transactionInstance = new Autodesk.Revit.DB.Transaction(docFamilyEdit, "Dump Instance Special Parameter");
                                // The key is the instance id text and must parse as an int, or
                                // Convert.ToInt32 throws. The id is used only for the instanceId
                                // attribute.
                                Autodesk.Revit.DB.ElementId idInstance = new Autodesk.Revit.DB.ElementId(Convert.ToInt32(entry.Key));
                                transactionInstance.Start();
                                // The parameters are applied to docFamilyEdit, where the open
                                // transaction is.
                                UpdateFamilyAccordingtoInstanceSpecialParameter(docFamilyEdit, entry.Value);
                                transactionInstance.Commit();
                                m_fileNamePostfix = m_fileNamePostfix + 1;
                                string sPath2 = System.IO.Path.Combine(sFamilyXmlPath1, family.Name + m_fileNamePostfix.ToString() + ".xml");
                                // WriteBasicInfo returns the alias element, which then receives
                                // the extra attributes.
                                XmlElement xmlRoot = WriteBasicInfo(xmlDoc, nodeTypeAlias, family, fType, m_fileNamePostfix);

                                XmlAttribute xmlInstance = xmlDoc.CreateAttribute("instanceId");
                                xmlInstance.Value = idInstance.ToString();
                                xmlRoot.Attributes.Append(xmlInstance);

                                InterOpToVALMEVIOFamily convert = new InterOpToVALMEVIOFamily();
                                convert.CreateSrcXmlTempDir();
                                convert.ConvertToVALMEVIO(docFamilyEdit, sPath2, "");
                            }
                        }
                    }

                    // iterate according to type name
                    foreach (Tuple<Dictionary<string, double>, HashSet<string>> dic in m_CacheType2ValueMap[fType.Name])
                    {
                        Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(docFamilyEdit, "Dump family and type and geometry parameters ");
                        transaction.Start();
                        manager.CurrentType = fType;
                        UpdateFamilyAccordingtoGeometryParameter(docFamilyEdit, dic.Item1);
                        transaction.Commit();

                        m_fileNamePostfix = m_fileNamePostfix + 1;
                        string sPath2 = System.IO.Path.Combine(sFamilyXmlPath1, family.Name + m_fileNamePostfix.ToString() + ".xml");
                        XmlElement xmlRoot = WriteBasicInfo(xmlDoc, nodeTypeAlias, family, fType, m_fileNamePostfix);
                        XmlAttribute xmlGeometryAttr = xmlDoc.CreateAttribute("geometry");
                        string sGeometryAttrValue = "";
                        foreach (KeyValuePair<string, double> parmPair in dic.Item1)
                        {
                            // Names and values are run together with no separator, in dictionary
                            // order and in the current culture's number format: {"H":3000,"W":400}
                            // gives "H3000W400".
                            sGeometryAttrValue = sGeometryAttrValue + parmPair.Key + parmPair.Value.ToString();
                        }
                        xmlGeometryAttr.Value = sGeometryAttrValue;
                        xmlRoot.Attributes.Append(xmlGeometryAttr);

                        XmlAttribute xmlInstance = xmlDoc.CreateAttribute("instanceIds");
                        string sInstanceValues = "";
                        int iCount = 0;
                        // Every id but the last gets a trailing comma, so ids 7 and 9 give "7,9".
                        foreach (string id in dic.Item2)
                        {
                            if (iCount < dic.Item2.Count - 1)
                                sInstanceValues = sInstanceValues + id + ",";
                            else
                                sInstanceValues = sInstanceValues + id;
                            iCount = iCount + 1;
                        }
                        xmlInstance.Value = sInstanceValues;
                        xmlRoot.Attributes.Append(xmlInstance);

                        InterOpToVALMEVIOFamily convert = new InterOpToVALMEVIOFamily();
                        convert.CreateSrcXmlTempDir();
                        // This overload passes an empty family name to the converter, where the
                        // list overload passes family.Name.
                        convert.ConvertToVALMEVIO(docFamilyEdit, sPath2, "");
                    }
                }
                // Restores the type that was current when the family was opened.
                Autodesk.Revit.DB.Transaction transaction1 = new Autodesk.Revit.DB.Transaction(docFamilyEdit, "Reset current type");
                transaction1.Start();
                manager.CurrentType = typeCurr;
                transaction1.Commit();
                docFamilyEdit.Close(false);
            }
        }
        
        public Dictionary<string,Tuple<string, string>> GetInstanceSpecialParameter(Autodesk.Revit.DB.Document rvtDoc, Autodesk.Revit.DB.FamilyInstance fInstance)
        {
            return Utility.GetInstanceSpecialParameter(rvtDoc, fInstance);
        }

        /// <summary>
        /// Both overloads call this inside an open transaction on the family document.
        /// </summary>
        public void UpdateFamilyAccordingtoInstanceSpecialParameter(Autodesk.Revit.DB.Document rvtDoc, Dictionary<string, Tuple<string, string>> instanceParams)
        {
            Utility.UpdateFamilyAccordingtoInstanceSpecialParameter(rvtDoc, instanceParams);
        }

        private XmlElement WriteBasicInfo(XmlDocument xmlDoc, XmlNode  parentNode, Autodesk.Revit.DB.Family family, Autodesk.Revit.DB.FamilyType fType, int fileNamePostfix)
        {
            return Utility.WriteBasicInfo(xmlDoc, parentNode, family, fType, fileNamePostfix);
        }

    }
    /// <summary>
    /// One record per exported file holds the family name, the type name, the file's postfix number
    /// as text, and the comma-joined instance ids.
    /// </summary>
    public class NonParametricFamilyInfo
    {
        public string m_sFamilyName;
        public string m_sFTypeName;
        public string m_sPosifxName;

        public string m_sIds;
        public void Set(string sFamilyName, string sFTypeName, string sPosifxName, string sIds)
        {
            m_sFamilyName = sFamilyName;
            m_sFTypeName = sFTypeName;
            m_sPosifxName = sPosifxName;
            m_sIds = sIds;
        }
    }
}
