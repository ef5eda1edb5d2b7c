/*
 * Builds one Revit extrusion from an Extrusion XML node. It first makes sure the node's sketch
 * plane exists through CreateSketchPlane and fetches it from DataHelper's SketchPlaneId map, and
 * it flips both offsets when that plane's normal is reported as negated. The Profile children
 * become one curve loop each, and the extrusion is created with a depth of end minus start. The
 * offsets, material, id mapping in GenericFormId, sketch-curve map and family-parameter links are
 * then set, in that order.
 */
using Autodesk.Revit.DB;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
    /// <summary>
    /// 创建拉伸体
    /// </summary>
    public class CreateExtrusion : CreateGenericForm
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="rvtApp">Revit应用程序对象实例</param>
        /// <param name="rvtDoc">Revit项目对象实例</param>
        /// <param name="xmlDoc">XML文档对象实例</param>
        public CreateExtrusion(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, System.Xml.XmlDocument xmlDoc)
            : base( rvtApp, rvtDoc, xmlDoc )
        {
        }

        /// <summary>
        /// 图元创建（父类的虚函数）
        /// </summary>
        /// <param name="extrusionNode">创建图元的XML描述节点</param>
        /// <returns></returns>
        public override bool Create(XmlNode extrusionNode)
        {
            // Attributes without a null check throw when absent, and the exception is caught
            // below. Such a failure returns false.
            try
            {
                string startOffset = extrusionNode.Attributes["startOffset"].Value;
                string endOffset = extrusionNode.Attributes["endOffset"].Value;
                string extrusionId = extrusionNode.Attributes["id"].Value;
                string sketchPlaneId = extrusionNode.Attributes["sketchPlaneId"].Value;
                XmlAttribute isVoid = extrusionNode.Attributes["isVoid"];

                // Offsets are parsed with the invariant culture, so the XML must use a dot as the
                // decimal separator.
                double start = System.Double.Parse(startOffset, CultureInfo.InvariantCulture);
                double end = System.Double.Parse(endOffset, CultureInfo.InvariantCulture);
                long id = System.Int64.Parse(extrusionId);
                SketchPlane refPlane = null;

                long sketchPlaneKey = System.Int64.Parse(sketchPlaneId);
                // Called with the extrusion id as well; it is expected to add the plane to
                // SketchPlaneId, and a plane that is still missing makes the method return false.
                CreateSketchPlane.ConvertOneSketchPlane(m_rvtApp, m_rvtDoc, m_xmlDoc, sketchPlaneKey, id);

                if ( DataHelper.GetInstance().SketchPlaneId.ContainsKey(sketchPlaneKey) )
                {
                    ElementId planeId = DataHelper.GetInstance().SketchPlaneId[sketchPlaneKey];
                    refPlane = m_rvtDoc.GetElement(planeId) as SketchPlane;
                }
                if (null == refPlane) return false;

                if (true == CreateSketchPlane.IsSketchPlaneNormalNegate(m_xmlDoc, refPlane, sketchPlaneKey))
                {
                    start *= -1;
                    end *= -1;
                }

                // A first child that carries an id attribute is treated as a profile-family
                // reference; it is logged and the extrusion is not built.
                if (null != extrusionNode.FirstChild.Attributes["id"])
                {
                    string sErr = string.Format(VALMEVIO_TR("Error: 拉伸体{0}中包含轮廓族，无法转换"), extrusionId);
                    Utility.WriteToLog(sErr);
                    return false;
                }

                List<CurveGeometry> curveGeometryList = new List<CurveGeometry>();
                CurveArrArray arrProfile = m_rvtApp.Create.NewCurveArrArray();
                if ( !ConverExtrusiontProfile(extrusionNode.FirstChild, ref arrProfile, ref curveGeometryList ) )
                {
                    string sErr = string.Format(VALMEVIO_TR("Error: 拉伸体{0}轮廓中曲线有异常"), extrusionId);
                    Utility.WriteToLog(sErr);
                    return false;
                }
                // An empty profile is only logged and creation is still attempted; any exception
                // then goes to the catch block.
                if (arrProfile.Size == 0)
                {
                    string sErr = string.Format(VALMEVIO_TR("Error: 拉伸体{0}轮廓中曲线个数为0"), extrusionId);
                    Utility.WriteToLog(sErr);
                }

                bool isSolid = true;
                XmlNode nodeIsSolide = extrusionNode.Attributes["isSolid"];
                if (null != nodeIsSolide)
                {
                    isSolid = bool.Parse(nodeIsSolide.Value);
                }
                // isVoid overrides isSolid when both are present. A void also turns on the
                // family's cut-with-voids setting, because a void needs it to cut anything.
                if (null != isVoid)
                {
                    isSolid = !(bool.Parse(isVoid.Value));
                    Parameter p = m_rvtDoc.OwnerFamily.get_Parameter(BuiltInParameter.FAMILY_ALLOW_CUT_WITH_VOIDS);
                    if (null != p && p.AsInteger() != 1)
                        p.Set(1);
                }

                // Short extrusions are lengthened to 3 in the same direction. Example: start 0 and
                // end 1.5 become start 0 and end 3; start 5 and end 4 become start 5 and end 2.
                if ( System.Math.Abs(end - start) <= 2.0)
                {
                    if (start < end)
                        end = start + 3;
                    else
                        end = start - 3;
                }

                //创建拉伸体
                Extrusion extrusion = m_rvtDoc.FamilyCreate.NewExtrusion(isSolid, arrProfile, refPlane, Utility.mmToFeet(end - start));
                
                // The offsets are set after creation so that both ends sit at the parsed
                // positions, converted with mmToFeet.
                extrusion.StartOffset = Utility.mmToFeet(start);
                extrusion.EndOffset = Utility.mmToFeet(end);

                CreateMaterial.SetMaterialId(extrusionNode, extrusion);
                // Records which Revit element came from this XML id, so later steps can find it.
                DataHelper.GetInstance().GenericFormId.Add(System.Int64.Parse(extrusionId), extrusion.Id);

                // Must follow creation, because it walks the new sketch profile to pair its curves
                // with the XML curves in curveGeometryList.
                CreateProfileCurve.GetSketchCurveMap(m_rvtDoc, extrusion.Sketch.Profile.GetEnumerator(), curveGeometryList);

                SetExtrusionAssociateParameter(extrusionNode, extrusion);
            }
            catch ( System.Exception ex )
            {
                Utility.ShowError(ex);
                return false;
            }
            return true;
        }

        //转换拉伸体轮廓
        private bool ConverExtrusiontProfile(XmlNode profileNode, ref CurveArrArray arrProfile, ref List<CurveGeometry> lsCurveGeometry)
        {
            // Walks the siblings starting at the first child and ignores nodes that are not
            // Profile. Each Profile becomes one curve loop, and the first loop that fails to
            // convert makes the whole call fail. With no Profile nodes it returns true and leaves
            // the array empty.
            while ( null != profileNode )
            {
                if( profileNode.Name != "Profile")
                {
                    profileNode = profileNode.NextSibling;
                    continue;
                }

                CurveArray curveArray = m_rvtApp.Create.NewCurveArray();

                if (!CreateProfileCurve.ConvertProfileCurve(profileNode.FirstChild, CurveType.ExtrusionProfileCurve, ref curveArray, ref lsCurveGeometry))
                    return false;

                arrProfile.Append(curveArray);
                profileNode = profileNode.NextSibling;

            }
            return true;
        }

        //拉伸体设置内部参数
        private void SetExtrusionAssociateParameter(XmlNode xmlNode, Element ele)
        {
            // Each link applies only when its attribute is present and names an existing family
            // parameter.
            SetAssociateParameter(ele, xmlNode.Attributes["startParam"], BuiltInParameter.EXTRUSION_START_PARAM);
            SetAssociateParameter(ele, xmlNode.Attributes["endParam"], BuiltInParameter.EXTRUSION_END_PARAM);
            SetAssociateParameter(ele, xmlNode.Attributes["materialParam"], BuiltInParameter.MATERIAL_ID_PARAM);
        }

        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
