/*
 * Creates reference planes from the children of InterOpToRevit/RefPlanes. Create first collects
 * the names of every ReferencePlane already in the document. It then passes each child, together
 * with that name list, to CreateOneReferencePlane inside one transaction. CreateOneReferencePlane
 * skips nodes whose refPlaneType is RPT_AIDED and hands the rest to
 * CreateRefPlaneUtility.NewReferencePlane. The transaction is committed in finally, even after an
 * exception.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.DB.Analysis;
using System.Xml;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreateReferencePlane
    {
        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public CreateReferencePlane(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public bool Create()
        {
            if (m_rvtDoc == null || m_xmlDoc == null) return false;

            Transaction trans = null;

            try
            {
                Utility.IncreaseIndent();

                
                // The name list is built before the XML is checked, from every ReferencePlane in
                // the document. It is passed to NewReferencePlane with each node.
                List<string> lsRefPlaneName = new List<string>();
                IList<Element> listRefPlane = Utility.FindElement(m_rvtDoc, typeof(ReferencePlane));
                foreach (Element ele in listRefPlane)
                {
                    ReferencePlane refPlane = ele as ReferencePlane;
                    if (refPlane == null)
                        continue;

                    lsRefPlaneName.Add(refPlane.Name);
                }

                //查找参考平面节点
                XmlNode Node = m_xmlDoc.SelectSingleNode("//InterOpToRevit/RefPlanes");
                // Returns false when there is no RefPlanes node or it has no children. No
                // transaction is started in that case.
                if (Node == null || Node.HasChildNodes == false) return false;
                //创建参考平面
                trans = new Transaction(m_rvtDoc, "Convert ReferencePlane");
                trans.Start();
                // Every child is processed, whatever its element name.
                foreach (XmlNode node in Node.ChildNodes)
                {
                    CreateOneReferencePlane(node, listRefPlane, lsRefPlaneName);
                }
            }
            catch (Exception e)
            {
                Utility.ShowError(e);
            }
            finally
            {
                Utility.DecreaseIndent();
                if(trans !=null && trans.HasEnded() == false)
                {
                    // Planes created before an exception stay, because the transaction is
                    // committed here rather than rolled back.
                    trans.Commit();
                }
                //释放内存
                System.GC.Collect();
            }
            return true;
        }

        private void CreateOneReferencePlane(XmlNode refPlaneNode, IList<Element> listRefPlane, List<string> lsRefPlaneName) 
        {
            
            // The id, name and refPlaneType attributes must be present. A missing one throws to
            // Create's catch, which ends the loop, while the transaction is still committed.
            string guidId = refPlaneNode.Attributes["id"].Value;
            string name = refPlaneNode.Attributes["name"].Value;
            // Planes of type RPT_AIDED are never created.
            if ("RPT_AIDED" == refPlaneNode.Attributes["refPlaneType"].Value)
                return;

            CreateRefPlaneUtility.NewReferencePlane(m_rvtDoc, refPlaneNode, lsRefPlaneName);
        }
    }
}
