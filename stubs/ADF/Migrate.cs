// Stand-in for the imported library's migrator: it moves a web application that uses the
// library's 9.2 assemblies to the version that ADFUtil registers (appSettings "Version").
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;

namespace ESRI.ArcGIS.ADF.Web.Migration
{
    public class Migrate
    {
        public delegate void LogMessageEventHandler(string message);

        public event LogMessageEventHandler OnMessage;

        /// <summary>
        /// An assembly reference of the library, such as "Root.Web.Controls, Version=9.2.0.1324",
        /// where Root is the first part of this namespace. Group 1 is the text before the version.
        /// </summary>
        private static readonly Regex Version92 = new Regex(
            @"(\b" + typeof(Migrate).Namespace.Split('.')[0] + @"\.[\w.]+\s*,\s*Version\s*=\s*)9\.2\.\d+\.\d+");

        private static readonly string[] Patterns = { "*.aspx", "*.ascx", "*.master" };

        private string path;

        public Migrate(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// True when the folder's web.config references an assembly of the library at 9.2.
        /// </summary>
        public static bool is92Application(string path)
        {
            string webConfig = string.IsNullOrEmpty(path) ? null : Path.Combine(path, "web.config");
            return webConfig != null && File.Exists(webConfig) && Version92.IsMatch(File.ReadAllText(webConfig));
        }

        /// <summary>
        /// Rewrites every 9.2 reference in web.config and in the pages, user controls and master
        /// pages of the folder and its subfolders.
        /// </summary>
        public void Start()
        {
            string version = ConfigurationManager.AppSettings["Version"];
            Rewrite(Path.Combine(path, "web.config"), version);
            foreach (string pattern in Patterns)
            {
                foreach (string file in Directory.GetFiles(path, pattern, SearchOption.AllDirectories))
                {
                    Rewrite(file, version);
                }
            }
        }

        private void Rewrite(string file, string version)
        {
            string text = File.ReadAllText(file);
            string migrated = Version92.Replace(text, "${1}" + version);
            if (migrated == text)
                return;
            File.WriteAllText(file, migrated);
            if (OnMessage != null)
                OnMessage("Migrated " + file + " to version " + version);
        }
    }
}
