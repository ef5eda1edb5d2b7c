/*
 * Reads every child of the RefPlanes node into three parallel lists, where index i of each list
 * describes the same plane. GetRefById then returns that plane's host id and rep. A missing
 * RefPlanes node leaves all lists empty, so every lookup fails.
 */
using System.Collections.Generic;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
    public class VALMEVIORefPlanes
    {
        private List<long> m_lsId;
        private List<long> m_lsRefId;
        private List<string> m_lsRep;

        public VALMEVIORefPlanes(XmlDocument xmlDoc)
        {
            m_lsId = new List<long>();
            m_lsRefId = new List<long>();
            m_lsRep = new List<string>();

            XmlNode refPlanes = xmlDoc.SelectSingleNode("//InterOpToRevit/RefPlanes");
            if (refPlanes != null)
            {
                for (XmlNode node = refPlanes.FirstChild; node != null; node = node.NextSibling)
                {
                    m_lsId.Add(long.Parse(node.Attributes["id"].Value));

                    XmlAttribute refIdAttr = node.Attributes["refId"];
                    if (refIdAttr != null)
                    {
                        m_lsRefId.Add(long.Parse(refIdAttr.Value));
                    }
                    else
                    {
                        // Without refId, -1 is stored so the index stays aligned with m_lsId.
                        m_lsRefId.Add(-1);
                    }

                    XmlAttribute repAttr = node.Attributes["rep"];
                    if (repAttr != null)
                    {
                        m_lsRep.Add(repAttr.Value);
                    }
                    else
                    {
                        // Without rep, an empty string is stored, which callers read as no
                        // representation.
                        m_lsRep.Add(string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// With duplicate ids the first plane wins; when nothing matches, it returns false and
        /// leaves the ref arguments unchanged.
        /// </summary>
        public bool GetRefById(long id, ref long iRefId, ref string sRep)
        {
            for (int i = 0; i < m_lsId.Count; i++)
            {
                if (m_lsId[i] == id)
                {
                    iRefId = m_lsRefId[i];
                    sRep = m_lsRep[i];
                    return true;
                }
            }

            return false;
        }
    }
}
