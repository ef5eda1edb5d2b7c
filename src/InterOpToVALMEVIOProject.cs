/*
 * Exports the open Revit document into an XML description plus files, which are packed into a
 * .2gac zip chosen by the user. ConvertToVALMEVIO runs the steps in a fixed order: InitXml builds
 * the root element, the family parser fills the shared m_xmlDoc and sets the temporary directory,
 * and the level, grid, model curve, surface and instance parsers then add to the same document.
 * The XML is saved into the temporary directory, which is zipped through the native Compress.dll.
 * Everything runs inside a transaction group that is rolled back at the end, so document changes
 * made during export are undone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using InterOpVALMEVIO.ParseProject;
using InterOpVALMEVIO.ParseFamily;

namespace InterOpVALMEVIO
{
    /// <summary>
    /// 工程SceneGBMP格式文件导入类。
    /// </summary>
    public class InterOpToVALMEVIOProject
    {
        public static int fileNamePostfix = 0;
        /// <summary>
        /// 打断墙
        /// </summary>
        public const bool kBRICKING_SUPPORT = true;
        #region Dll函数方法
        /// <summary>
        /// Native export from Compress.dll, taking Unicode strings with stdcall; it zips a source
        /// directory into the destination file under the given entry name.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Compress.dll", EntryPoint = "ZipDirectory", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern void ZipDirectory(string sSrcDirName, string sDestZipFileName, string sEntryName);
        #endregion
        #region 转换主方法

        /// <summary>
        /// Sets the shared m_rvtDoc before any step, since InitXml and every parser read it.
        /// </summary>
        public string ConvertToVALMEVIO(Document rvtDoc)
        {
            m_rvtDoc = rvtDoc;
            // The group is rolled back in finally, so any transactions the parsers commit are
            // undone and only the written files remain.
            TransactionGroup txGp = new TransactionGroup(m_rvtDoc, "Convert project group");
            txGp.Start();
            string sTempDir = string.Empty;   //获取zip路径
            try
            {
                //1.生成Xml头。
                InitXml();

                // The same element list feeds ConvertFamily and ConvertFamilyInstances, so the
                // families and instances are taken from one collection.
                IList<Element> listFamilyInstance = Utility.FindAllElement(m_rvtDoc);//处理族

                //2.转换族。
                ConvertFamily(listFamilyInstance, ref sTempDir);

                //3.转换level。
                ConvertLevel();

                //4.转换grid。
                ConvertGrid();

                //创建图元
                ConvertModelCurve();

                //创建面
                ConvertSurface();

                //5.转换实例族
                ConvertFamilyInstances(listFamilyInstance);

                //保存xml。
                string sZipFile = string.Empty;
                // If the user cancels the dialog, sZipFile stays empty, no XML is written, and
                // CreateZipFile does nothing.
                SaveProjectXml(sTempDir, ref sZipFile);

                CreateZipFile(sTempDir, sZipFile);
            }
            catch (Exception ex)
            {
                // Errors are shown and not rethrown; the rollback and directory cleanup still run.
                Utility.ShowError(ex);
            }
            finally
            {
                txGp.RollBack();
                // The temporary directory is queued for deletion through DataHelper whatever the
                // outcome.
                InterOpVALMEVIO.CreateProject.DataHelper.AddNeedDelDirPath(sTempDir);
            }

            // Returns an empty string on every path.
            return string.Empty;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// 初始化Xml文件
        /// </summary>
        private void InitXml()
        {
            try
            {
                // A fresh document is built for each conversion, with a root carrying version,
                // title (the Revit document title) and type "project".
                m_xmlDoc = new XmlDocument();

                m_xmlDoc.LoadXml(@"<InterOpToVALMEVIO></InterOpToVALMEVIO>");

                XmlNode root = m_xmlDoc.SelectSingleNode("InterOpToVALMEVIO");

                XmlAttribute attrVer = m_xmlDoc.CreateAttribute("version");
                attrVer.Value = "1.0001";
                root.Attributes.Append(attrVer);

                XmlAttribute attrTitle = m_xmlDoc.CreateAttribute("title");
                attrTitle.Value = m_rvtDoc.Title;
                root.Attributes.Append(attrTitle);

                XmlAttribute attrType = m_xmlDoc.CreateAttribute("type");
                attrType.Value = "project";
                root.Attributes.Append(attrType);
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }
        }

        /// <summary>
        /// 转换族到GBMP格式
        /// </summary>
        private void ConvertFamily(IList<Element> listFamilyInstance, ref string sTempDir)
        {
            // Sets sTempDir through ref, and later steps write into that directory.
            ParseProject.ParseFamily parseFamily = new ParseProject.ParseFamily(m_rvtDoc, m_xmlDoc);
            parseFamily.Parse(listFamilyInstance, ref sTempDir);
        }

        /// <summary>
        /// 转换水平面。
        /// </summary>
        private void ConvertLevel()
        {
            ParseProject.ParseLevel parseLevel = new ParseProject.ParseLevel(m_rvtDoc, m_xmlDoc);
            parseLevel.Parse();
        }

        /// <summary>
        /// 转换网格。
        /// </summary>
        private void ConvertGrid()
        {
            ParseGrid parseGrid = new ParseGrid(m_rvtDoc, m_xmlDoc);
            parseGrid.Parse();
        }

        /// <summary>
        /// 转换模型线
        /// </summary>
        private void ConvertModelCurve()
        {
            ParseModelCurve parseModelCurve = new ParseModelCurve(m_rvtDoc, m_xmlDoc);
            parseModelCurve.Parse();
        }

        /// <summary>
        /// 转换面模型
        /// </summary>
        private void ConvertSurface()
        {
            ParseSurface parseSurface = new ParseSurface(m_rvtDoc, m_xmlDoc);
            parseSurface.Parse();
        }

        /// <summary>
        /// 转换墙。
        /// </summary>
        private void ConvertWall()
        {
            ParseWall parseWall = new ParseWall(m_rvtDoc, m_xmlDoc);
            parseWall.Parse();
        }

        /// <summary>
        /// 转换实例族。
        /// </summary>
        private void ConvertFamilyInstances(IList<Element> listFamilyInstance)
        {
            ParseProject.ParseInstance parseInstance = new ParseProject.ParseInstance(m_rvtDoc, m_xmlDoc);
            parseInstance.Parse(listFamilyInstance);
        }
        /// <summary>
        /// 转换楼板。
        /// </summary>
        private void ConvertFloor()
        {
            ParseProject.ParseFloor parseFloor = new ParseProject.ParseFloor(m_rvtDoc, m_xmlDoc);
            parseFloor.Parse();
        }

        /// <summary>
        /// 转换房顶。
        /// </summary>
        private void ConvertRoof()
        {
            ParseProject.ParseRoof parseRoof = new ParseProject.ParseRoof(m_rvtDoc, m_xmlDoc);
            parseRoof.Parse();
        }


        /// <summary>
        /// 转换楼梯
        /// </summary>
        private void ConvertStairs()
        {
            ParseProject.ParseStairs parseStairs = new ParseProject.ParseStairs(m_rvtDoc, m_xmlDoc);
            parseStairs.Parse();
        }

        /// <summary>
        /// 转换栏杆
        /// </summary>
        private void ConvertRailings()
        {
            ParseProject.ParseRailings parseRailings = new ParseProject.ParseRailings(m_rvtDoc, m_xmlDoc);
            parseRailings.Parse();
        }

        /// <summary>
        /// 转换开孔
        /// </summary>
        private void ConvertOpening()
        {
            ParseProject.ParseOpening parseOpening = new ParseProject.ParseOpening(m_rvtDoc, m_xmlDoc);
            parseOpening.Parse();
        }

        /// <summary>
        /// 保存xml
        /// </summary>
        private void SaveProjectXml(string sTempDir, ref string sZipFile)
        {
            #region 弹出框，确定路径
            // Asks for the target .2gac path before anything is written.
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "Project(*.2gac)|*.2gac";
            if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)  //选择取消按钮时 自动退出
                return;
            sZipFile = saveFileDialog.FileName;
            #endregion
            // The XML ends up at <temp>\Project\InterOpToVALMEVIO.xml, inside the directory that
            // gets zipped.
            string sProjDir = Path.Combine(sTempDir, "Project");
            if (!Directory.Exists(sProjDir))
            {
                Directory.CreateDirectory(sProjDir);
            }

            sProjDir = Path.Combine(sProjDir, "InterOpToVALMEVIO.xml");
            m_xmlDoc.Save(sProjDir);
        }

        /// <summary>
        /// 将临时文件夹压缩成zip
        /// </summary>
        /// <param name="sTempDir"></param>
        /// <param name="sZipFile"></param>
        private void CreateZipFile(string sTempDir, string sZipFile)
        {
            // Nothing is zipped when either the temporary directory or the target path is empty.
            if (sTempDir.Length == 0 || sZipFile.Length == 0)
                return;

            ZipDirectory(sTempDir, sZipFile, "revit2VALMEVIO");
        }

        #endregion

        #region private data
        /// <summary>
        /// Both fields are shared by all the conversion steps and are set at the start of
        /// ConvertToVALMEVIO.
        /// </summary>
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;
        #endregion
    }

}
