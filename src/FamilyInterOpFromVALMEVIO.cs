/*
 * Runs an import command inside one Revit transaction group. The user picks a .gac, .gmc or .gbp
 * file. The file is turned into an XML string, either by a native DLL in this process or by a
 * helper executable that answers over a named pipe. The root's type attribute then sends the XML
 * to the family or the project converter. ConvertConfig is initialised before the conversion, so
 * ConvertVALMEVIOToRevit reads the current cross-process flag. A FailuresProcessing handler is
 * attached only for the span of the conversion and removed in finally, and the log is closed and
 * reopened after every run.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using InterOpVALMEVIO.Dlg;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

namespace InterOpVALMEVIO
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class FamilyInterOpFromVALMEVIO : IExternalCommand
    {
        /// <summary>
        /// The native function returns a pointer to a UTF-16 string, which ConvertVALMEVIOToRevit
        /// copies with Marshal.PtrToStringUni.
        /// </summary>
        [DllImport("BmInterOpRevitProject.dll", EntryPoint = "ConvertToRevit",CharSet = CharSet.Unicode )]
        public static extern IntPtr ConvertToRevit(string sPath, bool bInitVALMEVIO);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern bool SetDllDirectory(string dir);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern bool SetEnvironmentVariable(string name, string value);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetEnvironmentVariable(string name, StringBuilder buffer, int size);

        public Result Execute(ExternalCommandData commandData, ref string messages, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            Autodesk.Revit.ApplicationServices.Application rvtApp = uiApp.Application;
            Document rvtDoc = uiApp.ActiveUIDocument.Document;

            // 构造一个事物组以嵌入事物中
            TransactionGroup tg = new TransactionGroup(rvtDoc);
            // Transactions opened on rvtDoc while this group is active fall inside it. Each
            // RollBack below discards them together, and the Commit at the end keeps them.
            tg.Start(Utility.VALMEVIO_TR("导入BIMMAKE"));
            try
            {
                // This only logs a warning: on a 2018 release whose GetRevitVerion number is below
                // 20182, the import still goes on.
                if (rvtApp.VersionNumber == "2018" && Utility.GetRevitVerion(rvtApp) < 20182)
                {
                    Utility.WriteToLog(VALMEVIO_TR("Warning: 建议安装Revit 2018 Update 2或更高的Update，不然会影响材质外观的转换。"));
                    
                }

                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Project(*.gac,*.gmc,*.gbp)|*.gac;*.gmc;*.gbp";
                // Cancelling the file picker rolls back the still-empty group and reports
                // Succeeded rather than Cancelled.
                if (openFileDialog.ShowDialog() != DialogResult.OK)
                {
                    tg.RollBack();
                    return Result.Succeeded;
                }

                // The extra confirmation dialog appears only in project documents; in a family
                // document the picked file goes straight to conversion.
                if (!rvtDoc.IsFamilyDocument)
                {
                    ConvertAllFamilyDlg cDlg = new ConvertAllFamilyDlg();
                    if (cDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        tg.RollBack();
                        return Result.Succeeded;
                    }
                }

                // Init must run before Caption is read for the log line and before
                // ConvertVALMEVIOToRevit checks CallVALMEVIOCrossProcess.
                ConvertConfig.GetInstance().Init();

                string sGacFile = openFileDialog.FileName;
                string sMsg = String.Format(VALMEVIO_TR("开始转换(从{0}到Revit{1}，文件: {2})..."),
                    ConvertConfig.GetInstance().Caption, GetVersion(rvtApp), sGacFile);
                Utility.WriteToLog(sMsg);


                string RetStr = ConvertVALMEVIOToRevit(sGacFile);                

                // Null also lands here, since PtrToStringUni gives null when the native call
                // returns a zero pointer.
                if (string.IsNullOrEmpty(RetStr))
                {
                    Utility.WriteToLog(VALMEVIO_TR("XML的内容为空."));
                    tg.RollBack();
                    return Result.Succeeded;
                }

                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities referenced by
                // the returned text.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(RetStr);
                // The handler is attached only here, after the early returns above; finally
                // removes it on every path, and removing a handler that was never attached does
                // nothing.
                rvtApp.FailuresProcessing += ApplicationFailuresProcessing;

                XmlNode ndInterOpToRevit = xmlDoc.SelectSingleNode("InterOpToRevit");
                string sAttrValue = ndInterOpToRevit.Attributes["type"].Value;

                // The root's type attribute must match the open document kind: family XML needs a
                // family document and project XML a project document, otherwise messages is set
                // and the command returns Failed after rolling back. Any other value runs neither
                // converter, yet still logs completion and commits.
                if ("family" == sAttrValue)
                {
                    if (!rvtDoc.IsFamilyDocument)
                    {
                        messages = VALMEVIO_TR("只能在族文档下转换族文件!");
                        tg.RollBack();
                        return Result.Failed;
                    }

                    InterOpFromVALMEVIOFamily convertFamilyToVALMEVIO = new InterOpFromVALMEVIOFamily();

                    convertFamilyToVALMEVIO.ConvertFromVALMEVIO(rvtApp, rvtDoc, xmlDoc);
                }
                else if ("project" == sAttrValue)
                {

                    if (rvtDoc.IsFamilyDocument)
                    {
                        messages = VALMEVIO_TR("只能在项目文档下转换项目文件!");
                        tg.RollBack();
                        return Result.Failed;
                    }

                    InterOpFromVALMEVIOProject convertProjectToVALMEVIO = new InterOpFromVALMEVIOProject();
                    convertProjectToVALMEVIO.ConvertFromVALMEVIO(rvtApp, rvtDoc, xmlDoc);

                }

                sMsg = String.Format(VALMEVIO_TR("转换完成，文件: {0}"), sGacFile);
                Utility.WriteToLog(sMsg);
            }
            catch (Exception ex)
            {
                // After the error is shown, execution passes through finally to Commit, so changes
                // made before the exception stay in the document.
                Utility.ShowError(ex);
            }
            finally
            {
                rvtApp.FailuresProcessing -= ApplicationFailuresProcessing;
                Utility.CloseLog();
                // CloseLog is followed at once by OpenLog, so the log is open again when the
                // command returns.
                Utility.OpenLog();
            }
            tg.Commit();
            return Result.Succeeded;
        }

        /// <summary>
        /// Gives the release string, for example "2018", which is used in the start-of-conversion
        /// log line.
        /// </summary>
        private string GetVersion(Autodesk.Revit.ApplicationServices.Application rvtApp)
        {
            return rvtApp.VersionNumber;
        }


        /// <summary>
        /// 转换GBMP至Revit
        /// </summary>
        /// <param name="sFileName">*.gbp,*.gmc,*.gac</param>
        /// <returns></returns>
        private string ConvertVALMEVIOToRevit(string sFileName)
        {
            // 在当前进程转换（dll可能意外引起Revit崩溃）
            string ret = string.Empty;
            // When the config asks for it, the helper executable does the conversion and
            // ConvertToRevit is not called in this process.
            if (ConvertConfig.GetInstance().FromVALMEVIO.CallVALMEVIOCrossProcess)
            {
                ret = ConvertToRevitCrossProcess(sFileName);
                return ret;
            }

            // SetRvtImportBmkDllPath runs before ConvertToRevit, whose DLL is loaded on the first
            // call through the P/Invoke declaration; no exception handling surrounds this call
            // here.
            Utility.SetRvtImportBmkDllPath();
            ret = Marshal.PtrToStringUni(ConvertToRevit(sFileName, true));
            return ret;            
        }

        private void ApplicationFailuresProcessing(object sender, FailuresProcessingEventArgs e)
        {
            // Each failure batch raised during the conversion goes to the shared
            // FailuresProcessing instance, and its verdict becomes the processing result.
            FailureProcessingResult ret = FailuresProcessing.GetInstance().ProcessFailures(e.GetFailuresAccessor());
            e.SetProcessingResult(ret);
        }

        /// <summary>
        /// 跨进程转换
        /// </summary>
        /// <param name="sGacFile"></param>
        /// <returns></returns>
        private string ConvertToRevitCrossProcess(string sGacFile)
        {
            // The semaphore has an initial count of 0, a maximum of 1 and a fixed system-wide
            // name, so any process opening that name shares it.
            System.Threading.Semaphore semaphoreObj = new System.Threading.Semaphore(0, 1, "InterOpVALMEVIOReadCompletion");
            string strPath = Path.Combine(Utility.GetThisDllPath(), "InterOpVALMEVIOHelper.exe");

            ProcessStartInfo startInfo = new ProcessStartInfo(strPath);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardInput = false;
            startInfo.RedirectStandardOutput = false;
            startInfo.RedirectStandardError = false;
            // Quoting keeps a path with spaces as one argument: D:\in put\a.gac is passed as
            // "D:\in put\a.gac" with the quotes.
            startInfo.Arguments = "\"" + sGacFile + "\"";
            Process proc = Process.Start(startInfo);

            NamedPipeServer server = new NamedPipeServer("InterOpVALMEVIOPipe");
            // Blocks until the helper sends its result, or gives an empty string when the helper
            // exits without connecting.
            string ret = server.Read(proc);
            // The semaphore is signalled only after the result is read, so a process waiting on
            // that name can continue; WaitForExit then blocks until the helper ends, and Close
            // releases the Process object.
            semaphoreObj.Release();
            proc.WaitForExit();
            proc.Close();
            return ret;
        }

        /// <summary>
        /// Translation util.
        /// </summary>
        /// <param name="sSourceText"></param>
        /// <returns></returns>
        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
