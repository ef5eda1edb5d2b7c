/*
 * Converts the roof entries of the interchange XML into Revit footprint roofs. Create either
 * imports the whole Roofs node as geometry, or opens one transaction. Inside it, ConvertRoofType
 * first builds one duplicated roof type per distinct type name, and then CreateOneRoof builds each
 * roof from its Profile outline and its slope data. ConvertRoofType must run first because it
 * fills m_listRoofType. Both methods pass type names through CheckTypeName with the same
 * m_dictRoofTypeName and list, and CreateOneRoof looks its type up by that resolved name. Each
 * roof is recorded in DataHelper as a succeeded or failed object, and successes are also copied
 * into the log XML.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using InterOpVALMEVIO.Dlg;
using static InterOpVALMEVIO.Utility;
using InterOpVALMEVIO.CreateFamily;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreateRoof
    {
        #region field
        /// <summary>
        /// Optional; while it is null, Create makes no progress updates.
        /// </summary>
        private ProgressForm m_ProgressForm;
        Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        XmlDocument m_xmlDoc = null;
        Document m_rvtDoc = null;

        /// <summary>
        /// Passed to CheckTypeName by both ConvertRoofType and CreateOneRoof, so a type and its
        /// roofs resolve their names against the same state.
        /// </summary>
        protected Dictionary<String, string> m_dictRoofTypeName = new Dictionary<String, string>();
        /// <summary>
        /// Holds the existing RoofType elements; it is null until ConvertRoofType fills it, which
        /// is why that method has to run before any CreateOneRoof call.
        /// </summary>
        protected IList<Element> m_listRoofType = null;
        #endregion

        #region 构造函数
        public CreateRoof(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }
        #endregion
        /// <summary>
        /// Optional; call this before Create so that progress is reported per roof.
        /// </summary>
        public void setConvertProgressForm(ProgressForm progressForm)
        {
            m_ProgressForm = progressForm;
        }

        /// <summary>
        /// Returns false only when the document or XML is missing, or when there is no Roofs node
        /// or no Roof child. Past those checks it returns true, even if a roof failed or an
        /// exception was caught and shown.
        /// </summary>
        public bool Create()
        {
            if (m_rvtDoc == null || m_xmlDoc == null)
                return false;

            Transaction transaction = null;
            string roofId = null;
            try
            {
                Utility.IncreaseIndent();
                // The leading // finds a Roofs node under an InterOpToRevit element at any depth.
                XmlNode roofsNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Roofs");
                if (roofsNode == null)
                    return false;

                XmlNodeList roofList = roofsNode.SelectNodes("Roof");
                if (roofList.Count == 0)
                {
                    return false;
                }

                // In geometry-only mode the whole Roofs node is imported as geometry, no
                // transaction is opened and no per-roof records are written.
                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    ImportDwg.Import(m_rvtDoc, roofsNode, "Roof");
                    return true;
                }

                Dictionary<string, ElementId> dictRoofType = new Dictionary<string, ElementId>();
                // One transaction covers type creation and every roof. It is committed in the
                // finally block, so roofs built before an exception are kept.
                transaction = new Transaction(m_rvtDoc, "Convert_Create_Roof");
                transaction.Start();

                ConvertRoofType(roofsNode, "Roof", BuiltInCategories.BICU_NEW_ROOF, ref dictRoofType);

                if (null != m_ProgressForm)
                {
                    m_ProgressForm.SetUIInfo4Category(
                        "转换屋顶",
                        roofList.Count
                    );
                }

                XmlDocument docLog = LogHelper.GetInstance().XmlLogDoc;
                // Progress advances for every Roof node, including nodes skipped below for another
                // guid, so the bar reaches the count set above.
                foreach (XmlNode node in roofList)
                {
                    if (null != m_ProgressForm)
                    {
                        m_ProgressForm.IncrementCategory();
                        m_ProgressForm.IncrementTotal();
                    }
                    Guid familyGuid = new Guid(node.Attributes["guid"].Value);
                    // roofId is assigned only after this filter, so a skipped node is never
                    // recorded as failed.
                    if (familyGuid != BuiltInCategories.BICU_NEW_ROOF)
                        continue;
                    roofId = node.Attributes["id"].Value;
                    ElementId revitId = null;
                    // A false result is recorded as a failed object, while an exception inside
                    // CreateOneRoof ends the whole loop through the catch below.
                    if (false == CreateOneRoof(node, dictRoofType, out revitId))
                    {
                        DataHelper.AddConvertFailedObject(long.Parse(roofId));
                    }
                    else
                    {
                        XmlOperationUtils.AddXmlNodeRecord(ref docLog, roofsNode.Name, node, false);
                        DataHelper.AddConvertSucceededObject(revitId, long.Parse(roofId));
                    }
                }
            }
            catch (Exception e)
            {
                // roofId holds the id of the last roof that was reached, or null if the exception
                // came before any roof. In that case no failed object is recorded.
                e.Source = roofId;
                if (roofId != null)
                    DataHelper.AddConvertFailedObject(long.Parse(roofId));
                ShowError(e);
            }
            finally
            {
                Utility.DecreaseIndent();

                // This commits even after a caught exception. The check skips the commit when no
                // transaction was started or it has already ended.
                if (null != transaction && !transaction.HasEnded())
                {
                    transaction.Commit();
                }
                System.GC.Collect();
            }

            return true;

        }

        /// <summary>
        /// 转换屋顶类型。
        /// </summary>
        /// <param name="roofsNode"></param>
        /// <param name="nodeName"></param>
        /// <param name="guid"></param>
        /// <param name="dictRoofType"></param>
        protected void ConvertRoofType(XmlNode roofsNode, string nodeName, Guid guid, ref Dictionary<string, ElementId> dictRoofType)
        {
            // Creates one duplicated RoofType per distinct type name, with its layers scaled so that
            // their total is that name's thickness. Each name is mapped to its new type id in dictRoofType.
            m_listRoofType = FindElement(m_rvtDoc, typeof(Autodesk.Revit.DB.RoofType));
            Dictionary<string, double> dictThickness = new Dictionary<string, double>();
            XmlNodeList subNodeList = roofsNode.SelectNodes(nodeName);
            foreach (XmlNode subNode in subNodeList)
            {
                // Only nodes with the given guid contribute, the same filter Create applies before
                // calling CreateOneRoof.
                if (new Guid(subNode.Attributes["guid"].Value) != guid)
                    continue;

                string familyName = subNode.Attributes["fname"].Value;
                string typeName = subNode.Attributes["type"].Value;
                string newTypeName = GetNewTypeName(familyName, typeName);
                newTypeName = Utility.CheckTypeName(m_dictRoofTypeName, m_listRoofType, newTypeName);
                XmlAttribute thicknessAttribute = subNode.Attributes["thickness"];
                // A node without thickness produces no type, so its roofs later fail in
                // CreateOneRoof unless another node with the same resolved name supplies one.
                if (thicknessAttribute == null)
                {
                    string sError = string.Format(VALMEVIO_TR("Error: 屋顶'{0}'不正确, 此屋顶不能正确转换."), newTypeName);
                    Utility.WriteToLog(sError);
                    continue;
                }
                string thickness = thicknessAttribute.Value;

                // The first thickness seen for a name wins. For example, nodes of type "R1" with
                // thickness 150 and then 200 share a single R1 type scaled to 150.
                if( dictThickness.ContainsKey(newTypeName))
                {
                    continue;
                }

                // Parsed with the invariant culture, so "150.5" reads the same under any system
                // locale. A value that is not a number throws and ends Create through its catch.
                dictThickness.Add(newTypeName, double.Parse(thickness, CultureInfo.InvariantCulture));
            }

            // 获取基础RoofType ID
            ElementId roofTypeId = ElementId.InvalidElementId;
            string basePrefixName = ConvertFamilyName(nodeName);
            List<string> lsRoofTypeName = new List<string>();
            // The base type is the first RoofType whose family name contains "屋顶". Every existing
            // type name is also collected so that name clashes can be detected.
            foreach (Element curType in m_listRoofType)
            {
                RoofType findRoofType = curType as RoofType;
                if (findRoofType == null)
                {
                    continue;
                }
                if (roofTypeId == ElementId.InvalidElementId && findRoofType.FamilyName.Contains("屋顶"))
                {
                    roofTypeId = findRoofType.Id;
                }
                lsRoofTypeName.Add(findRoofType.Name);
            }
            // Without a base type nothing is created, dictRoofType stays empty and every roof then
            // fails in CreateOneRoof.
            if (ElementId.InvalidElementId == roofTypeId)
                return;


            RoofType revitRoofType = m_rvtDoc.GetElement(roofTypeId) as RoofType;
            foreach (var curThickness in dictThickness)
            {
                RoofType roofType = null;
                // When the name already belongs to an existing type, the copy is made under the
                // name plus the base type's UniqueId and then renamed to the name plus its own
                // element id. For example, "Generic" already taken and a new id of 12345 gives
                // "Generic12345", while dictRoofType still keys the type by "Generic".
                if (lsRoofTypeName.Contains(curThickness.Key))
                {
                    roofType = revitRoofType.Duplicate(curThickness.Key + revitRoofType.UniqueId) as RoofType;
                    roofType.Name = curThickness.Key + roofType.Id.ToString();
                }
                else
                {
                    roofType = revitRoofType.Duplicate(curThickness.Key) as RoofType;
                }
                
                CompoundStructure curStructure = roofType.GetCompoundStructure();
                // Layers are scaled so that the whole structure is as thick as the XML value.
                Utility.ScaleLayerWidths(curStructure, Utility.mmToFeet(curThickness.Value));
                roofType.SetCompoundStructure(curStructure);

                // Add cannot meet a duplicate here, because the keys of dictThickness are unique.
                dictRoofType.Add(curThickness.Key, roofType.Id);
            }
        }
            
        /// <summary>
        /// Converts the first child of the Profile node into the roof outline and its per-curve
        /// geometry records. It fails, logging the roof id, when that conversion fails or yields
        /// fewer than two curves.
        /// </summary>
        bool GetFootprint(XmlNode profileNode, string sId, ref CurveArray loop, ref List<CurveGeometry> lsCurveGeometry)
        {
            if (!CreateProfileCurve.ConvertProfileCurve(profileNode.FirstChild,
            CurveType.FloorProfileCurve, ref loop, ref lsCurveGeometry))
                return false;
            if (loop.Size < 2)
            {
                string sError = string.Format(VALMEVIO_TR("Error: 屋顶'{0}'轮廓不正确，请检查原文件."), sId);
                Utility.WriteToLog(sError);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Slope settings for one outline edge: whether it defines slope, its slope angle and its
        /// offset, all passed to Revit as they were read.
        /// </summary>
        struct SlopeData
        {
            public bool isDefSlope;
            public double dSlopeAngle;
            public double dOffset;
        };
        /// <summary>
        /// Reads slope settings from every direct child of the Profile node, keyed by the child's
        /// id attribute. A missing attribute throws, and a repeated id keeps the values of the last
        /// child.
        /// </summary>
        void GetSlopeDataFromFootprint(XmlNode profileNode, ref Dictionary<string, SlopeData> mapSlopeData)
        {
            for (XmlNode curCurveNode = profileNode.FirstChild; curCurveNode != null; curCurveNode = curCurveNode.NextSibling)
            {
                SlopeData curSlopeData;
                curSlopeData.isDefSlope = bool.Parse(curCurveNode.Attributes["isDefineSlope"].Value);
                curSlopeData.dSlopeAngle = double.Parse(curCurveNode.Attributes["slopeAngle"].Value, CultureInfo.InvariantCulture);
                curSlopeData.dOffset = double.Parse(curCurveNode.Attributes["profileCurveOffset"].Value, CultureInfo.InvariantCulture);
                string sId = curCurveNode.Attributes["id"].Value;
                mapSlopeData[sId] = curSlopeData;
            }
        }
        /// <summary>
        /// Overrides the outline's slope data with slope-line angles. Each relation maps a
        /// slope-line id to a model-line id, and every slope line found in that map sets its model
        /// line's entry with slope defined and offset 0. Returns false at the first relation that
        /// is not perpendicular, before any slope line is read. Either node may be null, which
        /// skips its loop.
        /// </summary>
        bool GetSlopeDataFromSlopeAndRelationMap(XmlNode slopeNode, XmlNode relationMapNode, ref Dictionary<string, SlopeData> mapSlopeData)
        {
            Dictionary<string, string> mapModelLineIdToSlopeLineId = new Dictionary<string, string>();

            for (XmlNode curRelationNode = (relationMapNode == null) ? null : relationMapNode.FirstChild; curRelationNode != null; curRelationNode = curRelationNode.NextSibling)
            {
                string sSlopeLineId = curRelationNode.Attributes["slopeLineid"].Value;
                string sModelLineId = curRelationNode.Attributes["modelLineid"].Value;
                bool isPerpendicular = bool.Parse(curRelationNode.Attributes["isPerpendicular"].Value);
                if (!isPerpendicular)
                    return false;
                mapModelLineIdToSlopeLineId[sSlopeLineId] = sModelLineId;
            }

            for (XmlNode curSlopeNode = (slopeNode == null) ? null : slopeNode.FirstChild; curSlopeNode != null; curSlopeNode = curSlopeNode.NextSibling)
            {
                SlopeData curSlopeData;
                curSlopeData.isDefSlope = true;
                curSlopeData.dSlopeAngle = double.Parse(curSlopeNode.Attributes["slopeAngle"].Value, CultureInfo.InvariantCulture);
                curSlopeData.dOffset = 0.0;
                string sId = curSlopeNode.Attributes["id"].Value;
                // A slope line with no relation entry is ignored.
                if (mapModelLineIdToSlopeLineId.ContainsKey(sId))
                    mapSlopeData[mapModelLineIdToSlopeLineId[sId]] = curSlopeData;
            }
            return true;
        }

        /// <summary>
        /// Builds one footprint roof. It returns false without creating anything when no converted
        /// type matches the resolved name, when the Profile node is missing, when the outline fails
        /// or when a slope line is not perpendicular. On success the roof's id is returned in
        /// roofId and stored in DataHelper's RoofId map under the XML id.
        /// </summary>
        public bool CreateOneRoof(XmlNode roofNode, Dictionary<string, ElementId> dictRoofType, out ElementId roofId)
        {
            roofId = ElementId.InvalidElementId;

            string sId = roofNode.Attributes["id"].Value;
            string sLvlId = roofNode.Attributes["levelId"].Value;
            string fname = roofNode.Attributes["fname"].Value;
            string type = roofNode.Attributes["type"].Value;
            string roofTypeName = GetNewTypeName(fname, type);
            long lLvlId = long.Parse(sLvlId);
            Level newLevel = m_rvtDoc.GetElement(DataHelper.GetInstance().LevelId[lLvlId]) as Level;
            roofTypeName = CheckTypeName(m_dictRoofTypeName, m_listRoofType, roofTypeName);

            FootPrintRoof footRoof = null;
            if (dictRoofType.ContainsKey(roofTypeName))
            {
                RoofType pRoofType = m_rvtDoc.GetElement(dictRoofType[roofTypeName]) as RoofType;

                XmlNode profileNode = roofNode.SelectSingleNode("Profile");
                if (profileNode == null)
                    return false;

                XmlNode slopeLineNode = roofNode.SelectSingleNode("SlopeLine");
                XmlNode relationMapNode = roofNode.SelectSingleNode("slopeId2ModelLineIds");

                CurveArray profileCurveArray = m_rvtApp.Create.NewCurveArray();
                List<CurveGeometry> lsCurveGeometry = new List<CurveGeometry>();
                // A failed outline makes this roof fail without creating it.
                if (!GetFootprint(profileNode, sId, ref profileCurveArray, ref lsCurveGeometry))
                    return false;

                Dictionary<string, SlopeData> mapSlopeData = new Dictionary<string, SlopeData>();
                GetSlopeDataFromFootprint(profileNode, ref mapSlopeData);
                bool isSlopeValid = GetSlopeDataFromSlopeAndRelationMap(slopeLineNode, relationMapNode, ref mapSlopeData);

                if (!isSlopeValid)
                {
                    string sError = string.Format(VALMEVIO_TR("Error: 屋顶'{0}'存在斜坡度线，不支持此类屋顶转换，请检查原文件."), sId);
                    Utility.WriteToLog(sError);
                    return false;
                }

                // Orders the slope data to match the outline curves. Each curve id needs an entry
                // from the Profile children or the slope lines, otherwise the dictionary indexer
                // throws.
                IList<SlopeData> lsSlopeData = new List<SlopeData>();
                foreach (var curCurveGeometry in lsCurveGeometry)
                {
                    lsSlopeData.Add(mapSlopeData[curCurveGeometry.curveId.ToString()]);
                }

                ModelCurveArray modelCurveArray = new ModelCurveArray();
                footRoof = m_rvtDoc.Create.NewFootPrintRoof(profileCurveArray, newLevel, pRoofType, out modelCurveArray);
                ModelCurveArrayIterator modelCurveArrayIterator = modelCurveArray.ForwardIterator();
                modelCurveArrayIterator.Reset();
                // The i-th model curve receives the i-th slope entry, which pairs them by outline
                // order.
                int i = 0;
                while (modelCurveArrayIterator.MoveNext())
                {
                    ModelCurve modelCurve = modelCurveArrayIterator.Current as ModelCurve;
                    SlopeData curSlopeData = lsSlopeData[i];
                    footRoof.set_DefinesSlope(modelCurve, curSlopeData.isDefSlope);
                    // Angle and offset are set only on edges that define slope.
                    if (curSlopeData.isDefSlope)
                    {
                        footRoof.set_SlopeAngle(modelCurve, curSlopeData.dSlopeAngle);
                        footRoof.set_Offset(modelCurve, curSlopeData.dOffset);
                    }                
                    i++;
                }
                roofId = footRoof.Id;

                footRoof.RoofType = pRoofType;
            }

            if (footRoof == null)
                return false;

            // startOffSet is in millimetres and becomes the roof's offset from its level in feet;
            // without it the offset is set to 0.
            XmlAttribute startOffSet = roofNode.Attributes["startOffSet"];
            if (startOffSet != null)
            {
                Utility.SetParameter(footRoof.Parameters, BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM,
                    Utility.mmToFeet((double.Parse(startOffSet.Value, CultureInfo.InvariantCulture))));
            }
            else
            {
                Utility.SetParameter(footRoof.Parameters, BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM, 0.0);
            }


            Utility.SetParameter(footRoof.Parameters, BuiltInParameter.ELEM_PARTITION_PARAM, 0);

            DataHelper.GetInstance().RoofId.Add(long.Parse(sId), footRoof.Id);
            return true;
        }

        /// <summary>
        /// 获取族符号名称。
        /// </summary>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        protected string ConvertFamilyName(string nodeName)
        {
            // The same name is returned for any nodeName.
            string familyName = "屋顶";
            return familyName;
        }

        /// <summary>
        /// The type name is returned unchanged and the family name is not used.
        /// </summary>
        protected string GetNewTypeName(string sFamilyName, string sTypeName)
        {
            return sTypeName;
        }
        /// <summary>
        /// Forwards to Utility.VALMEVIO_TR for the messages this class writes to the log.
        /// </summary>
        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
