/*
 * GetTranslatorManager lazily creates and returns one shared instance that caches a Translator per
 * language file. The language code is read from the Language record of sdk\VALMEVIO_Config.xml
 * beside the DLL, defaulting to zh_CN, and the folder Language\<code> is built from it once and
 * kept. Each module then resolves to <module>.xml in that folder.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
namespace InterOpVALMEVIO
{
    public class TranslatorManager
    {
        private static TranslatorManager m_TranslatorManager = null;

        private Dictionary<string, Translator> m_dictTranslator = new Dictionary<string,Translator>(StringComparer.OrdinalIgnoreCase);

        private string m_sLanguage = string.Empty;
        private string m_sLanguageFilePath = string.Empty;

        public TranslatorManager()
        {
            
        }

        public static TranslatorManager GetTranslatorManager()
        {
            if (m_TranslatorManager == null)
            {
                m_TranslatorManager = new TranslatorManager();
            }
            return m_TranslatorManager;
        }

        /// <summary>
        /// Only translators that load are cached; after a failed load the source text is returned
        /// and the load is tried again on the next call. For example, module Main with language
        /// en_US resolves to Language\en_US\Main.xml under the DLL folder.
        /// </summary>
        public string Translate(string sModuleName, string sourceText)
        {
            string sModuleLanguageFilePath = GetLanguageFilePath(sModuleName);
            if (!m_dictTranslator.ContainsKey(sModuleLanguageFilePath))
            {
                Translator oTranslator = new Translator(sModuleLanguageFilePath);
                if (oTranslator.Load())
                {
                    m_dictTranslator.Add(sModuleLanguageFilePath, oTranslator);
                }
                else
                {
                    return sourceText;
                }
            }

            return m_dictTranslator[sModuleLanguageFilePath].Translate(sourceText);
        }
        
        private string GetLanguageFilePath(string sModuleName)
        {
            if (m_sLanguageFilePath.Length == 0)
            {
                m_sLanguageFilePath = Path.Combine(Utility.GetThisDllPath(), "Language\\" + GetLanguage());
            }
            return Path.Combine(m_sLanguageFilePath, sModuleName+".xml");
        }

        /// <summary>
        /// A missing record, an empty value, or any exception, such as a missing config file or a
        /// record with no value attribute, yields zh_CN; exceptions are logged first.
        /// </summary>
        private string GetLanguage()
        {
            try
            {
                if (m_sLanguage.Length == 0)
                {
                    string sXmlFilePath = Path.Combine(Utility.GetThisDllPath(), "sdk\\VALMEVIO_Config.xml");
                    XmlDocument oXmlDoc = new XmlDocument();
                    oXmlDoc.XmlResolver = null;
                    oXmlDoc.Load(sXmlFilePath);

                    XmlNode oXmlNode = oXmlDoc.SelectSingleNode("//ConfigRoot/ConfigRecord[@name='Language']");
                    if (oXmlNode != null)
                    {
                        m_sLanguage = oXmlNode.Attributes["value"].Value;
                    }
                }
                if (m_sLanguage.Length == 0)
                {
                    m_sLanguage = "zh_CN";
                }
                return m_sLanguage;
            }
            catch (Exception ex)
            {
                Utility.WriteToLog(ex.Message);
                return "zh_CN";
            }
        }
    }
}
