/*
 * Runs the project-side import command without a transaction group. After the user picks a file,
 * the panel's buttons are disabled. A first progress form, parented to Revit's main window, runs
 * ConvertVALMEVIOToRevit to get XML or a sentinel word. A sentinel ends the run with a message.
 * Otherwise a second, shared progress form is sized from per-category node counts and handed to
 * the project converter while the XML is applied. Buttons are re-enabled on every path after they
 * were disabled, and the shared form is released on every path that fetched it.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;

using InterOpVALMEVIO.Dlg;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

namespace InterOpVALMEVIO
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class ProjectInterOpFromVALMEVIO : IExternalCommand
    {
        /// <summary>
        /// The native function returns a pointer to a UTF-16 string, which ConvertVALMEVIOToRevit
        /// copies with Marshal.PtrToStringUni.
        /// </summary>
        [DllImport("BmInterOpRevitProject.dll", EntryPoint = "ConvertToRevit", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConvertToRevit(string sPath, bool bInitVALMEVIO);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern bool SetDllDirectory(string dir);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern bool SetEnvironmentVariable(string name, string value);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetEnvironmentVariable(string name, StringBuilder buffer, int size);

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr childPtr, IntPtr parentPtr);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);

        /// <summary>
        /// 根据插件的状态设置 BIMMAKE 按钮的状态
        /// </summary>
        /// <param name="uiApp"></param>
        /// <param name="bVal">true-激活 false-冻结</param>
        private void SetButtonStatus(UIApplication uiApp, bool bVal)
        {
            string valmevioPanelName = VALMEVIO_TR("BIMMAKE");
            List<RibbonPanel> ribbonPanels = uiApp.GetRibbonPanels(valmevioPanelName);
            RibbonPanel panel = null;
            foreach (RibbonPanel rp in ribbonPanels)
            {
                if (rp.Name == VALMEVIO_TR("格式转换"))
                {
                    panel = rp;
                    break;
                }
            }

            if (panel == null)
            {
                return;
            }

            IList<RibbonItem> items = panel.GetItems();

            foreach (RibbonItem it in items)
            {
                it.Enabled = bVal;
            }
        }


        public Result Execute(ExternalCommandData commandData, ref string messages, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            Autodesk.Revit.ApplicationServices.Application rvtApp = uiApp.Application;
            Document rvtDoc = uiApp.ActiveUIDocument.Document;

            try
            {
                // This is the same version check as in the family command; it only logs a warning.
                if (rvtApp.VersionNumber == "2018" && Utility.GetRevitVerion(rvtApp) < 20182)
                {
                    Utility.WriteToLog(VALMEVIO_TR( "Warning: 建议安装Revit 2018 Update 2或更高的Update，不然会影响材质外观的转换。"));
                }

                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Project(*.gac,*.gmc,*.gbp)|*.gac;*.gmc;*.gbp";
                // This return comes before any button or progress state changes, so nothing needs
                // restoring.
                if (openFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return Result.Succeeded;
                }

                if (!rvtDoc.IsFamilyDocument)
                {
                    ConvertAllFamilyDlg cDlg = new ConvertAllFamilyDlg();
                    if (cDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return Result.Succeeded;
                    }
                }
                // Config is reloaded on every run, before the cross-process flag is read in
                // ConvertVALMEVIOToRevit.
                ConvertConfig.GetInstance().Init();

                string sGacFile = openFileDialog.FileName;
                string sMsg = string.Format(VALMEVIO_TR("开始转换(从{0}到Revit{1}，文件: {2})..."),
                    ConvertConfig.GetInstance().Caption, GetVersion(rvtApp), sGacFile);
                Utility.WriteToLog(sMsg);


                // From here on, every return re-enables the buttons, and so does the catch block.
                SetButtonStatus(uiApp, false);

                //Visible Main Window
                Utility.MainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
                // pf1 becomes a child of the main window handle stored just above. The same handle
                // is reused for pf2.
                ProgressForm pf1 = new ProgressForm("导入BIMMAKE");
                SetParent(pf1.Handle, Utility.MainWindowHandle);
                ShowWindow(Utility.MainWindowHandle, 3);

                pf1.SetMode1();

                //Using a delegate to read completing event
                MethodDelegate dlgtest = new MethodDelegate(ConvertVALMEVIOToRevit);
                // The progress form runs ConvertVALMEVIOToRevit on the file and returns its
                // string. That string is either XML or one of the sentinel words checked below.
                string RetStr = pf1.updateStatusWhileNotComplete(sGacFile, new MethodDelegate(ConvertVALMEVIOToRevit));
                // The form's text is read before Close and copied into pf2, so the text pf1 held
                // is continued there.
                string sText = pf1.SText;
                pf1.Close();

                // Sentinel values: ConvertToRevitCrossProcess keeps OnBmkFileFailed-style default
                // OpenBmkFileFailed when its pipe read throws, and ConvertVALMEVIOToRevit returns
                // DllNotFoundException when an exception's text names the native DLL. Each
                // sentinel shows a message or dialog, re-enables the buttons and returns
                // Succeeded.
                if (RetStr.Equals("OpenBmkFileFailed"))
                {
                    string sMessage = VALMEVIO_TR("打开gbp文档失败, 文档可能存在兼容问题，\n建议用新版Bimmake打开后保存后再尝试转换。");
                    Utility.WriteToLog(VALMEVIO_TR("打开gbp文档失败."));
                    System.Windows.Forms.MessageBox.Show(sMessage, VALMEVIO_TR("提示"));
                    SetButtonStatus(uiApp, true);
                    return Result.Succeeded;
                }

                if (RetStr.Equals("DllNotFoundException"))
                {
                    ExcepDllForm dlg = new ExcepDllForm();
                    dlg.ShowDialog();
                    SetButtonStatus(uiApp, true);
                    return Result.Succeeded;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // Any other non-XML result makes LoadXml throw, and the catch below shows the
                // error and re-enables the buttons. One such result is the empty string that
                // ConvertVALMEVIOToRevit returns after showing an unrelated exception.
                xmlDoc.LoadXml(RetStr);
                // The handler is attached only once the XML has parsed; finally detaches it on
                // every path.
                rvtApp.FailuresProcessing += ApplicationFailuresProcessing;

                XmlNode ndInterOpToRevit = xmlDoc.SelectSingleNode("InterOpToRevit");

                    // pf2 comes from GetProgressFormInstance, so it is freed with
                    // ReleaseProgressFormInstance. The mismatch returns below do that themselves,
                    // and the normal path does it after finally.
                    ProgressForm pf2 = ProgressForm.GetProgressFormInstance("导入BIMMAKE");
                    pf2.SetMode2();

                    pf2.SText = sText;
                    pf2.SText += Environment.NewLine;

                    SetParent(pf2.Handle, Utility.MainWindowHandle);
                    ShowWindow(Utility.MainWindowHandle, 3);
                    pf2.TopMost = true;
                    // The total step count is the sum of child counts across the category groups
                    // listed in getConvertInfoNodeNameCountMap.
                    int nConvertNum = getConvertInfoNodeNameCountMap(xmlDoc);
                    pf2.SetUIInfo4Total("总体进度", nConvertNum);
                    string sAttrValue = ndInterOpToRevit.Attributes["type"].Value;

                    // The type must match the document kind. On a mismatch, pf2 is closed and
                    // released, the buttons are re-enabled, messages is set and Failed is
                    // returned. Only the project converter receives pf2, through
                    // setProgressbarForm. Any other type value runs neither converter but still
                    // logs completion.
                    if ("family" == sAttrValue)
                    {
                        if (!rvtDoc.IsFamilyDocument)
                        {
                            messages = VALMEVIO_TR("只能在族文档下转换族文件!");
                            SetButtonStatus(uiApp, true);
                            pf2.Close();
                            ProgressForm.ReleaseProgressFormInstance();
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
                            SetButtonStatus(uiApp, true);
                            pf2.Close();
                            ProgressForm.ReleaseProgressFormInstance();
                            return Result.Failed;
                        }

                        InterOpFromVALMEVIOProject convertProjectToVALMEVIO = new InterOpFromVALMEVIOProject();
                        convertProjectToVALMEVIO.setProgressbarForm(pf2);
                        convertProjectToVALMEVIO.ConvertFromVALMEVIO(rvtApp, rvtDoc, xmlDoc);
                    }

                    sMsg = string.Format(VALMEVIO_TR("转换完成，文件: {0}"), sGacFile);
                    Utility.WriteToLog(sMsg);
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
                SetButtonStatus(uiApp, true);
            }
            finally
            {
                rvtApp.FailuresProcessing -= ApplicationFailuresProcessing;
                // Only closes the log; nothing in this command reopens it.
                Utility.CloseLog();
            }
            // Reached after a normal run or a handled exception. The early returns inside try that
            // come before the progress form is fetched skip the progress-form release.
            ProgressForm.ReleaseProgressFormInstance();
            SetButtonStatus(uiApp, true);
            return Result.Succeeded;
        }

        /// <summary>
        /// getConvertInfoNodeNameCountMap fills this map with each found category's child count.
        /// Tags missing from the XML get no entry, and entries from an earlier call on the same
        /// instance are kept.
        /// </summary>
        private Dictionary<string, int> m_CategoryNamesAndCount = new Dictionary<string, int>();
        /// <summary>
        /// Sums the children of each listed group. For example, Walls with 3 children, Doors with 2
        /// and no other group present gives 5, and the map becomes Walls 3, Doors 2.
        /// </summary>
        public int getConvertInfoNodeNameCountMap(XmlDocument xmlDoc)
        {
            //filter out only readable geometry nodes.
            string[] sCategoryTags = { 
                         "Walls", "VarSectionWalls", "ShearWalls","Doors","Windows", "Columns", "PointFamilys","LineFamilys",
                         "Beams","independentFoundations","pileFoundationCaps","cushionFromFamily","cushionFromInstance",
                         "Cornices", "Floors","StructureFloors","Roofs","Stairs","Railings",
                         "RaftFoundations","StripFoundations","SumpPits","StructureWallHoles",
                         "StructurePlateHoles","BrepBodys"};

            int iTotalCount = 0;

            foreach (string sNameTag in sCategoryTags)
            {
                // The leading // finds InterOpToRevit at any depth, and SelectSingleNode takes
                // only the first group for each tag. ChildNodes counts every child node, comments
                // included.
                string sNodeName = "//InterOpToRevit/" + sNameTag;
                XmlNode ndNodes = xmlDoc.SelectSingleNode(sNodeName);
                if (null == ndNodes)
                    continue;
                m_CategoryNamesAndCount[sNameTag] = ndNodes.ChildNodes.Count;
                iTotalCount += ndNodes.ChildNodes.Count;
            }
            return iTotalCount;
        }

        private Dictionary<string, int> getNodeNameAndCountMap()
        {
            return m_CategoryNamesAndCount;
        }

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
            try
            {
                // This flag was refreshed by ConvertConfig Init in Execute just before the
                // progress form called this method.
                if (ConvertConfig.GetInstance().FromVALMEVIO.CallVALMEVIOCrossProcess)
                {
                    ret = ConvertToRevitCrossProcess(sFileName);
                    return ret;
                }

                Utility.SetRvtImportBmkDllPath();
                // bInitVALMEVIO is true on every call from here.
                ret = Marshal.PtrToStringUni(ConvertToRevit(sFileName, true));
                return ret;
            }
            catch (Exception ex)
            {
                // Any exception whose text mentions BmInterOpRevitProject.dll becomes the
                // DllNotFoundException sentinel, whatever its type. Other exceptions are shown,
                // and ret stays empty.
                if (ex.ToString().Contains("BmInterOpRevitProject.dll"))
                {
                    ret = "DllNotFoundException";
                }
                else
                {
                    Utility.ShowError(ex);
                }
                return ret;
            }
        }

        private void ApplicationFailuresProcessing(object sender, FailuresProcessingEventArgs e)
        {
            // Each failure batch goes to the FailuresProcessing singleton, and its result is
            // applied.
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
            // ret starts as the OpenBmkFileFailed sentinel, so a throwing pipe read still yields a
            // value that Execute recognises.
            string ret = "OpenBmkFileFailed";
            System.Threading.Semaphore semaphoreObj = new System.Threading.Semaphore(0, 1, "InterOpVALMEVIOReadCompletion");
            string strPath = Path.Combine(Utility.GetThisDllPath(), "InterOpVALMEVIOHelper.exe");

            ProcessStartInfo startInfo = new ProcessStartInfo(strPath);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardInput = false;
            startInfo.RedirectStandardOutput = false;
            startInfo.RedirectStandardError = false;
            startInfo.Arguments = "\"" + sGacFile + "\"";
            // Process.Start sits outside the try block, so a missing helper executable throws to
            // ConvertVALMEVIOToRevit's catch, which handles it there.
            Process proc = Process.Start(startInfo);

            try
            {
                NamedPipeServer server = new NamedPipeServer("InterOpVALMEVIOPipe");
                // Blocks until the helper writes the result to the named pipe, or exits without
                // connecting.
                ret = server.Read(proc);
                // The semaphore is released after the read, so a process waiting on that name can
                // go on. Any exception in this block is swallowed, and ret keeps its sentinel if
                // Read itself threw.
                semaphoreObj.Release();
                proc.WaitForExit();
            }
            catch (Exception)
            {            	
            }
            // Close runs whether or not the try block threw. It frees the Process object's
            // resources without stopping the helper.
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
