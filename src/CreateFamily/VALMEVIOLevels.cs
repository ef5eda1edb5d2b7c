/*
 * Collects the id of every child of the Levels node so FindId can tell whether a number names a
 * level; a missing Levels node leaves the list empty.
 */
using System.Collections.Generic;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
    public class VALMEVIOLevels
    {
        private List<long> m_lsId;

        public VALMEVIOLevels(XmlDocument xmlDoc)
        {
            m_lsId = new List<long>();

            XmlNode levels = xmlDoc.SelectSingleNode("//InterOpToRevit/Levels");
            if (levels != null)
            {
                for (XmlNode node = levels.FirstChild; node != null; node = node.NextSibling)
                {
                    // Each child needs a numeric id attribute, or construction throws.
                    m_lsId.Add(long.Parse(node.Attributes["id"].Value));
                }
            }
        }

        public bool FindId(long id)
        {
            return m_lsId.Contains(id);
        }
    }
}
