/*
 * Writes the document's model curves into the XML tree under three containers, ModelLines,
 * ModelArcs and ModelEllipse, which are appended to the root node. Parse gathers every
 * CurveElement and picks a writer by the element's concrete type. Each writer pulls the typed
 * geometry, the sketch plane id and a level id, then hands them to ParseCurve. The level is found
 * by matching the sketch plane's name against level names. The element a writer returns then gets
 * an isRef attribute read from the reference-line parameter.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseModelCurve
    {
        /// <summary>
        /// Elements whose category integer id equals this value are passed to the line and arc
        /// writers with the reference-line flag set.
        /// </summary>
        private const int ReferenceLinesCategoryId = -2000083;

        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public ParseModelCurve(Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        //解析模型线
        public bool Parse()
        {
            if (null == m_xmlDoc)
                return false;
            try
            {
                XmlNode eleRoot = Utility.GetRootNode(m_xmlDoc);
      

                // The three containers are appended before any curve is read, so they appear even
                // when the document has no curves of that kind.
                XmlElement eleModelLines = m_xmlDoc.CreateElement("ModelLines");            
                eleRoot.AppendChild(eleModelLines);

                XmlElement eleModelArcs = m_xmlDoc.CreateElement("ModelArcs");              
                eleRoot.AppendChild(eleModelArcs);

                XmlElement eleModelEllipse = m_xmlDoc.CreateElement("ModelEllipse");               
                eleRoot.AppendChild(eleModelEllipse);

               
                //模型线
                IList<Element> eleCurves = Utility.FindElement(m_rvtDoc, typeof(CurveElement));
                // A curve that is none of ModelLine, ModelArc or ModelEllipse leaves eleCurve null
                // and produces no XML.
                foreach (Element ele in eleCurves)
                {
                    XmlElement eleCurve = null;
                    ModelLine tmpModelLine = ele as ModelLine;
                    ModelArc tmodelArc = ele as ModelArc;
                    ModelEllipse tmodelEllipse = ele as ModelEllipse;

                   int cid = ele.Category.Id.IntegerValue;


                   bool isRefLine = false;
                   if (cid == ReferenceLinesCategoryId)
                      isRefLine = true;

                    if (null != tmpModelLine)
                    {
                        // Passing true makes the writer record the sketch plane id whenever the
                        // curve has a sketch plane.
                        eleCurve = ModelLine2Xml(tmpModelLine, eleModelLines, true, isRefLine);
                    }
                    else if (null != tmodelArc)
                    {
                        eleCurve = ModelArc2Xml(tmodelArc, eleModelArcs, true, isRefLine);
                    }
                    else if (null != tmodelEllipse)
                    {
                        // The ellipse writer takes no reference-line flag, so ellipses are written
                        // the same way whatever their category.
                        eleCurve = ModelEllipse2Xml(tmodelEllipse, eleModelEllipse, true);
                    }


                    int isRef = 0;
                    // The isRef attribute is added only when a writer returned an element and the
                    // parameter could be read into isRef.
                    if (eleCurve != null && Utility.GetParameter(ele.Parameters, BuiltInParameter.CURVE_IS_REFERENCE_LINE, ref isRef))
                    {
                        eleCurve.SetAttribute("isRef", isRef.ToString());
                    }
                }


             


            }
            catch (System.Exception ex)
            {
                // An exception ends the loop, so curves after the failing one are not written, yet
                // Parse still returns true.
                Utility.ShowError(ex);
            }
            return true;
        }

        /// <summary>
        /// Returns null without writing when the curve's geometry is not a Line; otherwise returns
        /// what ParseCurve.Line2Xml produces under the container eleProfile.
        /// </summary>
        private XmlElement ModelLine2Xml(ModelLine modelLine, XmlElement eleProfile, bool bSketchPlaneId, bool isRefenceLine)
        {

            Line line = modelLine.GeometryCurve as Line;
            if (null == line)
                return null;
            ElementId sketchPlaneId = null;
            if (bSketchPlaneId && null != modelLine.SketchPlane)
                sketchPlaneId = modelLine.SketchPlane.Id;
         
            return ParseCurve.Line2Xml(m_xmlDoc, modelLine.Id, line, eleProfile, sketchPlaneId, isRefenceLine, FindLevelId(modelLine));

        }

        private XmlElement ModelArc2Xml(ModelArc modelArc, XmlElement eleProfile, bool bSketchPlaneId, bool isRefenceLine)
        {
            Arc arc = modelArc.GeometryCurve as Arc;
            if (null == arc)
                return null;
            ElementId sketchPlaneId = null;
            if (bSketchPlaneId && null != modelArc.SketchPlane)
                sketchPlaneId = modelArc.SketchPlane.Id;
            return ParseCurve.Arc2Xml(m_xmlDoc, modelArc.Id, arc, eleProfile, sketchPlaneId, isRefenceLine,FindLevelId(modelArc));
        }

        private XmlElement ModelEllipse2Xml(ModelEllipse modelEllipse, XmlElement eleProfile, bool bSketchPlaneId)
        {
            Ellipse ellipse = modelEllipse.GeometryCurve as Ellipse;
            if (null == ellipse)
                return null;
            ElementId sketchPlaneId = null;
            if (bSketchPlaneId && null != modelEllipse.SketchPlane)
                sketchPlaneId = modelEllipse.SketchPlane.Id;

            return ParseCurve.Ellipse2Xml(m_xmlDoc, modelEllipse.Id, ellipse, eleProfile, sketchPlaneId, FindLevelId(modelEllipse));
        }


        /// <summary>
        /// Returns the id of the first Level whose name equals the sketch plane's name. Returns
        /// null when the curve has no sketch plane or no level matches. The level list is fetched
        /// again on every call.
        /// </summary>
        private ElementId FindLevelId(CurveElement curveElement)
        {
            
            if (null == curveElement.SketchPlane)
                return null;

            string strLevelName = curveElement.SketchPlane.Name;

            IList<Element> levels = Utility.FindElement(m_rvtDoc, typeof(Level));
            foreach (Element e in levels)
            {
                Level level = e as Level;
                if (null != level && level.Name == strLevelName)
                {
                     
                    return level.Id;
                }
            }
            return null;
        }
    }
}
