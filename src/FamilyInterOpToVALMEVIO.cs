/*
 * Exports the active Revit document to VALMEVIO, sending family documents through the family
 * exporter and project documents through the project exporter. The family path first asks for a
 * dimension option and a save file name, and either prompt can cancel the command. GetWhitelist
 * lazily reads the familyCategory whitelist from the conversion config and keeps it in a static
 * cache for later calls.
 */
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;

using System.Runtime.InteropServices;
using System.IO;

using System.Xml;

namespace InterOpVALMEVIO
{
    /// <summary>
    /// Same export flow as ProjectInterOpToVALMEVIO: family documents go through the family exporter,
    /// others through the project exporter.
    /// </summary>
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual),
     Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class FamilyInterOpToVALMEVIO : IExternalCommand
    {
        /// <summary>
        /// Whitelist cache kept apart from the one in ProjectInterOpToVALMEVIO and loaded separately.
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

            // The "sdk" folder beside this assembly is added to the DLL search path before either
            // exporter is created, so their native dependencies can be found there.
            string dir = Path.Combine(Utility.GetThisDllPath(), "sdk");
            SetDllDirectory(dir);
            
            string strResultInfo = string.Empty;
            if (rvtDoc.IsFamilyDocument)
            {
                InterOpToVALMEVIOFamily intOpToVALMEVIOFamily = new InterOpToVALMEVIOFamily();

                // Either prompt returning false stops the export with Cancelled before any temp
                // directory or output is created.
                if (!intOpToVALMEVIOFamily.SetIsHoldDimensionOption())
                    return Result.Cancelled;
                if (!intOpToVALMEVIOFamily.SetSaveFileName())
                    return Result.Cancelled;
                intOpToVALMEVIOFamily.CreateSrcXmlTempDir("");
                intOpToVALMEVIOFamily.SetIsFromFamily(true);
                // The returned result text is stored but not used, so the command reports
                // Succeeded whatever the exporter returns.
                strResultInfo = intOpToVALMEVIOFamily.ConvertToVALMEVIO(rvtDoc, string.Empty, "");
            }
            else
            {
                InterOpToVALMEVIOProject intOpToVALMEVIOProject = new InterOpToVALMEVIOProject();
                strResultInfo = intOpToVALMEVIOProject.ConvertToVALMEVIO(rvtDoc);
            }
            return Result.Succeeded;
        }
        /// <summary>
        /// Returns the familyCategory values from the config's WhiteListItems, or null when no
        /// config file is available; a null result is not cached, so the next call tries again.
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
                // The cache is assigned before the XML is read, so every later call returns this
                // same set instance.
                m_sSet = new SortedSet<string>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(defaultConfigFile);
                defaultConfigFile.Close();
                XmlNode whiteListItems = xmlDoc.SelectSingleNode("//Config/RevitToVALMEVIO/WhiteListItems");
                foreach (XmlNode node in whiteListItems.ChildNodes)
                {
                    string familyCategory = node.Attributes["familyCategory"].Value;
                    // SortedSet ignores a category that is already present, so repeated config
                    // entries collapse to one.
                    m_sSet.Add(familyCategory);
                }

            }
            return m_sSet;
        }
    }
}
