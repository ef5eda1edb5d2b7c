// Stand-in for Revit's API (RevitAPI.dll): only what src/ calls; not Revit itself.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    // Faces of a form swept straight along a plane normal: face 0 top, face 1 bottom, then one per profile curve.
    static class Prism
    {
        internal static GeometryElement Build(Element owner, CurveArrArray bottom, CurveArrArray top, Plane plane, double a, double b)
        {
            var g = new GeometryElement();
            var curves = bottom.Items.SelectMany(l => l.Items).ToList();
            var tops = top.Items.SelectMany(l => l.Items).ToList();
            if (curves.Count == 0 || tops.Count == 0) return g;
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
                solid.Faces.Items.Add(f);
                return f;
            }
            var topFace = Planar(At(tops[0].GetEndPoint(0), b), n, plane.XVec);
            var bottomFace = Planar(At(curves[0].GetEndPoint(0), a), n.Negate(), plane.XVec);
            var topLoop = new EdgeArray();
            var bottomLoop = new EdgeArray();
            foreach (var loop in bottom.Items)
            {
                var pts = loop.Items.Select(c => c.GetEndPoint(0)).ToList();
                double area = 0;
                for (int i = 0; i < pts.Count; i++) area += pts[i].CrossProduct(pts[(i + 1) % pts.Count]).DotProduct(n);
                foreach (var c in loop.Items)
                {
                    var k = curves.IndexOf(c);
                    var t = tops[k < tops.Count ? k : tops.Count - 1];
                    XYZ p0 = At(c.GetEndPoint(0), a), p1 = At(c.GetEndPoint(1), a), q0 = At(t.GetEndPoint(0), b);
                    var normal = (p1 - p0).CrossProduct(q0 - p0).Normalize();
                    Face side;
                    if (c is Line && t is Line && System.Math.Abs((At(t.GetEndPoint(1), b) - p0).DotProduct(normal)) < 1e-9)
                        side = Planar(p0, area >= 0 ? normal : normal.Negate(), (p1 - p0).Normalize());
                    else
                    {
                        // Curved sides become plain Face objects, whose Intersect always reports
                        // Disjoint; Revit gives them proper curved face types.
                        side = new Face { Reference = new Reference(owner.Id, "SURFACE", idx++) };
                        solid.Faces.Items.Add(side);
                    }
                    foreach (var (face, arr, crv, h) in new[] { (topFace, topLoop, t, b), (bottomFace, bottomLoop, c, a) })
                    {
                        var e = new Edge { C = crv.CreateTransformed(Transform.CreateTranslation(At(crv.GetEndPoint(0), h) - crv.GetEndPoint(0))), Reference = new Reference(owner.Id, "LINEAR", solid.Edges.Size) };
                        e.Faces[0] = face; e.Faces[1] = side;
                        arr.Items.Add(e);
                        solid.Edges.Items.Add(e);
                    }
                }
            }
            topFace.EdgeLoops.Items.Add(topLoop);
            bottomFace.EdgeLoops.Items.Add(bottomLoop);
            g.Items.Add(solid);
            return g;
        }
    }
}
