/*
 * Keeps the state for one conversion log in a lazily created shared instance: the log XmlDocument,
 * the input file's base name and directory, the output directory, and flags. InitLogVariables has
 * to run first; it validates the input file and output directory, strips ".gbp" from the name,
 * decides whether output goes into the input directory, and creates the log document.
 * SaveLogRecord then stamps success, unsupported and abnormal counts on the root and saves the log
 * as <output>\<base>.xml, replacing any existing file. AddFamilyNameRecord appends family names to
 * the same document in between.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using System.Xml;
using System.IO;
using System.Windows.Forms;
namespace InterOpVALMEVIO
{
    /// <summary>
    /// 操作日志记录类,
    /// 单example ,
    /// 将"Failed to update elevation of  "+floor.Id.ToString() 等等预定的输出在xml文件内,以供后续调取
    /// </summary>
    /// <remarks>为了防止产生中间变量,应该全部写成static输出</remarks>
    public class LogHelper
    {
        #region 单example


        /// <summary>
        /// Created on first GetInstance call, without locking.
        /// </summary>
        private static LogHelper m_logHelper;

        private XmlDocument m_xmlLogDoc = null;                //log的xmlDoc输出为日志,日志的名字是该gbp文件名
        private string m_sImportGbpFileBaseName = null;        //输入的.gbp文件的基础名称,无后缀
        private string m_sImportLogDir = null;                 //输入的.gbp文件所在的目录
        private string m_sOutputLogDir = null;
        private bool m_bOnlyOverwriteLog = false;              //三个变量确定program的工作方式为: 在输入文件目录覆盖原文件,或在用户指定的地方输出
        private bool m_bAllOk = true;                         //整个转换过程是否都ok,如果有任何错误则发 "Abnormal" 置为false

        /// <summary>
        /// Count of successful conversions; it is reset by InitLogVariables and written out as
        /// CountOfSucceeded.
        /// </summary>
        private long m_nCountOfExchage = 0;

        public long CountOfExchage
        {
            get { return m_nCountOfExchage; }
            set { m_nCountOfExchage = value; }
        }

        /// <summary>
        /// Inner single example
        /// </summary>
        /// <returns></returns>
        public static LogHelper GetInstance()
        {
            if (m_logHelper == null)
            {
                m_logHelper = new LogHelper();
            }
            return m_logHelper;
        }

        /// <summary>
        /// 初始化管理日志必须的几个变量,这些变量贯穿整个转换过程,
        /// 这些变量相当重要,千万改动
        /// </summary>
        /// <param name="sImportFileAbsolutePath">导入文件gbp的全路径</param>
        /// <param name="sOutDir">导出目录</param>
        /// <returns>true:初始话OK,正常计算,false:任意变量没有初始化成功,或log文件不存在,遂不能开始操作</returns>
        public bool InitLogVariables(string sImportFileAbsolutePath, string sOutDir, bool bIsFamilyConvert = false)
        {
            // The counter is reset before any check, so even a failed initialisation clears it.
            CountOfExchage = 0;
            if (string.IsNullOrEmpty(sImportFileAbsolutePath) || (!File.Exists(sImportFileAbsolutePath)))
            {
                MessageBox.Show(Utility.VALMEVIO_TR("输入文件为空或不存在"));
                return false;
            }

            if (string.IsNullOrEmpty(sOutDir) || (!Directory.Exists(sOutDir)))
            {
                MessageBox.Show(Utility.VALMEVIO_TR("输出路径为空或不存在"));
                return false;
            }

            FileInfo fileInfo = new FileInfo(sImportFileAbsolutePath);
            if (null == fileInfo)
            {
                return false;
            }
            m_sImportLogDir = fileInfo.DirectoryName;
            string sPostfix = ".gbp";
            // Strips a ".gbp" ending regardless of case: "Tower.GBP" gives "Tower", while
            // "Tower.rvt" is kept whole.
            m_sImportGbpFileBaseName = fileInfo.Name.EndsWith(sPostfix, System.StringComparison.OrdinalIgnoreCase)
                ? fileInfo.Name.Substring(0, fileInfo.Name.Length - sPostfix.Length)
                : fileInfo.Name;
            m_sOutputLogDir = sOutDir;

            //确定是否覆盖log的状态
            m_bOnlyOverwriteLog = false;                 //三个变量确定是否在输入文件目录覆盖原文件
            m_bAllOk = true;
            // Compares full paths ignoring case and trailing separators, so "C:\In\" and "c:\in"
            // match and switch on overwrite mode.
            if (string.Equals(fileInfo.Directory.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                new DirectoryInfo(sOutDir).FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                System.StringComparison.OrdinalIgnoreCase))
            {
                m_bOnlyOverwriteLog = true;
            }
            //初始化变量结束
            if (!XmlOperationUtils.CreateProjectLogXmlDoc(ref m_xmlLogDoc))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 日志的生成的最后一步,将日志输出
        /// </summary>
        /// <returns></returns>
        public static bool SaveLogRecord()
        {
            LogHelper logHelper = LogHelper.GetInstance();
            XmlDocument xmlLogDoc = logHelper.XmlLogDoc;
            if (null == xmlLogDoc)
            {
                return false;
            }
            //检查几个主要变量
            if (string.IsNullOrEmpty(logHelper.m_sImportGbpFileBaseName.Trim()))
            {
                Utility.WriteToLog(Utility.VALMEVIO_TR("工程文件名为空"));
                return false;
            }


            // Only a log whose root element is named InterOpToRevit is saved.
            XmlNode root = xmlLogDoc.SelectSingleNode("InterOpToRevit");
            if (null == root)
            {
                return false;
            }
            // In overwrite mode the output directory equals the input directory, so the log lands
            // beside the .gbp file and an existing file of the same name is deleted first.
            string sLogFileName = Path.Combine(logHelper.OutputLogDir, logHelper.m_sImportGbpFileBaseName + ".xml");//这一句是输出文件的绝对路径全称,处理不当会覆盖原文件. 
            if (File.Exists(sLogFileName))
            {
                File.Delete(sLogFileName);
            }

            // Unsupported and abnormal counts are read from the DataHelper instance at save time.
            XmlOperationUtils.SetXmlDocAttribute(ref root, "CountOfSucceeded",
                logHelper.CountOfExchage.ToString());

            XmlOperationUtils.SetXmlDocAttribute(ref root, "CountOfUnsupported",
         InterOpVALMEVIO.CreateProject.DataHelper.GetInstance().UnsupportedExportId.Count.ToString());

            XmlOperationUtils.SetXmlDocAttribute(ref root, "CountOfAbnormal",
            InterOpVALMEVIO.CreateProject.DataHelper.GetInstance().GetReportList().Count.ToString());
            xmlLogDoc.Save(sLogFileName);

            return true;
        }
        #endregion
        #region xml 文档操作


        public LogHelper() { }
        public XmlDocument XmlLogDoc
        {
            get { return m_xmlLogDoc; }
        }

        /// <summary>
        /// 导入的gbp文件,无后缀
        /// </summary>
        public string ImportGbpFileBaseName
        {
            get { return m_sImportGbpFileBaseName; }
        }

        /// <summary>
        /// 导入文件.gbp所在的目录
        /// </summary>
        public string ImportLogDir
        {
            get { return m_sImportLogDir; }
        }

        /// <summary>
        /// 输出日志的存放目录
        /// </summary>
        public string OutputLogDir
        {
            get { return m_sOutputLogDir; }
        }

        /// <summary>
        /// 覆盖原始文件模式? 三个最重要的变量之一
        /// </summary>
        public bool OnlyOverwriteLog
        {
            get { return m_bOnlyOverwriteLog; }
        }

        public bool AllOk
        {
            get { return m_bAllOk; }
            set { m_bAllOk = value; }
        }
        #endregion

        #region 报错处理

        public static bool AddFamilyNameRecord(string sFamilyFileName)
        {
            bool bOk = true;
            XmlDocument xmlDoc = LogHelper.GetInstance().XmlLogDoc;
            // With no log document or a blank name, nothing is recorded and true is returned.
            if ((null == xmlDoc) || (string.IsNullOrWhiteSpace(sFamilyFileName)))
            {
                return true;
            }
            try
            {
                // Adds a "famiyName" leaf holding the file name under the "Families" node.
                bOk = XmlOperationUtils.AddLeafNodeByName(ref xmlDoc, "Families", "famiyName", sFamilyFileName);
            }
            catch (System.Exception e)
            {
                // Errors are shown and reported as false rather than rethrown.
                Utility.ShowError(e);
                return false;
            }
            return bOk;
        }
        #endregion
    }

}
