/*
 * Holds the state and helpers that wall converters share: the Revit application, document and
 * exchange XML, plus the type-name map and the document's wall types used when resolving type
 * names. ConvertWallType duplicates a base wall type for each distinct mapped type name and sizes
 * its layers to the node's thickness. Subclasses call it before creating walls, so that their
 * lookups find the new types. SetWallTopAssociatedLevelOrHeight is virtual so a subclass can
 * derive the height differently.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using RvtApplication = Autodesk.Revit.ApplicationServices.Application;
using InterOpVALMEVIO.CreateFamily;

namespace InterOpVALMEVIO.CreateProject
{
    public  class CreateStructureWallBase
    {
        protected RvtApplication m_rvtApp = null;
        protected XmlDocument m_xmlDoc = null;
        protected Document m_rvtDoc = null;

        /// <summary>
        /// Shared through Utility.CheckTypeName between ConvertWallType and the subclasses' wall
        /// creation, together with m_listWallType.
        /// </summary>
        protected Dictionary<string, string> m_dictWallTypeName = new Dictionary<string, string>();
        /// <summary>
        /// Stays null until ConvertWallType fills it with the document's wall types; it is not
        /// refreshed when new types are duplicated.
        /// </summary>
        protected IList<Element> m_listWallType = null;

        public CreateStructureWallBase(RvtApplication rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }
   
        /// <summary>
        /// Adds to dictWallType one duplicated wall type per distinct mapped name, with its layers
        /// scaled so the total matches the node's thickness. The first thickness seen for a name wins.
        /// </summary>
        protected void ConvertWallType(XmlNode wallsNode,
            string sWallNodeName,
            Guid guid,
            string sSubType,
            ref Dictionary<string, ElementId> dictWallType)
        {
            //生成墙类型
            m_listWallType = Utility.FindElement(m_rvtDoc, typeof(WallType));
            Dictionary<string, double> dictWallTypeThickness = new Dictionary<string, double>();//墙类型-厚度
            var wallNodes = wallsNode.SelectNodes(sWallNodeName);
            foreach (XmlNode wallNode in wallNodes)
            {
                Guid curGuid = new Guid(wallNode.Attributes["guid"].Value);
                if (curGuid != guid)
                    continue;

                // Nodes lacking thickness or subType are left out of type creation entirely.
                if (wallNode.Attributes["thickness"] == null ||
                    wallNode.Attributes["subType"] == null)
                    continue;
                string subType = wallNode.Attributes["subType"].Value;
                if (subType != sSubType)
                    continue;

                string sFamilyName = wallNode.Attributes["fname"].Value;
                string sTypeName = wallNode.Attributes["type"].Value;
                string sThickness = wallNode.Attributes["thickness"].Value;
                //重复的墙类型
                string sWallTypeName = GetNewTypeName(sFamilyName, sTypeName);
                sWallTypeName = Utility.CheckTypeName(m_dictWallTypeName, m_listWallType, sWallTypeName);
                // Two nodes mapping to the same name, say with thicknesses 200 and 250, yield a
                // single type sized from whichever comes first.
                if (dictWallTypeThickness.ContainsKey(sWallTypeName))
                    continue;
                dictWallTypeThickness.Add(sWallTypeName, System.Double.Parse(sThickness, CultureInfo.InvariantCulture));
            }

            //WallType类型
            ElementId defaultWallTypeId = ElementId.InvalidElementId;
            List<string> listWallTypeName = new List<string>();
            foreach (Element elem in m_listWallType)
            {
                WallType wallType = elem as WallType;
                if (wallType == null)
                    continue;
                // Falls back to the first basic wall type found, unless one of the listed unique ids is
                // present, in which case that type becomes the base.
                if (defaultWallTypeId == ElementId.InvalidElementId && wallType.Kind == WallKind.Basic)
                {
                    defaultWallTypeId = wallType.Id;
                }
                if (wallType.UniqueId == "e3e052f9-0156-11d5-9301-0000863f27ad-0000018e" ||
                    wallType.UniqueId == "ee71501f-414e-43ab-b4cc-e2da34df8ec2-000006cc" ||
                    wallType.UniqueId == "3bddb87d-bc91-4993-96f3-0604d60cb39b-00000414" ||
                    wallType.UniqueId == "ef67736a-e509-4b3e-b364-e0a9cee0cbde-000005d6")//常规墙的typeid
                {
                    defaultWallTypeId = wallType.Id;
                }
                //载入墙类型
                listWallTypeName.Add(wallType.Name);
            }
            // A document with no usable base wall type gets no new types, so every wall in the batch later
            // fails its lookup.
            if (ElementId.InvalidElementId == defaultWallTypeId)
                return ;
            // Every new type is a copy of this base, so all its settings apart from the rescaled
            // layer widths come from it.
            WallType defaultWallType = m_rvtDoc.GetElement(defaultWallTypeId) as WallType;
            foreach (var wallTypeName in dictWallTypeThickness)
            {
                WallType wallType = null;
                // A name already used by a document type is duplicated under the name plus the
                // base type's UniqueId, then renamed to the name plus the new type's id.
                // dictWallType still keys it by the plain name, so later lookups find it.
                if (listWallTypeName.Contains(wallTypeName.Key))
                {
                    wallType = defaultWallType.Duplicate(wallTypeName.Key + defaultWallType.UniqueId) as WallType;
                    wallType.Name = wallTypeName.Key + wallType.Id.ToString();
                }
                else
                {
                    wallType = defaultWallType.Duplicate(wallTypeName.Key) as WallType;
                }
                CompoundStructure structure = wallType.GetCompoundStructure();
                // Layers are scaled in proportion so that their total matches the node's value.
                Utility.ScaleLayerWidths(structure, Utility.mmToFeet(wallTypeName.Value));
                wallType.SetCompoundStructure(structure);
                dictWallType.Add(wallTypeName.Key, wallType.Id);
            }
        }
        /// <summary>
        /// Without topLevelId the height attribute, in millimetres, becomes the wall's user height.
        /// With a converted top level the wall is tied to that level, and an unknown one leaves the
        /// height as created.
        /// </summary>
        protected virtual void SetWallTopAssociatedLevelOrHeight(XmlNode wallNode, Wall wall)
        {
            XmlAttribute topLevelId = wallNode.Attributes["topLevelId"];
            if (topLevelId == null)
            {
                string sHeight = wallNode.Attributes["height"].Value;
                Utility.SetParameter(wall.Parameters, BuiltInParameter.WALL_USER_HEIGHT_PARAM, Utility.mmToFeet(Double.Parse(sHeight, CultureInfo.InvariantCulture)));
            }
            else
            {
                long lTopLevelId = long.Parse(topLevelId.Value);
                if (DataHelper.GetInstance().LevelId.ContainsKey(lTopLevelId))
                {
                    Utility.SetParameter(wall.Parameters, BuiltInParameter.WALL_HEIGHT_TYPE, DataHelper.GetInstance().LevelId[lTopLevelId]);
                }
            }
        }
        /// <summary>
        /// Mapped type names join the family and type names with no separator, so "Wall" and "200"
        /// give "Wall200".
        /// </summary>
        protected string GetNewTypeName(string sFamilyName, string sTypeName)
        {
            return sFamilyName + sTypeName;
        }
        protected string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
