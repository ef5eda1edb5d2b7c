/*
 * Exercises the family export end to end on stub documents. A family is either imported from the
 * family.gac test data or built by hand, then exported by InterOpToVALMEVIOFamily to a .2gac zip,
 * and the XML inside is read back with XPath. Export sets the two dialog results directly, and it
 * checks that the temp folder the export queues for deletion is gone after
 * DataHelper.RemoveNeedDelDirPath. The tests cover type values and formulas, reference planes,
 * forms and dimensions, the hold-dimension switch, area conversion for a nested instance, and the
 * category white list.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using InterOpVALMEVIO.CreateProject;
using Xunit;

namespace InterOpVALMEVIO.Tests
{
    // The export runs through the singletons of the add-in (settings, white list, DataHelper), apart from the parallel tests.
    [Collection("ConvertConfig")]
    public class FamilyExportTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own Application.
        /// </summary>
        readonly Application app = new Application();

        Document NewFamilyDocument()
        {
            return app.NewFamilyDocument(Path.Combine(app.FamilyTemplatePath, "Metric Generic Model.rft"));
        }

        // The family test data imported into a family document, as FamilyImportTests does.
        Document ImportedFamily()
        {
            Document doc = NewFamilyDocument();
            var xml = new XmlDocument();
            xml.Load(Path.Combine(Path.GetDirectoryName(typeof(FamilyExportTests).Assembly.Location), "data", "family.gac"));
            ConvertConfig.GetInstance().Init();
            Assert.True(new InterOpFromVALMEVIOFamily().ConvertFromVALMEVIO(app, doc, xml));
            return doc;
        }

        // Runs the export as FamilyInterOpToVALMEVIO does, doing what OK of its two dialogs does (the check
        // box's flag, the chosen file name); returns the XML of the zip, after the queued temp folder is deleted.
        static XmlElement Export(Document doc, bool holdDimension)
        {
            var export = new InterOpToVALMEVIOFamily();
            export.SetIsHoldDimension(holdDimension);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".2gac");
            // The chosen file name is written by reflection into the private m_sSaveFileName
            // field, where OK of the save dialog would put it.
            typeof(InterOpToVALMEVIOFamily).GetField("m_sSaveFileName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(export, file);
            string temp = export.CreateSrcXmlTempDir("");
            export.SetIsFromFamily(true);
            Assert.Equal("", export.ConvertToVALMEVIO(doc, string.Empty, ""));
            // The temp folder outlives the export and is removed only when the queued folders are
            // deleted.
            Assert.True(Directory.Exists(temp));
            DataHelper.RemoveNeedDelDirPath();
            Assert.False(Directory.Exists(temp));
            var xml = new XmlDocument();
            // The zip is disposed before the file is deleted.
            using (var zip = new ZipArchive(File.OpenRead(file)))
            using (Stream s = zip.GetEntry("revit2VALMEVIO/InterOpToVALMEVIO.xml").Open())
                xml.Load(s);
            File.Delete(file);
            return xml.DocumentElement;
        }

        static string[] Values(XmlElement root, string xpath)
        {
            // Returns each node's Value, so the xpaths must select attributes; an element node
            // would give null.
            return root.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.Value).ToArray();
        }

        [Fact]
        public void ZipHoldsParametersWithFormulasRefPlanesFormsAndDimension()
        {
            Document doc = ImportedFamily();
            XmlElement root = Export(doc, true);

            Assert.Equal("family OST_GenericModel True", root.GetAttribute("type") + " " + root.GetAttribute("builtInCategory") + " " + root.GetAttribute("holdDimension"));
            Assert.Equal("Small", root.SelectSingleNode("FamilyTypes/@currentType").Value);
            XmlElement small = (XmlElement)root.SelectSingleNode("FamilyTypes/FamilyType[@name='Small']");
            // SelectNodes returns nodes in document order, so Width must be written before Mat.
            Assert.Equal(new[] { "1000", "Concrete" }, Values(small, "familyParameter[@name='Width' or @name='Mat']/@value"));
            // Height's formula is expected under both the rformula and the formula attribute, with
            // the same text in each.
            Assert.Equal(new[] { "Width * 2", "Width * 2" }, Values(small, "familyParameter[@name='Height']/@*[name()='rformula' or name()='formula']"));
            Assert.NotNull(root.SelectSingleNode("FamilyTypes/FamilyType[@name='Large']/familyParameter[@name='Width' and @value='1500']"));

            Assert.Equal(new[] { "Center (Left/Right)", "Center (Front/Back)", "Right" }, Values(root, "RefPlanes/RefPlane/@name"));
            XmlElement right = (XmlElement)root.SelectSingleNode("RefPlanes/RefPlane[@name='Right']");
            Assert.Equal("1000,-1000,0 13", right.GetAttribute("origin") + " " + right.GetAttribute("isRef"));

            Assert.Equal(new[] { "0", "500" }, Values(root, "Extrusions/Extrusion/@*[name()='startOffset' or name()='endOffset']"));
            Assert.Equal(4, root.SelectNodes("Blends/Blend/Profile[@topSketchId]/Line").Count);
            Assert.Equal(4, root.SelectNodes("Sweeps/Sweep/Profile/Line").Count);
            Assert.Equal(1, root.SelectNodes("Sweeps/Sweep/Path/Line").Count);
            Assert.Equal(Math.PI, double.Parse(root.SelectSingleNode("Revolutions/Revolution/@endAngle").Value), 6);
            Assert.Equal("Sweep Angle", root.SelectSingleNode("Revolutions/Revolution/@endAngleParameter").Value);

            XmlElement dim = (XmlElement)root.SelectSingleNode("Dimensions/Dimension");
            Assert.Equal("Width 1000", dim.GetAttribute("paramLabel") + " " + dim.GetAttribute("paramValue"));
            // The dimension must refer to every reference plane except Center (Front/Back), in the
            // order they appear under RefPlanes.
            Assert.Equal(Values(root, "RefPlanes/RefPlane[@name!='Center (Front/Back)']/@id"), Values(dim, "Ref/@id"));
        }

        [Fact]
        public void NestedInstanceAreaIsWrittenInSquareMillimetres()
        {
            Document nested = NewFamilyDocument();
            // This is an instance parameter set on the current type to 1.0 square foot. The placed
            // instance copies it from that type.
            nested.FamilyManager.Set(nested.FamilyManager.AddParameter("Section", BuiltInParameterGroup.PG_DATA, ParameterType.Area, true), 1.0);
            Document doc = NewFamilyDocument();
            FamilySymbol symbol = (FamilySymbol)doc.GetElement(nested.LoadFamily(doc, Autodesk.Revit.UI.UIDocument.GetRevitUIFamilyLoadOptions()).GetFamilySymbolIds().First());
            using (var t = new Transaction(doc, "Place"))
            {
                t.Start();
                doc.FamilyCreate.NewFamilyInstance(XYZ.Zero, symbol, new FilteredElementCollector(doc).OfClass(typeof(Level)).First(), Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                t.Commit();
            }
            // 1 square foot is 304.8 mm × 304.8 mm = 92903.04 mm², compared to 6 decimal places.
            Assert.Equal(304.8 * 304.8, double.Parse(Values(Export(doc, false), "//Param[@name='Section']/@value").Single()), 6);
        }

        [Fact]
        public void HoldDimensionOffLeavesDimensionsOut()
        {
            XmlElement root = Export(ImportedFamily(), false);
            Assert.Equal("False", root.GetAttribute("holdDimension"));
            Assert.Null(root.SelectSingleNode("Dimensions"));
            Assert.NotNull(root.SelectSingleNode("Extrusions/Extrusion"));
        }

        /// <summary>
        /// Doors are in the white list and keep their category. Roofs are not, so they are written
        /// as OST_GenericModel.
        /// </summary>
        [Theory]
        [InlineData(BuiltInCategory.OST_Doors, "OST_Doors")]
        [InlineData(BuiltInCategory.OST_Roofs, "OST_GenericModel")]
        public void CategoryOutsideWhiteListIsWrittenAsGenericModel(BuiltInCategory category, string written)
        {
            Document doc = NewFamilyDocument();
            doc.OwnerFamily.FamilyCategory = Category.GetCategory(doc, category);
            Assert.Equal(written, Export(doc, true).GetAttribute("builtInCategory"));
        }
    }
}
