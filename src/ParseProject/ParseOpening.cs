/*
 * Exports the hosted Opening elements of the document under an Openings section of the
 * InterOpToVALMEVIO root. A rectangular opening is written as a size label, its width and height,
 * an origin at the bottom centre, and its two corners in millimetres. Any other opening carries a
 * level id and a nested profile element built from its boundary curves. Openings with no host are
 * left out, because both hostId and levelId depend on the host.
 */
using Autodesk.Revit.DB;
using System;
using System.Windows;
using Autodesk.Revit.DB.Architecture;
using System.Xml;
using System.Collections.Generic;


namespace InterOpVALMEVIO.ParseProject
{
    public class ParseOpening
    {
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public ParseOpening(Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public bool Parse()
        {
            try
            {
                XmlNode xnIOToVALMEVIO = m_xmlDoc.SelectSingleNode("InterOpToVALMEVIO");

                XmlElement xeleOpenings = m_xmlDoc.CreateElement("Openings");
                xnIOToVALMEVIO.AppendChild(xeleOpenings);

                IList<Element> listRailings = Utility.FindElement(m_rvtDoc, typeof(Opening));

                foreach (Element element in listRailings)
                {
                    Opening one = element as Opening;
                    if (null == one)
                    {
                        continue;
                    }

                    // Hostless openings are skipped before any element is created, so they leave
                    // nothing in the XML.
                    if (null == one.Host)
                    {
                        continue;
                    }

                    XmlElement xeleRailing = m_xmlDoc.CreateElement("Opening");
                    xeleOpenings.AppendChild(xeleRailing);

                    xeleRailing.SetAttribute("id", one.Id.ToString());
                    xeleRailing.SetAttribute("hostId", one.Host.Id.ToString());        //内楼板开洞

                    if (one.IsRectBoundary)
                    {
                        //传递开洞边界
                        XYZ boundary_Pt_min = Utility.FeetTomm(one.BoundaryRect[0]);
                        // BoundaryRect holds two opposite corners, converted here from feet so
                        // that all the later arithmetic is in millimetres.
                        XYZ boundary_Pt_max = Utility.FeetTomm(one.BoundaryRect[1]);

                        // For a wall opening the box spans Z and the horizontal direction of the
                        // wall, so the width is the horizontal distance between the two corners.
                        // For example, min (0,0,0) and max (0,900,2100) give width 900 and
                        // height 2100.
                        double height = Math.Abs(boundary_Pt_max.Z - boundary_Pt_min.Z);
                        double width = Math.Sqrt((boundary_Pt_max.X - boundary_Pt_min.X) * (boundary_Pt_max.X - boundary_Pt_min.X) + (boundary_Pt_max.Y - boundary_Pt_min.Y) * (boundary_Pt_max.Y - boundary_Pt_min.Y));
                        if (Math.Abs(width) < 1e-06)
                        {
                            width = Math.Abs(boundary_Pt_max.Y - boundary_Pt_min.Y);
                        }

                        // The casts truncate toward zero: a width of 899.7 and a height of 2100.4
                        // give the type string 899X2100.
                        string strHeight = ((int)height).ToString();
                        string strWidth = ((int)width).ToString();
                        string strType = strWidth + "X" + strHeight;

                        //中心
                        XYZ center = new XYZ((boundary_Pt_min.X + boundary_Pt_max.X) / 2, (boundary_Pt_min.Y + boundary_Pt_max.Y) / 2, (boundary_Pt_min.Z + boundary_Pt_max.Z) / 2 - height / 2);

                        xeleRailing.SetAttribute("type", strType);
                        // The exact doubles are kept here, while the type string uses the
                        // truncated values.
                        xeleRailing.SetAttribute("width", Utility.Double2String(width));
                        xeleRailing.SetAttribute("height", Utility.Double2String(height));
                        // The origin is the XY midpoint, with Z moved down by half the height to
                        // the lower face: Z from 1000 to 3100 gives height 2100, midpoint 2050 and
                        // origin Z 1000.
                        xeleRailing.SetAttribute("origin", Utility.Point2String(center));

                        // Rectangular openings take their level from HOST_LEVEL_PARAM; the
                        // non-rectangular branch uses the host's LevelId instead.
                        ElementId levelId = Utility.GetParameterId(one.Parameters, BuiltInParameter.HOST_LEVEL_PARAM);
                        xeleRailing.SetAttribute("levelId", levelId.ToString());

                        xeleRailing.SetAttribute("minPt", Utility.Point2String(boundary_Pt_min));
                        xeleRailing.SetAttribute("maxPt", Utility.Point2String(boundary_Pt_max));
                        xeleRailing.SetAttribute("isRect", "True");

                    }
                    else
                    {
                        xeleRailing.SetAttribute("levelId", one.Host.LevelId.ToString());
                        xeleRailing.SetAttribute("isRect", "False");

                        // The boundary curves are converted by Utility.CreateProfileXmlElement and
                        // nested as a child element rather than written as attributes.
                        XmlElement xeleProfile = Utility.CreateProfileXmlElement(m_xmlDoc, one.BoundaryCurves);
                        xeleRailing.AppendChild(xeleProfile);
                    }
                }

            }
            catch (Exception e)
            {
                // The error is shown, the openings already written stay in the document, and true
                // is still returned.
                Utility.ShowError(e);
            }
            return true;
        }

    }

}
