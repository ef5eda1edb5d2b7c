// Stand-in for Revit's API (RevitAPI.dll): only what src/ calls; not Revit itself.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    // Builds the faces of a straight prism from profile loops: face 0 top, face 1 bottom, then one per profile curve.
    static class Prism
    {
        internal static GeometryElement Build(Element owner, CurveArrArray loops, Plane plane, double a, double b)
        {
            var g = new GeometryElement();
            var curves = loops.Items.SelectMany(l => l.Items).ToList();
            if (curves.Count == 0) return g;
            XYZ n = plane.Normal;
            if (b < a) { n = n.Negate(); a = -a; b = -b; }
            double baseH = plane.Origin.DotProduct(n);
            XYZ At(XYZ p, double t) { return p - n * (p.DotProduct(n) - baseH - t); }
            var solid = new Solid();
            int idx = 0;
            PlanarFace Planar(XYZ o, XYZ normal, XYZ x)
            {
                var f = new PlanarFace { Origin = o, FaceNormal = normal, XVector = x };
                f.Reference = new Reference(owner.Id, "SURFACE", idx++) { Plane = new Plane(x, f.YVector, o) };
                return f;
            }
            PlanarFace Cap(double t, XYZ normal)
            {
                var f = Planar(At(curves[0].GetEndPoint(0), t), normal, plane.XVec);
                solid.Faces.Items.Add(f);
                return f;
            }
            var top = Cap(b, n);
            var bottom = Cap(a, n.Negate());
            foreach (var loop in loops.Items)
            {
                var pts = loop.Items.Select(c => c.GetEndPoint(0)).ToList();
                double area = 0;
                for (int i = 0; i < pts.Count; i++) area += pts[i].CrossProduct(pts[(i + 1) % pts.Count]).DotProduct(n);
                var topLoop = new EdgeArray();
                var bottomLoop = new EdgeArray();
                foreach (var c in loop.Items)
                {
                    Face side;
                    if (c is Line l)
                    {
                        var d = l.Direction;
                        side = Planar(At(l.GetEndPoint(0), a), (area >= 0 ? d.CrossProduct(n) : n.CrossProduct(d)).Normalize(), d);
                    }
                    else side = new Face { Reference = new Reference(owner.Id, "SURFACE", idx++) };
                    solid.Faces.Items.Add(side);
                    foreach (var (face, arr, t) in new[] { (top, topLoop, b), (bottom, bottomLoop, a) })
                    {
                        var moved = Transform.CreateTranslation(At(c.GetEndPoint(0), t) - c.GetEndPoint(0));
                        var e = new Edge { C = c.CreateTransformed(moved), Reference = new Reference(owner.Id, "LINEAR", solid.Edges.Size) };
                        e.Faces[0] = face; e.Faces[1] = side;
                        arr.Items.Add(e);
                        solid.Edges.Items.Add(e);
                    }
                }
                top.EdgeLoops.Items.Add(topLoop);
                bottom.EdgeLoops.Items.Add(bottomLoop);
            }
            g.Items.Add(solid);
            return g;
        }
    }
}
