/*
 * Creates structural beam instances in the open Revit document from the StructureBeam elements of
 * the InterOp XML. Create finds the StructureBeams node and picks the beams whose guid attribute
 * is the beam category. For each one it resolves the family type and passes the element to
 * CreateOneBeam. CreateOneBeam turns millimetre coordinates into a line or arc at the beam's
 * level, places the instance and copies the offsets and other parameters. The source id of each
 * created or failed beam is recorded in the shared DataHelper instance.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
namespace InterOpVALMEVIO.CreateProject
{
    public class CreateStructureBaiscBeam
    {
        Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        XmlDocument m_xmlDoc = null;
        Document m_rvtDoc = null;
        public CreateStructureBaiscBeam(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }
        public bool Create()
        {
            // Without a document or parsed XML, false is returned before the log indent is raised.
            // Every later path returns true, including one where an exception was caught and
            // shown.
            if (m_rvtDoc == null || m_xmlDoc == null) return false;

            try
            {
                Utility.IncreaseIndent();
                XmlNode child = m_xmlDoc.SelectSingleNode("//InterOpToRevit/StructureBeams");
                if (child == null) return false;
     
                // In geometry-only mode the beams go through ImportDwg instead, so no family
                // instances are created and no transaction is opened.
                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    ImportDwg.Import(m_rvtDoc, child, "StructureBeam");
                    return true;
                }

                using (Transaction t = new Transaction(m_rvtDoc, "Convert_Create_Structure_Beam"))
                {

                    foreach (XmlNode nodeFloor in child.SelectNodes("StructureBeam"))
                    {
                        Guid guid = new Guid(nodeFloor.Attributes["guid"].Value);
                        // Elements whose guid is not the structural beam category are skipped
                        // silently and are not recorded as failures.
                        if (guid != BuiltInCategories.BICU_STRUCTURE_BEAM)
                        {
                            continue;
                        }
                        FamilySymbol symbol = Utility.GetFamilySymbol(m_rvtDoc, nodeFloor, true);
                        ElementId elementId;
                        // A missing family type is logged with the element's fname and type
                        // attributes, and its id is added to ConvertFailId; the loop then moves to
                        // the next element.
                        if (symbol == null)
                        {
                            DataHelper.GetInstance().ConvertFailId.Add(long.Parse(nodeFloor.Attributes["id"].Value));
                            string msg = string.Format(VALMEVIO_TR("Error: 找不到族'{0}', 其类型为'{1}'."), nodeFloor.Attributes["fname"].Value, nodeFloor.Attributes["type"].Value);
                            Utility.WriteToLog(msg);
                            continue;
                        }

                        // Each beam is started and committed as its own pass of the transaction.
                        // Beams committed earlier are kept if a later one throws; the exception
                        // then ends the loop.
                        t.Start();
                        if (!CreateOneBeam(symbol, nodeFloor, out elementId))
                        {
                            continue;
                        }
                        DataHelper.GetInstance().ConvertId.Add(new Tuple<ElementId, long>(elementId, long.Parse(nodeFloor.Attributes["id"].Value)));
                        t.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Utility.ShowError(ex);
            }
            finally
            {
                Utility.DecreaseIndent();
            }
            return true;
        }

        /// <summary>
        /// Builds the placement curve and places one beam. Returns true with beamId set to the new
        /// element's id; errors propagate as exceptions.
        /// </summary>
        private bool CreateOneBeam(FamilySymbol familySymbol, XmlNode beamNode, out ElementId beamId)
        {
            beamId = ElementId.InvalidElementId;

            string sOrigin = beamNode.Attributes["origin"].Value;
            string sStart = beamNode.Attributes["start"].Value;
             string sEnd = beamNode.Attributes["end"].Value;
            XmlAttribute midAttr = beamNode.Attributes["mid"];
            XmlAttribute startOffSetAttr = beamNode.Attributes["startOffSet"];
            XmlAttribute endOffSetAttr = beamNode.Attributes["endOffSet"];

            XYZ origin = Utility.mmToFeet(Utility.String2Point(sOrigin));

            XYZ start = Utility.mmToFeet(Utility.String2Point(sStart));
            XYZ end = Utility.mmToFeet(Utility.String2Point(sEnd));
            Level level = CreateLevel.GetLevel(m_rvtDoc, beamNode);

            // Both ends take the level's elevation and lose their own Z. Height above the level
            // comes only from startOffSet and endOffSet below.
            start = new XYZ(start.X, start.Y, level.Elevation );
            end = new XYZ(end.X, end.Y, level.Elevation );

            Curve curve=null;
            // With no mid attribute the beam is straight. Otherwise Arc.Create builds an arc from
            // start to end through mid, which is also moved to the level elevation.
            if (midAttr == null)
            {
               curve = Line.CreateBound(start, end);
            }
            else
            {
                XYZ mid = Utility.mmToFeet(Utility.String2Point(midAttr.Value));
                mid = new XYZ(mid.X, mid.Y, level.Elevation);
                curve = Arc.Create(start,end,mid);
            }
            FamilyInstance beam = null;
            // Revit only places instances of an active family symbol.
            if (!familySymbol.IsActive)
            {
                familySymbol.Activate();
            }

            beam = m_rvtDoc.Create.NewFamilyInstance(curve, familySymbol, level,StructuralType.Beam);
            beamId = beam.Id;
            // Offsets are millimetre values parsed with the invariant culture, so a decimal point
            // is expected whatever the system locale. They are converted to feet before being set
            // as the start and end elevations.
            if (startOffSetAttr != null)
            {
                Utility.SetParameter(beam.Parameters, BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION, Utility.mmToFeet( double.Parse(startOffSetAttr.Value, CultureInfo.InvariantCulture)));
            }
            if (endOffSetAttr != null)
            {
                Utility.SetParameter(beam.Parameters, BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION, Utility.mmToFeet(double.Parse(endOffSetAttr.Value, CultureInfo.InvariantCulture)));
            }

            Utility.SetParameter(beam.Parameters, BuiltInParameter.Z_JUSTIFICATION, 0);

            Utility.SetInstanceParameter(beam, beamNode);

            return true;
        }


        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
