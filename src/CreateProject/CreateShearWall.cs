/*
 * Converts the ShearWalls entries of the interchange XML into Revit structural walls. Create
 * either imports the whole node as geometry, or opens one transaction in which it converts the
 * wall types through ConvertWallType and then builds each Basic wall with CreateOneWall. Successes
 * and failures are recorded in DataHelper, and successes also go into the log XML. Each created
 * wall is stored in DataHelper's WallId map under its XML id, which GetWall later reads to find
 * the host wall of an element.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using InterOpVALMEVIO.Dlg;
using Autodesk.Revit.ApplicationServices;
using static InterOpVALMEVIO.Utility;
namespace InterOpVALMEVIO.CreateProject
{
    public class CreateShearWall: CreateStructureWallBase
    {
        #region field
        /// <summary>
        /// Optional; while it is null, no progress is shown.
        /// </summary>
        ProgressForm m_ProgressForm;

        #endregion

        public CreateShearWall(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc): base(rvtApp, rvtDoc, xmlDoc)
        {
        }
        public void setConvertProgressForm(ProgressForm progressForm)
        {
            m_ProgressForm = progressForm;
        }



        /// <summary>
        /// Returns false only for a missing document, XML, ShearWalls node or ShearWall children.
        /// Otherwise it returns true, even after a caught exception.
        /// </summary>
        public bool Create()
        {
            if (m_rvtDoc == null || m_xmlDoc == null)
                return false;

            Guid structureWallGuid = BuiltInCategories.BICU_STRUCTURE_WALL;
            Transaction transaction = null;
            string wallId = null;
            try
            {
                Utility.IncreaseIndent();
                XmlNode wallsNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/ShearWalls");
                if (wallsNode == null)
                    return false;

                XmlNodeList wallList = wallsNode.SelectNodes("ShearWall");
                if (wallList.Count == 0)
                {
                    return false;
                }

                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    ImportDwg.Import(m_rvtDoc, wallsNode, "ShearWall");
                    return true;
                }

                Dictionary<string, ElementId> dictWallType = new Dictionary<string, ElementId>();
                // One transaction spans type conversion and all walls and is committed in the
                // finally block, so walls made before an exception are kept.
                transaction = new Transaction(m_rvtDoc, "Convert_Create_ShearWall");
                transaction.Start();

                ConvertWallType(wallsNode, "ShearWall", structureWallGuid, "Basic", ref dictWallType);

                if (null != m_ProgressForm)
                {
                    m_ProgressForm.SetUIInfo4Category(
                        "转换剪力墙",
                        wallList.Count
                    );
                }

                XmlDocument docLog = LogHelper.GetInstance().XmlLogDoc;

                foreach(XmlNode node in wallList)
                {
                    if(null != m_ProgressForm)
                    {
                        m_ProgressForm.IncrementCategory();
                        m_ProgressForm.IncrementTotal();
                    }
                    // Only structure-wall nodes of subType Basic are built, but the others still
                    // advance the progress bar. A structure-wall node without a subType attribute
                    // throws here and ends the loop through the catch.
                    if (new Guid(node.Attributes["guid"].Value) != structureWallGuid ||
                        node.Attributes["subType"].Value != "Basic")
                        continue;

                    // wallId is set only for nodes that pass the filter, so the catch reports the
                    // last wall that was attempted.
                    wallId = node.Attributes["id"].Value;

                    ElementId wallElementId = null;

                    if (false == CreateOneWall(node, dictWallType, out wallElementId))
                    {
                        DataHelper.AddConvertFailedObject(long.Parse(wallId));
                        continue;
                    }

                    XmlOperationUtils.AddXmlNodeRecord(ref docLog, wallsNode.Name, node, false);

                    DataHelper.AddConvertSucceededObject(wallElementId, long.Parse(wallId));
                }
            }
            catch (Exception e)
            {
                e.Source = wallId;
                if (wallId != null)
                    DataHelper.AddConvertFailedObject(long.Parse(wallId));
                ShowError(e);
            }
            finally
            {
                Utility.DecreaseIndent();

                if (null != transaction && !transaction.HasEnded())
                {
                    transaction.Commit();
                }
                System.GC.Collect();
            }

            return true;
        }

        /// <summary>
        /// 创建结构墙
        /// </summary>
        /// <param name="wallNode"></param>
        /// <param name="dictWallType"></param>
        /// <param name="wallId"></param>
        /// <returns></returns>
        public bool CreateOneWall(XmlNode wallNode, Dictionary<string, ElementId> dictWallType, out ElementId wallId)
        {
            // When start or end is missing, the node is imported as geometry at the origin and
            // counted as a geometry-exchange element. That path returns true, so Create records it
            // as a success.
            wallId = ElementId.InvalidElementId;

            if (wallNode.Attributes["start"] == null || wallNode.Attributes["end"] == null)
            {
                wallId = ImportDwg.Import(m_rvtDoc, wallNode, Utility.GetFamilyXmlDir(wallNode.OwnerDocument),
                    new XYZ(0, 0, 0), ImportPlacement.Origin);
                ReportStatisticsInfomation info = Utility.GenerateStatisticsInfo(m_rvtDoc, wallNode, VALMEVIO_TR("墙"), VALMEVIO_TR("墙实例参数不完整"));
                DataHelper.GetInstance().AddGeoExchangeElement(wallId, ref info);
                return true;
            }

            string wallItemId = wallNode.Attributes["id"].Value;

            XmlNode startNode = wallNode.Attributes["start"];
            XmlNode endNode = wallNode.Attributes["end"];
            XmlNode midNode = wallNode.Attributes["mid"];
            string sLvlId = wallNode.Attributes["levelId"].Value;
            XmlNode startOffSetNode = wallNode.Attributes["startOffSet"];
            XmlNode endOffSetNode = wallNode.Attributes["endOffSet"];

            string fname = wallNode.Attributes["fname"].Value;
            string type = wallNode.Attributes["type"].Value;
            string sThickness = wallNode.Attributes["thickness"].Value;
            XmlNode topLvlOrHeight = wallNode.Attributes["topLevelId"];

            XYZ startPoint = Utility.String2Point(startNode.Value);
            XYZ endPoint = Utility.String2Point(endNode.Value);
            // The distance is measured in the XML's millimetres, before conversion. For example,
            // start (0,0,0) and end (1.5,0,0) give 1.5, which is at most 2.0, so the wall is
            // rejected.
            if (startPoint.DistanceTo(endPoint) <= 2.0)
            {
                string sError = string.Format(VALMEVIO_TR("id = {0} 墙的长度太短，无法创建."), wallItemId);
                Utility.WriteToLog(sError);
                return false;
            }

            long lLvlId = long.Parse(sLvlId);
            Level baseLevel = m_rvtDoc.GetElement(DataHelper.GetInstance().LevelId[lLvlId]) as Level;

            double thickness = double.Parse(sThickness, CultureInfo.InvariantCulture);

            Curve wallLocationCurve = null;
            // Without mid the wall is straight; with mid an arc is built through start and end,
            // with mid as a point on the arc.
            if (midNode == null)
            {
                wallLocationCurve = Line.CreateBound(Utility.mmToFeet(startPoint), Utility.mmToFeet(endPoint)) as Curve;
            }
            else
            {
                wallLocationCurve = Arc.Create(Utility.mmToFeet(startPoint), Utility.mmToFeet(endPoint), Utility.mmToFeet(Utility.String2Point(midNode.Value))) as Curve;
            }

            // The wall is created as structural on the level given by the XML levelId.
            Wall wall = Wall.Create(m_rvtDoc, wallLocationCurve, DataHelper.GetInstance().LevelId[lLvlId], true);
            if (wall == null)
                return false;

            wallId = wall.Id;

            SetWallTopAssociatedLevelOrHeight(wallNode, wall);

            if (startOffSetNode != null)
            {
                Utility.SetParameter(wall.Parameters, BuiltInParameter.WALL_BASE_OFFSET,
                    Utility.mmToFeet((double.Parse(startOffSetNode.Value, CultureInfo.InvariantCulture))));
            }


            // The top offset is applied only when the wall also has a topLevelId attribute.
            if (endOffSetNode != null && topLvlOrHeight != null)
            {
                Utility.SetParameter(wall.Parameters, BuiltInParameter.WALL_TOP_OFFSET,
                    Utility.mmToFeet((double.Parse(endOffSetNode.Value, CultureInfo.InvariantCulture))));
            }

            // 需要替换掉通配符。
            string newTypeName = GetNewTypeName(fname, type);
            newTypeName = Utility.CheckTypeName(m_dictWallTypeName, m_listWallType, newTypeName);
            // If no converted type matches the resolved name, the wall keeps the type that
            // Wall.Create gave it.
            if (dictWallType.ContainsKey(newTypeName))
            {
                WallType wallType = m_rvtDoc.GetElement(dictWallType[newTypeName]) as WallType;
                wall.WallType = wallType;
            }

            Utility.SetWallParameter(wall, wallNode);
            Utility.SetParameter(wall.Parameters, BuiltInParameter.ELEM_PARTITION_PARAM, 0);
            Utility.SetParameter(wall.Parameters, BuiltInParameter.WALL_STRUCTURAL_USAGE_PARAM, 2);//剪力墙
            // Only walls that reach this line are in the map, so only they can be found as hosts
            // by GetWall.
            DataHelper.GetInstance().WallId.Add(long.Parse(wallItemId), wall.Id);
            return true;
        }

        /// <summary>
        /// 获得实例所属的主体墙。
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="xmlNode"></param>
        /// <returns></returns>
        public static Wall GetWall(Document rvtDoc, XmlNode xmlNode)
        {
            // hostId must be present and numeric, otherwise this line or the parse below throws.
            string sHostId = xmlNode.Attributes["hostId"].Value;

            // 找不到主体，如：门窗嵌在墙中，但墙没有创建成功
            long lHostId = long.Parse(sHostId);
            if (!DataHelper.GetInstance().WallId.ContainsKey(lHostId))
                return null;

            // The result is also null when the stored id no longer resolves to a Wall.
            Wall wall = rvtDoc.GetElement(DataHelper.GetInstance().WallId[lHostId]) as Wall;
            return wall;
        }
    }
}
