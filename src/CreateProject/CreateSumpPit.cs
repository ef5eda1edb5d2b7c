/*
 * Places sump pit family instances from the exchange XML into their host floors and cuts each
 * floor with the instance's voids. Create works in two passes. It first resolves each node's
 * family type without a transaction, logging and recording pits whose family is missing. It then
 * opens one transaction and calls CreateOnePointInstance for each resolved pair.
 * CreateOnePointInstance positions the instance relative to its level, optionally mirrors and
 * rotates it, and copies the node's parameters onto it.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using RvtApplication = Autodesk.Revit.ApplicationServices.Application;
using InterOpVALMEVIO.Dlg;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreateSumpPit
    {
        ProgressForm m_ProgressForm;

        private RvtApplication m_rvtApp = null;
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public CreateSumpPit(RvtApplication rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }
        public void setConvertProgressForm(ProgressForm progressForm)
        {
            m_ProgressForm = progressForm;
        }
        public bool Create()
        {
            if (m_rvtDoc == null || m_xmlDoc == null)
                return false;

            Transaction trans = null;
            string sGBMId = null;
            try
            {
                Utility.IncreaseIndent();
                XmlNode pPointList = m_xmlDoc.SelectSingleNode("//InterOpToRevit/SumpPits");
                if (pPointList == null)
                    return false;
                var sumpPitNodes = pPointList.SelectNodes("sumpPit");
                if (sumpPitNodes.Count == 0)
                {
                    return false;
                }
                // Geometry-only mode hands the section to the DWG import and returns before any
                // family lookup.
                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    ImportDwg.Import(m_rvtDoc, pPointList, "SumpPit");
                    return true;
                }
                if (m_ProgressForm != null)
                {
                    m_ProgressForm.SetUIInfo4Category("转换集水坑", sumpPitNodes.Count);
                }

                List<KeyValuePair<FamilySymbol, XmlNode>> symNodes = new List<KeyValuePair<FamilySymbol, XmlNode>>();
                // Progress advances during this lookup pass, so the bar completes before the pits
                // are placed.
                foreach (XmlNode sumpPitNode in sumpPitNodes)
                {
                    if (m_ProgressForm != null)
                    {
                        m_ProgressForm.IncrementCategory();
                        m_ProgressForm.IncrementTotal();
                    }
                    Guid guid = new Guid(sumpPitNode.Attributes["guid"].Value);
                    if (guid != BuiltInCategories.BICU_SUMP_PIT)
                        continue;
                    // 根据族文件名寻找元素类型
                    FamilySymbol pFamilySymbol = Utility.GetFamilySymbol(m_rvtDoc, sumpPitNode, true);
                    // A missing family is counted as a failed element with statistics and logged.
                    // It never reaches the placement pass, so AddConvertFailedObject is not called
                    // for it.
                    if (pFamilySymbol == null)
                    {
                        string warnMsgEnglish = string.Format(VALMEVIO_TR("找不到族'{0}'"), sumpPitNode.Attributes["fname"].Value);
                        ReportStatisticsInfomation info = Utility.GenerateStatisticsInfo(m_rvtDoc,
                            sumpPitNode, VALMEVIO_TR("集水坑"), warnMsgEnglish);
                        DataHelper.GetInstance().AddConvertFailedElement(ref info);
                        string sWarn = string.Format(VALMEVIO_TR("Error: 找不到族'{0}', 其类型为'{1}'."),
                            sumpPitNode.Attributes["fname"].Value, sumpPitNode.Attributes["type"].Value);
                        
                        Utility.WriteToLog(sWarn);
                        continue;
                    }
                    // Kept in a list, so two pits with the same family type are each placed.
                    symNodes.Add(new KeyValuePair<FamilySymbol, XmlNode>(pFamilySymbol, sumpPitNode));
                }

                XmlDocument xmlLogDoc = LogHelper.GetInstance().XmlLogDoc;
                // One transaction covers all placements; the finally block commits it even after
                // an exception, so pits placed before a failure remain.
                trans = new Transaction(m_rvtDoc, "Convert_Create_SumpPit");
                trans.Start();

                foreach (KeyValuePair<FamilySymbol, XmlNode> pair in symNodes)
                {
                    sGBMId = pair.Value.Attributes["id"].Value;
                    ElementId funEleId;
                    if (!CreateOnePointInstance(pair.Key, pair.Value, out funEleId))
                    {
                        DataHelper.AddConvertFailedObject(long.Parse(sGBMId));
                    }
                    else
                    {
                        XmlOperationUtils.AddXmlNodeRecord(ref xmlLogDoc, pPointList.Name, pair.Value, false);
                        DataHelper.AddConvertSucceededObject(funEleId, long.Parse(sGBMId));
                    }
                }
            }
            catch (Exception e)
            {
                e.Source = sGBMId;
                if (sGBMId != null)
                    DataHelper.AddConvertFailedObject(long.Parse(sGBMId));
                Utility.ShowError(e);
            }
            finally
            {
                Utility.DecreaseIndent();
                if (trans != null && !trans.HasEnded())
                {
                    trans.Commit();
                }
                GC.Collect();
            }
            return true;
        }

        /// <summary>
        /// Returns false when the node's level or host floor cannot be found or no instance is
        /// created. A missing origin attribute or an invalid mirror value throws instead, and
        /// Create's catch handles that.
        /// </summary>
        private bool CreateOnePointInstance(FamilySymbol familySymbol, XmlNode pointFamilyNode, out ElementId eleId)
        {
            eleId = ElementId.InvalidElementId;

            string sOrigin = pointFamilyNode.Attributes["origin"].Value;
            XmlAttribute mirrorValue = pointFamilyNode.Attributes["mirror"];

            XYZ xyz = Utility.String2Point(sOrigin);

            Level pLevel = CreateLevel.GetLevel(m_rvtDoc, pointFamilyNode);
            if (pLevel == null)
            {
                return false;
            }
            // Makes the height relative to the level: an origin Z of 4500 mm on a level at 3000 mm
            // leaves 1500 mm before the conversion to feet.
            xyz = new XYZ(xyz.X, xyz.Y, xyz.Z - Utility.FeetTomm(pLevel.ProjectElevation));


            FamilyInstance gInstance = null;

            Floor pFloor = CreateRaftFoundation.GetFloor(m_rvtDoc, pointFamilyNode);
            if (pFloor == null)
            {
                return false;
            }

            // A family symbol must be active before an instance of it can be placed.
            familySymbol.Activate();
            gInstance = m_rvtDoc.Create.NewFamilyInstance(Utility.mmToFeet(xyz),
                familySymbol, pFloor, pLevel, StructuralType.NonStructural);

            if (gInstance == null)
            {
                return false;
            }
            // Regenerating first puts the new instance in its placed state before the mirror
            // below.
            m_rvtDoc.Regenerate();

            // bool.Parse accepts only true or false, in any letter case; other text throws.
            if (mirrorValue != null && bool.Parse(mirrorValue.Value))
            {
                // The mirror plane is built from XYZ.BasisY and the insertion point. The mirrored
                // copy replaces the original, which is deleted, but if mirroring returns
                // InvalidElementId the original is kept.
                Plane mirrorPlane = Utility.NewPlane(m_rvtApp, XYZ.BasisY, Utility.mmToFeet(xyz));
                ElementId mirroredId = Utility.MirrorElement(m_rvtDoc, gInstance.Id, mirrorPlane);
                if (mirroredId != ElementId.InvalidElementId)
                {
                    // These start while the outer transaction is still open, so they run as
                    // sub-transactions of it.
                    using (SubTransaction trans = new SubTransaction(m_rvtDoc))
                    {
                        trans.Start();
                        m_rvtDoc.Delete(gInstance.Id);
                        gInstance = m_rvtDoc.GetElement(mirroredId) as FamilyInstance;
                        trans.Commit();
                    }
                }
            }
            using (SubTransaction trans = new SubTransaction(m_rvtDoc))
            {
                trans.Start();
                // Rotation is applied after mirroring, to whichever instance remains.
                Utility.RotateElement(m_rvtDoc, gInstance.Id, pointFamilyNode);
                trans.Commit();
            }

            // Cutting the floor uses the final instance, so it follows the mirror and the
            // rotation.
            InstanceVoidCutUtils.AddInstanceVoidCut(m_rvtDoc, pFloor, gInstance);//开洞

            Utility.SetInstanceParameter(gInstance, pointFamilyNode);

            return true;
        }

        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
