// Stand-in for Revit's API (RevitAPI.dll / RevitAPIUI.dll): only what src/ calls; not Revit itself.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Events
{
    public partial class DocumentOpenedEventArgs : EventArgs
    {
        public DocumentOpenedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public partial class DocumentCreatedEventArgs : EventArgs
    {
        public DocumentCreatedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public partial class DocumentChangedEventArgs : EventArgs
    {
        readonly Document document;
        readonly ICollection<ElementId> added;
        public DocumentChangedEventArgs(Document document, ICollection<ElementId> addedIds) { this.document = document; added = addedIds; }
        public Document GetDocument() { return document; }
        public ICollection<ElementId> GetAddedElementIds() { return new List<ElementId>(added); }
    }

    public partial class FailuresProcessingEventArgs : EventArgs
    {
        readonly FailuresAccessor accessor;
        FailureProcessingResult result;
        public FailuresProcessingEventArgs(FailuresAccessor accessor) { this.accessor = accessor; }
        public FailuresAccessor GetFailuresAccessor() { return accessor; }
        public FailureProcessingResult GetProcessingResult() { return result; }
        public void SetProcessingResult(FailureProcessingResult result) { this.result = result; }
    }
}
