// Stand-in for Revit's API (RevitAPI.dll): only what src/ calls; not Revit itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    public partial class Document : IDisposable
    {
        internal SortedDictionary<int, Element> Elements = new SortedDictionary<int, Element>();
        internal int NextId = 1;
        internal int OpenScopes;

        // A family template stands for its category and host; the files themselves are placeholders.
        static readonly (string key, BuiltInCategory cat)[] templateCategories = { ("Profile", BuiltInCategory.OST_ProfileFamilies), ("Door", BuiltInCategory.OST_Doors),
            ("Window", BuiltInCategory.OST_Windows), ("Column", BuiltInCategory.OST_StructuralColumns), ("Framing", BuiltInCategory.OST_StructuralFraming), ("Duct", BuiltInCategory.OST_DuctFitting) };

        internal Document(Application app, bool isFamily, string title, string template)
        {
            Application = app;
            IsFamilyDocument = isFamily;
            Title = title;
            if (isFamily)
            {
                FamilyCreate = new Creation.FamilyItemFactory(this);
                FamilyManager = new FamilyManager(this);
                OwnerFamily = Add(new Family { Name = title });
                var cat = templateCategories.FirstOrDefault(t => template.Contains(t.key)).cat;
                OwnerFamily.FamilyCategory = Category.GetCategory(this, cat == 0 ? BuiltInCategory.OST_GenericModel : cat);
                if (template.Contains("Elbow"))
                    foreach (var b in new[] { BuiltInParameter.FAMILY_CONTENT_PART_TYPE, BuiltInParameter.RBS_ROUTING_PREFERENCE_RULE_CATEGORY }) OwnerFamily.AddParam(b, StorageType.Integer, 5);
                var level = Add(new Level { Name = "Ref. Level" });
                if (template.Contains("wall") || cat == BuiltInCategory.OST_Doors || cat == BuiltInCategory.OST_Windows)
                {
                    var wt = Add(new WallType { Name = "Generic - 200mm", FamilyName = "Basic Wall" });
                    wt.Structure.Widths.Add(200 / 304.8);
                    var w = Add(new Wall { Location = new LocationCurve { Curve = Line.CreateBound(new XYZ(-5, 0, 0), new XYZ(5, 0, 0)) }, LevelId = level.Id, TypeId = wt.Id });
                    w.Category = Category.GetCategory(this, BuiltInCategory.OST_Walls);
                    w.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).Value = 10.0;
                }
                var plan = Add(new ViewPlan { Name = "Ref. Level", LevelId = level.Id, SketchPlane = Add(new SketchPlane { Name = "Ref. Level", Plane = new Plane(XYZ.BasisZ, XYZ.Zero) }) });
                foreach (var (name, dir) in new[] { ("Front", -XYZ.BasisY), ("Back", XYZ.BasisY), ("Left", -XYZ.BasisX), ("Right", XYZ.BasisX) })
                    Add(new View { Name = name, ViewDirection = dir, UpDirection = XYZ.BasisZ, RightDirection = XYZ.BasisZ.CrossProduct(dir) });
                Add(new View3D { Name = "View 1", ViewDirection = new XYZ(-1, 1, 1).Normalize() });
                foreach (var (name, normal, dir, type) in new[] { ("Center (Left/Right)", XYZ.BasisX, XYZ.BasisY, 1), ("Center (Front/Back)", XYZ.BasisY, XYZ.BasisX, 4) })
                {
                    var rp = Add(new ReferencePlane { Name = name, BubbleEnd = dir * -10, FreeEnd = dir * 10, Normal = normal });
                    rp.get_Parameter(BuiltInParameter.DATUM_DEFINE_ORIGIN).Value = 1;
                    rp.get_Parameter(BuiltInParameter.ELEM_REFERENCE_NAME).Value = type;
                }
                ActiveView = plan;
            }
            else
            {
                Create = new Creation.Document(this);
                Add(new ViewFamilyType { Name = "Floor Plan", ViewFamily = ViewFamily.FloorPlan });
                Add(new ViewFamilyType { Name = "3D View", ViewFamily = ViewFamily.ThreeDimensional });
                Add(new LevelType { Name = "Level" });
                Add(new GridType { Name = "Grid" });
                Add(new WallType { Name = "Generic - 200mm", FamilyName = "Basic Wall" }).Structure.Widths.Add(200 / 304.8);
                Add(new FloorType { Name = "Generic 300mm", FamilyName = "Floor" }).Structure.Widths.Add(300 / 304.8);
                Add(new RoofType { Name = "Generic - 400mm", FamilyName = "Basic Roof" }).Structure.Widths.Add(400 / 304.8);
                ActiveView = Add(new View3D { Name = "{3D}", ViewDirection = new XYZ(-1, 1, 1).Normalize() });
            }
        }

        public Application Application { get; }
        public bool IsFamilyDocument { get; }
        public string Title { get; internal set; }
        public Settings Settings { get; } = new Settings();
        public Creation.Document Create { get; }
        public Creation.FamilyItemFactory FamilyCreate { get; }
        public FamilyManager FamilyManager { get; }
        public Family OwnerFamily { get; }
        public View ActiveView { get; set; }
        public bool IsModifiable { get { return OpenScopes > 0; } }

        internal T Add<T>(T e) where T : Element
        {
            e.Id = new ElementId(NextId++);
            e.Document = this;
            Elements[e.Id.IntegerValue] = e;
            return e;
        }

        internal ElementId FirstOf<T>() where T : Element { return Elements.Values.OfType<T>().FirstOrDefault()?.Id ?? ElementId.InvalidElementId; }

        internal XYZ PointOf(Reference r)
        {
            if (r.Plane != null) return r.Plane.Origin;
            var e = GetElement(r.ElementId);
            if (r.Kind == "SURFACE") return (e.GetGeometryObjectFromReference(r) as PlanarFace)?.Origin ?? XYZ.Zero;
            if (e is CurveElement ce)
            {
                var c = ce.GeometryCurve;
                return r.Kind == "POINT" && r.Index == 2 && c is Arc a ? a.Center : c.GetEndPoint(r.Kind == "POINT" ? r.Index : 0);
            }
            if (e is ReferencePlane rp) return rp.BubbleEnd;
            if (e is Level l) return new XYZ(0, 0, l.Elevation);
            return (e.Location as LocationPoint)?.Point ?? XYZ.Zero;
        }

        public Element GetElement(ElementId id) { return id != null && Elements.TryGetValue(id.IntegerValue, out var e) ? e : null; }
        public Element GetElement(string uniqueId) { return Elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId); }
        public Element GetElement(Reference r) { return r == null ? null : GetElement(r.ElementId); }

        public ICollection<ElementId> Delete(ElementId id)
        {
            var res = new List<ElementId>();
            if (!Elements.TryGetValue(id.IntegerValue, out var e)) return res;
            Elements.Remove(id.IntegerValue);
            res.Add(id);
            foreach (var d in e.Dependents) res.AddRange(Delete(d));
            return res;
        }
        public ICollection<ElementId> Delete(ICollection<ElementId> ids) { return ids.ToList().SelectMany(Delete).ToList(); }

        /// <summary>
        /// Revit regenerates the model here, but this stub does nothing.
        /// </summary>
        public void Regenerate() { }
        /// <summary>
        /// The save flag is ignored: the document is only removed from the application's list, and
        /// true comes back. Revit saves the document first when save is true.
        /// </summary>
        public bool Close(bool save) { Application.Documents.Remove(this); return true; }
        public void Dispose() { }

        public Document EditFamily(Family family)
        {
            if (family?.FamilyDocument == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The family is not editable.");
            if (!Application.Documents.Contains(family.FamilyDocument)) Application.Documents.Add(family.FamilyDocument);
            family.FamilyDocument.Title = family.Name;
            return family.FamilyDocument;
        }

        public Family LoadFamily(Document target, IFamilyLoadOptions options)
        {
            if (!IsFamilyDocument) throw new Autodesk.Revit.Exceptions.InvalidOperationException("This is not a family document.");
            var name = Path.GetFileNameWithoutExtension(Title);
            var f = target.Elements.Values.OfType<Family>().FirstOrDefault(x => x.Name == name && x != target.OwnerFamily);
            if (f != null)
            {
                if (!options.OnFamilyFound(true, out _)) return f;
                target.Delete(f.GetFamilySymbolIds());
            }
            else f = target.Add(new Family { Name = name });
            f.FamilyDocument = this;
            f.FamilyCategory = OwnerFamily.FamilyCategory;
            // As in Revit, only structural families have a structural material.
            if (new[] { BuiltInCategory.OST_StructuralColumns, BuiltInCategory.OST_StructuralFoundation, BuiltInCategory.OST_StructuralFraming }.Any(c => (int)c == f.FamilyCategory?.Id.IntegerValue))
                f.AddParam(BuiltInParameter.STRUCTURAL_MATERIAL_TYPE, StorageType.Integer, 0);
            foreach (var t in FamilyManager.TypeList)
            {
                var s = target.Add(new FamilySymbol { Family = f, Name = t.Name.Trim().Length == 0 ? name : t.Name });
                foreach (var p in FamilyManager.Params.Where(p => !p.IsInstance))
                    s.Params.Add(new Parameter(s, p.Definition, p.StorageType, p.Id) { Value = t.Get(p) });
            }
            return f;
        }

        /// <summary>
        /// Revit reads the DWG into the document. This stub only checks that the file exists and
        /// adds an ImportInstance that records the path, the options and the view's level.
        /// </summary>
        public bool Import(string file, DWGImportOptions options, View view, out ElementId id)
        {
            id = ElementId.InvalidElementId;
            if (!File.Exists(file)) return false;
            var ii = Add(new ImportInstance { Path = file, Options = options, Name = Path.GetFileName(file) });
            ii.LevelId = view?.LevelId ?? ElementId.InvalidElementId;
            id = ii.Id;
            return true;
        }
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

    public partial class Transaction : IDisposable
    {
        readonly Document doc;
        SortedDictionary<int, Element> before;
        Dictionary<Element, string> names;
        TransactionStatus status = TransactionStatus.Uninitialized;
        public Transaction(Document doc) : this(doc, "") { }
        public Transaction(Document doc, string name) { this.doc = doc; Name = name; }
        public string Name { get; set; }
        int Scope { get { return this is TransactionGroup ? 0 : 1; } }
        public TransactionStatus Start()
        {
            if (GetType() == typeof(Transaction) && doc.OpenScopes > 0) throw new Autodesk.Revit.Exceptions.InvalidOperationException("Starting a new transaction is not permitted while another one is open.");
            before = new SortedDictionary<int, Element>(doc.Elements); names = before.Values.ToDictionary(e => e, e => e.Name); doc.OpenScopes += Scope; return status = TransactionStatus.Started;
        }
        public TransactionStatus Start(string name) { Name = name; return Start(); }
        public TransactionStatus Commit()
        {
            if (status == TransactionStatus.Started)
            {
                doc.OpenScopes -= Scope;
                if (GetType() == typeof(Transaction)) doc.Application.OnChanged(doc, doc.Elements.Keys.Where(k => !before.ContainsKey(k)).Select(k => new ElementId(k)).ToList());
            }
            return status = TransactionStatus.Committed;
        }
        public TransactionStatus RollBack()
        {
            if (status == TransactionStatus.Started)
            {
                doc.OpenScopes -= Scope;
                // Only the element table and the element names are put back, so other property
                // changes made inside the transaction remain. Revit undoes every change.
                doc.Elements = before;
                foreach (var n in names) if (n.Key.Name != n.Value) n.Key.Name = n.Value;
            }
            return status = TransactionStatus.RolledBack;
        }
        public bool HasEnded() { return status == TransactionStatus.Committed || status == TransactionStatus.RolledBack; }
        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }

    public partial class SubTransaction : Transaction
    {
        public SubTransaction(Document doc) : base(doc) { }
    }

    public partial class TransactionGroup : Transaction
    {
        public TransactionGroup(Document doc) : base(doc) { }
        public TransactionGroup(Document doc, string name) : base(doc, name) { }
    }
}
