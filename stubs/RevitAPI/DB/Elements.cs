// Stand-in for Revit's API (RevitAPI.dll): only what src/ calls; not Revit itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Location { }

    public partial class LocationPoint : Location
    {
        public XYZ Point { get; set; }
        public double Rotation { get; internal set; }
    }

    public partial class LocationCurve : Location
    {
        public Curve Curve { get; set; }
    }

    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }
    /// <summary>
    /// Only two view families are defined here, whereas Revit's ViewFamily has many more.
    /// </summary>
    public enum ViewFamily { ThreeDimensional = 102, FloorPlan = 109 }

    public partial class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; internal set; }
    }

    public partial class View : Element
    {
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Undefined;
        public bool IsTemplate { get; internal set; }
        public XYZ ViewDirection { get; internal set; } = XYZ.BasisZ;
        public XYZ RightDirection { get; internal set; } = XYZ.BasisX;
        public XYZ UpDirection { get; internal set; } = XYZ.BasisY;
        public SketchPlane SketchPlane { get; set; }
    }

    public partial class View3D : View { }

    public partial class ViewPlan : View
    {
        public static ViewPlan Create(Document doc, ElementId viewFamilyTypeId, ElementId levelId)
        {
            var v = doc.Add(new ViewPlan { TypeId = viewFamilyTypeId, LevelId = levelId });
            v.Name = doc.GetElement(levelId)?.Name ?? "";
            return v;
        }
    }

    public partial class Reference
    {
        internal Reference(ElementId id, string kind = null, int index = 0) { ElementId = id; Kind = kind; Index = index; }
        internal string Kind;
        internal int Index;
        internal Plane Plane;
        public ElementId ElementId { get; }
        public string ConvertToStableRepresentation(Document doc)
        {
            var uid = doc.GetElement(ElementId)?.UniqueId ?? ElementId.ToString();
            return Kind == null ? uid : uid + ":" + Index + ":" + Kind;
        }
    }

    public partial class ReferenceArray : IEnumerable
    {
        readonly List<Reference> items = new List<Reference>();
        public int Size { get { return items.Count; } }
        public bool IsEmpty { get { return items.Count == 0; } }
        [System.Runtime.CompilerServices.IndexerName("At")]
        public Reference this[int i] { get { return items[i]; } }
        public Reference get_Item(int i) { return items[i]; }
        public void Append(Reference r) { items.Add(r); }
        public void Clear() { items.Clear(); }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public partial class CurveArray : IEnumerable
    {
        internal readonly List<Curve> Items = new List<Curve>();
        public int Size { get { return Items.Count; } }
        public bool IsEmpty { get { return Items.Count == 0; } }
        [System.Runtime.CompilerServices.IndexerName("At")]
        public Curve this[int i] { get { return Items[i]; } set { Items[i] = value; } }
        public Curve get_Item(int i) { return Items[i]; }
        public void Append(Curve c) { Items.Add(c); }
        public void Clear() { Items.Clear(); }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public partial class CurveArrArray : IEnumerable
    {
        internal readonly List<CurveArray> Items = new List<CurveArray>();
        public int Size { get { return Items.Count; } }
        public bool IsEmpty { get { return Items.Count == 0; } }
        [System.Runtime.CompilerServices.IndexerName("At")]
        public CurveArray this[int i] { get { return Items[i]; } }
        public CurveArray get_Item(int i) { return Items[i]; }
        public void Append(CurveArray c) { Items.Add(c); }
        public void Clear() { Items.Clear(); }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public partial class LevelType : ElementType { }

    public partial class Level : Element
    {
        public double Elevation { get; set; }
        public double ProjectElevation { get { return Elevation; } }
        public Reference PlaneReference { get { return new Reference(Id) { Plane = new Plane(XYZ.BasisZ, new XYZ(0, 0, Elevation)) }; } }
        public override string Name
        {
            get { return base.Name; }
            set
            {
                if (Document != null && new FilteredElementCollector(Document).OfClass(typeof(Level)).Any(e => e != this && e.Name == value)) throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
                base.Name = value;
            }
        }
    }

    public partial class GridType : ElementType { }

    public partial class Grid : Element
    {
        public Curve Curve { get; internal set; }
        public override string Name
        {
            get { return base.Name; }
            set
            {
                if (Document != null && new FilteredElementCollector(Document).OfClass(typeof(Grid)).Any(e => e != this && e.Name == value)) throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
                base.Name = value;
            }
        }
    }

    public partial class SketchPlane : Element
    {
        internal Plane Plane;
        public Plane GetPlane() { return Plane; }
        public static SketchPlane Create(Document doc, Plane plane) { return doc.Add(new SketchPlane { Plane = plane }); }
        public static SketchPlane Create(Document doc, Reference r)
        {
            // Only a reference that carries a plane, such as one from Level.PlaneReference or
            // ReferencePlane.Reference, or one to a ReferencePlane element is accepted; a planar
            // face reference throws here, though Revit accepts one.
            var p = r.Plane ?? (doc.GetElement(r.ElementId) as ReferencePlane)?.GetPlane();
            if (p == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The reference is not planar.");
            var sp = doc.Add(new SketchPlane { Plane = p });
            sp.Name = doc.GetElement(r.ElementId)?.Name ?? "";
            return sp;
        }
    }

    public partial class ReferencePlane : Element
    {
        internal ReferencePlane()
        {
            AddParam(BuiltInParameter.ELEM_REFERENCE_NAME, StorageType.Integer, 0);
            AddParam(BuiltInParameter.DATUM_DEFINE_ORIGIN, StorageType.Integer, 0);
            AddParam(BuiltInParameter.DATUM_EDITABLE, StorageType.Integer, 0);
            var t = AddParam(BuiltInParameter.DATUM_TEXT, StorageType.String);
            t.Getter = () => Name;
            t.Setter = v => Name = (string)v;
        }
        public XYZ BubbleEnd { get; internal set; }
        public XYZ FreeEnd { get; internal set; }
        public XYZ Normal { get; internal set; }
        public XYZ Direction { get { return (FreeEnd - BubbleEnd).Normalize(); } }
        public Plane Plane { get { return GetPlane(); } }
        public Plane GetPlane() { return new Plane(Direction, Normal.CrossProduct(Direction), BubbleEnd); }
        public Reference Reference { get { return new Reference(Id) { Plane = GetPlane() }; } }
        public void Flip() { Normal = Normal.Negate(); }
    }

    public partial class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    public partial class Material : Element
    {
        public Color Color { get; set; } = new Color(127, 127, 127);
        /// <summary>
        /// Transparency takes any int here, whereas Revit rejects values outside 0 to 100.
        /// </summary>
        public int Transparency { get; set; }
        public int Shininess { get; set; }
        public int Smoothness { get; set; }
        public string MaterialClass { get; set; } = "";
        public static ElementId Create(Document doc, string name)
        {
            if (new FilteredElementCollector(doc).OfClass(typeof(Material)).Any(e => e.Name == name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
            return doc.Add(new Material { Name = name }).Id;
        }
    }

    public partial class AppearanceAssetElement : Element { }

    /// <summary>
    /// Each of these enums holds a single value, whereas Revit's define several placements, colour
    /// modes and units.
    /// </summary>
    public enum ImportPlacement { Origin }
    public enum ImportColorMode { BlackAndWhite }
    public enum ImportUnit { Millimeter }

    public partial class DWGImportOptions
    {
        internal XYZ RefPoint;
        public ImportPlacement Placement { get; set; }
        public ImportColorMode ColorMode { get; set; }
        public ImportUnit Unit { get; set; }
        public void SetRefPoint(XYZ p) { RefPoint = p; }
    }

    public partial class ImportInstance : Element
    {
        internal ImportInstance()
        {
            AddParam(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM, StorageType.ElementId, ElementId.InvalidElementId);
            AddParam(BuiltInParameter.INSTANCE_ELEVATION_TO_LEVEL_PARAM, StorageType.Double, 0.0, ParameterType.Length);
        }
        internal string Path;
        internal DWGImportOptions Options;
        // The converter stand-in writes the element itself as the .dwg file: the "x,y,z" points it lists, in
        // millimetres, are the vertices of one mesh.
        public override GeometryElement get_Geometry(Options o)
        {
            // The geometry is a single Mesh placed directly in the GeometryElement, whereas Revit
            // wraps an import instance's geometry in a GeometryInstance.
            var mesh = new Mesh();
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(System.IO.File.ReadAllText(Path), @"(-?[\d.]+),(-?[\d.]+),(-?[\d.]+)"))
                mesh.Vertices.Add(new XYZ(double.Parse(m.Groups[1].Value), double.Parse(m.Groups[2].Value), double.Parse(m.Groups[3].Value)) / 304.8 + (Options.RefPoint ?? XYZ.Zero));
            var g = new GeometryElement();
            g.Items.Add(mesh);
            return g;
        }
    }

    public partial class DirectShape : Element
    {
        internal List<GeometryObject> Shape = new List<GeometryObject>();
        public static DirectShape CreateElement(Document doc, ElementId categoryId) { return doc.Add(new DirectShape { Category = Category.GetCategory(doc, categoryId) }); }
        /// <summary>
        /// The shape list is stored as given, with no check that it is valid for the element's
        /// category as Revit makes.
        /// </summary>
        public void SetShape(IList<GeometryObject> shape) { Shape = shape.ToList(); }
        public override GeometryElement get_Geometry(Options o) { var g = new GeometryElement(); g.Items.AddRange(Shape); return g; }
    }

    public partial class Opening : Element
    {
        internal Opening() { AddParam(BuiltInParameter.HOST_LEVEL_PARAM, StorageType.ElementId, null, ParameterType.Invalid, true).Getter = () => Host?.LevelId; }
        public Element Host { get; internal set; }
        public CurveArray BoundaryCurves { get; internal set; }
        public bool IsRectBoundary { get; internal set; }
        public IList<XYZ> BoundaryRect { get; internal set; }
    }

    public enum ConnectorProfileType { Round, Rectangular, Oval }
}
