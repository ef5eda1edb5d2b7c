// Stand-in for Revit's API (RevitAPI.dll): only what src/ calls; not Revit itself.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public partial class Application
    {
        public CurveArray NewCurveArray() { return new CurveArray(); }
        public CurveArrArray NewCurveArrArray() { return new CurveArrArray(); }
        public Plane NewPlane(XYZ xVec, XYZ yVec, XYZ origin) { return new Plane(xVec, yVec, origin); }
        public Plane NewPlane(XYZ normal, XYZ origin) { return new Plane(normal, origin); }
        public CurveLoopsProfile NewCurveLoopsProfile(CurveArrArray profile) { return new CurveLoopsProfile { Profile = profile }; }
        public FamilySymbolProfile NewFamilySymbolProfile(FamilySymbol symbol) { return new FamilySymbolProfile { Profile = symbol }; }
    }

    public partial class ItemFactoryBase
    {
        internal readonly DB.Document Doc;
        internal ItemFactoryBase(DB.Document doc) { Doc = doc; }

        internal T Add<T>(T e, BuiltInCategory cat = BuiltInCategory.INVALID) where T : Element
        {
            Doc.Add(e);
            if (cat != BuiltInCategory.INVALID) e.Category = Category.GetCategory(Doc, cat);
            return e;
        }

        internal CurveElement AddCurve(Curve c, SketchPlane sp, Element owner, bool detail = false)
        {
            var e = Add(CurveElement.For(c, detail));
            e.SketchPlane = sp;
            e.Category = Doc.Settings.Categories.Get(CurveElement.LinesCategory, "Lines");
            owner?.Dependents.Add(e.Id);
            return e;
        }

        internal Sketch NewSketch(SketchPlane sp, IEnumerable<IEnumerable<Curve>> loops, Element owner)
        {
            var sk = Add(new Sketch { SketchPlane = sp, Name = "Sketch" });
            foreach (var loop in loops)
            {
                var arr = new CurveArray();
                foreach (var c in loop)
                {
                    var ce = AddCurve(c, sp, sk);
                    ce.Category = Category.GetCategory(Doc, BuiltInCategory.OST_SketchLines);
                    arr.Append(ce.GeometryCurve);
                }
                sk.Profile.Append(arr);
            }
            owner?.Dependents.Add(sk.Id);
            return sk;
        }

        public ReferencePlane NewReferencePlane(XYZ bubbleEnd, XYZ freeEnd, XYZ cutVec, View view)
        {
            var n = (freeEnd - bubbleEnd).CrossProduct(cutVec);
            if (n.IsZeroLength()) throw new Autodesk.Revit.Exceptions.ArgumentException("The vectors are parallel.");
            return Add(new ReferencePlane { BubbleEnd = bubbleEnd, FreeEnd = freeEnd, Normal = n.Normalize() });
        }

        public ModelCurve NewModelCurve(Curve c, SketchPlane sp) { return (ModelCurve)AddCurve(c, sp, null); }
        public DetailCurve NewDetailCurve(View view, Curve c) { var d = (DetailCurve)AddCurve(c, view.SketchPlane, null, true); d.OwnerViewId = view.Id; return d; }

        Dimension NewDim(View view, Curve curve, ReferenceArray refs, DimensionShape shape, BuiltInCategory cat, double? value)
        {
            var d = Add(new Dimension { View = view, Curve = curve, References = refs, DimensionShape = shape, Measured = value }, cat);
            d.Name = "Dimension";
            return d;
        }

        internal static ReferenceArray Refs(params Reference[] rs) { var a = new ReferenceArray(); foreach (var r in rs) a.Append(r); return a; }

        public Dimension NewDimension(View view, Line line, ReferenceArray refs)
        {
            var l = (Line)line.Clone();
            l.MakeUnbound();
            double? v = refs.Size == 2 ? Math.Abs(Doc.PointOf(refs[1]).Subtract(Doc.PointOf(refs[0])).DotProduct(line.Direction)) : (double?)null;
            return NewDim(view, l, refs, DimensionShape.Linear, BuiltInCategory.OST_Dimensions, v);
        }

        public Dimension NewAlignment(View view, Reference a, Reference b)
        {
            var d = NewDim(view, null, Refs(a, b), DimensionShape.Linear, BuiltInCategory.OST_Constraints, null);
            d.IsLocked = true;
            return d;
        }

        /// <summary>
        /// The structural type argument is ignored here, as in the other NewFamilyInstance
        /// overloads of this stub; Revit uses it to set the instance's structural type.
        /// </summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, StructuralType type)
        {
            return Add(new FamilyInstance(symbol, Doc.GetElement(host.LevelId) as Level, new LocationPoint { Point = location }, host));
        }

        /// <summary>
        /// The view argument is ignored and no owner view is set in this stub; Revit makes the
        /// instance an element of that view.
        /// </summary>
        public FamilyInstance NewFamilyInstance(Line line, FamilySymbol symbol, View view)
        {
            return Add(new FamilyInstance(symbol, null, new LocationCurve { Curve = line }, null));
        }
    }

    public partial class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(DB.Document doc) : base(doc) { }

        T Form<T>(T f, bool isSolid) where T : GenericForm
        {
            f.IsSolid = isSolid;
            Add(f);
            f.Category = Doc.OwnerFamily?.FamilyCategory;
            return f;
        }

        static IEnumerable<IEnumerable<Curve>> Loops(CurveArrArray a) { return a.Items.Select(l => l.Items); }

        public Extrusion NewExtrusion(bool isSolid, CurveArrArray profile, SketchPlane sp, double end)
        {
            var e = Form(new Extrusion { EndOffset = end }, isSolid);
            e.Sketch = NewSketch(sp, Loops(profile), e);
            return e;
        }

        public Blend NewBlend(bool isSolid, CurveArray top, CurveArray bottom, SketchPlane sp)
        {
            var pl = sp.GetPlane();
            var offset = (top[0].GetEndPoint(0) - pl.Origin).DotProduct(pl.Normal);
            var b = Form(new Blend { TopOffset = offset }, isSolid);
            b.BottomSketch = NewSketch(sp, new[] { bottom.Items }, b);
            var topPlane = Add(new SketchPlane { Plane = new Plane(pl.XVec, pl.YVec, pl.Origin + pl.Normal * offset) });
            b.TopSketch = NewSketch(topPlane, new[] { top.Items }, b);
            for (int i = 0; i < Math.Min(top.Size, bottom.Size); i++) b.Map.Append(new VertexIndexPair(i, i));
            return b;
        }

        public Revolution NewRevolution(bool isSolid, CurveArrArray profile, SketchPlane sp, Line axis, double start, double end)
        {
            var r = Form(new Revolution { StartAngle = start, EndAngle = end }, isSolid);
            r.Sketch = NewSketch(sp, Loops(profile), r);
            r.Axis = (ModelLine)AddCurve(axis, sp, r.Sketch);
            return r;
        }

        SketchPlane ProfilePlane(Curve path, int end, XYZ up)
        {
            double p = path.GetEndParameter(end), dp = (path.GetEndParameter(1) - path.GetEndParameter(0)) * 1e-6;
            var t = (path.Evaluate(p + (end == 0 ? dp : 0), false) - path.Evaluate(p - (end == 0 ? 0 : dp), false)).Normalize();
            if (Math.Abs(up.DotProduct(t)) > 0.999) up = Math.Abs(t.Z) < 0.999 ? XYZ.BasisZ : XYZ.BasisY;
            var y = (up - t * up.DotProduct(t)).Normalize();
            return Add(new SketchPlane { Plane = new Plane(y.CrossProduct(t), y, path.GetEndPoint(end)) });
        }

        void Profile(GenericForm f, SweepProfile profile, Curve path, int end, XYZ up, Action<Sketch> sketch, Action<FamilySymbolProfile> symbol)
        {
            if (profile is FamilySymbolProfile fsp) { symbol(fsp); return; }
            var sp = ProfilePlane(path, end, up);
            var pl = sp.GetPlane();
            var tf = new Transform { Origin = pl.Origin, BasisX = pl.XVec, BasisY = pl.YVec, BasisZ = pl.Normal };
            sketch(NewSketch(sp, ((CurveLoopsProfile)profile).Profile.Items.Select(l => l.Items.Select(c => c.CreateTransformed(tf))), f));
        }

        Path3d NewPath3d(IEnumerable<Curve> curves, Element owner)
        {
            var p = Add(new Path3d());
            var loop = new CurveArray();
            foreach (var c in curves) loop.Append(c);
            p.AllCurveLoops.Append(loop);
            owner.Dependents.Add(p.Id);
            return p;
        }

        Curve PathCurve(Reference r) { return (Doc.GetElement(r) as CurveElement)?.GeometryCurve ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The path reference is not a curve."); }

        /// <summary>
        /// In both overloads the location argument is ignored, and the profile always sits at the
        /// start of the chosen path curve; Revit also places it at the middle or end.
        /// </summary>
        public Sweep NewSweep(bool isSolid, CurveArray path, SketchPlane pathPlane, SweepProfile profile, int index, ProfilePlaneLocation location)
        {
            var s = Form(new Sweep(), isSolid);
            s.PathSketch = NewSketch(pathPlane, new[] { path.Items }, s);
            Profile(s, profile, path[index], 0, pathPlane.GetPlane().Normal, k => s.ProfileSketch = k, k => s.ProfileSymbol = k);
            return s;
        }

        public Sweep NewSweep(bool isSolid, ReferenceArray path, SweepProfile profile, int index, ProfilePlaneLocation location)
        {
            var s = Form(new Sweep(), isSolid);
            var curves = path.Cast<Reference>().Select(PathCurve).ToList();
            s.Path3d = NewPath3d(curves, s);
            Profile(s, profile, curves[index], 0, XYZ.BasisZ, k => s.ProfileSketch = k, k => s.ProfileSymbol = k);
            return s;
        }

        public SweptBlend NewSweptBlend(bool isSolid, Curve path, SketchPlane pathPlane, SweepProfile bottom, SweepProfile top)
        {
            var s = Form(new SweptBlend(), isSolid);
            s.PathSketch = NewSketch(pathPlane, new[] { new[] { path } }, s);
            Blends(s, path, pathPlane.GetPlane().Normal, bottom, top);
            return s;
        }

        public SweptBlend NewSweptBlend(bool isSolid, Reference path, SweepProfile bottom, SweepProfile top)
        {
            var s = Form(new SweptBlend(), isSolid);
            s.SelectedPath = PathCurve(path);
            NewPath3d(new[] { s.SelectedPath }, s);
            Blends(s, s.SelectedPath, XYZ.BasisZ, bottom, top);
            return s;
        }

        void Blends(SweptBlend s, Curve path, XYZ up, SweepProfile bottom, SweepProfile top)
        {
            Profile(s, bottom, path, 0, up, k => s.BottomSketch = k, k => s.BottomProfileSymbol = k);
            Profile(s, top, path, 1, up, k => s.TopSketch = k, k => s.TopProfileSymbol = k);
        }

        public Dimension NewAngularDimension(View view, Arc arc, Reference a, Reference b)
        {
            var d = NewDimension(view, Line.CreateBound(arc.GetEndPoint(0), arc.GetEndPoint(1)), Refs(a, b));
            d.Curve = arc; d.DimensionShape = DimensionShape.Angular; d.Measured = Math.Abs(arc.GetEndParameter(1) - arc.GetEndParameter(0));
            return d;
        }

        /// <summary>
        /// The origin argument is ignored in this stub, while Revit uses it to place the dimension.
        /// </summary>
        Dimension Radial(View view, Reference r, XYZ origin, DimensionShape shape, double factor)
        {
            var arc = (Doc.GetElement(r) as CurveElement)?.GeometryCurve as Arc;
            var d = Add(new Dimension { View = view, References = Refs(r), DimensionShape = shape, Curve = arc, Measured = arc == null ? (double?)null : arc.Radius * factor }, BuiltInCategory.OST_Dimensions);
            d.Name = "Dimension";
            return d;
        }

        public Dimension NewRadialDimension(View view, Reference r, XYZ origin) { return Radial(view, r, origin, DimensionShape.Radial, 1); }
        public Dimension NewDiameterDimension(View view, Reference r, XYZ origin) { return Radial(view, r, origin, DimensionShape.Diameter, 2); }

        public Opening NewOpening(Element host, CurveArray profile)
        {
            var o = Add(new Opening { Host = host, BoundaryCurves = profile });
            host.Dependents.Add(o.Id);
            return o;
        }
    }

    public partial class Document : ItemFactoryBase
    {
        internal Document(DB.Document doc) : base(doc) { }

        public Level NewLevel(double elevation)
        {
            var n = new FilteredElementCollector(Doc).OfClass(typeof(Level)).GetElementCount() + 1;
            while (new FilteredElementCollector(Doc).OfClass(typeof(Level)).Any(e => e.Name == "Level " + n)) n++;
            var l = Add(new Level { Elevation = elevation, TypeId = Doc.FirstOf<LevelType>() });
            l.Name = "Level " + n;
            return l;
        }

        Grid NewGrid(Curve c)
        {
            var n = new FilteredElementCollector(Doc).OfClass(typeof(Grid)).GetElementCount() + 1;
            var g = Add(new Grid { Curve = c, TypeId = Doc.FirstOf<GridType>() });
            g.Name = n.ToString();
            return g;
        }
        public Grid NewGrid(Line line) { return NewGrid((Curve)line); }
        public Grid NewGrid(Arc arc) { return NewGrid((Curve)arc); }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType type)
        {
            return Add(new FamilyInstance(symbol, level, new LocationPoint { Point = location + new XYZ(0, 0, level?.Elevation ?? 0) }, null));
        }

        public FamilyInstance NewFamilyInstance(Curve curve, FamilySymbol symbol, Level level, StructuralType type)
        {
            return Add(new FamilyInstance(symbol, level, new LocationCurve { Curve = curve }, null));
        }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType type)
        {
            var fi = Add(new FamilyInstance(symbol, level, new LocationPoint { Point = location }, host));
            host?.Dependents.Add(fi.Id);
            return fi;
        }

        Floor NewFloor(Floor f, CurveArray profile, ElementId typeId, Level level, bool structural)
        {
            f.TypeId = typeId ?? Doc.FirstOf<FloorType>();
            f.LevelId = level.Id;
            Add(f, BuiltInCategory.OST_Floors);
            var z = profile[0].GetEndPoint(0).Z;
            var sp = Add(new SketchPlane { Plane = new Plane(XYZ.BasisZ, new XYZ(0, 0, z)) });
            f.Sketch = NewSketch(sp, new[] { profile.Items }, f);
            f.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).Value = z - level.Elevation;
            f.get_Parameter(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL).Value = structural ? 1 : 0;
            return f;
        }

        public Floor NewFloor(CurveArray profile, FloorType type, Level level, bool structural) { return NewFloor(new Floor(), profile, type?.Id, level, structural); }
        /// <summary>
        /// The normal argument is ignored, and the slab is made exactly like a NewFloor result in
        /// this stub; Revit makes a foundation slab.
        /// </summary>
        public Floor NewFoundationSlab(CurveArray profile, FloorType type, Level level, bool structural, XYZ normal) { return NewFloor(new Floor(), profile, type?.Id, level, structural); }
        /// <summary>
        /// The slope argument is ignored: the slope arrow gets start and end heights of 0, while
        /// Revit slopes the slab by that value.
        /// </summary>
        public Floor NewSlab(CurveArray profile, Level level, Line slopeArrow, double slope, bool structural)
        {
            var f = NewFloor(new Floor(), profile, null, level, structural);
            var arrow = AddCurve(slopeArrow, f.Sketch.SketchPlane, f.Sketch);
            arrow.Category = Category.GetCategory(Doc, BuiltInCategory.OST_SketchLines);
            arrow.AddParam(BuiltInParameter.SPECIFY_SLOPE_OR_OFFSET, StorageType.Integer, 1);
            foreach (var b in new[] { BuiltInParameter.SLOPE_START_HEIGHT, BuiltInParameter.SLOPE_END_HEIGHT }) arrow.AddParam(b, StorageType.Double, 0.0, ParameterType.Length);
            return f;
        }

        /// <summary>
        /// perpendicularFace is ignored in this stub; Revit uses it to choose between cutting the
        /// opening perpendicular to the face or vertically.
        /// </summary>
        public Opening NewOpening(Element host, CurveArray profile, bool perpendicularFace)
        {
            var o = Add(new Opening { Host = host, BoundaryCurves = profile });
            host.Dependents.Add(o.Id);
            return o;
        }

        public Opening NewOpening(Wall wall, XYZ p1, XYZ p2)
        {
            var o = Add(new Opening { Host = wall, IsRectBoundary = true, BoundaryRect = new List<XYZ> { p1, p2 } });
            wall.Dependents.Add(o.Id);
            return o;
        }

        public FootPrintRoof NewFootPrintRoof(CurveArray footprint, Level level, RoofType type, out ModelCurveArray curves)
        {
            var r = Add(new FootPrintRoof { TypeId = type.Id, LevelId = level.Id }, BuiltInCategory.OST_Roofs);
            var sp = Add(new SketchPlane { Plane = new Plane(XYZ.BasisZ, new XYZ(0, 0, level.Elevation)) });
            r.Sketch = NewSketch(sp, new[] { footprint.Items }, r);
            curves = new ModelCurveArray();
            foreach (Curve c in r.Sketch.Profile[0]) curves.Append((ModelCurve)Doc.GetElement(c.Reference));
            return r;
        }
    }
}
