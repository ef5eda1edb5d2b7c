/*
 * Loads and saves the add-in's settings file, InterOpRevitConfig.xml, which is kept next to the
 * DLL. GetInstance returns one shared object. Init parses the file into an XmlDocument that both
 * direction-specific settings objects edit. Save has them write their flags back into that
 * document and then overwrites the file with it. The static helpers open the file on their own:
 * ShowConfigDialog rereads it on every call, while the template and texture lookups parse it once
 * and cache the result for the process.
 */
using Autodesk.Revit.ApplicationServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace InterOpVALMEVIO
{
    public class ConvertConfig
    {
        private ConvertConfigFromVALMEVIO m_convertConfigFromVALMEVIO = null;
        private ConvertConfigToVALMEVIO m_convertConfigToVALMEVIO = null;
        private XmlDocument m_xmlDoc = null;
        /// <summary>
        /// Kept as the message box title when the file or its Caption node is missing.
        /// </summary>
        private string m_sCaption = "VALMEVIO";

        public ConvertConfig()
        {
        }
        private static ConvertConfig m_convertConfig = null;
        /// <summary>
        /// Lazy singleton without locking; Init must be called before FromVALMEVIO or ToVALMEVIO return
        /// non-null.
        /// </summary>
        public static ConvertConfig GetInstance()
        {
            if (m_convertConfig == null)
            {
                m_convertConfig = new ConvertConfig();
            }
            return m_convertConfig;
        }
        /// <summary>
        /// Calling Init again rereads the file and replaces both settings objects, dropping any
        /// unsaved changes to their flags.
        /// </summary>
        public void Init()
        {
            /// 读取配置文件
            XmlReader xmlConfigFile = GetConfigFile();
            // With no config file the sub-configs stay null and Caption keeps "VALMEVIO".
            if (xmlConfigFile == null)
            {
                // After reporting a missing file, the method returns early and leaves m_xmlDoc
                // null, so a later Save does nothing.
                string sMsg = String.Format(VALMEVIO_TR("找不到配置文件InterOpRevitConfig.xml!"));
                MessageBox.Show(sMsg, Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ///解析配置文件
            m_xmlDoc = new XmlDocument();
            m_xmlDoc.Load(xmlConfigFile);
            // Closing the reader after Load releases the file, so Save can later overwrite the
            // same path.
            xmlConfigFile.Close();
            // Both settings objects hold this same XmlDocument, so their Write2Xml edits land in
            // the document that Save writes.
            m_convertConfigFromVALMEVIO = new ConvertConfigFromVALMEVIO(m_xmlDoc);
            ///Revit转GBMP
            m_convertConfigToVALMEVIO = new ConvertConfigToVALMEVIO(m_xmlDoc);

            // 获得Caption
            XmlNode captionNode = m_xmlDoc.SelectSingleNode("//Config/Caption");
            // The Caption node's text replaces the default even when it is empty.
            if (captionNode != null) m_sCaption = captionNode.InnerText;
        }
        public void Save()
        {
            // Nothing is saved unless Init loaded the file.
            if (m_xmlDoc == null) return;
            if (m_convertConfigFromVALMEVIO != null) m_convertConfigFromVALMEVIO.Write2Xml();
            if (m_convertConfigToVALMEVIO != null) m_convertConfigToVALMEVIO.Write2Xml();
            // 保存
            string configFilePath = GetConfigFilePath();
            // The document was loaded with IgnoreComments, so the saved file no longer contains
            // any XML comments the file had.
            m_xmlDoc.Save(configFilePath);
        }
        /// <summary>
        /// GBMP转Revit相关配置
        /// </summary>
        public ConvertConfigFromVALMEVIO FromVALMEVIO
        {
            get
            {
                return m_convertConfigFromVALMEVIO;
            }
        }
        /// <summary>
        /// Revit转GBMP相关配置
        /// </summary>
        public ConvertConfigToVALMEVIO ToVALMEVIO
        {
            get
            {
                return m_convertConfigToVALMEVIO;
            }
        }
        /// <summary>
        /// 用户信息提示框标题
        /// </summary>
        public string Caption
        {
            get
            {
                return m_sCaption;
            }
        }
        /// <summary>
        /// 获得是否显示配置界面
        /// </summary>
        /// <returns></returns>
        public bool ShowConfigDialog()
        {
            // Reads the file fresh on each call, separately from Init; a missing file, Config node
            // or showDialog attribute yields false.
            XmlReader xmlConfigFile = GetConfigFile();
            if (xmlConfigFile == null) return false;

            ///解析配置文件
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlConfigFile);
            xmlConfigFile.Close();

            // 读取配置文件中的Config节点
            XmlNode displayControlsNode = xmlDoc.SelectSingleNode("//Config");
           
            if (displayControlsNode == null) return false;

            XmlAttribute showDialogAttr = displayControlsNode.Attributes["showDialog"];
            // bool.Parse accepts "true" or "false" in any letter case and throws on any other
            // text.
            if (showDialogAttr != null) return bool.Parse(showDialogAttr.Value);
           return false;
        }

        /// <summary>
        /// 获得GBMP转换DLL对应的XML配置节点名称（节点名称加S）
        /// </summary>
        /// <param name="sValmevioOriginCategory"></param>
        /// <returns></returns>
        public static string GetDwgNodeSerialName(string sValmevioOriginCategory)
        {
            // Only the two names below are mapped; any other category, e.g. "BIC_WALL", returns an
            // empty path.
            string sBeginElementName = "";
            if (sValmevioOriginCategory == "BIC_RAILING")// 楼梯，新增栏杆没有
            {
                sBeginElementName = "//InterOpToRevit/Railings";
            }
            else if (sValmevioOriginCategory == "BICU_NEW_COMBINED_STAIR")
            {
                sBeginElementName = "//InterOpToRevit/Stairs";
            }

            return sBeginElementName;
        }
        /// <summary>
        /// 从XML配置文件读取构件转换后的XML节点名称并返回
        /// </summary>
        /// <param name="sValmevioOriginCategory"></param>
        /// <returns></returns>
        public static string GetDwgNodeName(string sValmevioOriginCategory)
        {
            // Uses the same two-name mapping as GetDwgNodeSerialName but gives the single element
            // name; e.g. "BIC_RAILING" gives "Railing" where the serial form gives
            // "//InterOpToRevit/Railings".
            string sBeginElementName = "";
            if (sValmevioOriginCategory == "BIC_RAILING")// 楼梯，新增栏杆没有
            {
                sBeginElementName = "Railing";
            }
            else if (sValmevioOriginCategory == "BICU_NEW_COMBINED_STAIR")
            {
                sBeginElementName = "Stair";
            }

            return sBeginElementName;
        }
        public static string GetDefaultTemplateFileName(Autodesk.Revit.ApplicationServices.Application rvtApp)
        {
            string sCategory = "BIC_POINT_FAMILY";//本例选择BIC_POINT_FAMILY为转换后的构件类别
            return GetTemplateFileName(rvtApp, sCategory);
        }

        /// <summary>
        /// 获得对应Revit模版文件的路径
        /// 模板文件位置：Revit默认族模板文件路径，即 D:\proram files\Autodesk\RVT2013 Macros\Modeless\Template\Conceptual-Metric.rft
        /// </summary>
        /// <param name="rvtApp"></param>
        /// <param name="sCategory">对应族模版的族类别</param>
        /// <returns></returns>
        static private XmlDocument m_xmlTemplateDoc = null;
        /// <summary>
        /// Depends on ConvertConfig.Init having run; FromVALMEVIO is null otherwise and this throws.
        /// </summary>
        public static string GetTemplateFileName(Autodesk.Revit.ApplicationServices.Application rvtApp, string sCategory)
        {
            // 从XML配置文件中读取模板文件名
            if (!ConvertConfig.GetInstance().FromVALMEVIO.HoldDimension)
            {
                // With HoldDimension off, every category folds to one of three: windows and doors
                // to "BIC_POINT_FAMILY_BASE_WALL", beams stay "BIC_BEAM", and anything else, e.g.
                // "BIC_COLUMN", becomes "BIC_POINT_FAMILY".
                if ("BIC_WINDOW" == sCategory || "BIC_DOOR" == sCategory)
                    sCategory = "BIC_POINT_FAMILY_BASE_WALL";
                else if ("BIC_BEAM" == sCategory)
                    sCategory = "BIC_BEAM";
                else
                    sCategory = "BIC_POINT_FAMILY";
            }
            else
            {
                // With HoldDimension on, only stairs and railings are redirected; every other
                // category looks up its own template.
                if ("BICU_NEW_COMBINED_STAIR" == sCategory || "BIC_RAILING" == sCategory)
                {
                    sCategory = "BIC_POINT_FAMILY";
                }
            }
            // The template document is parsed once and kept for the process, separately from
            // Init's document, so a Save made after that is not seen here.
            if (m_xmlTemplateDoc == null)
            {
                XmlReader xmlConfigFile = GetConfigFile(); // 获得XML配置文件
                if (xmlConfigFile == null)
                {
                    // A missing file returns an empty path and leaves the cache null, so the next
                    // call tries again.
                    return "";
                }
                ///解析配置文件
                m_xmlTemplateDoc = new XmlDocument();
                m_xmlTemplateDoc.Load(xmlConfigFile);
                xmlConfigFile.Close();
            }

            XmlNode templatesNode = m_xmlTemplateDoc.SelectSingleNode("//Config/VALMEVIOToRevit/Templates");
            // The Templates node's language attribute names which attribute of each Template holds
            // the file name.
            string sLanguageAttrName = templatesNode.Attributes["language"].Value; //language="Chinese"
            // The category is quoted with single quotes inside the XPath predicate.
            XmlNode currTemplate = m_xmlTemplateDoc.SelectSingleNode("//Config/VALMEVIOToRevit/Templates/Template[@category='" + sCategory + "']");
            // A category with no Template gives an empty path rather than an error.
            if (currTemplate == null) return "";
            XmlAttribute nameAttribute = currTemplate.Attributes[sLanguageAttrName];
            string sName = nameAttribute.Value;//相应构件的模版文件名称
            // The name gets ".rft" appended and is joined to Revit's family template folder.
            string sFilePath = Path.Combine(rvtApp.FamilyTemplatePath, sName + ".rft");
            return sFilePath;
        }
        /// <summary>
        /// 获得对象指定key对应的值（纹理key/file）
        /// </summary>
        /// <param name="sKey"></param>
        /// <returns></returns>
        static Dictionary<string, string> m_dictTexureFile = null;
        public static string GetsTexureFile(string sKey)
        {
            // An empty key returns before the file is touched.
            if (sKey.Length == 0) return String.Empty;
            // The map is built on first use and cached; a missing file leaves it null, so a later
            // call retries.
            if (m_dictTexureFile == null)
            {
                XmlReader xmlConfigFile = GetConfigFile();///读取配置文件获得中Texture的对应关系
                if (xmlConfigFile == null)
                {
                    return String.Empty;
                }

                /// 解析配置文件
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlConfigFile);
                xmlConfigFile.Close();

                XmlNode texturesNode = xmlDoc.SelectSingleNode("//Config/VALMEVIOToRevit/Textures");
                // Keys compare ignoring case; a repeated valmevio key makes Add throw while the map is
                // built.
                m_dictTexureFile = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // Every child of Textures must carry both valmevio and revit attributes, or
                // reading .Value throws.
                foreach (XmlNode textureNode in texturesNode.ChildNodes)
                {
                    string sVALMEVIOTexKey = textureNode.Attributes["valmevio"].Value;
                    string sRevitTexFile = textureNode.Attributes["revit"].Value;
                    m_dictTexureFile.Add(sVALMEVIOTexKey, sRevitTexFile);
                }
            }

            if (m_dictTexureFile.ContainsKey(sKey))
            {
                string sCommonProgram = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFilesX86);
                string sAutoDeskMaterialPath = Path.Combine(sCommonProgram, "Autodesk Shared\\Materials\\Textures");
                string sRevitTexFile = m_dictTexureFile[sKey];
                string sRstFile = String.Empty;
                // Folders 3, 2 and 1 under Autodesk Shared\Materials\Textures in Common Program
                // Files (x86) are tried in that order, and the first one holding the file wins.
                // Example: a file present in 2 and 1 resolves to folder 2, and a file present in
                // none gives an empty string even though the key is known.
                for (int i = 3; i >= 1; i--)
                {
                    string sRstPath = Path.Combine(sAutoDeskMaterialPath, i.ToString() + "\\Mats");
                    sRstPath = Path.Combine(sRstPath, sRevitTexFile);
                    if (System.IO.File.Exists(sRstPath))
                    {
                        sRstFile = sRstPath;
                        break;
                    }
                }
                return sRstFile;
            }
            else return String.Empty;
        }
        public static string GetConfigFilePath()
        {
            // The settings file always sits beside this DLL, at the folder Utility.GetThisDllPath
            // returns.
            string sRevitConfigPath = Path.Combine(Utility.GetThisDllPath(), "InterOpRevitConfig.xml");
            return sRevitConfigPath;

        }
        public static XmlReader GetConfigFile()
        {
            string sRevitConfigPath = GetConfigFilePath();
            if (File.Exists(sRevitConfigPath))
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.IgnoreComments = true;

                // The returned reader keeps the file open until the caller closes it, which each
                // caller here does right after Load.
                return XmlReader.Create(sRevitConfigPath, readerSettings);//返回的是文件流
            }
            else return null;
        }

        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
