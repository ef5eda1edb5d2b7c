/*
 * Turns each Cornice node under InterOpToRevit/Cornices in the loaded XML into a Revit family
 * instance placed as a structural beam, all inside one transaction that the finally block commits.
 * Create checks the inputs and the geometry-only option, filters nodes by guid, resolves each
 * family symbol and hands the node to CreateOneCornice. CreateOneCornice places the instance on
 * its level, replaces its location curve with a line or an arc, and sets level, offset and height
 * parameters. Results go to DataHelper (the new ElementId on success, the node id on failure) and
 * to the XML log document. The optional progress form must be set through setConvertProgressForm
 * before Create for progress to show.
 */
using System;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Windows;
using System.Xml;
using System.IO;
using InterOpVALMEVIO.Dlg;
using Autodesk.Revit.ApplicationServices;

namespace InterOpVALMEVIO.CreateProject
{
    /// <summary>
    /// 将GBMP项目文件转换成Revit工程
    /// </summary>
    public class CreateCornice
    {
        /// <summary>
        /// Raw integer values that are cast to BuiltInParameter in CreateOneCornice and passed to
        /// Utility.SetParameter or Utility.GetParameter on the instance's parameter set.
        /// </summary>
        private const int BeamReferenceLevelParam = -1001383;
        private const int BeamStartOffsetParam = -1001571;
        private const int BeamEndOffsetParam = -1001572;
        private const int BeamOffsetValueParam = -1001552;
        private const int BeamZOffsetParam = -1152365;

        /// <summary>
        /// Optional; when it is null, Create skips every progress call.
        /// </summary>
        private InterOpVALMEVIO.Dlg.ProgressForm m_ProgressForm;

        #region 入口参数
        /// <summary>
        /// Revit Application
        /// </summary>
        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;

        /// <summary>
        /// XmlDocument
        /// </summary>
        private XmlDocument m_xmlDoc = null;

        /// <summary>
        /// Revit Document
        /// </summary>
        private Document m_rvtDoc = null;

        #endregion

