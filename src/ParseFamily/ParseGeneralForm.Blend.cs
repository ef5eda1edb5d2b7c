/*
 * Exports every visible Blend element of the Revit document into a Blends element under the XML
 * root. For each blend it records its offsets in millimetres, its bottom and top sketch ids, the
 * vertex pairing between the two profiles, both profiles, and the ids of parameters associated
 * with its start and end. The document fields and the ConvertProfile and GetAssociatedParameters
 * helpers come from the base class ParseGeneralForm.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace InterOpVALMEVIO.ParseFamily
{
    /// <summary>
    ///     ParseBlend类
    /// </summary>
    public class ParseBlend : ParseGeneralForm
    {
        public ParseBlend(Document rvtDoc, XmlDocument xmlDoc) : base(rvtDoc, xmlDoc)
        {
        }

        public bool Parse()
        {
            // Returns false only when no XML document was supplied. Any later exception is shown
            // through Utility.ShowError, and the method still returns true, keeping whatever nodes
            // were written before the failure.
            if (m_xmlDoc == null)
                return false;

            try
            {
                XmlNode root = Utility.GetRootNode(m_xmlDoc);
                // The Blends container is appended before the search, so it is present even when
                // the document has no visible blends.
                XmlElement eleBlends = m_xmlDoc.CreateElement("Blends");
                root.AppendChild(eleBlends);

                IList<Element> filters = Utility.FindElement(m_rvtDoc, typeof(Blend));
                foreach (Element elem in filters)
                {
                    var blend = elem as Blend;
                    if (blend == null)
                        continue;

                    if (!Utility.IsVisible(m_rvtDoc, elem))
                        continue;

                    XmlElement eleBlend = m_xmlDoc.CreateElement("Blend");
                    eleBlend.SetAttribute("id", blend.Id.ToString());
                    // The Blend element is attached before its attributes and children are filled,
                    // so a failure partway leaves a partly written Blend in the output.
                    eleBlends.AppendChild(eleBlend);
                    eleBlend.SetAttribute("bottomOffset", Utility.Double2String(Utility.FeetTomm(blend.BottomOffset)));
                    eleBlend.SetAttribute("topOffset", Utility.Double2String(Utility.FeetTomm(blend.TopOffset)));
                    eleBlend.SetAttribute("bottomSketchId", blend.BottomSketch.Id.ToString());
                    eleBlend.SetAttribute("topSketchId", blend.TopSketch.Id.ToString());

                    ConvertVertexConnectionMap(blend, eleBlend);
                    ConvertBlendProfile(eleBlend, blend);
                    ConvertAssociateParameters(blend, eleBlend);
                }
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }

            return true;
        }
        /// <summary>
        ///     轮廓匹配点
        /// </summary>
        private void ConvertVertexConnectionMap(Autodesk.Revit.DB.Blend blend, XmlElement xmlBlend)
        {
            XmlElement xmlPairs = m_xmlDoc.CreateElement("VertexIndexPairs");
            xmlBlend.AppendChild(xmlPairs);
            // Each pair links a vertex index on the bottom profile to one on the top profile;
            // pairs are written in the order the map returns them.
            foreach (VertexIndexPair pair in blend.GetVertexConnectionMap())
            {
                XmlElement xmlPair = m_xmlDoc.CreateElement("VertexIndexPair");
                xmlPair.SetAttribute("bottom", pair.Bottom.ToString());
                xmlPair.SetAttribute("top", pair.Top.ToString());
                xmlPairs.AppendChild(xmlPair);
            }
        }
        /// <summary>
        ///     匹配轮廓
        /// </summary>
        private void ConvertBlendProfile(XmlElement eleBlend, Blend blend)
        {
            // Bottom profile first, then top, each tagged with its sketch id under the given
            // attribute name.
            ConvertProfile(blend.BottomSketch.Profile, "bottomSketchId", blend.BottomSketch.Id.ToString(), eleBlend);
            ConvertProfile(blend.TopSketch.Profile, "topSketchId", blend.TopSketch.Id.ToString(), eleBlend);
        }
        /// <summary>
        ///     导出Blend的可编辑参数
        /// </summary>
        private void ConvertAssociateParameters(Autodesk.Revit.DB.Blend blend, XmlElement xmlBlend)
        {
            const BuiltInParameter blendStartParam = (BuiltInParameter)(-1001804);
            const BuiltInParameter blendEndParam = (BuiltInParameter)(-1001805);

            string sValue, sId;
            IList<BuiltInParameter> builtInParameters = new List<BuiltInParameter>();
            builtInParameters.Add(blendStartParam);
            builtInParameters.Add(blendEndParam);

            // Only the associated parameter id is kept; sValue is filled but not written. A
            // parameter with no association is skipped, so startParameter or endParameter may be
            // absent.
            foreach (BuiltInParameter builtInParam in builtInParameters)
            {
                sValue = "";
                sId = "";
                if (!GetAssociatedParameters(blend, builtInParam, ref sValue, ref sId))
                    continue;

                if ((int)blendStartParam == (int)builtInParam)
                    xmlBlend.SetAttribute("startParameter", sId);
                else if ((int)blendEndParam == (int)builtInParam)
                    xmlBlend.SetAttribute("endParameter", sId);
                else
                    continue;
            }
        }
    }
}
