/*
 * Converts the StripFoundations entries of the interchange XML into Revit family instances placed
 * as structural beams. Create either imports the whole node as geometry, or, inside one
 * transaction, finds each foundation's family symbol and passes it to CreateOneStripFoundation.
 * That method places the instance and lays its location curve along the XML start, end and
 * optional mid points at the level's elevation. It then sets the offsets and instance parameters.
 * Results are recorded in DataHelper, and successes also go into the log XML.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using InterOpVALMEVIO.Dlg;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreateStripFoundation
    {
        #region field
        /// <summary>
        /// Optional; while it is null, no progress is shown.
        /// </summary>
        ProgressForm m_ProgressForm;

        Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        XmlDocument m_xmlDoc = null;
        Document m_rvtDoc = null;

        #endregion

        #region 构造函数
        public CreateStripFoundation(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }
        #endregion

        public void setConvertProgressForm(ProgressForm progressForm)
        {
            m_ProgressForm = progressForm;
        }

        /// <summary>
        /// Returns false only when the document, XML, StripFoundations node or its StripFoundation
        /// children are missing. Otherwise it returns true, even after a caught exception.
        /// </summary>
        public bool Create()
        {
            if (m_rvtDoc == null || m_xmlDoc == null)
                return false;

            Transaction transaction = null;
            string beamId = null;
            try
            {
                Utility.IncreaseIndent();
                XmlNode beamsNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/StripFoundations");
                if (beamsNode == null)
                    return false;

                XmlNodeList beamList = beamsNode.SelectNodes("StripFoundation");
                if (beamList.Count == 0)
                {
                    return false;
                }

                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    ImportDwg.Import(m_rvtDoc, beamsNode, "StripFoundation");
                    return true;
                }

                // One transaction covers all foundations and is committed in the finally block,
                // keeping instances made before an exception.
                transaction = new Transaction(m_rvtDoc, "Convert_Create_Beam");
                transaction.Start();

                if (null != m_ProgressForm)
                {
                    m_ProgressForm.SetUIInfo4Category(
                        "转换条形基础",
                        beamList.Count
                    );
                }

                XmlDocument docLog = LogHelper.GetInstance().XmlLogDoc;

                foreach (XmlNode node in beamList)
                {
                    if (null != m_ProgressForm)
                    {
                        m_ProgressForm.IncrementCategory();
                        m_ProgressForm.IncrementTotal();
                    }

                    Guid beamGuid = new Guid(node.Attributes["guid"].Value);
                    if (BuiltInCategories.BICU_STRUCTURE_STRIP_FOUNDATION != beamGuid)
                    {
                        continue;
                    }

                    string fName = node.Attributes["fname"].Value;

                    // A missing family is recorded as a failed element with a reason and is
                    // logged, rather than being added as a failed object.
                    FamilySymbol beamFamilySymbol = Utility.GetFamilySymbol(m_rvtDoc, node, true);
                    if(null == beamFamilySymbol)
                    {
                        string sReason = string.Format(Utility.VALMEVIO_TR("找不到族'{0}'"), fName);
                        ReportStatisticsInfomation info = Utility.GenerateStatisticsInfo(m_rvtDoc, node, Utility.VALMEVIO_TR("条形基础"), sReason);
                        DataHelper.GetInstance().AddConvertFailedElement(ref info);

                        string sError = string.Format(Utility.VALMEVIO_TR("Error: 找不到族'{0}', 其类型为'{1}'."),
                           node.Attributes["fname"].Value, node.Attributes["type"].Value);
                        Utility.WriteToLog(sError);
                        continue;
                    }

                    beamId = node.Attributes["id"].Value;

                    ElementId beamElementId = null;

                    if (false == CreateOneStripFoundation(beamFamilySymbol, node, out beamElementId))
                    {
                        DataHelper.AddConvertFailedObject(long.Parse(beamId));
                        continue;
                    }

                    XmlOperationUtils.AddXmlNodeRecord(ref docLog, beamsNode.Name, node, false);

                    DataHelper.AddConvertSucceededObject(beamElementId, long.Parse(beamId));
                }
            }
            catch (Exception e)
            {
                e.Source = beamId;
                if (beamId != null)
                    DataHelper.AddConvertFailedObject(long.Parse(beamId));
                Utility.ShowError(e);
            }
            finally
            {
                Utility.DecreaseIndent();

                if (null != transaction && !transaction.HasEnded())
                {
                    transaction.Commit();
                }
                System.GC.Collect();
            }

            return true;
        }

        /// <summary>
        /// 创建条形基础。
        /// </summary>
        /// <param name="familySymbol"></param>
        /// <param name="beamNode"></param>
        /// <param name="beamId"></param>
        /// <returns></returns>
        bool CreateOneStripFoundation(FamilySymbol familySymbol, XmlNode beamNode, out ElementId beamId)
        {
            beamId = ElementId.InvalidElementId;

            // origin, start and end are required; a missing one throws and ends Create through its
            // catch.
            string origin = beamNode.Attributes["origin"].Value;
            string start = beamNode.Attributes["start"].Value;
            string end = beamNode.Attributes["end"].Value;
            XmlAttribute midAttribute = beamNode.Attributes["mid"];
            XmlAttribute startOffSet = beamNode.Attributes["startOffSet"];
            XmlAttribute endOffSet = beamNode.Attributes["endOffSet"];

            XYZ org = Utility.mmToFeet(Utility.String2Point(origin));
            XYZ startPoint = Utility.mmToFeet(Utility.String2Point(start));
            XYZ endPoint = Utility.mmToFeet(Utility.String2Point(end));

            // Without a level the method fails before any instance is placed.
            Level newLevel = CreateLevel.GetLevel(m_rvtDoc, beamNode);
            if (newLevel == null)
            {
                return false;
            }
            // The Z value from the XML is replaced by the level elevation. For example, start
            // (1000, 0, 500) mm keeps its converted X and Y but sits at newLevel.Elevation.
            startPoint = new XYZ(startPoint.X, startPoint.Y, newLevel.Elevation);
            endPoint = new XYZ(endPoint.X, endPoint.Y, newLevel.Elevation);

            FamilyInstance beamIns = null;
            // A symbol must be active before an instance of it can be placed.
            familySymbol.Activate();
            // The instance is first placed at origin, and its location curve is replaced below.
            beamIns = m_rvtDoc.Create.NewFamilyInstance(org, familySymbol, newLevel, StructuralType.Beam);

            if (beamIns == null)
            {
                return false;
            }

            // The document is regenerated after creation, before the instance's location curve is
            // read and replaced.
            m_rvtDoc.Regenerate();

            beamId = beamIns.Id;
            LocationCurve locationCurve = beamIns.Location as LocationCurve;
            if (midAttribute == null)
            {
                Line line = Line.CreateBound(startPoint, endPoint);
                locationCurve.Curve = line;
            }
            else
            {
                XYZ mid = Utility.mmToFeet(Utility.String2Point(midAttribute.Value));
                // The mid point is flattened the same way, so the arc lies at the level's
                // elevation.
                mid = new XYZ(mid.X, mid.Y, newLevel.Elevation);
                Arc arc = Arc.Create(startPoint, endPoint, mid);
                locationCurve.Curve = arc;
            }
            
            // Offsets are millimetres converted to feet, and each is set only when its attribute
            // exists.
            if(startOffSet != null)
            {
                Utility.SetParameter(beamIns.Parameters, BuiltInParameter.SCHEDULE_BASE_LEVEL_OFFSET_PARAM,
                   Utility.mmToFeet((double.Parse(startOffSet.Value, CultureInfo.InvariantCulture))));
            }

            if(endOffSet != null)
            {
                Utility.SetParameter(beamIns.Parameters, BuiltInParameter.SCHEDULE_TOP_LEVEL_OFFSET_PARAM,
                  Utility.mmToFeet((double.Parse(endOffSet.Value, CultureInfo.InvariantCulture))));
            }
            // The node's remaining instance parameters are applied last, after the geometry and
            // the offsets.
            Utility.SetInstanceParameter(beamIns, beamNode);
            return true;
        }
    }

}
