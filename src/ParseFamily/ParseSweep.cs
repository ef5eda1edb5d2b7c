/*
 * Exports each visible Sweep as a Sweep node under a Sweeps node on the XML root. Each node holds
 * the sweep's id, trajectory segmentation flag, maximum segment angle, and whether the profile
 * sketch origin lies on the path. The profile is then written, as a sketch or a profile family,
 * through the ConvertProfile and ConvertProfileFamily helpers inherited from ParseGeneralForm, and
 * the path through ConvertPath. Parse returns false only for a null XML document; exceptions are
 * shown and true is returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseSweep : ParseGeneralForm
    {
        public ParseSweep(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
            :base(rvtDoc, xmlDoc)
        {
        }

        public bool Parse()
        {
            if (null == m_xmlDoc)
                return false;

            try
            {
                XmlNode root = Utility.GetRootNode(m_xmlDoc);
                XmlElement eleSweeps = m_xmlDoc.CreateElement("Sweeps");
                root.AppendChild(eleSweeps);

                IList<Element> listSweep = Utility.FindElement(m_rvtDoc, typeof(Sweep));
                foreach (Element e in listSweep)
                {
                    Sweep sweep = e as Sweep;
                    if (null == sweep)
                        continue;
                                        
                    if (!(Utility.IsVisible(m_rvtDoc, e)))
                    {
                        continue;
                    }

                    XmlElement eleSweep = m_xmlDoc.CreateElement("Sweep");
                    eleSweep.SetAttribute("id", sweep.Id.ToString());
                    eleSweeps.AppendChild(eleSweep);

                    // bool.ToString() writes "True" or "False". MaxSegmentAngle is written with
                    // double.ToString(), which follows the current culture, instead of
                    // Utility.Double2String.
                    eleSweep.SetAttribute("EnableTrajSegmentation", sweep.IsTrajectorySegmentationEnabled.ToString());
                    eleSweep.SetAttribute("MaxSegmentAngle", sweep.MaxSegmentAngle.ToString());
                    eleSweep.SetAttribute("IsProfileOriginOnPath", IsProfileOriginOnPath(m_rvtDoc, sweep).ToString());

                    ConvertSweepProfile(eleSweep, sweep);
                    ConvertPath(eleSweep, sweep);
                }
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }

            return true;
        }

        /// <summary>
        /// parse sweep profile and set the id of the profile sketch.
        /// </summary>
        private void ConvertSweepProfile(XmlElement eleSweep, Sweep sweep)
        {
            // A profile sketch takes precedence over a profile family symbol. When the sweep has
            // neither, no profile is written.
            if (null != sweep.ProfileSketch)
            {
                eleSweep.SetAttribute("profileSketchId", sweep.ProfileSketch.Id.ToString());
                ConvertProfile(sweep.ProfileSketch.Profile, eleSweep);
            }
            else if (null != sweep.ProfileSymbol)
            {
                ConvertProfileFamily(eleSweep, sweep);
            }
        }

        /// <summary>
        /// To get if the profile origin is just on the Path.
        /// </summary>
        private bool IsProfileOriginOnPath(Autodesk.Revit.DB.Document rvtDoc, Sweep sweep)
        {
            // Checked only when the sweep has both a profile sketch and a path sketch; otherwise
            // false. Every curve in every curve array of the path profile is tested against the
            // profile plane origin. The first curve closer than 1e-6 internal units returns true;
            // for example, an origin placed exactly on a path endpoint has distance 0.
            if (null != sweep.ProfileSketch
                && null != sweep.PathSketch )
            {
                XYZ origin = sweep.ProfileSketch.SketchPlane.GetPlane().Origin;
                System.Collections.IEnumerator iterCurveArray = sweep.PathSketch.Profile.GetEnumerator();
                while (iterCurveArray.MoveNext())
                {
                    CurveArray curveArray = iterCurveArray.Current as CurveArray;
                    if (null == curveArray)
                        continue;

                    System.Collections.IEnumerator iterCurve = curveArray.GetEnumerator();
                    while (iterCurve.MoveNext())
                    {
                        Curve curve = iterCurve.Current as Curve;
                        if (curve.Distance(origin) < 1e-6)
                            return true;
                    }
                }                
            }
            return false;
        }
    }
}
