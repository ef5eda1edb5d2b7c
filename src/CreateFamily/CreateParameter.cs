/*
 * Turns the FamilyTypes section of an XML description into Revit family types, family parameters,
 * parameter values and formulas in the family document held by the instance. Create makes a type
 * for every named type node. CreateOnlyOneFamilyTypeParameter makes only the type whose name
 * matches its argument. Both first run CheckParameter on the formulas, then pass each parameter
 * node to ConvertOneParameter, which routes by category either to a model edit (wall, level, sill
 * dimension) or to code that finds or adds a family parameter and sets its value. Formulas are
 * applied after a type node's values, and any exception a handler lets escape ends the whole call
 * through its catch.
 */
using System.Globalization;
namespace InterOpVALMEVIO.CreateFamily
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using InterOpVALMEVIO.ExpressionParser;

    /// <summary>
    /// No method here opens a Revit transaction, so callers must run both entry methods while the
    /// family document can be modified.
    /// </summary>
    public class CreateParameter
    {
        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        /// <summary>
        /// Source XML; the entry methods read its InterOpToRevit/FamilyTypes element, whose
        /// children are type nodes holding parameter nodes with attributes such as name, value, pt,
        /// isIns, st, ut, dt and the optional bpName, values and rformula.
        /// </summary>
        private XmlDocument m_xmlDoc = null;
        /// <summary>
        /// Family document whose FamilyManager receives every type, parameter, value and formula;
        /// both entry methods return false when it or its FamilyManager is null.
        /// </summary>
        private Document m_rvtDoc = null;

        public CreateParameter(
            Autodesk.Revit.ApplicationServices.Application rvtApp,
            Document rvtDoc,
            XmlDocument xmlDoc)
        {
            // Nothing is validated here; null arguments are accepted and only rejected later by
            // the guards of the entry methods.
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// 为不需要转换的族类型，根据GBMP语法提供的"驱动参数"添加参数
        /// </summary>
        /// <returns></returns>
        public bool CreateOnlyOneFamilyTypeParameter(string sInputTypeName)
        {
            // sInputTypeName must not be null: Trim runs before the guard and outside the try, so
            // null throws to the caller. Trimming makes a name of only spaces count as empty.
            string sModifiedInputTypeName = sInputTypeName.Trim();

            if (null == m_rvtDoc || null == m_xmlDoc || null == m_rvtDoc.FamilyManager
            || 0 == sModifiedInputTypeName.Length)
            {
                return false;
            }
            FamilyManager familyMgr = m_rvtDoc.FamilyManager;
            // The existence check and the node match below both use this replaced form; each node
            // name gets the same replacement but is not trimmed, so the two must agree after
            // replacement alone.
            sModifiedInputTypeName = Utility.ReplaceInvalidCharacter(sModifiedInputTypeName);

            // 如果存在首选择族类型，则返回
            if (Utility.IsTypeExist(familyMgr, sModifiedInputTypeName))
            {
                // Logs the caller's original text and returns false before any type is created.
                Utility.WriteToLog(string.Format(VALMEVIO_TR("Error: 族类型'{0}'的参数已经添加."), sInputTypeName));
                return false;
            }

            try
            {
                // Raised inside the try and lowered in finally, so the early returns inside the
                // try still restore the log indent.
                Utility.IncreaseIndent();

                #region 获取驱动参数和非驱动参数

                // The // axis finds the element at any depth; only the first match is used.
                XmlNode familyTypesNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/FamilyTypes");
                if (null == familyTypesNode)
                {
                    return false;
                }
                // CheckParameter inspects only the first type node, so a rejected formula stops
                // the family before any type exists.
                if (!CheckParameter(familyTypesNode))
                {
                    return false;
                }

                FamilyType newFamilyType = null;
                // Every child whose replaced name equals the input gets its own new type; if none
                // match, nothing is created and the method still returns true.
                XmlNode nodeFamilyType = familyTypesNode.FirstChild;
                while (nodeFamilyType != null)
                {
                    string sName = nodeFamilyType.Attributes["name"].Value;
                    sName = Utility.ReplaceInvalidCharacter(sName);
                    if (sName.Trim().Length == 0 || (sName != sModifiedInputTypeName))
                    {
                        nodeFamilyType = nodeFamilyType.NextSibling;
                        continue;
                    }

                    // 获取可修改的族类型名称.
                    string sModifiedTypeName = Utility.CheckTypeName(familyMgr, sName);

                    // 创建类型
                    newFamilyType = familyMgr.NewType(sModifiedTypeName);
                    // 需要在创建族类型设置此变量, 不然设置值的时候，会出现gbmp中需要更新的参数为实例参数，
                    // 却又没走到CreateOnlyOneFamilyTypeParameter()中的if分支
                    familyMgr.CurrentType = newFamilyType;

                    // Passes true as the first-type flag, the same value Create passes only for
                    // its first type node.
                    foreach (XmlNode parameterNode in nodeFamilyType.ChildNodes)
                    {
                        ConvertOneParameter(
                            familyMgr,
                            parameterNode,
                            true);
                    }

                    // Formulas are set from the matching type node, whatever its position. A Revit
                    // formula belongs to the family parameter, not to one type, so one pass covers
                    // every type created later. Setting formulas after that type's values were
                    // assigned keeps those values from being overwritten by a plain Set.
                    if (null != newFamilyType)
                    {
                        // 设置表达式信息
                        foreach (XmlNode parameterNode in nodeFamilyType.ChildNodes)
                        {
                            // 获取参数的表达式
                            XmlAttribute attrFormula = parameterNode.Attributes["rformula"];
                            // A parameter without rformula keeps the value written by the
                            // conversion above.
                            if (null == attrFormula)
                            {
                                continue;
                            }

                            // 获取参数名称
                            string sParameterName = parameterNode.Attributes["name"].Value;
                            // Looked up by the node's name; handlers rename template parameters to
                            // that name, so renamed ones are found here. A parameter a handler
                            // skipped or never created is missing, and its formula is ignored.
                            FamilyParameter familyParameter = familyMgr.get_Parameter(sParameterName);
                            if (null == familyParameter)
                            {
                                continue;
                            }

                            // 设置表达式
                            SetFormula(familyMgr, familyParameter, attrFormula.Value);
                        }
                    }

                    nodeFamilyType = nodeFamilyType.NextSibling;
                }

                #endregion
            }
            catch (System.Exception ex)
            {
                // Covers XML attributes that are absent (a NullReferenceException), parse failures
                // and Revit errors alike: the error is shown and false returned, and types already
                // created here are not removed by this method.
                Utility.ShowError(ex);
                return false;
            }
            finally
            {
                Utility.DecreaseIndent();
            }

            // True even when no type node matched the input.
            return true;
        }

        /// <summary>
        /// Creates one type per named type node, fills its values, applies formulas from the first
        /// node only, and finally restores the type named by the currentType attribute.
        /// </summary>
        public bool Create()
        {
            if (null == m_rvtDoc || null == m_xmlDoc || null == m_rvtDoc.FamilyManager)
            {
                return false;
            }

            FamilyManager familyMgr = m_rvtDoc.FamilyManager;
            try
            {
                Utility.IncreaseIndent();

                #region 获取参数值

                XmlNode familyTypesNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/FamilyTypes");
                if (null == familyTypesNode)
                {
                    return false;
                }
                if (!CheckParameter(familyTypesNode))
                {
                    return false;
                }

                // currentType is required; without it the NullReferenceException goes to the catch
                // and no type is created.
                string sCurrentTypeName = familyTypesNode.Attributes["currentType"].Value;
                FamilyType valmevioCurrentFamilyType = null;
                // Example: nodes "A", "B", "C" with currentType "B" give three new types in that
                // order, each filled right after it is made, and B becomes current at the end.
                XmlNode nodeFamilyType = familyTypesNode.FirstChild;
                while (nodeFamilyType != null)
                {
                    string sName = nodeFamilyType.Attributes["name"].Value;
                    // A node with a blank name creates no type, and its parameters are ignored.
                    if (sName.Trim().Length == 0)
                    {
                        nodeFamilyType = nodeFamilyType.NextSibling;
                        continue;
                    }

                    // 获取可修改的族类型名称.
                    string sModifiedTypeName = Utility.CheckTypeName(familyMgr, sName);

                    // 创建类型
                    if (sName == sCurrentTypeName)
                    {
                        // The raw node name is compared, not the name CheckTypeName returns, so
                        // the type is still found when CheckTypeName alters the name.
                        valmevioCurrentFamilyType = familyMgr.NewType(sModifiedTypeName);
                    }
                    else
                    {
                        // NewType makes the new type current, so the values set below go to this
                        // type through FamilyManager.Set.
                        familyMgr.NewType(sModifiedTypeName);
                    }

                    foreach (XmlNode parameterNode in nodeFamilyType.ChildNodes)
                    {
                        // Only the first child gets true; if that child has a blank name it is
                        // skipped, and then no node gets true.
                        ConvertOneParameter(
                            familyMgr,
                            parameterNode,
                            familyTypesNode.FirstChild == nodeFamilyType);
                    }

                    // Formulas are read only from the first type node; a first node with a blank
                    // name means no formula is set during this call.
                    if (familyTypesNode.FirstChild == nodeFamilyType)
                    {
                        // 设置表达式信息
                        foreach (XmlNode parameterNode in nodeFamilyType.ChildNodes)
                        {
                            // 获取参数的表达式
                            XmlAttribute attrFormula = parameterNode.Attributes["rformula"];
                            if (null == attrFormula)
                            {
                                continue;
                            }

                            // 获取参数名称
                            string sParameterName = parameterNode.Attributes["name"].Value;
                            FamilyParameter familyParameter = familyMgr.get_Parameter(sParameterName);
                            if (null == familyParameter)
                            {
                                continue;
                            }

                            // 设置表达式
                            SetFormula(familyMgr, familyParameter, attrFormula.Value);
                        }
                    }
                    // Moves on even after a type's parameters failed quietly inside a handler that
                    // logs instead of throwing.
                    nodeFamilyType = nodeFamilyType.NextSibling;
                }

                // 设置为当前族类型.
                if (null != valmevioCurrentFamilyType)
                {
                    // When no node name equals currentType, the last created type stays current.
                    familyMgr.CurrentType = valmevioCurrentFamilyType;
                }
                #endregion
            }
            catch (System.Exception ex)
            {
                // The types made before the failure are left in the document; the method only
                // reports and returns false.
                Utility.ShowError(ex);
                return false;
            }
            finally
            {
                Utility.DecreaseIndent();
            }

            return true;
        }
              
        /// <summary>
        /// Rejects the family when a formula on the first type node uses a door or window size
        /// parameter, a wall thickness, or, in a type parameter, any instance parameter; each
        /// rejection is logged.
        /// </summary>
        private bool CheckParameter(XmlNode familyTypesNode)
        {
            if (null == familyTypesNode)
            {
                return false;
            }
            // All instance names of the node are collected before the formula pass, so the order
            // of parameter nodes does not matter.
            List<string> listInsParaName = new List<string>();

            // The loop body ends with break, so only the first type node's parameters and formulas
            // are ever examined.
            foreach (XmlNode nodeFamilyType in familyTypesNode.ChildNodes)
            {
                foreach (XmlNode parameterNode in nodeFamilyType.ChildNodes)
                {
                    // bool.Parse accepts "True" or "False" in any case; a missing isIns attribute
                    // throws, and the exception leaves this method for the caller's catch.
                    if (bool.Parse(parameterNode.Attributes["isIns"].Value))
                    {
                        listInsParaName.Add(parameterNode.Attributes["name"].Value);
                    }
                }

                // 检查族参数的表达式中是否含有不支持的参数(实例参数)
                foreach (XmlNode parameterNode in nodeFamilyType.ChildNodes)
                {
                    // 获取参数的表达式
                    XmlAttribute attrFormula = parameterNode.Attributes["rformula"];
                    if (null == attrFormula)
                    {
                        continue;
                    }

                    string sTemp = string.Empty;
                    // bpName is optional; an absent one compares as the empty string.
                    if (null != parameterNode.Attributes["bpName"])
                        sTemp = parameterNode.Attributes["bpName"].Value;

                    // Any formula on these two built-in door or window size parameters rejects the
                    // whole family.
                    if (sTemp == "DoorOrWindowWidthBuiltInParameter" || sTemp == "DoorOrWindowHeightBuiltInParameter")
                    {
                        string sMsg = string.Format(VALMEVIO_TR("Error: 族'{0}', 参数'{1}'的表达式中含有实例参数, 此族不能正确转换"), Utility.GetFamilyName(m_xmlDoc), parameterNode.Attributes["name"].Value);
                        Utility.WriteToLog(sMsg);

                        return false;
                    }


                    // A fresh engine and parser are built for each formula; GetAllParameters
                    // yields the names the formula refers to.
                    ExprEngine engine = ExprHelper.CreateEngine();
                    ExprParser parser = ExprHelper.CreateParser(engine);
                    parser.SetExpression(attrFormula.Value);
                    List<string> listInputParaName = parser.GetAllParameters();

                    // Either wall thickness name, compared ignoring case, rejects the family; this
                    // test runs before the isIns check, so it applies to instance parameters too.
                    foreach (string sInputParaName in listInputParaName)
                    {
                        // 检查是否为墙厚，因为不支持墙厚参数.
                        if (0 == string.Compare(sInputParaName, "墙的厚度", true)
                            || 0 == string.Compare(sInputParaName, "墙厚度", true))
                        {
                            string sMsg = string.Format(VALMEVIO_TR("Error: 族'{0}'的表达式中含有'墙的厚度', 此族不能正确转换."), Utility.GetFamilyName(m_xmlDoc));
                            Utility.WriteToLog(sMsg);
                            return false;
                        }
                    }

                    // Only type parameters go on to the instance-reference test.
                    if (bool.Parse(parameterNode.Attributes["isIns"].Value))
                    {
                        continue;
                    }
                    // Example: if "W" is an instance parameter and a type parameter has formula "W
                    // * 2", the parser reports "W", the compare matches, the error is logged and
                    // false returned.
                    foreach (string sInsParaName in listInsParaName)
                    {
                        foreach (string sInputParaName in listInputParaName)
                        {
                            if (0 == string.Compare(sInputParaName, sInsParaName, true))
                            {
                                string sMsg = string.Format(VALMEVIO_TR("Error: 族'{0}', 参数'{1}'的表达式中含有实例参数, 此族不能正确转换"), Utility.GetFamilyName(m_xmlDoc), parameterNode.Attributes["name"].Value);
                                Utility.WriteToLog(sMsg);
                                return false;
                            }
                        }
                    }
                }
                // Ends the outer loop after its first pass.
                break;
            }

            // Also reached when FamilyTypes has no child nodes.
            return true;
        }

        /// <summary>
        /// Routes by the category in DataHelper's ConvertMethod; both column categories share one
        /// handler, and every other category, including ones not listed, uses the generic handler.
        /// </summary>
        private void ConvertOneParameter(
            FamilyManager familyMgr,
            XmlNode familyParameterNode,
            bool bFirstFamilyTypeNode)
        {
            switch 
            (DataHelper.GetInstance().ConvertMethod)
            {
                case BuiltInCategory.OST_DuctFitting:
                    ConvertOneDuctFittingParameter(
                        familyMgr,
                        familyParameterNode,
                        bFirstFamilyTypeNode);
                    break;
                case BuiltInCategory.OST_Windows:
                    ConvertOneWindowParameter(
                        familyMgr,
                        familyParameterNode,
                        bFirstFamilyTypeNode);
                    break;
                case BuiltInCategory.OST_Doors:
                    ConvertOneDoorParameter(
                        familyMgr,
                        familyParameterNode,
                        bFirstFamilyTypeNode);
                    break;
                case BuiltInCategory.OST_Columns:
                case BuiltInCategory.OST_StructuralColumns:
                    ConvertOneColumnParameter(
                        familyMgr,
                        familyParameterNode,
                        bFirstFamilyTypeNode);
                    break;
                case BuiltInCategory.OST_StructuralFraming:
                    ConvertOneBeamParameter(
                        familyMgr,
                        familyParameterNode,
                        bFirstFamilyTypeNode);
                    break;
                default:
                    ConvertOneGenericParameter(
                        familyMgr,
                        familyParameterNode,
                        bFirstFamilyTypeNode);
                    break;
            }
        }

        /// <summary>
        /// Wall thickness and sill height become edits of the family's model instead of family
        /// parameters; all other parameters take the generic path.
        /// </summary>
        private void ConvertOneWindowParameter(
            FamilyManager familyMgr,
            XmlNode familyParameterNode,
            bool bFirstFamilyTypeNode)
        {
            XmlAttribute attrValue = familyParameterNode.Attributes["value"];
            string sValue = string.Empty;
            if (null != attrValue)
            {
                sValue = attrValue.Value;
            }

            string sBPName = string.Empty;
            if (null != familyParameterNode.Attributes["bpName"])
                sBPName = familyParameterNode.Attributes["bpName"].Value;

            // 墙厚度.
            if (sBPName == "WallThicknessBuiltInParameter")
            {
                // The value is taken in millimetres; an empty or non-numeric value throws
                // FormatException, which is not caught here and ends the caller's loop.
                ModifyWallWidth(Utility.mmToFeet(double.Parse(sValue, CultureInfo.InvariantCulture)));
            }
            else if (sBPName == "WindowSillHeightBuiltInParameter")
            {
                // Raw text is passed on; the setter converts millimetres only when the labelled
                // parameter is a Length.
                ModifyWindowSillHeigh(familyMgr, sValue);
            }
            else
                ConvertOneGenericParameter(
                    familyMgr,
                    familyParameterNode,
                    bFirstFamilyTypeNode);
        }

        /// <summary>
        /// Same as the window handler without the sill case: only wall thickness is turned into a
        /// model edit.
        /// </summary>
        private void ConvertOneDoorParameter(
            FamilyManager familyMgr,
            XmlNode familyParameterNode,
            bool bFirstFamilyTypeNode)
        {
            XmlAttribute attrValue = familyParameterNode.Attributes["value"];
            string sValue = string.Empty;
            if (null != attrValue)
            {
                sValue = attrValue.Value;
            }

            string sBPName = string.Empty;
            if (null != familyParameterNode.Attributes["bpName"])
                sBPName = familyParameterNode.Attributes["bpName"].Value;

            // 墙厚度.
            if (sBPName == "WallThicknessBuiltInParameter")
            {
                ModifyWallWidth(Utility.mmToFeet(double.Parse(sValue, CultureInfo.InvariantCulture)));
            }
            else
                ConvertOneGenericParameter(
                    familyMgr,
                    familyParameterNode,
                    bFirstFamilyTypeNode);
        }

        ///So far only fix the parameter type of one size with unit type as "PUT_Unit_Number" or "PUT_Unit_Length". 
        private void FixParameterTypeMismatch(
            string sUnitType,
            ref string sParameterType)
        {
            // Example: pt "Double" with ut "PUT_Unit_Number" becomes "Integer", so
            // GetParameterType returns Integer; other unit types leave pt unchanged.
            if ("PUT_Unit_Number" == sUnitType && "Integer" != sParameterType)
                sParameterType = "Integer";
            if ("PUT_Unit_Length" == sUnitType && "Length" != sParameterType)
                sParameterType = "Length";
        }

        private void ConvertOneColumnParameter(
            FamilyManager familyMgr,
            XmlNode familyParameterNode,
            bool bFirstFamilyTypeNode)
        {
            // For this category every parameter goes to the MJC handler, which acts on the
            // concrete grade alone, so all other parameters of such columns are dropped.
            if ("MJC_CONCRETE_COLUMN" == DataHelper.GetInstance().VALMEVIOCategory)
            {
                ConvertOnetMJCColumnBeamParameter(
                    familyMgr,
                    familyParameterNode,
                    bFirstFamilyTypeNode);
            }
            else
            {
                XmlAttribute attrValue = familyParameterNode.Attributes["value"];
                string sValue = string.Empty;
                if (null != attrValue)
                {
                    sValue = attrValue.Value;
                }
                string sBPName = string.Empty;
                if (null != familyParameterNode.Attributes["bpName"])
                    sBPName = familyParameterNode.Attributes["bpName"].Value;
                // These three are dropped: no family parameter is created or set for them.
                if ("ColumnLayingTypeBuiltInParameter" == sBPName
                    || "SectionTypeBuiltInParameter" == sBPName
                    || "SectionRotateAngleBuiltInParameter" == sBPName)
                {
                    return;
                }
                // These attributes are required; a missing one throws NullReferenceException to
                // the caller's catch.
                string sParamName = familyParameterNode.Attributes["name"].Value;
                string sParameterType = familyParameterNode.Attributes["pt"].Value;
                string sIsInstance = familyParameterNode.Attributes["isIns"].Value;
                string sStorageType = familyParameterNode.Attributes["st"].Value;
                string sUnitType = familyParameterNode.Attributes["ut"].Value;
                string sDisplayType = familyParameterNode.Attributes["dt"].Value;

                // To fix the mismatch between the parameter type with the unit type of one parameter driven by the valmevio.
                FixParameterTypeMismatch(sUnitType, ref sParameterType);

                XmlAttribute attrVs = familyParameterNode.Attributes["values"];
                // Without a values list, structure type takes the final branch and is treated like
                // any other parameter.
                if ("ColumnStructureTypeBuiltInParameter" == sBPName && null != attrVs)
                {
                    FamilyParameter familyColumnStructureTypeParameter = familyMgr.get_Parameter(sParamName);
                    string[] varr = attrVs.Value.Split(';');
                    // value is an index into the semicolon list. Example: values "A;B;C" with
                    // value "1" gives "B"; an index at or beyond the count keeps the raw text, and
                    // a non-integer value throws.
                    if (varr.Length > int.Parse(sValue))
                    {
                        sValue = varr[int.Parse(sValue)];
                    }

                    // A missing parameter is added as Text in the Data group; this setter overload
                    // has no formula rule and no catch.
                    if (null == familyColumnStructureTypeParameter)
                    {
                        ParameterType parameterType = ParameterType.Text;
                        familyColumnStructureTypeParameter = familyMgr.AddParameter(
                            sParamName,
                            BuiltInParameterGroup.PG_DATA,
                            parameterType,
                            bool.Parse(sIsInstance));
                    }
                    SetFamilyParameterValue(
                        familyMgr,
                        familyColumnStructureTypeParameter,
                        sValue);
                }
                else if ("ColumnHeightBuiltInParameter" == sBPName
                || "MjColumnHeightBuiltInParameter" == sBPName)
                {
                    // Height is not a family parameter but the elevation of the column's level, a
                    // property of one element, so every type passing through here overwrites it
                    // and the last one wins.
                    ElementId elementId = Utility.FindColumnLevel(m_rvtDoc);

                    // Without a level nothing is set.
                    if (ElementId.InvalidElementId == elementId) return;

                    Level level = m_rvtDoc.GetElement(elementId) as Level;
                    level.Elevation = Utility.mmToFeet(double.Parse(sValue, CultureInfo.InvariantCulture));
                    return;
                }
                else
                {
                    // Section width and height map onto the template's own parameters "宽度" and
                    // "深度". These are renamed to the source name once their value is set, so later types reach
                    // them through the fallback lookup by the node name.
                    if ("RectSectionWidthBuiltInParameter" == sBPName)
                    {
                        sParamName = "宽度";
                    }
                    else if ("RectSectionHeightBuiltInParameter" == sBPName)
                    {
                        sParamName = "深度";
                    }

                    bool bNewParameter = false;
                    // The mapped template name is tried first, then the node name the template
                    // parameter carries after the rename below.
                    FamilyParameter familyParameter = familyMgr.get_Parameter(sParamName);
                    if (null == familyParameter)
                        familyParameter = familyMgr.get_Parameter(familyParameterNode.Attributes["name"].Value);
                    if (null == familyParameter)
                    {

                        // True whenever the bpName matched, because the name was mapped just
                        // above, so a missing template width or depth is always logged before a
                        // new parameter is added under the template name.
                        if ((sBPName == "RectSectionWidthBuiltInParameter" && sParamName == "宽度") ||
                            sBPName == "RectSectionHeightBuiltInParameter" && sParamName == "深度")
                        {
                            string sMessage = string.Format(VALMEVIO_TR("在Revit中没有找到参数: {0}"), sParamName);
                            Utility.WriteToLog(sMessage);
                        }

                        // An Invalid type means nothing is created or set for this node.
                        ParameterType parameterType = GetParameterType(sParameterType);
                        if (ParameterType.Invalid == parameterType)
                        {
                            return;
                        }
                        familyParameter = familyMgr.AddParameter(
                             sParamName,
                             BuiltInParameterGroup.PG_DATA,
                             parameterType,
                             bool.Parse(sIsInstance));
                        bNewParameter = true;
                    }
                    if ("RectSectionWidthBuiltInParameter" == sBPName ||
                        "RectSectionHeightBuiltInParameter" == sBPName)
                    {
                        // Renaming is skipped for shared and built-in parameters (see
                        // RenameParameter), in which case later types still find it by the
                        // template name.
                        RenameParameter(familyMgr, familyParameter, familyParameterNode.Attributes["name"].Value);
                    }
                    // Example: ExtrusionLength "0" becomes "3000", which the setter converts from
                    // millimetres for a Length parameter, so a zero extrusion is replaced by 3000
                    // mm.
                    if ("ExtrusionLength" == sParamName && "0" == sValue)
                        sValue = "3000";
                    // Uses the overload that respects rformula and logs instead of throwing.
                    SetFamilyParameterValue(familyMgr, familyParameter, familyParameterNode, bNewParameter, sParamName, sValue);
                }
            }
        }

        /// <summary>
        /// Handles only the concrete grade parameter and silently ignores every other node.
        /// </summary>
        private void ConvertOnetMJCColumnBeamParameter(
            FamilyManager familyMgr,
            XmlNode familyParameterNode,
            bool bFirstFamilyTypeNode)
        {
            string sBPName = string.Empty;
            if (null != familyParameterNode.Attributes["bpName"])
                sBPName = familyParameterNode.Attributes["bpName"].Value;
            if ("MjConcreteGradeBuiltInParameter" != sBPName)
                return;

            XmlAttribute attrValue = familyParameterNode.Attributes["value"];
            string sValue = string.Empty;
            if (null != attrValue)
            {
                sValue = attrValue.Value;
            }
            string sParamName = familyParameterNode.Attributes["name"].Value;
            string sIsInstance = familyParameterNode.Attributes["isIns"].Value;

            XmlAttribute attrVs = familyParameterNode.Attributes["values"];
            // Without a values list nothing is done for the grade either.
            if ("MjConcreteGradeBuiltInParameter" == sBPName && null != attrVs)
            {
                FamilyParameter familyStructureValue = familyMgr.get_Parameter(sParamName);
                // Only a missing parameter is created and set, so the value is written once, by
                // the first type to reach here; later types find it and write nothing.
                if (null == familyStructureValue)
                {
                    ParameterType parameterType = ParameterType.Text;
                    string[] varr = attrVs.Value.Split(';');
                    // Same index lookup as for column structure type: values "C25;C30" with value
                    // "1" gives "C30".
                    if (varr.Length > int.Parse(sValue))
                    {
                        sValue = varr[int.Parse(sValue)];
                    }
                    familyStructureValue = familyMgr.AddParameter(
                        sParamName,
                        BuiltInParameterGroup.PG_DATA,
                        parameterType,
                        bool.Parse(sIsInstance));
                    SetFamilyParameterValue(familyMgr, familyStructureValue, sValue);
                }
            }
        }

        /// <summary>
        /// Drops section type and rotation, turns structure type into a Text parameter and adjusts
        /// length by a fixed amount; everything else goes generic.
        /// </summary>
        private void ConvertOneBeamParameter(
            FamilyManager familyMgr,
            XmlNode familyParameterNode,
            bool bFirstFamilyTypeNode)
        {
            // For this category every parameter goes to the MJC handler, which acts on the
            // concrete grade alone.
            if ("MJC_CONCRETE_BEAM" == DataHelper.GetInstance().VALMEVIOCategory)
            {
                ConvertOnetMJCColumnBeamParameter(
                    familyMgr,
                    familyParameterNode,
                    bFirstFamilyTypeNode);
            }
            else
            {
                string sBPName = string.Empty;
                if (null != familyParameterNode.Attributes["bpName"])
                    sBPName = familyParameterNode.Attributes["bpName"].Value;

                if ("SectionRotateAngleBuiltInParameter" == sBPName || "SectionTypeBuiltInParameter" == sBPName)
                {
                    return;
                }

                // 设置梁结构信息
                XmlAttribute attrValues = familyParameterNode.Attributes["values"];
                // When the parameter already exists, neither inner branch runs and control falls
                // through to the generic handler, which writes the raw index text from the value
                // attribute.
                if (("BeamStructureTypeBuiltInParameter" == sBPName || "StructureTypeBuiltInParameter" == sBPName) && null != attrValues)
                {
                    string sParamName = familyParameterNode.Attributes["name"].Value;
                    FamilyParameter fpBeamStructureValue = familyMgr.get_Parameter(sParamName);
                    if (null == fpBeamStructureValue)
                    {
                        ParameterType parameterType = ParameterType.Text;
                        string sIsInstance = familyParameterNode.Attributes["isIns"].Value;
                        XmlAttribute attrValue = familyParameterNode.Attributes["value"];
                        string attrValueStr = string.Empty;
                        if (null != attrValue)
                        {
                            attrValueStr = attrValue.Value;
                        }
                        string values = attrValues.Value;
                        string[] valuearr = values.Split(';');
                        // Example: values "Main;Secondary" with value "0" gives "Main"; an index
                        // at or beyond the count keeps the raw text.
                        if (valuearr.Length > int.Parse(attrValueStr))
                        {
                            attrValueStr = valuearr[int.Parse(attrValueStr)];
                        }
                        fpBeamStructureValue = familyMgr.AddParameter(
                            sParamName,
                            BuiltInParameterGroup.PG_DATA,
                            parameterType,
                            bool.Parse(sIsInstance));
                        SetFamilyParameterValue(familyMgr, fpBeamStructureValue, attrValueStr);
                        // Returning here keeps the generic handler from writing the index over the
                        // text just set.
                        return;
                    }
                }

                // 长度有不同,所以表达式出现问题
                else if ("LineFamilyLengthBuiltInParameter" == sBPName)
                {
                    // Example: a length of "6000" becomes "6400" before the setter converts it,
                    // for a Length parameter, from millimetres.
                    double dLenSub = 400;
                    string sParamName = "长度";
                    // The template name is tried first, then the node name the parameter carries
                    // after the rename below, so later types still find it.
                    FamilyParameter familyParameter = familyMgr.get_Parameter(sParamName);
                    if (null == familyParameter)
                        familyParameter = familyMgr.get_Parameter(familyParameterNode.Attributes["name"].Value);
                    if (null != familyParameter)
                    {
                        XmlAttribute attrValue = familyParameterNode.Attributes["value"];
                        string sValue = string.Empty;
                        if (null != attrValue)
                        {
                            sValue = attrValue.Value;
                        }
                        // 驱动参数的长度为：族类型中的长度值+400.
                        sValue = (double.Parse(sValue, CultureInfo.InvariantCulture) + dLenSub).ToString(CultureInfo.InvariantCulture);
                        SetFamilyParameterValue(familyMgr, familyParameter, sValue);
                        // Renamed after the value is written; shared and built-in parameters keep
                        // their name.
                        RenameParameter(familyMgr, familyParameter, familyParameterNode.Attributes["name"].Value);
                    }
                    else
                    {
                        // Logs the template name only, and nothing is created for this node.
                        string sMsg = string.Format(VALMEVIO_TR("Error: 没有找到参数'{0}'"), sParamName);
                        Utility.WriteToLog(sMsg);
                    }
                    return;
                }
                ConvertOneGenericParameter(
                    familyMgr,
                    familyParameterNode,
                    bFirstFamilyTypeNode);
            }
        }

        /// <summary>
        /// Skips the placement-type node and gives elbow templates special handling of the first
        /// length; all other parameters go generic.
        /// </summary>
        private void ConvertOneDuctFittingParameter(
            FamilyManager familyMgr,
            XmlNode familyParameterNode,
            bool bFirstFamilyTypeNode)
        {
            string sBPName = string.Empty;
            if (null != familyParameterNode.Attributes["bpName"])
                sBPName = familyParameterNode.Attributes["bpName"].Value;
            // Compared against the name as spelled; this node creates nothing.
            if ("InstancePlacementTypeBuiltInParamter" == sBPName)
            {
                return;
            }

            string sParamName = familyParameterNode.Attributes["name"].Value;
            // The part type comes from DataHelper; only elbow templates take this branch.
            if (MEPTemplateType.MEPElbowComponent == DataHelper.GetInstance().FamilyContentPartType)
            {
                if ("长度1" == sParamName)
                {
                    // The template name with a space is tried first; the node name is the fallback
                    // that works once the parameter has been renamed below.
                    sParamName = "长度 1";
                    FamilyParameter fpFisrtLength = familyMgr.get_Parameter(sParamName);
                    if (null == fpFisrtLength)
                        fpFisrtLength = familyMgr.get_Parameter("长度1");
                    if (null != fpFisrtLength)
                    {
                        XmlAttribute attrValue = familyParameterNode.Attributes["value"];
                        // A parameter that already has a formula keeps its formula-driven value.
                        if (null != attrValue && fpFisrtLength.Formula.Length == 0)
                        {
                            SetFamilyParameterValue(familyMgr, fpFisrtLength, attrValue.Value);
                        }
                        // Renamed to the node name so later types reach it through the fallback
                        // lookup.
                        RenameParameter(familyMgr, fpFisrtLength, familyParameterNode.Attributes["name"].Value);
                    }
                    else
                    {
                        string sMsg = string.Format(VALMEVIO_TR("Error: 没有找到参数'{0}'"), sParamName);
                        Utility.WriteToLog(sMsg);
                    }
                    return;
                }
            }

            // Every other duct fitting parameter, including the first length of non-elbow parts,
            // takes the generic path.
            ConvertOneGenericParameter(
                    familyMgr,
                    familyParameterNode,
                    bFirstFamilyTypeNode);
        }

        /// <summary>
        /// dWallWidth is in feet; only the first Wall found in the family document is changed,
        /// through its wall type, so every wall of that type follows.
        /// </summary>
        private void ModifyWallWidth(double dWallWidth)
        {

            IList<Autodesk.Revit.DB.Element> elements = Utility.FindElement(
                   m_rvtDoc,
                   typeof(Wall));

            foreach (Element element in elements)
            {
                Wall wall = element as Wall;
                if (null == wall)
                {
                    continue;
                }
                // The structure is edited and then written back with SetCompoundStructure; editing
                // alone would not change the wall type.
                CompoundStructure compoundStructure = wall.WallType.GetCompoundStructure();
                // The layers of the first wall's type are scaled in proportion, so their total is
                // the width.
                Utility.ScaleLayerWidths(compoundStructure, dWallWidth);

                wall.WallType.SetCompoundStructure(compoundStructure);
                // Regenerates so the family's geometry reflects the new width before later
                // parameters are set.
                m_rvtDoc.Regenerate();
                break;
            }
        }

        /// <summary>
        /// Sets the sill height through the parameter that labels one particular dimension of the
        /// family.
        /// </summary>
        private void ModifyWindowSillHeigh(
            FamilyManager familyMgr,
            string sValue)
        {
            FamilyParameter wallSillHeighFormular = null;
            IList<Element> elements = Utility.FindElement(
                            m_rvtDoc,
                            typeof(Dimension));

            foreach (Element element in elements)
            {
                Dimension dimension = element as Dimension;
                if (null == dimension)
                {
                    continue;
                }
                // The dimension is chosen by a fixed UniqueId; a family without that element gets
                // no sill height, silently.
                if (element.UniqueId == "15f30c0a-072a-11d4-91b6-0000863f27ad-0000038e")
                {
                    // A dimension without a label leaves nothing to set; the loop stops at this
                    // dimension either way.
                    if (null != dimension.FamilyLabel)
                    {
                        wallSillHeighFormular = dimension.FamilyLabel;
                    }
                    break;
                }
            }

            if (null != wallSillHeighFormular)
            {
                SetFamilyParameterValue(familyMgr, wallSillHeighFormular, sValue);
            }
        }

        /// <summary>
        /// 设置表达式
        /// </summary> 
        private void SetFormula(
            FamilyManager familyMgr,
            FamilyParameter familyParameter,
            string sFormula)
        {
            // An empty formula is ignored.
            if (null == familyMgr || null == familyParameter || 0 == sFormula.Length)
            {
                return;
            }
            // Formulas with '%' are rejected before Revit sees them; the rejection is logged
            // inside CheckFormula.
            if (false == CheckFormula(familyParameter, sFormula))
            {
                return;
            }

            try
            {
                // Any failure from Revit is logged with its message and not rethrown, so the
                // caller moves on to the next formula.
                familyMgr.SetFormula(familyParameter, sFormula);
            }
            catch (System.Exception ex)
            {
                string sMsg = string.Format(VALMEVIO_TR("Error: 族'{0}' - 参数'{1}'的表达式中含有不支持的函数或运算符'{2}', 此族的表达式不能正确转换，错误信息为：{3}"),
                    Utility.GetFamilyName(m_xmlDoc), familyParameter.Definition.Name, sFormula, ex.Message);
                Utility.WriteToLog(sMsg);
            }
        }

        private bool CheckFormula(FamilyParameter familyParameter, string sFormula)
        {
            // Any '%' anywhere in the text, for example "a % 2", fails the check.
            int iIndex = sFormula.IndexOf('%');
            if (iIndex >= 0)
            {
                sFormula = string.Empty;
                string sMsg = string.Format(VALMEVIO_TR("Error: 族'{0}' - 参数'{1}'的表达式中含有不支持的运算符'{2}', 此族的表达式不能正确转换."),
                    Utility.GetFamilyName(m_xmlDoc), familyParameter.Definition.Name, "%");
                Utility.WriteToLog(sMsg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the parameter by the node's name or adds it in the Data group as instance or type
        /// per isIns, then writes the value under the formula rule.
        /// </summary>
        private void ConvertOneGenericParameter(
            FamilyManager familyMgr,
            XmlNode familyParameterNode,
            bool bFirstFamilyTypeNode)
        {
            // These attributes are required; a missing one throws NullReferenceException to the
            // caller's catch.
            string sParamName = familyParameterNode.Attributes["name"].Value;
            XmlAttribute attrValue = familyParameterNode.Attributes["value"];
            string sParameterType = familyParameterNode.Attributes["pt"].Value;
            string sIsInstance = familyParameterNode.Attributes["isIns"].Value;
            string sStorageType = familyParameterNode.Attributes["st"].Value;
            string sUnitType = familyParameterNode.Attributes["ut"].Value;
            string sDisplayType = familyParameterNode.Attributes["dt"].Value;

            // Fix the mismatch of the driveparameter between the parameter's type and its unit.
            FixParameterTypeMismatch(sUnitType, ref sParameterType);

            // Two parameters are skipped for the named categories, so no family parameter is added
            // or set for them.
            if (sParamName == "筏板厚度" && DataHelper.GetInstance().VALMEVIOCategory == "BIC_SUMP_PIT")
                return;
            if (sParamName == "墙洞的底部偏移" && DataHelper.GetInstance().VALMEVIOCategory == "BICU_CUSHION_POINT")
                return;

            string sValue = string.Empty;
            if (null != attrValue)
            {
                sValue = attrValue.Value;
            }

            bool bNewParameter = false;
            // An existing parameter is reused whatever its type, and its value is written without
            // regard to pt.
            FamilyParameter familyParameter = familyMgr.get_Parameter(sParamName);
            if (null == familyParameter)
            {
                // Invalid, as for "Profile", "Internal" or an unknown pt, leaves the node with no
                // parameter.
                ParameterType parameterType = GetParameterType(sParameterType);
                if (ParameterType.Invalid == parameterType)
                {
                    return;
                }
                familyParameter = familyMgr.AddParameter(
                    sParamName,
                    BuiltInParameterGroup.PG_DATA,
                    parameterType,
                    bool.Parse(sIsInstance));

                bNewParameter = true;
            }

            SetFamilyParameterValue(familyMgr, familyParameter, familyParameterNode, bNewParameter, sParamName, sValue);
        }

        /// <summary>
        /// Maps the XML type text to a Revit parameter type with a case-sensitive switch: "Double"
        /// becomes Number, "Bool" YesNo and "String" Text; "Profile", "Internal" and any unknown
        /// text give Invalid, which callers treat as skip, and only "Internal" is logged.
        /// </summary>
        private ParameterType GetParameterType(string sParameterType)
        {
            ParameterType result = ParameterType.Invalid;
            switch (sParameterType)
            {
                case "Internal":
                    Utility.WriteToLog(VALMEVIO_TR("Revit没有Internal类型"));
                    break;
                case "Length":
                    result = ParameterType.Length;
                    break;
                case "Angle":
                    result = ParameterType.Angle;
                    break;
                case "Double":
                    result = ParameterType.Number;
                    break;
                case "Integer":
                    result = ParameterType.Integer;
                    break;
                case "Bool":
                    result = ParameterType.YesNo;
                    break;
                case "String":
                    result = ParameterType.Text;
                    break;
                case "Material":
                    result = ParameterType.Material;
                    break;
                case "Profile":
                    result = ParameterType.Invalid;
                    break;
            }
            return result;
        }

        /// <summary>
        /// A node with rformula gets a value only when its parameter was just created here; a
        /// parameter found already existing is left to its formula. Example: the first type adds
        /// and seeds the parameter, and later types with the same node write nothing.
        /// </summary>
        private void SetFamilyParameterValue(
            FamilyManager familyMgr,
            FamilyParameter familyParameter,
            XmlNode familyParameterNode,
            bool bNewParameter,
            string sParamName,
            string sValue)
        {
            try
            {
                if (null != familyParameterNode.Attributes["rformula"])
                {
                    // For an existing formula parameter nothing is written at all.
                    if (bNewParameter) SetFamilyParameterValue(familyMgr, familyParameter, sValue);
                }
                else
                {
                    SetFamilyParameterValue(familyMgr, familyParameter, sValue);
                }
            }
            catch (System.Exception Ex)
            {
                // Parse errors such as FormatException and failures from Set are all reported as a
                // type mismatch; the exception is not rethrown.
                string sMsg = string.Format(VALMEVIO_TR("Error: 族'{0}' - 参数值'{1}'和参数的类型不匹配，错误信息：{2}"),
                    Utility.GetFamilyName(m_xmlDoc), sParamName, Ex.Message);
                Utility.WriteToLog(sMsg);
            }
        }

        /// <summary>
        /// Writes text into the current type according to the parameter's storage type; empty text
        /// writes nothing, and parse errors are not caught here.
        /// </summary>
        private void SetFamilyParameterValue(
            FamilyManager familyMgr,
            FamilyParameter familyParameter,
            string sValue)
        {
            // Parameter的StorageType:
            //-None：参数为一个字符串值(字符串，数值或者布尔)
            //-Integer：将会返回一个类型为整数的值，布尔参数值会是0或者1，ElementId参数可能也是整数值
            //-Double：将会返回一个带有双精度的值
            //-ElementId
            //Family的Parameter所存的值分别为：
            //-None：Measurement值用为字符串
            //-Integer的：布尔值，类别类型和族类型参数。
            //-Double：所有的尺寸参数。
            //-ElementId：材料参数，引用参数。
            if (null == familyMgr || null == familyParameter || sValue.Length == 0)
            {
                return;
            }
            // The storage type of the Revit parameter decides parsing, not the pt attribute of the
            // node.
            switch (familyParameter.StorageType)
            {
                case StorageType.Double:
                    // Invariant culture makes "12.5" parse the same whatever the system locale.
                    double dValue = double.Parse(sValue, CultureInfo.InvariantCulture);
                    // Only these three types are converted from millimetres; Number, Angle and
                    // other double types are stored as given.
                    if (ParameterType.Length == familyParameter.Definition.ParameterType
                        || ParameterType.LinearMoment == familyParameter.Definition.ParameterType
                        || ParameterType.HVACCrossSectionDimension == familyParameter.Definition.ParameterType)
                        dValue = Utility.mmToFeet(dValue);
                    familyMgr.Set(familyParameter, dValue);
                    break;
                case StorageType.Integer:
                    // YesNo text goes through bool.Parse, so "true" stores 1 and "false" stores 0;
                    // any other integer parameter uses int.Parse.
                    if (ParameterType.YesNo == familyParameter.Definition.ParameterType)
                        familyMgr.Set(familyParameter, Convert.ToInt32(bool.Parse(sValue)));
                    else
                        familyMgr.Set(familyParameter, int.Parse(sValue));
                    break;
                case StorageType.ElementId:
                    // 材质(字符串).
                    if (ParameterType.Material == familyParameter.Definition.ParameterType)
                    {
                        // The material is looked up by its name; when it is not found, nothing is
                        // set.
                        ElementId materId = CreateMaterial.GetMaterialId(m_rvtDoc, sValue);

                        // 材料没有找到.
                        if (ElementId.InvalidElementId != materId)
                            familyMgr.Set(familyParameter, materId);
                    }
                    // 引用(赋值的值是Element Id).
                    else
                    {
                        // Numeric text becomes an ElementId; non-numeric text is ignored without a
                        // log entry.
                        int iElementId = -1;
                        // 如果单个族参数没有赋值为ElementId,则不会去设置族参数的值.
                        if (int.TryParse(sValue, out iElementId))
                            familyMgr.Set(familyParameter, new ElementId(int.Parse(sValue)));
                    }
                    break;
                case StorageType.String:
                    // Text is stored unchanged.
                    familyMgr.Set(familyParameter, sValue);
                    break;
                // Nothing can be written for this storage type.
                case StorageType.None:
                    break;
            }
        }

        /// <summary>
        /// Shared parameters are never renamed; others are renamed only when their internal
        /// definition reports BuiltInParameter -1, meaning no built-in parameter; non-internal
        /// definitions are left as they are.
        /// </summary>
        private void RenameParameter(FamilyManager familyMgr, FamilyParameter familyParameter, string sNewName)
        {
            if (familyParameter.IsShared)
                return;

            InternalDefinition internalDef = familyParameter.Definition as InternalDefinition;
            if (null != internalDef)
            {
                if (-1 == (int)internalDef.BuiltInParameter)
                {
                    familyMgr.RenameParameter(familyParameter, sNewName);
                }
            }
        }

        /// <summary>
        /// Messages pass through here before string.Format, so the {0}-style placeholders must
        /// remain in the returned text.
        /// </summary>
        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
