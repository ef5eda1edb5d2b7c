/*
 * Builds a Revit revolution form in the family document from one XML node. It converts the Profile
 * children into curve loops and reads the Axis line. It makes sure the node's sketch plane exists
 * through CreateSketchPlane, then calls NewRevolution with the start and end angles. Afterwards it
 * records the new element's id in the shared DataHelper.GenericFormId map under the XML id,
 * applies the material, and maps the created sketch curves back to the collected CurveGeometry
 * list. Finally it associates the angle and material parameters.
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
    public class CreateRevolution : CreateGenericForm
    {
        public CreateRevolution(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc) :
            base(rvtApp, rvtDoc, xmlDoc)
        {
        }

        /// <summary>
        /// Returns false only when profile conversion fails or no sketch plane can be resolved.
        /// Exceptions from any step are passed to Utility.ShowError, and the method then returns
        /// true.
        /// </summary>
        public override bool Create(XmlNode revolutionNode)
        {
            try
            {
                // Collects every converted profile curve and then the axis, in that order, so both
                // GetSketchCurveMap calls at the end can pair them with the created sketch's
                // curves.
                List<CurveGeometry> lsCurveGeometry = new List<CurveGeometry>();

                CurveArrArray arrProfile = m_rvtApp.Create.NewCurveArrArray();
                // Each Profile child becomes one CurveArray loop in arrProfile.
                XmlNodeList ndListProfile = revolutionNode.SelectNodes("Profile");
                if (!ConvertRevolutionProfile(ndListProfile, ref arrProfile, ref lsCurveGeometry))
                    return false;

                XmlNode ndAxis = revolutionNode.SelectSingleNode("Axis");
                // The axis line is the first child of the Axis element. A missing Axis element
                // leaves ndAxis null, and the resulting exception ends in the catch.
                XmlNode ndLine = ndAxis.FirstChild;

                LineGeometry lineAxis = new LineGeometry(ndLine);
                lsCurveGeometry.Add(lineAxis);

                SketchPlane sketchPlane = null;

                string sketchPlaneId = revolutionNode.Attributes["sketchPlaneId"].Value;
                long iSketchPlaneId = long.Parse(sketchPlaneId);

                // Passing the form id lets the sketch plane be built from the work plane this form
                // is recorded on. The call returns at once if the plane id is already mapped.
                CreateSketchPlane.ConvertOneSketchPlane(m_rvtApp, m_rvtDoc, m_xmlDoc, iSketchPlaneId, long.Parse(revolutionNode.Attributes["id"].Value));
                // ConvertOneSketchPlane can finish without adding an entry, for example when no
                // level or reference plane is found, so the map is checked before the lookup.
                if (DataHelper.GetInstance().SketchPlaneId.ContainsKey(iSketchPlaneId))
                {
                    ElementId eleIdSketchPlane = DataHelper.GetInstance().SketchPlaneId[iSketchPlaneId];
                    sketchPlane = m_rvtDoc.GetElement(eleIdSketchPlane) as SketchPlane;
                }

                if (sketchPlane == null)
                {
                    return false;
                }

                // Both angles are parsed with the invariant culture and passed straight to
                // NewRevolution, with no mmToFeet conversion as is done for lengths.
                string sStartAngle = revolutionNode.Attributes["startAngle"].Value;
                string sEndAngle = revolutionNode.Attributes["endAngle"].Value;

                // isSolid defaults to true when the isSolid attribute is absent.
                bool isSolid = true;
                XmlAttribute attrIsSolid = revolutionNode.Attributes["isSolid"];
                if (attrIsSolid != null)
                {
                    isSolid = bool.Parse(attrIsSolid.Value);
                }

                // Line.CreateBound throws if the two axis points are too close together, and that
                // exception goes to the catch.
                Line axis = Line.CreateBound(lineAxis.startPt, lineAxis.endPt);
                Revolution rvtNewRevoluion = m_rvtDoc.FamilyCreate.NewRevolution(isSolid, arrProfile, sketchPlane, axis, double.Parse(sStartAngle, CultureInfo.InvariantCulture), double.Parse(sEndAngle, CultureInfo.InvariantCulture));

                // Dictionary.Add throws on an XML id that is already registered.
                DataHelper.GetInstance().GenericFormId.Add(long.Parse(revolutionNode.Attributes["id"].Value), rvtNewRevoluion.Id);

                CreateMaterial.SetMaterialId(revolutionNode, rvtNewRevoluion);

                // The profile curves and the axis are mapped separately, since the revolution
                // exposes its axis apart from its sketch profile.
                CreateProfileCurve.GetSketchCurveMap(m_rvtDoc, rvtNewRevoluion.Sketch.Profile.GetEnumerator(), lsCurveGeometry);
                CreateProfileCurve.GetSketchCurveMap(m_rvtDoc, rvtNewRevoluion.Axis, lsCurveGeometry);

                // Runs last because the parameters are associated on the finished element.
                SetRevolutionAssociateParameter(revolutionNode, rvtNewRevoluion);
            }
            catch (Exception exp)
            {
                Utility.ShowError(exp);
            }
            return true;
        }

        private void SetRevolutionAssociateParameter(XmlNode xmlNode, Element ele)
        {
            SetAssociateParameter(ele, xmlNode.Attributes["startParam"], BuiltInParameter.REVOLUTION_START_ANGLE);

            SetAssociateParameter(ele, xmlNode.Attributes["endParam"], BuiltInParameter.REVOLTION_END_ANGLE);

            SetAssociateParameter(ele, xmlNode.Attributes["materialParam"], BuiltInParameter.ELEM_MATERIAL_COMMON_PARAM);
        }

        /// <summary>
        /// Only the first child of each Profile node is converted. The loop stops at the first loop
        /// that fails and returns false, and loops appended before that remain in arrProfile.
        /// </summary>
        private bool ConvertRevolutionProfile(XmlNodeList nodeListProfile, ref CurveArrArray arrProfile, ref List<CurveGeometry> lsCurveGeometry)
        {
            foreach (XmlNode nodeProfile in nodeListProfile)
            {
                CurveArray arr = m_rvtApp.Create.NewCurveArray();
                if (!CreateProfileCurve.ConvertProfileCurve(nodeProfile.FirstChild, CurveType.RevolutionProfileCurve, ref arr, ref lsCurveGeometry))
                    return false;
                arrProfile.Append(arr);
            }

            return true;
        }
    }
}
