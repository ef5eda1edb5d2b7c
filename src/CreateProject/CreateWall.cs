/*
 * Turns the Wall elements of an InterOp XML document into Revit walls inside one transaction.
 * Create first builds one wall type per source type name through ConvertWallType. It then hands
 * each wall-category node to CreateOneWall, which draws a line or arc, sets level, height, offsets
 * and type, and stores the source id to Revit id pair in the shared DataHelper instance. Every
 * outcome is reported to DataHelper as a success or a failure and logged. GetWall reads the same
 * WallId map back, so hosted elements such as wall holes can only find their wall after Create has
 * run.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using System.Xml;
using InterOpVALMEVIO.Dlg;
using System.Windows.Forms;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreateWall
    {
        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        private XmlDocument m_xmlDoc = null;

        private Document m_rvtDoc = null;

        // 构造函数
        public CreateWall(Autodesk.Revit.ApplicationServices.Application rvtApp,
                        Document rvtDoc,
                        XmlDocument xmlDoc)
        {
            this.m_rvtApp = rvtApp;
            this.m_rvtDoc = rvtDoc;
            this.m_xmlDoc = xmlDoc;
        }

        // 创建墙体
        public bool Create()
        {
            // A missing document or XML, or a missing Walls node, returns false.
            if (null == m_rvtDoc || null == m_xmlDoc)
                return false;

            // 获得墙节点
            XmlNode wallsNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Walls");
            if (null == wallsNode)
                return false;
            XmlNodeList listWallNode = wallsNode.SelectNodes("Wall");
            // A Walls node with no Wall children is not a failure: nothing is created and true is
            // returned.
            if (0 == listWallNode.Count)
            {
                return true;
            }

            Transaction trans = null;

            string id = null;
            try
            {
                // IncreaseIndent is balanced by DecreaseIndent in the finally block, which also
                // runs on the early return of the geometry-only path.
                Utility.IncreaseIndent();

                if (wallsNode == null)
                    return false;
                
                // In geometry-only mode the whole Walls node goes to ImportDwg, and no
                // transaction, wall type or per-wall record is made.
                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    ImportDwg.Import(m_rvtDoc, wallsNode, "Wall");
                    return true;
                }

                // The progress form may be null, and its counters are only advanced when one
                // exists.
                ProgressForm progressForm = ProgressForm.GetProgressFormInstance(null);

                //传递转换日志的记录内容
                XmlDocument xmlDoc = LogHelper.GetInstance().XmlLogDoc;

                // One transaction covers the wall types and all walls. It is committed in the
                // finally block, so walls created before an exception are kept.
                trans = new Transaction(m_rvtDoc, "Convert_Create_Wall");
                trans.Start();

                Dictionary<String, ElementId> dictWallType = new Dictionary<String, ElementId>();
                // Wall types must exist before the loop, because CreateOneWall only looks type
                // names up in dictWallType. A name missing from it leaves the wall with the type
                // Wall.Create gave it.
                ConvertWallType(wallsNode, ref dictWallType);

                foreach (XmlNode wallNode in listWallNode)
                {
                    if (null != progressForm)
                    {

                        // Counters advance before the category check, so nodes skipped below still
                        // move the progress bar.
                        progressForm.IncrementCategory();
                        progressForm.IncrementTotal();
                    }
                    // Only nodes whose guid equals the wall category are converted. A missing or
                    // malformed guid attribute throws, which ends the loop through the catch
                    // block.
                    if (BuiltInCategories.BIC_WALL != new Guid(wallNode.Attributes["guid"].Value))
                        continue;

                    // id is kept outside the loop so that the catch block can mark the current
                    // node as failed.
                    id = wallNode.Attributes["id"].Value;

                    ElementId wallId;
                    if (!CreateOneWall(wallNode, dictWallType, out wallId))
                    {
                        DataHelper.AddConvertFailedObject(long.Parse(id));
                        continue;
                    }
                    //记录转换日志信息
                    XmlOperationUtils.AddXmlNodeRecord(ref xmlDoc, wallsNode.Name, wallNode, false);

                    DataHelper.AddConvertSucceededObject(wallId, long.Parse(id));
                }
            }
            catch(Exception e)
            {
                // An exception stops the whole loop, so the remaining nodes are neither created
                // nor reported. The error is shown with the source id in Source.
                e.Source = id;
                if (null != id)
                    DataHelper.AddConvertFailedObject(long.Parse(id));
                
                Utility.ShowError(e);
            }
            finally
            {
                Utility.DecreaseIndent();
                if (null != trans)
                {
                    if (!trans.HasEnded())
                    { 
                        // Commit runs even after a caught exception, so walls converted up to that
                        // point stay in the document.
                        trans.Commit();
                    }
                }
                GC.Collect();
            }

            // true is returned after the loop whether or not walls failed or an exception was
            // caught; per-wall results live in DataHelper.
            return true;
        }

        /**************************************************************
         * 提取墙体XML文件中的每一段转换为REVIT中墙体；
         * 并将GBMP墙体ID和Revit的墙体ID进行关联
         * wallNode                节点
         * wallId                  返回的Revit模型构件元素ID
         **************************************************************/
        public bool CreateOneWall(XmlNode wallNode, Dictionary<String, ElementId> dictWallType, out ElementId wallId)
        {
            // wallId stays invalid on every false return, and AddConvertSucceededObject ignores an
            // invalid id.
            wallId = ElementId.InvalidElementId;

            if (null == wallNode.Attributes["start"] ||
                null == wallNode.Attributes["end"])
            {
                // A wall lacking start or end is imported as geometry at the origin and reported
                // as incomplete in the statistics. It still returns true, so Create also records
                // it as converted.
                wallId = ImportDwg.Import(
                        m_rvtDoc,
                        wallNode,
                        Utility.GetFamilyXmlDir(wallNode.OwnerDocument),
                        new XYZ(0, 0, 0),
                        ImportPlacement.Origin);

                ReportStatisticsInfomation info = Utility.GenerateStatisticsInfo(m_rvtDoc, wallNode, VALMEVIO_TR("墙"), VALMEVIO_TR("墙实例参数不完整"));
                DataHelper.GetInstance().AddGeoExchangeElement(wallId, ref info);
                return true;
            }

            // id, start, end, levelId and type are read through .Value and throw when absent. mid,
            // the offsets, thickness and topLevelId are optional.
            string id = wallNode.Attributes["id"].Value;            // 墙体ID
            string start = wallNode.Attributes["start"].Value;      // 墙体开始位置
            string end = wallNode.Attributes["end"].Value;          // 墙体结束位置
            XmlAttribute mid = wallNode.Attributes["mid"];          // 墙体弧线中点位置
            string levelId = wallNode.Attributes["levelId"].Value;  // 墙体的标高
            XmlAttribute startOffSet = wallNode.Attributes["startOffSet"];
            XmlAttribute endOffSet = wallNode.Attributes["endOffSet"];
            string type = wallNode.Attributes["type"].Value;
            string thickness = null == wallNode.Attributes["thickness"] ? null : wallNode.Attributes["thickness"].Value;
            XmlAttribute topLevelId = wallNode.Attributes["topLevelId"];

            XYZ p1 = Utility.String2Point(start); 
            XYZ p2 = Utility.String2Point(end); 
            // Length is tested on the raw source points before unit conversion. For example, start
            // and end 1.5 apart give a distance of 2 or less, so the wall is logged and rejected.
            if (p1.DistanceTo(p2) <= 2)
            {
                String sFailReason = String.Format(VALMEVIO_TR("id = {0} 墙的长度太短，无法创建."), id);
                Utility.WriteToLog(sFailReason);
                
                return false;
            }

            Curve curve = null;

            long lvlId = long.Parse(levelId);
            double thick = null == thickness ? 0 : double.Parse(thickness, CultureInfo.InvariantCulture);
            
            // Without mid a straight line is drawn. With mid, an arc runs through start, end and
            // that point, all converted with mmToFeet.
            if (null == mid)
            {
                curve = Line.CreateBound(Utility.mmToFeet(p1), Utility.mmToFeet(p2));
            }
            else
            {
                curve = Arc.Create(Utility.mmToFeet(p1), Utility.mmToFeet(p2), Utility.mmToFeet(Utility.String2Point(mid.Value)));
            }

            // The base level must already be in DataHelper.LevelId, or the lookup throws and
            // aborts Create's loop. The wall is created as structural.
            Wall wall = Wall.Create(m_rvtDoc, curve, DataHelper.GetInstance().LevelId[lvlId], true);
            if (null == wall)
            {
                return false;
            }
            wallId = wall.Id;
            SetWallTopAssociatedLevelOrHeight(wallNode, wall);

            if (null != startOffSet)
            {
                Utility.SetParameter(wall.Parameters, BuiltInParameter.WALL_BASE_OFFSET, Utility.mmToFeet(double.Parse(startOffSet.Value, CultureInfo.InvariantCulture)));
            }

            // The top offset is written only when a top level was given. Without one,
            // SetWallTopAssociatedLevelOrHeight sets the height from the height attribute instead.
            if (null != endOffSet && null != topLevelId)
            {
                Utility.SetParameter(wall.Parameters, BuiltInParameter.WALL_TOP_OFFSET, Utility.mmToFeet(double.Parse(endOffSet.Value, CultureInfo.InvariantCulture)));
            }

            if (dictWallType.ContainsKey(type))
            {
                // The id comes from ConvertWallType, so it names a wall type created in the same
                // transaction.
                WallType wallType = m_rvtDoc.GetElement(dictWallType[type]) as WallType;
                wall.WallType = wallType;
            }

            Utility.SetWallParameter(wall, wallNode);

            // After the type and the other parameters are set, the location line is set to the
            // wall centerline.
            Utility.SetParameter(wall.Parameters, BuiltInParameter.WALL_KEY_REF_PARAM, (int)WallLocationLine.WallCenterline);
            // Only walls built from start and end enter WallId, so GetWall cannot find
            // geometry-imported walls as hosts. Dictionary.Add throws if the same source id comes
            // twice.
            DataHelper.GetInstance().WallId.Add(long.Parse(id), wall.Id);
            return true;
        }

        //外部接口以供获取节点对应的Wall
        public static Wall GetWall(Document rvtDoc, XmlNode xmlNode)
        {
            // hostId must be present or .Value throws. null is returned when no wall was recorded
            // for that id or when the element is not a Wall.
            string hostId = xmlNode.Attributes["hostId"].Value;
            long lHostId = long.Parse(hostId);
            if (!DataHelper.GetInstance().WallId.ContainsKey(lHostId)) return null; 
            Wall wall = rvtDoc.GetElement(DataHelper.GetInstance().WallId[lHostId]) as Wall;
            return wall;
        }

        /// <summary>
        /// Creates one Revit wall type per distinct source type name, its layers scaled so that
        /// their total is that name's thickness; the first thickness seen for a name wins.
        /// </summary>
        private void ConvertWallType(XmlNode wallsNode, ref Dictionary<String, ElementId> dictWallType)
        {
            //1.获得所有墙的Type和Thickness的对应关系
            Dictionary<string, double> dictWallTypeAndThickness = new Dictionary<string, double>();
            // Walls without a thickness are left out, so their type name gets no converted type
            // unless another wall with the same name has a thickness.
            foreach (XmlNode wallNode in wallsNode.SelectNodes("Wall"))
            {
                if (BuiltInCategories.BIC_WALL != new Guid(wallNode.Attributes["guid"].Value))
                    continue;
                if (null == wallNode.Attributes["thickness"])
                {
                    continue;
                }
                string type = wallNode.Attributes["type"].Value;
                string thickness = wallNode.Attributes["thickness"].Value;
                if (dictWallTypeAndThickness.ContainsKey(type))
                    continue;
                dictWallTypeAndThickness.Add(type, double.Parse(thickness, CultureInfo.InvariantCulture));
            }
            //2.拷贝一份模板的类型出来改
            ElementId wallTypeTempId = ElementId.InvalidElementId;
            List<String> liTypeName = new List<string>();
            // liTypeName collects the names of all existing wall types for the name-clash test
            // below.
            IList<Element> lsWallType = Utility.FindElement(m_rvtDoc, typeof(WallType));
            foreach (Element e in lsWallType)
            {
                WallType type = e as WallType;
                if (null == type) continue;

                // The first basic wall type found is the fallback template; any of the listed unique ids
                // replaces it, the last match in enumeration order winning.
                if (ElementId.InvalidElementId == wallTypeTempId && WallKind.Basic == type.Kind)
                {
                    wallTypeTempId = type.Id;

                }
                if (type.UniqueId == "e3e052f9-0156-11d5-9301-0000863f27ad-0000018e"
                    || type.UniqueId == "ee71501f-414e-43ab-b4cc-e2da34df8ec2-000006cc"
                    || type.UniqueId == "3bddb87d-bc91-4993-96f3-0604d60cb39b-00000414"
                    || type.UniqueId == "ef67736a-e509-4b3e-b364-e0a9cee0cbde-000005d6")
                {
                    wallTypeTempId = type.Id;
                }
                liTypeName.Add(type.Name);
            }
            // With no template the map stays empty, and every wall keeps the type Wall.Create gave
            // it.
            if (ElementId.InvalidElementId == wallTypeTempId)
                return;

            WallType wallTypeTemp = m_rvtDoc.GetElement(wallTypeTempId) as WallType;
            foreach (KeyValuePair<String, double> wallTypeAndThickness in dictWallTypeAndThickness)
            {
                WallType newWallType = null;
                //已经存在，名称冲突
                if (liTypeName.Contains(wallTypeAndThickness.Key))
                {
                    // On a name clash the copy first gets a temporary name from the key plus the
                    // template's UniqueId. It is then renamed to the key plus its new element id;
                    // for example, key W200 with id 123456 becomes W200123456.
                    newWallType = wallTypeTemp.Duplicate(wallTypeAndThickness.Key + wallTypeTemp.UniqueId) as WallType;
                    newWallType.Name = wallTypeAndThickness.Key + newWallType.Id.ToString();
                }
                else
                {
                    newWallType = wallTypeTemp.Duplicate(wallTypeAndThickness.Key) as WallType;
                }
                CompoundStructure cs = newWallType.GetCompoundStructure();
                // Layers are scaled in proportion, so the total matches the source thickness.
                Utility.ScaleLayerWidths(cs, Utility.mmToFeet(wallTypeAndThickness.Value));
                newWallType.SetCompoundStructure(cs);
                // Keys come from a dictionary and are distinct, so Add only meets a duplicate if
                // dictWallType arrives non-empty.
                dictWallType.Add(wallTypeAndThickness.Key, newWallType.Id);
            }
        }
        /// <summary>
        /// 设置Revit墙的顶部约束标高，无顶部标高时设置墙高度。
        /// </summary>
        private void SetWallTopAssociatedLevelOrHeight(XmlNode wallNode, Wall wall)
        {
            XmlAttribute topLevelId = wallNode.Attributes["topLevelId"];
            if (null == topLevelId)
            {
                // Without topLevelId the height attribute is required. Its value is converted and
                // written as the wall's unconnected height.
                string height = wallNode.Attributes["height"].Value;
                Utility.SetParameter(wall.Parameters, BuiltInParameter.WALL_USER_HEIGHT_PARAM, Utility.mmToFeet(double.Parse(height, CultureInfo.InvariantCulture)));
            }
            else
            {
                //如果Revit没有该标高数据，不作转换。
                long lTopLevelId = long.Parse(topLevelId.Value);
                // An unknown top level id sets nothing, so the wall's top stays as Wall.Create
                // left it.
                if (DataHelper.GetInstance().LevelId.ContainsKey(lTopLevelId))
                {
                    Utility.SetParameter(wall.Parameters, BuiltInParameter.WALL_HEIGHT_TYPE, DataHelper.GetInstance().LevelId[lTopLevelId]);
                }
            }
        }

        //得到字符串的翻译结果
        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
