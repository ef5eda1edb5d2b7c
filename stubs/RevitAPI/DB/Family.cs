// Stand-in for Revit's API (RevitAPI.dll): only what src/ calls; not Revit itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum StructuralMaterialType { Concrete = 2 }

    public partial class Family : Element
    {
        internal Document FamilyDocument;
        internal Family()
        {
            foreach (var b in new[] { BuiltInParameter.FAMILY_ALLOW_CUT_WITH_VOIDS, BuiltInParameter.FAMILY_CONSTRUCTION_TYPE })
                AddParam(b, StorageType.Integer, 0);
        }
        public Category FamilyCategory { get { return Category; } set { Category = value; } }
        public bool IsEditable { get { return FamilyDocument != null; } }
        public ISet<ElementId> GetFamilySymbolIds()
        {
            return new HashSet<ElementId>(new FilteredElementCollector(Document).OfClass(typeof(FamilySymbol)).Where(s => ((FamilySymbol)s).Family == this).Select(s => s.Id));
        }
    }

    public partial class FamilySymbol : ElementType
    {
        public Family Family { get; internal set; }
        public override string FamilyName { get { return Family?.Name ?? ""; } }
        public override Category Category { get { return Family?.Category; } set { } }
        public bool IsActive { get; private set; }
        public void Activate() { IsActive = true; }
    }

    public partial class FamilyInstance : Element
    {
        static readonly BuiltInParameter[] doubles = { BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM, BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM,
            BuiltInParameter.SCHEDULE_BASE_LEVEL_OFFSET_PARAM, BuiltInParameter.SCHEDULE_TOP_LEVEL_OFFSET_PARAM, BuiltInParameter.SLOPE_ANGLE, BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION,
            BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION, BuiltInParameter.STRUCTURAL_BEAM_END_LEVEL_OFFSET_PARAM, BuiltInParameter.STRUCTURAL_BEAM_END1_PERPENDICULAR_OFFSET_PARAM,
            BuiltInParameter.Y_AXIS_OFFSET_VALUE, BuiltInParameter.FAMILY_HEIGHT_PARAM };
        static readonly BuiltInParameter[] ints = { BuiltInParameter.SLANTED_COLUMN_TYPE_PARAM, BuiltInParameter.Y_AXIS_JUSTIFICATION, BuiltInParameter.Z_JUSTIFICATION };

        internal FamilyInstance(FamilySymbol symbol, Level level, Location location, Element host)
        {
            Symbol = symbol; TypeId = symbol.Id; Host = host; Location = location; Name = symbol.Name;
            LevelId = level?.Id ?? ElementId.InvalidElementId;
            foreach (var b in doubles) AddParam(b, StorageType.Double, 0.0, ParameterType.Length);
            foreach (var b in ints) AddParam(b, StorageType.Integer, 0);
            foreach (var b in new[] { BuiltInParameter.FAMILY_LEVEL_PARAM, BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, BuiltInParameter.SCHEDULE_TOP_LEVEL_PARAM })
                AddParam(b, StorageType.ElementId, LevelId);
            if (location is LocationPoint lp && level != null)
                Bind(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, () => lp.Point.Z - level.Elevation, v => lp.Point = new XYZ(lp.Point.X, lp.Point.Y, level.Elevation + v));
            var fdoc = symbol.Family?.FamilyDocument;
            if (fdoc != null)
                foreach (var fp in fdoc.FamilyManager.Params.Where(p => p.IsInstance))
                    Params.Add(new Parameter(this, fp.Definition, fp.StorageType, fp.Id) { Value = fdoc.FamilyManager.CurrentType?.Get(fp) });
        }
        public FamilySymbol Symbol { get; set; }
        public override Category Category { get { return Symbol?.Category; } set { } }
        public Element Host { get; internal set; }
        public Reference HostFace { get; internal set; }
        public void flipHand() { Basis = new Transform { BasisX = Basis.BasisX.Negate(), BasisY = Basis.BasisY, BasisZ = Basis.BasisZ }; }
        public void rotate() { Apply(Transform.CreateRotationAtPoint(XYZ.BasisZ, Math.PI, ((LocationPoint)Location).Point)); }
        public Transform GetTransform()
        {
            var t = Transform.Identity;
            if (Location is LocationPoint lp)
            {
                t = new Transform { Origin = lp.Point, BasisX = Basis.BasisX, BasisY = Basis.BasisY, BasisZ = Basis.BasisZ };
            }
            else if (Location is LocationCurve lc)
            {
                var x = (lc.Curve.GetEndPoint(1) - lc.Curve.GetEndPoint(0)).Normalize();
                t.Origin = lc.Curve.GetEndPoint(0); t.BasisX = x; t.BasisY = XYZ.BasisZ.CrossProduct(x).Normalize(); t.BasisZ = x.CrossProduct(t.BasisY);
            }
            return t;
        }
    }

    public partial class FamilyParameter
    {
        internal readonly List<Parameter> Associated = new List<Parameter>();
        internal FamilyParameter(ElementId id, InternalDefinition def, StorageType st, bool isInstance) { Id = id; Definition = def; StorageType = st; IsInstance = isInstance; }
        public ElementId Id { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsInstance { get; internal set; }
        /// <summary>
        /// Always false here, while Revit reports true for a parameter bound to a shared
        /// definition.
        /// </summary>
        public bool IsShared { get { return false; } }
        public bool IsReporting { get; internal set; }
        public string Formula { get; internal set; } = "";
        public ParameterSet AssociatedParameters { get { var s = new ParameterSet(); foreach (var p in Associated) s.Insert(p); return s; } }
    }

    public partial class FamilyType
    {
        internal readonly Dictionary<FamilyParameter, object> Values = new Dictionary<FamilyParameter, object>();
        internal FamilyType(string name) { Name = name; }
        public string Name { get; internal set; }
        internal object Get(FamilyParameter p) { return Values.TryGetValue(p, out var v) ? v : null; }
        public bool HasValue(FamilyParameter p) { return Get(p) != null; }
        public double? AsDouble(FamilyParameter p) { return Get(p) as double?; }
        public int? AsInteger(FamilyParameter p) { return Get(p) as int?; }
        public string AsString(FamilyParameter p) { return Get(p) as string; }
        public ElementId AsElementId(FamilyParameter p) { return Get(p) as ElementId; }
        /// <summary>
        /// Non-string values come back through plain ToString with no unit formatting. Revit
        /// formats them with the document's units.
        /// </summary>
        public string AsValueString(FamilyParameter p) { return p.StorageType == StorageType.String ? null : Get(p)?.ToString(); }
    }

    public partial class FamilyTypeSet : IEnumerable
    {
        internal readonly List<FamilyType> Items = new List<FamilyType>();
        public int Size { get { return Items.Count; } }
        public bool IsEmpty { get { return Items.Count == 0; } }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public partial class FamilyParameterSet : IEnumerable
    {
        internal readonly List<FamilyParameter> Items = new List<FamilyParameter>();
        public int Size { get { return Items.Count; } }
        public bool IsEmpty { get { return Items.Count == 0; } }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public partial class FamilyManager
    {
        readonly Document doc;
        internal readonly List<FamilyParameter> Params = new List<FamilyParameter>();
        internal readonly List<FamilyType> TypeList = new List<FamilyType>();
        FamilyType current;
        internal FamilyManager(Document doc) { this.doc = doc; TypeList.Add(current = new FamilyType(" ")); }

        public FamilyType CurrentType { get { return current; } set { current = value; Push(); } }
        public FamilyTypeSet Types { get { var s = new FamilyTypeSet(); s.Items.AddRange(TypeList); return s; } }
        public FamilyParameterSet Parameters { get { var s = new FamilyParameterSet(); s.Items.AddRange(Params); return s; } }
        public FamilyParameter get_Parameter(string name) { return Params.FirstOrDefault(p => p.Definition.Name == name); }
        public FamilyParameter get_Parameter(BuiltInParameter bip) { return Params.FirstOrDefault(p => ((InternalDefinition)p.Definition).BuiltInParameter == bip); }

        public FamilyParameter AddParameter(string name, BuiltInParameterGroup group, ParameterType type, bool isInstance)
        {
            if (get_Parameter(name) != null) throw new Autodesk.Revit.Exceptions.ArgumentException("The parameter name is already in use.");
            var st = type == ParameterType.Text ? StorageType.String : type == ParameterType.Integer || type == ParameterType.YesNo ? StorageType.Integer
                : type == ParameterType.Material ? StorageType.ElementId : StorageType.Double;
            var p = new FamilyParameter(new ElementId(doc.NextId++), new InternalDefinition(name, BuiltInParameter.INVALID) { ParameterType = type, ParameterGroup = group }, st, isInstance);
            Params.Add(p);
            return p;
        }

        public FamilyType NewType(string name)
        {
            if (TypeList.Any(x => x.Name == name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The type name is already in use.");
            var t = new FamilyType(name);
            if (current != null) foreach (var kv in current.Values) t.Values[kv.Key] = kv.Value;
            TypeList.Add(t);
            CurrentType = t;
            return t;
        }

        void Put(FamilyParameter p, StorageType st, object v)
        {
            if (current == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("There is no current type.");
            if (p.StorageType != st) throw new Autodesk.Revit.Exceptions.ArgumentException("The storage type of the parameter does not match the value.");
            current.Values[p] = v;
            Push();
        }
        public void Set(FamilyParameter p, double v) { Put(p, StorageType.Double, v); }
        public void Set(FamilyParameter p, int v) { Put(p, StorageType.Integer, v); }
        public void Set(FamilyParameter p, string v) { Put(p, StorageType.String, v); }
        public void Set(FamilyParameter p, ElementId v) { Put(p, StorageType.ElementId, v); }
        /// <summary>
        /// Any text is stored as it is, with null becoming empty. Revit parses the formula and
        /// throws on an invalid one.
        /// </summary>
        public void SetFormula(FamilyParameter p, string formula) { p.Formula = formula ?? ""; }
        /// <summary>
        /// There is no check for a name already in use, which Revit rejects with an exception.
        /// </summary>
        public void RenameParameter(FamilyParameter p, string name) { ((InternalDefinition)p.Definition).Name = name; }

        public void AssociateElementParameterToFamilyParameter(Parameter ep, FamilyParameter fp)
        {
            foreach (var f in Params) f.Associated.Remove(ep);
            if (fp == null) return;
            fp.Associated.Add(ep);
            Push();
        }

        void Push()
        {
            if (current == null) return;
            foreach (var p in Params)
            {
                var v = current.Get(p);
                if (v == null) continue;
                foreach (var ep in p.Associated) if (ep.StorageType == p.StorageType) { if (ep.Setter != null) ep.Setter(v); else ep.Value = v; }
            }
        }
    }
}
