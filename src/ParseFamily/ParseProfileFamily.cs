/*
 * Exports a profile family by grouping its curve elements into chains and writing each chain as a
 * Profile node. It does this only when the owner family's category is profile families. Parse
 * collects every CurveElement, GetProfiles seeds a chain with each curve not yet placed, and
 * GetProfileWithHead grows that chain from both sides. GetNextDetailCurve does the matching: it
 * finds an unplaced curve on a matching sketch plane that shares an endpoint. Each curve is then
 * dispatched by geometry type to a ParseCurve writer together with its sketch plane id. Parse
 * returns false for a null XML document or another category; any exception is shown through
 * Utility.ShowError and true is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System.Xml;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseProfileFamily
    {
        private XmlDocument m_xmlDoc = null;
        private Autodesk.Revit.DB.Document m_rvtDoc = null;        

        public ParseProfileFamily(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public bool Parse()
        {
            if (null == m_xmlDoc)
                return false;

            try
            {
                // Compares the integer id of the owner family's category. An exception here, such
                // as from a missing owner family, is caught below, and Parse then returns true
                // with nothing appended.
                if ((int)BuiltInCategory.OST_ProfileFamilies != m_rvtDoc.OwnerFamily.FamilyCategory.Id.IntegerValue)
                    return false;

                XmlNode root = Utility.GetRootNode(m_xmlDoc);
                XmlElement eleProfiles = m_xmlDoc.CreateElement("Profiles");
                root.AppendChild(eleProfiles);

                IList<Element> listCurve = Utility.FindElement(m_rvtDoc, typeof(CurveElement));
                IList<IList<CurveElement>> profiles = new List<IList<CurveElement>>();
                // After this call, every curve from listCurve sits in exactly one inner list, in
                // chain order.
                GetProfiles(listCurve, ref profiles);

                foreach (IList<CurveElement> curves in profiles)
                {
                    XmlElement eleProfile = m_xmlDoc.CreateElement("Profile");
                    eleProfiles.AppendChild(eleProfile);

                    System.Collections.IEnumerator iter = curves.GetEnumerator();
                    bool bFirst = true;
                    while (iter.MoveNext())
                    {
                        CurveElement curve = iter.Current as CurveElement;
                        // The Profile node takes its sketchPlaneId from the chain's curves. Those
                        // curves lie on planes that match within tolerance, as GetNextDetailCurve
                        // requires.
                        if(bFirst)
                            eleProfile.SetAttribute("sketchPlaneId", curve.SketchPlane.Id.ToString());

                        if(null != curve)
                        {
                            // At most one of these casts succeeds. The if/else chain below picks
                            // the writer, and geometry of any other type is skipped without
                            // output.
                            Autodesk.Revit.DB.Line line = curve.GeometryCurve as Autodesk.Revit.DB.Line;
                            Autodesk.Revit.DB.Arc arc = curve.GeometryCurve as Autodesk.Revit.DB.Arc;
                            Autodesk.Revit.DB.Ellipse ellipse = curve.GeometryCurve as Autodesk.Revit.DB.Ellipse;
                            Autodesk.Revit.DB.NurbSpline nurbSpline = curve.GeometryCurve as Autodesk.Revit.DB.NurbSpline;
                            Autodesk.Revit.DB.HermiteSpline hermiteSpline = curve.GeometryCurve as Autodesk.Revit.DB.HermiteSpline;

                            if (null != line)
                            {                                
                                ParseCurve.Line2Xml(m_xmlDoc, curve.Id, line, eleProfile, curve.SketchPlane.Id, false, null);
                            }
                            else if (null != arc)
                            {
                                ParseCurve.Arc2Xml(m_xmlDoc, curve.Id, arc, eleProfile, curve.SketchPlane.Id, false, null);
                            }
                            else if (null != ellipse)
                            {
                                ParseCurve.Ellipse2Xml(m_xmlDoc, curve.Id, ellipse, eleProfile, curve.SketchPlane.Id, null);
                            }
                            else if (null != nurbSpline)
                            {
                                ParseCurve.NurbSpline2Xml(m_xmlDoc, curve.Id, nurbSpline, eleProfile, curve.SketchPlane.Id);
                            }
                            else if (null != hermiteSpline)
                            {
                                ParseCurve.HermiteSpline2Xml(m_xmlDoc, curve.Id, hermiteSpline, eleProfile, curve.SketchPlane.Id);
                            }
                            else
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }

            return true;
        }

        /// <summary>
        /// Walks listCurve in order. A curve already placed in an earlier chain is skipped;
        /// otherwise it becomes the head of a new chain. The shared used list is passed as
        /// GetProfileWithHead's path argument, and the new chain as its curveArray argument.
        /// </summary>
        private void GetProfiles(IList<Element> listCurve, ref IList<IList<CurveElement>> profiles)
        {
            IList<CurveElement> curvesUsed = new List<CurveElement>();
            foreach(Element e in listCurve)
            {
                CurveElement curve = e as CurveElement;
                if (curvesUsed.Contains(curve))
                    continue;

                curvesUsed.Add(curve);

                IList<CurveElement> path = new List<CurveElement>();
                path.Add(curve);

                GetProfileWithHead(curve, listCurve, ref curvesUsed, ref path);
                profiles.Add(path);
            }
        }

        /// <summary>
        /// Here path is the shared list of used curves and curveArray is the chain being built. The
        /// walk first appends neighbours found from the head onward. When none is left, it returns
        /// to the head and prepends neighbours on the other side, then stops. Example: connections
        /// A–B–C–D and list order [B, A, C, D], seeded with B. Moving out from B gives A, so the
        /// chain is [B, A]. A has no unused neighbour, so the walk switches back to B, finds C,
        /// then D, giving [D, C, B, A].
        /// </summary>
        private void GetProfileWithHead(CurveElement head, IList<Element> listCurve, ref IList<CurveElement> path, ref IList<CurveElement> curveArray)
        {
            CurveElement cur = head;
            CurveElement end = null;
            bool bBack = false;
            // The head is already in the used list, so GetNextDetailCurve never returns it. The
            // loop therefore ends through the return once both directions are exhausted; for a
            // closed loop, the first direction goes all the way round.
            while (end != head)
            {                
                end = GetNextDetailCurve(cur, listCurve, path);
                if(null != end)
                {
                    if (bBack)
                        curveArray.Insert(0, end);
                    else
                        curveArray.Add(end);
                    // Marking the curve as used right away keeps it out of later searches in this
                    // chain and out of later chains.
                    path.Add(end);
                    cur = end;
                }
                else if (!bBack)
                {
                    bBack = true;
                    cur = head;
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the first curve, in listCurve order, that is not in the used list and meets two
        /// conditions. Its sketch plane must match cur's in origin, normal, XVec and YVec within
        /// IsAlmostEqualTo tolerance. It must also share at least one endpoint with cur under any
        /// of the four end pairings. Returns null when no curve qualifies. Because both ends of cur
        /// are tested, the search is not tied to a direction.
        /// </summary>
        private Autodesk.Revit.DB.CurveElement GetNextDetailCurve(CurveElement cur, IList<Element> listCurve, IList<CurveElement> path)
        {
            foreach(Element e in listCurve)
            {
                CurveElement curve = e as CurveElement;
                if (path.Contains(curve))
                    continue;

                if (!cur.SketchPlane.GetPlane().Origin.IsAlmostEqualTo(curve.SketchPlane.GetPlane().Origin)
                    || !cur.SketchPlane.GetPlane().Normal.IsAlmostEqualTo(curve.SketchPlane.GetPlane().Normal)
                    || !cur.SketchPlane.GetPlane().XVec.IsAlmostEqualTo(curve.SketchPlane.GetPlane().XVec)
                    || !cur.SketchPlane.GetPlane().YVec.IsAlmostEqualTo(curve.SketchPlane.GetPlane().YVec))
                    continue;

                if ((cur.GeometryCurve.GetEndPoint(0).IsAlmostEqualTo(curve.GeometryCurve.GetEndPoint(0))
                    || cur.GeometryCurve.GetEndPoint(0).IsAlmostEqualTo(curve.GeometryCurve.GetEndPoint(1))
                    || cur.GeometryCurve.GetEndPoint(1).IsAlmostEqualTo(curve.GeometryCurve.GetEndPoint(0))
                    || cur.GeometryCurve.GetEndPoint(1).IsAlmostEqualTo(curve.GeometryCurve.GetEndPoint(1))))
                {
                    return curve;
                }
            }
            return null;
        }
    }
}
