/*
 * Exports each visible SweptBlend as a SweptBlend node under a SweptBlends node on the XML root.
 * Each node holds the id and the bottom and top sketch ids. The two end profiles and the path are
 * then written through helpers inherited from ParseGeneralForm. Each end is written from its
 * sketch when present, or from its profile family symbol otherwise. Parse returns false only for a
 * null XML document; exceptions are shown through Utility.ShowError and true is returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseSweptBlend : ParseGeneralForm
    {
        public ParseSweptBlend(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
            :base(rvtDoc, xmlDoc)
        {
        }

        public bool Parse()
        {
            if (null == m_xmlDoc )
                return false;

            try
            {
                XmlNode root = Utility.GetRootNode(m_xmlDoc);
                XmlElement eleSweptBlends = m_xmlDoc.CreateElement("SweptBlends");
                root.AppendChild(eleSweptBlends);

                IList<Element> listSweptBlend = Utility.FindElement(m_rvtDoc, typeof(SweptBlend));
                foreach (Element e in listSweptBlend)
                {
                    SweptBlend sweptBlend = e as SweptBlend;
                    if (null == sweptBlend)
                        continue;

                    if (!(Utility.IsVisible(m_rvtDoc, e)))
                    {
                        continue;
                    }

                    XmlElement eleSweptBlend = m_xmlDoc.CreateElement("SweptBlend");
                    eleSweptBlend.SetAttribute("id", sweptBlend.Id.ToString());
                    eleSweptBlends.AppendChild(eleSweptBlend);
                    
                    // When a sketch is missing, the invalid element id is written instead, so both
                    // sketch id attributes are always present.
                    if (null != sweptBlend.BottomSketch)
                        eleSweptBlend.SetAttribute("bottomSketchId", sweptBlend.BottomSketch.Id.ToString());
                    else
                        eleSweptBlend.SetAttribute("bottomSketchId", ElementId.InvalidElementId.ToString());

                    if (null != sweptBlend.TopSketch)
                        eleSweptBlend.SetAttribute("topSketchId", sweptBlend.TopSketch.Id.ToString());
                    else
                        eleSweptBlend.SetAttribute("topSketchId", ElementId.InvalidElementId.ToString());

                    ConvertSweptBlendProfile(eleSweptBlend, sweptBlend);

                    ConvertPath(eleSweptBlend, sweptBlend);

                    ConvertAssociateParameters(sweptBlend, eleSweptBlend);
                }
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }

            return true;
        }

        /// <summary>
        /// Parse swept blend profiles and set the ids of the bottom and top sketches.
        /// </summary>
        private void ConvertSweptBlendProfile(XmlElement eleSweptBlend, SweptBlend sweptBlend)
        {            
            // The two ends are handled independently, so one end can come from a sketch and the
            // other from a profile symbol. A sketched end uses the ConvertProfile overload that
            // takes an attribute name and the sketch id. A symbol end uses ConvertProfileFamily
            // with the "BottomProfile" or "TopProfile" tag.
            if (null != sweptBlend.BottomSketch)
            {
                ConvertProfile(sweptBlend.BottomSketch.Profile, "bottomSketchId", sweptBlend.BottomSketch.Id.ToString(), eleSweptBlend);
            }
            else 
            {
                ConvertProfileFamily(eleSweptBlend, sweptBlend.BottomProfileSymbol, "BottomProfile");
            }

            if (null != sweptBlend.TopSketch)
            {
                ConvertProfile(sweptBlend.TopSketch.Profile, "topSketchId", sweptBlend.TopSketch.Id.ToString(), eleSweptBlend);
            }
            else
            {
                ConvertProfileFamily(eleSweptBlend, sweptBlend.TopProfileSymbol, "TopProfile");
            }
        }

        private void ConvertAssociateParameters(Autodesk.Revit.DB.SweptBlend sweptBlend, XmlElement eleSweptBlend)
        {
            string outIdstr, outValue;
            IList<BuiltInParameter> listParams = new List<BuiltInParameter>();

            foreach (BuiltInParameter p in listParams)
            {
                outIdstr = "";
                outValue = "";

                if (!GetAssociatedParameters(sweptBlend, p, ref outIdstr, ref outValue))
                    continue;
            }
        }
    }
}
