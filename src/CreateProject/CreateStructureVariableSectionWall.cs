/*
 * Converts variable-section structural walls from the exchange XML into Revit walls, using the
 * wall-type handling inherited from CreateStructureWallBase. Create opens one transaction and
 * first builds the needed wall types through ConvertWallType, which fills dictWallType and
 * m_listWallType. It then calls CreateOneWall for each VarSectionWall node of the structural wall
 * category whose subType is VariableSection. CreateOneWall builds the wall from a vertical outline
 * of lines or along an arc, then sets its type, height and base offset from the node's Param
 * children. Results go to the shared DataHelper records as converted, failed or geometry-only
 * elements.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;
using Autodesk.Revit.DB;
using RvtApplication = Autodesk.Revit.ApplicationServices.Application;
using Autodesk.Revit.DB.Structure;
using InterOpVALMEVIO.CreateFamily;
using InterOpVALMEVIO.Dlg;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreateStructureVariableSectionWall:CreateStructureWallBase
    {
        ProgressForm m_ProgressForm;
        public CreateStructureVariableSectionWall(RvtApplication rvtApp, Document rvtDoc, XmlDocument xmlDoc)
            : base(rvtApp, rvtDoc, xmlDoc)
        {
        }
        public void setConvertProgressForm(ProgressForm progressForm)
        {
            m_ProgressForm = progressForm;
        }
        public bool Create()
        {
            if (m_rvtDoc == null || m_xmlDoc == null)
                return false;

            Transaction trans = null;
            string sGBMId = null;
            try
            {
                Utility.IncreaseIndent();
                XmlNode pWallsNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/VarSectionWalls");
                if (pWallsNode == null)
                    return false;
                var wallNodes = pWallsNode.SelectNodes("VarSectionWall");
                if (wallNodes.Count == 0)
                {
                    return false;
                }
                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    ImportDwg.Import(m_rvtDoc, pWallsNode, "VarSectionWall");
                    return true;
                }
                // Filled by ConvertWallType with one wall type per mapped type name; CreateOneWall
                // reads it to pick each wall's type.
                Dictionary<string, ElementId> dictWallType = new Dictionary<string, ElementId>();
                trans = new Transaction(m_rvtDoc, "Convert_Create_VarSectionWall");
                trans.Start();
                if (m_ProgressForm != null)
                {
                    m_ProgressForm.SetUIInfo4Category("转换变截面墙", wallNodes.Count);
                }
                // Runs inside the open transaction because it duplicates wall types. It runs
                // before the node loop because CreateOneWall relies on dictWallType and on the
                // m_listWallType list this call collects.
                ConvertWallType(pWallsNode, "VarSectionWall", BuiltInCategories.BICU_STRUCTURE_WALL, "VariableSection", ref dictWallType);

                XmlDocument xmlLogDoc = LogHelper.GetInstance().XmlLogDoc;
                foreach (XmlNode wallNode in wallNodes)
                {
                    if (m_ProgressForm != null)
                    {
                        m_ProgressForm.IncrementCategory();
                        m_ProgressForm.IncrementTotal();
                    }
                    Guid guid = new Guid(wallNode.Attributes["guid"].Value);
                    if (guid != BuiltInCategories.BICU_STRUCTURE_WALL)
                        continue;
                    // Both the category and the subtype filter must pass; other nodes are skipped
                    // without any record.
                    String subType = wallNode.Attributes["subType"].Value;
                    if (subType != "VariableSection")
                        continue;
                    sGBMId = wallNode.Attributes["id"].Value;
                    ElementId wallId;
                    if (!CreateOneWall(wallNode, dictWallType, out wallId))
                    {
                        DataHelper.AddConvertFailedObject(long.Parse(sGBMId));
                    }
                    else
                    {
                        XmlOperationUtils.AddXmlNodeRecord(ref xmlLogDoc, pWallsNode.Name, wallNode, false);
                        DataHelper.AddConvertSucceededObject(wallId, long.Parse(sGBMId));
                    }
                }
            }
            catch (Exception e)
            {
                e.Source = sGBMId;
                if (sGBMId != null)
                    DataHelper.AddConvertFailedObject(long.Parse(sGBMId));
                Utility.ShowError(e);
            }
            finally
            {
                // The transaction is committed even after an exception, keeping the walls made
                // before it; GC.Collect then runs whatever the outcome.
                Utility.DecreaseIndent();
                if (trans != null && !trans.HasEnded())
                {
                    trans.Commit();
                }
                GC.Collect();
            }
            return true;
        }
        /// <summary>
        /// Returns false when the catch block has recorded a failure, so the caller logs that node
        /// as failed.
        /// </summary>
        public bool CreateOneWall(XmlNode wallNode, Dictionary<string, ElementId> dictWallType, out ElementId wallId)
        {
            wallId = ElementId.InvalidElementId;
            string sGBMId = wallNode.Attributes["id"].Value;
            try
            {
                // Without both end points the wall cannot be built from parameters. Its geometry
                // is imported at the origin and listed as a geometry exchange element, and this
                // still counts as success.
                if (wallNode.Attributes["start"] == null || wallNode.Attributes["end"] == null)
                {
                    wallId = ImportDwg.Import(m_rvtDoc, wallNode, Utility.GetFamilyXmlDir(wallNode.OwnerDocument),
                        new XYZ(0, 0, 0), ImportPlacement.Origin);
                    ReportStatisticsInfomation info = Utility.GenerateStatisticsInfo(m_rvtDoc,
                        wallNode, VALMEVIO_TR("墙"), VALMEVIO_TR("墙实例参数不完整"));
                    DataHelper.GetInstance().AddGeoExchangeElement(wallId, ref info);
                    return true;
                }
                // 基本属性
                string sLevelId = wallNode.Attributes["levelId"].Value;
                string sFamilyName = wallNode.Attributes["fname"].Value;
                string sTypeName = wallNode.Attributes["type"].Value;
                string sThickness = wallNode.Attributes["thickness"].Value;
                // Coordinates and thickness stay in the node's millimetre values here; mmToFeet
                // converts them only where they are handed to Revit.
                long baseLevelId = long.Parse(sLevelId);
                double dThickness = double.Parse(sThickness, CultureInfo.InvariantCulture);
                XYZ p1 = Utility.String2Point(wallNode.Attributes["start"].Value);
                XYZ p2 = Utility.String2Point(wallNode.Attributes["end"].Value);

                Wall wall = null;
                WallType wallType = null;
                string sWallTypeName = GetNewTypeName(sFamilyName, sTypeName);
                sWallTypeName = Utility.CheckTypeName(m_dictWallTypeName, m_listWallType, sWallTypeName);
                // If the mapped name has no entry in dictWallType, neither branch runs and wall
                // stays null. Reading wall.Id below then throws, and the catch block reports the
                // node as failed.
                if (dictWallType.ContainsKey(sWallTypeName))
                {
                    wallType = m_rvtDoc.GetElement(dictWallType[sWallTypeName]) as WallType;
                    if (wallNode.Attributes["mid"] == null)
                    {
                        // Ends closer than 2 mm, measured on the unconverted points, are logged
                        // and rejected before any profile is read.
                        if (p1.DistanceTo(p2) <= 2)
                        {
                            string sWarn = string.Format(VALMEVIO_TR("id = {0} 墙的长度太短，无法创建."), sGBMId);
                            Utility.WriteToLog(sWarn);
                            return false;
                        }
                        XmlNode profileNode = wallNode.SelectSingleNode("Profile");
                        // A straight wall without a Profile child returns true with wallId still
                        // InvalidElementId and no wall made.
                        if (profileNode == null)
                            return true;
                        IList<Curve> curves = new List<Curve>();
                        XmlNode childNode = profileNode.FirstChild;
                        // Only Line children become outline curves, each end converted to feet;
                        // any other child is ignored, so the outline must consist of lines.
                        for (; childNode != null; childNode = childNode.NextSibling)
                        {
                            String strName = childNode.Name;
                            if ("Line" == strName)
                            {
                                Line line = Line.CreateBound(
                                    Utility.mmToFeet(Utility.String2Point(childNode.Attributes["start"].Value)),
                                    Utility.mmToFeet(Utility.String2Point(childNode.Attributes["end"].Value)));
                                curves.Add(line);
                            }
                        }
                        // Creates the wall from the outline on the level recorded for the node's
                        // levelId; a level that was never converted makes the dictionary lookup
                        // throw.
                        wall = Wall.Create(m_rvtDoc, curves, wallType.Id, DataHelper.GetInstance().LevelId[baseLevelId], true);
                    }
                    else
                    {
                        // With a mid attribute the wall follows the arc through start, mid and
                        // end. This overload takes no type id, so the type is assigned after the
                        // branch.
                        Curve curve = null;
                        curve = Arc.Create(Utility.mmToFeet(p1), Utility.mmToFeet(p2), Utility.mmToFeet(Utility.String2Point(wallNode.Attributes["mid"].Value)));
                        wall = Wall.Create(m_rvtDoc, curve, (DataHelper.GetInstance().LevelId[baseLevelId]), true);
                    }
                }

                wallId = wall.Id;
                // Assigning the type here also covers the arc branch, whose Wall.Create call takes
                // no type.
                wall.WallType = wallType;
                SetWallTopAssociatedLevelOrHeight(wallNode, wall);
                // p1.Z is the start point's height, which SetBaseOffset compares with the wall's
                // level elevation.
                SetBaseOffset(wall, wallNode, p1.Z);

                Utility.SetWallParameter(wall, wallNode);

                Utility.SetParameter(wall.Parameters, BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL, 0);
                // 载入用途
                Utility.SetParameter(wall.Parameters, BuiltInParameter.WALL_STRUCTURAL_USAGE_PARAM, 2);

                // Records the converted wall under its source id. A repeated id makes Add throw
                // after the wall already exists, and the catch then reports the node as failed.
                DataHelper.GetInstance().WallId.Add(long.Parse(sGBMId), wall.Id);
            }
            catch (Exception e)
            {
                e.Source = sGBMId;
                DataHelper.AddConvertFailedObject(long.Parse(sGBMId));
                Utility.ShowError(e);
                return false;
            }
            return true;
        }
        /// <summary>
        /// When the start point lies on the level, the base offset is the lower of
        /// StartBottomHeight and EndBottomHeight; otherwise it is the start point's height above
        /// the level. For a level at 3000 mm with bottoms of 200 and 150, p1.Z of 3000 gives 150
        /// and p1.Z of 3500 gives 500.
        /// </summary>
        private void SetBaseOffset(Wall wall, XmlNode xmlNode, double dBaseOffset)
        {
            //计算偏移值
            double dStartBottomHeight = double.MinValue;
            double dEndBottomHeight = double.MinValue;
            var paramNodes = xmlNode.SelectNodes("Param");
            foreach (XmlNode paramNode in paramNodes)
            {
                string sName = paramNode.Attributes["name"].Value;
                if ("StartBottomHeight" == sName)
                {
                    dStartBottomHeight = double.Parse(paramNode.Attributes["value"].Value, CultureInfo.InvariantCulture);
                }
                else if ("EndBottomHeight" == sName)
                {
                    dEndBottomHeight = double.Parse(paramNode.Attributes["value"].Value, CultureInfo.InvariantCulture);
                }
                // Scanning stops once both values are read; a value still at double.MinValue means
                // its Param was absent.
                if (dStartBottomHeight > double.MinValue && dEndBottomHeight > double.MinValue)
                {
                    break;
                }
            }
            // A missing or negative bottom height leaves the wall's offset untouched.
            if (dStartBottomHeight < 0 || dEndBottomHeight < 0)
            {
                return;
            }
            Level level = m_rvtDoc.GetElement(wall.LevelId) as Level;
            double dBaseOffsetFromLevel = 0;
            if (Math.Abs(dBaseOffset - Utility.FeetTomm(level.Elevation)) < 0.000001)
            {
                dBaseOffsetFromLevel = dStartBottomHeight;
                if (dStartBottomHeight > dEndBottomHeight)
                {
                    dBaseOffsetFromLevel = dEndBottomHeight;
                }
            }
            else dBaseOffsetFromLevel = (dBaseOffset - Utility.FeetTomm(level.Elevation));
            // A zero offset is not written, so the base offset stays as created.
            if (dBaseOffsetFromLevel != 0)
                Utility.SetParameter(wall.Parameters, BuiltInParameter.WALL_BASE_OFFSET, Utility.mmToFeet(dBaseOffsetFromLevel));
        }

        /// <summary>
        /// Without topLevelId the height spans from the lower bottom to the higher top: tops of
        /// 3000 and 3200 with bottoms of 0 and 100 give 3200 mm. All four Params must be present,
        /// because a missing one makes getChildNodeByNameAttribute return null and reading its
        /// value throws.
        /// </summary>
        protected override void SetWallTopAssociatedLevelOrHeight(XmlNode wallNode, Wall wall)
        {
            XmlAttribute topLevelId = wallNode.Attributes["topLevelId"];
            if (topLevelId == null)
            {
                XmlNode node = getChildNodeByNameAttribute(wallNode, "Param", "StartTopHeight");
                string sStartY = node.Attributes["value"].Value;
                double dOffsetStartY = Double.Parse(sStartY, CultureInfo.InvariantCulture);

                XmlNode node2 = getChildNodeByNameAttribute(wallNode, "Param", "EndTopHeight");
                string sEndY = node2.Attributes["value"].Value;
                double dOffsetEndY = Double.Parse(sEndY, CultureInfo.InvariantCulture);
                double dOffsetMaxY = dOffsetStartY > dOffsetEndY ? dOffsetStartY : dOffsetEndY;

                XmlNode node3 = getChildNodeByNameAttribute(wallNode, "Param", "StartBottomHeight");
                string sStartY3 = node3.Attributes["value"].Value;
                double dOffsetStartY3 = Double.Parse(sStartY3, CultureInfo.InvariantCulture);
                XmlNode node4 = getChildNodeByNameAttribute(wallNode, "Param", "EndBottomHeight");
                string sEndY4 = node4.Attributes["value"].Value;
                double dOffsetEndY4 = Double.Parse(sEndY4, CultureInfo.InvariantCulture);
                double dOffsetMinY2 = dOffsetStartY3 < dOffsetEndY4 ? dOffsetStartY3 : dOffsetEndY4;

                double dHeight = dOffsetMaxY - dOffsetMinY2;

                // Clearing the top constraint first leaves the wall unconnected, so the user
                // height set next takes effect.
                Utility.SetParameter(wall.Parameters, BuiltInParameter.WALL_HEIGHT_TYPE, ElementId.InvalidElementId);
                Utility.SetParameter(wall.Parameters, BuiltInParameter.WALL_USER_HEIGHT_PARAM, Utility.mmToFeet(dHeight));
            }
            else
            {
                if (topLevelId != null)
                {
                    long lTopLevelId = long.Parse(topLevelId.Value);
                    // A top level that was not converted leaves the height as created.
                    if (DataHelper.GetInstance().LevelId.ContainsKey(lTopLevelId))
                    {
                        Utility.SetParameter(wall.Parameters, BuiltInParameter.WALL_HEIGHT_TYPE,
                            DataHelper.GetInstance().LevelId[lTopLevelId]);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the first child of the given element name whose name attribute matches, or null
        /// when none does.
        /// </summary>
        XmlNode getChildNodeByNameAttribute(XmlNode node, String childNodeName, String nameValue)
        {
            XmlNode resultNode = null;
            XmlNodeList childNodes = node.SelectNodes(childNodeName);
            foreach (XmlNode childNode in childNodes)
            {
                if (childNode.Attributes["name"] != null &&
                    childNode.Attributes["name"].Value == nameValue)
                    return childNode;
            }
            return resultNode;
        }
    }
}
