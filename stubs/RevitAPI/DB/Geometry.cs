// Stand-in for Revit's API (RevitAPI.dll): only what src/ calls; not Revit itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract partial class GeometryObject { }

    public abstract partial class Curve : GeometryObject
    {
        internal double P0, P1;
        internal bool Unbound;
        public virtual bool IsBound { get { return !Unbound; } }
        public Reference Reference { get; internal set; }
        internal abstract XYZ At(double t);
        internal abstract Curve Transformed(Transform t);
        public XYZ Evaluate(double p, bool normalized) { return At(normalized ? P0 + p * (P1 - P0) : p); }
        public XYZ GetEndPoint(int i) { return At(i == 0 ? P0 : P1); }
        public double GetEndParameter(int i) { return i == 0 ? P0 : P1; }
        /// <summary>
        /// Length here sums chords over 65 samples, with Line and Arc overriding it, so it comes
        /// out slightly short on curved shapes; Revit returns the exact length.
        /// </summary>
        public virtual double Length { get { var pts = Tessellate(); double l = 0; for (int i = 1; i < pts.Count; i++) l += pts[i].DistanceTo(pts[i - 1]); return l; } }
        public Reference GetEndPointReference(int i) { return Reference == null || !IsBound ? null : new Reference(Reference.ElementId, "POINT", i); }
        public Curve Clone() { return (Curve)MemberwiseClone(); }
        public void MakeUnbound() { Unbound = true; }
        /// <summary>
        /// Only the parameter range carries over, so an unbound curve comes back bound here, unlike
        /// Revit.
        /// </summary>
        public Curve CreateTransformed(Transform t) { var c = Transformed(t); c.P0 = P0; c.P1 = P1; return c; }
        public virtual IList<XYZ> Tessellate() { return Enumerable.Range(0, 65).Select(i => At(P0 + (P1 - P0) * i / 64)).ToList(); }
        /// <summary>
        /// The nearest point is picked from 257 samples, so Parameter and Distance are only as
        /// close as one sample step; Revit projects exactly.
        /// </summary>
        public IntersectionResult Project(XYZ p)
        {
            double best = P0, bd = double.MaxValue;
            for (int i = 0; i <= 256; i++) { var t = P0 + (P1 - P0) * i / 256; var d = At(t).DistanceTo(p); if (d < bd) { bd = d; best = t; } }
            return new IntersectionResult { XYZPoint = At(best), Parameter = best, Distance = bd };
        }
        public virtual double Distance(XYZ p) { return Project(p).Distance; }
    }

    public partial class Line : Curve
    {
        XYZ origin, dir;
        public static Line CreateBound(XYZ a, XYZ b)
        {
            // Revit rejects lines shorter than the application's ShortCurveTolerance; this stub
            // rejects only near-zero lengths.
            if (a.DistanceTo(b) < 1e-9) throw new Autodesk.Revit.Exceptions.ArgumentException("Curve length is too small.");
            return new Line { origin = a, dir = (b - a).Normalize(), P1 = a.DistanceTo(b) };
        }
        public XYZ Origin { get { return origin; } }
        public XYZ Direction { get { return dir; } }
        internal override XYZ At(double t) { return origin + dir * t; }
        internal override Curve Transformed(Transform t) { return new Line { origin = t.OfPoint(origin), dir = t.OfVector(dir) }; }
        public override double Length { get { return IsBound ? P1 - P0 : double.PositiveInfinity; } }
        public override IList<XYZ> Tessellate() { return new List<XYZ> { GetEndPoint(0), GetEndPoint(1) }; }
        public override double Distance(XYZ p)
        {
            var t = (p - origin).DotProduct(dir);
            if (IsBound) t = Math.Max(P0, Math.Min(P1, t));
            return At(t).DistanceTo(p);
        }
    }

    public partial class Arc : Curve
    {
        public XYZ Center { get; private set; }
        public double Radius { get; private set; }
        public XYZ XDirection { get; private set; }
        public XYZ YDirection { get; private set; }
        public XYZ Normal { get { return XDirection.CrossProduct(YDirection); } }
        public static Arc Create(XYZ center, double radius, double start, double end, XYZ x, XYZ y)
        {
            return new Arc { Center = center, Radius = radius, XDirection = x.Normalize(), YDirection = y.Normalize(), P0 = start, P1 = end };
        }
        public static Arc Create(Plane plane, double radius, double start, double end) { return Create(plane.Origin, radius, start, end, plane.XVec, plane.YVec); }
        public static Arc Create(XYZ a, XYZ b, XYZ onArc)
        {
            XYZ u = b - a, v = onArc - a, n = u.CrossProduct(v);
            if (n.GetLength() < 1e-9) throw new Autodesk.Revit.Exceptions.ArgumentException("The points are collinear.");
            var c = a + (n.CrossProduct(u) * v.DotProduct(v) + v.CrossProduct(n) * u.DotProduct(u)) / (2 * n.DotProduct(n));
            var x = (a - c).Normalize();
            var y = (onArc - a).CrossProduct(b - onArc).Normalize().CrossProduct(x);
            var arc = new Arc { Center = c, Radius = a.DistanceTo(c), XDirection = x, YDirection = y };
            arc.P1 = arc.Angle(b);
            return arc;
        }
        double Angle(XYZ p) { var d = p - Center; var t = Math.Atan2(d.DotProduct(YDirection), d.DotProduct(XDirection)); return t <= 1e-12 ? t + 2 * Math.PI : t; }
        internal override XYZ At(double t) { return Center + XDirection * (Radius * Math.Cos(t)) + YDirection * (Radius * Math.Sin(t)); }
        internal override Curve Transformed(Transform t) { return new Arc { Center = t.OfPoint(Center), Radius = Radius, XDirection = t.OfVector(XDirection), YDirection = t.OfVector(YDirection) }; }
        public override double Length { get { return Radius * Math.Abs(P1 - P0); } }
        public override bool IsBound { get { return !Unbound && Math.Abs(P1 - P0) < 2 * Math.PI - 1e-9; } }
    }

    public partial class Ellipse : Curve
    {
        public XYZ Center { get; private set; }
        public double RadiusX { get; private set; }
        public double RadiusY { get; private set; }
        public XYZ XDirection { get; private set; }
        public XYZ YDirection { get; private set; }
        public XYZ Normal { get { return XDirection.CrossProduct(YDirection); } }
        public static Ellipse Create(XYZ center, double rx, double ry, XYZ x, XYZ y, double start, double end)
        {
            return new Ellipse { Center = center, RadiusX = rx, RadiusY = ry, XDirection = x.Normalize(), YDirection = y.Normalize(), P0 = start, P1 = end };
        }
        internal override XYZ At(double t) { return Center + XDirection * (RadiusX * Math.Cos(t)) + YDirection * (RadiusY * Math.Sin(t)); }
        internal override Curve Transformed(Transform t) { return new Ellipse { Center = t.OfPoint(Center), RadiusX = RadiusX, RadiusY = RadiusY, XDirection = t.OfVector(XDirection), YDirection = t.OfVector(YDirection) }; }
        public override bool IsBound { get { return !Unbound && Math.Abs(P1 - P0) < 2 * Math.PI - 1e-9; } }
    }

    public partial class NurbSpline : Curve
    {
        public IList<XYZ> CtrlPoints { get; private set; }
        public DoubleArray Weights { get; private set; }
        public DoubleArray Knots { get; private set; }
        public int Degree { get; private set; }
        public bool isClosed { get; private set; }
        public bool isRational { get; private set; }
        public static NurbSpline Create(IList<XYZ> ctrl, IList<double> weights, IList<double> knots, int degree, bool closed, bool rational)
        {
            if (knots.Count != ctrl.Count + degree + 1 || weights.Count != ctrl.Count) throw new Autodesk.Revit.Exceptions.ArgumentException("Invalid NURBS definition.");
            return new NurbSpline { CtrlPoints = ctrl.ToList(), Weights = new DoubleArray(weights), Knots = new DoubleArray(knots), Degree = degree, isClosed = closed, isRational = rational, P0 = knots[degree], P1 = knots[ctrl.Count] };
        }
        internal override XYZ At(double t)
        {
            int n = CtrlPoints.Count, k = Degree;
            var kn = Knots.ToList();
            int s = k;
            while (s < n - 1 && t >= kn[s + 1]) s++;
            var d = Enumerable.Range(0, k + 1).Select(j => new[] { CtrlPoints[j + s - k].X, CtrlPoints[j + s - k].Y, CtrlPoints[j + s - k].Z, 1.0 }.Select(v => v * Weights[j + s - k]).ToArray()).ToArray();
            d = d.Select((a, j) => { a[3] = Weights[j + s - k]; return a; }).ToArray();
            for (int r = 1; r <= k; r++)
                for (int j = k; j >= r; j--)
                {
                    int i = j + s - k;
                    double den = kn[i + k + 1 - r] - kn[i], a = den == 0 ? 0 : (t - kn[i]) / den;
                    for (int c = 0; c < 4; c++) d[j][c] = (1 - a) * d[j - 1][c] + a * d[j][c];
                }
            return new XYZ(d[k][0] / d[k][3], d[k][1] / d[k][3], d[k][2] / d[k][3]);
        }
        internal override Curve Transformed(Transform t) { var c = (NurbSpline)MemberwiseClone(); c.CtrlPoints = CtrlPoints.Select(t.OfPoint).ToList(); return c; }
    }

    public partial class HermiteSpline : Curve
    {
        internal List<XYZ> Points = new List<XYZ>();
        /// <summary>
        /// Points are joined by straight segments here, whereas Revit's Hermite spline is a smooth
        /// curve through them.
        /// </summary>
        internal override XYZ At(double t)
        {
            int i = Math.Max(0, Math.Min(Points.Count - 2, (int)Math.Floor(t)));
            return Points[i] + (Points[i + 1] - Points[i]) * (t - i);
        }
        internal override Curve Transformed(Transform t) { return new HermiteSpline { Points = Points.Select(t.OfPoint).ToList() }; }
    }

    public partial class IntersectionResult
    {
        public XYZ XYZPoint { get; internal set; }
        public double Parameter { get; internal set; }
        public double Distance { get; internal set; }
    }

    public partial class Plane
    {
        public Plane(XYZ normal, XYZ origin)
        {
            Normal = normal.Normalize(); Origin = origin;
            XVec = (Math.Abs(Normal.Z) > 0.9 ? XYZ.BasisX - Normal * Normal.X : XYZ.BasisZ.CrossProduct(Normal)).Normalize();
            YVec = Normal.CrossProduct(XVec);
        }
        public Plane(XYZ x, XYZ y, XYZ origin) { XVec = x.Normalize(); YVec = y.Normalize(); Normal = XVec.CrossProduct(YVec).Normalize(); Origin = origin; }
        public XYZ Normal { get; }
        public XYZ Origin { get; }
        public XYZ XVec { get; }
        public XYZ YVec { get; }
    }

    public partial class Transform
    {
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
        public static Transform Identity { get { return new Transform(); } }
        public static Transform CreateTranslation(XYZ v) { return new Transform { Origin = v }; }
        public XYZ OfVector(XYZ v) { return BasisX * v.X + BasisY * v.Y + BasisZ * v.Z; }
        public XYZ OfPoint(XYZ p) { return Origin + OfVector(p); }
        public Transform Multiply(Transform r) { return new Transform { Origin = OfPoint(r.Origin), BasisX = OfVector(r.BasisX), BasisY = OfVector(r.BasisY), BasisZ = OfVector(r.BasisZ) }; }
    }

    public partial class DoubleArray : IEnumerable
    {
        readonly List<double> items;
        public DoubleArray() { items = new List<double>(); }
        internal DoubleArray(IEnumerable<double> v) { items = v.ToList(); }
        public int Size { get { return items.Count; } }
        public double this[int i] { get { return items[i]; } set { items[i] = value; } }
        public void Append(double d) { items.Add(d); }
        internal List<double> ToList() { return items; }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public enum SetComparisonResult { Disjoint, Overlap }

    public partial class IntersectionResultArray : IEnumerable
    {
        internal readonly List<IntersectionResult> Items = new List<IntersectionResult>();
        public int Size { get { return Items.Count; } }
        public IntersectionResult this[int i] { get { return Items[i]; } }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public partial class Options
    {
        public bool ComputeReferences { get; set; }
        public ViewDetailLevel DetailLevel { get; set; }
        public View View { get; set; }
    }

    public partial class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        internal readonly List<GeometryObject> Items = new List<GeometryObject>();
        public IEnumerator<GeometryObject> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class GeometryInstance : GeometryObject
    {
        internal GeometryElement Symbol = new GeometryElement();
        public Transform Transform { get; internal set; } = Transform.Identity;
        public GeometryElement GetInstanceGeometry()
        {
            var g = new GeometryElement();
            foreach (var o in Symbol) g.Items.Add(o is Curve c ? c.CreateTransformed(Transform) : o is Mesh m ? m.get_Transformed(Transform) : o);
            return g;
        }
    }

    public partial class Solid : GeometryObject
    {
        public FaceArray Faces { get; } = new FaceArray();
        public EdgeArray Edges { get; } = new EdgeArray();
        public double Volume { get; internal set; }
    }

    public partial class Face : GeometryObject
    {
        public Reference Reference { get; internal set; }
        public EdgeArrayArray EdgeLoops { get; } = new EdgeArrayArray();
        /// <summary>
        /// This stub always gives Disjoint with no results, while Revit intersects the curve with
        /// any kind of face.
        /// </summary>
        public virtual SetComparisonResult Intersect(Curve c, out IntersectionResultArray results) { results = new IntersectionResultArray(); return SetComparisonResult.Disjoint; }
    }

    public partial class PlanarFace : Face
    {
        public XYZ Origin { get; internal set; }
        public XYZ FaceNormal { get; internal set; }
        public XYZ Normal { get { return FaceNormal; } }
        public XYZ XVector { get; internal set; }
        public XYZ YVector { get { return FaceNormal.CrossProduct(XVector); } }
        public XYZ get_Vector(int i) { return i == 0 ? XVector : i == 1 ? YVector : FaceNormal; }
        /// <summary>
        /// This projects onto the unbounded plane, so it never gives null; Revit gives null when
        /// the projected point falls outside the face.
        /// </summary>
        public IntersectionResult Project(XYZ p)
        {
            var d = (p - Origin).DotProduct(FaceNormal);
            var q = p - FaceNormal * d;
            return new IntersectionResult { XYZPoint = q, Distance = Math.Abs(d) };
        }
        /// <summary>
        /// Only lines are handled, and only against the unbounded plane; Revit tests any curve
        /// against the face within its edges.
        /// </summary>
        public override SetComparisonResult Intersect(Curve c, out IntersectionResultArray results)
        {
            results = new IntersectionResultArray();
            if (c is Line l && Math.Abs(l.Direction.DotProduct(FaceNormal)) > 1e-12)
            {
                var t = (Origin - l.Origin).DotProduct(FaceNormal) / l.Direction.DotProduct(FaceNormal);
                if (!l.IsBound || (t >= l.P0 && t <= l.P1)) results.Items.Add(new IntersectionResult { XYZPoint = l.Origin + l.Direction * t, Parameter = t });
            }
            return results.Size > 0 ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
        }
    }

    public partial class Edge : GeometryObject
    {
        internal Curve C;
        internal Face[] Faces = new Face[2];
        public Reference Reference { get; internal set; }
        public Curve AsCurve() { return C; }
        public Face GetFace(int i) { return Faces[i]; }
    }

    public partial class FaceArray : IEnumerable
    {
        internal readonly List<Face> Items = new List<Face>();
        public int Size { get { return Items.Count; } }
        public bool IsEmpty { get { return Items.Count == 0; } }
        public Face get_Item(int i) { return Items[i]; }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public partial class EdgeArray : IEnumerable
    {
        internal readonly List<Edge> Items = new List<Edge>();
        public int Size { get { return Items.Count; } }
        public Edge get_Item(int i) { return Items[i]; }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public partial class EdgeArrayArray : IEnumerable
    {
        internal readonly List<EdgeArray> Items = new List<EdgeArray>();
        public int Size { get { return Items.Count; } }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public partial class Point : GeometryObject { }

    public partial class PolyLine : GeometryObject
    {
        internal List<XYZ> Points = new List<XYZ>();
        public IList<XYZ> GetCoordinates() { return Points.ToList(); }
    }

    public partial class Mesh : GeometryObject
    {
        internal List<XYZ> Vertices = new List<XYZ>();
        public Mesh get_Transformed(Transform t) { return new Mesh { Vertices = Vertices.Select(t.OfPoint).ToList() }; }
    }

    public partial class Profile : GeometryObject
    {
        public CurveArray Curves { get; } = new CurveArray();
    }
}
