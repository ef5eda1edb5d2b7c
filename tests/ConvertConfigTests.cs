using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.DB;
using InterOpVALMEVIO.Dlg;
using Xunit;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace InterOpVALMEVIO.Tests
{
    // These tests change the ConvertConfig singleton and the config file, so they run apart from
    // the parallel tests.
    [CollectionDefinition("ConvertConfig", DisableParallelization = true)]
    public class ConvertConfigCollection { }

    [Collection("ConvertConfig")]
    public class ConvertConfigTests
    {
        public ConvertConfigTests()
        {
            // Without the file Init would block on a message box.
            Assert.True(File.Exists(ConvertConfig.GetConfigFilePath()), "InterOpRevitConfig.xml is not beside the DLL");
        }

        [Fact]
        public void ShippedFileLoads()
        {
            ConvertConfig config = new ConvertConfig();
            config.Init();
            Assert.Equal("VALMEVIO", config.Caption);
            Assert.False(config.FromVALMEVIO.CallVALMEVIOCrossProcess);
            Assert.True(config.FromVALMEVIO.HoldDimension);
            Assert.True(config.ToVALMEVIO.HoldDimension);
        }

        [Fact]
        public void DialogCancelKeepsAndOkSavesSettings()
        {
            string path = ConvertConfig.GetConfigFilePath();
            byte[] original = File.ReadAllBytes(path);
            try
            {
                foreach (bool ok in new[] { false, true })
                {
                    using (ConfigDlg dlg = new ConfigDlg())
                    {
                        CheckBox box = (CheckBox)dlg.Controls.Find("chkToOnlyGeometry", true)[0];
                        Assert.False(box.Checked);
                        box.Checked = true;
                        dlg.Show();
                        (ok ? dlg.AcceptButton : dlg.CancelButton).PerformClick();
                        Assert.Equal(ok ? DialogResult.OK : DialogResult.Cancel, dlg.DialogResult);
                    }
                    ConvertConfig fresh = new ConvertConfig();
                    fresh.Init();
                    Assert.Equal(ok, fresh.ToVALMEVIO.OnlyConvertGeometry);
                    Assert.Equal(ok, ConvertConfig.GetInstance().ToVALMEVIO.OnlyConvertGeometry);
                    Assert.True(fresh.FromVALMEVIO.HoldDimension);
                    Assert.False(fresh.FromVALMEVIO.OnlyConvertGeometry);
                }
            }
            finally
            {
                File.WriteAllBytes(path, original);
                ConvertConfig.GetInstance().Init();
            }
        }

        [Theory]
        [InlineData("BIC_WINDOW", true, "Metric Window")]
        [InlineData("BIC_WINDOW", false, "Metric Generic Model wall based")]
        [InlineData("BIC_BEAM", false, "Metric Structural Framing - Beams and Braces")]
        [InlineData("BIC_COLUMN", false, "Metric Generic Model")]
        [InlineData("BIC_RAILING", true, "Metric Generic Model")]
        [InlineData("BIC_NO_SUCH", true, null)]
        public void TemplateFileNameFallsBackByCategory(string category, bool holdDimension, string template)
        {
            RevitApp app = new RevitApp();
            ConvertConfig.GetInstance().Init();
            try
            {
                ConvertConfig.GetInstance().FromVALMEVIO.HoldDimension = holdDimension;
                string expected = template == null ? "" : Path.Combine(app.FamilyTemplatePath, template + ".rft");
                Assert.Equal(expected, ConvertConfig.GetTemplateFileName(app, category));
            }
            finally
            {
                ConvertConfig.GetInstance().Init();
            }
        }

        [Fact]
        public void WhitelistHoldsRevitCategoryNames()
        {
            SortedSet<string> list = FamilyInterOpToVALMEVIO.GetWhitelist();
            Assert.Equal(list, ProjectInterOpToVALMEVIO.GetWhitelist());
            Assert.Equal(list, InterOpToVALMEVIO.GetWhitelist());
            Assert.Contains("OST_GenericModel", list);
            Assert.Contains("OST_Doors", list);
            Assert.DoesNotContain("OST_Walls", list);
        }
    }
}
