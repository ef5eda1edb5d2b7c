/*
 * Runs an import from a VALMEVIO file, named by GbpFileName, into the active Revit document.
 * Execute initialises the conversion config, then gets the converted XML either from a native DLL
 * inside Revit or from a helper process over a named pipe, as the config chooses. The XML root's
 * type attribute selects the family or project importer, and the document kind must match it. A
 * failures handler and the log are active only for the duration of the command, and the finally
 * block removes or closes them on every exit path.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Threading;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Events;

using System.Xml;
using System.Runtime.InteropServices;

namespace InterOpVALMEVIO
{
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual),
    Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class ProjectInterOpFromVALMEVIO4Test : IExternalCommand
    {
        /// <summary>
        /// Both paths must be set by the caller before Execute runs, because Execute reads them and
        /// never assigns them.
        /// </summary>
        private string m_sGbpFileName = null;
        private string m_sOutputDirPath = null;

        /// <summary>
        /// Native converter that returns a pointer to a UTF-16 string holding the converted XML.
        /// </summary>
        [DllImport("BmInterOpRevitProject.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr ConvertToRevit(String sPath, bool bInitVALMEVIO);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern bool SetDllDirectory(string dir);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern bool SetEnvironmentVariable(string name, string value);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern int GetEnvironmentVariable(string name, StringBuilder buffer, int size);

        public Result Execute(ExternalCommandData commandData,
            ref string messages, ElementSet elements)
        {
            UIApplication rvtUIApp = commandData.Application;
            Autodesk.Revit.ApplicationServices.Application rvtApp = rvtUIApp.Application;
            Autodesk.Revit.DB.Document rvtDoc = rvtUIApp.ActiveUIDocument.Document;

            try
            {
                // For example, Revit 2018 with an internal version of 20181 logs a warning about
                // material appearance; 20182 and later versions do not.
                if (rvtApp.VersionNumber == "2018" && Utility.GetRevitVerion(rvtApp) < 20182)
                {
                    Utility.WriteToLog(VALMEVIO_TR("Warning: 建议安装Revit 2018 Update 2或更高的Update，不然会影响材质外观的转换。"));
                }
                string strGbpFileName = GbpFileName;

                var gbpFile = new FileInfo(strGbpFileName);
                // A missing input file ends the command quietly with Succeeded and writes no log
                // entry.
                if (!gbpFile.Exists)
                    return Result.Succeeded;

                // Must run before ConvertVALMEVIOToRevit, which reads FromVALMEVIO.CallVALMEVIOCrossProcess
                // from this configuration.
                ConvertConfig.GetInstance().Init();

                string Msg1 = string.Format(VALMEVIO_TR("开始转换(从{0}到Revit{1}，文件: {2})..."), ConvertConfig.GetInstance().Caption, GetVersion(rvtApp), strGbpFileName);
                Utility.WriteToLog(Msg1);

                string strConvertedVALMEVIO = ConvertVALMEVIOToRevit(strGbpFileName);

                if (string.IsNullOrEmpty(strConvertedVALMEVIO))
                {
                    Utility.WriteToLog(VALMEVIO_TR("XML的内容为空."));
                    return Result.Succeeded;
                }
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, loading the XML does not fetch external DTDs or entities.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(strConvertedVALMEVIO);

                // The handler is removed in the finally block, so it handles failures only while
                // this import runs.
                rvtApp.FailuresProcessing += new EventHandler<FailuresProcessingEventArgs>(ApplicationFailuresProcessing);

                XmlNode rootNode = xmlDoc.SelectSingleNode("InterOpToRevit");
                string sType = rootNode.Attributes["type"].Value;

                //init log infomation
                LogHelper.GetInstance().InitLogVariables(this.GbpFileName, this.OutputDirPath, sType == "family");

                // A type that matches neither "family" nor "project" imports nothing but still
                // reaches the completion log.
                if ("family" == sType)
                {
                    if (!rvtDoc.IsFamilyDocument)
                    {
                        messages = VALMEVIO_TR("只能在族文档下转换族文件!");
                        // Returning Failed here still runs the finally block, so the handler is
                        // removed and the log is saved.
                        return Result.Failed;
                    }
                    InterOpFromVALMEVIOFamily intOpFromVALMEVIOFamily = new InterOpFromVALMEVIOFamily();
                    intOpFromVALMEVIOFamily.ConvertFromVALMEVIO(rvtApp, rvtDoc, xmlDoc);
                }
                else if ("project" == sType)
                {
                    if (rvtDoc.IsFamilyDocument)
                    {
                        messages = VALMEVIO_TR("只能在项目文档下转换项目文件!");
                        return Result.Failed;
                    }
                    InterOpFromVALMEVIOProject intOpFromVALMEVIOProject = new InterOpFromVALMEVIOProject();
                    intOpFromVALMEVIOProject.ConvertFromVALMEVIO(rvtApp, rvtDoc, xmlDoc);
                }
                string Msg2 = string.Format(VALMEVIO_TR("转换完成，文件: {0}"), strGbpFileName);
                Utility.WriteToLog(Msg2);
            }
            catch (Exception e)
            {
                // Exceptions are shown to the user and swallowed, and the method still returns
                // Succeeded.
                Utility.ShowError(e);
            }
            finally
            {
                rvtApp.FailuresProcessing -= ApplicationFailuresProcessing;
                LogHelper.SaveLogRecord();
                Utility.CloseLog();
            }
            return Result.Succeeded;
        }
        public string GbpFileName
        {
            get
            {
                return m_sGbpFileName;
            }
            set
            {
                m_sGbpFileName = value;
            }
        }

        public string OutputDirPath
        {
            get
            {
                return m_sOutputDirPath;
            }
            set
            {
                m_sOutputDirPath =value;
            }
        }

        private string GetVersion(Autodesk.Revit.ApplicationServices.Application rvtApp)
        {
            return (rvtApp.VersionNumber);
        }

        /// <summary>
        /// The config flag chooses the source of the XML: the helper process when true, otherwise
        /// the native DLL called directly inside Revit.
        /// </summary>
        private string ConvertVALMEVIOToRevit(string sFileName)
        {
            String sConvertXmlAllInOne = string.Empty;
            if (ConvertConfig.GetInstance().FromVALMEVIO.CallVALMEVIOCrossProcess)
            {
                sConvertXmlAllInOne = ConvertToRevitCrossProcess(sFileName);
                return sConvertXmlAllInOne;
            }
            else
            {
                Utility.SetRvtImportBmkDllPath();
                // PtrToStringUni copies the native string up to its terminator; a zero pointer
                // yields null, which Execute treats as empty content.
                sConvertXmlAllInOne = Marshal.PtrToStringUni(ConvertToRevit(sFileName, true));
                return sConvertXmlAllInOne;
            }
        }

        private void ApplicationFailuresProcessing(object sender, FailuresProcessingEventArgs e)
        {
            FailureProcessingResult failRes = FailuresProcessing.GetInstance().ProcessFailures(e.GetFailuresAccessor());
            e.SetProcessingResult(failRes);
        }

        /// <summary>
        /// The helper must write its result to the InterOpVALMEVIOPipe pipe; Read blocks until it does.
        /// </summary>
        private string ConvertToRevitCrossProcess(string sGacFile)
        {
            // Named semaphore created with a count of 0 and a maximum of 1, so it can be released
            // only once before it is consumed.
            Semaphore sem = new Semaphore(0, 1, "InterOpVALMEVIOReadCompletion");

            string strPath = Path.Combine(Utility.GetThisDllPath(), "InterOpVALMEVIOHelper.exe");
            ProcessStartInfo startInfo = new ProcessStartInfo(strPath);

            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardInput = false;
            startInfo.RedirectStandardOutput = false;
            startInfo.RedirectStandardError = false;
            // The path is wrapped in quotes so that spaces in it stay within one argument.
            startInfo.Arguments = '\"' + sGacFile + '\"';

            var process = System.Diagnostics.Process.Start(startInfo);

            // The pipe server is created only after the helper has been started, and Read is given
            // the process.
            NamedPipeServer namedPipeServer = new NamedPipeServer("InterOpVALMEVIOPipe");
            String sConvertXmlAllInOne = namedPipeServer.Read(process);

            // Release happens after the pipe read has completed, and only then does the method
            // wait for the helper to exit and free its handle.
            sem.Release();
            process.WaitForExit();
            process.Close();
            return sConvertXmlAllInOne;
        }

        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
