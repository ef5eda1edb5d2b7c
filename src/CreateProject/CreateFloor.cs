/*
 * Creates project floors from Floor nodes under InterOpToRevit/Floors in the conversion XML.
 * Create first has ConvertFloorType make one floor type per distinct fname, duplicated from an
 * existing type with its layers scaled to the node's thickness. CreateOneFloor then builds a floor
 * for each Profile child on the node's level, or imports DWG geometry when the node has no
 * thickness. All of this runs in a single transaction committed in finally. Results go to
 * DataHelper and the log document.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;
using InterOpVALMEVIO.CreateFamily;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreateFloor
    {
        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        private XmlDocument m_xmlDoc = null;//BmcForm组件运行后产生的XML,BmInterOpRevit通过此文档读取构件.
        private Document m_rvtDoc = null;//Revit中打开的文档

        public CreateFloor(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// Returns false when there is no Floors node or it has no Floor children; otherwise
        /// returns true, even after a caught exception.
        /// </summary>
        public bool Create()
        {
            if (null == m_rvtDoc || null == m_xmlDoc)
            {
                return false;
            }
            Transaction trans = null;
            try
            {
                Utility.IncreaseIndent();
                XmlNode floorsNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Floors");
                if (null == floorsNode)
                {
                    return false;
                }
                XmlNodeList floors = floorsNode.SelectNodes("Floor");
                if (0 == floors.Count)
                {
                    return false;
                }

                // In geometry-only mode the whole Floors node is imported as DWG and no floor
                // types or floors are built.
                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)//若仅转换几何信息
                {
                    InterOpVALMEVIO.ImportDwg.Import(m_rvtDoc, floorsNode, "Floor");
                    return true;
                }

                InterOpVALMEVIO.Dlg.ProgressForm progressForm = InterOpVALMEVIO.Dlg.ProgressForm.GetProgressFormInstance(null);
                Dictionary<string, ElementId> dictFloorType = new Dictionary<string, ElementId>();

                XmlDocument xmlLogDoc = LogHelper.GetInstance().XmlLogDoc;
                // One transaction covers type creation and every floor; finally commits it even
                // after an exception, so floors made before the error are kept.
                trans = new Transaction(m_rvtDoc, "Convert_Create_Floor");
                trans.Start();

                // Types must exist before the loop, since CreateOneFloor looks them up by fname.
                ConvertFloorType(floorsNode, ref dictFloorType);

                foreach (XmlNode floorNode in floors)
                {
                    if (null != progressForm)
                    {
                        progressForm.IncrementCategory();
                        progressForm.IncrementTotal();
                    }

                    // Only nodes whose guid equals BIC_FLOOR are built; a guid value that is not a
                    // valid Guid string throws and ends the loop through the catch.
                    if (new Guid(floorNode.Attributes["guid"].Value) != BuiltInCategories.BIC_FLOOR)
                    {
                        continue;
                    }

                    ElementId floorId;
                    if (false == CreateOneFloor(floorNode, dictFloorType, out floorId))
                    {
                        // Failures are recorded by the source id attribute, which must parse as a
                        // long.
                        DataHelper.AddConvertFailedObject(long.Parse(floorNode.Attributes["id"].Value));//记录创建失败的floor
                    }
                    else
                    {
                        XmlOperationUtils.AddXmlNodeRecord(ref xmlLogDoc, floorsNode.Name, floorNode, false);//记录创建成功的floor
                        DataHelper.AddConvertSucceededObject(floorId, long.Parse(floorNode.Attributes["id"].Value));
                    }
                }
            }
            catch (System.Exception ex)
            {
                Utility.ShowError(ex);
            }
            finally
            {
                Utility.DecreaseIndent();
                if (null != trans)
                {
                    if (false == trans.HasEnded())
                    {
                        trans.Commit();
                    }
                }
                System.GC.Collect();//可选GC（垃圾回收）函数.
            }

            return true;
        }

        /// <summary>
        /// floorId stays InvalidElementId unless a DWG import or a floor sets it.
        /// </summary>
        private bool CreateOneFloor(XmlNode floorNode, Dictionary<string, ElementId> dictFloorType, out ElementId floorId)//Xml格式转Revit
        {
            floorId = ElementId.InvalidElementId;

            string elementId = floorNode.Attributes["id"].Value;
            XmlAttribute xmlAttr = floorNode.Attributes["thickness"];
            if (null == xmlAttr)//如果板属性里没有厚度,则转二进制文件到Revit
            {
                // Without thickness the node's body is imported from the family XML folder at the
                // origin, and true is returned whatever id the import gives.
                floorId = InterOpVALMEVIO.ImportDwg.Import(m_rvtDoc, floorNode,
                    Utility.GetFamilyXmlDir(floorNode.OwnerDocument),
                    new XYZ(0, 0, 0), ImportPlacement.Origin);
                ReportStatisticsInfomation statisticsInfo = Utility.GenerateStatisticsInfo(m_rvtDoc, floorNode, VALMEVIO_TR("板"), VALMEVIO_TR("按形体转换族实例"));
                DataHelper.GetInstance().AddGeoExchangeElement(floorId, ref statisticsInfo);
                return true;
            }
            string levelId = floorNode.Attributes["levelId"].Value;
            string fName = floorNode.Attributes["fname"].Value;
            XmlAttribute attrStartOffSet = floorNode.Attributes["startOffSet"];

            long curLevelId = long.Parse(levelId);
            // Both lookups throw if the key is missing; fname is present whenever ConvertFloorType
            // found a template type, since it adds every BIC_FLOOR fname that has a thickness.
            Autodesk.Revit.DB.Level lev = m_rvtDoc.GetElement(DataHelper.GetInstance().LevelId[curLevelId]) as Level;
            Autodesk.Revit.DB.FloorType floorType = m_rvtDoc.GetElement(dictFloorType[fName]) as Autodesk.Revit.DB.FloorType;

            // Each Profile child becomes its own floor, and floorId ends up holding the last one;
            // a bad profile returns false, while floors already made remain.
            foreach (XmlNode profileNode in floorNode.SelectNodes("Profile"))
            {
                List<CurveGeometry> listCurveInfo = new List<CurveGeometry>();
                Autodesk.Revit.DB.CurveArray sketech = m_rvtApp.Create.NewCurveArray();
                // Only the first child of each Profile node is read as the outline.
                if (false == InterOpVALMEVIO.CreateFamily.CreateProfileCurve.ConvertProfileCurve(profileNode.FirstChild,
                    CurveType.FloorProfileCurve, ref sketech, ref listCurveInfo))
                {
                    return false;
                }

                Autodesk.Revit.DB.Floor floor = m_rvtDoc.Create.NewFloor(sketech, floorType, lev, false);
                floorId = floor.Id;

                //修改起始计算偏距，默认为InterOpFromVALMEVIO.ini里设置的FloorsXYZ坐标系中的z方向-floor.FloorType.DefaultThickness
                if (null != attrStartOffSet)
                {
                    // startOffSet is read in millimetres with the invariant culture, converted to
                    // feet and stored as the height above the level; without it the offset is 0.
                    Utility.SetParameter(floor.Parameters, BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, Utility.mmToFeet(Double.Parse(attrStartOffSet.Value, CultureInfo.InvariantCulture)));
                }
                else
                {
                    Utility.SetParameter(floor.Parameters, BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, 0d);
                }

                //选择换底面 = “楼板的底部”
                Utility.SetParameter(floor.Parameters, BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL, 1);
                //坡度箭头 = "无"
                Utility.SetParameter(floor.Parameters, BuiltInParameter.ROOF_SLOPE_ARROW_SHOW, 0);
            }

            return true;
        }

        private void ConvertFloorType(XmlNode floorsNode, ref Dictionary<string, ElementId> dictFloorType)
        {
            #region ----Xml读取数据----
            // The first thickness seen per fname wins; later nodes with the same fname are
            // ignored, e.g. two "Slab" nodes at 120 and 150 give one type at 120 mm.
            Dictionary<string, double> dictfName_thickness = new Dictionary<string, double>();
            foreach (XmlNode floorNode in floorsNode.SelectNodes("Floor"))
            {
                if (new Guid(floorNode.Attributes["guid"].Value) != BuiltInCategories.BIC_FLOOR)
                {
                    continue;
                }

                string fName = floorNode.Attributes["fname"].Value;
                XmlAttribute xmlAttr = floorNode.Attributes["thickness"];
                if (null == xmlAttr)//如果板属性里没有厚度,则转二进制文件到Revit
                {
                    string sLog = string.Format(VALMEVIO_TR("Error: 楼板'{0}'不正确, 此楼板不能正确转换."), fName);
                    Utility.WriteToLog(sLog);
                    continue;
                }
                string sThickness = xmlAttr.Value;

                if (true == dictfName_thickness.ContainsKey(fName))//假定相同族名称的厚度都是一样的.
                {
                    continue;
                }
                dictfName_thickness.Add(fName, Double.Parse(sThickness, CultureInfo.InvariantCulture));
            }
            #endregion

            #region ----获取模型几何楼板族类型的模板类型----
            ElementId idFloorTypeTemplate = ElementId.InvalidElementId;
            List<string> tempName = new List<string>();
            // The first floor type found is the fallback template; tempName collects every
            // existing type name for the clash check below.
            IList<Element> eleFloorTypes = Utility.FindElement(m_rvtDoc, typeof(FloorType));
            foreach (Element ele in eleFloorTypes)
            {
                FloorType floorType = ele as Autodesk.Revit.DB.FloorType;
                if (null == floorType) continue;
                if (idFloorTypeTemplate == ElementId.InvalidElementId)
                {
                    idFloorTypeTemplate = floorType.Id;
                }
                // A type with this exact UniqueId is preferred over the first one found.
                if (floorType.UniqueId == "e3e052f9-0156-11d5-9301-0000863f27ad-00000153")//MoldingTypeLofted
                {
                    idFloorTypeTemplate = floorType.Id;
                }
                tempName.Add(floorType.Name);
            }

            // Without any floor type no new types are made, and the later lookups in
            // CreateOneFloor then fail.
            if (ElementId.InvalidElementId == idFloorTypeTemplate)//无基本楼板族类型,添加
            {
                return;//不存在此区域族类型,认为是模板有问题. 
            }
            #endregion

            #region ---- 生成面积区域族类型----
            FloorType floorTypeTemplate = m_rvtDoc.GetElement(idFloorTypeTemplate) as FloorType;
            foreach (KeyValuePair<string, double> pair in dictfName_thickness)
            {
                FloorType floorType = null;
                // When the name is taken, the duplicate gets a temporary name and is renamed to
                // fname plus its new id, e.g. "Slab" and id 12345 give "Slab12345"; the map still
                // stores it under "Slab".
                if (tempName.Contains(pair.Key))
                {
                    floorType = floorTypeTemplate.Duplicate(pair.Key + floorTypeTemplate.UniqueId) as Autodesk.Revit.DB.FloorType;
                    floorType.Name = pair.Key + floorType.Id.ToString();
                }
                else
                {
                    floorType = floorTypeTemplate.Duplicate(pair.Key) as Autodesk.Revit.DB.FloorType;
                }
                CompoundStructure structure = floorType.GetCompoundStructure();
                // Each layer is scaled in proportion, so the total equals the source thickness;
                // for example, 2 equal layers at 120 mm total give 60 mm each.
                Utility.ScaleLayerWidths(structure, Utility.mmToFeet(pair.Value));
                floorType.SetCompoundStructure(structure);

                dictFloorType.Add(pair.Key, floorType.Id);//记录FloorType名称及Id
            }
            #endregion
        }
        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
