/*
 * Builds the detail curves of a profile family from the Profiles section of the import XML. Each
 * Line, Arc and Ellipse node under each category child becomes a detail curve in the document's
 * first plan view. Every created curve is recorded in the shared XML log, and its XML id is mapped
 * to the new element in DataHelper's CurveId map so that later steps can find it by that id.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using DB = Autodesk.Revit.DB;

namespace InterOpVALMEVIO.CreateFamily
{
    public class CreateProfileFamily
    {
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;
        
        public CreateProfileFamily(Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// Returns false when either input is missing, when the Profiles node is absent or empty,
        /// when there is no plan view, or when a line is too short. Curves created before an early
        /// false stay in the document. Caught exceptions are shown, and the method still returns
        /// true.
        /// </summary>
        public bool Create()
        {
            if (null == m_rvtDoc || null == m_xmlDoc)
            {
                return false;
            }

            try
            {
                // DecreaseIndent in the finally block undoes this on every exit from the try,
                // including the early returns.
                Utility.IncreaseIndent();

                XmlNode profileNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Profiles");
                if (null == profileNode || profileNode.ChildNodes.Count == 0)
                {
                    return false;
                }

                IList<Element> planViewList = Utility.FindElement(m_rvtDoc, typeof(ViewPlan));
                if (planViewList.Count == 0)
                {
                    return false;
                }

                // The first ViewPlan found hosts every curve; the active view is used only if that
                // element does not cast to ViewPlan.
                DB.View viewPlan = planViewList[0] as ViewPlan;
                if (null == viewPlan)
                {
                    viewPlan = m_rvtDoc.ActiveView;
                }

                XmlDocument xmlLogDoc = LogHelper.GetInstance().XmlLogDoc;
                foreach (XmlNode categoryNode in profileNode.ChildNodes)
                {
                    for (XmlNode geometryNode = categoryNode.FirstChild; null != geometryNode; geometryNode = geometryNode.NextSibling)
                    {
                        string sGeoId = geometryNode.Attributes["id"].Value;
                        string sCurveType = geometryNode.Name;
                        DetailCurve detailCurve = null;
                        if ("Line" == sCurveType)
                        {
                            LineGeometry lg = new LineGeometry(geometryNode);

                            // A line of 0.75 mm or shorter aborts the whole profile import. For
                            // example, 0.002 ft is 0.6096 mm, so the method returns false.
                            if (Utility.FeetTomm(lg.startPt.DistanceTo(lg.endPt)) <= 0.75)
                            {
                                return false;
                            }

                            Autodesk.Revit.DB.Line line = Autodesk.Revit.DB.Line.CreateBound(lg.startPt, lg.endPt);
                            detailCurve = m_rvtDoc.FamilyCreate.NewDetailCurve(viewPlan, line);
                        }
                        else if ("Arc" == sCurveType)
                        {
                            ArcGeometry arcg = new ArcGeometry(geometryNode, CurveType.SweepProfileCurve);
                            DB.Arc arc = null;
                            // This is the same full-circle test as in the path converters, but the
                            // arc is parsed as a profile curve.
                            if (Math.Abs(Math.Abs(arcg.dEndAngle - arcg.dStartAngle) - 2 * Math.PI) < 0.000001)
                            {
                                arc = Autodesk.Revit.DB.Arc.Create(arcg.centerPt, arcg.dRadius, arcg.dStartAngle, arcg.dStartAngle + 2 * Math.PI, arcg.xvec, arcg.yvec);
                            }
                            else
                            {
                                arc = Autodesk.Revit.DB.Arc.Create(arcg.startPt, arcg.endPt, arcg.midPt);
                            }

                            if (null != (GeometryObject)arc)
                            {
                                detailCurve = m_rvtDoc.FamilyCreate.NewDetailCurve(viewPlan, (DB.Curve)arc);
                            }
                        }
                        else if ("Ellipse" == sCurveType)
                        {
                            // Utility.CreateEllipse receives both radii, both axis directions and
                            // the angle range read from the node.
                            EllipseGeometry eg = new EllipseGeometry(geometryNode);
                            Autodesk.Revit.DB.Curve ellipse = Utility.CreateEllipse(eg.centerPt, eg.dRadiusX, eg.dRadiusY, eg.xDirection, eg.yDirection, eg.dStartAngle, eg.dEndAngle);
                            detailCurve = m_rvtDoc.FamilyCreate.NewDetailCurve(viewPlan, ellipse);
                        }

                        //现在为止，已经完成单条线段的创建，下面是保存工作了。
                        if (null != detailCurve)
                        {
                            //首先添加到xml日志文件中
                            XmlOperationUtils.AddXmlNodeRecord(ref xmlLogDoc, profileNode.Name, geometryNode, false);

                            //添加到CurveId映射中
                            DataHelper.GetInstance().CurveId.Add(long.Parse(sGeoId), detailCurve.Id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // CurveId.Add throws if an id is already present; that or any other failure ends
                // the loop here.
                Utility.ShowError(ex);
            }
            finally
            {
                Utility.DecreaseIndent();
            }

            return true;
        }
    }
}
