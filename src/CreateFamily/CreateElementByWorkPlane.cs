/*
 * Turns the parsed XML description into family geometry in a fixed order. First, inside one
 * transaction, it deletes existing extrusions for the merge and foundation-pile methods. For
 * foundation pile it also rewrites the sweep and swept-blend paths in the XML as straight lines
 * spanning the left and right reference planes. It then walks DataHelper's ordered element list
 * and passes each entry's id to a per-kind method. That method finds the matching XML node and
 * runs the matching Create* builder, each in its own transaction except instances. Builders read
 * the same XML document that was edited in place, so the rewrite has to come before building.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
    /// <summary>
    /// Every builder it creates receives the same application, family document and XmlDocument, so
    /// XML edits made here are seen by all of them.
    /// </summary>
    public class CreateElementByWorkPlane
    {
        Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        System.Xml.XmlDocument m_xmlDoc = null;
        Document m_rvtDoc = null;

        public CreateElementByWorkPlane(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        { 
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// Returns false only when the family document or the XML is absent. Otherwise an exception
        /// ends the remaining work, is shown through Utility.ShowError, and true is still returned.
        /// </summary>
        public bool Create()
        {
            if (null == m_rvtDoc || null == m_xmlDoc)
                return false;
            try
            {
                // The matching DecreaseIndent sits in the finally block, so the indent level is
                // restored even when an exception leaves the try block.
                Utility.IncreaseIndent();
                // This one transaction groups the erase step with the beam rewrites; deleting
                // elements needs an open transaction.
                Transaction transactionFirst = new Transaction(m_rvtDoc, "Convert General Form");

                transactionFirst.Start();

                //删除之前的拉伸
                EraseOldExtrusion();

                // The enum values are compared as integers. Only the foundation-pile method
                // rewrites beam paths, and both beam methods check the method again themselves.
                if ((Int32)VALMEVIOFormOperationResult.FormOperationFoundationPile == (Int32)DataHelper.GetInstance().ConvertMethod)
                {
                    //转换双Y梁
                    ConvertBeam();
                    // ConvertBeam edits the Sweeps container and this call edits SweptBlends; both
                    // use the same reference-plane lookup.
                    ConvertVariableSectionBeam();
                }

                // Must be committed before the loop. Each per-element method starts its own
                // transaction, and a Revit document allows only one open transaction at a time.
                transactionFirst.Commit();

                // Elements are built in the order of OrderedElement. An entry whose name matches
                // no case is skipped with no log entry.
                foreach (VALMEVIOElementOnWorkPlane element in DataHelper.GetInstance().ElementsOnWorkPlane.OrderedElement)
                {
                    switch (element.Name)
                    { 
                        case "Extrusion":
                            {
                                // Each case passes only the numeric id; the called method looks up
                                // the node under its own container in the XML.
                                ConverOneExtrusion(element.Id);
                                break;
                            }
                        case "SlopedExtrusion":
                            {
                                ConverOneSlopedExtrusion(element.Id);
                                break;
                            }
                        case "Sweep":
                            {
                                ConvertOneSweep(element.Id);
                                break;
                            }
                        case "Revolution":
                            {
                                ConvertOneRevolution(element.Id);
                                break;
                            }
                        case "Blend":
                            {
                                ConvertOneBlend(element.Id);
                                break;
                            }
                        case "SweptBlend":
                            {
                                ConvertOneSweptBlend(element.Id);
                                break;
                            }
                        case "RefLine":
                            {
                                ConvertOneReferenceLine(element.Id);
                                break;
                            }
                        case "GeomCombination":
                            {
                                ConvertOneCombination(element.Id);
                                break;
                            }
                        case "Instance":
                            {
                                // Instances go through a method that opens no transaction of its
                                // own, unlike the other kinds.
                                ConverOneInstance(element.Id);
                                break;
                            }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Elements after the one that threw are not converted; the ones already committed
                // stay in the document.
                Utility.ShowError(ex);
            }
            finally
            {
                Utility.DecreaseIndent();
            }
            return true;
        }

        /// <summary>
        /// Returns at once unless the method is merge or foundation pile. Otherwise it deletes
        /// every Extrusion element found in the document, so only extrusions built afterwards
        /// remain. It must run inside an open transaction. An exception stops the deletions and is
        /// shown, and any deletions already made are committed with the caller's transaction.
        /// </summary>
        private void EraseOldExtrusion()
        {
            if ((Int32)VALMEVIOFormOperationResult.FormOperationMerge != (Int32)DataHelper.GetInstance().ConvertMethod
                && (Int32)VALMEVIOFormOperationResult.FormOperationFoundationPile != (Int32)DataHelper.GetInstance().ConvertMethod)
            {
                return;
            }
            try
            {
                // FindElement returns plain Elements, so each one is cast and non-extrusions are
                // skipped before deletion.
                IList<Element> extrusions = Utility.FindElement(m_rvtDoc, typeof(Extrusion));
                foreach (Element e in extrusions)
                {
                    Extrusion extrusion = e as Extrusion;

                    if (null == extrusion)
                    {
                        continue;
                    }

                    m_rvtDoc.Delete(extrusion.Id);
                }
            }
            catch (System.Exception ex)
            {
                Utility.ShowError(ex);
            }
        }


        /// <summary>
        /// Changes the SweptBlends entries in the XML only when the container exists and both the
        /// left and the right reference plane are found; otherwise the XML is left as it is.
        /// </summary>
        private void ConvertVariableSectionBeam()
        {
            if ((Int32)VALMEVIOFormOperationResult.FormOperationFoundationPile != (Int32)DataHelper.GetInstance().ConvertMethod)
                return;

            XmlNode node = m_xmlDoc.SelectSingleNode("//InterOpToRevit/SweptBlends");
            if (null == node)
                return;
            XYZ startPt = null;
            XYZ endPt = null;

            // Only the X of the reference planes' origins is used later; if several planes carry
            // the same plane-type value, the last one found wins.
            IList<Element> referencePlanes = Utility.FindElement(m_rvtDoc, typeof(ReferencePlane));
            foreach (Element e in referencePlanes)
            {
                ReferencePlane referencePlane = e as ReferencePlane;

                if (null == referencePlane)
                {
                    continue;
                }

                // The plane is computed for every reference plane, but its origin is kept only
                // when the plane-type value matches one of the two cases below.
                Plane plane = Utility.GetPlane(referencePlane);
                foreach (Parameter p in referencePlane.Parameters)
                {
                    InternalDefinition definition = p.Definition as InternalDefinition;
                    if (null == definition)
                    {
                        continue;
                    }
                    // 32 and 33 are the plane-type (ELEM_REFERENCE_NAME) values of the left and right
                    // reference planes, as CreateReferencePlane.MoveBeamReferencePlane reads them.
                    if ((Int32)BuiltInParameter.ELEM_REFERENCE_NAME == (Int32)definition.BuiltInParameter)
                    {
                        if (32 == p.AsInteger())
                        { 
                            //左边参考平面
                            startPt = plane.Origin;
                            // Once the plane-type parameter is found there is nothing more to read
                            // on this plane, so the parameter scan stops here.
                            break;
                        }
                        else if (33 == p.AsInteger())
                        { 
                            //右边参考平面
                            endPt = plane.Origin;
                            break;
                        }
                    }
                }
            }

            // Both ends are needed to span the new straight path, so one missing plane cancels the
            // rewrite.
            if (null == startPt || null == endPt)
                return;
            // ModifyBeamXml expects every child of the container to have a Path element.
            this.ModifyBeamXml(node, startPt, endPt);
        }

        /// <summary>
        /// Same reference-plane lookup as the swept-blend version, applied to the Sweeps container.
        /// </summary>
        private void ConvertBeam()
        {
            if ((Int32)VALMEVIOFormOperationResult.FormOperationFoundationPile != (Int32)DataHelper.GetInstance().ConvertMethod)
                return;

            XmlNode node = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Sweeps");
            if (null == node)
                return;
            XYZ startPt = null;
            XYZ endPt = null;

            IList<Element> referencePlanes = Utility.FindElement(m_rvtDoc, typeof(ReferencePlane));
            foreach (Element e in referencePlanes)
            {
                ReferencePlane referencePlane = e as ReferencePlane;

                if (null == referencePlane)
                {
                    continue;
                }

                Plane plane = Utility.GetPlane(referencePlane);
                foreach (Parameter p in referencePlane.Parameters)
                {
                    InternalDefinition definition = p.Definition as InternalDefinition;
                    if (null == definition)
                    {
                        continue;
                    }
                    if ((Int32)BuiltInParameter.ELEM_REFERENCE_NAME == (Int32)definition.BuiltInParameter)
                    {
                        if (32 == p.AsInteger())
                        { 
                            //左边参考平面
                            startPt = plane.Origin;
                            break;
                        }
                        else if (33 == p.AsInteger())
                        { 
                            //右边参考平面
                            endPt = plane.Origin;
                            break;
                        }
                    }
                }
            }

            // Without both planes the sweeps keep their original paths.
            if (null == startPt || null == endPt)
                return;
            this.ModifyBeamXml(node, startPt, endPt);
        }

        /// <summary>
        /// For each child whose Path holds an Arc or a Line, it replaces that curve with a straight
        /// Line that keeps the old id. It then moves the child's profile lines and the matching
        /// dimension references onto the left plane. Example: the left and right plane origins have
        /// X = a and X = b in feet, and the old arc starts at (x0, y0, z0) in millimetres. The new
        /// Line runs from (a, y0, z0) to (b, y0, z0), converted to feet and then back to
        /// millimetres for the attributes. Attributes read here without a null check throw when
        /// absent, and the caller's catch reports the error.
        /// </summary>
        private void ModifyBeamXml(XmlNode sweepsNode, XYZ startPt, XYZ endPt)
        { 
            foreach(XmlNode child in sweepsNode.ChildNodes)
            {
                XmlNode pathNode = child.SelectSingleNode("Path");
                // The Arc is checked first. If a Path holds both an Arc and a Line, only the Arc
                // is replaced and the Line stays.
                XmlNode arcNode = pathNode.SelectSingleNode("Arc");
                XmlNode lineNode = pathNode.SelectSingleNode("Line");
                if (null == arcNode && null == lineNode)
                    continue;

                //删除原有的，替换为新的直线
                XYZ originalPt = null;
                string currentId = string.Empty;
                if (null != arcNode)
                {
                    originalPt = Utility.mmToFeet(Utility.String2Point(arcNode.Attributes["start"].Value));
                    currentId = arcNode.Attributes["id"].Value;
                    pathNode.RemoveChild(arcNode);
                }
                else if (null != lineNode)
                {
                    originalPt = Utility.mmToFeet(Utility.String2Point(lineNode.Attributes["start"].Value));
                    currentId = lineNode.Attributes["id"].Value;
                    pathNode.RemoveChild(lineNode);
                }
                // With no point or no id there is nothing to rebuild, but the old curve has
                // already been removed from the Path.
                if (null == originalPt || currentId.Length == 0)
                { 
                    //数据出现异常
                    continue;
                }
                // The parameters are reassigned on every pass. X always stays the plane's X, and
                // only Y and Z come from the current child's curve.
                startPt = new XYZ(startPt.X, originalPt.Y, originalPt.Z);
                endPt = new XYZ(endPt.X, originalPt.Y, originalPt.Z);

                // The element is created by the same XmlDocument that owns pathNode;
                // XmlNode.AppendChild only accepts nodes from the owning document.
                XmlElement tempLine = m_xmlDoc.CreateElement("Line");
                tempLine.SetAttribute("start", Utility.Point2String(Utility.FeetTomm(startPt)));
                tempLine.SetAttribute("end", Utility.Point2String(Utility.FeetTomm(endPt)));
                tempLine.SetAttribute("id", currentId);
                // Appended last, so the new Line follows any other children already in Path.
                pathNode.AppendChild(tempLine);

                //修改profile
                XmlNode profileNode = child.SelectSingleNode("Profile");
                if (null == profileNode)
                {
                    continue;
                }
                foreach (XmlNode curve in profileNode.ChildNodes)
                {
                    if ("Line" == curve.Name)
                    {
                        string lineId = curve.Attributes["id"].Value;
                        // start3d and end3d are read without unit conversion, so they are already
                        // in millimetres, the same unit as FeetTomm of the plane X.
                        XYZ profileStartPt = Utility.String2Point(curve.Attributes["start3d"].Value);
                        XYZ profileEndPt = Utility.String2Point(curve.Attributes["end3d"].Value);
                        // Both ends of every profile line get the left plane's X, which puts the
                        // whole profile on that plane; Y and Z are kept.
                        profileStartPt = new XYZ(Utility.FeetTomm(startPt.X), profileStartPt.Y, profileStartPt.Z);
                        profileEndPt = new XYZ(Utility.FeetTomm(startPt.X), profileEndPt.Y, profileEndPt.Z);
                        curve.Attributes["start3d"].Value = Utility.Point2String(profileStartPt);
                        curve.Attributes["end3d"].Value = Utility.Point2String(profileEndPt);

                        //修改Dimesion
                        XmlNodeList dimRefs = m_xmlDoc.SelectNodes("//InterOpToRevit/Dimensions/Dimension/Ref[@id='" + lineId + "']");
                        if (null != dimRefs)
                        {
                            foreach (XmlNode xnRef in dimRefs)
                            {
                                // References without a refPoint carry no coordinates, so there is
                                // nothing to move.
                                if (null == xnRef.Attributes["refPoint"])
                                {
                                    continue;
                                }
                                XYZ point = Utility.String2Point(xnRef.Attributes["refPoint"].Value);
                                point = new XYZ(Utility.FeetTomm(startPt.X), point.Y, point.Z);
                                xnRef.Attributes["refPoint"].Value = Utility.Point2String(point);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The XPath predicate compares the id attribute with the number, so an attribute written
        /// as 5 matches id 5. A missing container returns without logging, and a missing element is
        /// logged by id. The other per-kind methods below follow the same pattern.
        /// </summary>
        private void ConverOneExtrusion(long id)
        {
            XmlNode nodeExtrusions = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Extrusions");
            if (null == nodeExtrusions)
            {
                return;
            }

            XmlNode nodeExtrusion = nodeExtrusions.SelectSingleNode("Extrusion[@id=" + (id).ToString() + "]");
            if (null == nodeExtrusion)
            {
                string sErr = string.Format(VALMEVIO_TR("Error: 拉伸体{0}找不到。"), id);
                Utility.WriteToLog(sErr);
                return;
            }

            // The using block disposes the transaction. A Revit transaction disposed without
            // Commit is rolled back, so an exception escaping Create undoes this element's
            // changes.
            using (Transaction transaction = new Transaction(m_rvtDoc, "Convert Extrusion"))
            {
                transaction.Start();
                ConverOneExtrusion(nodeExtrusion);
                transaction.Commit();
            }
        }

        /// <summary>
        /// A new builder is made for each element. The bool returned by Create is not used here,
        /// because the builder logs its own failures.
        /// </summary>
        private void ConverOneExtrusion(XmlNode extrusionNode)
        {
            CreateExtrusion createExtrusion = new CreateExtrusion(m_rvtApp, m_rvtDoc, m_xmlDoc);
            createExtrusion.Create(extrusionNode);
        }

        /// <summary>
        /// Same lookup and transaction pattern for the SlopedExtrusions container.
        /// </summary>
        private void ConverOneSlopedExtrusion(long id)
        {
            XmlNode nodeSlopedExtrusions = m_xmlDoc.SelectSingleNode("//InterOpToRevit/SlopedExtrusions");
            if (null == nodeSlopedExtrusions)
            {
                return;
            }

            XmlNode nodeSlopeExtrusion = nodeSlopedExtrusions.SelectSingleNode("SlopedExtrusion[@id=" + (id).ToString() + "]");
            if (null == nodeSlopeExtrusion)
            {
                string sErr = string.Format(VALMEVIO_TR("Error: 拉伸体{0}找不到。"), id);
                Utility.WriteToLog(sErr);
                return;
            }

            using (Transaction transaction = new Transaction(m_rvtDoc, "Convert SlopedExtrusion"))
            {
                transaction.Start();
                ConverOneSlopedExtrusion(nodeSlopeExtrusion);
                transaction.Commit();
            }
        }

        private void ConverOneSlopedExtrusion(XmlNode slopedExtrusionNode)
        {
            CreateSlopedExtrusion createSlopedExtrusion = new CreateSlopedExtrusion(m_rvtApp, m_rvtDoc, m_xmlDoc);
            createSlopedExtrusion.Create(slopedExtrusionNode);
        }

        /// <summary>
        /// Same lookup and transaction pattern for the Blends container.
        /// </summary>
        private void ConvertOneBlend(long id)
        {
            XmlNode nodeBlends = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Blends");
            if (null == nodeBlends)
            {
                return;
            }

            XmlNode nodeBlend = nodeBlends.SelectSingleNode("Blend[@id=" + (id).ToString() + "]");
            if (null == nodeBlend)
            {
                string sErr = string.Format(VALMEVIO_TR("Error: 融合体{0}找不到。"), id);
                Utility.WriteToLog(sErr);
                return;
            }

            using (Transaction transaction = new Transaction(m_rvtDoc, "Convert Blend"))
            {
                transaction.Start();
                ConvertOneBlend(nodeBlend);
                transaction.Commit();
            }
        }

        private void ConvertOneBlend(XmlNode blendNode)
        {
            CreateBlend createBlend = new CreateBlend(m_rvtApp, m_rvtDoc, m_xmlDoc);
            createBlend.Create(blendNode);
        }

        /// <summary>
        /// Reads the Sweeps container, whose children may already have been rewritten to straight
        /// lines during the first transaction.
        /// </summary>
        private void ConvertOneSweep(long id)
        {
            XmlNode nodeSweeps = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Sweeps");
            if (null == nodeSweeps)
            {
                return;
            }

            XmlNode nodeSweep = nodeSweeps.SelectSingleNode("Sweep[@id=" + (id).ToString() + "]");
            if (null == nodeSweep)
            {
                string sErr = string.Format(VALMEVIO_TR("Error: 放样体{0}找不到。"), id);
                Utility.WriteToLog(sErr);
                return;
            }

            using (Transaction transaction = new Transaction(m_rvtDoc, "Convert Sweep"))
            {
                transaction.Start();
                ConvertOneSweep(nodeSweep);
                transaction.Commit();
            }
        }

        private void ConvertOneSweep(XmlNode sweepNode)
        {
            CreateSweep createSweep = new CreateSweep(m_rvtApp, m_rvtDoc, m_xmlDoc);
            createSweep.Create(sweepNode);
        }

        /// <summary>
        /// Same lookup and transaction pattern for the Revolutions container.
        /// </summary>
        private void ConvertOneRevolution(long id)
        {
            XmlNode nodeRevolutions = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Revolutions");
            if (null == nodeRevolutions)
            {
                return;
            }

            XmlNode nodeRevolution = nodeRevolutions.SelectSingleNode("Revolution[@id=" + (id).ToString() + "]");
            if (null == nodeRevolution)
            {
                string sErr = string.Format(VALMEVIO_TR("Error: 旋转体{0}找不到。"), id);
                Utility.WriteToLog(sErr);
                return;
            }

            using (Transaction transaction = new Transaction(m_rvtDoc, "Convert Revolution"))
            {
                transaction.Start();
                ConvertOneRevolution(nodeRevolution);
                transaction.Commit();
            }
        }

        private void ConvertOneRevolution(XmlNode revolutionNode)
        {
            CreateRevolution createRevolution = new CreateRevolution(m_rvtApp, m_rvtDoc, m_xmlDoc);
            createRevolution.Create(revolutionNode);
        }

        /// <summary>
        /// Reads the SweptBlends container, which the foundation-pile rewrite may already have
        /// changed.
        /// </summary>
        private void ConvertOneSweptBlend(long id)
        {
            XmlNode nodeSweptBlends = m_xmlDoc.SelectSingleNode("//InterOpToRevit/SweptBlends");
            if (null == nodeSweptBlends)
            {
                return;
            }

            XmlNode nodeSweptBlend = nodeSweptBlends.SelectSingleNode("SweptBlend[@id=" + (id).ToString() + "]");
            if (null == nodeSweptBlend)
            {
                string sErr = string.Format(VALMEVIO_TR("Error: 放样融合体{0}找不到。"), id);
                Utility.WriteToLog(sErr);
                return;
            }

            using (Transaction transaction = new Transaction(m_rvtDoc, "Convert SweptBlend"))
            {
                transaction.Start();
                ConvertOneSweptBlend(nodeSweptBlend);
                transaction.Commit();
            }
        }

        private void ConvertOneSweptBlend(XmlNode sweptBlendNode)
        {
            CreateSweptBlend createSweptBlend = new CreateSweptBlend(m_rvtApp, m_rvtDoc, m_xmlDoc);
            createSweptBlend.Create(sweptBlendNode);
        }

        /// <summary>
        /// A missing node is only logged; otherwise the instance is built directly, with no
        /// transaction opened here.
        /// </summary>
        private void ConverOneInstance(long id)
        {
            XmlNode nodeInstances = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Instances");
            if (null == nodeInstances)
            {
                return;
            }

            XmlNode nodeInstance = nodeInstances.SelectSingleNode("Instance[@id=" + (id).ToString() + "]");
            if (null == nodeInstance)
            {
                string sErr = string.Format(VALMEVIO_TR("Error: 族实例{0}找不到。"), id);
                Utility.WriteToLog(sErr);
            }
            else
                ConverOneInstance(nodeInstance);
        }

        private void ConverOneInstance(XmlNode instanceNode)
        {
            CreateInstance createInstance = new CreateInstance(m_rvtApp, m_rvtDoc, m_xmlDoc);
            createInstance.Create(instanceNode);
        }

        /// <summary>
        /// Same lookup and transaction pattern for the RefLines container.
        /// </summary>
        private void ConvertOneReferenceLine(long id)
        {
            XmlNode nodeRefLines = m_xmlDoc.SelectSingleNode("//InterOpToRevit/RefLines");
            if (null == nodeRefLines)
            {
                return;
            }

            XmlNode nodeRefLine = nodeRefLines.SelectSingleNode("RefLine[@id=" + (id).ToString() + "]");
            if (null == nodeRefLine)
            {
                string sErr = string.Format(VALMEVIO_TR("Error: 参照线{0}找不到。"), id);
                Utility.WriteToLog(sErr);
                return;
            }

            using (Transaction transaction = new Transaction(m_rvtDoc, "Convert RefLine"))
            {
                transaction.Start();
                ConvertOneReferenceLine(nodeRefLine);
                transaction.Commit();
            }
        }

        private void ConvertOneReferenceLine(XmlNode refLineNode)
        {
            CreateReferenceLine createReferenceLine = new CreateReferenceLine(m_rvtApp, m_rvtDoc, m_xmlDoc);
            createReferenceLine.Create(refLineNode);
        }

        /// <summary>
        /// Same lookup and transaction pattern for the GeomCombinations container.
        /// </summary>
        private void ConvertOneCombination(long id)
        {
            XmlNode nodeCombinations = m_xmlDoc.SelectSingleNode("//InterOpToRevit/GeomCombinations");
            if (null == nodeCombinations)
            {
                return;
            }

            XmlNode nodeCombination = nodeCombinations.SelectSingleNode("GeomCombination[@id=" + (id).ToString() + "]");
            if (null == nodeCombination)
            {
                string sErr = string.Format(VALMEVIO_TR("Error: 组合体{0}找不到。"), id);
                Utility.WriteToLog(sErr);
                return;
            }

            using (Transaction transaction = new Transaction(m_rvtDoc, "Convert GeomCombination"))
            {
                transaction.Start();
                ConvertOneCombination(nodeCombination);
                transaction.Commit();
            }
        }

        private void ConvertOneCombination(XmlNode combinationNode)
        {
            CreateCombination createCombination = new CreateCombination(m_rvtApp, m_rvtDoc, m_xmlDoc);
            createCombination.Create(combinationNode);

        }

        /// <summary>
        /// Passes message text to Utility.VALMEVIO_TR so that all log messages here go through the
        /// same routine.
        /// </summary>
        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
