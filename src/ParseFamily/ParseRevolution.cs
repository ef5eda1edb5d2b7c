/*
 * Exports each visible Revolution as a Revolution node under a Revolutions node on the XML root.
 * Each node holds the revolution's id, start and end angles, and sketch and axis ids. Its sketch
 * profile is then written through the inherited ConvertProfile, and parameters associated with the
 * two angle parameters through GetAssociatedParameters. The documents and helpers come from
 * ParseGeneralForm. Parse returns true on every path, including a null XML document.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseRevolution : ParseGeneralForm
    {
        public ParseRevolution(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
            : base(rvtDoc, xmlDoc)
        {
        }

        public bool Parse()
        {
            if (null == m_xmlDoc)
                return true;

            try
            {
                XmlNode root = Utility.GetRootNode(m_xmlDoc);
                XmlElement eleRevolutions = m_xmlDoc.CreateElement("Revolutions");
                root.AppendChild(eleRevolutions);

                IList<Element> listRevolution = Utility.FindElement(m_rvtDoc, typeof(Revolution));
                foreach (Element e in listRevolution)
                {
                    Revolution revolution = e as Revolution;
                    if (null == revolution)
                        continue;

                    // Elements that Utility.IsVisible rejects produce no node at all.
                    if (!(Utility.IsVisible(m_rvtDoc, e)))
                    {
                        continue;
                    }

                    XmlElement eleRevolution = m_xmlDoc.CreateElement("Revolution");
                    eleRevolution.SetAttribute("id", revolution.Id.ToString());
                    // The node is attached before its remaining attributes are set; these still
                    // land on the same node.
                    eleRevolutions.AppendChild(eleRevolution);

                    // Angles are written as the raw double values through Utility.Double2String,
                    // with no conversion here.
                    eleRevolution.SetAttribute("startAngle", Utility.Double2String(revolution.StartAngle));
                    eleRevolution.SetAttribute("endAngle", Utility.Double2String(revolution.EndAngle));
                    eleRevolution.SetAttribute("sketchId", revolution.Sketch.Id.ToString());
                    eleRevolution.SetAttribute("axisId", revolution.Axis.Id.ToString());

                    ConvertProfile(revolution.Sketch.Profile, eleRevolution);
                    ConvertAssociateParameters(revolution, eleRevolution);
                }
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }

            return true;
        }

        /// <summary>
        /// For the start and end angle built-in parameters, GetAssociatedParameters is asked for an
        /// associated parameter. When it returns false, the matching attribute is left out;
        /// otherwise its value output is written, and the id output is not.
        /// </summary>
        private void ConvertAssociateParameters(Autodesk.Revit.DB.Revolution revolution, XmlElement eleRevolution)
        {
            string outIdstr, outValue;
            IList<BuiltInParameter> listParams = new List<BuiltInParameter>();
            listParams.Add(BuiltInParameter.REVOLUTION_START_ANGLE);
            listParams.Add(BuiltInParameter.REVOLTION_END_ANGLE);

            foreach(BuiltInParameter p in listParams)
            {
                // Both outputs are reset before each query so nothing from the previous parameter
                // carries over.
                outIdstr = "";
                outValue = "";

                if (!GetAssociatedParameters(revolution, p, ref outIdstr, ref outValue))
                    continue;

                if ((int)BuiltInParameter.REVOLUTION_START_ANGLE == (int)p)
                    eleRevolution.SetAttribute("startAngleParameter", outValue);
                else if ((int)BuiltInParameter.REVOLTION_END_ANGLE == (int)p)
                    eleRevolution.SetAttribute("endAngleParameter", outValue);
            }
        }
    }
}
