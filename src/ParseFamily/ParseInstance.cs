/*
 * Writes the FamilyInstances that Utility.FindElement returns from a Revit document into a
 * FamilyInstances element under the XML root. For each instance it records id, family and type
 * names, host, host plane, offset, placement transform and associated family parameters. Parse
 * drives the walk, and two flags set beforehand choose how names are read: straight from the
 * instance's symbol, or by opening each family for editing, which may rename the family for the
 * duration of that instance and restores the name in a finally block. For each instance Parse
 * calls Utility.ConvertInstanceSpecialParameter and then ConvertAssociateParameters, which relies
 * on GetAssociatedParameters4Instance. ConvertParameter and AddXmlParameter are static helpers
 * that write flat Param elements for a given element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseInstance
    {
        /// <summary>
        /// Output XML document; Parse appends its FamilyInstances element under the root that
        /// Utility.GetRootNode returns.
        /// </summary>
        private XmlDocument m_xmlDoc = null;
        /// <summary>
        /// Revit document whose instances are read; in the family-editing branch of Parse it is
        /// also modified inside transactions to rename families.
        /// </summary>
        private Document m_rvtDoc = null;
        private bool m_bIsFromFamily = true; // default is true, parse from the family
        /// <summary>
        /// Together with m_bIsFromFamily this selects the branch in Parse: families are opened and
        /// renamed only when m_bIsFromFamily is true and this flag is false, so with both defaults
        /// (true, true) Parse takes the plain symbol-based branch.
        /// </summary>
        private bool m_bIsHoldDimension = true;

        /// <summary>
        /// Only xmlDoc is checked, and only in Parse; both references are kept and used by every
        /// later call.
        /// </summary>
        public ParseInstance(Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// 设置是否是从族导出
        /// </summary>
        /// <param name="bIsFromFamily"></param>
        public void SetIsFromFamily(bool bIsFromFamily)
        {
            m_bIsFromFamily = bIsFromFamily;
        }

        /// <summary>
        /// 设置是否保持族里所包含的尺寸标注
        /// </summary>
        /// <param name="bIsHoldDimension"></param>
        public void SetIsHoldDimension(bool bIsHoldDimension)
        {
            m_bIsHoldDimension = bIsHoldDimension;
        }

        /// <summary>
        /// Returns false only when there is no XML document, and true otherwise, even if an
        /// exception was caught part way through; in that case the instances already appended stay
        /// in the XML and the remaining ones are not written.
        /// </summary>
        public bool Parse()
        {
            if (null == m_xmlDoc)
                return false;

            try
            {
                XmlNode rootNode = Utility.GetRootNode(m_xmlDoc);
                // The container is appended before any instance is read, so an empty
                // FamilyInstances element is written when the document has no instances.
                XmlElement xmlInstances = m_xmlDoc.CreateElement("FamilyInstances");
                rootNode.AppendChild(xmlInstances);

                IList<Element> instances = Utility.FindElement(m_rvtDoc, typeof(FamilyInstance));
                foreach (Element ele in instances)
                {
                    FamilyInstance fi = ele as FamilyInstance;
                    if (null != fi)
                    {
                        XmlElement xmlInstance = m_xmlDoc.CreateElement("FamilyInstance");

                        // Family branch: the family is opened for editing to read its current type
                        // name, and it may be renamed in m_rvtDoc while this instance is exported.
                        if (m_bIsFromFamily && ! m_bIsHoldDimension) // 如果是从族里直接导出
                        {
                            if (null == fi || null == fi.Symbol || null == fi.Symbol.Family)
                                continue;
                            
                            Family fy = fi.Symbol.Family;
                            // EditFamily opens the family as a separate family document; every
                            // path inside the try below that leaves it open is covered by the
                            // finally block.
                            Document docFamily = m_rvtDoc.EditFamily(fy);
                            if (null == docFamily || false == docFamily.IsFamilyDocument)
                                continue;

                            // Each title is cut at its first dot (a title "Site.rvt" gives
                            // "Site"), and the two stems are passed to Utility.CheckFamilyName,
                            // whose result is the name the family is compared with and possibly
                            // renamed to.
                            string sCurrentFamilyName = Utility.CheckFamilyName(m_rvtDoc.Title.Split('.')[0], docFamily.Title.Split('.')[0]); // 当前家族的名字
                            // Saved before any rename so that the finally block can put it back.
                            string sBackupFamilyName = fy.Name;
                            // Any exit from this try, including the continue statements below,
                            // runs the finally block. That block closes a still-open family
                            // document and writes sBackupFamilyName back in its own transaction,
                            // even when no rename took place.
                            try
                            {
                            // The comparison ignores case, so names that differ only in letter
                            // case, such as "Door" and "DOOR", do not trigger a rename.
                            if (0 != string.Compare(sCurrentFamilyName, fy.Name, true))
                            {
                                // The family document is closed before the rename and reopened
                                // afterwards, so the document read below comes from the renamed
                                // family.
                                docFamily.Close(false);
                                docFamily = null;
                                using (Transaction transaction = new Transaction(m_rvtDoc, "Modify family name"))
                                {
                                    transaction.Start();
                                    fy.Name = sCurrentFamilyName;
                                    transaction.Commit();
                                }
                                docFamily = m_rvtDoc.EditFamily(fy);
                                if (null == docFamily || false == docFamily.IsFamilyDocument)
                                    continue;
                            }

                            FamilyManager familyManager = docFamily.FamilyManager;
                            // A family with no types has no current type to read, so the instance
                            // is skipped; the finally block still closes the document and restores
                            // the name.
                            if (familyManager.Types.IsEmpty)
                                continue;

                            FamilyType currentFamilyType = familyManager.CurrentType;
                            string sCurrentFamilyTypeName = currentFamilyType.Name; // 当前族类型的名字
                            // Closed before ConvertInstanceSpecialParameter opens the same family
                            // and closes it again.
                            docFamily.Close(false);
                            docFamily = null;

                            xmlInstance.SetAttribute("id", ele.Id.ToString());
                            // At this point fy.Name holds sCurrentFamilyName if a rename happened,
                            // so the exported name is the checked one. The original name is
                            // restored only after this and both converters below have run.
                            xmlInstance.SetAttribute("fname", fy.Name);
                            xmlInstance.SetAttribute("type", sCurrentFamilyTypeName);

                            // "-1" marks an instance without a host.
                            if (null != fi.Host)
                                xmlInstance.SetAttribute("hostId", fi.Host.Id.ToString());
                            else
                                xmlInstance.SetAttribute("hostId", "-1");

                            // Host plane attributes are written only when the host face resolves
                            // to a PlanarFace; other face types leave them out. The origin is
                            // converted from Revit's internal feet to millimetres, while the
                            // normal stays an unconverted direction.
                            if (null != fi.HostFace)
                            {
                                // Get face on which point is placed
                                GeometryObject geoObject = fi.Host.GetGeometryObjectFromReference(fi.HostFace);
                                if (null != geoObject)
                                {
                                    PlanarFace planarFace = geoObject as PlanarFace;
                                    if (null != planarFace)
                                    {
                                        // Get host plane normal through this point
                                        XYZ planeOrigin = planarFace.Origin;
                                        XYZ planeNormal = Utility.GetNormal(planarFace);
                                        xmlInstance.SetAttribute("refPlaneOrigin", Utility.Point2String(Utility.FeetTomm(planeOrigin)));
                                        xmlInstance.SetAttribute("refPlaneNormal", Utility.Point2String(planeNormal));
                                    }
                                }
                            }

                            // Only the built-in host-offset parameter is exported here; if more
                            // than one parameter matched, the later one would overwrite the
                            // attribute.
                            foreach (Parameter para in ele.Parameters)
                            {
                                InternalDefinition definition = para.Definition as InternalDefinition;
                                if (null == definition)
                                    continue;
                                else if ((int)BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM == (int)definition.BuiltInParameter)
                                    xmlInstance.SetAttribute("offset", Utility.FeetTomm(para.AsDouble()).ToString());
                            }

                            // The transform origin is a position and goes through FeetTomm; the
                            // three basis vectors are directions and are written unconverted.
                            Transform transform = fi.GetTransform();
                            xmlInstance.SetAttribute("origin", Utility.Point2String(Utility.FeetTomm(transform.Origin)));
                            xmlInstance.SetAttribute("xAxis", Utility.Point2String(transform.BasisX));
                            xmlInstance.SetAttribute("yAxis", Utility.Point2String(transform.BasisY));
                            xmlInstance.SetAttribute("zAxis", Utility.Point2String(transform.BasisZ));

                            // Appended before the two converters run, so they add their children
                            // to an element that is already in the tree.
                            xmlInstances.AppendChild(xmlInstance);

                            // In this branch both converters run while the family may still carry
                            // the temporary name, since the finally block restores it only
                            // afterwards.
                            Utility.ConvertInstanceSpecialParameter(m_xmlDoc, m_rvtDoc, fi, xmlInstance);
                            ConvertAssociateParameters(fi, xmlInstance);

                            }
                            finally
                            {
                                // docFamily is non-null here only if the try was left while the
                                // document was open, for instance by the empty-types continue or
                                // by an exception.
                                if (null != docFamily)
                                    docFamily.Close(false);
                                // rollback the family builtin name
                                using (Transaction transaction = new Transaction(m_rvtDoc, "Rollback family name"))
                                {
                                    transaction.Start();
                                    fy.Name = sBackupFamilyName;
                                    transaction.Commit();
                                }
                            }
                        }
                        else
                        {
                            // Plain branch: names come straight from the instance's symbol and its
                            // family, with nothing opened or renamed; apart from that, the steps
                            // below write the same attributes in the same order as the family
                            // branch.
                            xmlInstance.SetAttribute("id", ele.Id.ToString());
                            xmlInstance.SetAttribute("fname", fi.Symbol.Family.Name);
                            xmlInstance.SetAttribute("type", fi.Symbol.Name);

                            if (null != fi.Host)
                                xmlInstance.SetAttribute("hostId", fi.Host.Id.ToString());
                            else
                                xmlInstance.SetAttribute("hostId", "-1");

                            if (null != fi.HostFace)
                            {
                                // Get face on which point is placed
                                GeometryObject geoObject = fi.Host.GetGeometryObjectFromReference(fi.HostFace);
                                if (null != geoObject)
                                {
                                    PlanarFace planarFace = geoObject as PlanarFace;
                                    if (null != planarFace)
                                    {
                                        // Get host plane normal through this point
                                        XYZ planeOrigin = planarFace.Origin;
                                        XYZ planeNormal = Utility.GetNormal(planarFace);
                                        xmlInstance.SetAttribute("refPlaneOrigin", Utility.Point2String(Utility.FeetTomm(planeOrigin)));
                                        xmlInstance.SetAttribute("refPlaneNormal", Utility.Point2String(planeNormal));
                                    }
                                }
                            }

                            foreach (Parameter para in ele.Parameters)
                            {
                                InternalDefinition definition = para.Definition as InternalDefinition;
                                if (null == definition)
                                    continue;
                                else if ((int)BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM == (int)definition.BuiltInParameter)
                                    xmlInstance.SetAttribute("offset", Utility.FeetTomm(para.AsDouble()).ToString());
                            }

                            Transform transform = fi.GetTransform();
                            xmlInstance.SetAttribute("origin", Utility.Point2String(Utility.FeetTomm(transform.Origin)));
                            xmlInstance.SetAttribute("xAxis", Utility.Point2String(transform.BasisX));
                            xmlInstance.SetAttribute("yAxis", Utility.Point2String(transform.BasisY));
                            xmlInstance.SetAttribute("zAxis", Utility.Point2String(transform.BasisZ));

                            xmlInstances.AppendChild(xmlInstance);

                            Utility.ConvertInstanceSpecialParameter(m_xmlDoc, m_rvtDoc, fi, xmlInstance);
                            ConvertAssociateParameters(fi, xmlInstance);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception ends the walk over all instances, not just the current one.
                Utility.ShowError(e);
            }

            return true;
        }

        /// <summary>
        /// Always appends an AssociatedFamilyParameters element, even when nothing is found. It
        /// first maps the host-offset built-in parameter to the fixed name
        /// instanceBottomOffsetParameter. Then it adds one entry, named after the instance
        /// parameter itself, for each data-group instance parameter that
        /// GetAssociatedParameters4Instance links to a family parameter.
        /// </summary>
        private void ConvertAssociateParameters(FamilyInstance familyInstance, XmlElement eleFamilyInstance)
        {
            XmlElement eleAssociatedParameters = m_xmlDoc.CreateElement("AssociatedFamilyParameters");
            eleFamilyInstance.AppendChild(eleAssociatedParameters);

            string sAssociatedParaDefName, sFamilyParaDefName;
            IList<BuiltInParameter> builtInParameters = new List<BuiltInParameter>();
            builtInParameters.Add(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM);

            foreach (BuiltInParameter builtInParameter in builtInParameters)
            {
                // Reset before each lookup so that a failed call cannot leave the previous
                // parameter's names behind.
                sAssociatedParaDefName = "";
                sFamilyParaDefName = "";
                if (false == Utility.GetAssociatedParameters(m_rvtDoc, familyInstance, builtInParameter, ref sAssociatedParaDefName, ref sFamilyParaDefName))
                    continue;

                if ((int)BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM == (int)builtInParameter)
                {
                    XmlElement eleAssociatedFamilyParameter = m_xmlDoc.CreateElement("AssociatedFamilyParameter");
                    eleAssociatedFamilyParameter.SetAttribute("name", "instanceBottomOffsetParameter");
                    eleAssociatedFamilyParameter.SetAttribute("value", sFamilyParaDefName);
                    eleAssociatedParameters.AppendChild(eleAssociatedFamilyParameter);
                }
            }

            foreach (Parameter parameter in familyInstance.Parameters)
            {
                InternalDefinition internalDef = parameter.Definition as InternalDefinition;
                // Only parameters in the data group that have an internal definition are
                // considered.
                if (null == internalDef || (int)BuiltInParameterGroup.PG_DATA != (int)internalDef.ParameterGroup)
                    continue;

                sAssociatedParaDefName = "";
                sFamilyParaDefName = "";
                if (false == GetAssociatedParameters4Instance(familyInstance, internalDef, ref sAssociatedParaDefName, ref sFamilyParaDefName))
                    continue;

                XmlElement eleAssociatedFamilyParameter = m_xmlDoc.CreateElement("AssociatedFamilyParameter");
                eleAssociatedFamilyParameter.SetAttribute("name", sAssociatedParaDefName);
                eleAssociatedFamilyParameter.SetAttribute("value", sFamilyParaDefName);
                eleAssociatedParameters.AppendChild(eleAssociatedFamilyParameter);
            }
        }

        /// <summary>
        /// 找到instance parameter 相关的family parameter
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="internalDefinition"></param>
        /// <param name="associatedParaDefName"></param>
        /// <param name="familyParaDefName"></param>
        /// <returns></returns>
        private bool GetAssociatedParameters4Instance(Element ele, InternalDefinition internalDefinition, ref string associatedParaDefName, ref string familyParaDefName)
        {
            // Scans the family parameters of the element's own document (ele.Document, not
            // m_rvtDoc) and stops at the first associated parameter that belongs to this element
            // and has exactly the same definition name, with case counted. When nothing matches it
            // returns false and leaves the ref arguments untouched.
            foreach (FamilyParameter familyParameter in ele.Document.FamilyManager.Parameters)
            {
                foreach (Parameter param in familyParameter.AssociatedParameters)
                {
                    if (param.Element.Id == ele.Id &&
                        internalDefinition.Name == param.Definition.Name)
                    {
                        associatedParaDefName = param.Definition.Name;
                        familyParaDefName = familyParameter.Definition.Name;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Writes Param children for one element and always returns true. A family instance first
        /// gets family name, type name and category entries, then its writable type parameters that
        /// have a value and fall in one of the five groups below. A wall gets the same three base
        /// entries, with its family name taken from Utility.GetWallFamilyName. Every element then
        /// gets its own parameters.
        /// </summary>
        public static bool ConvertParameter(Document rvtDoc, Element element, XmlElement xmlElement)
        {
            XmlDocument xmlDoc = xmlElement.OwnerDocument;

            Wall wall = element as Wall;
            FamilyInstance fi = element as FamilyInstance;
            if (null != fi)
            {
                // add family name XmlParameter
                AddXmlParameter(xmlDoc, xmlElement, "族名称",
                    "BASE_ATTRIBUTE", "Text", "String", fi.Symbol.Family.Name, fi.Symbol.Family.Name);

                // add family type name XmlParameter
                AddXmlParameter(xmlDoc, xmlElement, "族类型名称",
                    "BASE_ATTRIBUTE", "Text", "String", fi.Symbol.Name, fi.Symbol.Name);

                // add category XmlParameter
                AddXmlParameter(xmlDoc, xmlElement, "Category",
                    "BASE_ATTRIBUTE", "Text", "String", fi.Category.Name, fi.Category.Name);

                foreach (Parameter param in fi.Symbol.Parameters)
                {
                    if (false == param.HasValue || param.IsReadOnly)
                        continue;

                    InternalDefinition internalDef = param.Definition as InternalDefinition;
                    if (null == internalDef)
                        continue;

                    // Type parameters are kept only in the data, dimensions, invalid, identity
                    // data and IFC groups; a parameter in any other group is skipped.
                    if ((int)BuiltInParameterGroup.PG_DATA != (int)internalDef.ParameterGroup &&
                        (int)BuiltInParameterGroup.PG_DIM != (int)internalDef.ParameterGroup &&
                        (int)BuiltInParameterGroup.INVALID != (int)internalDef.ParameterGroup &&
						(int)BuiltInParameterGroup.PG_IDENTITY_DATA != (int)internalDef.ParameterGroup &&
						(int)BuiltInParameterGroup.PG_IFC != (int)internalDef.ParameterGroup)
                    {
                        continue;
                    }

                    string sStringValue;
                    string sValue = Utility.GetParameterValue(param, out sStringValue);

                    AddXmlParameter(xmlDoc, xmlElement, internalDef.Name,
                        internalDef.ParameterGroup.ToString(), internalDef.ParameterType.ToString(), param.StorageType.ToString(),
                        sValue, sStringValue);
                }
            }
            else if (null != wall)
            {
                string sWallFamilyName = Utility.GetWallFamilyName(wall);
                string sWallTypeName = wall.WallType.Name;

                // add family name XmlParameter
                AddXmlParameter(xmlDoc, xmlElement, "族名称",
                    "BASE_ATTRIBUTE", "Text", "String", sWallFamilyName, sWallFamilyName);

                // add family type name XmlParameter
                AddXmlParameter(xmlDoc, xmlElement, "族类型名称",
                    "BASE_ATTRIBUTE", "Text", "String", sWallTypeName, sWallTypeName);

                // add category XmlParameter
                AddXmlParameter(xmlDoc, xmlElement, "Category",
                    "BASE_ATTRIBUTE", "Text", "String", wall.Category.Name, wall.Category.Name);
            }

            // Deduplicates the element's own parameters by name: if two of them are named
            // "Comments", only the first one enumerated is written. Type parameters written above
            // are not in this set, so an element parameter that shares a name with one of them is
            // still written.
            HashSet<string> paramNames = new HashSet<string>(); // for dedpulicate parameters
            foreach (Parameter param in element.Parameters)
            {
                if (false == param.HasValue)
                    continue;

                InternalDefinition internalDef = param.Definition as InternalDefinition;
                if (null == internalDef)
                    continue;

                // Unlike the type-parameter filter above, which keeps the INVALID group, element
                // parameters in that group are dropped.
                if ((int)BuiltInParameterGroup.INVALID == (int)internalDef.ParameterGroup)
                    continue;

                if (paramNames.Contains(internalDef.Name))
                    continue;
                paramNames.Add(internalDef.Name);

                string sStringValue;
                string sValue = Utility.GetParameterValue(param, out sStringValue);

                AddXmlParameter(xmlDoc, xmlElement, internalDef.Name,
                    internalDef.ParameterGroup.ToString(), internalDef.ParameterType.ToString(), param.StorageType.ToString(),
                    sValue, sStringValue);
            }

            return true;
        }

        /// <summary>
        /// Each Param carries name, group (pg), parameter type (pt), storage type (st), a value and
        /// its display string; the three base entries pass the same text for both value and
        /// stringValue.
        /// </summary>
        private static void AddXmlParameter(XmlDocument xmlDoc, XmlElement xmlElement, string sName, string sParameterGroup,
            string sParameterType, string sStorageType, string sValue, string sStringValue)
        {
            XmlElement xmlParam = xmlDoc.CreateElement("Param");
            xmlParam.SetAttribute("name", sName);
            xmlParam.SetAttribute("pg", sParameterGroup);
            xmlParam.SetAttribute("pt", sParameterType);
            xmlParam.SetAttribute("st", sStorageType);
            xmlParam.SetAttribute("value", sValue);
            xmlParam.SetAttribute("stringValue", sStringValue);
            xmlElement.AppendChild(xmlParam);
        }

        private static bool ConvertInstanceParameter(Element element, XmlElement xmlElement)
        {

            return true;
        }

        private static bool ConvertTypeParameter(Element element, XmlElement xmlElement)
        {

            return true;
        }
    }
}
