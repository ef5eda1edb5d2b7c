/*
 * Builds an extrusion in the family document from an XML node whose start and end offsets are in
 * millimetres. It resolves the sketch plane through CreateSketchPlane's id-based overload and
 * converts the profile loops from the node's children. It then decides solid or void, creates the
 * extrusion with a length from the offset difference, and sets its start and end offsets. For two
 * foundation categories the length and both offsets are negated. Finally it applies the material,
 * registers the element in DataHelper.GenericFormId, and maps the sketch curves to the converted
 * geometry. Any failure or exception returns false.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;

using Autodesk.Revit.DB;
using Autodesk.Revit;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;

namespace InterOpVALMEVIO.CreateFamily
{
    public class CreateSlopedExtrusion : CreateGenericForm
    {
        public CreateSlopedExtrusion(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc) :
            base(rvtApp, rvtDoc, xmlDoc)
        {
        }

        public override bool Create(XmlNode slopedExtrusionNode)
        {
            try
            {
                string startOffset = slopedExtrusionNode.Attributes["startOffset"].Value;
                string endOffset = slopedExtrusionNode.Attributes["endOffset"].Value;
                string id = slopedExtrusionNode.Attributes["id"].Value;
                string sketchPlaneId = slopedExtrusionNode.Attributes["sketchPlaneId"].Value;

                // Read early. When present, isVoid overrides isSolid further down.
                XmlAttribute indAttIsVoid = slopedExtrusionNode.Attributes["isVoid"];

                double start = double.Parse(startOffset, CultureInfo.InvariantCulture);
                double end = double.Parse(endOffset, CultureInfo.InvariantCulture);
                long iId = long.Parse(id);

                SketchPlane sketchPlane = null;
                long iSketchPlaneId = long.Parse(sketchPlaneId);

                // Passing the form id lets the plane come from the form's recorded work plane,
                // such as a level, reference plane or face.
                CreateSketchPlane.ConvertOneSketchPlane(m_rvtApp, m_rvtDoc, m_xmlDoc, iSketchPlaneId, iId);
                if (DataHelper.GetInstance().SketchPlaneId.ContainsKey(iSketchPlaneId))
                {
                    ElementId eleIdSketchPlane = DataHelper.GetInstance().SketchPlaneId[iSketchPlaneId];
                    sketchPlane = m_rvtDoc.GetElement(eleIdSketchPlane) as SketchPlane;
                }

                List<CurveGeometry> lsCurveGeometry = new List<CurveGeometry>(); ;

                if (sketchPlane == null)
                    return false;

                CurveArrArray arrProfile = m_rvtApp.Create.NewCurveArrArray();
                // Profile loops begin at the node's first child and continue through that child's
                // following siblings.
                if (!ConverExtrusiontProfile(slopedExtrusionNode.FirstChild, ref arrProfile, ref lsCurveGeometry))
                {
                    string sError = string.Format(VALMEVIO_TR("Error: 拉伸体{0}轮廓中曲线有异常"), id);
                    Utility.WriteToLog(sError);

                    return false;
                }

                // An empty profile is only logged. Creation goes on, and NewExtrusion receives the
                // empty array.
                if (arrProfile.Size == 0)
                {
                    string sError = string.Format(VALMEVIO_TR("Error: 拉伸体{0}轮廓中曲线个数为0"), id);
                    Utility.WriteToLog(sError);
                }

                bool isSolid = true;
                XmlAttribute attrIsSolid = slopedExtrusionNode.Attributes["isSolid"];
                if (attrIsSolid != null)
                {
                    isSolid = bool.Parse(attrIsSolid.Value);
                }
                // isVoid="true" yields isSolid false whatever isSolid said. It also sets the
                // family's FAMILY_CONSTRUCTION_TYPE parameter to 1 when it holds any other value.
                if (indAttIsVoid != null)
                {
                    isSolid = !bool.Parse(indAttIsVoid.Value);

                    Parameter parConst = m_rvtDoc.OwnerFamily.get_Parameter(BuiltInParameter.FAMILY_CONSTRUCTION_TYPE);
                    if (parConst != null
                        && (parConst.AsInteger() != 1))
                        parConst.Set(1);
                }

                // if the height is 0, error
                Preconditions.Assert(!DataHelper.IsValue(start, end), "不能转换底标高值等于顶标高值的拉伸体");

                // Example: start 0 and end 300 give mmToFeet(300). For the two foundation
                // categories this is negated, so the extrusion runs to the other side of the
                // sketch plane.
                double length = Utility.mmToFeet(end - start);
                if(DataHelper.GetInstance().VALMEVIOCategory == "BICU_CONCRETE_INDEPENDENT_FOUNDATION" || DataHelper.GetInstance().VALMEVIOCategory == "BICU_CONCRETE_PILE_FOUNDATION_CAP")
                {
                    length = -length;
                }

                Extrusion rvtSlopedExtru = m_rvtDoc.FamilyCreate.NewExtrusion(isSolid, arrProfile, sketchPlane, length);

                // The offsets are set after creation and follow the same category test. For
                // example, start 0 and end 300 become offsets mmToFeet(0) and mmToFeet(-300) for
                // the foundation categories.
                if(DataHelper.GetInstance().VALMEVIOCategory == "BICU_CONCRETE_INDEPENDENT_FOUNDATION" || DataHelper.GetInstance().VALMEVIOCategory == "BICU_CONCRETE_PILE_FOUNDATION_CAP")
                {
                    rvtSlopedExtru.StartOffset = Utility.mmToFeet(-start);
                    rvtSlopedExtru.EndOffset = Utility.mmToFeet(-end);
                }
                else
                {
                    rvtSlopedExtru.StartOffset = Utility.mmToFeet(start);
                    rvtSlopedExtru.EndOffset = Utility.mmToFeet(end);
                }

                CreateMaterial.SetMaterialId(slopedExtrusionNode, rvtSlopedExtru);

                // Registered after material setup; a duplicate id throws from Dictionary.Add into
                // the catch, which returns false.
                DataHelper.GetInstance().GenericFormId.Add(long.Parse(id), rvtSlopedExtru.Id);

                // Pairs the extrusion's created sketch curves with the CurveGeometry entries
                // collected while converting the profile.
                CreateProfileCurve.GetSketchCurveMap(m_rvtDoc, rvtSlopedExtru.Sketch.Profile.GetEnumerator(), lsCurveGeometry);
            }
            catch (Exception exp)
            {
                Utility.ShowError(exp);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Converts the first child of profileNode and of each following sibling into one
        /// CurveArray loop, and stops at the first failure.
        /// </summary>
        private bool ConverExtrusiontProfile(XmlNode profileNode, ref CurveArrArray arrProfile, ref List<CurveGeometry> lsCurveGeometry)
        {
            for (; profileNode != null; profileNode = profileNode.NextSibling)
            {
                CurveArray arr = m_rvtApp.Create.NewCurveArray();
                if (!CreateProfileCurve.ConvertProfileCurve(profileNode.FirstChild, CurveType.ExtrusionProfileCurve, ref arr, ref lsCurveGeometry))
                    return false;
                arrProfile.Append(arr);
            }

            return true;
        }

        /// <summary>
        /// Passes the log message templates through Utility.VALMEVIO_TR before they are formatted.
        /// </summary>
        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
