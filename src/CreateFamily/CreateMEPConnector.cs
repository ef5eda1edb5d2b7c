/*
 * Reads the connector descriptions under InterOpToRevit/MEPConnectors in the XML and adds matching
 * MEP connector elements to the Revit family document. Create walks the child nodes and sends each
 * one, by element name, to one converter per system kind: electrical, conduit, cable tray, duct
 * and pipe. Each converter first calls GetMEPPlanarFace to find a planar face and an edge on the
 * solid geometry of the element mapped from the node's refId. It then creates the connector on
 * that face's reference, flips it when asked, and writes size and angle parameters before passing
 * each to SetAssociateParameter. Integer codes in the XML become Revit enum values through the
 * small Get...Type mapping methods.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using System;
using System.Globalization;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
    /// <summary>
    /// 从XML文件中创建MEPConnector.
    /// </summary>
    public class CreateMEPConnector : CreateElement
    {
        /// <summary>
        /// Hands the Revit application, document and XML document to CreateElement; the m_rvtDoc
        /// and m_xmlDoc fields that every method here reads are not declared in this class.
        /// </summary>
        public CreateMEPConnector(Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
            : base(rvtApp, rvtDoc, xmlDoc)
        {

        }

        /// <summary>
        /// 创建MEP连接件.
        /// </summary>
        /// <param name="xmlNode">Xml节点.</param>
        /// <returns>成功返回true, 失败返回false.</returns>
        public override bool Create(XmlNode xmlNode)
        {
            // Without both the Revit document and the parsed XML there is nothing to build on, so
            // this is the only path that returns false.
            if (null == m_rvtDoc || null == m_xmlDoc)
                return (false);
            try
            {
                Utility.IncreaseIndent();
                // The xmlNode argument is never read; connectors are always taken from this fixed
                // path. If the node is missing, reading FirstChild throws and the catch block
                // below reports it.
                XmlNode xmlRootNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/MEPConnectors");
                // 遍历每一个MEPConnector.
                for (XmlNode xmlChildNode = xmlRootNode.FirstChild; null != xmlChildNode; xmlChildNode = xmlChildNode.NextSibling)
                {
                    // Dispatch on the element name; names other than the five below are skipped
                    // without a message. Because the try wraps the whole loop, an exception from
                    // any converter, such as a missing attribute or a flip value bool.Parse
                    // rejects, stops all remaining connectors.
                    switch (xmlChildNode.Name)
                    {
                        case "ElectricalConnector":
                            ConvertElectricalConnector(xmlChildNode);
                            break;
                        case "WirePipeConnector":
                            ConvertWirePipeConnector(xmlChildNode);
                            break;
                        case "CableTrayConnector":
                            ConvertCableTrayConnector(xmlChildNode);
                            break;
                        case "VentilatingPipeConnector":
                            ConvertVentilatingPipeConnector(xmlChildNode);
                            break;
                        case "WaterPipeConnector":
                            ConvertWaterPipeConnector(xmlChildNode);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (System.Exception e)
            {
                Utility.ShowError(e);
            }
            finally
            {
                // Runs on every exit, so the IncreaseIndent above is always paired with one
                // DecreaseIndent.
                Utility.DecreaseIndent();
            }
            // Returns true even when an exception was caught and reported, so callers cannot tell
            // partial success from full success.
            return (true);
        }

        /// <summary>
        /// 转换电气系统连接器.
        /// </summary>
        /// <param name="MEPConnectorNode"></param>
        private void ConvertElectricalConnector(XmlNode MEPConnectorNode)
        {
            // GetMEPPlanarFace fills edge through ref, so it must start as null for the check
            // below to detect that no matching edge was found.
            Edge edge = null;
            PlanarFace planarFace = GetMEPPlanarFace(MEPConnectorNode, ref edge);
            // A face can come back with edge still null when none of its edges lies on the given
            // points; either case abandons only this connector after logging, and the loop in
            // Create moves on.
            if (null == planarFace || null == edge)
            {
                // 提示起点或者终点上没有找到与MEP Connector的normal一致的面, 创建失败.
                string strWarn = String.Format(VALMEVIO_TR("Error: MEP'{0}'的planarFace或edge为空。"),
                   MEPConnectorNode.Attributes["id"].Value);
                Utility.WriteToLog(strWarn);
                return;
            }
            string systemType = MEPConnectorNode.Attributes["systemType"].Value;
            // Codes 1, 2 and 3 map to power circuit, switch system and fire alarm; any other
            // integer becomes UndefinedSystemType, and a non-integer string makes int.Parse throw.
            ElectricalSystemType ost = GetElectricalSystemType(int.Parse(systemType));
            ConnectorElement connector = ConnectorElement.CreateElectricalConnector(m_rvtDoc, ost,
                planarFace.Reference, edge);
            // 设置属性.
            string flip = MEPConnectorNode.Attributes["flip"].Value;
            // bool.Parse accepts "true" or "false" in any letter case and throws on anything else;
            // an absent flip attribute throws earlier, on .Value. Electrical connectors get no
            // size or angle parameters.
            if (bool.Parse(flip))
            {
                connector.FlipDirection();
            }

        }

        /// <summary>
        /// 转换线管系统连接器.
        /// </summary>
        /// <param name="MEPConnectorNode"></param>
        private void ConvertWirePipeConnector(XmlNode MEPConnectorNode)
        {
            Edge edge = null;
            PlanarFace planarFace = GetMEPPlanarFace(MEPConnectorNode, ref edge);
            if (null == planarFace || null == edge)
            {
                // 提示起点或者终点上没有找到与MEP Connector的normal一致的面, 创建失败.
                string strWarn = String.Format(VALMEVIO_TR("Error: MEP'{0}'的planarFace或edge为空。"),
                   MEPConnectorNode.Attributes["id"].Value);
                Utility.WriteToLog(strWarn);
                return;
            }
            // Conduit connectors take no system type; the face reference and edge alone fix their
            // placement.
            ConnectorElement connector = ConnectorElement.CreateConduitConnector(m_rvtDoc,
                planarFace.Reference, edge);
            // 设置属性.
            string flip = MEPConnectorNode.Attributes["flip"].Value;
            if (bool.Parse(flip))
            {
                connector.FlipDirection();
            }
            // Diameter and angle are both required here; a missing attribute throws on .Value.
            string strDiameter = MEPConnectorNode.Attributes["diameter"].Value;
            string strAngle = MEPConnectorNode.Attributes["angle"].Value;
            Utility.SetParameter(connector.Parameters, BuiltInParameter.RBS_FAMILY_CONNECTOR_ANGLE_PARAM, double.Parse(strAngle, CultureInfo.InvariantCulture));
            // Diameter passes through Utility.mmToFeet before being stored, while the angle is
            // stored exactly as parsed. The invariant culture makes a value such as 12.5 parse the
            // same on any system locale. Values are written before SetAssociateParameter is
            // called, and an absent diameterParam or angleParam reaches it as a null attribute.
            Utility.SetParameter(connector.Parameters, BuiltInParameter.CONNECTOR_DIAMETER, Utility.mmToFeet(double.Parse(strDiameter, CultureInfo.InvariantCulture)));

            // 设置关联属性.
            SetAssociateParameter(connector, MEPConnectorNode.Attributes["diameterParam"], BuiltInParameter.CONNECTOR_DIAMETER);
            SetAssociateParameter(connector, MEPConnectorNode.Attributes["angleParam"], BuiltInParameter.RBS_FAMILY_CONNECTOR_ANGLE_PARAM);
        }
        
        /// <summary>
        /// 转换桥架系统连接器.
        /// </summary>
        /// <param name="MEPConnectorNode"></param>
        private void ConvertCableTrayConnector(XmlNode MEPConnectorNode)
        {
            Edge edge = null;
            PlanarFace planarFace = GetMEPPlanarFace(MEPConnectorNode, ref edge);
            if (null == planarFace || null == edge)
            {
                // 提示起点或者终点上没有找到与MEP Connector的normal一致的面, 创建失败.
                string strWarn = String.Format(VALMEVIO_TR("Error: MEP'{0}'的planarFace或edge为空。"),
                   MEPConnectorNode.Attributes["id"].Value);
                Utility.WriteToLog(strWarn);
                return;
            }
            // Cable tray connectors carry width, height and angle; all three must be present in
            // the node.
            ConnectorElement connector = ConnectorElement.CreateCableTrayConnector(m_rvtDoc,
                planarFace.Reference, edge);
            // 设置属性.
            string flip = MEPConnectorNode.Attributes["flip"].Value;
            if (bool.Parse(flip))
            {
                connector.FlipDirection();
            }
            string strHeight = MEPConnectorNode.Attributes["height"].Value;
            string strWidth = MEPConnectorNode.Attributes["width"].Value;
            string strAngle = MEPConnectorNode.Attributes["angle"].Value;
            Utility.SetParameter(connector.Parameters, BuiltInParameter.RBS_FAMILY_CONNECTOR_ANGLE_PARAM, double.Parse(strAngle, CultureInfo.InvariantCulture));
            Utility.SetParameter(connector.Parameters, BuiltInParameter.CONNECTOR_HEIGHT, Utility.mmToFeet(double.Parse(strHeight, CultureInfo.InvariantCulture)));
            // Width and height are unit-converted like the conduit diameter; the angle is not.
            Utility.SetParameter(connector.Parameters, BuiltInParameter.CONNECTOR_WIDTH, Utility.mmToFeet(double.Parse(strWidth, CultureInfo.InvariantCulture)));
            
            // 设置关联属性.
            SetAssociateParameter(connector, MEPConnectorNode.Attributes["widthParam"], BuiltInParameter.CONNECTOR_WIDTH);
            SetAssociateParameter(connector, MEPConnectorNode.Attributes["heightParam"], BuiltInParameter.CONNECTOR_HEIGHT);
            SetAssociateParameter(connector, MEPConnectorNode.Attributes["angleParam"], BuiltInParameter.RBS_FAMILY_CONNECTOR_ANGLE_PARAM);
        }

        /// <summary>
        /// 转换风路系统连接器.
        /// </summary>
        /// <param name="MEPConnectorNode"></param>
        private void ConvertVentilatingPipeConnector(XmlNode MEPConnectorNode)
        {
            Edge edge = null;
            PlanarFace planarFace = GetMEPPlanarFace(MEPConnectorNode, ref edge);
            if (null == planarFace || null == edge)
            {
                // 提示起点或者终点上没有找到与MEP Connector的normal一致的面, 创建失败.
                string strWarn = String.Format(VALMEVIO_TR("Error: MEP'{0}'的planarFace或edge为空。"),
                   MEPConnectorNode.Attributes["id"].Value);
                Utility.WriteToLog(strWarn);
                return;
            }
            string systemType = MEPConnectorNode.Attributes["systemType"].Value;
            string shapType = MEPConnectorNode.Attributes["shapType"].Value;
            // Codes 1 to 4 map to supply, exhaust, return and fitting; every other code becomes
            // UndefinedSystemType.
            DuctSystemType ost = GetDuctSystemType(int.Parse(systemType));
            // Codes 0, 1 and 2 give rectangular, round and oval; any other code falls back to
            // rectangular, so width and height are then required.
            ConnectorProfileType cpt = GetConnectorProfileType(int.Parse(shapType));
            ConnectorElement connector = ConnectorElement.CreateDuctConnector(m_rvtDoc,
                ost, cpt, planarFace.Reference, edge);
            // 设置属性.
            string flip = MEPConnectorNode.Attributes["flip"].Value;
            if (bool.Parse(flip))
            {
                connector.FlipDirection();
            }
            // Only the attributes of the chosen profile are read: rectangular and oval need width
            // and height, round needs diameter, and the rest may be missing without error.
            if (ConnectorProfileType.Rectangular == cpt)
            {
                string strWidth = MEPConnectorNode.Attributes["width"].Value;
                string strHeight = MEPConnectorNode.Attributes["height"].Value;
                Utility.SetParameter(connector.Parameters, BuiltInParameter.CONNECTOR_WIDTH, Utility.mmToFeet(double.Parse(strWidth, CultureInfo.InvariantCulture)));
                Utility.SetParameter(connector.Parameters, BuiltInParameter.CONNECTOR_HEIGHT, Utility.mmToFeet(double.Parse(strHeight, CultureInfo.InvariantCulture)));
                SetAssociateParameter(connector, MEPConnectorNode.Attributes["widthParam"], BuiltInParameter.CONNECTOR_WIDTH);
                SetAssociateParameter(connector, MEPConnectorNode.Attributes["heightParam"], BuiltInParameter.CONNECTOR_HEIGHT);
            }
            else if (ConnectorProfileType.Round == cpt)
            {
                string strDiameter = MEPConnectorNode.Attributes["diameter"].Value;
                Utility.SetParameter(connector.Parameters, BuiltInParameter.CONNECTOR_DIAMETER, Utility.mmToFeet(double.Parse(strDiameter, CultureInfo.InvariantCulture)));
                SetAssociateParameter(connector, MEPConnectorNode.Attributes["diameterParam"], BuiltInParameter.CONNECTOR_DIAMETER);
            }
            else if (ConnectorProfileType.Oval == cpt)
            {
                string strWidth = MEPConnectorNode.Attributes["width"].Value;
                string strHeight = MEPConnectorNode.Attributes["height"].Value;
                Utility.SetParameter(connector.Parameters, BuiltInParameter.CONNECTOR_WIDTH, Utility.mmToFeet(double.Parse(strWidth, CultureInfo.InvariantCulture)));
                Utility.SetParameter(connector.Parameters, BuiltInParameter.CONNECTOR_HEIGHT, Utility.mmToFeet(double.Parse(strHeight, CultureInfo.InvariantCulture)));
                SetAssociateParameter(connector, MEPConnectorNode.Attributes["widthParam"], BuiltInParameter.CONNECTOR_WIDTH);
                SetAssociateParameter(connector, MEPConnectorNode.Attributes["heightParam"], BuiltInParameter.CONNECTOR_HEIGHT);
            }

            // Only code 4 (Fitting) reads the angle attribute; other duct system types never touch
            // it.
            if (DuctSystemType.Fitting == ost)
            {
                string strAngle = MEPConnectorNode.Attributes["angle"].Value;
                double angle = double.Parse(strAngle, CultureInfo.InvariantCulture);
                // An angle whose magnitude is 0.000001 or less, such as 0, is not written, so the
                // new connector keeps its own angle value; the angleParam association below still
                // runs.
                if (Math.Abs(angle) > 0.000001)
                {
                    Utility.SetParameter(connector.Parameters, BuiltInParameter.RBS_FAMILY_CONNECTOR_ANGLE_PARAM, angle);
                }
                SetAssociateParameter(connector, MEPConnectorNode.Attributes["angleParam"], BuiltInParameter.RBS_FAMILY_CONNECTOR_ANGLE_PARAM);
            }
        }

        /// <summary>
        /// 转换水系统连接器.
        /// </summary>
        /// <param name="MEPConnectorNode"></param>
        private void ConvertWaterPipeConnector(XmlNode MEPConnectorNode)
        {
            Edge edge = null;
            PlanarFace planarFace = GetMEPPlanarFace(MEPConnectorNode, ref edge);
            if (null == planarFace || null == edge)
            {
                // 提示起点或者终点上没有找到与MEP Connector的normal一致的面, 创建失败.
                string strWarn = String.Format(VALMEVIO_TR("Error: MEP'{0}'的planarFace或edge为空。"),
                   MEPConnectorNode.Attributes["id"].Value);
                Utility.WriteToLog(strWarn);
                return;
            }
            string systemType = MEPConnectorNode.Attributes["systemType"].Value;
            // Code 0 and any code other than 1 give UndefinedSystemType; code 1 gives Fitting.
            PipeSystemType ost = GetPipeSystemType(int.Parse(systemType));
            ConnectorElement connector = ConnectorElement.CreatePipeConnector(m_rvtDoc,
                ost, planarFace.Reference, edge);
            // 设置属性.
            string flip = MEPConnectorNode.Attributes["flip"].Value;
            if (bool.Parse(flip))
            {
                connector.FlipDirection();
            }
            // Every pipe connector needs a diameter, whatever its system type.
            string strDiameter = MEPConnectorNode.Attributes["diameter"].Value;
            Utility.SetParameter(connector.Parameters, BuiltInParameter.CONNECTOR_DIAMETER, Utility.mmToFeet(double.Parse(strDiameter, CultureInfo.InvariantCulture)));
            SetAssociateParameter(connector, MEPConnectorNode.Attributes["diameterParam"], BuiltInParameter.CONNECTOR_DIAMETER);
            // Unlike the duct case, a fitting's angle is written even when it is zero.
            if (PipeSystemType.Fitting == ost)
            {
                string strAngle = MEPConnectorNode.Attributes["angle"].Value;
                Utility.SetParameter(connector.Parameters, BuiltInParameter.RBS_FAMILY_CONNECTOR_ANGLE_PARAM, double.Parse(strAngle, CultureInfo.InvariantCulture));
                SetAssociateParameter(connector, MEPConnectorNode.Attributes["angleParam"], BuiltInParameter.RBS_FAMILY_CONNECTOR_ANGLE_PARAM);
            }
        }

        /// <summary>
        /// 获取实体上的面.
        /// </summary>
        /// <param name="MEPConnectorNode">XML node.</param>
        /// <param name="edge">找到的边.</param>
        /// <returns></returns>
        private PlanarFace GetMEPPlanarFace(XmlNode MEPConnectorNode, ref Edge edge)
        {
            if (null == MEPConnectorNode)
                return null;
            // Without the rep attribute no face can be matched, and the null return makes the
            // caller log an error.
            XmlNode xmlRep = MEPConnectorNode.Attributes["rep"];
            if (null == xmlRep)
            {
                return null;
            }
            // refId must be present and an integer. It keys DataHelper's GenericFormId map, which
            // gives the id of the Revit element whose geometry is searched; an unknown refId ends
            // the search with null.
            string strId = MEPConnectorNode.Attributes["refId"].Value;
            long lId = long.Parse(strId);
            // 判断创建该族的方式.
            if (!DataHelper.GetInstance().GenericFormId.ContainsKey(lId))
            {
                return null;
            }
            // GenericFrom转换为Revit的GenericFrom.
            Element element = m_rvtDoc.GetElement(DataHelper.GetInstance().GenericFormId[lId]);
            string strRep = xmlRep.Value;
            // Only fields 1 and 2 of the colon-separated rep are read, as the connector origin and
            // normal; field 0 is ignored, and a value with fewer than three fields throws
            // IndexOutOfRangeException.
            string[] node = strRep.Split(':');
            XYZ mepOrigin = Utility.String2Point(node[1]);
            // The normal is compared as a direction and gets no unit conversion, whereas the
            // origin goes through mmToFeet when its distance to a face is measured below.
            XYZ mepNormal = Utility.String2Point(node[2]);
            // 获取起点,终点坐标.
            XmlNode childNode = MEPConnectorNode.FirstChild;
            // The first child of the connector node holds the start and end points of the edge the
            // connector should sit on; both go through mmToFeet like the origin.
            if (null == childNode)
                return null;
            XYZ pos1 = Utility.mmToFeet(Utility.String2Point(childNode.Attributes["start"].Value));
            XYZ pos2 = Utility.mmToFeet(Utility.String2Point(childNode.Attributes["end"].Value));
            Options opt = new Options();
            opt.ComputeReferences = true;
            GeometryElement geo = element.get_Geometry(opt);
            foreach (var geometry in geo)
            {
                // Only solids are searched; any other geometry object is skipped.
                if (!(geometry is Solid))
                    continue;
                Solid solid = geometry as Solid;
                FaceArray faceArray = solid.Faces;
                foreach (Face face in faceArray)
                {
                    PlanarFace planarFace = face as PlanarFace;
                    if (null == planarFace)
                        continue;
                    XYZ normal = Utility.GetNormal(planarFace);
                    double dis = Math.Abs(Utility.Distance(planarFace, Utility.mmToFeet(mepOrigin)));
                    // A face qualifies when its normal is parallel or antiparallel to the
                    // connector normal and the converted origin lies on its plane within 0.000001.
                    // For example, a face with normal (0,0,-1) matches a connector normal of
                    // (0,0,1).
                    if (!(normal.IsAlmostEqualTo(mepNormal) || normal.Negate().IsAlmostEqualTo(mepNormal)) || dis >= 0.000001)
                        continue;
                    bool bFind = false;
                    foreach (EdgeArray edgeArray in planarFace.EdgeLoops)
                    {
                        foreach (Edge edgeTemp in edgeArray)
                        {
                            Curve curve = edgeTemp.AsCurve();
                            if (null == curve)
                                continue;
                            Line line = curve as Line;
                            if (null != line)
                            {
                                // A straight edge matches only if both points lie on it within
                                // 0.000001, so the edge must cover the whole start-to-end span.
                                if (curve.Distance(pos1) < 0.000001 && curve.Distance(pos2) < 0.000001)
                                {
                                    edge = edgeTemp;
                                    bFind = true;
                                    break;
                                }
                            }
                            else
                            {
                                // A non-linear edge needs only one of the two points, within the
                                // looser tolerance of 0.0001.
                                if (curve.Distance(pos1) < 0.0001 || curve.Distance(pos2) < 0.0001)
                                {
                                    edge = edgeTemp;
                                    bFind = true;
                                    break;
                                }
                            }
                        }
                        // The first matching edge wins; once it is found, the remaining edge loops
                        // are not scanned.
                        if (bFind)
                        {
                            break;
                        }
                    }
                    // The first qualifying face is returned whether or not an edge was found on
                    // it. Later faces and solids are never examined, so edge stays null when this
                    // face has no matching edge.
                    return planarFace;
                }
            }
            // Reached when no planar face of any solid passes the normal and plane test.
            return null;
        }


        /// <summary>
        /// 获取Revit的DuctSystemType.
        /// </summary>
        /// <param name="iVALMEVIOType">EPIINTEROP的DuctSystemType.</param>
        /// <returns>Revit的DuctSystemType.</returns>
        private DuctSystemType GetDuctSystemType(int iVALMEVIOType)
        {
            // Codes outside 1 to 4 keep this default.
            DuctSystemType eType = DuctSystemType.UndefinedSystemType;
            switch (iVALMEVIOType)
            {
                case 1:
                    eType = DuctSystemType.SupplyAir;
                    break;
                case 2:
                    eType = DuctSystemType.ExhaustAir;
                    break;
                case 3:
                    eType = DuctSystemType.ReturnAir;
                    break;
                case 4:
                    eType = DuctSystemType.Fitting;
                    break;

            }
            return eType;
        }

        /// <summary>
        /// 获取Revit的ElectricalSystemType.
        /// </summary>
        /// <param name="iVALMEVIOType">EPIINTEROP的ElectricalSystemType.</param>
        /// <returns>Revit的ElectricalSystemType.</returns>
        private ElectricalSystemType GetElectricalSystemType(int iVALMEVIOType)
        {
            // Codes outside 1 to 3 keep this default.
            ElectricalSystemType eType = ElectricalSystemType.UndefinedSystemType;
            switch (iVALMEVIOType)
            {
                case 1:
                    eType = ElectricalSystemType.PowerCircuit;
                    break;
                case 2:
                    eType = ElectricalSystemType.SwitchSystem;
                    break;
                case 3:
                    eType = ElectricalSystemType.FireAlarm;
                    break;
            }
            return eType;
        }

        /// <summary>
        /// 获取Revit的ConnectorProfileType.
        /// </summary>
        /// <param name="iVALMEVIOType">EPIINTEROP的ConnectorProfileType.</param>
        /// <returns>Revit的ConnectorProfileType.</returns>
        private ConnectorProfileType GetConnectorProfileType(int iVALMEVIOType)
        {
            // Rectangular is both the mapping for 0 and the fallback for unknown codes; for
            // example, 3 also gives Rectangular.
            ConnectorProfileType eType = ConnectorProfileType.Rectangular;
            switch (iVALMEVIOType)
            {
                case 0:
                    eType = ConnectorProfileType.Rectangular;
                    break;
                case 1:
                    eType = ConnectorProfileType.Round;
                    break;
                case 2:
                    eType = ConnectorProfileType.Oval;
                    break;

            }
            return eType;
        }

        /// <summary>
        /// 获取Revit的PipeSystemType.
        /// </summary>
        /// <param name="iVALMEVIOType">EPIINTEROP的PipeSystemType.</param>
        /// <returns>Revit的PipeSystemType.</returns>
        private PipeSystemType GetPipeSystemType(int iVALMEVIOType)
        {
            PipeSystemType eType = PipeSystemType.UndefinedSystemType;
            switch (iVALMEVIOType)
            {
                case 0:
                    // Code 0 is mapped explicitly, though it equals the default every unlisted
                    // code also gets.
                    eType = PipeSystemType.UndefinedSystemType;
                    break;
                case 1:
                    eType = PipeSystemType.Fitting;
                    break;
            }
            return eType;
        }

        #region 杂项函数.

        /// <summary>
        /// 返回国标字符串资源.
        /// </summary>
        /// <param name="sSourceText">输入的字符串.</param>
        /// <returns>对应的国标字符串.</returns>
        private string VALMEVIO_TR(string sSourceText)
        {
            // The result is used as a String.Format pattern by the converters, so a translation
            // must keep its {0} placeholder for the connector id to appear.
            return (Utility.VALMEVIO_TR(sSourceText));
        }

        #endregion
    }
}
