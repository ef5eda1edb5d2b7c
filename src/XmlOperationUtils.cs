/*
 * Builds and fills the exchange log as an XML DOM. The Create methods replace the caller's
 * document with a new one whose root is InterOpToRevit, tagged project or family, and the Add
 * methods file each record under a second-level group element named by the caller, created on
 * first use. A document must come from one of the Create methods, because AddXmlNodeRecord fails
 * when that root is missing. Failures inside each try block are shown through Utility.ShowError
 * and return false; AddXmlNodeRecord also writes to the log when copying fails or the root is
 * missing.
 */
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Xml;


namespace InterOpVALMEVIO
{
    /// <summary>
    ///     Xml基本操作类，标准的接口，基于Xml dom方式
    /// </summary>
    public class XmlOperationUtils
    {
        public static bool CreateProjectLogXmlDoc(ref XmlDocument xmlDoc)
        {
            try
            {
                xmlDoc = new XmlDocument();
                // Declares XML 1.0, utf-8 and standalone yes; the ref argument is overwritten, so
                // any document passed in is dropped.
                XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "yes");
                xmlDoc.AppendChild(xmldecl);
                XmlElement root = xmlDoc.CreateElement("InterOpToRevit");
                xmlDoc.AppendChild(root);
                XmlAttribute attr = xmlDoc.CreateAttribute("type");
                attr.Value = "project";
                root.Attributes.Append(attr);
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
                return false;
            }

            return true;
        }

        public static bool CreateFamilyLogXmlDoc(ref XmlDocument xmlDoc, string sCategory)
        {
            try
            {
                xmlDoc = new XmlDocument();
                XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "yes");
                xmlDoc.AppendChild(xmldecl);
                XmlElement root = xmlDoc.CreateElement("InterOpToRevit");
                xmlDoc.AppendChild(root);
                XmlAttribute attr = xmlDoc.CreateAttribute("type");
                attr.Value = "family";
                root.Attributes.Append(attr);

                // Family logs additionally carry the caller's category text in builtInCategory.
                attr = xmlDoc.CreateAttribute("builtInCategory");
                attr.Value = sCategory;
                root.Attributes.Append(attr);
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
                return false;
            }

            return true;
        }

        public static bool SetXmlDocAttribute(ref XmlNode xmlNode, string sAttribName, string sAttribValue)
        {
            if (xmlNode == null)
                return false;

            if (xmlNode.OwnerDocument == null)
                return false;

            try
            {
                XmlDocument xmlDoc = xmlNode.OwnerDocument;
                // Attributes.Append replaces any attribute of the same name already on the node. A
                // node that is not an element has no attribute collection, so the resulting
                // exception is caught and false is returned.
                XmlAttribute attr = xmlDoc.CreateAttribute(sAttribName);
                attr.Value = sAttribValue;
                xmlNode.Attributes.Append(attr);
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
                return false;
            }

            return true;
        }

        public static bool AddXmlNodeRecord(ref XmlDocument xmlDoc, string sSecondNodeName, XmlNode xmlNode, bool bSameDocCopy = true)
        {
            if (null == xmlDoc || null == xmlNode || string.IsNullOrEmpty(sSecondNodeName))
                return false;

            try
            {
                //加强一个过程: 考虑到文档的合法性，如果加入的节点不是在同一个文档中，那么需要额外的拷贝节点
                if (!bSameDocCopy)
                {
                    // ImportNode copies the node with all its descendants into xmlDoc; the
                    // caller's node is left untouched, and the copy is what gets appended.
                    xmlNode = xmlDoc.ImportNode(xmlNode, true);
                    if (null == xmlNode)
                    {
                        Utility.WriteToLog(Utility.VALMEVIO_TR("拷贝结点失败"));
                        return false;
                    }
                }

                XmlNode nodeRoot = xmlDoc.SelectSingleNode("InterOpToRevit");
                if (nodeRoot == null)
                {
                    Utility.WriteToLog(Utility.VALMEVIO_TR("创建Xml文档流程出错，请检查是否使用XmlOperationUtils标准接口创建"));
                    return false;
                }

                // The XPath takes the first InterOpToRevit/sSecondNodeName element, so repeated
                // calls with the same group name share one group. The name also becomes an element
                // name, so an invalid XML name throws and yields false.
                XmlNode nodeNew = xmlDoc.SelectSingleNode(string.Format("//{0}/{1}", "InterOpToRevit", sSecondNodeName));
                if (nodeNew == null) // 首次使用，创建这个子结点
                {
                    nodeNew = xmlDoc.CreateNode(XmlNodeType.Element, sSecondNodeName, "");
                    nodeRoot.AppendChild(nodeNew);
                }

                nodeNew.AppendChild(xmlNode);
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
                return false;
            }

            // The exchange counter rises only after a record is appended successfully, by one per
            // call.
            LogHelper logHelper = LogHelper.GetInstance();
            logHelper.CountOfExchage = logHelper.CountOfExchage + 1;

            return true;
        }

        public static bool AddLeafNodeByName(ref XmlDocument xmlDoc, string sSecondNodeName, string sLeafName, string sLeafValue)
        {
            // An empty leaf value is rejected as well as empty names, so blank values never reach
            // the log.
            if (null == xmlDoc || string.IsNullOrEmpty(sSecondNodeName) || string.IsNullOrEmpty(sLeafName) || string.IsNullOrEmpty(sLeafValue))
                return false;

            XmlNode nodeLeaf = null;
            try
            {
                nodeLeaf = xmlDoc.CreateNode(XmlNodeType.Element, sLeafName, "");
                nodeLeaf.InnerText = sLeafValue;
            }
            catch (System.Exception ex)
            {
                Utility.ShowError(ex);
                return false;
            }

            // The leaf is created in xmlDoc itself, so no import is needed.
            return AddXmlNodeRecord(ref xmlDoc, sSecondNodeName, nodeLeaf, true);
        }
    }
}
