// Stand-in for Revit's API (RevitAPI.dll): only what src/ calls; not Revit itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract partial class ElementFilter
    {
        internal abstract bool Passes(Element e);
    }

    public partial class ElementClassFilter : ElementFilter
    {
        readonly Type type;
        public ElementClassFilter(Type type) { this.type = type; }
        internal override bool Passes(Element e) { return type.IsInstanceOfType(e); }
    }

    public partial class ElementCategoryFilter : ElementFilter
    {
        readonly int cat;
        public ElementCategoryFilter(BuiltInCategory bic) { cat = (int)bic; }
        public ElementCategoryFilter(ElementId id) { cat = id.IntegerValue; }
        internal override bool Passes(Element e) { return e.Category != null && e.Category.Id.IntegerValue == cat; }
    }

    public partial class ElementIsElementTypeFilter : ElementFilter
    {
        readonly bool inverted;
        public ElementIsElementTypeFilter() { }
        public ElementIsElementTypeFilter(bool inverted) { this.inverted = inverted; }
        internal override bool Passes(Element e) { return e is ElementType != inverted; }
    }

    public partial class LogicalOrFilter : ElementFilter
    {
        readonly List<ElementFilter> filters;
        public LogicalOrFilter(ElementFilter a, ElementFilter b) { filters = new List<ElementFilter> { a, b }; }
        public LogicalOrFilter(IList<ElementFilter> filters) { this.filters = filters.ToList(); }
        internal override bool Passes(Element e) { return filters.Any(f => f.Passes(e)); }
    }

    public partial class LogicalAndFilter : ElementFilter
    {
        readonly List<ElementFilter> filters;
        public LogicalAndFilter(ElementFilter a, ElementFilter b) { filters = new List<ElementFilter> { a, b }; }
        public LogicalAndFilter(IList<ElementFilter> filters) { this.filters = filters.ToList(); }
        internal override bool Passes(Element e) { return filters.All(f => f.Passes(e)); }
    }

    public partial class FilteredElementCollector : IEnumerable<Element>
    {
        IEnumerable<Element> items;
        /// <summary>
        /// Every element of the document is a candidate from the start, and later calls only narrow
        /// the sequence. Enumerating or calling ToElements with no filter applied therefore returns
        /// everything, whereas Revit throws InvalidOperationException when a collector has no
        /// filter.
        /// </summary>
        public FilteredElementCollector(Document doc) { items = doc.Elements.Values; }
        FilteredElementCollector Where(Func<Element, bool> f) { items = items.Where(f); return this; }
        public FilteredElementCollector WherePasses(ElementFilter f) { return Where(f.Passes); }
        public FilteredElementCollector OfClass(Type t) { return WherePasses(new ElementClassFilter(t)); }
        public FilteredElementCollector OfCategory(BuiltInCategory c) { return WherePasses(new ElementCategoryFilter(c)); }
        public FilteredElementCollector WhereElementIsElementType() { return Where(e => e is ElementType); }
        public FilteredElementCollector WhereElementIsNotElementType() { return Where(e => !(e is ElementType)); }
        public FilteredElementCollector WhereElementIsViewIndependent() { return Where(e => e.OwnerViewId == null); }
        public IList<Element> ToElements() { return items.ToList(); }
        public Element FirstElement() { return items.FirstOrDefault(); }
        public int GetElementCount() { return items.Count(); }
        public IEnumerator<Element> GetEnumerator() { return items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
