/*
 * Implements the Revit command that exports the active document. Family documents go through
 * InterOpToVALMEVIOFamily after two user prompts, and projects go through
 * InterOpToVALMEVIOProject. The class also loads, once per process, the family categories listed
 * as whitelist items in the converter configuration.
 */
using System.Collections.Generic;

using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using System.Xml;
using System.Runtime.InteropServices;
using Autodesk.Revit.ApplicationServices;

namespace InterOpVALMEVIO
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class InterOpToVALMEVIO : IExternalCommand
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern bool SetDllDirectory(string dir);

        public Result Execute(ExternalCommandData commandData, ref string messages, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            Autodesk.Revit.ApplicationServices.Application rvtApp = uiApp.Application;
            Document rvtDoc = uiApp.ActiveUIDocument.Document;
            // The sdk folder beside this assembly becomes the DLL search directory before either
            // exporter runs.
            string sDllDir = System.IO.Path.Combine(Utility.GetThisDllPath(), "sdk");
            SetDllDirectory(sDllDir);

            string sMsg = string.Empty;
            if (rvtDoc.IsFamilyDocument)
            {
                InterOpToVALMEVIOFamily mgr = new InterOpToVALMEVIOFamily();
                // Declining either prompt cancels the command before any temporary directory is
                // created.
                if (!mgr.SetIsHoldDimensionOption())
                {
                    return Result.Cancelled;
                }
                if (!mgr.SetSaveFileName())
                {
                    return Result.Cancelled;
                }
                mgr.CreateSrcXmlTempDir("");
                mgr.SetIsFromFamily(true);
                sMsg = mgr.ConvertToVALMEVIO(rvtDoc, string.Empty, "");
            }
            else
            {
                InterOpToVALMEVIOProject mgr = new InterOpToVALMEVIOProject();
                sMsg = mgr.ConvertToVALMEVIO(rvtDoc);
            }
            return Result.Succeeded;
        }
        /// <summary>
        /// Cached for the life of the process, so after the first GetWhitelist call the
        /// configuration is not read again.
        /// </summary>
        static SortedSet<string> m_sSet = null;//白名单集合
        public static SortedSet<string> GetWhitelist()
        {
            if (m_sSet == null)
            {
                m_sSet = new SortedSet<string>();
                XmlReader sfile = ConvertConfig.GetConfigFile();
                XmlDocument doc = new XmlDocument();
                doc.Load(sfile);
                sfile.Close();
                XmlNode node = doc.SelectSingleNode("//Config/RevitToVALMEVIO/WhiteListItems");
                // Each child of WhiteListItems must have a familyCategory attribute, and
                // duplicates collapse in the set. If WhiteListItems is absent the access throws,
                // and m_sSet, already assigned, stays empty for later calls.
                foreach (XmlNode child in node.ChildNodes)
                {
                    string sCate = child.Attributes["familyCategory"].Value;
                    m_sSet.Add(sCate);
                }
            }

            return m_sSet;
        }
    }
}
