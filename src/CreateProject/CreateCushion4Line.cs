/*
 * Overrides four members of CreateLineInstance to select line cushions: the rule for a valid node,
 * the progress hint, and the names of the type and instance XML nodes.
 */
using System;
using Autodesk.Revit.DB;
using System.Xml;
using InterOpVALMEVIO.Dlg;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreateCushion4Line : CreateLineInstance
    {
        #region 构造函数
        /// <summary>
        /// 常用构造函数
        /// </summary>
        /// <param name="rvtApp"></param>
        /// <param name="rvtDoc"></param>
        /// <param name="xmlDoc"></param>
        public CreateCushion4Line(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, System.Xml.XmlDocument xmlDoc)
            : base(rvtApp, rvtDoc, xmlDoc)
        {
        }
        #endregion

        #region Implement the base class methods

        /// <summary>
        /// Both guid and subType must be present or this throws. Only BICU_CUSHION nodes whose
        /// subType is exactly 'Line' are accepted.
        /// </summary>
        public override bool isValidNode(XmlNode xmlNode)
        {
            //SubType为Line的是线式垫层
            return new Guid(xmlNode.Attributes["guid"].Value)== BuiltInCategories.BICU_CUSHION && xmlNode.Attributes["subType"].Value == "Line";
        }

        public override string getHintInfo()
        {
            return VALMEVIO_TR("转换线式垫层");
        }

        public override string getTypeNodeName()
        {
            return "cushionFromFamily";
        }

        public override string getInstanceNodeName()
        {
            return "cushion";
        }

        #endregion
    }
}
