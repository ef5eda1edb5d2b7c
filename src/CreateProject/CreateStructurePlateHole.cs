/*
 * Turns each StructurePlateHole element of the exchange XML into an opening cut in a host element
 * that an earlier conversion has already created. Create finds the section. In geometry-only mode
 * it hands the section to the DWG import; otherwise it opens one transaction for the batch, calls
 * CreateOneHole per node and records each id as converted or failed. CreateOneHole builds the
 * profile curves and resolves the host through FindElementId, which searches the id pairs gathered
 * by earlier conversions, so hosts must be converted before this runs.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using RvtApplication = Autodesk.Revit.ApplicationServices.Application;
using InterOpVALMEVIO.CreateFamily;
using InterOpVALMEVIO.Dlg;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreateStructurePlateHole
    {
        ProgressForm m_ProgressForm;
        protected RvtApplication m_rvtApp = null;
        protected XmlDocument m_xmlDoc = null;
        protected Document m_rvtDoc = null;

        public CreateStructurePlateHole(RvtApplication rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }
        /// <summary>
        /// Must be called before Create for the progress bar to advance; while the form is null
        /// every progress call is skipped.
        /// </summary>
        public void setConvertProgressForm(ProgressForm progressForm)
        {
            m_ProgressForm = progressForm;
        }
        public bool Create()
        {
            // Returns false without touching the document, as does a missing or empty
            // StructurePlateHoles section, while a finished batch returns true even when some
            // holes failed.
            if (m_rvtDoc == null || m_xmlDoc == null)
                return false;

            Transaction trans = null;
            string sGBMId = null;
            try
            {
                Utility.IncreaseIndent();
                XmlNode pHolesNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/StructurePlateHoles");
                if (pHolesNode == null)
                    return false;
                var plateHoleNodes = pHolesNode.SelectNodes("StructurePlateHole");
                if (plateHoleNodes.Count == 0)
                {
                    return false;
                }
                // In geometry-only mode the whole section goes to the DWG import, and no opening,
                // transaction or id record is made.
                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    ImportDwg.Import(m_rvtDoc, pHolesNode, "StructurePlateHole");
                    return true;
                }
                XmlDocument xmlLogDoc = LogHelper.GetInstance().XmlLogDoc;
                // One transaction spans every hole, so a failure in one node leaves the openings
                // created before it in place.
                trans = new Transaction(m_rvtDoc, "Convert_Create_Structure_Plate_Hole");
                trans.Start();

                if (m_ProgressForm != null)
                {
                    m_ProgressForm.SetUIInfo4Category("转换板洞", plateHoleNodes.Count);
                }
                foreach (XmlNode plateHoleNode in plateHoleNodes)
                {
                    if (m_ProgressForm != null)
                    {
                        m_ProgressForm.IncrementCategory();
                        m_ProgressForm.IncrementTotal();
                    }
                    // Nodes of another category are skipped without any record.
                    Guid guid = new Guid(plateHoleNode.Attributes["guid"].Value);
                    if (guid != BuiltInCategories.BICU_STRUCTURE_PLATE_HOLE)
                        continue;
                    sGBMId = plateHoleNode.Attributes["id"].Value;

                    ElementId holeEleId;
                    if (!CreateOneHole(plateHoleNode, out holeEleId))
                    {
                        DataHelper.AddConvertFailedObject(long.Parse(sGBMId));
                    }
                    else
                    {
                        XmlOperationUtils.AddXmlNodeRecord(ref xmlLogDoc, pHolesNode.Name, plateHoleNode, false);
                        DataHelper.AddConvertSucceededObject(holeEleId, long.Parse(sGBMId));
                    }
                }
            }
            catch (Exception e)
            {
                e.Source = sGBMId;
                // If the failure happens before any id is read, sGBMId is still null here and
                // no failed object is recorded.
                if (sGBMId != null)
                    DataHelper.AddConvertFailedObject(long.Parse(sGBMId));
                Utility.ShowError(e);
            }
            finally
            {
                // The transaction is committed, not rolled back, even after an exception, so
                // everything created before the failure is kept.
                if (trans != null && !trans.HasEnded())
                {
                    trans.Commit();
                }
                Utility.DecreaseIndent();
            }
            return true;
        }

        /// <summary>
        /// Only one Profile child is accepted: the first creates the opening on the host, and a
        /// further one is logged and returns false. With no Profile child the loop does nothing,
        /// and the method returns true while holeId stays InvalidElementId.
        /// </summary>
        protected bool CreateOneHole(XmlNode holeNode, out ElementId holeId)
        {
            holeId = ElementId.InvalidElementId;
            // 基本属性
            string sHoleId = holeNode.Attributes["id"].Value;

            Opening hole = null;
            var profileNodes = holeNode.SelectNodes("Profile");
            foreach (XmlNode profileNode in profileNodes)
            {
                //生成面轮廓
                List<CurveGeometry> listGeo = new List<CurveGeometry>();
                CurveArray pProfileCurves = m_rvtApp.Create.NewCurveArray();
                if (!CreateProfileCurve.ConvertProfileCurve(profileNode.FirstChild, CurveType.FloorProfileCurve, ref pProfileCurves, ref listGeo))
                    return false;
                // A profile needs at least two curves; one curve or none is logged with the hole's
                // id and rejected.
                if (pProfileCurves.Size < 2)
                {
                    string sWarn = string.Format(VALMEVIO_TR("Error: 板洞'{0}'轮廓不正确，请检查原文件."), sHoleId);
                    Utility.WriteToLog(sWarn);
                    return false;
                }

                if (hole == null)//第一个是外轮廓
                {
                    XmlAttribute hostIdNode = holeNode.Attributes["hostId"];
                    if (hostIdNode == null)
                    {
                        string sWarn = string.Format(VALMEVIO_TR("Error: 未找到板洞的hostId，请检查原文件."));
                        Utility.WriteToLog(sWarn);
                        return false;
                    }
                    // The hostId text is parsed as a double and compared with the long ids in
                    // ConvertId, so "1024" matches a recorded 1024. An unknown host returns false
                    // without a log entry.
                    ElementId hostId = FindElementId(double.Parse(holeNode.Attributes["hostId"].Value, CultureInfo.InvariantCulture));
                    if (hostId == ElementId.InvalidElementId)
                    {
                        return false;
                    }
                    Element pHostEle = m_rvtDoc.GetElement(hostId);
                    hole = m_rvtDoc.Create.NewOpening(pHostEle, pProfileCurves, true);
                    holeId = hole.Id;
                }
                else
                {
                    string sWarn = string.Format(VALMEVIO_TR("Error: 板洞不支持多轮廓，请检查原文件."));
                    Utility.WriteToLog(sWarn);
                    return false;
                }

            }

            return true;
        }
        protected string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }

        /// <summary>
        /// Linear search that returns the first pair whose source id equals the given one, or
        /// InvalidElementId when none does.
        /// </summary>
        protected ElementId FindElementId(double elementVALMEVIOId)
        {
            foreach (Tuple<ElementId, long> idPair in DataHelper.GetInstance().ConvertId)
            {
                if (idPair.Item2 == elementVALMEVIOId)
                {
                    return idPair.Item1;
                }
            }
            return ElementId.InvalidElementId;
        }
    }
}
