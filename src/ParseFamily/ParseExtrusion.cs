/*
 * Exports each visible extrusion in the Revit document as an Extrusion child of a new Extrusions
 * element under the XML root. Each entry carries its id, start and end offsets in millimetres and
 * its sketch id. The ParseGeneralForm base then writes the sketch profile and the family
 * parameters associated with the start and end.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseExtrusion : ParseGeneralForm
    {
        public ParseExtrusion(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
            :base(rvtDoc, xmlDoc)
        {
        }

        /// <summary>
        /// Returns false only when there is no XML document; exceptions are reported via
        /// Utility.ShowError and true is still returned.
        /// </summary>
        public Boolean Parse()
        {
            if (null == m_xmlDoc)
                return false;
            //
            try
            {
                XmlNode node = Utility.GetRootNode(m_xmlDoc);

                XmlElement eleExtrusions = m_xmlDoc.CreateElement("Extrusions");
                node.AppendChild(eleExtrusions);

                IList<Autodesk.Revit.DB.Element> listExtrusion = Utility.FindElement(m_rvtDoc, typeof(Autodesk.Revit.DB.Extrusion));
                //
                foreach (Autodesk.Revit.DB.Element e in listExtrusion)
                {
                    Autodesk.Revit.DB.Extrusion extrusion = e as Autodesk.Revit.DB.Extrusion;
                    if (null == extrusion)
                        continue;

                    // Extrusions that Utility.IsVisible judges hidden are left out entirely.
                    if (!Utility.IsVisible(m_rvtDoc, e))
                        continue;

                    XmlElement eleExtrusion = m_xmlDoc.CreateElement("Extrusion");
                    eleExtrusion.SetAttribute("id", extrusion.Id.ToString());
                    eleExtrusion.SetAttribute("startOffset", Utility.Double2String(Utility.FeetTomm(extrusion.StartOffset))); // Length in Feet
                    eleExtrusion.SetAttribute("endOffset", Utility.Double2String(Utility.FeetTomm(extrusion.EndOffset))); // Length in Feet
                    eleExtrusion.SetAttribute("sketchId", extrusion.Sketch.Id.ToString());
                    // The element is appended before profile and parameters are added, so those
                    // helpers write into an element already in the tree.
                    eleExtrusions.AppendChild(eleExtrusion);
                    // Profile
                    ConvertProfile(extrusion.Sketch.Profile, eleExtrusion);
                    // Parameters
                    ConvertAssociateParameters(extrusion, eleExtrusion);
                }
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }
            return true;
        }

        /// <summary>
        /// Queries the associated parameter for the start and then the end built-in parameter. The
        /// returned description becomes startParameter or endParameter, depending on which built-in
        /// parameter is being processed. A false return from GetAssociatedParameters writes nothing
        /// for that one.
        /// </summary>
        private void ConvertAssociateParameters(Autodesk.Revit.DB.Extrusion extrusion, XmlElement eleExtrusion)
        {
            string strStartDesc;
            string strEndDesc;

            IList<Autodesk.Revit.DB.BuiltInParameter> listBIP = new List<Autodesk.Revit.DB.BuiltInParameter>();
            listBIP.Add(Autodesk.Revit.DB.BuiltInParameter.EXTRUSION_START_PARAM);
            listBIP.Add(Autodesk.Revit.DB.BuiltInParameter.EXTRUSION_END_PARAM);
            foreach (Autodesk.Revit.DB.BuiltInParameter bip in listBIP)
            {
                // Both descriptions are reset on each pass, so a value from the start parameter
                // never carries over to the end.
                strStartDesc = "";
                strEndDesc = "";
                if (!GetAssociatedParameters(extrusion, bip, ref strStartDesc, ref strEndDesc))
                    continue;

                if ((int)(Autodesk.Revit.DB.BuiltInParameter.EXTRUSION_START_PARAM) == (int)bip)
                    eleExtrusion.SetAttribute("startParameter", strEndDesc);
                else if ((int)(Autodesk.Revit.DB.BuiltInParameter.EXTRUSION_END_PARAM) == (int)bip)
                    eleExtrusion.SetAttribute("endParameter", strEndDesc);
            }
        }
    }
}
