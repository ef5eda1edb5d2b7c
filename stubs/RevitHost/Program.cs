// Stands in for Revit, the host program: makes the application and a new empty document, then runs
// commands of InterOpVALMEVIO.dll on it as a ribbon button does, and serves their windows until they are closed.
// It does not call InterOpApp.OnStartup (WPF).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 2 || (args[0] != "project" && args[0] != "family"))
        {
            Console.WriteLine("usage: mono RevitHost.exe project|family <CommandClass> [<CommandClass> ...]");
            return 2;
        }
        var app = new Application();
        Document doc;
        if (args[0] == "project")
            doc = app.NewProjectDocument("");
        else
        {
            string rft = Directory.Exists(app.FamilyTemplatePath)
                ? Directory.GetFiles(app.FamilyTemplatePath, "*.rft", SearchOption.AllDirectories).FirstOrDefault() : null;
            if (rft == null)
            {
                Console.WriteLine("No family template (*.rft) in " + app.FamilyTemplatePath);
                return 1;
            }
            doc = app.NewFamilyDocument(rft);
        }
        var uiApp = new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) };
        string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InterOpVALMEVIO.dll");
        Assembly addin = File.Exists(dll) ? Assembly.LoadFrom(dll) : null;
        foreach (string name in args.Skip(1))
        {
            Type t = addin?.GetType("InterOpVALMEVIO." + name);
            if (t == null || !typeof(IExternalCommand).IsAssignableFrom(t))
            {
                Console.WriteLine(name + " is not in the build yet");
                continue;
            }
            string message = "";
            try
            {
                var command = (IExternalCommand)Activator.CreateInstance(t);
                Result r = command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
                Console.WriteLine(name + ": " + r + ", message: \"" + message + "\"");
            }
            catch (Exception e)
            {
                Console.WriteLine(name + " failed: " + e);
            }
        }
        Console.WriteLine("Elements of " + doc.Title + ":");
        var all = new LogicalOrFilter(new ElementIsElementTypeFilter(), new ElementIsElementTypeFilter(true));
        foreach (Element e in new FilteredElementCollector(doc).WherePasses(all))
            Console.WriteLine("  " + e.Id + "\t" + e.GetType().Name + "\t" + e.Name);
        if (doc.IsFamilyDocument)
        {
            FamilyManager fm = doc.FamilyManager;
            foreach (FamilyParameter p in fm.Parameters)
                Console.WriteLine("Parameter " + p.Definition.Name + " (" + p.StorageType + ")" + (string.IsNullOrEmpty(p.Formula) ? "" : " = " + p.Formula));
            foreach (FamilyType ft in fm.Types)
            {
                Console.WriteLine("Type " + ft.Name + ":");
                foreach (FamilyParameter p in fm.Parameters)
                    Console.WriteLine("  " + p.Definition.Name + " = " + (ft.HasValue(p) ? Value(ft, p) : "(none)"));
            }
        }
        // As Revit does, the host goes on serving the add-in's windows (the import's progress window and its
        // report) while one of them is visible, and ends when they are closed.
        while (System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Any(f => f.Visible))
        {
            System.Windows.Forms.Application.DoEvents();
            System.Threading.Thread.Sleep(50);
        }
        return 0;
    }

    static string Value(FamilyType t, FamilyParameter p)
    {
        switch (p.StorageType)
        {
            case StorageType.Double: return t.AsDouble(p).ToString();
            case StorageType.Integer: return t.AsInteger(p).ToString();
            case StorageType.ElementId: return t.AsElementId(p).ToString();
            default: return t.AsString(p);
        }
    }
}
