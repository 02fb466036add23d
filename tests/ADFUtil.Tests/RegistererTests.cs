using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using ESRI.ArcGIS.ADF;
using Xunit;

namespace ADFUtil.Tests
{
    /// <summary>
    /// Registerer is driven through private static members; static fields such as m_LogFile,
    /// m_iisFolder and m_iisMajorVersion keep their values across tests, so each test sets what it
    /// needs.
    /// </summary>
    public class RegistererTests : TempFolder
    {
        static readonly Type R = typeof(Registerer);
        readonly string log;

        public RegistererTests()
        {
            log = Path.Combine(folder, "ADFUtil.log");
            Reflect.Set(R, null, "m_LogFile", log);
        }

        string WebConfig(string handlers)
        {
            string path = Path.Combine(folder, "web.config");
            File.WriteAllText(path, "<configuration><system.web><httpHandlers>" + handlers + "</httpHandlers></system.web></configuration>");
            return path;
        }

        static XmlNodeList Added(string config, string xpath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(config);
            return doc.SelectNodes(xpath);
        }

        [Fact]
        public void WindowShowsItsMessage()
        {
            using (Registerer form = new Registerer())
            {
                TextBox box = Reflect.Get<TextBox>(R, form, "textBoxMsg");
                Assert.Contains("command line", box.Text);
                Assert.True(box.ReadOnly);
            }
        }

        [Fact]
        public void RegisterAddsTheFourHandlersAndUnregisterRemovesThem()
        {
            string config = WebConfig("<add path=\"*.asmx\" verb=\"*\" type=\"Other\" />");
            // Called before register in each handler test; the added entries then name
            // Version=9.3.0.500.
            string version = (string)Reflect.Call(R, null, "GetADFVersion", "localhost");
            Assert.Equal("9.3.0.500", version);

            Reflect.Call(R, null, "register", config, "80");
            XmlNodeList added = Added(config, "//httpHandlers/add[contains(@type, 'Version=9.3.0.500,')]");
            Assert.Equal(4, added.Count);
            // Four handler entries plus the *.asmx one that was already there.
            Assert.Equal(5, Added(config, "//httpHandlers/add").Count);

            // A second run replaces the entries rather than adding more.
            Reflect.Call(R, null, "register", config, "80");
            Assert.Equal(5, Added(config, "//httpHandlers/add").Count);

            Reflect.Call(R, null, "unregister", config, "80");
            // Unregister leaves only the entry that was there before.
            Assert.Equal("*.asmx", Added(config, "//httpHandlers/add").Item(0).Attributes["path"].Value);
            Assert.Equal(1, Added(config, "//httpHandlers/add").Count);
            Assert.Contains("Map Handler was removed.", File.ReadAllText(log));
        }

        [Fact]
        public void HandlerEntriesAreAddedToAndRemovedFromApplicationHost()
        {
            IisHost iis = new IisHost(folder, "");
            // Registerer edits applicationHost.config under this inetsrv folder; iis is never
            // registered, so the registry is not touched and needs no Dispose.
            Reflect.Set(R, null, "m_iisFolder", iis.InetSrv);
            Reflect.Call(R, null, "GetADFVersion", "localhost");

            Reflect.Call(R, null, "RegisterADFHandler", "localhost", "", "80");
            string[] names = Added(iis.Config, "//handlers/add").Cast<XmlElement>().Select(add => add.GetAttribute("name")).ToArray();
            // The new entries go right after the last clear element, which cancels those before it.
            string prefix = typeof(Identity).Namespace.Split('.')[0] + "_";
            // The prefix is the namespace's first segment and an underscore, e.g. "A.B.C" gives
            // "A_".
            Assert.Equal(new[] { "Before", prefix + "mapHandler", prefix + "tileHandler", prefix + "mime", prefix + "mime91", "StaticFile" }, names);
            Assert.Equal(4, Added(iis.Config, "//handlers/add[contains(@type, 'Version=9.3.0.500,')]").Count);

            Reflect.Call(R, null, "unRegisterADFHandler", "localhost", "", "80");
            // Only Before and StaticFile remain; clear is not an add element and is not counted.
            Assert.Equal(2, Added(iis.Config, "//handlers/add").Count);
        }

        [Fact]
        public void MimeMapsAreAddedOnceAndAnOtherTypeIsReplaced()
        {
            IisHost iis = new IisHost(folder, "");
            Reflect.Set(R, null, "m_iisFolder", iis.InetSrv);
            // Set by hand to 7, matching the IIS 7 layout that IisHost writes.
            Reflect.Set(R, null, "m_iisMajorVersion", 7);
            // Two runs show each call is repeatable: .nmf is added once, and the .kmz map, which
            // starts as text/plain, is replaced rather than duplicated.
            for (int run = 0; run < 2; run++)
            {
                Reflect.Call(R, null, "SetMimeMapProperty", "localhost", "gis", "80", ".nmf", "application/octet-stream");
                Reflect.Call(R, null, "SetMimeMapProperty", "localhost", "gis", "80", ".kmz", "application/vnd.google-earth.kmz");
            }
            XmlNodeList maps = Added(iis.Config, "//staticContent/mimeMap");
            Assert.Equal(2, maps.Count);
            Assert.Equal(1, Added(iis.Config, "//mimeMap[@fileExtension='.nmf' and @mimeType='application/octet-stream']").Count);
            Assert.Equal(1, Added(iis.Config, "//mimeMap[@fileExtension='.kmz' and @mimeType='application/vnd.google-earth.kmz']").Count);
        }

        [Fact]
        public void RegisterADFHandlersKeepsItsInstanceName()
        {
            // The framework's root web.config, which every run needs, made here if it is missing.
            string rootConfig = RuntimeEnvironment.GetRuntimeDirectory() + "CONFIG" + Path.DirectorySeparatorChar + "web.config";
            // Records whether this test created the file, so only a file it made is deleted.
            bool made = !File.Exists(rootConfig);
            if (made)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(rootConfig));
                File.WriteAllText(rootConfig, "<configuration><system.web><httpHandlers /></system.web></configuration>");
            }
            string exe = typeof(Registerer).Assembly.Location;
            string runLog = Path.Combine(Path.GetDirectoryName(exe), "ADFUtil.log");
            File.Delete(runLog);
            // A log name of a separator and a file name ends up beside the executable, where
            // runLog looks.
            Reflect.Set(R, null, "m_LogFile", Path.DirectorySeparatorChar + "ADFUtil.log");
            try
            {
                // The cast makes the string array one argument; otherwise it would be taken as the
                // whole params list.
                Assert.Empty(Reflect.MessageBoxes(() => Reflect.Call(R, null, "ExecuteCommand", (object)new[] { exe, "registerADFHandlers", "gis", "8080" })));
                Assert.Contains("Register ADF Hander: localhost gis, Port 8080", File.ReadAllText(runLog));
            }
            finally
            {
                if (made)
                {
                    File.Delete(rootConfig);
                    // The folder is removed only if empty, so one that held other files stays.
                    if (!Directory.EnumerateFileSystemEntries(Path.GetDirectoryName(rootConfig)).Any())
                        Directory.Delete(Path.GetDirectoryName(rootConfig));
                }
            }
        }

        [Fact]
        public void LogKeepsBackslashTAndTurnsTabsIntoSpaces()
        {
            // The verbatim string keeps "\t" in the path as two characters; only the real tab
            // becomes four spaces.
            Reflect.Call(R, null, "WriteToLogFile", @"Opened C:\temp\web.config" + "\t" + "ok");
            Assert.Contains(@"Opened C:\temp\web.config    ok", File.ReadAllText(log));
        }
    }
}
