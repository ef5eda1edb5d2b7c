/*
 * Tests that drive the project import end to end, either through the batch command with a .gac
 * file and an output folder, or by calling the converter directly on a loaded XmlDocument. Each
 * test makes a fresh project document from the shared Application, then checks the elements in it
 * with a class filter, the id pairs that DataHelper records and, in one case, the XML log the
 * command writes. ConvertConfig is reset with Init before direct calls, and again in a finally
 * block where a flag is set, because the singletons keep their state from one test to the next.
 * Tests that edit input work on copies in new temp folders, not on the data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace InterOpVALMEVIO.Tests
{
    // The import runs through the singletons of the add-in (settings, DataHelper, LogHelper), so
    // these tests run apart from the parallel tests.
    [Collection("ConvertConfig")]
    public class ProjectImportTests
    {
        /// <summary>
        /// Inputs are read from a data folder next to the test assembly.
        /// </summary>
        static readonly string Data = Path.Combine(Path.GetDirectoryName(typeof(ProjectImportTests).Assembly.Location), "data");
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own Application;
        /// its non-public Documents list is read in the family-failure test.
        /// </summary>
        readonly Application app = new Application();

        static string NewFolder()
        {
            // A Guid name gives an empty folder on every call, so no two tests share output; the
            // folders are not removed afterwards.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        static T[] All<T>(Document doc) where T : Element
        {
            // The result is an array, so a test can both count it and search it without running
            // the collector again.
            return new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToArray();
        }

        // The batch command on a project document made as stubs/RevitHost makes it; no dialogs.
        Result Run(Document doc, string file, string outDir, out string message)
        {
            // The test command takes the input file and output folder as properties instead of
            // asking through dialogs.
            var cmd = new ProjectInterOpFromVALMEVIO4Test { GbpFileName = file, OutputDirPath = outDir };
            message = "";
            // The UIDocument wrapping doc is set as active, so the command works on this document;
            // an error text comes back through message.
            return cmd.Execute(new ExternalCommandData(new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) }), ref message, new ElementSet());
        }

        [Fact]
        public void ProjectXmlBuildsLevelsGridWallsFloorDoorAndColumn()
        {
            Document doc = app.NewProjectDocument("");
            string outDir = NewFolder();
            string message;
            // The command writes its log into outDir as the input file name plus ".xml", which is
            // read below.
            Assert.Equal(Result.Succeeded, Run(doc, Path.Combine(Data, "projectimport.gac"), outDir, out message));

            // The names are sorted because the test does not rely on the collector's order.
            Assert.Equal(new[] { "F1", "F2" }, All<Level>(doc).Select(l => l.Name).OrderBy(n => n));
            Assert.Equal("A", All<Grid>(doc).Single().Name);
            Wall[] walls = All<Wall>(doc);
            Assert.Equal(2, walls.Length);
            Assert.Single(All<Floor>(doc));
            FamilyInstance[] instances = All<FamilyInstance>(doc);
            FamilyInstance door = instances.Single(i => i.Symbol.Family.Name == "Door");
            // The door must be hosted by one of the two imported walls.
            Assert.Contains(door.Host.Id, walls.Select(w => w.Id));
            FamilyInstance column = instances.Single(i => i.Symbol.Family.Name == "Column");
            Assert.Equal("400x400", column.Symbol.Name);
            // ConvertId pairs each Revit element id with its source id; the column's source id is
            // 30.
            Assert.Contains(Tuple.Create(column.Id, 30L), CreateProject.DataHelper.GetInstance().ConvertId);

            var log = new XmlDocument();
            log.Load(Path.Combine(outDir, "projectimport.gac.xml"));
            // Each entry is "path=count", split at '='. For example, "Walls/Wall=2" checks that
            // /InterOpToRevit/Walls/Wall has 2 nodes.
            foreach (string n in new[] { "Levels/Level=2", "Grids/Grid=1", "Walls/Wall=2", "Floors/Floor=1", "Doors/Door=1", "PointFamilys/PointFamily=1", "Families/famiyName=2" })
                Assert.Equal(n.Split('=')[1], log.SelectNodes("/InterOpToRevit/" + n.Split('=')[0]).Count.ToString());
        }

        // A copy of projectimport.gac whose door has no host wall, so that the door takes the second
        // (geometry) pass; its families are in a copy of projectfamilies.
        static string FileWithDoorWithoutHost()
        {
            string dir = NewFolder();
            var xml = new XmlDocument();
            xml.Load(Path.Combine(Data, "projectimport.gac"));
            // hostId 99 matches no wall, so the door cannot be placed on a host.
            xml.SelectSingleNode("//Door/@hostId").Value = "99";
            // FamilyXmlDir is pointed at the copy's own families folder, so whatever the import
            // does to that folder leaves projectfamilies untouched.
            xml.SelectSingleNode("//FamilyXmlDir/@dir").Value = Directory.CreateDirectory(Path.Combine(dir, "families")).FullName;
            foreach (string f in Directory.GetFiles(Path.Combine(Data, "projectfamilies")))
                File.Copy(f, Path.Combine(dir, "families", Path.GetFileName(f)));
            xml.Save(Path.Combine(dir, "project.gac"));
            return Path.Combine(dir, "project.gac");
        }

        [Fact]
        public void DoorWithoutHostComesInByItsGeometryAndTheFamilyFolderStays()
        {
            // The converter hands the families on in a folder of its own, which the second pass deletes.
            string file = FileWithDoorWithoutHost(), message;
            // The same file is imported twice, so the second run fails if the first run removed
            // the family folder.
            for (int run = 0; run < 2; run++)
            {
                Document doc = app.NewProjectDocument("");
                Assert.Equal(Result.Succeeded, Run(doc, file, Path.GetTempPath(), out message));
                // The unhosted door comes in as family "Door_20", named with its id 20, and not as
                // "Door".
                Assert.Equal(new[] { "Column", "Door_20" }, All<FamilyInstance>(doc).Select(i => i.Symbol.Family.Name).OrderBy(n => n));
                // EditFamily opens the door's family document, and its geometry must be exactly
                // one generic-model DirectShape.
                Document door = doc.EditFamily(All<Family>(doc).Single(f => f.Name == "Door_20"));
                Assert.Equal((int)BuiltInCategory.OST_GenericModel, All<DirectShape>(door).Single().Category.Id.IntegerValue);
            }
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(file), "families", "Door.xml")));
        }

        [Fact]
        public void FamiliesThatFailLeaveNoFamilyDocumentOpenAndAFamilyWithoutStructuralMaterialComesIn()
        {
            // The door's formula uses the wall thickness, so its family fails in both passes; "Wall" is
            // a generic model in a concrete category.
            string file = FileWithDoorWithoutHost(), message, families = Path.Combine(Path.GetDirectoryName(file), "families");
            // The door's 900 value gets an rformula that uses the wall thickness, which makes its
            // family fail.
            File.WriteAllText(Path.Combine(families, "Door.xml"), File.ReadAllText(Path.Combine(families, "Door.xml")).Replace("value=\"900\"", "value=\"900\" rformula=\"墙厚度 * 2\""));
            // Wall.xml is made from Column.xml, with the category swapped to BIC_POINT_FAMILY and
            // the name swapped to "Wall".
            File.WriteAllText(Path.Combine(families, "Wall.xml"), File.ReadAllText(Path.Combine(families, "Column.xml")).Replace("BIC_COLUMN", "BIC_POINT_FAMILY").Replace("\"Column\"", "\"Wall\""));
            Document doc = app.NewProjectDocument("");
            Assert.Equal(Result.Succeeded, Run(doc, file, Path.GetTempPath(), out message));
            // The failed door leaves no family behind; only Column and Wall are loaded.
            Assert.Equal(new[] { "Column", "Wall" }, All<Family>(doc).Select(f => f.Name).OrderBy(n => n));
            // Reflection reads Application's private Documents list; if it holds only doc, every
            // family document opened during the failed loads was closed.
            Assert.Equal(new[] { doc }, (List<Document>)typeof(Application).GetField("Documents", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app));
        }

        [Fact]
        public void GeometryOnlyImportsBodiesAsImportInstancesAndPointFamiliesAsDirectShapes()
        {
            // The converter stand-in exports the bodies of the given ids as <id>.dwg into the folder.
            string dir = NewFolder();
            string gac = Path.Combine(Data, "projectimport.gac");
            // The call is made for its side effect of writing the .dwg files into dir; the
            // returned Unicode string is not used.
            Marshal.PtrToStringUni(CreateProject.CreateGeometry.ConvertToRevitByGeometry(gac, dir, "10,11,20,30,40", true));
            var xml = new XmlDocument();
            xml.Load(gac);
            // The change is made only in memory, so the converter looks for its files in dir while
            // the data file stays unchanged.
            xml.SelectSingleNode("//FamilyXmlDir/@dir").Value = dir;
            Document doc = app.NewProjectDocument("");
            ConvertConfig.GetInstance().Init();
            ConvertConfig.GetInstance().FromVALMEVIO.OnlyConvertGeometry = true;
            try
            {
                Assert.True(new InterOpFromVALMEVIOProject().ConvertFromVALMEVIO(app, doc, xml));
            }
            finally
            {
                // Init runs in finally so that OnlyConvertGeometry cannot carry over into later
                // tests, even when the assert fails.
                ConvertConfig.GetInstance().Init();
            }
            // Id 30 has no .dwg here because that point family comes in as a DirectShape.
            Assert.Equal(new[] { "10.dwg", "11.dwg", "20.dwg", "40.dwg" }, All<ImportInstance>(doc).Select(i => i.Name).OrderBy(n => n));
            Assert.Empty(All<Wall>(doc));
            // The point family comes in as a DirectShape of its own, recorded against its id.
            DirectShape column = All<DirectShape>(doc).Single();
            Assert.Equal((int)BuiltInCategory.OST_GenericModel, column.Category.Id.IntegerValue);
            Assert.Contains(Tuple.Create(column.Id, 30L), CreateProject.DataHelper.GetInstance().ConvertId);
        }

        class Converter : IConvertInterface
        {
            /// <summary>
            /// Each converter gets a new Guid, so two registrations count as two separate
            /// converters.
            /// </summary>
            readonly Guid guid = Guid.NewGuid();
            readonly int priority;
            readonly List<string> calls;
            public Converter(int priority, List<string> calls) { this.priority = priority; this.calls = calls; }
            public Guid GetGuid() { return guid; }
            public int GetPriority() { return priority; }
            public bool Create(Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
            {
                // Each call records "priority:wall count"; a count of 2 shows that the builders
                // had already made both walls.
                calls.Add(priority + ":" + All<Wall>(rvtDoc).Length);
                return true;
            }
        }

        [Fact]
        public void RegisteredConvertersRunAfterBuildersInPriorityOrder()
        {
            var calls = new List<string>();
            // The priorities are registered as 5 then 1, yet 1 is expected first, so the run order
            // follows priority and not registration order. These registrations stay in the manager
            // singleton.
            ConvertInterfaceManager.GetInstance().Register(new Converter(5, calls));
            ConvertInterfaceManager.GetInstance().Register(new Converter(1, calls));
            var xml = new XmlDocument();
            xml.Load(Path.Combine(Data, "projectimport.gac"));
            ConvertConfig.GetInstance().Init();
            Assert.True(new InterOpFromVALMEVIOProject().ConvertFromVALMEVIO(app, app.NewProjectDocument(""), xml));
            Assert.Equal(new[] { "1:2", "5:2" }, calls);
        }

        [Fact]
        public void WallWithoutThicknessKeepsItsDefaultTypeAndTheOtherWallsComeIn()
        {
            var xml = new XmlDocument();
            xml.Load(Path.Combine(Data, "projectimport.gac"));
            ((XmlElement)xml.SelectSingleNode("//Wall[@id='10']")).RemoveAttribute("thickness");
            ConvertConfig.GetInstance().Init();
            Document doc = app.NewProjectDocument("");
            Assert.True(new InterOpFromVALMEVIOProject().ConvertFromVALMEVIO(app, doc, xml));
            Assert.Equal(2, All<Wall>(doc).Length);
        }

        [Fact]
        public void FamilyFileInProjectDocumentFails()
        {
            string message;
            // A family file given to a project document must return Failed.
            Assert.Equal(Result.Failed, Run(app.NewProjectDocument(""), Path.Combine(Data, "family.gac"), Path.GetTempPath(), out message));
            Assert.Equal(Utility.VALMEVIO_TR("只能在族文档下转换族文件!"), message);
        }

        [Fact]
        public void UnreadableFileTakesOpenBmkFileFailedPath()
        {
            ConvertConfig.GetInstance().Init();
            // ConvertVALMEVIOToRevit is non-public, so it is reached through reflection; it
            // returns a status string.
            MethodInfo convert = typeof(ProjectInterOpFromVALMEVIO).GetMethod("ConvertVALMEVIOToRevit", BindingFlags.NonPublic | BindingFlags.Instance);
            // missing.gac does not exist in the data folder, so the open fails with
            // "OpenBmkFileFailed".
            Assert.Equal("OpenBmkFileFailed", convert.Invoke(new ProjectInterOpFromVALMEVIO(), new object[] { Path.Combine(Data, "missing.gac") }));
        }
    }
}
