/*
 * Retries the source elements whose conversion failed, listed in DataHelper.ConvertFailId, by
 * asking a native converter for their geometry as an XML string. The converter runs in-process
 * through a DLL export or in a helper process that returns the XML over a named pipe. Instance
 * nodes in that XML go to CreateFamily, which turns them into family instances with DWG bodies.
 * Afterwards its ExportedSummaryNodes are recorded as unsupported elements and the parent of its
 * FamilyXmlDir is queued for deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Runtime.InteropServices;
using InterOpVALMEVIO.CreateProject;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreateGeometry
    {
        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        private XmlDocument m_xmlDoc = null;//BmcForm组件运行后产生的XML,BmInterOpRevit通过此文档读取构件.
        private Autodesk.Revit.DB.Document m_rvtDoc = null;//Revit中打开的文档

        public CreateGeometry(Autodesk.Revit.ApplicationServices.Application rvtApp, Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public bool Create()
        {
            if (null == m_rvtDoc || null == m_xmlDoc)
            {
                return false;
            }
            // With no failed ids there is nothing to retry.
            if (0 == DataHelper.GetInstance().ConvertFailId.Count)
            {
                return true;
            }

            // Created before the try so finally can always pass it on; if loading never happened,
            // both finally calls find no node and return.
            XmlDocument xmlDocVALMEVIOLog = new XmlDocument();
            try
            {
                Utility.IncreaseIndent();

                List<long> tempRemoveFailID = new List<long>();
                List<long> tempConvertFailID = new List<long>();
                // Removes duplicates while keeping first-seen order, e.g. [5, 7, 5] becomes [5,
                // 7]; the shared list is then replaced with this result.
                foreach (long convertFailId in DataHelper.GetInstance().ConvertFailId)
                {
                    if (tempRemoveFailID.Contains(convertFailId))
                    {
                        continue;
                    }
                    tempRemoveFailID.Add(convertFailId);
                    tempConvertFailID.Add(convertFailId);
                }
                if (0 == tempConvertFailID.Count)
                {
                    return true;
                }
                DataHelper.GetInstance().ConvertFailId.Clear();
                DataHelper.GetInstance().ConvertFailId.AddRange(tempConvertFailID);


                // Joins the ids with commas, e.g. [5, 7] gives "5,7", the form the converter
                // receives.
                string sFailedIds = "";
                foreach (long convertFailedId in DataHelper.GetInstance().ConvertFailId)
                {
                    sFailedIds += convertFailedId;
                    sFailedIds += ",";
                }
                if (sFailedIds.Length > 0) sFailedIds = sFailedIds.Substring(0, sFailedIds.Length - 1);//去掉末尾","
                string sSharedPath = Utility.GetFamilyXmlDir(m_xmlDoc);//共享文件夹
                string sResult = ConvertVALMEVIOToRevitByGeometry(GetFileName(), sSharedPath, sFailedIds);
                // LoadXml throws on an empty or malformed result; the catch shows it and finally
                // still runs.
                xmlDocVALMEVIOLog.LoadXml(sResult);

                XmlNode instancesNode = xmlDocVALMEVIOLog.SelectSingleNode("//InterOpToRevit/Instances");
                if (null == instancesNode)
                {
                    return false;
                }

                InterOpVALMEVIO.CreateProject.CreateFamily creator = new InterOpVALMEVIO.CreateProject.CreateFamily(m_rvtApp, m_rvtDoc, xmlDocVALMEVIOLog);
                // The result of instance creation is not checked; Create returns true either way.
                creator.CreateFromBmkFamilyInstanceDwgBodyWithXmlNodes(instancesNode, "Instance", null);
            }
            catch (System.Exception ex)
            {
                Utility.ShowError(ex);
            }
            finally
            {
                Utility.DecreaseIndent();

                // Runs on every exit from the try, including failures.
                ProcessGeoExportedElements(xmlDocVALMEVIOLog);
                DelDir(xmlDocVALMEVIOLog);
            }
            return true;
        }
        
        /// <summary>
        /// 转换几何信息到Revit的坐标系下
        /// </summary>
        /// <param name="xmlDoc"></param>
        private void ProcessGeoExportedElements(XmlDocument xmlDoc)
        {
            if (null == xmlDoc)
            {
                return;
            }
            XmlNode bodyTransformedNode = xmlDoc.SelectSingleNode("//InterOpToRevit/ExportedSummaryNodes");
            if (null == bodyTransformedNode)
            {
                return;
            }
            foreach (XmlNode eleNode in bodyTransformedNode.SelectNodes("Element"))
            {
                // ID, Category, Storey, Type and Reason must all exist on each Element node, and
                // ID must parse as a long.
                string sId = eleNode.Attributes["ID"].Value;
                long id = long.Parse(sId);
                string sCategory = eleNode.Attributes["Category"].Value;
                string sStorey = eleNode.Attributes["Storey"].Value;
                string sType = eleNode.Attributes["Type"].Value;
                string sReason = eleNode.Attributes["Reason"].Value;
                ReportStatisticsInfomation item
                    = new ReportStatisticsInfomation(id, ref sCategory, ref sType, ref sStorey, ref sReason);
                DataHelper.GetInstance().AddUnsupportedExportElementItem(ref item);
            }
        }

        /// <summary>
        /// 调用dll或exe以几何数据的方式转换GBMP到Revit(转换为revit将是xml字符串)
        /// </summary>
        /// <param name="sGacFile"></param>
        /// <param name="sOutputPath"></param>
        /// <param name="sIds"></param>
        /// <returns></returns>

        [DllImport("BmInterOpRevitProject.dll", CallingConvention = CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern IntPtr ConvertToRevitByGeometry(string sPath, string sOutputPath, string sIds, bool bInitVALMEVIO);
        private string ConvertVALMEVIOToRevitByGeometry(string sGacFile, string sOutputPath, string sIds)
        {
            string sRes = string.Empty;

            // The configuration selects a separate helper process or a direct call into the native
            // DLL.
            if (ConvertConfig.GetInstance().FromVALMEVIO.CallVALMEVIOCrossProcess)
            {
                // Named semaphore starting at 0 with a maximum of 1; it is released only after the
                // pipe has been read, which lets a process waiting on this name continue at that
                // point.
                System.Threading.Semaphore sem = new System.Threading.Semaphore(0, 1, "InterOpVALMEVIOReadCompletion");

                string pszProcessFilePath = System.IO.Path.Combine(Utility.GetThisDllPath(), "InterOpVALMEVIOHelper.exe");

                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(pszProcessFilePath);
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                info.RedirectStandardInput = false;
                info.RedirectStandardOutput = false;
                info.RedirectStandardError = false;
                // The file and output path are quoted so spaces survive; the ids follow as one
                // comma-separated argument, e.g. "a.gac" "out dir" 5,7.
                info.Arguments = "\"" + sGacFile + "\"" + " " + "\"" + sOutputPath + "\"" + " " + sIds;
                System.Diagnostics.Process pro = System.Diagnostics.Process.Start(info);

                NamedPipeServer ss = new NamedPipeServer("InterOpVALMEVIOPipe");
                // Blocks until the helper writes to the pipe; if the helper exits without
                // connecting, this gives an empty string.
                sRes = ss.Read(pro);

                sem.Release();

                // Waits for the helper to exit before the pipe result is returned.
                pro.WaitForExit();
                pro.Close();
                return sRes;
            }
            else
            {                
                // The returned pointer is read as a UTF-16 string; a null pointer gives null,
                // which LoadXml then rejects.
                sRes = Marshal.PtrToStringUni(ConvertToRevitByGeometry(sGacFile, sOutputPath, sIds, true));//InitializeApp,外部程序会调用GBMP_Fini方法,导致第二次运行时调用接口出错,故添加参数强行调用
                return sRes;
            }
        }

        private string GetFileName()
        {
            // Reads the title attribute of the root InterOpToRevit element, used as the source
            // file argument.
            XmlNode node = m_xmlDoc.SelectSingleNode("InterOpToRevit");
            return node.Attributes["title"].Value;
        }

        /// <summary>
        /// Queues the parent of the family XML folder for deletion, e.g. "C:\a\b\" becomes "C:\a\b"
        /// and then "C:\a\".
        /// </summary>
        private void DelDir(XmlDocument xmlDoc)
        {
            XmlNode familyXmlDirNode = xmlDoc.SelectSingleNode("//InterOpToRevit/FamilyXmlDir");
            if (null == familyXmlDirNode)
            {
                return;
            }
            string strDir = familyXmlDirNode.Attributes["dir"].Value;
            if (string.IsNullOrEmpty(strDir))
            {
                return;
            }
            if (strDir.Length > 0)
            {
                if (strDir[strDir.Length - 1] == '\\') strDir = strDir.Substring(0, strDir.Length - 1);
                int lastInd = strDir.LastIndexOf('\\');
                // With no backslash after the first character the path is left as is, and it is
                // still queued.
                if (lastInd > 0) strDir = strDir.Substring(0, lastInd + 1);
                    DataHelper.AddNeedDelDirPath(strDir);
            }
        }

    }
}
