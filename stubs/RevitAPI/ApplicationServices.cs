// Stand-in for Revit's API (RevitAPI.dll): only what src/ calls; not Revit itself.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        internal readonly List<Document> Documents = new List<Document>();
        public Creation.Application Create { get; } = new Creation.Application();
        /// <summary>
        /// Always "2018" in this stub; Revit gives the version that is running.
        /// </summary>
        public string VersionNumber { get { return "2018"; } }
        /// <summary>
        /// Defaults to a FamilyTemplates folder beside this assembly; Revit reads the path from its
        /// own settings.
        /// </summary>
        public string FamilyTemplatePath { get; set; } = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Application).Assembly.CodeBase).LocalPath), "FamilyTemplates");
        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

        internal void OnChanged(Document doc, ICollection<ElementId> added) { DocumentChanged?.Invoke(this, new DocumentChangedEventArgs(doc, added)); }

        Document NewDocument(bool family, string template)
        {
            var d = new Document(this, family, (family ? "Family" : "Project") + (Documents.Count + 1), Path.GetFileNameWithoutExtension(template));
            Documents.Add(d);
            DocumentCreated?.Invoke(this, new DocumentCreatedEventArgs(d));
            return d;
        }

        public Document NewProjectDocument(string templateFileName) { return NewDocument(false, templateFileName); }

        public Document NewFamilyDocument(string templateFileName)
        {
            if (!File.Exists(templateFileName)) throw new Autodesk.Revit.Exceptions.ArgumentException("The family template file does not exist.");
            return NewDocument(true, templateFileName);
        }
    }

    public partial class ControlledApplication
    {
        readonly Application app;
        public ControlledApplication(Application app) { this.app = app; }
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened { add { app.DocumentOpened += value; } remove { app.DocumentOpened -= value; } }
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated { add { app.DocumentCreated += value; } remove { app.DocumentCreated -= value; } }
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged { add { app.DocumentChanged += value; } remove { app.DocumentChanged -= value; } }
    }
}
