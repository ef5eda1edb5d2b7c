/*
 * Writes a Grids element under the InterOpToVALMEVIO root with one Grid child for each Grid in the
 * Revit document. Each child carries the grid's id and name, then its curve geometry: start and
 * end points for a line, or centre and normal plus either endpoints or radius and axis directions
 * for an arc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using System.Xml;
using System.Windows;

namespace InterOpVALMEVIO.ParseProject
{
    public class ParseGrid
    {
        private XmlDocument m_xmlDoc = null;
        private Autodesk.Revit.DB.Document m_rvtDoc = null;

        public ParseGrid(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public bool Parse()
        {
            // Only the Revit document is checked; a null XML document makes the first call in the
            // try throw, and the catch reports it.
            if (m_rvtDoc == null) return false;

            try
            {
                XmlNode rootNode = m_xmlDoc.SelectSingleNode("InterOpToVALMEVIO");
                XmlElement eleGrids = m_xmlDoc.CreateElement("Grids");
                rootNode.AppendChild(eleGrids);

                IList<Element> ListGrid = Utility.FindElement(m_rvtDoc, typeof(Grid));

                foreach (Element e in ListGrid)
                {
                    Grid gd = e as Grid;
                    if (gd == null) continue;

                    XmlElement eleGrid = m_xmlDoc.CreateElement("Grid");
                    eleGrids.AppendChild(eleGrid);

                    // Attributes are added through the XmlNode Attributes collection; Append
                    // returns the new attribute, so its Value can be set in the same statement.
                    XmlNode Grid = eleGrid;
                    Grid.Attributes.Append(m_xmlDoc.CreateAttribute("id")).Value = gd.Id.ToString();
                    Grid.Attributes.Append(m_xmlDoc.CreateAttribute("name")).Value = gd.Name;

                    // The id and name are already on the element, so a grid without a curve still
                    // appears with only those two attributes.
                    if(null == gd.Curve) continue;

                    // A grid curve that is neither Line nor Arc gets no geometry attributes,
                    // leaving the element as it would be for a missing curve.
                    Arc arc = gd.Curve as Arc;
                    Line line = gd.Curve as Line;
                    if(null != line)
                    {
                        // 起点
                        XYZ sp = Utility.FeetTomm(line.GetEndPoint(0));
                        Grid.Attributes.Append(m_xmlDoc.CreateAttribute("start")).Value = Utility.Point2String(sp);
                        // 终点
                        XYZ ep = Utility.FeetTomm(line.GetEndPoint(1));
                        Grid.Attributes.Append(m_xmlDoc.CreateAttribute("end")).Value = Utility.Point2String(ep);
                    }
                    else if(null != arc)
                    {
                        // 中心
                        XYZ ce = Utility.FeetTomm(arc.Center);
                        Grid.Attributes.Append(m_xmlDoc.CreateAttribute("center")).Value = Utility.Point2String(ce);
                        // 法向量
                        XYZ n = Utility.FeetTomm(arc.Normal);
                        Grid.Attributes.Append(m_xmlDoc.CreateAttribute("normal")).Value = Utility.Point2String(n);

                        // A bound arc keeps its start and end points; an unbound arc is a full
                        // circle with no endpoints, so radius and the X and Y direction vectors
                        // describe it instead.
                        if(arc.IsBound)
                        {
                            // 起点
                            XYZ sp = Utility.FeetTomm(arc.GetEndPoint(0));
                            Grid.Attributes.Append(m_xmlDoc.CreateAttribute("start")).Value = Utility.Point2String(sp);
                            // 终点
                            XYZ ep = Utility.FeetTomm(arc.GetEndPoint(1));
                            Grid.Attributes.Append(m_xmlDoc.CreateAttribute("end")).Value = Utility.Point2String(ep);
                        }
                        else
                        {
                            // 半径
                            double d = Utility.FeetTomm(arc.Radius);
                            Grid.Attributes.Append(m_xmlDoc.CreateAttribute("radius")).Value = Utility.Double2String(d);
                            // x向量
                            XYZ x = arc.XDirection;
                            Grid.Attributes.Append(m_xmlDoc.CreateAttribute("xDir")).Value = Utility.Point2String(x);
                            // y向量
                            XYZ y = arc.YDirection;
                            Grid.Attributes.Append(m_xmlDoc.CreateAttribute("yDir")).Value = Utility.Point2String(y);
                        }
                    }

                    
                }
            }
            catch (System.Exception ex)
            {
                // Any exception ends the loop with the grids written so far left in the tree, and
                // the method still returns true.
                Utility.ShowError(ex);
            }
            return true;
        }

       
    }
}
