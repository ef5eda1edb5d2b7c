/*
 * Writes each ConnectorElement in the Revit document into an MEPConnectors element under the XML
 * root. Each entry holds identity, domain, system classification, coordinate system, direction,
 * profile shape and size, angle, the names of the family parameters associated with those values,
 * and the id of a form whose face the connector lies on. Parse drives the loop; for each connector
 * it calls GetMEPAssociatedFormId, which scans the geometry of every GenericForm, and
 * ConvertAssociateParameters, which adds parameter-name attributes to the same element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Autodesk.Revit.DB;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParseMEPConnector
    {
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public ParseMEPConnector(Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        public bool Parse()
        {
            if (null == m_xmlDoc)
                return false;

            try
            {
                XmlNode rootNode = Utility.GetRootNode(m_xmlDoc);
                XmlElement xmlMEPConnectors = m_xmlDoc.CreateElement("MEPConnectors");
                rootNode.AppendChild(xmlMEPConnectors);

                IList<Element> elements = Utility.FindElement(m_rvtDoc, typeof(ConnectorElement));
                foreach (Element ele in elements)
                {
                    ConnectorElement connectorElement = ele as ConnectorElement;
                    if (null == connectorElement)
                        continue;

                    XmlElement xmlMEPConnector = m_xmlDoc.CreateElement("MEPConnector");
                    xmlMEPConnector.SetAttribute("id", ele.Id.ToString());
                    xmlMEPConnector.SetAttribute("name", ele.Name);

                    Domain domain = connectorElement.Domain;
                    xmlMEPConnector.SetAttribute("domain", domain.ToString());

                    MEPSystemClassification systemClassification = connectorElement.SystemClassification;
                    xmlMEPConnector.SetAttribute("MEPSystemClassification", systemClassification.ToString());

                    // Origin, radius, width and height are converted from internal feet to
                    // millimetres; the basis vectors and the direction are written unconverted.
                    Transform cSys = connectorElement.CoordinateSystem;
                    xmlMEPConnector.SetAttribute("origin", Utility.Point2String(Utility.FeetTomm(cSys.Origin)));
                    xmlMEPConnector.SetAttribute("xAxis", Utility.Point2String(cSys.BasisX));
                    xmlMEPConnector.SetAttribute("yAxis", Utility.Point2String(cSys.BasisY));
                    xmlMEPConnector.SetAttribute("zAxis", Utility.Point2String(cSys.BasisZ));

                    xmlMEPConnector.SetAttribute("dir", Utility.Point2String(connectorElement.Direction));

                    ConnectorProfileType connectorProfileType = connectorElement.Shape;
                    xmlMEPConnector.SetAttribute("profileType", connectorProfileType.ToString());

                    xmlMEPConnector.SetAttribute("radius", Utility.Double2String(Utility.FeetTomm(connectorElement.Radius)));
                    xmlMEPConnector.SetAttribute("width", Utility.Double2String(Utility.FeetTomm(connectorElement.Width)));
                    xmlMEPConnector.SetAttribute("height", Utility.Double2String(Utility.FeetTomm(connectorElement.Height)));

                    // The angle attribute is written only when the built-in basis-direction angle
                    // parameter is found, and its raw double is written without unit conversion.
                    Parameter paraAngle = Utility.GetParameter(connectorElement.Parameters, BuiltInParameter.CONNECTOR_BASISDIR_ANGLE);
                    if (null != paraAngle)
                    {
                        double dAngle = paraAngle.AsDouble();
                        xmlMEPConnector.SetAttribute("angle", Utility.Double2String(dAngle));
                    }

                    // Stays InvalidElementId when no form matches, and the text of that value is
                    // what gets written.
                    ElementId associateFormId = ElementId.InvalidElementId;
                    GetMEPAssociatedFormId(connectorElement, ref associateFormId);

                    //////////////////////////////////////////////////////////////////////////
                    // deal with the the family parameters
                    ConvertAssociateParameters(connectorElement, xmlMEPConnector);
                    
                    xmlMEPConnector.SetAttribute("associateFormId", associateFormId.ToString());
                    xmlMEPConnectors.AppendChild(xmlMEPConnector);
                }
            }
            catch (Exception e)
            {
                Utility.ShowError(e);
            }

            return true;
        }

        /// <summary>
        /// Sets id to the first GenericForm with a planar face that lies in the connector's plane.
        /// The face normal must equal the connector's Z axis or its negation, and projecting the
        /// connector origin onto the face must give a distance under 1e-6 internal feet. Solids in
        /// the form's geometry are checked face by face, and other geometry objects and face types
        /// are skipped.
        /// </summary>
        private void GetMEPAssociatedFormId(ConnectorElement connectorElement, ref ElementId id)
        {
            Options options = new Options();
            options.ComputeReferences = true;

            // get all mass, use a different methodology to compute the associated form id
            IList<Element> eleMasses = Utility.FindElement(m_rvtDoc, typeof(GenericForm));
            foreach (Element eleMass in eleMasses)
            {
                GenericForm mass = eleMass as GenericForm;
                if (null == mass)
                    continue;

                GeometryElement geoElement = mass.get_Geometry(options);
                var enumerator = geoElement.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    GeometryObject geoObject = enumerator.Current;
                    if (false == (geoObject is Solid))
                        continue;

                    Solid solid = geoObject as Solid;
                    FaceArray faceArray = solid.Faces;
                    foreach (Face face in faceArray)
                    {
                        PlanarFace planarFace = face as PlanarFace;
                        if (null == planarFace)
                            continue;

                        XYZ faceNormal = Utility.GetNormal(planarFace);
                        IntersectionResult rslt = planarFace.Project(connectorElement.Origin);
                        // Project gives null when the origin cannot be projected onto the face, so
                        // such faces never match.
                        if (null == rslt)
                            continue;

                        // Example: a connector whose Z axis is (0,0,1) matches a face with normal
                        // (0,0,-1) as well as one with (0,0,1), provided its origin projects onto
                        // that face at a distance under 1e-6.
                        if ((faceNormal.IsAlmostEqualTo(connectorElement.CoordinateSystem.BasisZ) || faceNormal.Negate().IsAlmostEqualTo(connectorElement.CoordinateSystem.BasisZ))
                            && rslt.Distance < 1.0E-6)
                        {
                            id = mass.Id;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each of the four connector built-in parameters, looks up the associated family
        /// parameter through Utility.GetAssociatedParameters and writes its name as an attribute on
        /// the connector element. A built-in parameter with no association adds nothing, and the
        /// radius association is written under the attribute name diameterParameter.
        /// </summary>
        private void ConvertAssociateParameters(ConnectorElement connectorElement, XmlElement eleConnectorElement)
        {
            string sAssociatedParaDefName, sFamilyParaDefName;
            IList<BuiltInParameter> builtInParameters = new List<BuiltInParameter>();
            builtInParameters.Add(BuiltInParameter.CONNECTOR_BASISDIR_ANGLE);
            builtInParameters.Add(BuiltInParameter.CONNECTOR_RADIUS);
            builtInParameters.Add(BuiltInParameter.CONNECTOR_HEIGHT);
            builtInParameters.Add(BuiltInParameter.CONNECTOR_WIDTH);

            foreach (BuiltInParameter builtInParameter in builtInParameters)
            {
                sAssociatedParaDefName = "";
                sFamilyParaDefName = "";
                if (false == Utility.GetAssociatedParameters(m_rvtDoc, connectorElement, builtInParameter, ref sAssociatedParaDefName, ref sFamilyParaDefName))
                    continue;

                if ((int)BuiltInParameter.CONNECTOR_BASISDIR_ANGLE == (int)builtInParameter)
                    eleConnectorElement.SetAttribute("angleParameter", sFamilyParaDefName);
                else if ((int)BuiltInParameter.CONNECTOR_RADIUS == (int)builtInParameter)
                    eleConnectorElement.SetAttribute("diameterParameter", sFamilyParaDefName);

                // This if is separate from the first chain, but each built-in parameter passes
                // only one of the four tests, so exactly one attribute is set for each association
                // found.
                if ((int)BuiltInParameter.CONNECTOR_HEIGHT == (int)builtInParameter)
                    eleConnectorElement.SetAttribute("heightParameter", sFamilyParaDefName);
                else if ((int)BuiltInParameter.CONNECTOR_WIDTH == (int)builtInParameter)
                    eleConnectorElement.SetAttribute("widthParameter", sFamilyParaDefName);
            }
        }
    }
}
