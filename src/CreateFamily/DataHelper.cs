/*
 * Holds conversion state shared across the family-creation code through one instance returned by
 * GetInstance. Its maps tie long ids read from the XML to the Revit ElementIds made from them.
 * Later steps use them to find reference planes, sketch planes, curves, forms, dimensions and
 * materials created earlier; for example, CreateProfileCurve.GetSketchCurveMap fills CurveId. Init
 * empties these maps and resets the category settings between conversions.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace InterOpVALMEVIO.CreateFamily
{
    public class DataHelper
    {
        /// <summary>
        /// Created lazily by GetInstance and shared by every caller that goes through it.
        /// </summary>
        private static DataHelper m_dataHelper;
        /// <summary>
        /// Category for the family; Init restores it to generic model.
        /// </summary>
        private BuiltInCategory m_convertMethod = BuiltInCategory.OST_GenericModel;
        /// <summary>
        /// Init does not reset this, so a value set in one conversion stays for the next.
        /// </summary>
        private RevitCategory m_pointOrLineCategory = RevitCategory.PointCategory;
        private MEPTemplateType m_familyContentPartType = MEPTemplateType.None;
        private string m_sVALMEVIOCategory = string.Empty;

        /// <summary>
        /// -1 means no plane id has been recorded; Init leaves this and the reference below
        /// untouched.
        /// </summary>
        private long m_sumpPitFoundationBottomPlaneId = -1;
        private Reference m_sumpPitRevitFloorBottomPlaneRef = null;
        private Dictionary<long, ElementId> m_dictRefPlaneId = new Dictionary<long, ElementId>(); // <CA planeId， revitPlaneId>
        private Dictionary<long, ElementId> m_dictSketchPlaneId = new Dictionary<long, ElementId>(); // <CA planeId， revitPlaneId>
        /// <summary>
        /// Filled by CreateProfileCurve.GetSketchCurveMap, which keeps the first element stored for
        /// each curve id.
        /// </summary>
        private Dictionary<long, ElementId> m_dictCurveId = new Dictionary<long, ElementId>();      // <CA curveId， revitCurveId>
        private Dictionary<long, ElementId> m_dictGenericFormId = new Dictionary<long, ElementId>();   // <CA GenericForm， revitGenericFormId>
        private Dictionary<long, ElementId> m_dictDimId = new Dictionary<long, ElementId>();   // <CA Dimension， revitDimension>
        private Dictionary<long, ElementId> m_dictMaterialId = new Dictionary<long, ElementId>();      // <CA materialId， revitMaterialId>
        private Dictionary<long, List<long>> m_dictFormIdCurveId = new Dictionary<long, List<long>>();   // <CA GenericForm, List<curveId>
        /// <summary>
        /// Keyed by Revit element id, unlike the other maps.
        /// </summary>
        private Dictionary<ElementId, XYZ> m_dictMovedId = new Dictionary<ElementId, XYZ>();     // <reference ElementId, 移动后的偏移量>

        /// <summary>
        /// Built and sorted by SortElementByWorkPlane.Sort; Init sets it back to null.
        /// </summary>
        private VALMEVIOElementsOnWorkPlane m_elementsOnWorkPlane = null;
        private List<System.Tuple<string, string>> m_lsInsIdAndFName = new List<System.Tuple<string, string>>();
        private Dictionary<string, string> m_dictTypeName = new Dictionary<string, string>();

        /// <summary>
        /// Public, so separate instances can be made apart from the shared one.
        /// </summary>
        public DataHelper() { }

        /// <summary>
        /// Creates the shared instance on first call and returns the same object afterwards.
        /// </summary>
        public static DataHelper GetInstance()
        {
            if (m_dataHelper == null)
            {
                m_dataHelper = new DataHelper();
            }
            return m_dataHelper;
        }


        /// <summary>
        /// Clears every id map, the instance/name list and the type names. It restores
        /// ConvertMethod, FamilyContentPartType, ElementsOnWorkPlane and VALMEVIOCategory to their
        /// defaults. Collections are cleared rather than replaced, so references callers already
        /// hold see the empty state.
        /// </summary>
        public void Init()
        {
            m_dictRefPlaneId.Clear();
            m_dictMaterialId.Clear();
            m_dictSketchPlaneId.Clear();
            m_dictCurveId.Clear();
            m_dictGenericFormId.Clear();
            m_dictDimId.Clear();
            m_dictFormIdCurveId.Clear();
            m_dictMovedId.Clear();
            m_convertMethod = BuiltInCategory.OST_GenericModel;
            m_familyContentPartType = MEPTemplateType.None;
            m_elementsOnWorkPlane = null;
            m_lsInsIdAndFName.Clear();
            m_sVALMEVIOCategory = string.Empty;
            m_dictTypeName.Clear();
        }

        public long SumpPitFoundationBottomPlaneId
        {
            get
            {
                return m_sumpPitFoundationBottomPlaneId;
            }
            set
            {
                m_sumpPitFoundationBottomPlaneId = value;
            }
        }

        public Reference SumpPitRevitFloorBottomRef
        {
            get
            {
                return m_sumpPitRevitFloorBottomPlaneRef;
            }
            set
            {
                m_sumpPitRevitFloorBottomPlaneRef = value;
            }
        }

        /// <summary>
        /// Collection setters swap in the caller's object: references taken earlier keep pointing
        /// at the old collection, and Init clears only the current one.
        /// </summary>
        public Dictionary<long, ElementId> RefPlaneId
        {
            get
            {
                return m_dictRefPlaneId;
            }
            set
            {
                m_dictRefPlaneId = value;
            }
        }

        public Dictionary<long, ElementId> MaterialId
        {
            get
            {
                return m_dictMaterialId;
            }
            set
            {
                m_dictMaterialId = value;
            }
        }

        public Dictionary<long, ElementId> CurveId
        {
            get
            {
                return m_dictCurveId;
            }
            set
            {
                m_dictCurveId = value;
            }
        }

        public BuiltInCategory ConvertMethod
        {
            get
            {
                return m_convertMethod;
            }
            set
            {
                m_convertMethod = value;
            }
        }

        public MEPTemplateType FamilyContentPartType
        {
            get
            {
                return m_familyContentPartType;
            }
            set
            {
                m_familyContentPartType = value;
            }
        }

        public VALMEVIOElementsOnWorkPlane ElementsOnWorkPlane
        {
            get
            {
                return m_elementsOnWorkPlane;
            }
            set
            {
                m_elementsOnWorkPlane = value;
            }
        }

        public RevitCategory PointOrLineCategory
        {
            get
            {
                return m_pointOrLineCategory;
            }
            set
            {
                m_pointOrLineCategory = value;
            }
        }

        public Dictionary<long, ElementId> SketchPlaneId
        {
            get
            {
                return m_dictSketchPlaneId;
            }
            set
            {
                m_dictSketchPlaneId = value;
            }
        }

        public Dictionary<long, ElementId> GenericFormId
        {
            get
            {
                return m_dictGenericFormId;
            }
            set
            {
                m_dictGenericFormId = value;
            }
        }

        public Dictionary<long, ElementId> DimId
        {
            get
            {
                return m_dictDimId;
            }
            set
            {
                m_dictDimId = value;
            }
        }

        public Dictionary<ElementId, XYZ> MovedId
        {
            get
            {
                return m_dictMovedId;
            }
            set
            {
                m_dictMovedId = value;
            }
        }

        public Dictionary<long, List<long>> FormIdCurveId
        {
            get
            {
                return m_dictFormIdCurveId;
            }
            set
            {
                m_dictFormIdCurveId = value;
            }
        }

        public List<System.Tuple<string, string>> InsIdAndFName
        {
            get
            {
                return m_lsInsIdAndFName;
            }
            set
            {
                m_lsInsIdAndFName = value;
            }
        }

        public string VALMEVIOCategory
        {
            get
            {
                return m_sVALMEVIOCategory;
            }
            set
            {
                m_sVALMEVIOCategory = value;
            }
        }

        public Dictionary<string, string> TypeName
        {
            get
            {
                return m_dictTypeName;
            }
            set
            {
                m_dictTypeName = value;
            }
        }

        /// <summary>
        /// Shared tolerance for IsValue and IsNormalizedValue, taken from Utility.DOUBLE_EPS.
        /// </summary>
        public static double GetTolerance()
        {
            return Utility.DOUBLE_EPS;
        }

        //两个值在容差内相等
        public static bool IsValue(double dValue1, double dValue2)
        {
            // The comparison is strict, so a difference exactly equal to the tolerance counts as
            // unequal.
            return System.Math.Abs(dValue1 - dValue2) < GetTolerance();
        }

        //向量为零向量
        public static bool IsNormalizedValue(XYZ vec)
        {
            // Uses the same tolerance as IsValue, so a unit-length vector returns false.
            return vec.GetLength() < GetTolerance();
        }
    }
}
