/*
 * Exports the active Revit document to VALMEVIO, sending family documents to the family exporter
 * and project documents to the project exporter. Before either exporter is created, the native
 * "sdk" folder is added to the DLL search path. GetWhitelist loads the category whitelist from the
 * conversion config on first use and returns the cached set after that.
 */
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;

using System.IO;

using System.Xml;
using System.Runtime.InteropServices;

namespace InterOpVALMEVIO
{
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual),
    Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class ProjectInterOpToVALMEVIO : IExternalCommand
    {
        /// <summary>
        /// Cache for GetWhitelist, shared by every instance of this command; it stays null until a
        /// config file has been found.
        /// </summary>
        private static SortedSet<string> m_sSet = null;

        /// <summary>
        /// Win32 call that adds a directory to the native DLL search path for this process.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern bool SetDllDirectory(string dir);

        public Result Execute(ExternalCommandData commandData,
            ref string messages, ElementSet elements)
        {
            UIApplication rvtUIApp = commandData.Application;
            Autodesk.Revit.ApplicationServices.Application rvtApp = rvtUIApp.Application;
            Autodesk.Revit.DB.Document rvtDoc = rvtUIApp.ActiveUIDocument.Document;

            string dir = Path.Combine(Utility.GetThisDllPath(), "sdk");
            // This must run before the exporters are constructed, or their native dependencies in
            // "sdk" may not be found.
            SetDllDirectory(dir);

            string strResultInfo = string.Empty;
            if (rvtDoc.IsFamilyDocument)
            {
                InterOpToVALMEVIOFamily intOpToVALMEVIOFamily = new InterOpToVALMEVIOFamily();

                // A declined dimension prompt or save dialog returns Cancelled, so no temp
                // directory is created.
                if (!intOpToVALMEVIOFamily.SetIsHoldDimensionOption())
                    return Result.Cancelled;
                if (!intOpToVALMEVIOFamily.SetSaveFileName())
                    return Result.Cancelled;
                // Both the temp directory and the from-family flag are set before
                // ConvertToVALMEVIO is called.
                intOpToVALMEVIOFamily.CreateSrcXmlTempDir("");
                intOpToVALMEVIOFamily.SetIsFromFamily(true);
                strResultInfo = intOpToVALMEVIOFamily.ConvertToVALMEVIO(rvtDoc, string.Empty, "");
            }
            else
            {
                InterOpToVALMEVIOProject intOpToVALMEVIOProject = new InterOpToVALMEVIOProject();
                strResultInfo = intOpToVALMEVIOProject.ConvertToVALMEVIO(rvtDoc);
            }
            // The exporters' result text is discarded, so Succeeded is returned in every case that
            // is not cancelled.
            return Result.Succeeded;
        }
        /// <summary>
        /// Returns familyCategory values under Config/RevitToVALMEVIO/WhiteListItems, or null when no
        /// config file is available; a null result is not cached, so the load is retried on the
        /// next call.
        /// </summary>
        public static SortedSet<string> GetWhitelist()
        {
            if (m_sSet == null)
            {
                XmlReader defaultConfigFile = ConvertConfig.GetConfigFile();
                if (defaultConfigFile == null)
                {
                    return null;
                }
                // The set is created before the XML is parsed, so later calls return this
                // instance.
                m_sSet = new SortedSet<string>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(defaultConfigFile);
                defaultConfigFile.Close();
                // Only the direct children of the first matching WhiteListItems node are read.
                XmlNode whiteListItems = xmlDoc.SelectSingleNode("//Config/RevitToVALMEVIO/WhiteListItems");
                foreach (XmlNode node in whiteListItems.ChildNodes)
                {
                    string familyCategory = node.Attributes["familyCategory"].Value;
                    // A duplicate familyCategory is ignored by the SortedSet, and the set is kept
                    // in ordinal-sorted order.
                    m_sSet.Add(familyCategory);
                }

            }
            return m_sSet;
        }
    }
}
