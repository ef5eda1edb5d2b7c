/*
 * Places one family instance in the Revit document for an XML instance node, skipping nodes that
 * carry a profileFamily attribute. The family symbol is looked up and activated in its own
 * transaction. With an "origin" attribute, the instance is placed at that point on the sketch
 * plane converted for the node's associatedPlaneId, and it can be mirrored. Without one, it is
 * placed along the line from "start" to "end" in a view matching "normal". A final transaction
 * then applies instance parameters, rotation, family parameter links and the bottom level
 * parameter. Create returns true whatever the outcome.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
    public class CreateInstance : CreateElement
    {
        /// <summary>
        /// Set in the final transaction from the node's bottomAssociatedLevelParam attribute
        /// through SetAssociateParameter.
        /// </summary>
        private const BuiltInParameter BottomAssociatedLevelParameter = (BuiltInParameter)(-1001364);

        public CreateInstance(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
            : base(rvtApp, rvtDoc, xmlDoc)
        {   
        }

        public override bool Create(System.Xml.XmlNode instanceNode)
        {
            CreateInstanceInner(instanceNode);
            return true;
        }

        private void CreateInstanceInner(XmlNode instanceNode)
        {
            if (instanceNode.Attributes["profileFamily"] != null)
            {
                return;
            }
            XmlAttribute originAttr = instanceNode.Attributes["origin"];
            XmlAttribute mirrorAttr = instanceNode.Attributes["mirror"];
           
            FamilySymbol familySymbol = Utility.GetFamilySymbol(m_rvtDoc, instanceNode, false);
            FamilyInstance familyInstance;
            // When no symbol is found, the family name and type are logged with a text passed
            // through VALMEVIO_TR, and nothing is created.
            if (null == familySymbol)
            {
                string sError = string.Format(VALMEVIO_TR("Error: 找不到族'{0}', 其类型为'{1}'."), instanceNode.Attributes["fname"].Value, instanceNode.Attributes["type"].Value);
                Utility.WriteToLog(sError);
                return;
            }
            // Activation is committed before placement because Revit needs an active symbol before
            // an instance of it can be placed.
            using (Transaction transAct = new Transaction(m_rvtDoc, "Activate familySymbol"))
            {
                transAct.Start();
                familySymbol.Activate();
                transAct.Commit();
            }
            familyInstance = null;
            // The presence of "origin" selects point placement; otherwise the start, end and
            // normal attributes are all required.
            if (null != originAttr)
            {
                XYZ newOrigin = Utility.String2Point(originAttr.Value);
                using (Transaction transaction = new Transaction(m_rvtDoc, "Convert Instance"))
                {
                    transaction.Start();

                    SketchPlane sketchPlane = null;
                    long associatedPlaneId = long.Parse(instanceNode.Attributes["associatedPlaneId"].Value);
                    long worldParamId = long.Parse(instanceNode.Attributes["id"].Value);
                    // If DataHelper's SketchPlaneId still has no entry for associatedPlaneId after
                    // this call, sketchPlane stays null and is passed to NewFamilyInstance as it
                    // is.
                    CreateSketchPlane.ConvertOneSketchPlane(m_rvtApp, m_rvtDoc, m_xmlDoc, associatedPlaneId, worldParamId);
                    if (DataHelper.GetInstance().SketchPlaneId.ContainsKey(associatedPlaneId))
                    {
                        var sketchPlaneId = DataHelper.GetInstance().SketchPlaneId[associatedPlaneId];
                        sketchPlane = m_rvtDoc.GetElement(sketchPlaneId) as SketchPlane;
                    }
                    // Coordinates are read in millimetres and converted to feet, Revit's internal
                    // length unit.
                    familyInstance = m_rvtDoc.FamilyCreate.NewFamilyInstance(Utility.mmToFeet(newOrigin), familySymbol, sketchPlane, StructuralType.NonStructural);
                    transaction.Commit();

                }
                // Mirroring happens only after the placement commits. It uses a plane built by
                // Utility.NewPlane from XYZ.BasisY and the origin. When MirrorElement returns a
                // valid id, the original is deleted and familyInstance is switched to the copy, so
                // later parameter steps apply to the mirrored element. An invalid id keeps the
                // unmirrored original.
                if (null != familyInstance && null != mirrorAttr && bool.Parse(mirrorAttr.Value))
                {
                    var planeMirror = Utility.NewPlane(m_rvtApp, XYZ.BasisY, Utility.mmToFeet(newOrigin));
                    var resultId = Utility.MirrorElement(m_rvtDoc, familyInstance.Id, planeMirror);
                    if (ElementId.InvalidElementId != resultId)
                    {
                        using (Transaction trans = new Transaction(m_rvtDoc, "Remove old Family Instance"))
                        {
                            trans.Start();
                            m_rvtDoc.Delete(familyInstance.Id);
                            familyInstance = m_rvtDoc.GetElement(resultId) as FamilyInstance;
                            trans.Commit();
                        }
                    }
                }
            }
            else
            {
                using (Transaction transaction = new Transaction(m_rvtDoc, "New Family Instance"))
                {
                    transaction.Start();
                    string startPt, endPt, normal;
                    startPt = instanceNode.Attributes["start"].Value;
                    endPt = instanceNode.Attributes["end"].Value;
                    normal = instanceNode.Attributes["normal"].Value;
                    XYZ normalPt = Utility.String2Point(normal);
                    // Line.CreateBound rejects start and end points that are equal or too close
                    // together, so such data makes placement throw.
                    Line line = Line.CreateBound(Utility.mmToFeet(Utility.String2Point(startPt)), Utility.mmToFeet(Utility.String2Point(endPt)));
                    familyInstance = m_rvtDoc.FamilyCreate.NewFamilyInstance(line, familySymbol, GetView(normalPt));
                    transaction.Commit();
                }
            }
            // All remaining edits share one transaction so that they commit together.
            // ConvertAssociateParameter and SetAssociateParameter depend on it being open.
            using (Transaction trans = new Transaction(m_rvtDoc, "Set Instance Parameter"))
            {
                trans.Start();
                Utility.SetInstanceParameter(familyInstance, instanceNode);
                Utility.RotateElement(m_rvtDoc, familyInstance.Id, instanceNode);
                ConvertAssociateParameter(instanceNode, familyInstance, familySymbol);

                SetAssociateParameter(familyInstance, instanceNode.Attributes["bottomAssociatedLevelParam"], BottomAssociatedLevelParameter);
                trans.Commit();
            }
        }

        /// <summary>
        /// For each AssociateParam child, "isIns" chooses between the instance's and the symbol's
        /// parameters. "familyName" names the element parameter and "mainName" names the
        /// FamilyParameter it is linked to. A missing element parameter skips that child, and
        /// bool.Parse throws on an isIns value other than true or false.
        /// </summary>
        private void ConvertAssociateParameter(XmlNode instanceNode, FamilyInstance instance, FamilySymbol familySymbol)
        {
            var nodeList = instanceNode.SelectNodes("AssociateParam");
            foreach (XmlNode associateParamNode in nodeList)
            {
                string isInstance = associateParamNode.Attributes["isIns"].Value;
                string familyType = associateParamNode.Attributes["mainName"].Value;
                string familyInstParam = associateParamNode.Attributes["familyName"].Value;
                Parameter param = null;
                if (bool.Parse(isInstance))
                {
                    param = Utility.GetParameter(instance.Parameters, familyInstParam);
                }
                else
                {
                    param = Utility.GetParameter(familySymbol.Parameters, familyInstParam);
                }
                if (null == param)
                {
                    continue;
                }
                FamilyParameter family = m_rvtDoc.FamilyManager.get_Parameter(familyType);
                m_rvtDoc.FamilyManager.AssociateElementParameterToFamilyParameter(param, family);
            }
        }

        /// <summary>
        /// Returns the first view whose ViewDirection equals the normal or its opposite, so a
        /// normal of (0,0,1) also matches a view looking along (0,0,-1). It falls back to the
        /// active view when none matches.
        /// </summary>
        private View GetView(XYZ normal)
        {
            View result = m_rvtDoc.ActiveView;
            var viewList = Utility.FindElement(m_rvtDoc, typeof(View));
            foreach (var view in viewList)
            {
                View currView = view as View;
                if(null == currView)
                {
                    continue;
                }
                if (normal.IsAlmostEqualTo(currView.ViewDirection) ||
                    normal.Negate().IsAlmostEqualTo(currView.ViewDirection))
                {
                    result = currView;
                    break;
                }
            }
            return result;
        }

        #region Private Function
        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
        #endregion
    }
}
