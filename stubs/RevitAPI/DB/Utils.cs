// Stand-in for Revit's API (RevitAPI.dll): only what src/ calls; not Revit itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public static partial class ElementTransformUtils
    {
        public static void MoveElement(Document doc, ElementId id, XYZ v) { doc.GetElement(id).Apply(Transform.CreateTranslation(v)); }
        public static void RotateElement(Document doc, ElementId id, Line axis, double angle) { doc.GetElement(id).Apply(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin)); }
        /// <summary>
        /// Only family instances count as mirrorable here, while Revit also mirrors walls and most
        /// other model elements.
        /// </summary>
        public static bool CanMirrorElement(Document doc, ElementId id) { return doc.GetElement(id) is FamilyInstance; }
        public static void MirrorElement(Document doc, ElementId id, Plane plane) { MirrorElements(doc, new[] { id }, plane, true); }
        /// <summary>
        /// mirrorCopies is ignored and a mirrored copy is always made; Revit, given false, mirrors
        /// the given elements themselves.
        /// </summary>
        public static IList<ElementId> MirrorElements(Document doc, ICollection<ElementId> ids, Plane plane, bool mirrorCopies) { return ids.Select(id => Mirror(doc, id, plane)).ToList(); }
        static ElementId Mirror(Document doc, ElementId id, Plane plane)
        {
            if (!(doc.GetElement(id) is FamilyInstance fi)) throw new Autodesk.Revit.Exceptions.ArgumentException("The element cannot be mirrored.");
            XYZ n = plane.Normal;
            XYZ R(XYZ v) { return v - n * (2 * v.DotProduct(n)); }
            var m = new Transform { BasisX = R(XYZ.BasisX), BasisY = R(XYZ.BasisY), BasisZ = R(XYZ.BasisZ) };
            m.Origin = plane.Origin - m.OfPoint(plane.Origin);
            var copy = doc.Add(new FamilyInstance(fi.Symbol, doc.GetElement(fi.LevelId) as Level, fi.Location is LocationCurve lc ? new LocationCurve { Curve = lc.Curve } : (Location)new LocationPoint { Point = ((LocationPoint)fi.Location).Point }, fi.Host));
            copy.Basis = fi.Basis;
            foreach (var p in fi.Params.Where(p => p.Getter == null)) { var q = copy.Params.FirstOrDefault(x => x.Id == p.Id); if (q != null) q.Value = p.Value; }
            copy.Apply(m);
            return copy.Id;
        }
    }

    public static partial class HostObjectUtils
    {
        public static IList<Reference> GetBottomFaces(HostObject host)
        {
            return host.get_Geometry(new Options()).OfType<Solid>().SelectMany(s => s.Faces.Items).Where(f => f.Reference.Index == 1).Select(f => f.Reference).ToList();
        }
    }

    public static partial class InstanceVoidCutUtils
    {
        public static void AddInstanceVoidCut(Document doc, Element element, Element cutting) { element.Cuts.Add(cutting.Id); }
    }

    public partial class CombinableElementArray : IEnumerable
    {
        internal readonly List<CombinableElement> Items = new List<CombinableElement>();
        public int Size { get { return Items.Count; } }
        public bool IsEmpty { get { return Items.Count == 0; } }
        public void Append(CombinableElement e) { Items.Add(e); }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public partial class GeomCombination : CombinableElement
    {
        public CombinableElementArray AllMembers { get; internal set; } = new CombinableElementArray();
    }

    public partial class Document
    {
        public GeomCombination CombineElements(CombinableElementArray members)
        {
            if (members.Size < 2) throw new Autodesk.Revit.Exceptions.ArgumentException("At least two elements are needed.");
            var g = Add(new GeomCombination());
            foreach (CombinableElement e in members) g.AllMembers.Append(e);
            return g;
        }
    }

    public partial class ModelText : GenericForm
    {
        public string Text { get; set; } = "";
    }

    public partial class Transform
    {
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            var k = axis.Normalize();
            double c = Math.Cos(angle), s = Math.Sin(angle);
            XYZ Rot(XYZ v) { return v * c + k.CrossProduct(v) * s + k * (k.DotProduct(v) * (1 - c)); }
            var t = new Transform { BasisX = Rot(XYZ.BasisX), BasisY = Rot(XYZ.BasisY), BasisZ = Rot(XYZ.BasisZ) };
            t.Origin = origin - t.OfVector(origin);
            return t;
        }
    }

    static class Moves
    {
        internal static Plane Of(this Plane p, Transform t) { return new Plane(t.OfVector(p.XVec), t.OfVector(p.YVec), t.OfPoint(p.Origin)); }
    }

    public partial class Element
    {
        internal readonly List<ElementId> Cuts = new List<ElementId>();
        internal virtual void Apply(Transform t)
        {
            if (Location is LocationPoint lp) lp.Point = t.OfPoint(lp.Point);
            else if (Location is LocationCurve lc) lc.Curve = lc.Curve.CreateTransformed(t);
            foreach (var d in Dependents) Document.GetElement(d)?.Apply(t);
        }
    }

    public partial class FamilyInstance
    {
        internal Transform Basis = Transform.Identity;
        internal override void Apply(Transform t)
        {
            Basis = new Transform { BasisX = t.OfVector(Basis.BasisX), BasisY = t.OfVector(Basis.BasisY), BasisZ = t.OfVector(Basis.BasisZ) };
            if (Location is LocationPoint lp) lp.Rotation = Math.Atan2(Basis.BasisX.Y, Basis.BasisX.X);
            base.Apply(t);
        }
    }

    public partial class ReferencePlane
    {
        internal override void Apply(Transform t) { BubbleEnd = t.OfPoint(BubbleEnd); FreeEnd = t.OfPoint(FreeEnd); Normal = t.OfVector(Normal); }
    }

    public partial class CurveElement
    {
        internal override void Apply(Transform t) { GeometryCurve = GeometryCurve.CreateTransformed(t); }
    }

    public partial class SketchPlane
    {
        internal override void Apply(Transform t) { Plane = Plane.Of(t); }
    }

    public partial class Sketch
    {
        internal override void Apply(Transform t)
        {
            SketchPlane = Document.Add(new SketchPlane { Name = SketchPlane.Name, Plane = SketchPlane.GetPlane().Of(t) });
            base.Apply(t);
            foreach (CurveArray loop in Profile) for (int i = 0; i < loop.Size; i++) loop[i] = ((CurveElement)Document.GetElement(loop[i].Reference)).GeometryCurve;
        }
    }

    public partial class Level
    {
        internal override void Apply(Transform t) { Elevation = t.OfPoint(new XYZ(0, 0, Elevation)).Z; }
    }

    public partial class Grid
    {
        internal override void Apply(Transform t) { Curve = Curve.CreateTransformed(t); }
    }
}
