// Stand-in for Revit's API (RevitAPI.dll): only what src/ calls; not Revit itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class CurveElement : Element
    {
        internal const int ReferenceLinesCategory = -2000083, LinesCategory = -2000051;
        Curve curve;
        public Curve GeometryCurve
        {
            get { var c = curve.Clone(); c.Reference = new Reference(Id); return c; }
            set { curve = value.Clone(); }
        }
        public SketchPlane SketchPlane { get; set; }
        internal static CurveElement For(Curve c, bool detail)
        {
            CurveElement e = detail ? (CurveElement)new DetailCurve()
                : c is Line ? new ModelLine() : c is Arc ? new ModelArc() : c is Ellipse ? new ModelEllipse()
                : c is NurbSpline ? new ModelNurbSpline() : c is HermiteSpline ? (CurveElement)new ModelHermiteSpline() : new ModelCurve();
            e.GeometryCurve = c;
            return e;
        }
        public override GeometryElement get_Geometry(Options o) { var g = new GeometryElement(); g.Items.Add(GeometryCurve); return g; }
    }

    public partial class ModelCurve : CurveElement
    {
        internal ModelCurve() { AddParam(BuiltInParameter.CURVE_IS_REFERENCE_LINE, StorageType.Integer, 0, ParameterType.YesNo, true); }
        public void ChangeToReferenceLine()
        {
            Category = Document.Settings.Categories.Get(ReferenceLinesCategory, "Reference Lines");
            get_Parameter(BuiltInParameter.CURVE_IS_REFERENCE_LINE).Value = 1;
            AddParam(BuiltInParameter.REFERENCE_LINE_IS_REFERENCE, StorageType.Integer, 0);
        }
    }

    public partial class ModelLine : ModelCurve { }

    public partial class ModelArc : ModelCurve
    {
        public Reference CenterPointReference { get { return new Reference(Id, "POINT", 2); } }
    }

    public partial class ModelEllipse : ModelCurve { }
    public partial class ModelNurbSpline : ModelCurve { }
    public partial class ModelHermiteSpline : ModelCurve { }
    public partial class DetailCurve : CurveElement { }

    public partial class Sketch : Element
    {
        public SketchPlane SketchPlane { get; internal set; }
        public CurveArrArray Profile { get; internal set; } = new CurveArrArray();
    }

    public partial class Path3d : Element
    {
        public CurveArrArray AllCurveLoops { get; internal set; } = new CurveArrArray();
    }

    public partial class CombinableElement : Element { }

    public partial class GenericForm : CombinableElement
    {
        internal GenericForm()
        {
            AddParam(BuiltInParameter.SPECIALIZED_API_POST_HOST_PARAMETERS, StorageType.Integer, 8192 | 16384 | 32768);
            AddParam(BuiltInParameter.MATERIAL_ID_PARAM, StorageType.ElementId, ElementId.InvalidElementId, ParameterType.Material);
        }
        public bool IsSolid { get; internal set; }
    }

    public partial class Extrusion : GenericForm
    {
        internal Extrusion()
        {
            Bind(BuiltInParameter.EXTRUSION_START_PARAM, () => StartOffset, v => StartOffset = v);
            Bind(BuiltInParameter.EXTRUSION_END_PARAM, () => EndOffset, v => EndOffset = v);
        }
        public Sketch Sketch { get; internal set; }
        public double StartOffset { get; set; }
        public double EndOffset { get; set; }
        public override GeometryElement get_Geometry(Options o) { return Prism.Build(this, Sketch.Profile, Sketch.Profile, Sketch.SketchPlane.GetPlane(), StartOffset, EndOffset); }
    }

    public partial class Blend : GenericForm
    {
        internal VertexIndexPairArray Map = new VertexIndexPairArray();
        internal Blend()
        {
            Bind(BuiltInParameter.BLEND_STARTOFFSET_PARAM, () => BottomOffset, v => BottomOffset = v);
            Bind(BuiltInParameter.BLEND_ENDOFFSET_PARAM, () => TopOffset, v => TopOffset = v);
            AddParam(BuiltInParameter.DPART_MATERIAL_ID_PARAM, StorageType.ElementId, ElementId.InvalidElementId, ParameterType.Material);
        }
        public Sketch TopSketch { get; internal set; }
        public Sketch BottomSketch { get; internal set; }
        public double TopOffset { get; set; }
        public double BottomOffset { get; set; }
        public VertexIndexPairArray GetVertexConnectionMap() { return Map; }
        public void SetVertexConnectionMap(VertexIndexPairArray map) { Map = map; }
        public override GeometryElement get_Geometry(Options o) { return Prism.Build(this, BottomSketch.Profile, TopSketch.Profile, BottomSketch.SketchPlane.GetPlane(), BottomOffset, TopOffset); }
    }

    public partial class Revolution : GenericForm
    {
        internal Revolution()
        {
            Bind(BuiltInParameter.REVOLUTION_START_ANGLE, () => StartAngle, v => StartAngle = v, ParameterType.Angle);
            Bind(BuiltInParameter.REVOLTION_END_ANGLE, () => EndAngle, v => EndAngle = v, ParameterType.Angle);
            AddParam(BuiltInParameter.ELEM_MATERIAL_COMMON_PARAM, StorageType.ElementId, ElementId.InvalidElementId, ParameterType.Material);
        }
        public Sketch Sketch { get; internal set; }
        public ModelLine Axis { get; internal set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
    }

    public partial class Sweep : GenericForm
    {
        public Sketch ProfileSketch { get; internal set; }
        public Sketch PathSketch { get; internal set; }
        public Path3d Path3d { get; internal set; }
        public FamilySymbolProfile ProfileSymbol { get; internal set; }
        public bool IsTrajectorySegmentationEnabled { get; set; }
        public double MaxSegmentAngle { get; set; } = Math.PI / 12;
    }

    public partial class SweptBlend : GenericForm
    {
        internal VertexIndexPairArray Map = new VertexIndexPairArray();
        public Sketch TopSketch { get; internal set; }
        public Sketch BottomSketch { get; internal set; }
        public Sketch PathSketch { get; internal set; }
        public Curve SelectedPath { get; internal set; }
        public FamilySymbolProfile TopProfileSymbol { get; internal set; }
        public FamilySymbolProfile BottomProfileSymbol { get; internal set; }
        public void SetVertexConnectionMap(VertexIndexPairArray map) { Map = map; }
        public VertexIndexPairArray GetVertexConnectionMap() { return Map; }
    }

    public enum ProfilePlaneLocation { Start }

    public partial class SweepProfile { }

    public partial class CurveLoopsProfile : SweepProfile
    {
        public CurveArrArray Profile { get; internal set; }
    }

    public partial class FamilySymbolProfile : SweepProfile
    {
        public FamilySymbol Profile { get; internal set; }
        public double Angle { get; set; }
        public bool IsFlipped { get; set; }
        public double XOffset { get; set; }
        public double YOffset { get; set; }
    }

    public partial class VertexIndexPair
    {
        public VertexIndexPair(int top, int bottom) { Top = top; Bottom = bottom; }
        public int Top { get; set; }
        public int Bottom { get; set; }
    }

    public partial class VertexIndexPairArray : IEnumerable
    {
        internal readonly List<VertexIndexPair> Items = new List<VertexIndexPair>();
        public int Size { get { return Items.Count; } }
        public bool IsEmpty { get { return Items.Count == 0; } }
        public VertexIndexPair get_Item(int i) { return Items[i]; }
        public void Append(VertexIndexPair p) { Items.Add(p); }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public enum DimensionShape { Linear, Angular, Radial, Diameter }

    public partial class DimensionSegmentArray : IEnumerable
    {
        internal readonly List<object> Items = new List<object>();
        public int Size { get { return Items.Count; } }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public partial class Dimension : Element
    {
        public ReferenceArray References { get; internal set; } = new ReferenceArray();
        public Curve Curve { get; internal set; }
        public View View { get; internal set; }
        public DimensionShape DimensionShape { get; internal set; }
        public FamilyParameter FamilyLabel { get; set; }
        public bool IsLocked { get; set; }
        public bool AreSegmentsEqual { get; set; }
        public int NumberOfSegments { get { return References.Size > 2 ? References.Size - 1 : 0; } }
        public DimensionSegmentArray Segments { get { var a = new DimensionSegmentArray(); for (int i = 0; i < NumberOfSegments; i++) a.Items.Add(i); return a; } }
        internal double? Measured;
        public double? Value { get { return NumberOfSegments > 0 ? null : Measured; } }
    }
}