        #region 构造函数
        /// <summary>
        /// 常用构造函数
        /// </summary>
        /// <param name="rvtApp"></param>
        /// <param name="rvtDoc"></param>
        /// <param name="xmlDoc"></param>
        public CreateCornice(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, System.Xml.XmlDocument xmlDoc)
        {
            // No checks are made here; a null document or XML document is only caught when Create
            // runs and returns false.
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        #endregion

        public void setConvertProgressForm(InterOpVALMEVIO.Dlg.ProgressForm progressForm)
        {
            m_ProgressForm = progressForm;
        }


        #region 公共方法


        /// <summary>
        /// 创建挑檐
        /// </summary>
        public bool Create()
        {
            // This return comes before the try block, so the indent is never raised and the
            // finally block does not run.
            if (m_rvtDoc == null || m_xmlDoc == null)
                return false;

            // Declared outside the try so that finally can commit the transaction and catch can
            // report the failing node id.
            Transaction transaction = null;
            string id = null;
            try
            {
                // Paired with DecreaseIndent in finally, which also runs on the early returns
                // below.
                Utility.IncreaseIndent();

                /****************** 更新挑檐************************/
                XmlNode ddNode = m_xmlDoc.SelectSingleNode(@"//InterOpToRevit/Cornices");
                // A missing Cornices section or an empty list returns false. No transaction exists
                // yet at that point, so finally has nothing to commit.
                if (ddNode == null)
                    return false;

                XmlNodeList xmlElementBeamList = ddNode.SelectNodes("Cornice");
                if (xmlElementBeamList.Count == 0)
                {
                    return false;
                }

                // In geometry-only mode the whole section goes to ImportDwg instead of being built
                // as families, and no transaction, progress or logging happens here.
                if (ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry)
                {
                    ImportDwg.Import(m_rvtDoc, ddNode, "Cornice");
                    return true;
                }

                if (m_ProgressForm != null)
                {
                    // The category total counts every Cornice node, including nodes later skipped,
                    // so the bar advances once per node whatever the outcome.
                    m_ProgressForm.SetUIInfo4Category("转换挑檐", ddNode.SelectNodes("Cornice").Count);
                }

                XmlDocument xmlLogDoc = LogHelper.GetInstance().XmlLogDoc;
                // One transaction wraps all nodes. An exception on any node ends the loop, and
                // finally commits the instances made so far rather than rolling them back.
                transaction = new Transaction(m_rvtDoc, "Convert_Create_Cornice");
                transaction.Start();
                foreach (XmlNode beamNode in ddNode.SelectNodes("Cornice"))
                {
                    id = null;
                    if (m_ProgressForm != null)
                    {
                        m_ProgressForm.IncrementCategory();
                        m_ProgressForm.IncrementTotal();
                    }

                    // The guid attribute must parse as a Guid; a malformed value throws and ends
                    // the whole loop. A well-formed but different guid is skipped without any
                    // failure record.
                    Guid ddNodeGuid = new Guid(beamNode.Attributes["guid"].Value);
                    if (ddNodeGuid != BuiltInCategories.BICU_CORNICE)
                    {
                        //如果组件格式不正确，则先隔过
                        continue;
                    }

                    // A null symbol is recorded as a failed element with a statistics entry and a
                    // log line, then the node is skipped. The id-based failure list is not touched
                    // on this path.
                    FamilySymbol familySymbol = Utility.GetFamilySymbol(m_rvtDoc, beamNode, true);
                    if (familySymbol == null)
                    {
                        string sourceErrorInfo = string.Format(VALMEVIO_TR("找不到族'{0}'"), beamNode.Attributes["fname"].Value);
                        ReportStatisticsInfomation failedInfo = Utility.GenerateStatisticsInfo(m_rvtDoc, beamNode, VALMEVIO_TR("挑檐"), sourceErrorInfo);
                        DataHelper.GetInstance().AddConvertFailedElement(ref failedInfo);

                        string oneLog = string.Format(VALMEVIO_TR("Error: 找不到族'{0}', 其类型为'{1}'."), beamNode.Attributes["fname"].Value, beamNode.Attributes["type"].Value);
                        Utility.WriteToLog(oneLog);
                        continue;
                    }

                    // id is stored before the call so that the catch block can report which node
                    // failed. It is reset for each node, so an exception before it is read leaves
                    // id null and no node id is reported.
                    id = beamNode.Attributes["id"].Value;
                    ElementId csElementId;
                    // On false, only the node id is recorded as failed and no log record is added.
                    if (!CreateOneCornice(familySymbol, beamNode, out csElementId))
                    {
                        DataHelper.AddConvertFailedObject(long.Parse(beamNode.Attributes["id"].Value));
                        continue;
                    }
                    // Only successful nodes are copied into the log document's Cornices section,
                    // and each is paired with its new instance id.
                    XmlOperationUtils.AddXmlNodeRecord(ref xmlLogDoc, "Cornices", beamNode, false);

                    DataHelper.AddConvertSucceededObject(csElementId, long.Parse(id));
                }
            }
            catch (Exception ex)
            {
                // ex.Source carries the failing node id to Utility.ShowError; it is null when the
                // exception came before a node id was read.
                ex.Source = id;
                if (id != null)
                    DataHelper.AddConvertFailedObject(long.Parse(id));
                Utility.ShowError(ex);
            }
            finally
            {
                Utility.DecreaseIndent();
                // HasEnded keeps an already finished transaction from being committed again; after
                // an exception the transaction is still committed, not rolled back.
                if (transaction != null && !transaction.HasEnded())
                {
                    transaction.Commit();
                }
                System.GC.Collect();
            }

            // True is also returned after a caught exception, so false means only missing input or
            // an absent or empty Cornices section.
            return true;
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// beamId stays InvalidElementId when NewFamilyInstance returns null; otherwise it is the
        /// new instance id, set before the curve and parameters are changed.
        /// </summary>
        private bool CreateOneCornice(FamilySymbol familySymbol, XmlNode beamNode, out ElementId beamId)
        {
            beamId = ElementId.InvalidElementId;

            // origin, start and end are required and throw if absent. mid, startOffSet and
            // endOffSet are read as attributes so that their absence can be tested.
            string origin = beamNode.Attributes["origin"].Value;
            string start = beamNode.Attributes["start"].Value;
            string end = beamNode.Attributes["end"].Value;
            XmlAttribute mid = beamNode.Attributes["mid"];
            XmlAttribute startOffSet = beamNode.Attributes["startOffSet"];
            XmlAttribute endOffSet = beamNode.Attributes["endOffSet"];

            // Points arrive as strings in millimetres and are converted to feet, Revit's internal
            // length unit.
            XYZ pt = Utility.mmToFeet(Utility.String2Point(origin));
            XYZ startPt = Utility.mmToFeet(Utility.String2Point(start));
            XYZ endPt = Utility.mmToFeet(Utility.String2Point(end));

            Level lev = CreateLevel.GetLevel(m_rvtDoc, beamNode);
            // Start and end keep their X and Y but take the level elevation as Z, so the curve
            // lies on the level; the origin keeps its own Z. For example, start (1000, 0, 500) mm
            // on a level at 3 ft becomes about (3.28, 0, 3) ft.
            startPt = new XYZ(startPt.X, startPt.Y, lev.Elevation);
            endPt = new XYZ(endPt.X, endPt.Y, lev.Elevation);

            FamilyInstance cuInstance = null;
            // The symbol is activated before placement, and the instance is created at the origin
            // on the level as a structural beam.
            familySymbol.Activate();
            cuInstance = m_rvtDoc.Create.NewFamilyInstance(pt, familySymbol,
                lev, StructuralType.Beam);

            if (cuInstance == null)
            {
                return false;
            }

            m_rvtDoc.Regenerate();
            beamId = cuInstance.Id;
            LocationCurve grb = cuInstance.Location as LocationCurve;
            // Without a mid attribute the cornice is a straight line from start to end. With one,
            // it is a three-point arc through start, end and mid, and mid is also moved to the
            // level elevation.
            if (mid == null)
            {//直线
                Line line = Line.CreateBound(startPt, endPt);
                grb.Curve = line;
            }
            else
            {//弧线
                XYZ midPt = Utility.mmToFeet(Utility.String2Point(mid.Value));
                midPt = new XYZ(midPt.X, midPt.Y, lev.Elevation);
                Arc arc = Arc.Create(startPt, endPt, midPt);
                grb.Curve = arc;
            }

            // The level parameter is set to the placement level. The start and end offsets are set
            // only when present, parsed with invariant culture so a '.' decimal point always
            // parses.
            Utility.SetParameter(cuInstance.Parameters, (BuiltInParameter)BeamReferenceLevelParam,
                lev.Id);

            if (startOffSet != null)
            {
                Utility.SetParameter(cuInstance.Parameters, (BuiltInParameter)BeamStartOffsetParam,
                    Utility.mmToFeet(double.Parse(startOffSet.Value, CultureInfo.InvariantCulture)));
            }

            if (endOffSet != null)
            {
                Utility.SetParameter(cuInstance.Parameters, (BuiltInParameter)BeamEndOffsetParam,
                    Utility.mmToFeet(double.Parse(endOffSet.Value, CultureInfo.InvariantCulture)));
            }

            //设置Y、Z向偏移量为0
            Utility.SetParameter(cuInstance.Parameters, (BuiltInParameter)BeamOffsetValueParam,
                0);

            if (cuInstance != null)
            {
                // Node-driven parameters are applied before the height step, so the Z offset read
                // below includes anything this call set.
                Utility.SetInstanceParameter(cuInstance, beamNode);
            }

            // The Z offset becomes its current value plus the type's '高度' value. For example, 0.5
            // ft plus a height of 1 ft gives 1.5 ft. When the type has no such parameter, the
            // value is written back unchanged.
            double dHeight = 0;
            Utility.GetParameter(cuInstance.Parameters, (BuiltInParameter)BeamZOffsetParam, ref dHeight);

            Parameter paraHeight = Utility.GetParameter(familySymbol.Parameters, Utility.VALMEVIO_TR("高度"));
            if (paraHeight != null)
            {
                dHeight += paraHeight.AsDouble();
            }

            Utility.SetParameter(cuInstance.Parameters, (BuiltInParameter)BeamZOffsetParam,
                dHeight);
            return true;
        }

        /// <summary>
        /// 获取字符串的多种语言版本
        /// </summary>
        /// <param name="sSourceText"></param>
        /// <returns></returns>
        private string VALMEVIO_TR(string sSourceText)
        {
            // Routes this class's labels and format strings through the shared Utility lookup.
            return Utility.VALMEVIO_TR(sSourceText);
        }

        #endregion
    }
}
