using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ADFUtil.Tests
{
    public class RegistererTests : IDisposable
    {
        static readonly Type R = typeof(Registerer);
        readonly string folder = Path.Combine(Path.GetTempPath(), "adfutil-" + Guid.NewGuid().ToString("N"));
        readonly string log;

        public RegistererTests()
        {
            Directory.CreateDirectory(folder);
            log = Path.Combine(folder, "ADFUtil.log");
            Reflect.Set(R, null, "m_LogFile", log);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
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
            string version = (string)Reflect.Call(R, null, "GetADFVersion", "localhost");
            Assert.Equal("9.3.0.500", version);

            Reflect.Call(R, null, "register", config, "80");
            XmlNodeList added = Added(config, "//httpHandlers/add[contains(@type, 'Version=9.3.0.500,')]");
            Assert.Equal(4, added.Count);
            Assert.Equal(5, Added(config, "//httpHandlers/add").Count);

            // A second run replaces the entries rather than adding more.
            Reflect.Call(R, null, "register", config, "80");
            Assert.Equal(5, Added(config, "//httpHandlers/add").Count);

            Reflect.Call(R, null, "unregister", config, "80");
            Assert.Equal("*.asmx", Added(config, "//httpHandlers/add").Item(0).Attributes["path"].Value);
            Assert.Equal(1, Added(config, "//httpHandlers/add").Count);
            Assert.Contains("Map Handler was removed.", File.ReadAllText(log));
        }
    }
}
