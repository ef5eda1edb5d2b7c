/*
 * Converts the ModelCurve entries under InterOpToRevit/ModelCurves into Revit model lines and arcs
 * inside one transaction. Create finds the root node, starts the transaction and passes each
 * ModelCurve child to CreateOneModelCurve. CreateOneModelCurve picks a sketch plane, converts the
 * millimetre coordinates to feet and adds the curve to the document. The sketch plane lies on the
 * Revit level that DataHelper's LevelId table maps the source level id to. If the id is not
 * mapped, the plane is built through the curve itself. The indent raised at the start of Create is
 * lowered again in the finally block.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.DB.Analysis;
using System.Xml;

namespace InterOpVALMEVIO.CreateProject
{
    /// <summary>
    /// Holds the Revit application, the target document and the parsed source XML given to the
    /// constructor. Create uses these fields and opens its own transaction on the document.
    /// </summary>
    public class CreateModelCurve
    {
        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public CreateModelCurve(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// 创建模型线
        /// </summary>
        public bool Create()
        {
            // Returns false without touching the document when the document or the XML is missing,
            // and also when no ModelCurves node exists. An exception thrown during conversion is
            // shown by the catch, and true is still returned.
            if (m_rvtDoc == null || m_xmlDoc == null) return false;

            try
            {
                Utility.IncreaseIndent();

                //查找模型线节点
                XmlNode modelCurveRootNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/ModelCurves");
                if (modelCurveRootNode == null) return false;
                // A single transaction wraps every curve, so all created curves are committed
                // together. A failure in one curve's geometry is only logged inside
                // CreateOneModelCurve, and the loop moves on to the next node.
                using (Transaction trans = new Transaction(m_rvtDoc, "Convert ModelCurve"))
                {
                    trans.Start();
                    //创建模型线
                    foreach (XmlNode modelCurveNode in modelCurveRootNode.SelectNodes("ModelCurve"))
                    {
                        if (CreateOneModelCurve(modelCurveNode) == false)
                        {
                            continue; ;
                        }
                    }
                    trans.Commit();
                    System.GC.Collect();
                }
            }
            catch (Exception e)
            {
                Utility.ShowError(e);
            }
            finally
            {
                Utility.DecreaseIndent();
            }

            return true;
        }

        private bool CreateOneModelCurve(XmlNode modelCurveNode)
        {
            // The levelId attribute must exist and parse as a long. This read sits outside
            // CreateOneModelCurve's try, so a missing attribute or non-numeric text throws up to
            // Create's catch and ends the whole loop.
            string sLevelId = modelCurveNode.Attributes["levelId"].Value;
            long lLevelId = long.Parse(sLevelId);
            // A negative level id skips the curve but still reports success. For example,
            // levelId="-1" creates nothing and returns true.
            if (lLevelId < 0) return true;
            SketchPlane sketch = null;
            // A mapped id gives a sketch plane on that level's plane. An unmapped id leaves sketch
            // null, and a plane passing through the curve is built further down.
            if (DataHelper.GetInstance().LevelId.ContainsKey(lLevelId))
            {
                Level ccc = m_rvtDoc.GetElement(DataHelper.GetInstance().LevelId[lLevelId]) as Level;
                sketch = SketchPlane.Create(m_rvtDoc, Utility.GetPlaneReference(ccc));
            }
            

            try
            {

                // Only the first child element is read, and its name selects the curve kind. Any
                // name other than Line or Arc falls through the switch and creates nothing.
                XmlNode node = modelCurveNode.FirstChild;

                switch (node.Name)
                {
                    case "Line":
                        {
                            // The point text is parsed and converted from millimetres to Revit's
                            // internal feet before the curve is built.
                            XYZ start = Utility.mmToFeet(Utility.String2Point(node.Attributes["start"].Value));
                            XYZ end = Utility.mmToFeet(Utility.String2Point(node.Attributes["end"].Value));
                            // Line.CreateBound throws when the two points coincide or are too
                            // close together. The catch below logs that exception and drops this
                            // curve only.
                            Line line = Line.CreateBound(start, end);

                            if(sketch == null)
                            {
                                sketch = Utility.CreateSketchPlanePassLine(m_rvtApp, m_rvtDoc, line);
                            }
                            ModelLine modelLine = m_rvtDoc.Create.NewModelCurve(line, sketch) as ModelLine;

                        }
                        break;
                    case "Arc":
                        {
                            XYZ start = Utility.mmToFeet(Utility.String2Point(node.Attributes["start"].Value));
                            XYZ end = Utility.mmToFeet(Utility.String2Point(node.Attributes["end"].Value));
                            XYZ mid = Utility.mmToFeet(Utility.String2Point(node.Attributes["mid"].Value));
                            // Arc.Create takes the two end points first and then a point on the
                            // arc, so "mid" must lie on the arc between start and end.
                            Arc arc = Arc.Create(start, end, mid);
                            if (sketch == null)
                            {
                                sketch = Utility.CreateSketchPlanePassArc(m_rvtApp, m_rvtDoc, arc);
                            }
                            ModelArc modelArc = m_rvtDoc.Create.NewModelCurve(arc, sketch) as ModelArc;
                            
                        }
                        break;
                }
            }
            catch (System.Exception e)
            {
                // Errors for one curve go to the log instead of a dialog, so the shared
                // transaction keeps going.
                Utility.WriteToLog(e.ToString());
            }

            return true;
        }
    }
}
