// Stand-in for Revit's API (RevitAPI.dll): only what src/ calls; not Revit itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class CompoundStructure
    {
        internal List<double> Widths = new List<double>();
        public int LayerCount { get { return Widths.Count; } }
        public double GetWidth() { return Widths.Sum(); }
        public double GetLayerWidth(int i) { return Widths[i]; }
        public void SetLayerWidth(int i, double w) { Widths[i] = w; }
    }

    public partial class HostObjAttributes : ElementType
    {
        internal CompoundStructure Structure = new CompoundStructure();
        public CompoundStructure GetCompoundStructure() { return new CompoundStructure { Widths = Structure.Widths.ToList() }; }
        public void SetCompoundStructure(CompoundStructure cs) { Structure = new CompoundStructure { Widths = cs.Widths.ToList() }; }
        internal override void Reset() { Structure = GetCompoundStructure(); }
    }

    public enum WallKind { Unknown = -1, Basic, Curtain, Stacked }

    public partial class WallType : HostObjAttributes
    {
        public WallKind Kind { get; internal set; }
        public double Width { get { return Structure.GetWidth(); } }
    }

    public partial class FloorType : HostObjAttributes
    {
        public bool IsFoundationSlab { get; internal set; }
        public double DefaultThickness { get { return Structure.GetWidth(); } }
    }

    public partial class RoofType : HostObjAttributes { }

    public partial class HostObject : Element
    {
        internal Sketch Sketch;
    }

    public enum WallLocationLine { WallCenterline = 0 }

    public partial class Wall : HostObject
    {
        internal Wall()
        {
            foreach (var b in new[] { BuiltInParameter.WALL_BASE_OFFSET, BuiltInParameter.WALL_TOP_OFFSET, BuiltInParameter.WALL_USER_HEIGHT_PARAM })
                AddParam(b, StorageType.Double, 0.0, ParameterType.Length);
            AddParam(BuiltInParameter.WALL_HEIGHT_TYPE, StorageType.ElementId, ElementId.InvalidElementId);
            foreach (var b in new[] { BuiltInParameter.WALL_KEY_REF_PARAM, BuiltInParameter.WALL_STRUCTURAL_USAGE_PARAM, BuiltInParameter.FUNCTION_PARAM, BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL, BuiltInParameter.ELEM_PARTITION_PARAM })
                AddParam(b, StorageType.Integer, 0);
        }
        internal IList<Curve> Profile;
        public WallType WallType { get { return Document.GetElement(TypeId) as WallType; } set { TypeId = value.Id; } }
        public double Width { get { return WallType?.Width ?? 0; } }
        public XYZ Orientation
        {
            get
            {
                var c = (Location as LocationCurve)?.Curve;
                return c == null ? XYZ.BasisY : XYZ.BasisZ.CrossProduct((c.GetEndPoint(1) - c.GetEndPoint(0)).Normalize()).Negate();
            }
        }
        static WallType DefaultType(Document doc) { return new FilteredElementCollector(doc).OfClass(typeof(WallType)).FirstElement() as WallType; }
        public static Wall Create(Document doc, Curve curve, ElementId levelId, bool structural)
        {
            var w = doc.Add(new Wall { Location = new LocationCurve { Curve = curve }, LevelId = levelId, TypeId = DefaultType(doc)?.Id ?? ElementId.InvalidElementId });
            w.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).Value = 10.0;
            w.Category = Category.GetCategory(doc, BuiltInCategory.OST_Walls);
            w.get_Parameter(BuiltInParameter.WALL_STRUCTURAL_USAGE_PARAM).Value = structural ? 1 : 0;
            return w;
        }
        /// <summary>
        /// Only the first profile curve becomes the location line here, whereas Revit builds the
        /// wall's shape from the whole profile.
        /// </summary>
        public static Wall Create(Document doc, IList<Curve> profile, ElementId wallTypeId, ElementId levelId, bool structural)
        {
            var w = Create(doc, profile[0], levelId, structural);
            w.TypeId = wallTypeId;
            w.Profile = profile.ToList();
            return w;
        }
    }

    public partial class Floor : HostObject
    {
        internal Floor()
        {
            AddParam(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, StorageType.Double, 0.0, ParameterType.Length);
            foreach (var b in new[] { BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL, BuiltInParameter.ROOF_SLOPE_ARROW_SHOW, BuiltInParameter.ELEM_CATEGORY_PARAM_MT })
                AddParam(b, StorageType.Integer, 0);
            var t = AddParam(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM, StorageType.Double, null, ParameterType.Length, true);
            t.Getter = () => FloorType?.DefaultThickness ?? 0;
        }
        public FloorType FloorType { get { return Document?.GetElement(TypeId) as FloorType; } set { TypeId = value.Id; } }
        /// <summary>
        /// Options are ignored here and references are always set, while Revit honours them, for
        /// example computing references only when asked.
        /// </summary>
        public override GeometryElement get_Geometry(Options o)
        {
            var top = (Document.GetElement(LevelId) as Level)?.Elevation ?? 0;
            top += get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble();
            return Prism.Build(this, Sketch.Profile, Sketch.Profile, new Plane(XYZ.BasisZ, XYZ.Zero), top - get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM).AsDouble(), top);
        }
    }

    public partial class RoofBase : HostObject
    {
        internal RoofBase()
        {
            AddParam(BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM, StorageType.Double, 0.0, ParameterType.Length);
            AddParam(BuiltInParameter.ELEM_PARTITION_PARAM, StorageType.Integer, 0);
        }
        public RoofType RoofType { get { return Document?.GetElement(TypeId) as RoofType; } set { TypeId = value.Id; } }
    }

    public partial class FootPrintRoof : RoofBase
    {
        internal readonly Dictionary<int, (bool defines, double slope, double offset)> Slopes = new Dictionary<int, (bool, double, double)>();
        (bool defines, double slope, double offset) S(ModelCurve c) { return Slopes.TryGetValue(c.Id.IntegerValue, out var s) ? s : default; }
        public void set_DefinesSlope(ModelCurve c, bool v) { var s = S(c); s.defines = v; Slopes[c.Id.IntegerValue] = s; }
        public void set_SlopeAngle(ModelCurve c, double v) { var s = S(c); s.slope = v; Slopes[c.Id.IntegerValue] = s; }
        public void set_Offset(ModelCurve c, double v) { var s = S(c); s.offset = v; Slopes[c.Id.IntegerValue] = s; }
    }

    public partial class ModelCurveArray : IEnumerable
    {
        internal readonly List<ModelCurve> Items = new List<ModelCurve>();
        public int Size { get { return Items.Count; } }
        public void Append(ModelCurve c) { Items.Add(c); }
        public ModelCurveArrayIterator ForwardIterator() { return new ModelCurveArrayIterator(Items); }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public partial class ModelCurveArrayIterator
    {
        readonly List<ModelCurve> items;
        int pos = -1;
        internal ModelCurveArrayIterator(List<ModelCurve> items) { this.items = items; }
        public void Reset() { pos = -1; }
        public bool MoveNext() { return ++pos < items.Count; }
        public object Current { get { return items[pos]; } }
    }
}
