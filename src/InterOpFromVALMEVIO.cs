/*
 * Implements the Revit command that imports a .gac or .gmc file. The user picks the file, a native
 * converter turns it into InterOp XML, and the root type attribute sends that XML to the family or
 * project importer. The XML comes either in-process from the InterOpRevitProject.dll export, after
 * the DLL search directory and PATH are extended, or from a helper executable through a named
 * pipe. Revit failures raised during the import go to the FailuresProcessing singleton, and the
 * log is closed and reopened when the command ends.
 */
using System;
using System.Text;

using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using System.Xml;
using Autodesk.Revit.ApplicationServices;
using System.Threading;

using System.Windows.Forms;
using Autodesk.Revit.DB.Events;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using InterOpVALMEVIO.Dlg;

namespace InterOpVALMEVIO
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class InterOpFromVALMEVIO:IExternalCommand
    {
        /// <summary>
        /// Native export that converts the file at sPath and returns a pointer to a null-terminated
        /// UTF-16 XML string.
        /// </summary>
        [DllImport("InterOpRevitProject.dll", EntryPoint = "ConvertToRevit", CharSet = CharSet.Unicode)]
        public static extern IntPtr ConvertToRevit(string sPath,bool bInitVALMEVIO);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern bool SetDllDirectory(string dir);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SetEnvironmentVariable(string name, string value);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetEnvironmentVariable(string name, System.Text.StringBuilder buffer, int size);

        public Result Execute(ExternalCommandData commandData, ref string messages, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            Autodesk.Revit.ApplicationServices.Application rvtApp = uiApp.Application;
            Document rvtDoc = uiApp.ActiveUIDocument.Document;
            try
            {
                // On Revit 2018 builds that Utility.GetRevitVerion ranks below 20182, only a
                // warning is logged and the import still runs.
                if (rvtApp.VersionNumber == "2018" && Utility.GetRevitVerion(rvtApp) < 20182)
                {
                    Utility.WriteToLog(VALMEVIO_TR("Warning: 建议安装Revit 2018 Update 2或更高的Update，不然会影响材质外观的转换。"));
                }

                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Project(*.gac,*.gmc)|*.gac;*.gmc";

                // Cancelling either dialog ends the command as Succeeded rather than Cancelled.
                if (openFileDialog.ShowDialog() != DialogResult.OK)
                    return Result.Succeeded;

                if (!rvtDoc.IsFamilyDocument)
                {
                    ConvertAllFamilyDlg convertAllFamilyDlg = new ConvertAllFamilyDlg();
                    if (convertAllFamilyDlg.ShowDialog() != DialogResult.OK)
                    {
                        return Result.Succeeded;
                    }
                }

                // Initialised before ConvertVALMEVIOToRevit reads it to choose the conversion
                // route.
                ConvertConfig.GetInstance().Init();

                string sFileName = openFileDialog.FileName;
                string sMsg = string.Format(VALMEVIO_TR("开始转换(从{0}到Revit{1}，文件: {2})..."), ConvertConfig.GetInstance().Caption, GetVersion(rvtApp), sFileName);
                Utility.WriteToLog(sMsg);

                string xmlContent = ConvertVALMEVIOToRevit(sFileName);

                // An empty result is logged and the command ends without touching the document.
                if (string.IsNullOrEmpty(xmlContent))
                {
                    Utility.WriteToLog(VALMEVIO_TR("XML的内容为空."));
                    return Result.Succeeded;
                }
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlContent);

                rvtApp.FailuresProcessing += ApplicationFailuresProcessing;

                 XmlNode node = doc.SelectSingleNode("InterOpToRevit");
                 string sType = node.Attributes["type"].Value;
                 // A family file needs a family document and a project file a project document. On
                 // a mismatch, messages is set and Failed is returned, which Revit reports to the
                 // user. Any other type value only logs the completion message.
                 if ("family" == sType)
                 {
                     if (!rvtDoc.IsFamilyDocument)
                     {
                         messages = VALMEVIO_TR("只能在族文档下转换族文件!");
                         return Result.Failed;
                     }
                     InterOpFromVALMEVIOFamily fromVALMEVIOFamily = new InterOpFromVALMEVIOFamily();
                     fromVALMEVIOFamily.ConvertFromVALMEVIO(rvtApp, rvtDoc, doc);
                 }
                 else if ("project" == sType)
                 {
                     if (rvtDoc.IsFamilyDocument)
                     {
                         messages = VALMEVIO_TR("只能在项目文档下转换项目文件!");
                         return Result.Failed;
                     }
                     InterOpFromVALMEVIOProject fromVALMEVIOFamily = new InterOpFromVALMEVIOProject();
                     fromVALMEVIOFamily.ConvertFromVALMEVIO(rvtApp, rvtDoc, doc);
                 } 

                sMsg = string.Format(VALMEVIO_TR("转换完成，文件: {0}"), sFileName);
                Utility.WriteToLog(sMsg);
            }
            catch (System.Exception ex)
            {
                Utility.ShowError(ex);
            }
            finally
            {
                // Runs on every exit, including the Failed returns inside try.
                rvtApp.FailuresProcessing -= ApplicationFailuresProcessing;
                Utility.CloseLog();
                Utility.OpenLog();
            }

            // Exceptions are shown by Utility.ShowError and still end as Succeeded.
            return Result.Succeeded;
        }

        string GetVersion(Autodesk.Revit.ApplicationServices.Application rvtApp)
        {
            string sVersion = rvtApp.VersionNumber;
            return sVersion;
        }

       /// <summary>
       /// The configuration picks the route. Either way the XML text is returned, and Execute
       /// checks whether it is empty.
       /// </summary>
       string ConvertVALMEVIOToRevit( string sFileName)
        {
            string xmlContent = string.Empty;
            if (ConvertConfig.GetInstance().FromVALMEVIO.CallVALMEVIOCrossProcess)
            {
                xmlContent = ConvertToRevitCrossProcess(sFileName);
                return xmlContent;
            }
            else
            {
                SetPath();
                IntPtr ptr = ConvertToRevit(sFileName,true);
                xmlContent = Marshal.PtrToStringUni(ptr);
                return xmlContent;
            }
        }    

        /// <summary>
        /// Lets the native converter find its libraries: the Teigha folder beside this assembly
        /// becomes the DLL search directory, and the sdk folder is appended to this process's PATH.
        /// A ';' is added only when PATH is non-empty and does not already end in one, so a PATH of
        /// X becomes X;&lt;assembly folder&gt;\sdk. Each call appends the folder again.
        /// </summary>
        void SetPath()
        {
            string sDllDir = System.IO.Path.Combine(Utility.GetThisDllPath(), "Teigha");
            
            SetDllDirectory(sDllDir);

            string sOldPath = GetEnvironmentVar("path");
            if (sOldPath.Length > 0)
            {
                if (sOldPath[sOldPath.Length - 1] != ';')
                    sOldPath += ";";
            }
            string sNewPath = System.IO.Path.Combine(Utility.GetThisDllPath(), "sdk");
            sOldPath += sNewPath;

            SetEnvironmentVariable("path", sOldPath);
        }
        
        /// <summary>
        /// Reads PATH through the Win32 call, which returns 0 when the variable is missing or the
        /// call fails. If the 2048-character buffer is too small, it returns the size needed, and
        /// the buffer is grown to that and read again.
        /// </summary>
        string GetEnvironmentVar(string sName)
        {
            System.Text.StringBuilder value = new System.Text.StringBuilder(2048);
            int ret = GetEnvironmentVariable("path", value, 2048);
            if (ret == 0)
                return string.Empty;

            if (2048 < ret)
            {
                value = new System.Text.StringBuilder(ret + 1);
                ret = GetEnvironmentVariable("path", value, ret+1);
                if (ret == 0)
                {
                    return string.Empty;
                }
            }
            return value.ToString();
        }

        /// <summary>
        /// Sends each failure batch Revit raises to the FailuresProcessing singleton and applies
        /// the result it returns.
        /// </summary>
        void ApplicationFailuresProcessing(object sender, FailuresProcessingEventArgs e)
        {
            FailureProcessingResult res = FailuresProcessing.GetInstance().ProcessFailures(e.GetFailuresAccessor());
            e.SetProcessingResult(res);
        }

        string ConvertToRevitCrossProcess(string sGacFile)
        {
            // Named semaphore with initial count 0 and maximum 1. It is released once the XML has
            // been read, which signals any process waiting on the same name.
            Semaphore semaphore = new Semaphore(0, 1, "InterOpVALMEVIOReadCompletion");

            //创建进程实例
            string sHelperExe = System.IO.Path.Combine(Utility.GetThisDllPath(), "InterOpVALMEVIOHelper.exe");
            ProcessStartInfo info = new ProcessStartInfo(sHelperExe);
            info.UseShellExecute = false; //如果为true不能将standardOutput定向给StreamReader
            info.CreateNoWindow = true;   //不创建窗口
            info.RedirectStandardInput = false;
            info.RedirectStandardOutput = false;
            info.RedirectStandardError = false;
            // The path is quoted so that a path with spaces reaches the helper as one argument.
            info.Arguments = "\"" + sGacFile + "\"";
            Process process = Process.Start(info);

            //读数据
            NamedPipeServer ps = new NamedPipeServer("InterOpVALMEVIOPipe");
            // The pipe read blocks until the helper process has written its XML, or has exited
            // without connecting.
            string xmlContent = ps.Read(process);
            semaphore.Release();
          
            // The command does not go on until the helper has exited and its handle is closed.
            process.WaitForExit();
            process.Close();

            return xmlContent;
        }

        string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
