/*
 * Reads the form elements of a family description XML, works out whether each one is hosted on a
 * level, a reference plane or another element, and orders them so each element follows what it
 * depends on. The constructor gathers elements from nine sections, then resolves each locked plane
 * id through the reference-plane and level lookups. SortElements must run before GetWorkPlane can
 * find anything, and before OrderedElement gives the dependency order. Elements that never become
 * placeable stay at the front of that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
    public class VALMEVIOElementsOnWorkPlane
    {
        /// <summary>
        /// Lookups built from the same document; only FindWorkPlane consults them.
        /// </summary>
        private VALMEVIOLevels m_levels;
        private VALMEVIORefPlanes m_refPlanes;
        private XmlDocument m_xmlDoc = null;
        /// <summary>
        /// Holds every element after Init; SortElements shrinks it to the elements it cannot place,
        /// then appends the two sorted lists, so it ends as the full order.
        /// </summary>
        private List<VALMEVIOElementOnWorkPlane> m_lsElement = new List<VALMEVIOElementOnWorkPlane>();
        private List<VALMEVIOElementOnWorkPlane> m_lsNotRelyElement = new List<VALMEVIOElementOnWorkPlane>();//不依赖其它族构件的族构件
        private List<VALMEVIOElementOnWorkPlane> m_lsRelyElement = new List<VALMEVIOElementOnWorkPlane>();//依赖其它族构件的族构件

        /// <summary>
        /// Init must run before FindWorkPlane, because the general-element check searches the
        /// gathered list.
        /// </summary>
        public VALMEVIOElementsOnWorkPlane(XmlDocument xmlDoc)
        {
            m_xmlDoc = xmlDoc;
            m_levels = new VALMEVIOLevels(xmlDoc);
            m_refPlanes = new VALMEVIORefPlanes(xmlDoc);
            Init();
            FindWorkPlane();
        }

        private void Init()
        {
            // Sections are read in a fixed order, and each child node becomes one element; a
            // missing section is skipped. The initial order is extrusions, sloped extrusions,
            // sweeps, revolutions, blends, swept blends, reference lines, combinations, then
            // instances.
            XmlNode extrusions = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Extrusions");
            if (extrusions != null)
            {
                for (XmlNode node = extrusions.FirstChild; node != null; node = node.NextSibling)
                {
                    VALMEVIOElementOnWorkPlane element = new VALMEVIOElementOnWorkPlane(node);
                    m_lsElement.Add(element);
                }
            }

            XmlNode slopedExtrusions = m_xmlDoc.SelectSingleNode("//InterOpToRevit/SlopedExtrusions");
            if (slopedExtrusions != null)
            {
                for (XmlNode node = slopedExtrusions.FirstChild; node != null; node = node.NextSibling)
                {
                    VALMEVIOElementOnWorkPlane element = new VALMEVIOElementOnWorkPlane(node);
                    m_lsElement.Add(element);
                }
            }

            XmlNode sweeps = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Sweeps");
            if (sweeps != null)
            {
                for (XmlNode node = sweeps.FirstChild; node != null; node = node.NextSibling)
                {
                    VALMEVIOElementOnWorkPlane element = new VALMEVIOElementOnWorkPlane(node);
                    m_lsElement.Add(element);
                }
            }

            XmlNode revolutions = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Revolutions");
            if (revolutions != null)
            {
                for (XmlNode node = revolutions.FirstChild; node != null; node = node.NextSibling)
                {
                    VALMEVIOElementOnWorkPlane element = new VALMEVIOElementOnWorkPlane(node);
                    m_lsElement.Add(element);
                }
            }

            XmlNode blends = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Blends");
            if (blends != null)
            {
                for (XmlNode node = blends.FirstChild; node != null; node = node.NextSibling)
                {
                    VALMEVIOElementOnWorkPlane element = new VALMEVIOElementOnWorkPlane(node);
                    m_lsElement.Add(element);
                }
            }

            XmlNode sweptBlends = m_xmlDoc.SelectSingleNode("//InterOpToRevit/SweptBlends");
            if (sweptBlends != null)
            {
                for (XmlNode node = sweptBlends.FirstChild; node != null; node = node.NextSibling)
                {
                    VALMEVIOElementOnWorkPlane element = new VALMEVIOElementOnWorkPlane(node);
                    m_lsElement.Add(element);
                }
            }

            XmlNode refLines = m_xmlDoc.SelectSingleNode("//InterOpToRevit/RefLines");
            if (refLines != null)
            {
                for (XmlNode node = refLines.FirstChild; node != null; node = node.NextSibling)
                {
                    VALMEVIOElementOnWorkPlane element = new VALMEVIOElementOnWorkPlane(node);
                    m_lsElement.Add(element);
                }
            }

            XmlNode instances = m_xmlDoc.SelectSingleNode("//InterOpToRevit/GeomCombinations");
            if (instances != null)
            {
                for (XmlNode node = instances.FirstChild; node != null; node = node.NextSibling)
                {
                    VALMEVIOElementOnWorkPlane element = new VALMEVIOElementOnWorkPlane(node);
                    m_lsElement.Add(element);
                }
            }

            XmlNode instances1 = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Instances");
            if (instances1 != null)
            {
                for (XmlNode node = instances1.FirstChild; node != null; node = node.NextSibling)
                {
                    VALMEVIOElementOnWorkPlane element = new VALMEVIOElementOnWorkPlane(node);
                    m_lsElement.Add(element);
                }
            }
        }

        /// <summary>
        /// 查找构件的工作平面
        /// </summary>
        private void FindWorkPlane()
        {
            if (m_lsElement.Count == 0)
                return;

            foreach (VALMEVIOElementOnWorkPlane element in m_lsElement)
            {
                // Elements without a locked plane are skipped and keep whatever work plane
                // settings they already have.
                if (element.LockedPlaneId < 0)
                {
                    continue;
                }

                long iRefId = -1;
                string sRep = string.Empty;
                // Only ids of planes listed under RefPlanes resolve; any other locked id leaves
                // the element untouched.
                bool isFindRef = m_refPlanes.GetRefById(element.LockedPlaneId, ref iRefId, ref sRep);
                if (!isFindRef)
                {
                    continue;
                }

                // -1 is what VALMEVIORefPlanes stores when the plane node has no refId attribute.
                if (iRefId < 0)
                {
                    element.WorkPlaneId = element.LockedPlaneId;
                    element.WorkPlaneType = WorkPlaneType.RefPlane;
                }
                else
                {
                    // With a host id and no rep, the id must be a known level, or the element
                    // stays unresolved.
                    if (sRep.Length == 0)
                    {
                        bool isLevel = m_levels.FindId(iRefId);
                        if (isLevel)
                        {
                            element.WorkPlaneId = iRefId;
                            element.WorkPlaneType = WorkPlaneType.Level;
                        }
                    }
                    else
                    {
                        // A non-empty rep needs the host to be one of the gathered elements.
                        // Example: a plane with refId 42 and a rep, plus an element with Id 42,
                        // gives host 42 of type GeneralElement.
                        if (FindId(iRefId))
                        {
                            element.WorkPlaneId = iRefId;
                            element.Rep = sRep;
                            element.WorkPlaneType = WorkPlaneType.GeneralElement;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search over the gathered elements; it sees them all only while m_lsElement is
        /// unsorted, as during construction.
        /// </summary>
        private bool FindId(long id)
        {
            foreach (VALMEVIOElementOnWorkPlane element in m_lsElement)
            {
                if (element.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sorts in three passes: independent elements first, then elements leaning on those, then
        /// repeated sweeps for longer chains.
        /// </summary>
        public void SortElements()
        {
            int count = m_lsElement.Count;
            for (int i = 0; i < count; ++i)
            {
                // Independent means not hosted on another element, no path references and not a
                // combination. Removing at i shifts later items down, hence the decrement of i and
                // count.
                if (m_lsElement[i].WorkPlaneType != WorkPlaneType.GeneralElement && m_lsElement[i].PathRefId.Count == 0
                    && m_lsElement[i].Name != "GeomCombination")
                {
                    m_lsNotRelyElement.Add(m_lsElement[i]);
                    m_lsElement.RemoveAt(i);
                    i--;
                    count--;
                }
            }

            count = m_lsElement.Count;
            for (int i = 0; i < count; ++i)
            {
                long id = m_lsElement[i].WorkPlaneId;
                // An element moves when its host or a path reference is independent, or it is a
                // combination whose members are all sorted, and nothing it needs is still
                // unsorted; the first match ends the inner loop. With no independent elements this
                // loop body never runs.
                for (int j = 0; j < m_lsNotRelyElement.Count; j++)
                {
                    if ((m_lsNotRelyElement[j].Id == id || m_lsElement[i].PathRefId.Contains(m_lsNotRelyElement[j].Id) || ContainsCombinationMember(m_lsElement[i], m_lsRelyElement, m_lsNotRelyElement))
                        && DependenciesPlaced(m_lsElement[i]))
                    {
                        m_lsRelyElement.Add(m_lsElement[i]);
                        m_lsElement.RemoveAt(i);
                        i--;
                        count--;
                        break;
                    }
                }
            }
            
            // Later sweeps handle chains: with A independent, B hosted on A and C hosted on B, the
            // second pass moves B, and a sweep here moves C because B is now in the dependent
            // list.
            count = m_lsElement.Count;
            for (int i = 0; i < count; ++i)
            {
                for (int j = 0; j < count; ++j)
                {
                    long id = m_lsElement[j].WorkPlaneId;
                    for (int k = 0; k < m_lsRelyElement.Count; k++)
                    {
                        if ((m_lsRelyElement[k].Id == id || m_lsElement[j].PathRefId.Contains(m_lsRelyElement[k].Id) || ContainsCombinationMember(m_lsElement[j], m_lsRelyElement, m_lsNotRelyElement))
                            && DependenciesPlaced(m_lsElement[j]))
                        {
                            m_lsRelyElement.Add(m_lsElement[j]);
                            m_lsElement.RemoveAt(j);
                            j--;
                            count--;
                            break;
                        }
                    }
                    // Stops as soon as everything is placed; elements that never qualify stay in
                    // m_lsElement.
                    if (m_lsElement.Count == 0)
                    {
                        break;
                    }
                }
                if (m_lsElement.Count == 0)
                {
                    break;
                }
            }
            
            // Unplaced leftovers stay ahead of the independent elements, which precede the
            // dependent ones in the order they were moved.
            m_lsElement.AddRange(m_lsNotRelyElement);
            m_lsElement.AddRange(m_lsRelyElement);
        }

        /// <summary>
        /// Searches the dependent list, then the independent one, so it finds nothing before
        /// SortElements or for unplaced leftovers; when nothing matches, the ref arguments keep the
        /// caller's values.
        /// </summary>
        public void GetWorkPlane(long iId, ref long iWorkPlaneId, ref WorkPlaneType eWorkPlaneType, ref string sRep)
        {
            bool isFind = false;
            foreach (VALMEVIOElementOnWorkPlane element in m_lsRelyElement)
            {
                if (element.Id == iId)
                {
                    iWorkPlaneId = element.WorkPlaneId;
                    eWorkPlaneType = element.WorkPlaneType;
                    sRep = element.Rep;
                    isFind = true;
                    break;
                }
            }
            if (isFind)
                return;

            foreach (VALMEVIOElementOnWorkPlane element in m_lsNotRelyElement)
            {
                if (element.Id == iId)
                {
                    iWorkPlaneId = element.WorkPlaneId;
                    eWorkPlaneType = element.WorkPlaneType;
                    sRep = element.Rep;
                    isFind = true;
                    break;
                }
            }
        }

        private bool ContainsCombinationMember(VALMEVIOElementOnWorkPlane element, List<VALMEVIOElementOnWorkPlane> lsRelyElement, List<VALMEVIOElementOnWorkPlane> lsNotRelyElement)
        {
            // Only a combination with at least one member can count as ready. It is ready when
            // every member id is already in one of the two sorted lists, e.g. members 5 and 7
            // against sorted ids 5, 7 and 9 gives true.
            if (element.Name == "GeomCombination" && element.CombinationMemId.Count > 0)
            {
                List<long> lsId = new List<long>();
                foreach (VALMEVIOElementOnWorkPlane e in lsRelyElement)
                {
                    lsId.Add(e.Id);
                }
                foreach (VALMEVIOElementOnWorkPlane e in lsNotRelyElement)
                {
                    lsId.Add(e.Id);
                }

                bool contains = element.CombinationMemId.All(t => lsId.Any(b => b == t));
                return contains;
            }
            return false;
        }
        
        /// <summary>
        /// True when none of the element's host, path references or combination members is an
        /// element still waiting to be placed. Path references may also name curves of other
        /// forms, which are not in the list.
        /// </summary>
        private bool DependenciesPlaced(VALMEVIOElementOnWorkPlane element)
        {
            // The element itself is excluded so a self reference does not block it. The host
            // counts only for GeneralElement, since other work plane ids name levels or planes,
            // not elements.
            return !m_lsElement.Any(e => e != element
                && ((element.WorkPlaneType == WorkPlaneType.GeneralElement && e.Id == element.WorkPlaneId)
                    || element.PathRefId.Contains(e.Id) || element.CombinationMemId.Contains(e.Id)));
        }

        /// <summary>
        /// Returns the live list, not a copy; before SortElements it is in gathering order.
        /// </summary>
        public List<VALMEVIOElementOnWorkPlane> OrderedElement
        {
            get { return m_lsElement; }
        }
    }
}
