/*
 * Looks up translations of UI text from one XML language file. Load reads every TS/message pair of
 * source and translation into a case-insensitive dictionary. Translate returns the mapped text, or
 * the input unchanged when no entry exists, including before any successful Load.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace InterOpVALMEVIO
{
    public class Translator
    {
        private string m_sLanguageFilePath = string.Empty;
        private Dictionary<string, string> m_dictLanguage = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Translator(string sLanguageFilePath)
        {
            m_sLanguageFilePath = sLanguageFilePath;
        }

        /// <summary>
        /// Returns false without reading when the file is missing, and logs and returns false when
        /// parsing throws, for instance when a message lacks a source or translation node; pairs
        /// stored before the throw stay in the dictionary.
        /// </summary>
        public bool Load()
        {
            try
            {
                if (!System.IO.File.Exists(m_sLanguageFilePath))
                {
                    return false;
                }

                XmlDocument oXmlDocument = new XmlDocument();
                // With no resolver, external resources referenced by the file are not fetched
                // while loading.
                oXmlDocument.XmlResolver = null;
                oXmlDocument.Load(m_sLanguageFilePath);

                XmlNodeList oXmlMessageNodeList= oXmlDocument.SelectNodes("//TS/message");
                foreach (XmlNode oMessageNode in oXmlMessageNodeList)
                {
                    string sChinese = oMessageNode.SelectSingleNode("source").InnerText;
                    string sEnglish = oMessageNode.SelectSingleNode("translation").InnerText;
                    // Pairs with an empty source or translation are skipped.
                    if (sChinese.Length > 0 && sEnglish.Length > 0)
                    {
                        // A later duplicate source, ignoring case, replaces the earlier one and
                        // the rest of the load continues.
                        m_dictLanguage[sChinese] = sEnglish;
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteToLog(ex.Message);
                return false;
            }
            return true;
        }

        public string Translate(string sourceText)
        {
            if (m_dictLanguage.ContainsKey(sourceText))
            {
                return m_dictLanguage[sourceText];
            }
            else
            {
                return sourceText;
            }
        }
    }

}
