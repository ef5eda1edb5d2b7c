// Stand-in for Revit's API (RevitAPI.dll): only what src/ calls; not Revit itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class ElementId : IComparable<ElementId>
    {
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory id) : this((int)id) { }
        public ElementId(BuiltInParameter id) : this((int)id) { }
        public int IntegerValue { get; }
        public static ElementId InvalidElementId { get; } = new ElementId(-1);
        public int CompareTo(ElementId o) { return IntegerValue.CompareTo(o.IntegerValue); }
        public override bool Equals(object o) { return o is ElementId e && e.IntegerValue == IntegerValue; }
        public override int GetHashCode() { return IntegerValue; }
        public override string ToString() { return IntegerValue.ToString(); }
        public static bool operator ==(ElementId a, ElementId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
    }

    public partial class Element : IDisposable
    {
        internal readonly List<Parameter> Params = new List<Parameter>();
        internal readonly List<ElementId> Dependents = new List<ElementId>();
        internal ElementId TypeId = ElementId.InvalidElementId;
        internal ElementId OwnerViewId;
        string name = "";
        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        /// <summary>
        /// The UniqueId here is only "e" followed by the id as eight hex digits, so it follows the
        /// id, whereas Revit's is GUID-based and stays stable for the element.
        /// </summary>
        public string UniqueId { get { return "e" + Id.IntegerValue.ToString("x8"); } }
        public virtual string Name { get { return name; } set { name = value; } }
        public virtual Category Category { get; set; }
        public virtual Location Location { get; internal set; }
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
        public bool IsValidObject { get { return Document != null && Document.GetElement(Id) == this; } }
        public ElementId GetTypeId() { return TypeId; }
        /// <summary>
        /// Any id is accepted and returned unchanged, with no check that it names a type compatible
        /// with this element, as Revit checks.
        /// </summary>
        public ElementId ChangeTypeId(ElementId id) { TypeId = id; return id; }
        public ParameterSet Parameters { get { var s = new ParameterSet(); foreach (var p in Params) s.Insert(p); return s; } }
        public Parameter get_Parameter(BuiltInParameter p) { return Params.FirstOrDefault(x => (x.Definition as InternalDefinition)?.BuiltInParameter == p && p != BuiltInParameter.INVALID); }
        public Parameter LookupParameter(string name) { return Params.FirstOrDefault(x => x.Definition.Name == name); }
        /// <summary>
        /// Elements without an override report an empty GeometryElement, not the element's real
        /// geometry as in Revit.
        /// </summary>
        public virtual GeometryElement get_Geometry(Options o) { return new GeometryElement(); }
        public GeometryObject GetGeometryObjectFromReference(Reference r)
        {
            if (r == null || r.ElementId != Id) return null;
            foreach (var g in get_Geometry(new Options { ComputeReferences = true }))
            {
                if (g is Solid s) foreach (Face f in s.Faces) if (f.Reference?.Index == r.Index && r.Kind == "SURFACE") return f;
                if (g is Curve c && r.Kind == "LINEAR") return c;
            }
            return null;
        }
        internal Parameter AddParam(BuiltInParameter bip, StorageType st, object value = null, ParameterType pt = ParameterType.Invalid, bool readOnly = false)
        {
            var p = get_Parameter(bip);
            if (p == null) Params.Add(p = new Parameter(this, new InternalDefinition(bip.ToString(), bip) { ParameterType = pt }, st, new ElementId(bip)) { IsReadOnly = readOnly });
            if (value != null) p.Value = value;
            return p;
        }
        internal Parameter Bind(BuiltInParameter bip, Func<double> get, Action<double> set, ParameterType pt = ParameterType.Length)
        {
            var p = AddParam(bip, StorageType.Double, null, pt);
            p.Getter = () => get();
            p.Setter = v => set((double)v);
            return p;
        }
        /// <summary>
        /// Dispose does nothing here, whereas Revit's releases the native object behind the
        /// element.
        /// </summary>
        public void Dispose() { }
    }

    public partial class ElementType : Element
    {
        public virtual string FamilyName { get; internal set; } = "";
        public ElementType Duplicate(string name)
        {
            if (new FilteredElementCollector(Document).OfClass(GetType()).Any(e => e.Name == name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
            var t = (ElementType)MemberwiseClone();
            t.Reset();
            t.Name = name;
            return Document.Add(t);
        }
        internal virtual void Reset() { }
    }

    public partial class Category
    {
        internal Category(int id, string name) { Id = new ElementId(id); Name = name; }
        public ElementId Id { get; }
        public string Name { get; set; }
        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();
        public static Category GetCategory(Document doc, BuiltInCategory bic) { return doc.Settings.Categories.get_Item(bic); }
        public static Category GetCategory(Document doc, ElementId id) { return doc.Settings.Categories.get_Item((BuiltInCategory)id.IntegerValue); }
    }

    public partial class CategoryNameMap : IEnumerable
    {
        internal readonly Dictionary<string, Category> Map = new Dictionary<string, Category>();
        public int Size { get { return Map.Count; } }
        public bool IsEmpty { get { return Map.Count == 0; } }
        public bool Contains(string name) { return Map.ContainsKey(name); }
        public Category get_Item(string name) { return Map.TryGetValue(name, out var c) ? c : null; }
        public IEnumerator GetEnumerator() { return Map.Values.GetEnumerator(); }
    }

    public partial class Categories : CategoryNameMap
    {
        public Category NewSubcategory(Category parent, string name)
        {
            if (parent.SubCategories.Contains(name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The subcategory already exists.");
            var c = new Category(-3000000 - parent.SubCategories.Size - 1000 * Map.Count, name);
            parent.SubCategories.Map[name] = c;
            return c;
        }
        internal Category Get(int id, string name)
        {
            var c = Map.Values.FirstOrDefault(x => x.Id.IntegerValue == id);
            if (c == null) Map[name] = c = new Category(id, name);
            return c;
        }

        /// <summary>
        /// A built-in category not yet seen is created on demand, named from the enum without its
        /// OST_ prefix, so any enum value other than INVALID yields a category, unlike Revit's
        /// fixed set of categories.
        /// </summary>
        public Category get_Item(BuiltInCategory bic)
        {
            if (bic == BuiltInCategory.INVALID) return null;
            var c = Map.Values.FirstOrDefault(x => x.Id.IntegerValue == (int)bic);
            if (c == null) Map[bic.ToString()] = c = new Category((int)bic, bic.ToString().Replace("OST_", ""));
            return c;
        }
    }

    public partial class Settings
    {
        public Categories Categories { get; } = new Categories();
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public partial class Definition
    {
        public string Name { get; internal set; }
        public ParameterType ParameterType { get; internal set; }
        public BuiltInParameterGroup ParameterGroup { get; internal set; } = BuiltInParameterGroup.INVALID;
    }

    public partial class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, BuiltInParameter bip) { Name = name; BuiltInParameter = bip; }
        public BuiltInParameter BuiltInParameter { get; }
    }

    public partial class Parameter
    {
        internal object Value;
        internal Func<object> Getter;
        internal Action<object> Setter;
        internal Parameter(Element e, Definition d, StorageType st, ElementId id) { Element = e; Definition = d; StorageType = st; Id = id; }
        public ElementId Id { get; }
        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; internal set; }
        object V { get { return Getter != null ? Getter() : Value; } }
        public bool HasValue { get { return V != null; } }
        public double AsDouble() { return V is double d ? d : 0; }
        public int AsInteger() { return V is int i ? i : 0; }
        public string AsString() { return V as string; }
        public ElementId AsElementId() { return V as ElementId ?? ElementId.InvalidElementId; }
        /// <summary>
        /// The raw value's ToString is returned with no unit formatting, whereas Revit formats the
        /// value in the document's display units.
        /// </summary>
        public string AsValueString() { return StorageType == StorageType.String ? null : V?.ToString(); }
        bool Put(StorageType st, object v)
        {
            if (IsReadOnly || st != StorageType) return false;
            if (Setter != null) Setter(v); else Value = v;
            return true;
        }
        public bool Set(double v) { return Put(StorageType.Double, v); }
        public bool Set(int v) { return Put(StorageType.Integer, v); }
        public bool Set(string v) { return Put(StorageType.String, v); }
        public bool Set(ElementId v) { return Put(StorageType.ElementId, v); }
    }

    public partial class ParameterSet : IEnumerable
    {
        readonly List<Parameter> items = new List<Parameter>();
        public int Size { get { return items.Count; } }
        public bool IsEmpty { get { return items.Count == 0; } }
        public bool Insert(Parameter p) { items.Add(p); return true; }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public partial class ElementSet : IEnumerable
    {
        readonly List<Element> items = new List<Element>();
        public int Size { get { return items.Count; } }
        public bool IsEmpty { get { return items.Count == 0; } }
        public bool Insert(Element e) { items.Add(e); return true; }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }
}
