/*
 * Export tests: each one builds a project by importing projectimport.gac, may alter it, and then
 * runs the project exporter, which shows a save dialog. Export answers that dialog from an
 * Application.Idle handler with a fresh temp .2gac path. It then opens the written zip and loads
 * every entry as an XmlDocument keyed by its entry name. The tests check the project XML (levels,
 * grid, instances written as UnknownFamily entries) and the per-family XMLs under
 * revit2VALMEVIO/Family/. They also check category filtering and that the export leaves the
 * document as it was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.DB;
using Xunit;

namespace InterOpVALMEVIO.Tests
{
    // The export runs through the singletons of the add-in (settings, DataHelper), apart from the parallel tests.
    [Collection("ConvertConfig")]
    public class ProjectExportTests
    {
        static readonly string Data = Path.Combine(Path.GetDirectoryName(typeof(ProjectExportTests).Assembly.Location), "data");
        readonly Autodesk.Revit.ApplicationServices.Application app = new Autodesk.Revit.ApplicationServices.Application();

        // The project-import test data imported into a project document, as ProjectImportTests does.
        Document ImportedProject()
        {
            var xml = new XmlDocument();
            xml.Load(Path.Combine(Data, "projectimport.gac"));
            // The ConvertConfig singleton is initialised before converting, as the import needs
            // it.
            ConvertConfig.GetInstance().Init();
            Document doc = app.NewProjectDocument("");
            Assert.True(new InterOpFromVALMEVIOProject().ConvertFromVALMEVIO(app, doc, xml));
            return doc;
        }

        static Family FamilyOf(Document doc, string name)
        {
            // Single throws if no family, or more than one, carries the name.
            return new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>().Single(f => f.Name == name);
        }

        // Runs the export, typing a new *.2gac path into the save dialog; returns the XMLs of the zip by entry name.
        static Dictionary<string, XmlDocument> Export(Document doc)
        {
            // A GUID name gives each export its own file, so runs never read a zip left by another
            // test.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".2gac");
            // fill is declared first so the lambda can refer to itself when it unsubscribes.
            EventHandler fill = null;
            fill = (s, e) =>
            {
                // The save dialog is modal, so the last open modal form is taken to be it; until
                // it appears, the handler does nothing.
                Form dlg = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dlg == null) return;
                // Unsubscribing before filling makes the handler act only once, even though Idle
                // keeps firing while the dialog is open.
                Application.Idle -= fill;
                // The editable combo box (DropDown style) is the file-name field; the Text of its
                // first match is set to the path.
                Descendants(dlg).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                dlg.AcceptButton.PerformClick();
            };
            Application.Idle += fill;
            try
            {
                // ConvertToVALMEVIO returns an empty string on success; the call blocks while the
                // dialog runs, which is why the dialog is filled from the Idle handler.
                Assert.Equal("", new InterOpToVALMEVIOProject().ConvertToVALMEVIO(doc));
            }
            finally
            {
                // Removed again in finally in case the dialog never appeared and the handler never
                // unsubscribed itself.
                Application.Idle -= fill;
            }
            var xmls = new Dictionary<string, XmlDocument>();
            using (var zip = new ZipArchive(File.OpenRead(file)))
                foreach (ZipArchiveEntry en in zip.Entries)
                    using (Stream s = en.Open())
                        (xmls[en.FullName] = new XmlDocument()).Load(s);
            return xmls;
        }

        static IEnumerable<Control> Descendants(Control c)
        {
            // Depth-first and parent before children, so nested fields such as the combo box are
            // found.
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));
        }

        static string[] FamilyFiles(Dictionary<string, XmlDocument> xmls)
        {
            // Only entries under revit2VALMEVIO/Family/{ are family XMLs; their bare file names
            // come back sorted so tests can compare with fixed arrays.
            return xmls.Keys.Where(k => k.StartsWith("revit2VALMEVIO/Family/{")).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void ZipHoldsProjectXmlWithLevelsGridInstancesAndAFamilyXmlPerFamily()
        {
            Document doc = ImportedProject();
            Dictionary<string, XmlDocument> xmls = Export(doc);

            XmlElement root = xmls["revit2VALMEVIO/Project/InterOpToVALMEVIO.xml"].DocumentElement;
            Assert.Equal("project", root.GetAttribute("type"));
            // Each level is written with its name and height, e.g. F2 at 3000.
            Assert.Equal(new[] { "F1:0", "F2:3000" }, root.SelectNodes("Levels/Level").Cast<XmlElement>().Select(l => l.GetAttribute("name") + ":" + l.GetAttribute("height")));
            XmlElement grid = (XmlElement)root.SelectSingleNode("Grids/Grid");
            // The grid's start and end points are written as comma-separated x,y,z.
            Assert.Equal("A 0,-1000,0 0,7000,0", grid.GetAttribute("name") + " " + grid.GetAttribute("start") + " " + grid.GetAttribute("end"));
            // Every instance (and every other non-type element) is written as an UnknownFamily by its id.
            var ids = root.SelectNodes("UnknownFamilys/UnknownFamily/@id").Cast<XmlNode>().Select(a => a.Value).ToList();
            foreach (Element fi in new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)))
                Assert.Contains(fi.Id.ToString(), ids);

            // One XML is expected for each family: Column and Door.
            Assert.Equal(new[] { "Column.xml", "Door.xml" }, FamilyFiles(xmls));
            XmlElement door = xmls.Single(x => x.Key.EndsWith("/Door.xml")).Value.DocumentElement;
            // The type, category and title attributes are joined so they can be compared in one
            // assertion.
            Assert.Equal("family OST_Doors Door", door.GetAttribute("type") + " " + door.GetAttribute("builtInCategory") + " " + door.GetAttribute("title"));
            Assert.NotNull(door.SelectSingleNode("Extrusions/Extrusion"));
        }

        [Fact]
        public void FamilyOutsideWhiteListIsLeftOutButItsInstanceIsWritten()
        {
            Document doc = ImportedProject();
            Family door = FamilyOf(doc, "Door");
            Document fdoc = doc.EditFamily(door);
            // Moves the Door family into the structural foundation category in its family editing
            // document, which is then closed with Close(false).
            fdoc.OwnerFamily.FamilyCategory = Category.GetCategory(fdoc, BuiltInCategory.OST_StructuralFoundation);
            fdoc.Close(false);
            Dictionary<string, XmlDocument> xmls = Export(doc);

            // Door.xml is no longer expected; only Column.xml remains.
            Assert.Equal(new[] { "Column.xml" }, FamilyFiles(xmls));
            Element instance = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single(i => i.Symbol.Family == door);
            // The door's instance is still written in the project XML as an UnknownFamily with its
            // id.
            Assert.NotNull(xmls["revit2VALMEVIO/Project/InterOpToVALMEVIO.xml"].SelectSingleNode("//UnknownFamily[@id='" + instance.Id + "']"));
        }

        [Fact]
        public void RenamedFamilyIsExportedAndTheRollbackLeavesTheDocumentAsItWas()
        {
            Document doc = ImportedProject();
            Family door = FamilyOf(doc, "Door");
            // A '/' in the family name cannot be used as-is in a file name.
            door.Name = "Door/A";
            // Snapshot of all elements, compared after the export.
            Element[] before = new FilteredElementCollector(doc).ToArray();
            Dictionary<string, XmlDocument> xmls = Export(doc);

            // '/' is replaced for the file name inside the transaction group, which is rolled back.
            Assert.Equal(new[] { "Column.xml", "Door-A.xml" }, FamilyFiles(xmls));
            // The rename made inside the transaction group is undone, so the family keeps its
            // name.
            Assert.Equal("Door/A", door.Name);
            Assert.Equal(before, new FilteredElementCollector(doc).ToArray());
            // No transaction is left open after the export.
            Assert.False(doc.IsModifiable);
        }
    }
}
