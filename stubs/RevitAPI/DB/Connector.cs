// Stand-in for Revit's API (RevitAPI.dll): only what src/ calls; not Revit itself.
using System;
using System.Linq;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    public enum Domain { DomainUndefined, DomainHvac, DomainElectrical, DomainPiping, DomainCableTrayConduit }
    public enum MEPSystemClassification { UndefinedSystemClassification, SupplyAir, ReturnAir, ExhaustAir, Fitting, PowerCircuit, SwitchSystem, FireAlarm }

    public partial class ConnectorElement : Element
    {
        internal ConnectorElement()
        {
            Bind(BuiltInParameter.CONNECTOR_RADIUS, () => Radius, v => Radius = v);
            Bind(BuiltInParameter.CONNECTOR_DIAMETER, () => 2 * Radius, v => Radius = v / 2);
            Bind(BuiltInParameter.CONNECTOR_WIDTH, () => Width, v => Width = v);
            Bind(BuiltInParameter.CONNECTOR_HEIGHT, () => Height, v => Height = v);
            AddParam(BuiltInParameter.RBS_FAMILY_CONNECTOR_ANGLE_PARAM, StorageType.Double, 0.0, ParameterType.Angle);
            AddParam(BuiltInParameter.CONNECTOR_BASISDIR_ANGLE, StorageType.Double, 0.0, ParameterType.Angle);
        }
        public Domain Domain { get; private set; }
        public MEPSystemClassification SystemClassification { get; private set; }
        public ConnectorProfileType Shape { get; private set; }
        public Transform CoordinateSystem { get; private set; }
        public XYZ Origin { get { return CoordinateSystem.Origin; } }
        public XYZ Direction { get { return CoordinateSystem.BasisZ; } }
        public double Radius { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public void FlipDirection() { CoordinateSystem.BasisZ = CoordinateSystem.BasisZ.Negate(); CoordinateSystem.BasisX = CoordinateSystem.BasisX.Negate(); }

        /// <summary>
        /// No check is made that the document is a family document, which Revit's connector
        /// creation methods require and otherwise reject with an ArgumentException.
        /// </summary>
        static ConnectorElement Create(Document doc, Domain domain, string system, ConnectorProfileType shape, Reference face, Edge edge)
        {
            var f = doc.GetElement(face)?.GetGeometryObjectFromReference(face) as PlanarFace;
            if (f == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The reference is not a planar face.");
            var c = edge?.AsCurve();
            var loop = f.EdgeLoops.Cast<EdgeArray>().FirstOrDefault(l => l.Cast<Edge>().Contains(edge));
            var origin = c is Arc a ? a.Center : loop != null ? loop.Cast<Edge>().Select(e => e.AsCurve().GetEndPoint(0)).Aggregate((p, q) => p + q) / loop.Size : f.Origin;
            // The system type is matched by name against this stub's short MEPSystemClassification
            // list, so any name the list lacks (including the empty string passed for conduit and
            // cable tray) leaves the classification at UndefinedSystemClassification, unlike
            // Revit, which gives each system type its own classification.
            Enum.TryParse(system, out MEPSystemClassification cls);
            var ce = doc.Add(new ConnectorElement { Domain = domain, SystemClassification = cls, Shape = shape, Radius = (c as Arc)?.Radius ?? 0,
                CoordinateSystem = new Transform { Origin = origin, BasisX = f.XVector, BasisY = f.FaceNormal.CrossProduct(f.XVector), BasisZ = f.FaceNormal } });
            ce.Name = "Connector";
            return ce;
        }

        public static ConnectorElement CreateDuctConnector(Document doc, DuctSystemType type, ConnectorProfileType shape, Reference face, Edge edge) { return Create(doc, Domain.DomainHvac, type.ToString(), shape, face, edge); }
        public static ConnectorElement CreatePipeConnector(Document doc, PipeSystemType type, Reference face, Edge edge) { return Create(doc, Domain.DomainPiping, type.ToString(), ConnectorProfileType.Round, face, edge); }
        public static ConnectorElement CreateElectricalConnector(Document doc, ElectricalSystemType type, Reference face, Edge edge) { return Create(doc, Domain.DomainElectrical, type.ToString(), ConnectorProfileType.Round, face, edge); }
        public static ConnectorElement CreateConduitConnector(Document doc, Reference face, Edge edge) { return Create(doc, Domain.DomainCableTrayConduit, "", ConnectorProfileType.Round, face, edge); }
        public static ConnectorElement CreateCableTrayConnector(Document doc, Reference face, Edge edge) { return Create(doc, Domain.DomainCableTrayConduit, "", ConnectorProfileType.Rectangular, face, edge); }
    }
}
