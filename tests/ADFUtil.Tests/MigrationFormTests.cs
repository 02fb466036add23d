using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF;
using Xunit;

namespace ADFUtil.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets a fresh form and its own log
    /// file in the folder from TempFolder.
    /// </summary>
    public class MigrationFormTests : TempFolder
    {
        static readonly Type M = typeof(MigrationForm);
        readonly string log;
        readonly MigrationForm form = new MigrationForm();

        public MigrationFormTests()
        {
            log = Path.Combine(folder, "migration.txt");
            // The log goes into the test folder rather than where the form would otherwise put it.
            Reflect.Set(M, form, "MigrationLogFile", log);
        }

        public override void Dispose()
        {
            form.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// A web application whose web.config and pages reference the library at version.
        /// </summary>
        string App(string name, string version)
        {
            string app = Path.Combine(folder, name);
            // The controls subfolder makes migration reach a page below the application root.
            Directory.CreateDirectory(Path.Combine(app, "controls"));
            // The assembly name follows Identity's namespace, e.g. "<namespace>.Web,
            // Version=9.2.0.1324, Culture=neutral".
            string reference = typeof(Identity).Namespace + ".Web, Version=" + version + ", Culture=neutral";
            File.WriteAllText(Path.Combine(app, "web.config"),
                "<configuration><system.web><compilation><assemblies><add assembly=\"" + reference + "\" /></assemblies></compilation></system.web></configuration>");
            File.WriteAllText(Path.Combine(app, "Default.aspx"), "<%@ Register Assembly=\"" + reference + "\" %>");
            File.WriteAllText(Path.Combine(app, "controls", "Map.ascx"), "<%@ Register Assembly=\"" + reference + "\" %>");
            return app;
        }

        CheckedListBox List { get { return Reflect.Get<CheckedListBox>(M, form, "checkedListBoxWebSites"); } }

        string Messages { get { return Reflect.Get<RichTextBox>(M, form, "richTextBoxMsg").Text; } }

        object[] ListFolder(string path)
        {
            // The folder listing is driven with tab index 1 selected and the path taken from
            // tbPath.
            Reflect.Get<TabControl>(M, form, "tabControl1").SelectedIndex = 1;
            Reflect.Get<TextBox>(M, form, "tbPath").Text = path;
            Reflect.Call(M, form, "InitializeFormFileFolder");
            return List.Items.Cast<object>().ToArray();
        }

        static bool Migrated(string app)
        {
            return new[] { "web.config", "Default.aspx", Path.Combine("controls", "Map.ascx") }
                .All(file => File.ReadAllText(Path.Combine(app, file)).Contains("Version=9.3.0.500,"));
        }

        [Fact]
        public void FolderTabListsThe92ApplicationsAmongSubfolders()
        {
            string maps = App("Maps", "9.2.0.1324");
            App("Newer", "9.3.0.500");
            Directory.CreateDirectory(Path.Combine(folder, "Plain"));

            Assert.Equal(new object[] { maps }, ListFolder(folder));
            Assert.True(List.Enabled);
        }

        [Fact]
        public void FolderTabListsAChosenApplicationAloneAndSaysWhenThereIsNone()
        {
            string maps = App("Maps", "9.2.0.1324");
            Assert.Equal(new object[] { maps }, ListFolder(maps));
            Assert.True(List.Enabled);

            // controls holds a page but no web.config, so the list shows only a message and is
            // disabled.
            object[] none = ListFolder(Path.Combine(maps, "controls"));
            Assert.Equal(new object[] { "No web applications to migrate were found." }, none);
            Assert.False(List.Enabled);
        }

        [Fact]
        public void MigrateRewritesTheCheckedApplicationsAndLogsEachStep()
        {
            string maps = App("Maps", "9.2.0.1324");
            string viewer = App("Viewer", "9.2.0.1324");
            ListFolder(folder);
            // Only Maps is checked, so Viewer must stay at 9.2.
            List.SetItemChecked(List.Items.IndexOf(maps), true);

            Reflect.Call(M, form, "btnMigrate_Click", null, EventArgs.Empty);

            Assert.True(Migrated(maps));
            Assert.False(Migrated(viewer));
            Assert.Contains("Migration of " + maps + " is complete.", Messages);
            string logged = File.ReadAllText(log);
            Assert.Contains("Migrating " + maps, logged);
            Assert.Contains("Migrated " + Path.Combine(maps, "controls", "Map.ascx"), logged);
            // The list is built again, without the application that is now migrated.
            Assert.Equal(new object[] { viewer }, List.Items.Cast<object>().ToArray());
        }

        [Fact]
        public void MigrateReportsNothingCheckedAndGoesPastAFolderThatHasGone()
        {
            string maps = App("Maps", "9.2.0.1324");
            string viewer = App("Viewer", "9.2.0.1324");
            ListFolder(folder);

            // With nothing checked the click only reports it and changes no file.
            Reflect.Call(M, form, "btnMigrate_Click", null, EventArgs.Empty);
            Assert.Contains("No web applications are checked.", Messages);
            Assert.False(Migrated(maps) || Migrated(viewer));

            // Both items are checked, then Maps' folder is deleted; the error is reported and
            // Viewer is still migrated.
            List.SetItemChecked(0, true);
            List.SetItemChecked(1, true);
            Directory.Delete(maps, true);
            Reflect.Call(M, form, "btnMigrate_Click", null, EventArgs.Empty);
            Assert.Contains("Error: the folder " + maps + " was not found.", Messages);
            Assert.True(Migrated(viewer));
        }

        object[] ListWebsite(string applications, params string[] apps92)
        {
            // The IIS registry values are restored when this block ends, after the list has been
            // read.
            using (IisHost iis = new IisHost(Path.Combine(folder, "iis"), applications))
            {
                // Applications are made under folder\iis, where the site root wwwroot also is, so
                // passing "wwwroot" makes the root a 9.2 application.
                foreach (string app in apps92)
                    App(Path.Combine("iis", app), "9.2.0.1324");
                iis.Register();
                Reflect.Call(M, form, "InitializeFormWebsite");
                Assert.Equal("Default Web Site", Reflect.Get<ComboBox>(M, form, "cmbWebsites").Text);
                // Items are compared by ToString, which shows a site application by its name, e.g.
                // "/Maps" as "Maps".
                return List.Items.Cast<object>().Select(item => (object)item.ToString()).ToArray();
            }
        }

        [Fact]
        public void WebsiteTabListsTheSitesAnd92Applications()
        {
            string maps = App("Maps", "9.2.0.1324");
            string newer = App("Newer", "9.3.0.500");
            object[] listed = ListWebsite(IisHost.Application("/Maps", maps) + IisHost.Application("/Newer", newer));
            Assert.Equal(new object[] { "Maps" }, listed);
        }

        [Fact]
        public void WebsiteTabListsTheSiteRootWhenItIsTheOnly92Application()
        {
            // With no other 9.2 application, the root is listed by its physical path.
            Assert.Equal(new object[] { Path.Combine(folder, "iis", "wwwroot") }, ListWebsite("", "wwwroot"));
            Assert.True(List.Enabled);
        }

        [Fact]
        public void SilentMigrationMigratesTheFolder()
        {
            string maps = App("Maps", "9.2.0.1324");
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            // RunSilent prints to the console; Console.Out is put back in finally even when the
            // assertion fails.
            Console.SetOut(printed);
            try
            {
                Assert.Empty(Reflect.MessageBoxes(() => Reflect.Call(M, form, "RunSilent", maps)));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.True(Migrated(maps));
            Assert.Contains("Migrated " + Path.Combine(maps, "web.config"), printed.ToString());
        }

        [Fact]
        public void SilentMigrationRefusesAMissingFolderAndOneWithNo92Application()
        {
            string missing = Path.Combine(folder, "Missing");
            string newer = App("Newer", "9.3.0.500");
            // A missing folder and a folder with only a 9.3 application each give one message box
            // with its own text.
            Assert.Equal(new[] { "The folder " + missing + " was not found." },
                Reflect.MessageBoxes(() => Reflect.Call(M, form, "RunSilent", missing)));
            Assert.Equal(new[] { "No 9.2 web application was found in " + newer + "." },
                Reflect.MessageBoxes(() => Reflect.Call(M, form, "RunSilent", newer)));
        }

        [Fact]
        public void LogGoesToTheDocumentsFolder()
        {
            // A bare file name is made into a path in the Personal (Documents) folder.
            Reflect.Set(M, form, "MigrationLogFile", "WebApplicationMigrationUtility.txt");
            Reflect.Call(M, form, "SetLogFilename");
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Assert.Equal(Path.Combine(documents, "WebApplicationMigrationUtility.txt"), Reflect.Get<string>(M, form, "MigrationLogFile"));
        }
    }
}
