/*
 * Maps category codes from the XML export to Revit BuiltInCategory values and decides whether the
 * open family document fits the mapped category. GetRevitCategory also records side information
 * through DataHelper.GetInstance(): the point-or-line kind for several Generic Model codes, and
 * the MEP fitting template for duct fittings. IsSameCategory reads back those same
 * PointOrLineCategory and FamilyContentPartType values, so it has to run after GetRevitCategory
 * for the same element for its comparisons to mean anything. Both methods read the family's own
 * category through rvtDoc.OwnerFamily, so rvtDoc is expected to be a family document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;

namespace InterOpVALMEVIO.CreateFamily
{
    public class CategoryHelper
    {
        /// <summary>
        /// 根据GBMP的类型，返回对应的Revit Category
        /// </summary>
        /// <param name="sVALMEVIOCategory"></param>
        /// <returns></returns>
        public static BuiltInCategory GetRevitCategory(
            Document rvtDoc,
            XmlDocument xmlDoc, string sVALMEVIOCategory)
        {
            // Codes not listed in the switch, including null, leave INVALID as the result.
            // Matching is exact and case-sensitive.
            BuiltInCategory eBuiltInCategory = BuiltInCategory.INVALID;

            switch (sVALMEVIOCategory)
            {
                case "BIC_WALL":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_Walls;
                        break;
                    }
                case "BIC_WINDOW":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_Windows;
                        break;
                    }
                case "BIC_DOOR":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_Doors;
                        break;
                    }
                // Stair codes map to Generic Model without touching PointOrLineCategory, unlike
                // the point and line codes further down.
                case "BIC_STAIR":
                case "BICU_NEW_COMBINED_STAIR":
                case "BICU_STAIR_STEP":
                case "BICU_STAIR_PLATFORM":
                case "BICU_NEW_STAIR":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_GenericModel;
                        break;
                    }
                case "BIC_COLUMN":
                case "MJC_CONCRETE_COLUMN":
                    {
                        // The default is Structural Columns, but if the open family already has
                        // the Structural Columns or Columns category, that category is kept. For
                        // example, a family categorized OST_Columns yields OST_Columns, while a
                        // family of any other category still yields OST_StructuralColumns.
                        eBuiltInCategory = BuiltInCategory.OST_StructuralColumns;
                        BuiltInCategory nCurCategoryID = (BuiltInCategory)rvtDoc.OwnerFamily.FamilyCategory.Id.IntegerValue;
                        if (nCurCategoryID == BuiltInCategory.OST_StructuralColumns
                            || nCurCategoryID == BuiltInCategory.OST_Columns)
                        {
                            eBuiltInCategory = nCurCategoryID;
                        }

                        break;
                    }
                case "BIC_BEAM":
                case "BICU_BASIC_BEAM":
                case "BIC_STRUCTURE_BEAM":
                case "MJC_CONCRETE_BEAM":
                case "MJC_CONCRETE_STRIP_FOUNDATION":
                case "BICU_STRUCTURE_STRIP_FOUNDATION":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_StructuralFraming;
                        break;
                    }
                case "BICU_CORNICE":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_StructuralFraming;

                        // 2016-3-8 挑檐为结构梁类型类别的子类别
                        string strCategoryName = "挑檐";
                        // The cornice code also maps to Structural Framing, and the named
                        // subcategory is added under that category only when the Contains check
                        // does not find it, so repeated calls create it once.
                        Categories categories = rvtDoc.Settings.Categories;
                        Category category = categories.get_Item(eBuiltInCategory);
                        if (!category.SubCategories.Contains(strCategoryName))
                        {
                            // The Revit API refuses to start a transaction while another one is
                            // open on the same document, so this branch must be reached outside
                            // any open transaction on rvtDoc. Regenerate runs before Commit,
                            // inside the same transaction.
                            using (Transaction transaction = new Transaction(rvtDoc, "Add subCategory"))
                            {
                                transaction.Start();
                                Category subcategory = categories.NewSubcategory(category, strCategoryName);
                                rvtDoc.Regenerate();
                                transaction.Commit();
                            }
                        }

                        break;
                    }
                case "BIC_ROOF":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_Roofs;
                        break;
                    }
                case "BIC_FLOOR":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_Floors;
                        break;
                    }
                case "BIC_RAILING":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_GenericModel;
                        break;
                    }
                case "BIC_POINT_FAMILY":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_GenericModel;
                        // BIC_POINT_FAMILY and BIC_LINE_FAMILY share Generic Model and differ only
                        // in the stored point-or-line kind, which IsSameCategory later compares
                        // against the family's reference planes.
                        DataHelper.GetInstance().PointOrLineCategory = RevitCategory.PointCategory;
                        break;
                    }
                case "BIC_LINE_FAMILY":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_GenericModel;
                        DataHelper.GetInstance().PointOrLineCategory = RevitCategory.LineCategory;
                        break;
                    }
                case "BICU_CUSHION_POINT":
                case "BICU_CUSHION_PROFILE":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_GenericModel;
                        DataHelper.GetInstance().PointOrLineCategory = RevitCategory.PointCategory;
                        break;
                    }
                case "BICU_CUSHION_LINE":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_GenericModel;
                        DataHelper.GetInstance().PointOrLineCategory = RevitCategory.LineCategory;
                        break;
                    }
                case "BIC_AIR_PIPE_FITTINGS":
                    {
                        // 风管管件
                        eBuiltInCategory = BuiltInCategory.OST_DuctFitting;
                        // The fitting kind comes from the templateName attribute of the
                        // InterOpToRevit root, not from the category code. If the attribute is
                        // absent or matches none of the four names, FamilyContentPartType keeps
                        // whatever value it held before.
                        XmlNode rootNode = xmlDoc.SelectSingleNode("InterOpToRevit");
                        string strTemplateName = string.Empty;
                        if (rootNode.Attributes["templateName"] != null)
                        {
                            strTemplateName = rootNode.Attributes["templateName"].Value;
                        }
                        if ("MEPElbowComponent" == strTemplateName)
                        {
                            DataHelper.GetInstance().FamilyContentPartType = MEPTemplateType.MEPElbowComponent;
                        }
                        else if ("MEPTeeComponent" == strTemplateName)
                        {
                            DataHelper.GetInstance().FamilyContentPartType = MEPTemplateType.MEPTeeComponent;
                        }
                        else if ("MEPCrossComponent" == strTemplateName)
                        {
                            DataHelper.GetInstance().FamilyContentPartType = MEPTemplateType.MEPCrossComponent;
                        }
                        else if ("MEPTransitionComponent" == strTemplateName)
                        {
                            DataHelper.GetInstance().FamilyContentPartType = MEPTemplateType.MEPTransitionComponent;
                        }                        
                        break;
                    }
                case "BIC_PROFILE":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_Profiles;
                        break;
                    }
                // These protection, temporary-facility, machinery, foundation and pit codes are
                // all treated as point-based Generic Model families.
                case "MJC_ENTRANCE_PROTECTION":
                case "MJC_MOBILE_PROTECTIVE_RAILINGS":
                case "MJC_ELEVATOR_WELLHEAD_PROTECTION":
                case "MJC_PROTECTIVE_SHED":
                case "MJC_FRONTIER_PROTECTION":
                case "MJC_TEMPORARY_FACILITIES":
                case "MJC_TEMPORARY_ELECTRICITY":
                case "MJC_HOISTING_MACHINERY":
                case "BM_CONCRETE_PILE_FOUNDATION_CAP":
                case "BM_CONCRETE_INDEPENDENT_FOUNDATION":
                case "BICU_SUMP_PIT":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_GenericModel;
                        DataHelper.GetInstance().PointOrLineCategory = RevitCategory.PointCategory;
                        break;
                    }
                // The mat foundation maps to Structural Foundation, while the independent and
                // pile-cap foundation codes below map to point-based Generic Model.
                case "MJC_CONCRETE_MAT_FOUNDATION":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_StructuralFoundation;
                        break;
                    }
                case "BICU_CONCRETE_INDEPENDENT_FOUNDATION":
                case "BICU_CONCRETE_PILE_FOUNDATION_CAP":
                    {
                        eBuiltInCategory = BuiltInCategory.OST_GenericModel;
                        DataHelper.GetInstance().PointOrLineCategory = RevitCategory.PointCategory;
                        break;
                    }
            }

            return eBuiltInCategory;
        }

        /// <summary>
        /// 判断是否已经创建过
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="VALMEVIOCategory"></param>
        /// <returns></returns>
        public static bool IsSameCategory(Document rvtDoc, BuiltInCategory VALMEVIOCategory)
        {
            // Only Generic Model and Duct Fitting get extra checks. Every other category,
            // including INVALID, falls through to the final return true.
            if (BuiltInCategory.OST_GenericModel == VALMEVIOCategory)
            {
                BuiltInCategory revitCategory = (BuiltInCategory)rvtDoc.OwnerFamily.FamilyCategory.Id.IntegerValue;
                // A family whose category is not Generic Model does not match here. Only
                // Generic Model families go on to the point or line test.
                if (BuiltInCategory.OST_GenericModel != revitCategory)
                {
                    return false;
                }

                // 需要继续判断是否为同一个类别
                List<ReferencePlaneType> lsRefPlaneType = new List<ReferencePlaneType>();

                // Every ReferencePlane in the family is classified by
                // CreateReferencePlane.GetReferencePlaneParameter, and only the resulting type is
                // kept. The isReferenced flag is not used in the test below.
                var list = Utility.FindElement(rvtDoc, typeof(ReferencePlane));
                foreach (var item in list)
                {
                    ReferencePlane rp = item as ReferencePlane;
                    if (null == rp) continue;

                    bool isReferenced = false;
                    ReferencePlaneType referencePlaneType = ReferencePlaneType.NoReference;
                    CreateReferencePlane.GetReferencePlaneParameter(rp,
                        ref referencePlaneType, ref isReferenced);
                    lsRefPlaneType.Add(referencePlaneType);
                }

                // 通过参照平面的数量和组合来判断
                RevitCategory PointOrLineCategory = RevitCategory.PointCategory;
                // The family counts as line-based only when it has exactly four reference planes
                // whose types are NoReference, Right, FrontBackCenter and Left. Four planes with a
                // repeated type, or a fifth plane, leave it point-based. For example, planes of
                // types Left, Right, FrontBackCenter and NoReference give LineCategory.
                if (lsRefPlaneType.Count == 4 &&
                    lsRefPlaneType.Contains(ReferencePlaneType.NoReference) &&
                    lsRefPlaneType.Contains(ReferencePlaneType.Right) &&
                    lsRefPlaneType.Contains(ReferencePlaneType.FrontBackCenter) &&
                    lsRefPlaneType.Contains(ReferencePlaneType.Left)
                    )
                {
                    PointOrLineCategory = RevitCategory.LineCategory;
                }

                // 类别不满足条件
                if (DataHelper.GetInstance().PointOrLineCategory != PointOrLineCategory)
                {
                    // On a mismatch the stored kind is reset to PointCategory before returning
                    // false. For example, a stored LineCategory checked against a family without
                    // that four-plane set returns false and leaves PointCategory behind for the
                    // next comparison.
                    DataHelper.GetInstance().PointOrLineCategory = RevitCategory.PointCategory;
                    return false;
                }
            }
            else if (BuiltInCategory.OST_DuctFitting == VALMEVIOCategory)
            {
                // 需要继续判断是否为同一个类别
                // 管件 {-1114206} Routing_Preference_Rule_Category
                int nType = -1;
                // The family's RBS_ROUTING_PREFERENCE_RULE_CATEGORY integer is compared with the
                // template kind stored by GetRevitCategory. If the parameter is missing, nType
                // stays -1, no pair below can match, and the result is false.
                Parameter param = rvtDoc.OwnerFamily.get_Parameter(BuiltInParameter.RBS_ROUTING_PREFERENCE_RULE_CATEGORY);
                if (param != null)
                {
                    nType = param.AsInteger();
                }

                // The accepted pairs are elbow with 5, tee with 6, cross with 8 and transition
                // with 7. Any other combination of stored template kind and parameter value
                // returns false.
                if (MEPTemplateType.MEPElbowComponent == DataHelper.GetInstance().FamilyContentPartType
                    && 5 == nType)
                {
                    return true;
                }
                else if (MEPTemplateType.MEPTeeComponent == DataHelper.GetInstance().FamilyContentPartType
                    && 6 == nType)
                {
                    return true;
                }
                else if (MEPTemplateType.MEPCrossComponent == DataHelper.GetInstance().FamilyContentPartType
                    && 8 == nType)
                {
                    return true;
                }
                else if (MEPTemplateType.MEPTransitionComponent == DataHelper.GetInstance().FamilyContentPartType
                    && 7 == nType)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }            

            return true;
        }
    }
}
