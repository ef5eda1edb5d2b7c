/*
 * Tests for importing a family from the exchange XML into a fresh generic-model family document.
 * Most tests load family.gac, initialise the ConvertConfig singleton and call the family converter
 * directly. They then check the resulting types, parameter values and formulas, material,
 * reference planes, forms and labelled dimension. The other two tests go through the test command
 * via Run, checking the returned Result, the message and the log file. Each test builds its own
 * document, so no test depends on state another leaves behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace InterOpVALMEVIO.Tests
{
    public class FamilyImportTests
    {
        /// <summary>
        /// Test inputs such as family.gac are read from a data folder beside the compiled test
        /// assembly.
        /// </summary>
        static readonly string Data = Path.Combine(Path.GetDirectoryName(typeof(FamilyImportTests).Assembly.Location), "data");
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own
        /// Application.
        /// </summary>
        readonly Application app = new Application();

        // Made as stubs/RevitHost makes its family document, from a template of the stand-in.
        Document NewFamilyDocument()
        {
            return app.NewFamilyDocument(Path.Combine(app.FamilyTemplatePath, "Metric Generic Model.rft"));
        }

        static T[] All<T>(Document doc) where T : Element
        {
            // Collects every element of class T in the document, for example all Material or all
            // Extrusion elements, as a typed array.
            return new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToArray();
        }

        // Runs the test command, which takes its file without the open dialog.
        Result Run(Document doc, string gac, out string message)
        {
            // Setting GbpFileName is what lets the command skip the open dialog; any output goes
            // to the temp folder.
            var cmd = new ProjectInterOpFromVALMEVIO4Test { GbpFileName = Path.Combine(Data, gac), OutputDirPath = Path.GetTempPath() };
            // The command reaches the document through the active UI document, so doc is wrapped
            // as that.
            var data = new ExternalCommandData(new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) });
            message = "";
            return cmd.Execute(data, ref message, new ElementSet());
        }

        // The exchange file writes numbers with a decimal point, whatever the culture of the host.
        [Theory]
        [InlineData("en-US")]
        [InlineData("de-DE")]
        public void FamilyXmlBuildsTypesParametersPlanesFormsAndDimension(string culture)
        {
            System.Globalization.CultureInfo hostCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so a culture-dependent parse of the
            // XML's numbers would misread them in this case.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
            try
            {
                BuildFamily();
            }
            finally
            {
                // Restored in finally so a failing assertion does not leave the thread in the test
                // culture for later tests.
                System.Threading.Thread.CurrentThread.CurrentCulture = hostCulture;
            }
        }

        void BuildFamily()
        {
            Document doc = NewFamilyDocument();
            var xml = new XmlDocument();
            xml.Load(Path.Combine(Data, "family.gac"));
            // The converter works through this singleton, which is initialised before each
            // conversion.
            ConvertConfig.GetInstance().Init();
            Assert.True(new InterOpFromVALMEVIOFamily().ConvertFromVALMEVIO(app, doc, xml));

            FamilyManager fm = doc.FamilyManager;
            FamilyType[] types = fm.Types.Cast<FamilyType>().ToArray();
            FamilyType small = types.Single(t => t.Name == "Small"), large = types.Single(t => t.Name == "Large");
            // After the import, Small is the family's current type.
            Assert.Same(small, fm.CurrentType);
            FamilyParameter width = fm.get_Parameter("Width"), height = fm.get_Parameter("Height");
            // Lengths come in millimetres and are stored in feet: 1000 / 304.8 ≈ 3.2808 ft,
            // compared to 6 decimal places.
            Assert.Equal(1000 / 304.8, small.AsDouble(width).Value, 6);
            Assert.Equal(1500 / 304.8, large.AsDouble(width).Value, 6);
            Assert.Equal(2000 / 304.8, small.AsDouble(height).Value, 6);
            // Height is driven by a formula, so its formula text is checked rather than a value
            // per type.
            Assert.Equal("Width * 2", height.Formula);
            // Angles are stored in radians; Math.PI is a half turn.
            Assert.Equal(Math.PI, small.AsDouble(fm.get_Parameter("Sweep Angle")).Value, 6);
            Material concrete = All<Material>(doc).Single(m => m.Name == "Concrete");
            Assert.Equal(127, concrete.Color.Red);
            // The Mat parameter of the Small type holds the element id of the imported Concrete
            // material.
            Assert.Equal(concrete.Id, small.AsElementId(fm.get_Parameter("Mat")));

            // The built-in center plane of the XML is the template's own; only "Right" is new.
            ReferencePlane[] planes = All<ReferencePlane>(doc).OrderBy(p => p.Name).ToArray();
            // Sorting by name makes planes[1] the Center (Left/Right) plane and planes[2] the new
            // Right plane, which the dimension check below relies on.
            Assert.Equal(new[] { "Center (Front/Back)", "Center (Left/Right)", "Right" }, planes.Select(p => p.Name));
            Assert.Single(All<Extrusion>(doc));
            Assert.Single(All<Blend>(doc));
            Assert.Single(All<Sweep>(doc));
            Assert.Single(All<Revolution>(doc));
            // The extrusion's material parameter also points at Concrete.
            Assert.Equal(concrete.Id, All<Extrusion>(doc)[0].get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM).AsElementId());
            Dimension dim = All<Dimension>(doc).Single();
            Assert.Same(width, dim.FamilyLabel);
            // The dimension is labelled with Width and references the left/right center plane and
            // then Right, in that order.
            Assert.Equal(new[] { planes[1].Id, planes[2].Id }, dim.References.Cast<Reference>().Select(r => r.ElementId));
        }

        [Fact]
        public void OneRequestedTypeGetsItsFormulasWhereverItStands()
        {
            Document doc = NewFamilyDocument();
            var xml = new XmlDocument();
            xml.Load(Path.Combine(Data, "family.gac"));
            ConvertConfig.GetInstance().Init();
            // Only the Large type is requested here; Height must still receive its formula.
            Assert.True(new InterOpFromVALMEVIOFamily().ConvertFromVALMEVIO4Geometry(app, doc, xml, "Large"));
            Assert.Equal("Width * 2", doc.FamilyManager.get_Parameter("Height").Formula);
        }

        [Fact]
        public void ProjectFileInFamilyDocumentFails()
        {
            Document doc = NewFamilyDocument();
            string message;
            // A project file in a family document makes the command fail, with the translated
            // message returned through the ref parameter.
            Assert.Equal(Result.Failed, Run(doc, "project.gac", out message));
            Assert.Equal(Utility.VALMEVIO_TR("只能在项目文档下转换项目文件!"), message);
        }

        [Fact]
        public void EmptyXmlIsLoggedAndNothingCreated()
        {
            Document doc = NewFamilyDocument();
            // Counts non-type elements before the run, so the count afterwards shows that the
            // empty file created none.
            int before = new FilteredElementCollector(doc).WhereElementIsNotElementType().Count();
            string message;
            Assert.Equal(Result.Succeeded, Run(doc, "empty.gac", out message));
            Assert.Equal(before, new FilteredElementCollector(doc).WhereElementIsNotElementType().Count());
            // Only the template's one family type remains; no type was added.
            Assert.Single(doc.FamilyManager.Types.Cast<FamilyType>());
            // FileShare.ReadWrite lets the log be read even if it is still open for writing.
            using (var log = new StreamReader(new FileStream(Utility.getLogFile(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains(Utility.VALMEVIO_TR("XML的内容为空."), log.ReadToEnd());
        }
    }
}
