// Stand-in for the imported library's IIS helper: it reads IIS 7's own configuration,
// applicationHost.config under the InstallPath of HKLM\SOFTWARE\Microsoft\InetStp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace ESRI.ArcGIS.ADF.Web.Migration
{
    public class IIsWebsiteInfo
    {
        public string FriendlyName { get; set; }
        public string WebsiteID { get; set; }
    }

    public class IIsVirtualDirectoryInfo
    {
        public string VirtualPath { get; set; }
        public string PhysicalPath { get; set; }
    }

    public static class IISHelper
    {
        private static string GetInetStpValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp"))
            {
                if (key == null)
                    throw new InvalidOperationException("IIS is not installed on this machine.");
                return key.GetValue(name) as string;
            }
        }

        private static XmlNodeList SelectSites()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(GetInetStpValue("InstallPath"), "config", "applicationHost.config"));
            return doc.SelectNodes("/configuration/system.applicationHost/sites/site");
        }

        public static List<IIsWebsiteInfo> GetWebsitesOnIISServer(string server)
        {
            List<IIsWebsiteInfo> websites = new List<IIsWebsiteInfo>();
            foreach (XmlElement site in SelectSites())
            {
                websites.Add(new IIsWebsiteInfo { FriendlyName = site.GetAttribute("name"), WebsiteID = site.GetAttribute("id") });
            }
            return websites;
        }

        /// <summary>
        /// The ADSI path of the site bound to port (":80" or "80"), with its root application in
        /// rootADSIPath; both empty when no site has such a binding.
        /// </summary>
        public static string GetIISLocation(string server, string port, out string rootADSIPath)
        {
            rootADSIPath = string.Empty;
            foreach (XmlElement site in SelectSites())
            {
                foreach (XmlElement binding in site.SelectNodes("bindings/binding"))
                {
                    string[] parts = binding.GetAttribute("bindingInformation").Split(':');
                    if (parts.Length > 1 && parts[1] == port.TrimStart(':'))
                    {
                        string location = string.Format("IIS://{0}/W3SVC/{1}", server, site.GetAttribute("id"));
                        rootADSIPath = location + "/Root";
                        return location;
                    }
                }
            }
            return string.Empty;
        }

        public static string GetPhysicalIISRootDirectory(string server)
        {
            return GetInetStpValue("PathWWWRoot");
        }

        /// <summary>
        /// The applications of one site other than its root "/".
        /// </summary>
        public static List<IIsVirtualDirectoryInfo> GetIISApplicationDirectories(string server, string websiteID)
        {
            List<IIsVirtualDirectoryInfo> directories = new List<IIsVirtualDirectoryInfo>();
            foreach (XmlElement site in SelectSites())
            {
                if (site.GetAttribute("id") != websiteID)
                    continue;
                foreach (XmlElement application in site.SelectNodes("application[@path!='/']"))
                {
                    XmlElement root = application.SelectSingleNode("virtualDirectory[@path='/']") as XmlElement;
                    directories.Add(new IIsVirtualDirectoryInfo
                    {
                        VirtualPath = application.GetAttribute("path"),
                        PhysicalPath = root == null ? string.Empty : Environment.ExpandEnvironmentVariables(root.GetAttribute("physicalPath"))
                    });
                }
            }
            return directories;
        }
    }
}
