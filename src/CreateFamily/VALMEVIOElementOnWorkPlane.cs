/*
 * Reads one XML element into a record of its id, element name, locked plane and the ids it depends
 * on, which vary by element kind. Sweep and SweptBlend collect the distinct refId values under
 * their Path child, and GeomCombination collects every child's id. Instance takes its plane from
 * associatedPlaneId. Work plane id, work plane type and Rep start unset and are filled in later
 * through their setters.
 */
using System.Collections.Generic;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
    public class VALMEVIOElementOnWorkPlane
    {
        private long m_id;
        private long m_workPlaneId;
        private WorkPlaneType m_workPlaneType;

        private long m_lockedPlaneId;
        private string m_rep;

        private string m_name;
        private List<long> m_lsPathRefId;

        private List<long> m_lsCombinationMemId;

        public VALMEVIOElementOnWorkPlane(XmlNode xmlNode)
        {
            // -1 and empty values mark fields the node did not supply.
            m_id = -1;
            m_workPlaneId = -1;
            m_workPlaneType = WorkPlaneType.None;
            m_lockedPlaneId = -1;
            m_rep = string.Empty;
            m_name = string.Empty;
            m_lsPathRefId = new List<long>();
            m_lsCombinationMemId = new List<long>();

            // The id attribute is required; a missing attribute or a value long.Parse rejects
            // throws.
            m_id = long.Parse(xmlNode.Attributes["id"].Value);
            m_name = xmlNode.Name;

            XmlAttribute lockedPlaneId = xmlNode.Attributes["lockedPlaneId"];
            if (lockedPlaneId != null)
            {
                m_lockedPlaneId = long.Parse(lockedPlaneId.Value);
            }

            // Kind is decided by exact, case-sensitive match on the element name.
            if (m_name == "Sweep" || m_name == "SweptBlend")
            {
                XmlNode nodePath = xmlNode.SelectSingleNode("Path");
                if (nodePath != null)
                {
                    for (XmlNode node = nodePath.FirstChild; node != null; node = node.NextSibling)
                    {
                        XmlAttribute refId = node.Attributes["refId"];
                        if (refId != null)
                        {
                            long id = long.Parse(refId.Value);
                            // A refId repeated on the path is kept once, in first-seen order.
                            if (!m_lsPathRefId.Contains(id))
                                m_lsPathRefId.Add(id);
                        }
                    }
                }
            }
            else if (m_name == "GeomCombination")
            {
                foreach (XmlNode node in xmlNode.ChildNodes)
                {
                    // Every child must carry a numeric id; repeated ids are all kept.
                    long combinationID = long.Parse(node.Attributes["id"].Value);
                    m_lsCombinationMemId.Add(combinationID);
                }
            }
            else if (m_name == "Instance")
            {
                XmlAttribute associatedPlaneId = xmlNode.Attributes["associatedPlaneId"];
                if (associatedPlaneId != null)
                {
                    // For an Instance, associatedPlaneId overrides any lockedPlaneId read earlier.
                    m_lockedPlaneId = long.Parse(associatedPlaneId.Value);
                }
            }
        }

        public long Id
        {
            get { return m_id; }
        }

        public long WorkPlaneId
        {
            get { return m_workPlaneId; }
            set { m_workPlaneId = value; }
        }

        public long LockedPlaneId
        {
            get { return m_lockedPlaneId; }
        }
        public string Rep
        {
            get { return m_rep; }
            set { m_rep = value; }
        }
        public string Name
        {
            get { return m_name; }
        }

        public WorkPlaneType WorkPlaneType
        {
            get { return m_workPlaneType; }
            set { m_workPlaneType = value; }
        }

        public List<long> PathRefId
        {
            get { return m_lsPathRefId; }
        }

        public List<long> CombinationMemId
        {
            get { return m_lsCombinationMemId; }
        }
    }
}
