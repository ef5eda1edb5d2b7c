/*
 * Sets up the plug-in when Revit starts. It reads a behaviour XML next to the assembly to set one
 * flag. It creates a ribbon tab and panel holding project import and export, family import and
 * export, and a config button when ConvertConfig allows it. It hooks the document open, create and
 * change events. Each of these events passes the document kind to ChangeIcon, which finds the
 * panel again by the same translated names and shows only the buttons for that kind. The
 * UIControlledApplication is kept in a property because ChangeIcon needs it long after OnStartup
 * returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.UI;

using InterOpVALMEVIO.Dlg;


namespace InterOpVALMEVIO
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class InterOpApp : IExternalApplication
    {
        /// <summary>
        /// This flag is set once in OnStartup from the behaviour file. It decides whether
        /// ChangeIcon shows the project export button in project documents.
        /// </summary>
        private bool m_bInHouse = false;

        #region interface

        // OnStartup
        public Result OnStartup(UIControlledApplication application)
        {
            // Getting the folder of the DLL file
            string codeBase
              = System.Reflection.Assembly.GetExecutingAssembly().Location;

            // Getting the path where the configuring XML file will be written
            string sBehaviorPath = System.IO.Path.Combine(Utility.GetThisDllPath(), "bimmake_behavior_config.xml");

            // Examine the XML file to know if this is the In-House version
            m_bInHouse = isInHouseType(sBehaviorPath);
            // Register to Document changes

            application.ControlledApplication.DocumentOpened +=
                  new EventHandler<DocumentOpenedEventArgs>(
            ControlledApplication_DocumentOpened);
            // All three events lead to ChangeIcon. DocumentChanged fires on edits as well, so
            // visibility is recomputed after every change and not only when a document is opened
            // or created.
            application.ControlledApplication.DocumentCreated +=
                   new EventHandler<DocumentCreatedEventArgs>(
             ControlledApplication_DocumentCreated);
            application.ControlledApplication.DocumentChanged +=
                   new EventHandler<DocumentChangedEventArgs>(
              ControlledApplication_DocumentChanged);

            // Record the UIControlledApplication for later use
            this.CurrentUIApplication = application;

            // Catch the exception caused by the user creating 20 panels.
            try
            {
                // The tab name and the panel name below come from the same VALMEVIO_TR calls that
                // ChangeIcon and the project import command use to find the panel again. They must
                // stay equal, or those lookups miss.
                string strVALMEVIOTab = VALMEVIO_TR("BIMMAKE");
                application.CreateRibbonTab(strVALMEVIOTab);

                RibbonPanel panel = application.CreateRibbonPanel(strVALMEVIOTab, VALMEVIO_TR("格式转换"));
                // create a PushButtonData
                PushButtonData buttonInputData = new PushButtonData("ProjectInterOpFromVALMEVIO",
                                                                Utility.VALMEVIO_TR("导入BIMMAKE"),
                                                                codeBase,
            "InterOpVALMEVIO.ProjectInterOpFromVALMEVIO");

                // The PushButtonData names (ProjectInterOpFromVALMEVIO and so on) are what
                // ChangeIcon later compares against RibbonItem.Name. Renaming one here hides or
                // shows the wrong button.
                RibbonItem projectItemImport = panel.AddItem(buttonInputData);
                PushButton buttonInput = projectItemImport as PushButton;
                buttonInput.ToolTip = VALMEVIO_TR("导入BIMMAKE");
                buttonInput.LongDescription = VALMEVIO_TR("导入BIMMAKE");
                // A missing resource only leaves the button without a large image. Otherwise the
                // stream is decoded into a GDI+ bitmap and converted by Bmp2BmpImg, because
                // LargeImage takes a WPF ImageSource.
                Stream GBPIconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("InterOpVALMEVIO.Resources.GBP32.png");

                if (GBPIconStream != null)
                {
                    System.Drawing.Bitmap bitMap = new System.Drawing.Bitmap(GBPIconStream);
                    buttonInput.LargeImage = Bmp2BmpImg(bitMap) as System.Windows.Media.ImageSource;
                }

                // Create a button data for the ExportBIMMAKECommand
                PushButtonData buttonOutputData =
                  new PushButtonData("ProjectInterOpToVALMEVIO",
                  Utility.VALMEVIO_TR("导出BIMMAKE"), codeBase,
                  "InterOpVALMEVIO.ProjectInterOpToVALMEVIO");

                RibbonItem projectItemExport = panel.AddItem(buttonOutputData);
                PushButton buttonOutput = projectItemExport as PushButton;
                
                #region Config
                buttonOutput.ToolTip = VALMEVIO_TR("导出BIMMAKE");
                buttonOutput.LongDescription = VALMEVIO_TR("导出BIMMAKE");
                // Project export uses the same GBP32.png resource as project import.
                Stream exportProjectIcon = Assembly.GetExecutingAssembly().GetManifestResourceStream("InterOpVALMEVIO.Resources.GBP32.png");
                if (null != exportProjectIcon)
                {
                    System.Drawing.Bitmap bitMap = new System.Drawing.Bitmap(exportProjectIcon);
                    buttonOutput.LargeImage = Bmp2BmpImg(bitMap) as System.Windows.Media.ImageSource;
                }
                #endregion

                // Family
                PushButtonData pbdFamInput =
                    new PushButtonData("FamilyInterOpFromVALMEVIO",
                        Utility.VALMEVIO_TR("导入BIMMAKE"),
                        codeBase,
                        "InterOpVALMEVIO.FamilyInterOpFromVALMEVIO");

                 // Family import and export get their own icons. All four buttons start visible
                 // until the first document event runs ChangeIcon.
                 RibbonItem familyItemImport = panel.AddItem(pbdFamInput);
                 PushButton buttonFamilyInput = familyItemImport as PushButton;

                 buttonFamilyInput.ToolTip = VALMEVIO_TR("导入BIMMAKE");
                 buttonFamilyInput.LongDescription = VALMEVIO_TR("导入BIMMAKE");
                 Stream importFamilyIcon = Assembly.GetExecutingAssembly().GetManifestResourceStream("InterOpVALMEVIO.Resources.GAC2Revit.png");
                 if (null != importFamilyIcon)
                 {
                     System.Drawing.Bitmap bitMap = new System.Drawing.Bitmap(importFamilyIcon);
                     buttonFamilyInput.LargeImage = Bmp2BmpImg(bitMap) as System.Windows.Media.ImageSource;
                 }

                 PushButtonData pbdFamOutput =
                     new PushButtonData("FamilyInterOpToVALMEVIO",
                         Utility.VALMEVIO_TR("导出BIMMAKE"),
                         codeBase,
                         "InterOpVALMEVIO.FamilyInterOpToVALMEVIO");

                RibbonItem familyItemExport = panel.AddItem(pbdFamOutput);
                PushButton buttonFamilyOutput = familyItemExport as PushButton;                                  

                buttonFamilyOutput.ToolTip = VALMEVIO_TR("导出BIMMAKE");
                buttonFamilyOutput.LongDescription = VALMEVIO_TR("导出BIMMAKE");
                Stream exportFamilyIcon = Assembly.GetExecutingAssembly().GetManifestResourceStream("InterOpVALMEVIO.Resources.Revit2GAC.png");
                if (null != exportFamilyIcon)
                {
                    System.Drawing.Bitmap bitMap = new System.Drawing.Bitmap(exportFamilyIcon);
                    buttonFamilyOutput.LargeImage = Bmp2BmpImg(bitMap) as System.Windows.Media.ImageSource;
                }

                // The config button is added only when ShowConfigDialog returns true. ChangeIcon
                // later hides every item that is not one of the two buttons for the current
                // document kind, and this includes InterOpConfig.
                if (ConvertConfig.GetInstance().ShowConfigDialog())
                {
                    // Create a button data for the config command
                    PushButtonData buttonConfigData =
                      new PushButtonData("InterOpConfig",
                      Utility.VALMEVIO_TR("配置"), codeBase,
                      "InterOpVALMEVIO.InterOpConfig");
                    RibbonItem projectItemConfig = panel.AddItem(buttonConfigData);
                    PushButton buttonConfig = projectItemConfig as PushButton;
                    buttonConfig.ToolTip = VALMEVIO_TR("配置");
                    buttonConfig.LongDescription = VALMEVIO_TR("配置");
                }
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException e)
            {
                // Any Revit InvalidOperationException raised while building the ribbon ends here.
                // It is logged, a message box is shown, and OnStartup returns Cancelled, with the
                // items already added left in place.
                Utility.WriteToLog(e.Message);
                MessageBox.Show(VALMEVIO_TR("创建的自定义选项卡已经超过20个，请移除部分后再运行。"), VALMEVIO_TR("VALMEVIO"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return Result.Cancelled;
            }            
            return Result.Succeeded;
        }


        // OnShutdown
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
        #endregion


        /// <summary>
        /// 转换Bmp到BmpImg
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        private System.Windows.Media.Imaging.BitmapImage Bmp2BmpImg(System.Drawing.Bitmap bmp)
        {
            // The bitmap is re-encoded as PNG into memory and rewound, because BitmapImage reads
            // StreamSource from its current position.
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                System.Windows.Media.Imaging.BitmapImage ans = new System.Windows.Media.Imaging.BitmapImage();
                ans.BeginInit();
                // OnLoad makes EndInit read the whole stream, so the image stays valid after the
                // using block disposes the MemoryStream. Freeze then makes it read-only and usable
                // from other threads.
                ans.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                ans.StreamSource = ms;
                ans.EndInit();
                ans.Freeze();
                return ans;
            }
        }

        /// <summary>
        /// 根据插件类型配置文件确定当前插件是否是In-House版本
        /// </summary>
        /// <param name="filePath">插件类型配置文件的路径</param>
        /// <returns>true-In-House版本，false-不是In-House版本</returns>
        private bool isInHouseType(string filePath)
        {
            // The file is expected to hold ConfigRecord elements directly under a ConfigRoot root
            // element. For example, <ConfigRecord name="ProductType" value="gcmp_InHourse"/> makes
            // the method return true, and any other name and value pair is ignored.
            const string CONFIG_RECORD_NODE = "/ConfigRoot/ConfigRecord";
            const string ATTRIBUTE_NAME = "name";
            const string ATTRIBUTE_VALUE = "value";
            const string RECORD_PRODUCT_TYPE = "ProductType";
            const string VALUE_IN_HOUSE = "gcmp_InHourse";

            bool bIsInHouse = false;
            // A missing file gives false, with no error.
            if (File.Exists(filePath))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, references to external DTDs or entities in the file are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(filePath);
                if (doc != null)
                {
                    XmlNodeList recordList = doc.SelectNodes(CONFIG_RECORD_NODE);
                    // The loop stops at the first matching record. The == comparison is ordinal
                    // and case-sensitive, so productType or gcmp_inhourse would not match.
                    foreach (XmlNode node in recordList)
                    {
                        string sRecordName = node.Attributes[ATTRIBUTE_NAME].Value.ToString();
                        string sRecordValue = node.Attributes[ATTRIBUTE_VALUE].Value.ToString();
                        if (sRecordName == RECORD_PRODUCT_TYPE && sRecordValue == VALUE_IN_HOUSE)
                        {
                            bIsInHouse = true;
                            break;
                        }
                    }
                }
            }
            return bIsInHouse;
        }

        /// <summary>
        /// 在选择打开不同类型之后改变 BIMMAKE 组件中不同功能的状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ControlledApplication_DocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            // Open and create events both decide by the new document's kind; anything that is not
            // a family document counts as a project.
            bool isProjectDoc = !e.Document.IsFamilyDocument;
            ChangeIcon(isProjectDoc);
        }

        /// <summary>
        /// 在选择创建不同类型之建之后改变 BIMMAKE 组件中不同功能的状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ControlledApplication_DocumentCreated(object sender, DocumentCreatedEventArgs e)
        {
            bool isProjectDoc = !e.Document.IsFamilyDocument;
            ChangeIcon(isProjectDoc);
        }

        /// <summary>
        /// 在文档变化之后改变 BIMMAKE 组件中不同功能的状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ControlledApplication_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // GetDocument gives the document that raised the change, so visibility follows
            // whichever document changed last.
            bool isProjectDoc = !e.GetDocument().IsFamilyDocument;
            ChangeIcon(isProjectDoc);
        }

        /// <summary>
        /// 改变 BIMMAKE 组件中不同功能的状态
        /// </summary>
        /// <param name="isProjectDoc"></param>
        private void ChangeIcon(bool isProjectDoc)
        {
            // Returns quietly if OnStartup has not yet stored the application.
            if (null == this.CurrentUIApplication)
                return;

            string valmevioPanelName = Utility.VALMEVIO_TR("BIMMAKE");
            // The panel is looked up under the same translated tab and panel names that OnStartup
            // created. If it is absent, an error is logged and no visibility changes.
            List<RibbonPanel> ribbonPanels = this.CurrentUIApplication.GetRibbonPanels(valmevioPanelName);
            RibbonPanel panel = null;
            foreach (RibbonPanel rp in ribbonPanels)
            {
                if (rp.Name == Utility.VALMEVIO_TR("格式转换"))
                {
                    panel = rp;
                    break;
                }
            }

            if (null == panel)
            {
                Utility.WriteToLog(Utility.VALMEVIO_TR("bimmake导入导出插件加载错误！"));
                return;
            }

                IList<RibbonItem> items = panel.GetItems();
                // Each name is passed through VALMEVIO_TR before comparison, so a match needs
                // VALMEVIO_TR to return these names exactly as given.
                foreach (RibbonItem it in items)
                {
                    if (isProjectDoc)
                    {
                        if (it.Name == Utility.VALMEVIO_TR("ProjectInterOpFromVALMEVIO"))
                            it.Visible = true;
                        if (it.Name == Utility.VALMEVIO_TR("ProjectInterOpToVALMEVIO"))
                        {
                            // For example, in a project document with m_bInHouse false,
                            // ProjectInterOpFromVALMEVIO is the only visible item. With m_bInHouse
                            // true, ProjectInterOpToVALMEVIO is visible too.
                            if (m_bInHouse)
                            {
                                it.Visible = true;
                            }
                            else
                            {
                                it.Visible = false;
                            }
                        }

                        // This catch-all hides every other item in a project document: both family
                        // buttons and, when present, InterOpConfig.
                        if (it.Name != Utility.VALMEVIO_TR("ProjectInterOpFromVALMEVIO") && it.Name != Utility.VALMEVIO_TR("ProjectInterOpToVALMEVIO"))
                        {
                            it.Visible = false;
                        }
                    }
                    else
                    {
                        // In a family document both family buttons are shown, whatever m_bInHouse
                        // holds.
                        if (it.Name == Utility.VALMEVIO_TR("FamilyInterOpFromVALMEVIO"))
                            it.Visible = true;
                        if (it.Name == Utility.VALMEVIO_TR("FamilyInterOpToVALMEVIO"))
                            it.Visible = true;

                        // This hides both project buttons and InterOpConfig whenever a family
                        // document drives the update.
                        if (it.Name != Utility.VALMEVIO_TR("FamilyInterOpFromVALMEVIO") && it.Name != Utility.VALMEVIO_TR("FamilyInterOpToVALMEVIO"))
                        {
                            it.Visible = false;
                        }
                    }
                }                    
        }

        #region utility
        /// <summary>
        /// Translation util.
        /// </summary>
        /// <param name="sSourceText"></param>
        /// <returns></returns>
        private string VALMEVIO_TR(string sSourceText)
        {
            // Forwards to Utility.VALMEVIO_TR, so calls in this class can omit the class name.
            return Utility.VALMEVIO_TR(sSourceText);
        }
        #endregion

        /// <summary>
        /// Ribbon item 用于处理导出 Project 和 Family
        /// </summary>
        private RibbonItem ExportBIMMAKERibbonItem { get; set; }

        /// <summary>
        /// 应用程序
        /// </summary>
        private UIControlledApplication CurrentUIApplication { get; set; }
    }
}
