/*
 * Builds Revit families from per-family XML files in a shared folder and loads them into the open
 * project. It also places single family instances whose body is a DWG file stored beside a family
 * XML. Create walks each XML file, skips categories it excludes, builds a family document from a
 * category template, converts its geometry, loads it, renames it and may switch its structural
 * material to concrete. CreateFromBmkFamilyInstanceDwgBodyWithXmlNodes hands each matching child
 * node to CreateFromBmkFamilyInstanceDwgBodyWithXmlNode. That method gets a symbol from
 * CreateFromBmkFamilyInstanceDwgBody, which uses the default template plus the DWG import, and
 * places one instance on the node's level. Type names held in the shared DataHelper singleton are
 * moved under each family's name before that family is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using InterOpVALMEVIO.CreateFamily;
using System.IO;
using Autodesk.Revit.UI;
using InterOpVALMEVIO.Dlg;

namespace InterOpVALMEVIO.CreateProject
{
    /// <summary>
    /// 创建族
    /// </summary>
    public class CreateFamily
    {
        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        /// <summary>
        /// Supplies the shared folder through Utility.GetFamilyXmlDir; while it is null, Create
        /// returns false and CreateFromBmkFamilyInstanceDwgBody returns null.
        /// </summary>
        private XmlDocument m_xmlDoc = null;//BmcForm组件运行后产生的XML,BmInterOpRevit通过此文档读取构件.
        private Document m_rvtDoc = null;//Revit中打开的文档

        /// <summary>
        /// Taken from the shared progress form in the constructor; it may be null, and each use
        /// checks it, so conversion also runs with no progress window.
        /// </summary>
        private InterOpVALMEVIO.Dlg.ProgressForm m_ProgressForm = null;

        public CreateFamily(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
            m_ProgressForm = InterOpVALMEVIO.Dlg.ProgressForm.GetProgressFormInstance(null);
        }

        /// <summary>
        /// 按照节点集合生成族实例
        /// </summary>
        /// <returns></returns>
        public bool CreateFromBmkFamilyInstanceDwgBodyWithXmlNodes(XmlNode insNodes, string sChildNodeName,
                                                                string sCategory)
        {
            if (m_ProgressForm != null)
            {
                // The category total is the number of child nodes named sChildNodeName, and the
                // loop below steps the bar once per node, so it ends at that total.
                m_ProgressForm.SetUIInfo4Category(string.Format(VALMEVIO_TR("转换'{0}'形体."), sChildNodeName), insNodes.SelectNodes(sChildNodeName).Count);
            }

            // A failed node does not stop the loop; the result is false if any node failed, and
            // true when there are no matching nodes at all.
            bool bSucceed = true;

            foreach (XmlNode oneNode in insNodes.SelectNodes(sChildNodeName))
            {
                if (m_ProgressForm != null)
                {
                    m_ProgressForm.IncrementCategory();
                    m_ProgressForm.IncrementTotal();
                }

                if (false == CreateFromBmkFamilyInstanceDwgBodyWithXmlNode(oneNode, sCategory))
                {
                    bSucceed = false;
                }
            }

            return bSucceed;
        }

        /// <summary>
        /// 按照节点生成族实例
        /// </summary>
        /// <returns></returns>
        public bool CreateFromBmkFamilyInstanceDwgBodyWithXmlNode(XmlNode oneNode, string sCategory = null)
        {
            // The node must carry id, fname and type attributes; a missing one makes the indexer
            // return null and .Value throw, and id must also parse as a long further down.
            string sDwgId = oneNode.Attributes["id"].Value;
            string sFName = oneNode.Attributes["fname"].Value;
            string sType = oneNode.Attributes["type"].Value;

            // Builds and loads the family in its own steps and gives null on any failure, in which
            // case nothing is placed and false is returned.
            Autodesk.Revit.DB.FamilySymbol familySymbol = this.CreateFromBmkFamilyInstanceDwgBody(sFName, sType, sDwgId);
            if (null == familySymbol)
            {
                return false;
            }

            Transaction tran = null;
            // A transaction is opened only when the document is not already inside one, so this
            // works both on its own and within a caller's transaction, which then owns the commit.
            if (false == m_rvtDoc.IsModifiable)
            {
                tran = new Transaction(m_rvtDoc, "CreateFromBmkFamilyInstanceDwgBody");
                tran.Start();
            }

            Level level = CreateLevel.GetLevel(m_rvtDoc, oneNode);
            // Revit requires a symbol to be active before an instance of it can be created.
            familySymbol.Activate();
            // The insertion point's z is the negated level elevation; for a level at elevation 10
            // ft the point is (0, 0, -10) while the instance stays hosted on that level.
            FamilyInstance famIns = m_rvtDoc.Create.NewFamilyInstance(new XYZ(0, 0, (-1) * level.Elevation),
                familySymbol, level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
            if (null != tran)
            {
                tran.Commit();
            }

            // Statistics are gathered after the commit, for the new instance, and stored in
            // DataHelper's geometry exchange list.
            ReportStatisticsInfomation statisticsInfo = Utility.GenerateStatisticsInfo(m_rvtDoc, oneNode, sCategory, VALMEVIO_TR("按形体转换族实例"));
            DataHelper.GetInstance().AddGeoExchangeElement(famIns.Id, ref statisticsInfo);

            // Links the new Revit element to the source id from the node's id attribute.
            DataHelper.AddConvertSucceededObject(famIns.Id, long.Parse(sDwgId));

            return true;
        }

        /// <summary>
        /// 按照二进制dwg文件的形体创建族实例
        /// </summary>
        /// <param name="sBmkFamilyName">族名(含idname)</param>
        /// <param name="sTypeName">族类型</param>
        /// <param name="sDwgId">dwg文件的id，在共享路径下的文件名，不带后缀名</param>
        public Autodesk.Revit.DB.FamilySymbol CreateFromBmkFamilyInstanceDwgBody(string sBmkFamilyName, string sTypeName,
            string sDwgId)
        {
            // Null is the result of every early exit and of any exception caught below.
            Autodesk.Revit.DB.FamilySymbol familySymbol = null;
            if (null == m_rvtDoc || null == m_xmlDoc || string.IsNullOrEmpty(sBmkFamilyName)
                || string.IsNullOrEmpty(sTypeName) || string.IsNullOrEmpty(sDwgId))
            {
                return familySymbol;
            }
            string sSharedPath = Utility.GetFamilyXmlDir(m_xmlDoc);//共享文件夹
            if (string.IsNullOrEmpty(sSharedPath))
            {
                return familySymbol;
            }
            // Both inputs must sit in the shared folder: <family name>.xml and <dwg id>.dwg.
            string sXmlPath = System.IO.Path.Combine(sSharedPath, sBmkFamilyName + ".xml");
            string sDwgPath = System.IO.Path.Combine(sSharedPath, sDwgId + ".dwg");

            Document famDoc = null;
            try
            {
                // Paired with DecreaseIndent in finally, so each exit, including the early
                // returns, restores the log indentation.
                Utility.IncreaseIndent();
                if (!File.Exists(sXmlPath))
                {
                    string sLog = string.Format(VALMEVIO_TR("Error: '{0}'族信息文件不存在。"), sBmkFamilyName);
                    Utility.WriteToLog(sLog);
                    return familySymbol;
                }
                if (!File.Exists(sDwgPath))
                {
                    string sLog = string.Format(VALMEVIO_TR("Error: '{0}'族实例dwg信息未生成。"), sDwgPath);
                    Utility.WriteToLog(sLog);
                    return familySymbol;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(sXmlPath);
                // The category is read from the family XML; here it only decides the concrete
                // material step, because the template is the default one rather than one per
                // category.
                string sCategory = Utility.GetBuiltInCategory(xmlDoc);
                if (string.IsNullOrEmpty(sCategory))
                {
                    string sLog = string.Format(VALMEVIO_TR("Error: 族文件'{0}'的类别为空。"), sBmkFamilyName);
                    Utility.WriteToLog(sLog);
                    return familySymbol;
                }
                string sTemplateFileName = ConvertConfig.GetDefaultTemplateFileName(m_rvtApp);
                if (string.IsNullOrEmpty(sTemplateFileName))
                {
                    string sLog = string.Format(VALMEVIO_TR("Error: 族'{0}'的找不到对应的模板。"), sBmkFamilyName);
                    Utility.WriteToLog(sLog);
                    return familySymbol;
                }
                // Family name plus DWG id keeps bodies from different DWG files apart, e.g. "Beam"
                // with id "1024" gives "Beam_1024"; Utility.SetFamilyNewName takes it by ref and
                // may replace it before use.
                string sReviseFamilyName = sBmkFamilyName.Trim() + "_" + sDwgId.Trim();
                Utility.SetFamilyNewName(m_rvtDoc, ref sReviseFamilyName);
                Utility.WriteToLog(VALMEVIO_TR("转换族实例: ") + sReviseFamilyName);
                // A missing template file shows a dialog and ends with null; no family document
                // exists yet, so finally has nothing to close.
                if (false == File.Exists(sTemplateFileName))
                {
                    InterOpVALMEVIO.Dlg.TemplateFileCheckForm checkForm = new InterOpVALMEVIO.Dlg.TemplateFileCheckForm();
                    checkForm.ShowDialog();
                    return null;
                }
                famDoc = m_rvtApp.NewFamilyDocument(sTemplateFileName);

                //当转换族实例dwg形体确认保持尺寸信息不变的情况下是否要设置模型类别
                if (false == ConvertConfig.GetInstance().FromVALMEVIO.HoldDimension)//不保持尺寸信息不变
                {
                    Utility.SetFamilyCategory(famDoc, xmlDoc);
                }

                InterOpFromVALMEVIOFamily InterOpRevit = new InterOpFromVALMEVIOFamily();
                // On failure the family document stays open here and is closed by the finally
                // block.
                if (false == InterOpRevit.ConvertFromVALMEVIO4Geometry(m_rvtApp, famDoc, xmlDoc, sTypeName))//将GBMP文件的几何数据转换为Revit族的几何信息,同时根据InterOpFromVALMEVIO.ini里的数据配置适当的参数. 
                {
                    string sLog = string.Format(VALMEVIO_TR("Error: '{0}'族实例转换失败。"), sReviseFamilyName);
                    Utility.WriteToLog(sLog);
                    return familySymbol;
                }

                //导入dwg文件
                Autodesk.Revit.DB.ElementId eleId = Autodesk.Revit.DB.ElementId.InvalidElementId;
                // The DWG body is imported at the origin into the family document; the project
                // document is passed along as well.
                eleId = ImportDwg.ImportDwgIntoDoc(famDoc, sDwgPath, new XYZ(0, 0, 0),
                    Autodesk.Revit.DB.ImportPlacement.Origin, m_rvtDoc);
                if (Autodesk.Revit.DB.ElementId.InvalidElementId == eleId)
                {
                    string sLog = string.Format(VALMEVIO_TR("Error: '{0}'导入几何形体失败。"), sReviseFamilyName);
                    Utility.WriteToLog(sLog);
                    return familySymbol;
                }

                //添加类型名称到文件名
                AddTypeName(sReviseFamilyName);

                Autodesk.Revit.DB.Family revitFamily = famDoc.LoadFamily(m_rvtDoc, UIDocument.GetRevitUIFamilyLoadOptions());
                // The document is closed without saving and set to null so the finally block does
                // not close it a second time.
                famDoc.Close(false);
                famDoc = null;
                System.GC.Collect();

                // The renamed family and its material are changed in the project, which needs its
                // own transaction there.
                using (Transaction trans = new Transaction(m_rvtDoc, "Modify Family Name"))
                {
                    trans.Start();
                    revitFamily.Name = sReviseFamilyName;//最后修改族名称
                    ChangeMaterialType(ref revitFamily, sCategory);
                    trans.Commit();
                }

                // The result is the loaded family's type whose name matches sTypeName.
                familySymbol = Utility.GetSymbolFromFamilyByTypeName(revitFamily, sTypeName);//获取族类型
            }
            catch (System.Exception ex)
            {
                // Errors are shown and swallowed; familySymbol keeps whatever it held, which is
                // null unless the last step succeeded.
                Utility.ShowError(ex);
            }
            finally
            {
                // A family document that was not loaded is closed here; a loaded one is closed above.
                if (null != famDoc)
                    famDoc.Close(false);
                Utility.DecreaseIndent();
            }

            return familySymbol;
        }

        /// <summary>
        /// Returns false only for a null document or XML, or a missing template file; per-file
        /// failures and caught exceptions still give true.
        /// </summary>
        public bool Create()
        {
            if (null == m_rvtDoc || null == m_xmlDoc)
            {
                return false;
            }
            string xmlDirPath = string.Empty;
            try
            {
                Utility.IncreaseIndent();

                xmlDirPath = Utility.GetFamilyXmlDir(m_xmlDoc);
                if (string.IsNullOrEmpty(xmlDirPath))
                {
                    // With no shared folder there are no family files to convert, which counts as
                    // success.
                    return true;
                }

                Transaction trans = null;
                // Only *.xml files directly in the folder are read; subfolders are not searched.
                string[] subfiles = Directory.GetFiles(xmlDirPath, "*.xml");

                if (null != m_ProgressForm)
                {
                    m_ProgressForm.SetUIInfo4Category("转换族", subfiles.Count());
                }

                foreach (string xmlFilePath in subfiles)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(xmlFilePath);

                    if (null != m_ProgressForm)
                    {
                        // Stepped before the skip checks, so skipped files still move the bar
                        // towards the total set above.
                        m_ProgressForm.IncrementCategory();
                    }

                    if (false == CanFamilyConvert(xmlDoc))
                    {
                        continue;
                    }

                    string sCategory = Utility.GetBuiltInCategory(xmlDoc);
                    if (string.IsNullOrEmpty(sCategory))
                    {
                        string sLog = string.Format(VALMEVIO_TR("Error: 文件'{0}'的类别为空。"), Path.GetFileNameWithoutExtension(xmlFilePath));
                        Utility.WriteToLog(sLog);
                        continue;
                    }

                    // Unlike the DWG path, the template here depends on the category; an empty
                    // string means none is configured.
                    string sTemplateFileName = ConvertConfig.GetTemplateFileName(m_rvtApp, sCategory);
                    if (sTemplateFileName.Length == 0)
                    {
                        string sLog = string.Format(VALMEVIO_TR("Error: 文件'{0}'的找不到对应的模板。"), Path.GetFileNameWithoutExtension(xmlFilePath));
                        Utility.WriteToLog(sLog);
                        continue;
                    }
                    // The family is named after its XML file, e.g. "Column_A.xml" gives
                    // "Column_A", unless SetFamilyNewName replaces it.
                    string sFileName = Path.GetFileNameWithoutExtension(xmlFilePath);
                    Utility.SetFamilyNewName(m_rvtDoc, ref sFileName);
                    Utility.WriteToLog(VALMEVIO_TR("转换族: ") + sFileName);
                    if (false == File.Exists(sTemplateFileName))
                    {
                        InterOpVALMEVIO.Dlg.TemplateFileCheckForm checkForm = new InterOpVALMEVIO.Dlg.TemplateFileCheckForm();
                        checkForm.ShowDialog();
                        // A missing template file ends the whole run; files after this one are not
                        // converted.
                        return false;
                    }
                    Document famDoc = m_rvtApp.NewFamilyDocument(sTemplateFileName);

                    //当转换族实例dwg形体确认保持尺寸信息不变的情况下是否要设置模型类别
                    if (false == ConvertConfig.GetInstance().FromVALMEVIO.HoldDimension)//不保持尺寸信息不变
                    {
                        Utility.SetFamilyCategory(famDoc, xmlDoc);
                    }

                    InterOpFromVALMEVIOFamily InterOpRevit = new InterOpFromVALMEVIOFamily();
                    if (false == InterOpRevit.ConvertFromVALMEVIO(m_rvtApp, famDoc, xmlDoc))//将GBMP文件的几何数据转换为Revit族的几何信息,同时根据InterOpFromVALMEVIO.ini里的数据配置适当的参数.  
                    {
                        // The unloaded family document is closed and the next file is tried.
                        famDoc.Close(false);
                        continue;
                    }

                    //添加类型名称到文件名
                    AddTypeName(sFileName);

                    // Recorded only for families whose geometry converted; a failed
                    // ConvertFromVALMEVIO skips the file without logging it.
                    LogHelper.AddFamilyNameRecord(sFileName);//记录族名称对应的族文件路径
                    Autodesk.Revit.DB.Family revitFamily = famDoc.LoadFamily(m_rvtDoc, UIDocument.GetRevitUIFamilyLoadOptions());
                    famDoc.Close(false);

                    // Rename and material change run in a project transaction after the family
                    // document has been loaded and closed.
                    using (trans = new Transaction(m_rvtDoc, "Modify Family Name"))
                    {
                        trans.Start();
                        revitFamily.Name = sFileName;//最后修改族名称
                        ChangeMaterialType(ref revitFamily, sCategory);
                        trans.Commit();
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
            }

            return true;
        }

        /// <summary>
        /// 确立是否默认为现浇混凝土
        /// </summary>
        /// <param name="family"></param>
        private void ChangeMaterialType(ref Autodesk.Revit.DB.Family family, string sCategory)
        {
            // Only families whose source category is in the concrete list are touched.
            if (null != family && IsConcretFamily(sCategory))
            {
                Autodesk.Revit.DB.Parameter para
                  = family.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.STRUCTURAL_MATERIAL_TYPE);
                // A family without STRUCTURAL_MATERIAL_TYPE, such as a generic model, is left as it is.
                if (null != para && para.HasValue)
                {
                    // The parameter is written only when it is not already Concrete.
                    if (Autodesk.Revit.DB.StructuralMaterialType.Concrete != (Autodesk.Revit.DB.StructuralMaterialType)para.AsInteger())
                    {
                        Utility.SetParameter(family.Parameters, BuiltInParameter.STRUCTURAL_MATERIAL_TYPE,
                            (int)StructuralMaterialType.Concrete);
                    }
                }
            }
        }

        /// <summary>
        /// BIC_FLOOR, BIC_ROOF, BIC_STAIR, BICU_NEW_COMBINED_STAIR and BIC_RAILING give false; any
        /// other value, including an empty one, gives true, and Create rejects the empty case
        /// afterwards.
        /// </summary>
        private bool CanFamilyConvert(XmlDocument xmlDoc)
        {
            string sCategory = Utility.GetBuiltInCategory(xmlDoc);
            if ("BIC_FLOOR" == sCategory)
            {
                return false;
            }
            if ("BIC_ROOF" == sCategory
                || "BIC_STAIR" == sCategory
                || "BICU_NEW_COMBINED_STAIR" == sCategory
                || "BIC_RAILING" == sCategory)//这四类由族编辑器导入族，不在此处导入
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// With no pending type names nothing is recorded for this family; Dictionary.Add throws if
        /// sFamilyName is already a key, and the caller's catch then handles it.
        /// </summary>
        private void AddTypeName(string sFamilyName)
        {
            if (InterOpVALMEVIO.CreateFamily.DataHelper.GetInstance().TypeName.Count > 0)
            {
                // A copy is needed because the shared list is cleared right after.
                Dictionary<string, string> oneDict = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> pair in InterOpVALMEVIO.CreateFamily.DataHelper.GetInstance().TypeName)
                {
                    oneDict.Add(pair.Key, pair.Value);
                }
                DataHelper.GetInstance().FamilyTypeName.Add(sFamilyName, oneDict);
                InterOpVALMEVIO.CreateFamily.DataHelper.GetInstance().TypeName.Clear();
            }
        }

        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }

        /// <summary>
        /// Exact, case-sensitive match against the listed source category strings; any other string
        /// gives false.
        /// </summary>
        private bool IsConcretFamily(string sVALMEVIOCategory)
        {
            bool bRes = false;
            switch (sVALMEVIOCategory)
            {
                case "BIC_WALL":
                case "BIC_BEAM":
                case "BIC_STRUCTURE_BEAM":
                case "MJC_CONCRETE_BEAM":

                case "MJC_CONCRETE_STRIP_FOUNDATION":
                case "BICU_STRUCTURE_STRIP_FOUNDATION":

                case "BM_CONCRETE_PILE_FOUNDATION_CAP":
                case "BM_CONCRETE_INDEPENDENT_FOUNDATION":
                case "BICU_SUMP_PIT":

                case "MJC_CONCRETE_MAT_FOUNDATION":
                case "BICU_CONCRETE_INDEPENDENT_FOUNDATION":
                case "BICU_CONCRETE_PILE_FOUNDATION_CAP":

                case "BIC_STAIR":
                case "BICU_NEW_COMBINED_STAIR":
                case "BICU_STAIR_STEP":
                case "BICU_STAIR_PLATFORM":
                case "BICU_NEW_STAIR":

                case "BIC_COLUMN":
                case "MJC_CONCRETE_COLUMN":

                case "BICU_CORNICE":
                case "BIC_ROOF":
                case "BIC_FLOOR":

                case "BIC_POINT_FAMILY":
                case "BIC_LINE_FAMILY":
                    bRes = true;
                    break;
                default:
                    break;
            }

            return bRes;
        }
    }
}
