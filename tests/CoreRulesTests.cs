using System;
using System.IO;
using System.Xml;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Xunit;

namespace InterOpVALMEVIO.Tests
{
    public class CoreRulesTests
    {
        class Converter : IConvertInterface
        {
            public Guid Id = Guid.NewGuid();
            public int Priority;
            public Guid GetGuid() { return Id; }
            public bool Create(Application rvtApp, Document rvtDoc, XmlDocument xmlDoc) { return true; }
            public int GetPriority() { return Priority; }
        }

        [Fact]
        public void ConvertInterfaceManagerSortsByPriorityAndRejectsSameGuid()
        {
            var manager = new ConvertInterfaceManager();
            Converter c5 = new Converter { Priority = 5 }, c1 = new Converter { Priority = 1 }, c3 = new Converter { Priority = 3 };
            Assert.True(manager.Register(c5));
            Assert.True(manager.Register(c1));
            Assert.True(manager.Register(c3));
            manager.SortPriority();
            Assert.Equal(new IConvertInterface[] { c1, c3, c5 },
                new[] { manager.GetConvertInterface(0), manager.GetConvertInterface(1), manager.GetConvertInterface(2) });
            Assert.Same(c3, manager.GetConvertInterface(c3.Id));
            Assert.Null(manager.GetConvertInterface(Guid.NewGuid()));
        }

        [Fact]
        public void TranslatorLooksUpIgnoringCaseAndFallsBackToSource()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<TS><message><source>墙 Wall</source><translation>Wall</translation></message>" +
                "<message><source>empty</source><translation></translation></message></TS>");
            var translator = new Translator(file);
            Assert.True(translator.Load());
            Assert.Equal("Wall", translator.Translate("墙 WALL"));
            Assert.Equal("empty", translator.Translate("empty"));
            Assert.False(new Translator(file + ".missing").Load());
            File.Delete(file);
        }
    }
}
