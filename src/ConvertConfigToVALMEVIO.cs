/*
 * Holds the two flags for converting out of Revit, read from the RevitToVALMEVIO section of the
 * settings XmlDocument that ConvertConfig shares with it. The constructor reads them, and
 * Write2Xml puts the current values back into those same nodes before ConvertConfig saves the
 * document.
 */
using System.Xml;

namespace InterOpVALMEVIO
{
    /// <summary>
    /// Revit转GBMP转换属性
    /// </summary>
    public class ConvertConfigToVALMEVIO
    {
        /// <summary>
        /// Defaults used when the RevitToVALMEVIO nodes are absent.
        /// </summary>
        private bool m_bHoldDimension = true;
        private bool m_bOnlyConvertGeometry = true;
        private XmlDocument m_xmlDoc = null;

        public ConvertConfigToVALMEVIO(XmlDocument xmlDoc)
        {
            m_xmlDoc = xmlDoc;
            Init();
        }
        private void Init()
        {
            XmlNode holdDimensionNode = m_xmlDoc.SelectSingleNode("//Config/RevitToVALMEVIO/Dimensions/HoldDimension");
            // A missing HoldDimension node keeps true; a node that is present needs a value
            // attribute holding "true" or "false".
            if (holdDimensionNode != null) m_bHoldDimension = bool.Parse(holdDimensionNode.Attributes["value"].Value);

            /// 只转换构件几何信息
            XmlNode geoConvertNode = m_xmlDoc.SelectSingleNode("//Config/RevitToVALMEVIO/Converts/GeoConvert");
            // Without the GeoConvert node the flag becomes false, so its true initializer never
            // lasts past Init.
            if (geoConvertNode != null) m_bOnlyConvertGeometry = bool.Parse(geoConvertNode.Attributes["value"].Value);
            else m_bOnlyConvertGeometry = false;
        }

        public void Write2Xml()
        {
            if (m_xmlDoc == null) return;
            XmlNode holdDimensionNode = m_xmlDoc.SelectSingleNode("//Config/RevitToVALMEVIO/Dimensions/HoldDimension");
            // Only nodes that already exist are updated; none are added, so a changed flag without
            // its node is not written.
            if (holdDimensionNode != null)
            {
                holdDimensionNode.Attributes["value"].Value = HoldDimension.ToString().ToLower();
            }
            XmlNode geoConvertNode = m_xmlDoc.SelectSingleNode("//Config/RevitToVALMEVIO/Converts/GeoConvert");
            if (geoConvertNode != null)
            {
                geoConvertNode.Attributes["value"].Value = OnlyConvertGeometry.ToString().ToLower();
            }
        }
        /// <summary>
        /// 维度信息
        /// </summary>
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
        /// <summary>
        /// 只转换构件几何信息
        /// </summary>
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
