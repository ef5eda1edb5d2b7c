/*
 * Exports a Revit family document to an XML description and, for a top-level call, packs it into a
 * zip file. ConvertToVALMEVIO first exports every nested or profile family it needs. Each one goes
 * through a recursive call into its own m_TempDir\Family\{GUID} folder, inside a transaction group
 * that is always rolled back. Then InitXml builds a fresh m_xmlDoc, and a fixed sequence of parser
 * classes reads m_rvtDoc and appends to that same document. The nested folder GUIDs are recorded,
 * and the result is saved either to the given path or into m_TempDir, which is then zipped to
 * m_sSaveFileName. m_bIsFromFamily and m_bIsHoldDimension choose between per-instance and
 * family-by-family nested export and are passed on to several parsers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Forms;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using InterOpVALMEVIO;
using InterOpVALMEVIO.ParseFamily;

using InterOpVALMEVIO.Parse.ExportFamilyWithGeometryParameter;

using System.Runtime.InteropServices;
using System.IO;
using InterOpVALMEVIO.CreateProject;
using InterOpVALMEVIO.Dlg;


namespace InterOpVALMEVIO
{
    public class InterOpToVALMEVIOFamily
    {
        /// <summary>
        /// The XML currently being built. InitXml replaces it on every ConvertToVALMEVIO call,
        /// including recursive calls for nested families, so it always belongs to the most recently
        /// started document.
        /// </summary>
        private XmlDocument m_xmlDoc = null;
        
        /// <summary>
        /// The family document that every parser reads. Like m_xmlDoc, it is overwritten by
        /// recursive calls and then reset by the caller after its nested export finishes.
        /// </summary>
        private Document m_rvtDoc = null;
        /// <summary>
        /// Root folder shared by the whole export tree. Nested families are written under
        /// m_TempDir\Family\{GUID}, and the top-level XML is saved directly here before the folder
        /// is zipped. A caller is expected to set it through CreateSrcXmlTempDir before converting.
        /// </summary>
        private string m_TempDir = string.Empty;
        //是否从GBMP的族转过来的模型,InterOp里默认为TRUE
        private bool m_bIsFromFamily = true;
        //是否修改了固定尺寸标注，固定尺寸标注是由部件维护的
        private bool m_bIsHoldDimension = true;
        //保存文件名
        private string m_sSaveFileName = string.Empty;

        //文件压缩
        [DllImport("Compress.dll", CharSet = CharSet.Unicode, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
        private static extern void ZipFile(String sSrcZipFileName, String sDestZipFileName, String sEntryName);

        /// <summary>
        /// Native zip routine used by SaveFamilyXml: source folder, destination archive and entry
        /// name, passed as Unicode strings.
        /// </summary>
        [DllImport("Compress.dll", CharSet = CharSet.Unicode, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
        private static extern void ZipDirectory(String sSrcZipFileNames, String sDestZipFileName, String sEntryNames);

        public InterOpToVALMEVIOFamily()
        {
        }

        /// <param name="parentFamilyName">保存父系族的族名，用作组合命名时替换字符的作用，当族未修改名字时，组合命名的族名为父族_GUID</param>
        public string ConvertToVALMEVIO(Document rvtDoc, string sXmlFile,
            string parentFamilyName = "")
        {
            // Collects only the GUID folder names, not full paths, of the nested exports made for
            // this document; SetXmlPath writes them into the XML at the end.
            List<string> listRFilePath = new List<string>();
            // Filled only by the per-instance exporter in ConvertFamilyRelatedwithInstance;
            // InitXml turns each entry into a FamilyTypeAlias element.
            List<NonParametricFamilyInfo> listFInfos = new List<NonParametricFamilyInfo>();
            // Nested and profile families are exported first because each one re-enters
            // ConvertToVALMEVIO, which replaces m_rvtDoc and m_xmlDoc. That is why m_rvtDoc and
            // InitXml are set only after this call: it restores this document's state before its
            // own XML is built.
            ConvertNestFamily(rvtDoc, ref listRFilePath, ref listFInfos, parentFamilyName);
            m_rvtDoc = rvtDoc;
            InitXml(rvtDoc, listFInfos, parentFamilyName);

            // Each parser below appends its elements to m_xmlDoc in call order, so reordering
            // these calls changes the order of sections in the output XML.
            ConvertParameter();
            ConvertMaterial();
            ConvertText();
            ConvertSketch();
            ConvertSketchPlane();
            ConvertPath3D();
            ConvertRefPlane();

            ConvertProfileFamily();

            ConvertWall();
            ConvertModelCurve();
            ConvertExtrusion();
            ConvertSweep();
            ConvertRevolution();
            ConvertBlend();
            ConvertSweptBlend();

            ConvertMEPConnector();
            ConvertLevel();

            // Dimensions are left out only in the per-instance mode, that is when the document
            // comes from a family and dimensions are not held. For example, with IsFromFamily true
            // and HoldDimension false the branch is empty; any other combination runs
            // ConvertDimension.
            if (m_bIsFromFamily && !m_bIsHoldDimension)
            {
            }
            else
            {
                //暂时屏蔽族中的标注，有些标注族类型会上升为元素级；还有标注没有引用的问题
                ConvertDimension();
            }

            ConvertOpening();
            ConverGeomCombination();
            ConvertFamilyInstance();

            // Runs after all parsers, so the RefFamilyFileDirs element is appended last under the
            // root.
            SetXmlPath(listRFilePath);

            // An empty path marks the top-level call: the XML goes into m_TempDir and the whole
            // folder is zipped. Nested calls pass a path inside their own GUID folder, and those
            // folders end up inside the same zip because they sit under m_TempDir.
            if (sXmlFile.Length == 0)
            {
                SaveFamilyXml();
                return string.Empty;
            }

            m_xmlDoc.Save(sXmlFile);

            // Both branches return an empty string; results are written to disk, never returned.
            return string.Empty;
        }

        /// <summary>
        /// Sets m_TempDir only while it is still empty, so later calls return the first folder
        /// chosen. A non-empty argument is taken as is, without creating it; otherwise a new {GUID}
        /// folder is created under LocalAppData\AppValmevio, where format "B" gives a brace-wrapped
        /// GUID.
        /// </summary>
        public string CreateSrcXmlTempDir(string sTempDir)
        {
            if ("" == m_TempDir)
            {
                if ("" != sTempDir)
                {
                    m_TempDir = sTempDir;
                }
                else
                {
                    m_TempDir = Path.Combine(System.Environment.GetEnvironmentVariable("LocalAppData"), "AppValmevio");
                    m_TempDir = Path.Combine(m_TempDir, Guid.NewGuid().ToString("B"));
                    if (!Directory.Exists(m_TempDir))
                    {
                        Directory.CreateDirectory(m_TempDir);
                    }
                }

            }

            return m_TempDir;
        }

        public string CreateSrcXmlTempDir()
        {
            // Unlike the overload above, this always replaces m_TempDir with a new {GUID} folder
            // under LocalAppData\AppValmevio.
            m_TempDir = Path.Combine(System.Environment.GetEnvironmentVariable("LocalAppData"), "AppValmevio");
            m_TempDir = Path.Combine(m_TempDir, Guid.NewGuid().ToString("B"));
            if (!Directory.Exists(m_TempDir))
            {
                Directory.CreateDirectory(m_TempDir);
            }

            return m_TempDir;
        }

        #region 赋值变量
        /// <summary>
        /// Takes effect on the next ConvertToVALMEVIO call; it also controls whether the
        /// holdDimension root attribute is written.
        /// </summary>
        public void SetIsFromFamily(bool bIsFromFamily)
        {
            m_bIsFromFamily = bIsFromFamily;
        }

        /// <summary>
        /// Also set by SetIsHoldDimensionOption. It switches nested export mode, the title and
        /// alias data in InitXml, and whether dimensions are parsed.
        /// </summary>
        public void SetIsHoldDimension(bool bIsHoldDimension)
        {
            m_bIsHoldDimension = bIsHoldDimension;
        }

        #endregion

        #region 找出参数化族的实例，提取出族类型属性及嵌套族参数
        /// <summary>
        /// Works in two passes. First, every FamilyInstance's geometry parameters are cached in the
        /// interface kept by the singleton manager for its family Id. Second, each family key in
        /// that manager's map is exported into a fresh GUID folder with the cached data, which may
        /// append entries to listFInfos.
        /// </summary>
        private void ConvertFamilyRelatedwithInstance(Document rvtDoc, ref List<string> listFiles, ref List<NonParametricFamilyInfo> listFInfos, string parentFamilyName)
        {
            //搜集嵌套族参数，并保存在修改的实例ID中
            IList<Element> listInst = Utility.FindElement(rvtDoc, typeof(FamilyInstance));
            foreach (Element tmpElement in listInst)
            {
                FamilyInstance fInst = tmpElement as FamilyInstance;
                if (fInst != null && fInst.Symbol != null)
                {
                    if (fInst.Symbol.Family == null)
                    {
                        continue;
                    }

                    Family f = fInst.Symbol.Family;

                    InterfaceExportFamilyWithGeometryParameterBaseonInstance interf = InterfaceExportFamilyWithGeometryParameterBaseonInstanceManager.GetInstance().GetInterface(f.Id, rvtDoc);
                    interf.AddInstanceGeometryParameter2Cache(rvtDoc, fInst);
                }
            }

            //转换非参数的族
            if (InterfaceExportFamilyWithGeometryParameterBaseonInstanceManager.GetInstance().GetMap() != null)
            {
                var keys = InterfaceExportFamilyWithGeometryParameterBaseonInstanceManager.GetInstance().GetMap().Keys;
                Array list = keys.ToArray();
                if (list != null)
                {
                    for (int i = list.Length - 1; i >= 0; --i)
                    {
                        ElementId id = list.GetValue(i) as ElementId;

                        // Keys that are not ElementIds, or whose element in this document is not a
                        // Family, are skipped without creating a folder.
                        if (null == id)
                        {
                            continue;
                        }
                        Family f = rvtDoc.GetElement(id) as Family;
                        if (null == f)
                        {
                            continue;
                        }

                        string sGuid2FamilyFile = string.Empty;

                        string sNestFamilyTempDir1 = CreateNestFamilyXmlDir(ref sGuid2FamilyFile);
                        // The GUID is recorded before ExportFamily runs, so the folder is listed
                        // in the XML whatever the export writes into it.
                        listFiles.Add(sGuid2FamilyFile);

                        InterfaceExportFamilyWithGeometryParameterBaseonInstanceManager.GetInstance().GetInterface(f.Id, rvtDoc).ExportFamily(rvtDoc, f, ref listFInfos, sNestFamilyTempDir1, parentFamilyName, m_TempDir);
                    }
                }
            }
        }

        /// <summary>
        /// Used in per-instance mode for profile families, which are handled family by family. Each
        /// editable family in the profile category may be renamed, is opened in the family editor,
        /// is exported recursively into its own GUID folder, and is then closed without saving.
        /// </summary>
        private void ConvertProfileFamily(Document rvtDoc, ref List<string> listFiles, string parentFamilyName)
        {
            if (null == rvtDoc)
            {
                return;
            }
            //搜集嵌套族参数，并保存在修改的实例ID中
            IList<Element> listFamilyPro = Utility.FindElement(rvtDoc, typeof(Family));
            foreach (Element tmpElement in listFamilyPro)
            {
                Family fProFile = tmpElement as Family;
                if (fProFile == null)
                {
                    continue;
                }

                //只转换用户创建的族，系统族不转
                if (!fProFile.IsEditable)
                {
                    continue;
                }

                // Keeps only families whose category is the built-in profile category; all other
                // families are handled by the instance cache pass.
                if ((int)BuiltInCategory.OST_ProfileFamilies != fProFile.FamilyCategory.Id.IntegerValue)
                {
                    continue;
                }

                //组合命名  父族名称_子族名称
                string s = Utility.CheckFamilyName(parentFamilyName, fProFile.Name);

                //重命名族
                if (string.Compare(s, fProFile.Name, true) != 0)
                {
                    // The rename gets its own transaction and only happens when the combined name
                    // differs from the current name ignoring case. It runs inside
                    // ConvertNestFamily's transaction group, whose rollback later undoes it in
                    // rvtDoc.
                    using (Transaction tr = new Transaction(rvtDoc, "Modify family name"))
                    {
                        tr.Start();

                        fProFile.Name = s;

                        tr.Commit();
                    }
                }

                Document nestFamilyDoc = rvtDoc.EditFamily(fProFile);

                string sGuid2FamilyFile = string.Empty;

                string sNestFamilyTempDir = CreateNestFamilyXmlDir(ref sGuid2FamilyFile);

                listFiles.Add(sGuid2FamilyFile);

                string sNestFamilyTempFile = Path.Combine(sNestFamilyTempDir, fProFile.Name + ".xml");
                // Passing the possibly renamed name as parentFamilyName makes families nested
                // deeper get combined names too, and in non-hold mode it becomes the nested XML's
                // title.
                ConvertToVALMEVIO(nestFamilyDoc, sNestFamilyTempFile, fProFile.Name);

                // Closing with false discards the editor copy, so the export leaves the loaded
                // family unchanged.
                nestFamilyDoc.Close(false);
            }
        }
        #endregion



        #region 找出族中引用的其它族,并导出
        /// <summary>
        /// Exports every nested family that the current document needs, each into its own GUID
        /// folder, before the caller builds its own XML.
        /// </summary>
        private void ConvertNestFamily(Document rvtDoc, ref List<string> listFiles, ref List<NonParametricFamilyInfo> listFInfos, string parentFamilyName)
        {
            TransactionGroup trGroup = new TransactionGroup(rvtDoc, "Convert Nest Family");

            // The group is rolled back in finally even on success, so family renames made here
            // never remain in rvtDoc.
            trGroup.Start();
            try
            {
                // This is the same condition that skips dimensions in ConvertToVALMEVIO. In this mode
                // nested families are exported per instance from a parameter cache, instead of
                // family by family.
                if (m_bIsFromFamily && !m_bIsHoldDimension)
                {
                    // In this mode nested families come from the instance cache, and profile
                    // families are added separately because they are handled family by family.
                    ConvertFamilyRelatedwithInstance(rvtDoc, ref listFiles, ref listFInfos, parentFamilyName);

                    ConvertProfileFamily(rvtDoc, ref listFiles, parentFamilyName);
                }
                else
                {
                    //允许模型中的嵌套族存在在族中未使用的，那么导出的时候就会报错。所以记录嵌套族用到的族名称
                    List<string> usedFamilyName = GetUsedFamily(rvtDoc);
                    // Family-by-family mode: an editable family is exported when it has placed
                    // instances (matched by name ignoring case) or is a profile family, which is
                    // exported even when unused.
                    IList<Element> listFamily = Utility.FindElement(rvtDoc, typeof(Family));
                    foreach (Element tmpElement in listFamily)
                    {
                        Family fNest = tmpElement as Family;
                        if (fNest == null)
                        {
                            continue;
                        }
                        //只转换用户创建的族，系统族不转
                        if (!fNest.IsEditable)
                        {
                            continue;
                        }
                        if (-2000400 == fNest.FamilyCategory.Id.IntegerValue)
                        {
                            continue;
                        }

                        if ((int)BuiltInCategory.OST_ProfileFamilies != fNest.FamilyCategory.Id.IntegerValue)
                        {
                            // usedFamilyName holds the names from before any rename here, and this
                            // check also runs before the rename below, so the two names match.
                            if (!usedFamilyName.Contains(fNest.Name, StringComparer.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                        }

                        //组合命名  父族名称_子族名称
                        string s = Utility.CheckFamilyName(parentFamilyName, fNest.Name);

                        //重命名族
                        if (string.Compare(s, fNest.Name, true) != 0)
                        {
                            using (Transaction tr = new Transaction(rvtDoc, "Modify family name"))
                            {
                                tr.Start();

                                fNest.Name = s;

                                tr.Commit();
                            }
                        }

                        if (!fNest.IsEditable)
                        {
                            continue;
                        }

                        Document nestFamilyDoc = rvtDoc.EditFamily(fNest);

                        FamilyManager mgr = nestFamilyDoc.FamilyManager;

                        //可能存在嵌套族不可能
                        if (mgr.Types.IsEmpty)
                        {
                            continue;
                        }

                        string sGuid2FamilyFile = string.Empty;
                        string sNestFamilyTempDir = CreateNestFamilyXmlDir(ref sGuid2FamilyFile);
                        listFiles.Add(sGuid2FamilyFile);

                        string sNestFamilyTempFile = Path.Combine(sNestFamilyTempDir, fNest.Name + ".xml");
                        // Recursion with this family's name as parent. This overwrites m_rvtDoc
                        // and m_xmlDoc, which ConvertToVALMEVIO resets after this method returns.
                        ConvertToVALMEVIO(nestFamilyDoc, sNestFamilyTempFile, fNest.Name);

                        nestFamilyDoc.Close(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // The first exception stops the whole loop and is only shown, not rethrown, so
                // conversion of the parent document continues with the folders exported so far.
                Utility.ShowError(ex);
            }
            finally
            {
                trGroup.RollBack();
            }

        }
        #endregion

        /// <summary>
        /// Returns the family name of every placed FamilyInstance, each listed once ignoring case
        /// and in the order first seen. For example, instances of "Door", "door" and "Chair" give
        /// ["Door", "Chair"].
        /// </summary>
        private List<string> GetUsedFamily(Autodesk.Revit.DB.Document rvtDoc)
        {
            List<string> usedFamilyName = new List<string>();
            IList<Element> fInstance = Utility.FindElement(rvtDoc, typeof(FamilyInstance));
            foreach (Element ele in fInstance)
            {
                FamilyInstance it = ele as FamilyInstance;
                if (it == null)
                {
                    continue;
                }
                string name = it.Symbol.Family.Name;
                if (!usedFamilyName.Contains(name, StringComparer.OrdinalIgnoreCase))
                    usedFamilyName.Add(name);
            }
            return usedFamilyName;
        }

        #region 将族还原成以前的类型
        /// <summary>
        /// Adds one FamilyTypeAlias under a single FamilyTypeAliass element, created on first need,
        /// for each non-null info. newfname is the family name with the postfix appended: "Door"
        /// with "_1" gives "Door_1".
        /// </summary>
        private void WriteBasicInfo(XmlDocument xmlDoc, List<NonParametricFamilyInfo> fInfos)
        {
            foreach (NonParametricFamilyInfo info in fInfos)
            {
                if (info != null)
                {
                    XmlNode rootNode = Utility.GetRootNode(m_xmlDoc);

                    // The XPath matches only a FamilyTypeAliass directly under the
                    // InterOpToVALMEVIO root that InitXml creates.
                    XmlNode familyTypeAliassNode = xmlDoc.SelectSingleNode("//InterOpToVALMEVIO/FamilyTypeAliass");
                    if (familyTypeAliassNode == null)
                    {
                        XmlElement familyTypeAliassElement = xmlDoc.CreateElement("FamilyTypeAliass");
                        rootNode.AppendChild(familyTypeAliassElement);

                        familyTypeAliassNode = xmlDoc.SelectSingleNode("//InterOpToVALMEVIO/FamilyTypeAliass");
                    }

                    XmlElement familyTypeAliasElement = xmlDoc.CreateElement("FamilyTypeAlias");

                    XmlAttribute fnameAttr = xmlDoc.CreateAttribute("fname");
                    fnameAttr.Value = info.m_sFamilyName;
                    familyTypeAliasElement.Attributes.Append(fnameAttr);

                    XmlAttribute typeAttr = xmlDoc.CreateAttribute("type");
                    typeAttr.Value = info.m_sFTypeName;
                    familyTypeAliasElement.Attributes.Append(typeAttr);

                    XmlAttribute nfnameAttr = xmlDoc.CreateAttribute("newfname");
                    nfnameAttr.Value = info.m_sFamilyName + info.m_sPosifxName;
                    familyTypeAliasElement.Attributes.Append(nfnameAttr);

                    XmlAttribute nIdsAttr = xmlDoc.CreateAttribute("instanceIds");
                    nIdsAttr.Value = info.m_sIds;
                    familyTypeAliasElement.Attributes.Append(nIdsAttr);

                    familyTypeAliassNode.AppendChild(familyTypeAliasElement);
                }
            }
        }

        /// <summary>
        /// Replaces m_xmlDoc with an empty InterOpToVALMEVIO root and sets its version,
        /// builtInCategory, title, type and, when from a family, holdDimension attributes.
        /// builtInCategory is the owner family's category name with a suffix for generic model and
        /// duct fitting families; for example OST_DuctFitting with a tee part type gives
        /// "OST_DuctFitting_Tee".
        /// </summary>
        private void InitXml(Document rvtDoc, List<NonParametricFamilyInfo> fInfos, string sFamilyName)
        {
            try
            {
                BuiltInCategory builtInCategory = (BuiltInCategory)(rvtDoc.OwnerFamily.FamilyCategory.Id.IntegerValue);
                string sBuiltInCategroy = builtInCategory.ToString();

                m_xmlDoc = new XmlDocument();
                m_xmlDoc.LoadXml("<InterOpToVALMEVIO></InterOpToVALMEVIO>");
                XmlNode rootNode = Utility.GetRootNode(m_xmlDoc);

                XmlAttribute versionAttr = m_xmlDoc.CreateAttribute("version");
                versionAttr.Value = "1.0001";
                rootNode.Attributes.Append(versionAttr);

                XmlAttribute categoryAttr = m_xmlDoc.CreateAttribute("builtInCategory");
                categoryAttr.Value = sBuiltInCategroy;

                // Generic model families become "OST_GenericModel_Line" only when their reference
                // planes match the line pattern tested in GetSubCategory4GenericModel; otherwise
                // the name stays unchanged.
                if (BuiltInCategory.OST_GenericModel == builtInCategory)
                {
                    //如果为通用模型族(含参照线构件)，从参照平面功能判断该族为复合构件还是智能点构件
                    RevitCategory useCategory4GenericModel = GetSubCategory4GenericModel(rvtDoc);
                    if (RevitCategory.LineCategory == useCategory4GenericModel)
                        categoryAttr.Value = sBuiltInCategroy + "_Line";
                }
                else if (BuiltInCategory.OST_DuctFitting == builtInCategory)
                {   //当属性为管件时，目前分为4种：
                    //OSDuctElbowsUse 弯头
                    //OSDuctTeeUse 三通
                    //OSDuctTransitionUse 变径
                    //OSDuctCrossesUse 四通
                    MEPTemplateType useCategory4DuctFitting = GetSubCategory4DuctFitting(rvtDoc);
                    // MEPTemplateType.None matches no case, so an unrecognised part type keeps the
                    // plain "OST_DuctFitting".
                    switch (useCategory4DuctFitting)
                    {
                        case MEPTemplateType.MEPElbowComponent:
                            categoryAttr.Value = sBuiltInCategroy + "_Elbow";
                            break;
                        case MEPTemplateType.MEPTeeComponent:
                            categoryAttr.Value = sBuiltInCategroy + "_Tee";
                            break;
                        case MEPTemplateType.MEPCrossComponent:
                            categoryAttr.Value = sBuiltInCategroy + "_Cross";
                            break;
                        case MEPTemplateType.MEPTransitionComponent:
                            categoryAttr.Value = sBuiltInCategroy + "_Transition";
                            break;
                    }
                }
                else      //对于未识别的构件，归为通用构件
                {
                    // The whitelist is checked only for categories other than the two above. Any
                    // category not in it is exported as "OST_GenericModel", which drops its own
                    // name.
                    if (!FamilyInterOpToVALMEVIO.GetWhitelist().Contains(sBuiltInCategroy))
                        categoryAttr.Value = "OST_GenericModel";
                }
                rootNode.Attributes.Append(categoryAttr);

                // When dimensions are held, the title is always the document title and no alias
                // data is written. Otherwise a nested call, which has a non-empty sFamilyName,
                // uses that name as title, and both cases write the aliases from fInfos.
                if (m_bIsHoldDimension)
                {
                    XmlAttribute attr = m_xmlDoc.CreateAttribute("title");
                    attr.Value = rvtDoc.Title;
                    rootNode.Attributes.Append(attr);
                }
                else
                {
                    if (String.Empty == sFamilyName)
                    {
                        XmlAttribute attr = m_xmlDoc.CreateAttribute("title");
                        attr.Value = rvtDoc.Title;
                        rootNode.Attributes.Append(attr);

                        WriteBasicInfo(m_xmlDoc, fInfos);
                    }
                    else
                    {
                        XmlAttribute attr = m_xmlDoc.CreateAttribute("title");
                        attr.Value = sFamilyName;
                        rootNode.Attributes.Append(attr);

                        WriteBasicInfo(m_xmlDoc, fInfos);
                    }
                }

                XmlAttribute typeAttr = m_xmlDoc.CreateAttribute("type");
                typeAttr.Value = "family";
                rootNode.Attributes.Append(typeAttr);


                if (m_bIsFromFamily)
                {
                    XmlAttribute attr = m_xmlDoc.CreateAttribute("holdDimension");
                    // bool.ToString gives "True" or "False".
                    attr.Value = m_bIsHoldDimension.ToString();
                    rootNode.Attributes.Append(attr);
                }

            }
            catch (Exception ex)
            {
                // Errors are shown and swallowed, so the parsers still run against whatever
                // m_xmlDoc holds after the failure.
                Utility.ShowError(ex);
            }
        }
        #endregion

        /// <summary>
        /// Each Convert wrapper builds a new parser on the current m_rvtDoc and m_xmlDoc, so it
        /// only gives correct output after InitXml has run for this document. Only this parser and
        /// the sweep, swept blend and instance parsers receive the two mode flags.
        /// </summary>
        private void ConvertParameter()
        {
            ParseParameter pParameter = new ParseParameter(m_rvtDoc, m_xmlDoc);
            pParameter.SetIsFromFamily(m_bIsFromFamily);
            pParameter.SetIsHoldDimension(m_bIsHoldDimension);

            pParameter.Parse();
        }

        private void ConvertMaterial()
        {
            ParseMaterial pMat = new ParseMaterial(m_rvtDoc, m_xmlDoc);
            pMat.Parse();
        }

        private void ConvertText()
        {
            ParseText pText = new ParseText(m_rvtDoc, m_xmlDoc);
            pText.Parse();
        }

        private void ConvertSketch()
        {
            ParseSketch pSketch = new ParseSketch(m_rvtDoc, m_xmlDoc);
            pSketch.Parse();
        }

        private void ConvertPath3D()
        {
            ParsePath3D pPath3D = new ParsePath3D(m_rvtDoc, m_xmlDoc);
            pPath3D.Parse();
        }

        private void ConvertSketchPlane()
        {
            ParseSketchPlane pSkPlane = new ParseSketchPlane(m_rvtDoc, m_xmlDoc);
            pSkPlane.Parse();
        }

        private void ConvertRefPlane()
        {
            ParseRefPlane pRefPlane = new ParseRefPlane(m_rvtDoc, m_xmlDoc);
            pRefPlane.Parse();
        }

        /// <summary>
        /// Unlike the three-argument overload, which exports profile families to separate files,
        /// this overload parses profile families into the current document's XML.
        /// </summary>
        private void ConvertProfileFamily()
        {
            ParseProfileFamily pProFamily = new ParseProfileFamily(m_rvtDoc, m_xmlDoc);
            pProFamily.Parse();
        }

        private void ConvertWall()
        {
            ParseWall pWall = new ParseWall(m_rvtDoc, m_xmlDoc);
            pWall.Parse();
        }

        private void ConvertModelCurve()
        {
            ParseModelCurve pModelCurve = new ParseModelCurve(m_rvtDoc, m_xmlDoc);
            pModelCurve.Parse();
        }

        private void ConvertExtrusion()
        {
            ParseExtrusion pExtrusion = new ParseExtrusion(m_rvtDoc, m_xmlDoc);
            pExtrusion.Parse();
        }

        private void ConvertSweep()
        {
            ParseSweep pSweep = new ParseSweep(m_rvtDoc, m_xmlDoc);
            pSweep.SetIsFromFamily(m_bIsFromFamily);
            pSweep.SetIsHoldDimension(m_bIsHoldDimension);
            pSweep.Parse();
        }

        private void ConvertRevolution()
        {
            ParseRevolution pRevoluton = new ParseRevolution(m_rvtDoc, m_xmlDoc);
            pRevoluton.Parse();
        }

        private void ConvertBlend()
        {
            ParseBlend pBlend = new ParseBlend(m_rvtDoc, m_xmlDoc);
            pBlend.Parse();
        }

        private void ConvertSweptBlend()
        {
            ParseSweptBlend pSweptBlend = new ParseSweptBlend(m_rvtDoc, m_xmlDoc);
            pSweptBlend.SetIsFromFamily(m_bIsFromFamily);
            pSweptBlend.SetIsHoldDimension(m_bIsHoldDimension);
            pSweptBlend.Parse();
        }

        private void ConvertMEPConnector()
        {
            ParseMEPConnector pMEP = new ParseMEPConnector(m_rvtDoc, m_xmlDoc);
            pMEP.Parse();
        }

        private void ConvertLevel()
        {
            ParseLevel pLevel = new ParseLevel(m_rvtDoc, m_xmlDoc);
            pLevel.Parse();
        }

        private void ConvertDimension()
        {
            ParseDimension pDimension = new ParseDimension(m_rvtDoc, m_xmlDoc);
            pDimension.Parse();
        }

        private void ConvertOpening()
        {
            ParseOpening pOpening = new ParseOpening(m_rvtDoc, m_xmlDoc);
            pOpening.Parse();
        }

        private void ConverGeomCombination()
        {
            ParseGeomCombination pGroup = new ParseGeomCombination(m_rvtDoc, m_xmlDoc);
            pGroup.Parse();
        }

        private void ConvertFamilyInstance()
        {
            ParseInstance pInstance = new ParseInstance(m_rvtDoc, m_xmlDoc);
            pInstance.SetIsFromFamily(m_bIsFromFamily);
            pInstance.SetIsHoldDimension(m_bIsHoldDimension);
            pInstance.Parse();
        }

        /// <summary>
        /// On OK, copies the dialog's hold-dimension choice into m_bIsHoldDimension and returns
        /// true. On cancel, the flag keeps its previous value and false is returned.
        /// </summary>
        public bool SetIsHoldDimensionOption()
        {
            ConvertFamilyToValmevioConfigDlg configDlg = new ConvertFamilyToValmevioConfigDlg();
            if (configDlg.ShowDialog() == DialogResult.OK)
            {
                SetIsHoldDimension(configDlg.IsHoldDimensionChecked());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores the chosen .2gac path as the zip destination used by SaveFamilyXml. A cancel
        /// returns false and keeps any earlier name.
        /// </summary>
        public bool SetSaveFileName()
        {
            //保存文件对话框 Begin
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            saveFileDlg.Filter = "Project(*.2gac)|*.2gac";
            if (saveFileDlg.ShowDialog() != DialogResult.OK)
                return false;

            m_sSaveFileName = saveFileDlg.FileName;
            return true;
            //保存文件对话框 End
        }

        /// <summary>
        /// Saves the top-level XML as InterOpToVALMEVIO.xml in m_TempDir. It then zips the whole
        /// folder, including the Family\{GUID} subfolders from nested exports, into m_sSaveFileName
        /// under entry name "revit2VALMEVIO".
        /// </summary>
        private void SaveFamilyXml()
        {
            string sTempDir = m_TempDir;

            try
            {
                string sXmlFileName = Path.Combine(sTempDir, "InterOpToVALMEVIO.xml");
                m_xmlDoc.Save(sXmlFileName);

                ZipDirectory(m_TempDir, m_sSaveFileName, "revit2VALMEVIO");
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }
            finally
            {
                // Runs even when saving or zipping fails, so the temp folder is always queued for
                // deletion through DataHelper.
                DataHelper.AddNeedDelDirPath(m_TempDir);
            }
        }

        #region 只适用于参照线构件、智能点构件的情况
        /// <summary>
        /// Collects the reference type of every reference plane. The result is LineCategory only
        /// when there are exactly four planes and all four types NoReference, Right,
        /// FrontBackCenter and Left occur, so each appears once. Any other set, for example five
        /// planes or a missing Left, gives PointCategory.
        /// </summary>
        private RevitCategory GetSubCategory4GenericModel(Autodesk.Revit.DB.Document rvtDoc)
        {
            List<ReferencePlaneType> rfPlaneTypeList = new List<ReferencePlaneType>();
            IList<Element> elementList = Utility.FindElement(rvtDoc, typeof(ReferencePlane));
            foreach (Element ele in elementList)
            {
                ReferencePlane rPlane = ele as ReferencePlane;
                if (rPlane == null)
                {
                    continue;
                }

                bool bDefaultOrigin = false;
                ReferencePlaneType rPlaneType = ReferencePlaneType.NoReference;
                GetReferencePlaneParameter(rPlane, ref rPlaneType, ref bDefaultOrigin);

                rfPlaneTypeList.Add(rPlaneType);
            }           

            RevitCategory useCategory = RevitCategory.PointCategory;
            if (rfPlaneTypeList.Count == 4 &&
                rfPlaneTypeList.Contains(ReferencePlaneType.NoReference) &&
                rfPlaneTypeList.Contains(ReferencePlaneType.Right) &&
                rfPlaneTypeList.Contains(ReferencePlaneType.FrontBackCenter) &&
                rfPlaneTypeList.Contains(ReferencePlaneType.Left))
            {
                useCategory = RevitCategory.LineCategory;
            }

            return useCategory;
        }
        #endregion

        #region 只适用于管件族的情况
        /// <summary>
        /// Reads the family's part type integer. When the parameter is absent, the value stays -1
        /// and falls to the default, returning None.
        /// </summary>
        private MEPTemplateType GetSubCategory4DuctFitting(Autodesk.Revit.DB.Document rvtDoc)
        {
            int famSubCategory = -1;
            Autodesk.Revit.DB.Parameter paraIndex = rvtDoc.OwnerFamily.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE);
            if (paraIndex != null)
            {
                famSubCategory = paraIndex.AsInteger();
            }

            switch (famSubCategory)
            {
                //管件族子类型有4种，弯头、三通、四通和变径
                case 5: // OSDuctElbows
                    return MEPTemplateType.MEPElbowComponent;
                case 6: // OSDuctTee
                    return MEPTemplateType.MEPTeeComponent;
                case 7: // OSDuctTransition
                    return MEPTemplateType.MEPTransitionComponent;
                case 8: // OSDuctCrosses
                    return MEPTemplateType.MEPCrossComponent;
                default:
                    return MEPTemplateType.None;
            }            
        }
        #endregion

        /// <summary>
        /// Scans the plane's built-in parameters. The reference name's integer is cast directly to
        /// ReferencePlaneType, and the origin flag is true only for the value 1. A missing
        /// parameter leaves the defaults NoReference and false; the return value is always true.
        /// </summary>
        private bool GetReferencePlaneParameter(ReferencePlane refPlane, ref ReferencePlaneType refPlaneType, ref bool bDefOrigin)
        {
            refPlaneType = ReferencePlaneType.NoReference;
            bDefOrigin = false;

            foreach (Autodesk.Revit.DB.Parameter param in refPlane.Parameters)
            {
                InternalDefinition paramDef = param.Definition as InternalDefinition;
                if (paramDef == null)
                {
                    continue;
                }

                if (BuiltInParameter.ELEM_REFERENCE_NAME == paramDef.BuiltInParameter)
                {
                    refPlaneType = (ReferencePlaneType)(param.AsInteger());
                }
                else if (BuiltInParameter.DATUM_PLANE_DEFINES_ORIGIN == paramDef.BuiltInParameter)
                {
                    bDefOrigin = param.AsInteger() == 1;
                }
            }

            return true;
        }


        /// <summary>
        /// Writes one RefFamilyFileDir per GUID, each naming a folder under m_TempDir\Family. With
        /// an empty list, no RefFamilyFileDirs element is added at all.
        /// </summary>
        private void SetXmlPath(List<string> listPath)
        {
            if (0 == listPath.Count)
            {
                return;
            }
            XmlNode rootNode = Utility.GetRootNode(m_xmlDoc);

            XmlElement fileDirsElement = m_xmlDoc.CreateElement("RefFamilyFileDirs");
            rootNode.AppendChild(fileDirsElement);

            foreach (string s in listPath)
            {
                XmlElement fileDirElement = m_xmlDoc.CreateElement("RefFamilyFileDir");
                fileDirElement.SetAttribute("GUID", s);

                fileDirsElement.AppendChild(fileDirElement);
            }
        }

        /// <summary>
        /// Creates m_TempDir\Family and a new brace-wrapped GUID folder inside it. It returns that
        /// folder's full path and passes back only the GUID string through the ref argument, which
        /// is what SetXmlPath later records.
        /// </summary>
        private string CreateNestFamilyXmlDir(ref string sGuid2FamilyFile)
        {
            string sTempDir = m_TempDir;

            sTempDir = Path.Combine(sTempDir, "Family");
            if (!Directory.Exists(sTempDir))
            {
                Directory.CreateDirectory(sTempDir);
            }

            //临时文件放在相应族的文件名中
            string sGuid = Guid.NewGuid().ToString("B");
            string sCurDir = Path.Combine(sTempDir, sGuid);

            if (!Directory.Exists(sCurDir))
            {
                Directory.CreateDirectory(sCurDir);
            }

            //返回文件名GUID
            sGuid2FamilyFile = sGuid;
            //返回文件保存的路径
            return sCurDir;

        }

        /// <summary>
        /// Forwards the text to Utility.VALMEVIO_TR and returns its result unchanged.
        /// </summary>
        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }

    }
}
