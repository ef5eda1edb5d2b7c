/*
 * Exports the family's types and parameter values into a FamilyTypes element under the XML root.
 * Parse walks every FamilyType, and for each parameter that type has a value for,
 * FamilyParam2String writes a familyParameter element holding its group, type, storage kind and
 * value. ConvertFormula then stores the raw formula. It adds either a rewritten formula produced
 * by ExprParser and ExprUnparser or an errMsg. SetIsFromFamily and SetIsHoldDimension must be
 * called before Parse to narrow the output to the current type. Parse returns false only when no
 * XmlDocument was given.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.UI;

using InterOpVALMEVIO.ExpressionParser;




namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseParameter
    {
        // parameter types whose double values are lengths stored in feet
        private static readonly int[] s_lengthParameterTypes = { 4, 105, 116 };

        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        /// <summary>
        /// With both flags at their default of true, every family type is exported; only
        /// from-family true together with hold-dimension false limits output to the current type.
        /// </summary>
        private bool m_bIsFromFamily = true;
        private bool m_bIsHoldDimension = true;

        public ParseParameter(Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
            
        }

        public void SetIsFromFamily(bool bIsFromFamily)
        {
            m_bIsFromFamily = bIsFromFamily;
        }

        public void SetIsHoldDimension(bool bIsHoldDimension)
        {
            m_bIsHoldDimension = bIsHoldDimension;
        }

        public bool Parse()
        {
            if (null == m_xmlDoc)
                return false;
            try
            {
                
                FamilyManager familyMgr = m_rvtDoc.FamilyManager;

                // When there is no family manager, or it has no parameters, Parse returns true
                // without adding a FamilyTypes element.
                if (null == familyMgr)
                {
                    return true;
                }

                if(familyMgr.Parameters.Size == 0)
                {
                     return true;
                }

                XmlNode eleRoot = Utility.GetRootNode(m_xmlDoc);

                XmlElement eleFamilyTypes = m_xmlDoc.CreateElement("FamilyTypes");

                if (null != familyMgr.CurrentType)
                {

                     // A type named with a single space is exported under the document title
                     // without its extension, both here and in each type's name attribute.
                     if(familyMgr.CurrentType.Name == " ")
                         eleFamilyTypes.SetAttribute("currentType", Path.GetFileNameWithoutExtension(m_rvtDoc.Title));
                     else
                         eleFamilyTypes.SetAttribute("currentType", familyMgr.CurrentType.Name);
                }

               

                eleRoot.AppendChild(eleFamilyTypes);

                foreach (FamilyType ft in familyMgr.Types)
                {
                    // When this filter applies, every type except the one whose name equals the
                    // current type's name is skipped.
                    if (m_bIsFromFamily && !m_bIsHoldDimension)
                    {
                        if (ft.Name != familyMgr.CurrentType.Name)
                        {
                            continue;
                        }

                    }

                    XmlElement eleFamilyType = m_xmlDoc.CreateElement("FamilyType");

                   

                    if(ft.Name == " ")
                        eleFamilyType.SetAttribute("name", Path.GetFileNameWithoutExtension(m_rvtDoc.Title));
                    else
                        eleFamilyType.SetAttribute("name", ft.Name);


                    eleFamilyTypes.AppendChild(eleFamilyType);

                    foreach (FamilyParameter familyParam in familyMgr.Parameters)
                    {

                        // Parameters with no value in this type are skipped, so different
                        // FamilyType elements can hold different sets of children.
                        if (ft.HasValue(familyParam))
                        {
                            FamilyParam2String(eleFamilyType, ft, familyParam);
                        }


                    }

                }
            }
            catch (System.Exception ex)
            {
                Utility.ShowError(ex);
            }
            return true;

        }

      

        private void FamilyParam2String(XmlElement eleFamilyType,FamilyType fType, FamilyParameter familyParameter )
        {
            // Only parameters in these six groups are exported; any other group returns before an
            // element is created, so no XML is written for it.
            if (BuiltInParameterGroup.PG_TITLE != familyParameter.Definition.ParameterGroup
                 && BuiltInParameterGroup.PG_IFC != familyParameter.Definition.ParameterGroup   
                 && BuiltInParameterGroup.INVALID != familyParameter.Definition.ParameterGroup
                 && BuiltInParameterGroup.PG_DATA != familyParameter.Definition.ParameterGroup
                 && BuiltInParameterGroup.PG_GENERAL != familyParameter.Definition.ParameterGroup
                 && BuiltInParameterGroup.PG_GEOMETRY != familyParameter.Definition.ParameterGroup
            )
                return;


            XmlElement eleFParam = m_xmlDoc.CreateElement("familyParameter");
            eleFParam.SetAttribute("name", familyParameter.Definition.Name);
            eleFamilyType.AppendChild(eleFParam);

            eleFParam.SetAttribute("pg", familyParameter.Definition.ParameterGroup.ToString());
            eleFParam.SetAttribute("pt", familyParameter.Definition.ParameterType.ToString());
            // pg, pt, isIns and st hold the enum or boolean names as text, not their numeric
            // values.
            eleFParam.SetAttribute("isIns", familyParameter.IsInstance.ToString()); 

            InternalDefinition rint = familyParameter.Definition as InternalDefinition;
            if (null != rint)
            {
                // The bp attribute appears only for definitions that are an InternalDefinition.
                eleFParam.SetAttribute("bp", rint.BuiltInParameter.ToString());
            }

            eleFParam.SetAttribute("st", familyParameter.StorageType.ToString());

             
            // The formatted value string stays as the value for storage types the switch does not
            // handle.
            string value = fType.AsValueString(familyParameter);


            switch(familyParameter.StorageType)
            {
                case StorageType.Double :
                    {
                        double? dval = fType.AsDouble(familyParameter);

                        double d = (double)dval;
                        if (s_lengthParameterTypes.Contains((int)familyParameter.Definition.ParameterType))
                        {
                            d = Utility.FeetTomm(d );                    
                        }
                        // The number is written with double.ToString, so its format follows the
                        // current culture.
                        value = d.ToString();
                    }

                    break;
                case StorageType.ElementId:
                    {
                        ElementId attval = fType.AsElementId(familyParameter);
                        // The id attribute is written for every ElementId parameter. value becomes
                        // the material's name when the id resolves to a Material, otherwise the id
                        // text.
                        eleFParam.SetAttribute("id", attval.ToString());

                        Material mat = m_rvtDoc.GetElement(attval) as Material;
                        if(null != mat)
                             value = mat.Name;
                        else
                            value = attval.ToString();
 
                    }
                    break;
                case StorageType.Integer:
                    {
                       int ivalue= (int)fType.AsInteger(familyParameter);
                       value = ivalue.ToString();
                    }
                    break;
                case StorageType.String:
                    {
                        value = fType.AsString(familyParameter);
                    }
                    break;
                default:
                    break;
            }

            // A null value leaves out only the value attribute; the attributes already set remain.
            if (null != value)
            {
                eleFParam.SetAttribute("value", value);
            }


            // ConvertFormula runs for every exported parameter but writes nothing when the
            // parameter has no formula.
            ConvertFormula(eleFParam , familyParameter);
          
        }

        /// <summary>
        /// Given a formula, rformula always holds the original text. CheckExpr screens out
        /// unsupported functions first. An expression that passes and has no nested IF is parsed
        /// into a tree and unparsed into the formula attribute. A failure in either check writes
        /// errMsg instead. A null root node leaves only rformula.
        /// </summary>
        private void ConvertFormula(XmlElement eleFamilyParameter, FamilyParameter familyParameter)
        {
            string strSrcForm = familyParameter.Formula;
            

            if (!string.IsNullOrEmpty(strSrcForm))
            {      
                eleFamilyParameter.SetAttribute("rformula", strSrcForm);


                string strMsg = string.Empty;

                if (CheckExpr(strSrcForm, ref strMsg))
                {

                     ExprEngine exprEngine = ExprHelper.CreateEngine();


                    ExprParser parser = ExprHelper.CreateParser(exprEngine);
                    parser.SetExpression(strSrcForm);


                    if (parser.ExistNestIf())
                    {
                        string errMsg = string.Format(VALMEVIO_TR("{0}的表达式不支持嵌套的IF."), ConvertConfig.GetInstance().Caption);
                        eleFamilyParameter.SetAttribute("errMsg", errMsg);
                    }
                    else
                    {
                        ExprNode rootNode = parser.GetRootNode();
                        if (null == rootNode)
                            return;
                        ExprUnparser exprUnparser = new ExprUnparser(rootNode);
                        string strDstForm = exprUnparser.Unparser();
                        eleFamilyParameter.SetAttribute("formula", strDstForm);

                    }

                }
                else
                {
                    eleFamilyParameter.SetAttribute("errMsg", strMsg);
                }  
            }
        }

        /// <summary>
        /// Searches the expression case-insensitively for each listed function name in order and
        /// stops at the first hit. On a hit it sets strMsg to the translated message with the
        /// configured caption in {0} and returns false. strMsg is left unchanged when true is
        /// returned.
        /// </summary>
        private bool CheckExpr(string sExpr, ref string strMsg)
        {
            if (sExpr.IndexOf("log", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                strMsg = string.Format(VALMEVIO_TR("{0}的表达式不支持log."), ConvertConfig.GetInstance().Caption);
                return false;
            }
            else if (sExpr.IndexOf("exp", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                strMsg = string.Format(VALMEVIO_TR("{0}的表达式不支持exp."), ConvertConfig.GetInstance().Caption);
                return false;
            }
            else if (sExpr.IndexOf("abs", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                strMsg = string.Format(VALMEVIO_TR("{0}的表达式不支持abs."), ConvertConfig.GetInstance().Caption);
                return false;
            }
            else if (sExpr.IndexOf("round", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                strMsg = string.Format(VALMEVIO_TR("{0}的表达式不支持round."), ConvertConfig.GetInstance().Caption);
                return false;
            }
            else if (sExpr.IndexOf("roundup", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                strMsg = string.Format(VALMEVIO_TR("{0}的表达式不支持roundup."), ConvertConfig.GetInstance().Caption);
                return false;
            }
            else if (sExpr.IndexOf("rounddown", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                strMsg = string.Format(VALMEVIO_TR("{0}的表达式不支持rounddown."), ConvertConfig.GetInstance().Caption);
                return false;
            }
            else if (sExpr.IndexOf("size_lookup", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                strMsg = string.Format(VALMEVIO_TR("{0}的表达式不支持size_lookup."), ConvertConfig.GetInstance().Caption);
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Routes each message template through Utility.VALMEVIO_TR before string.Format fills in
        /// the caption.
        /// </summary>
        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }

    }
}
