/*
 * Checks that converting through the helper process gives the same result as calling the native
 * converter inside the add-in's own process. ImportFamily rewrites the CrossProcess switch in the
 * shared config file, runs the import command on a fresh family document, and lists the resulting
 * elements by type and name; the original config is restored whether the import passes or fails.
 * The other two tests drive the named pipe directly. One starts the helper on a file with blank
 * lines and compares what it sends with the in-process result. The other checks that a read ends
 * empty when the process exits without writing.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace InterOpVALMEVIO.Tests
{
    // Switches CrossProcess in the config file, so it runs with the other config tests.
    [Collection("ConvertConfig")]
    public class CrossProcessTests
    {
        static readonly string Bin = Path.GetDirectoryName(typeof(CrossProcessTests).Assembly.Location);

        static string[] ImportFamily(bool crossProcess)
        {
            string config = ConvertConfig.GetConfigFilePath();
            string original = File.ReadAllText(config);
            try
            {
                // If the file holds no "<CrossProcess>false</CrossProcess>" text, nothing changes,
                // and for true the assertion on CallVALMEVIOCrossProcess then fails.
                File.WriteAllText(config, original.Replace("<CrossProcess>false</CrossProcess>", "<CrossProcess>" + crossProcess.ToString().ToLower() + "</CrossProcess>"));
                var app = new Application();
                Document doc = app.NewFamilyDocument(Path.Combine(app.FamilyTemplatePath, "Metric Generic Model.rft"));
                var cmd = new ProjectInterOpFromVALMEVIO4Test { GbpFileName = Path.Combine(Bin, "data", "family.gac"), OutputDirPath = Path.GetTempPath() };
                string message = "";
                Assert.Equal(Result.Succeeded, cmd.Execute(new ExternalCommandData(new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) }), ref message, new ElementSet()));
                Assert.Equal(crossProcess, ConvertConfig.GetInstance().FromVALMEVIO.CallVALMEVIOCrossProcess);
                return new FilteredElementCollector(doc).Cast<Element>().Select(e => e.GetType().Name + ":" + e.Name).ToArray();
            }
            finally
            {
                File.WriteAllText(config, original);
            }
        }

        [Fact]
        public void HelperProcessImportsTheSameElements()
        {
            string[] inProcess = ImportFamily(false);
            Assert.Contains(inProcess, e => e.StartsWith("Extrusion:"));
            Assert.Equal(inProcess, ImportFamily(true));
        }

        [Fact]
        public void PipeGivesBackMultiLineTextWhole()
        {
            string text = "<InterOpToRevit type=\"family\">\n\n  <Params>\n    <Param name=\"a\" />\n  </Params>\n\n</InterOpToRevit>";
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            Process helper = Process.Start(new ProcessStartInfo(Path.Combine(Bin, "InterOpVALMEVIOHelper.exe"), "\"" + file + "\"") { UseShellExecute = false });
            string inProcess = Marshal.PtrToStringUni(ProjectInterOpFromVALMEVIO.ConvertToRevit(file, true));
            // Makes sure the result really holds a blank line, so the pipe comparison covers text
            // with blank lines ahead of the end marker.
            Assert.Contains("\n\n", inProcess);
            Assert.Equal(inProcess, new NamedPipeServer("InterOpVALMEVIOPipe").Read());
            helper.WaitForExit();
            File.Delete(file);
        }

        [Fact]
        public void ReadEndsWhenTheHelperExitsWithoutWriting()
        {
            // "true" exits at once without connecting. Read gets the process so it can stop
            // waiting once it exits, and the 30-second limit keeps a hang from blocking the run.
            Process helper = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false });
            var read = System.Threading.Tasks.Task.Run(() => new NamedPipeServer("InterOpVALMEVIOPipe").Read(helper));
            Assert.True(read.Wait(30000));
            Assert.Equal("", read.Result);
        }
    }
}
