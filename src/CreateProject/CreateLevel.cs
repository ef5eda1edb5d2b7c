/*
 * Creates or updates Revit levels from the Level entries of the source XML. It keeps the map from
 * XML id to ElementId in DataHelper.LevelId, which GetLevel then serves to the other converters.
 * Create first matches existing levels to XML entries by name. Then, in one transaction, it moves
 * each already-mapped level to its XML height, or builds a new level, names it, registers it, logs
 * it and adds a plan view for it. SetLLevelType assigns a level type from the entry's type
 * attribute, using a cache that GetLevelTypeId fills on first use.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Xml;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.ApplicationServices;
using InterOpVALMEVIO.Dlg;
using Autodesk.Revit.Exceptions;
using InterOpVALMEVIO.CreateProject;

namespace InterOpVALMEVIO.CreateProject
{
    /// <summary>
    /// 创建标高
    /// </summary>
    public class CreateLevel
    {
        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;
        /// <summary>
        /// Cache from level symbol to LevelType id; GetLevelTypeId fills it lazily, and it is kept
        /// for the lifetime of this object.
        /// </summary>
        Dictionary<EnLevelSymbol, ElementId> m_dictLevelType = new Dictionary<EnLevelSymbol, ElementId>();
        public CreateLevel(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }
        /// <summary>
        /// Returns false when the document, the XML, the Levels element or its Level children are
        /// missing; otherwise it returns true, even when an exception was caught and shown.
        /// </summary>
        public bool Create()
        {
            if (m_rvtDoc == null || m_xmlDoc == null)
                return false;
            Transaction tr = null;
            try
            {
                Utility.IncreaseIndent();
                // 获取Levels节点
                XmlNode levelsNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Levels");
                if (levelsNode == null)
                {
                    return false;
                }
                XmlNodeList levelsNodes = levelsNode.SelectNodes("Level");
                if (levelsNodes.Count == 0)
                {
                    return false;
                }
                IList<Element> listElems = Utility.FindElement(m_rvtDoc, typeof(Level));
                // Runs before the transaction, so levels from an earlier conversion are mapped
                // here and then updated in the loop rather than created again.
                FindLevel(levelsNode, listElems);
                XmlDocument logXmlDoc = LogHelper.GetInstance().XmlLogDoc;


                tr = new Transaction(m_rvtDoc, "Convert Level");
                tr.Start();
                Level level = null;
                foreach (XmlNode curNode in levelsNodes)
                {

                    string idString = curNode.Attributes["id"].Value;
                    string strHeight = curNode.Attributes["height"].Value;
                    long id = long.Parse(idString);
                    double elevation = Double.Parse(strHeight, CultureInfo.InvariantCulture);
                    //如果已经存在则修改标高位置
                    if (DataHelper.GetInstance().LevelId.ContainsKey(id))
                    {
                        level = m_rvtDoc.GetElement(DataHelper.GetInstance().LevelId[id]) as Level;
                        // Height is in mm: 3000 becomes about 9.84 feet.
                        level.Elevation = Utility.mmToFeet(elevation);
                        // 修改标高的类型 “类型”属性,根据地上还是地下，设置线式
                        SetLLevelType(curNode, level);
                        continue;
                    }

                    string strName = curNode.Attributes["name"].Value;
                    strName = Utility.ReplaceInvalidCharacter(strName);
                    level = Utility.NewLevel(m_rvtDoc, Utility.mmToFeet(elevation));
                    if (level == null)
                    {
                        continue;
                    }
                    try
                    {
                        // On a rejected name the level id is appended and the set is retried, so
                        // F1 with id 311 becomes F1311.
                        if (level.Name != strName)
                        {
                            level.Name = strName;
                        }
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentException)
                    {
                        strName = strName + level.Id.ToString();
                        level.Name = strName;
                    }
                    // 修改标高的类型 “类型”属性,根据地上还是地下，设置线式
                    SetLLevelType(curNode, level);
                    // Registering the level here lets later entries and GetLevel find it; a
                    // repeated XML id makes Dictionary.Add throw into the catch block.
                    DataHelper.GetInstance().LevelId.Add(id, level.Id);
                    XmlOperationUtils.AddXmlNodeRecord(ref logXmlDoc, levelsNode.Name, curNode, false);

                    #region 创建视图

                    //创建视图,根据视图模板
                    ElementId viewPlanType = ElementId.InvalidElementId;
                    IList<Element> listViewPlanType = Utility.FindElement(m_rvtDoc, typeof(ViewFamilyType));
                    foreach (Element viewFamiType in listViewPlanType)
                    {
                        ViewFamilyType viewFT = viewFamiType as ViewFamilyType;
                        if (viewFT == null) continue;
                        // The first view family type matching this ViewFamily value is used; if
                        // none exists, the level gets no new plan view.
                        if (viewFT.ViewFamily == (ViewFamily)109)
                        {
                            viewPlanType = viewFT.Id;
                            break;
                        }
                    }
                    if (ElementId.InvalidElementId != viewPlanType)
                    {
                        ViewPlan newViewPlan = ViewPlan.Create(m_rvtDoc, viewPlanType, level.Id);
                        // The view takes the level's final name, including any id suffix.
                        newViewPlan.Name = level.Name;
                    }
                    #endregion 创建视图

                }
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }
            finally
            {
                Utility.DecreaseIndent();
                if (tr != null && !tr.HasEnded())
                {
                    tr.Commit();
                }
                System.GC.Collect();
            }
            return true;
        }

        /// <summary>
        /// 获取XmlNode绑定的标高
        /// </summary>
        public static Level GetLevel(Document rvtDoc, XmlNode xmlNode)
        {
            string value = xmlNode.Attributes["levelId"].Value;
            long id = long.Parse(value);
            if (!DataHelper.GetInstance().LevelId.ContainsKey(id))
                return null;
            Level level = rvtDoc.GetElement(DataHelper.GetInstance().LevelId[id]) as Level;
            return level;
        }


        #region 获取上一次转换中创建的结构图元

        /// <summary>
        /// Collects XML id-to-name pairs, then maps each XML id to every existing level that has
        /// the same name. Dictionary.Add throws if the XML repeats an id or if an id is already
        /// present in DataHelper.LevelId.
        /// </summary>
        private void FindLevel(XmlNode levelsNode, IList<Element> listLevel)
        {
            Dictionary<long, string> dictLevelFromXml = new Dictionary<long, string>();
            foreach (XmlNode currentPipeNode in levelsNode.SelectNodes("Level"))
            {
                string height = currentPipeNode.Attributes["height"].Value;
                string strID = currentPipeNode.Attributes["id"].Value;
                string name = currentPipeNode.Attributes["name"].Value;
                dictLevelFromXml.Add(long.Parse(strID), name);
            }
            foreach (Element curLevelElement in listLevel)
            {
                Level curLevel = curLevelElement as Level;
                if (curLevel == null)
                    continue;
                //填充字典变量，存储标高id和对应标高
                foreach (KeyValuePair<long, string> keyValue in dictLevelFromXml)
                {
                    if (keyValue.Value == curLevel.Name)
                    {
                        DataHelper.GetInstance().LevelId.Add(keyValue.Key, curLevel.Id);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 设置结构标高的类型属性,根据楼层类型
        /// </summary>
        private void SetLLevelType(XmlNode levelNode, Level level)
        {

            XmlAttribute attrLayernamePostfixNumber = levelNode.Attributes["type"];
            if (attrLayernamePostfixNumber == null) return;
            EnLevelSymbol enLevelType = (EnLevelSymbol)int.Parse(attrLayernamePostfixNumber.Value);
            ElementId typeId = GetLevelTypeId(enLevelType);
            if (ElementId.InvalidElementId != typeId && level.GetTypeId() != typeId)
            {
                level.ChangeTypeId(typeId);
            }
            Utility.SetParameter(level.Parameters, (BuiltInParameter)(-1007112), 1);

            LevelType levelType = m_rvtDoc.GetElement(level.GetTypeId()) as LevelType;
            if (levelType !=null)
            {
                Utility.SetParameter(levelType.Parameters, (BuiltInParameter)(-1008002), 1);
                Utility.SetParameter(levelType.Parameters, (BuiltInParameter)(-1008001), 1);
            }
        }
        /// <summary>
        /// 根据标高位置得到类型
        /// </summary>
        private ElementId GetLevelTypeId(EnLevelSymbol enLevelType)
        {
            //先将标高类型和ID保存成字典
            if (m_dictLevelType.Count == 0)
            {
                IList<Element> collectorLevelType = Utility.FindElement(m_rvtDoc, typeof(LevelType));
                foreach (Element levelTypeEle in collectorLevelType)
                {
                    LevelType levelType = levelTypeEle as LevelType;
                    if (levelType == null)
                        continue;
                    if (levelType.UniqueId == "e3e052f9-0156-11d5-9301-0000863f27ad-00000131")
                    {
                        //注意：关键位置并不是依靠名称，而是UniqueId
                        m_dictLevelType.Add(EnLevelSymbol.ES_UpperHeader, levelType.Id);
                    }
                    else if (levelType.UniqueId == "6a0830c6-1eeb-4264-bffe-dbe7076d92e4-0002cb59")
                    {
                        m_dictLevelType.Add(EnLevelSymbol.ES_LowerHeader, levelType.Id);
                    }
                }
            }
            ElementId levelTypeId;
            if (m_dictLevelType.TryGetValue(enLevelType, out levelTypeId))
            {
                return levelTypeId;
            }
            return ElementId.InvalidElementId;
        }

    }
}
