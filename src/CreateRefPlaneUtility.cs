/*
 * Turns one reference-plane XML node into a Revit reference plane and returns its id.
 * NewReferencePlane reads the name and geometry and creates the plane through the family or
 * project creation API. It then gives the plane a name unique within the caller's list, flips it
 * to match the stored normal, and writes its reference type into the ELEM_REFERENCE_NAME
 * parameter. GetReferencePlaneType turns the stored type text into that value. CheckRefPlaneName
 * records each name it hands out in the shared list, so one list passed across calls keeps names
 * distinct.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Revit = Autodesk.Revit.DB;

namespace InterOpVALMEVIO
{
    /// <summary>
    /// 创建参照平面的工具类
    /// </summary>
    public class CreateRefPlaneUtility
    {
        /// <summary>
        /// 创建参数平面
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="refPlaneNode"></param>
        /// <param name="lsRefPlaneName">存放参照平面名字的数组</param>
        /// <returns></returns>
        public static Revit.ElementId NewReferencePlane(Revit.Document rvtDoc, XmlNode refPlaneNode, List<string> lsRefPlaneName)
        {
            // 从xmlNode中获取参照平面的参数
            string sName = refPlaneNode.Attributes["name"].Value.Trim();
            // A blank name falls back to the id attribute, which is used as is, without
            // ReplaceInvalidCharacter.
            if (string.IsNullOrEmpty(sName))
            {
                sName = refPlaneNode.Attributes["id"].Value.Trim();
            }
            else
            {
                sName = Utility.ReplaceInvalidCharacter(sName);// 替换非法字符
            }
            string sRefPlaneProjectType = refPlaneNode.Attributes["refPlaneProjectType"].Value;
            string sEndPt1 = refPlaneNode.Attributes["endPt1"].Value;
            string sEndPt2 = refPlaneNode.Attributes["endPt2"].Value;
            string sWorkPlaneNormal = refPlaneNode.Attributes["workPlaneNormal"].Value;

            // Endpoints are in millimetres and are converted at creation; the work plane normal is
            // a direction and is passed unconverted.
            Revit.XYZ ptEnd1 = Utility.String2Point(sEndPt1);
            Revit.XYZ ptEnd2 = Utility.String2Point(sEndPt2);
            Revit.XYZ normal = Utility.String2Point(sWorkPlaneNormal);


            // 根据xmlnode中存储的参照平面类型，获取Revit转换时的参照平面类型enum
            ReferencePlaneType refPlaneType = GetReferencePlaneType(sRefPlaneProjectType);

            Revit.ReferencePlane refPlane = null;

            // Family documents must go through FamilyCreate and projects through Create; both
            // place the plane in the active view.
            if (rvtDoc.IsFamilyDocument)//族文档
            {
                refPlane = rvtDoc.FamilyCreate.NewReferencePlane(Utility.mmToFeet(ptEnd1), Utility.mmToFeet(ptEnd2), normal, rvtDoc.ActiveView);
            }
            else
            {
                refPlane = rvtDoc.Create.NewReferencePlane(Utility.mmToFeet(ptEnd1), Utility.mmToFeet(ptEnd2), normal, rvtDoc.ActiveView);
            }
            // A failed creation returns InvalidElementId before any name is added to the list.
            if (refPlane == null) return Revit.ElementId.InvalidElementId;

            refPlane.Name = CheckRefPlaneName(sName, ref lsRefPlaneName, refPlane.Id); // 参照平面具有唯一的名字
            // 放置参照平面朝向和指定的法向一致
            Revit.XYZ vec = Utility.String2Point(refPlaneNode.Attributes["normal"].Value);
            if (!vec.IsAlmostEqualTo(refPlane.Normal))
            {
                refPlane.Flip();
            }

            // Parameters without an InternalDefinition are skipped. The first ELEM_REFERENCE_NAME
            // parameter found gets the enum's integer and the loop stops; a plane lacking that
            // parameter keeps its default.
            foreach (Revit.Parameter rvtparam in refPlane.Parameters)
            {
                Revit.InternalDefinition rvtDef = rvtparam.Definition as Revit.InternalDefinition;
                if ((object)rvtDef == null) continue;
                if ((int)Revit.BuiltInParameter.ELEM_REFERENCE_NAME == (int)rvtDef.BuiltInParameter)
                {
                    rvtparam.Set((int)refPlaneType);
                    break;
                }
            }
            return refPlane.Id;
        }

        /// <summary>
        /// 从xmlNode获得的类型字符串，通过switch输出enum
        /// 转换参照平面时，根据sRefPlaneProjectType，enum的确定reference是否是立面对称轴，水平面对称轴
        /// </summary>
        /// <param name="sRefPlaneProjectType"></param>
        /// <returns></returns>
        private static ReferencePlaneType GetReferencePlaneType(string sRefPlaneProjectType)
        {
            // Unknown text and a null string both match no case and keep NoReference.
            ReferencePlaneType refPlaneType = ReferencePlaneType.NoReference;
            switch (sRefPlaneProjectType)
            {
                case "RPRT_NO_REFERENCE"://常规
                    refPlaneType = ReferencePlaneType.NoReference;
                    break;
                case "RPRT_WEAK_REFERENCE":
                    refPlaneType = ReferencePlaneType.WeakReference;
                    break;
                case "RPRT_STRONG_REFERENCE":
                    refPlaneType = ReferencePlaneType.StrongReference;
                    break;
                case "RPRT_FRONT_BACK_CENTER"://前/后中心
                    refPlaneType = ReferencePlaneType.FrontBackCenter;
                    break;
                case "RPRT_LEFT_RIGHT_CENTER"://左/右中心
                    refPlaneType = ReferencePlaneType.LeftRightCenter;
                    break;
                case "RPRT_TOP_BOTTOM_CENTER"://顶部/底部中心
                    refPlaneType = ReferencePlaneType.TopBottomCenter;
                    break;
                case "RPRT_FRONT":
                    refPlaneType = ReferencePlaneType.Front;
                    break;
                case "RPRT_BACK":
                    refPlaneType = ReferencePlaneType.Back;
                    break;
                case "RPRT_LEFT":
                    refPlaneType = ReferencePlaneType.Left;
                    break;
                case "RPRT_RIGHT":
                    refPlaneType = ReferencePlaneType.Right;
                    break;
                case "RPRT_TOP":
                    refPlaneType = ReferencePlaneType.Top;
                    break;
                case "RPRT_BOTTOM":
                    refPlaneType = ReferencePlaneType.Bottom;
                    break;
            }
            return refPlaneType;
        }
        /// <summary>
        /// 顺带检查参照平面的名字是不是唯一
        /// 出现重名则给名称后加一串数字
        /// </summary>
        /// <param name="sName"></param>
        /// <param name="lsRefPlaneName"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private static string CheckRefPlaneName(String sName, ref List<String> lsRefPlaneName, Revit.ElementId id)
        {
            // Example: if "Center" is already listed and the new plane's id is 12345, the plane is
            // named "Center_12345", which is added without being checked again.
            if (!lsRefPlaneName.Contains(sName))
            {
                lsRefPlaneName.Add(sName);
                return sName;
            }
            string sNewName = sName + "_" + id.IntegerValue.ToString();
            lsRefPlaneName.Add(sNewName);
            return sNewName;
        }
    }
}
