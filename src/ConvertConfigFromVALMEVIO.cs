/*
 * Holds the flags for converting into Revit, read from the VALMEVIOToRevit section of a settings
 * XmlDocument shared with ConvertConfig. The constructor reads them at once. Write2Xml copies
 * HoldDimension and OnlyConvertGeometry back into the same nodes, while CallVALMEVIOCrossProcess
 * is read-only and never written.
 */
using System.Xml;


namespace InterOpVALMEVIO
{
    // GBMP转Revit
    public class ConvertConfigFromVALMEVIO
    {
        private bool m_bHoldDimension = true;
        private bool m_bCallVALMEVIOCrossProcess = true;
        private bool m_bOnlyConvertGeometry = true;
        private XmlDocument m_xmlDoc = null;

        public ConvertConfigFromVALMEVIO(XmlDocument xmlDoc)
        {
            m_xmlDoc = xmlDoc;
            Init();
        }
        private void Init()
        {
            /// 转双进程
            XmlNode crossProcessNode = m_xmlDoc.SelectSingleNode("//Config/VALMEVIOToRevit/CrossProcess");
            // CrossProcess is read from the element's text, not from an attribute; without the
            // node the default true stays.
            if(crossProcessNode!=null) m_bCallVALMEVIOCrossProcess = bool.Parse(crossProcessNode.InnerText);

            /// 全局设置，如果设置为全局允许，则优先使用全局设置，不再使用观察点上的属性设置
            XmlNode holdDimensionNode = m_xmlDoc.SelectSingleNode("//Config/VALMEVIOToRevit/Dimensions/HoldDimension");
            if (holdDimensionNode != null) m_bHoldDimension = bool.Parse(holdDimensionNode.Attributes["value"].Value);

            /// 只转换构件几何信息
            XmlNode geoConvertNode = m_xmlDoc.SelectSingleNode("//Config/VALMEVIOToRevit/Converts/GeoConvert");
            // A missing GeoConvert node sets false, so the true initializer of
            // m_bOnlyConvertGeometry never survives Init.
            if (geoConvertNode != null) m_bOnlyConvertGeometry = bool.Parse(geoConvertNode.Attributes["value"].Value);
            else m_bOnlyConvertGeometry = false;
        }

        public void Write2Xml()
        {
            if (m_xmlDoc == null) return;
            XmlNode holdDimensionNode = m_xmlDoc.SelectSingleNode("//Config/VALMEVIOToRevit/Dimensions/HoldDimension");
            // Nodes absent from the file are not created, so a flag changed without its node is
            // not saved.
            if (holdDimensionNode != null)
            {
                // bool.ToString gives "True" or "False"; lowering it keeps the file's lowercase
                // form, which bool.Parse reads back.
                holdDimensionNode.Attributes["value"].Value = HoldDimension.ToString().ToLower();
            }
            XmlNode geoConvertNode = m_xmlDoc.SelectSingleNode("//Config/VALMEVIOToRevit/Converts/GeoConvert");
            if (geoConvertNode != null)
            {
                geoConvertNode.Attributes["value"].Value = OnlyConvertGeometry.ToString().ToLower();
            }
        }
        public bool CallVALMEVIOCrossProcess
        {
            get
            {
                return m_bCallVALMEVIOCrossProcess;
            }
        }
        public bool HoldDimension
        {
            get
            {
                return m_bHoldDimension;
            }
            set
            {
                m_bHoldDimension = value;
            }
        }
        public bool OnlyConvertGeometry
        {
            get
            {
                return m_bOnlyConvertGeometry;
            }
            set
            {
                m_bOnlyConvertGeometry = value;
            }
        }
    }
}
