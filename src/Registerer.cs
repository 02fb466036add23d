/*
 * Runs as a Windows form that, when given command-line options, adds or removes ASP.NET handler
 * entries, IIS script maps and MIME types for a web site and writes a log of every step.
 * Form1_Load hands the arguments to ExecuteCommand, which parses them, finds the IIS site (from an
 * ADSI path, a site ID, or by searching bindings for the port), and reads the IIS folder, IIS
 * version, .NET folder and handler assembly version from the registry and config. It then
 * dispatches to helpers that edit web.config or applicationHost.config as XML, change ADSI
 * ScriptMaps, or run AppCmd, adsutil or ADFUtil64.exe. These helpers read static fields that
 * ExecuteCommand and GetIISFolder fill in, so the setup steps must run first.
 */
using System;
using System.Text;
using System.Collections;
using System.Configuration;
using System.Reflection;
using System.DirectoryServices;
using Microsoft.Win32;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;

namespace ADFUtil
{
    public partial class Registerer : Form
    {
        /// <summary>
        /// Handler paths written by register and RegisterADFHandler; unregister and
        /// unregisterApplicationHost find entries by comparing these exact strings with the decoded
        /// path attribute, so a change here leaves older entries behind on removal.
        /// </summary>
        private static string MIME_HANDLER = "ESRI.ArcGIS.ADF.Web.MimeImage.ashx";
        private static string OLD_MIME_HANDLER = "ESRI.Web.Controls.MIMEImage.aspx";
        private static string TILE_HANDLER = "ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer.TileHandler.ashx";
        private static string MAP_HANDLER = "ESRI.ArcGIS.ADF.Web.UI.WebControls.MapHandler.ashx";

        private static string m_IISDirectory = "";
        private static string m_IISWebsiteName = "";
        /// <summary>
        /// Site number used by SetMimeMapProperty in the adsutil path "w3svc/{id}/root/MimeMap";
        /// GetIISDirectoryPath sets it to the matching site's name and clears it when no binding
        /// matches the port.
        /// </summary>
        private static string m_SiteID = "";
        private static string m_rtd64 = "";
        private static string m_rtd32 = "";
        /// <summary>
        /// Starts with a separator so SetLogFilename can prefix a folder by plain concatenation;
        /// until that runs, WriteToLogFile appends to this root-relative name.
        /// </summary>
        private static string m_LogFile = @"\ADFUtil.log";

        /// <summary>
        /// Set from the same Framework64 directory test that chooses whether the 64-bit web.config
        /// is edited.
        /// </summary>
        static bool m_is64BitOS = false;
        static bool doTrace = true;
        /// <summary>
        /// Default of 6 stays in force when the InetStp registry key cannot be read, which sends
        /// ExecuteCommand and SetMimeMapProperty down the pre-7 (ADSI and adsutil) paths.
        /// </summary>
        static int m_iisMajorVersion = 6;
        static int m_OSMajorVersion = 5;
        /// <summary>
        /// Used as the Version part of every assembly-qualified handler type; GetADFVersion
        /// replaces it from the remote assembly file, the "Version" app setting, or this
        /// executable's assembly version.
        /// </summary>
        static string m_ADFVersion = "9.3.0.500";

        /// <summary>
        /// Defaults used when the registry is unreadable; GetIISFolder overwrites the folder, web
        /// root, AppCmd and adsutil paths, and the remote path options can replace the folder and
        /// root.
        /// </summary>
        static string m_iisWWWRoot = @"C:\inetpub\wwwroot";
        static string m_iisFolder = @"C:\Windows\System32\inetsrv";
        /// <summary>
        /// Built from the default folder when the type initializes; GetIISFolder recomputes it
        /// after it changes m_iisFolder, so later edits to m_iisFolder alone do not move it.
        /// </summary>
        static string m_iisAppCmd = m_iisFolder + @"\AppCmd.exe";
        static string m_iisAdsUtil = @"C:\Inetpub\AdminScripts\adsutil.vbs";
        /// <summary>
        /// Filled by GetIISFolder as "{InstallRoot}v{version}{separator}"; the UNC copy is swapped
        /// for /RemoteNETFrameworkPath when given and is what ExecuteCommand uses to locate a
        /// remote host's web.config.
        /// </summary>
        static string m_netFrameworkFolder = "";
        static string m_netFrameworkFolderUNC = "";


        /// <summary>
        /// Stay null unless the matching /Remote...: option is passed; GetIISFolder and
        /// GetIISDirectoryPath only substitute them when non-empty.
        /// </summary>
        static string m_remoteWebsitePath = null;
        static string m_remoteInetsrvPath = null;
        static string m_remoteNETFrameworkPath = null;

        public Registerer()
        {
            InitializeComponent();
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// args[0] is the executable path, so a length of 1 means no options were given and the
        /// form stays open as a plain window; with options the command runs and the form closes, so
        /// the only UI is any message box raised along the way.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            string[] args = Environment.GetCommandLineArgs();

            if (args.Length == 1)
            {
                return;
            }

            ExecuteCommand(args);
            Close();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Parses the options, resolves site, folders and versions into the static fields, picks
        /// the web.config paths, then performs the one requested action. Exceptions anywhere are
        /// logged and end the run; it returns false on every path, so the log is the only record of
        /// the outcome.
        /// </summary>
        static bool ExecuteCommand(string[] args)
        {
            bool status = false;
            try
            {
                // Must run before the first WriteToLogFile so the header and all later lines go to
                // the resolved log path.
                SetLogFilename();
                string hostName = "localhost";
                string utilPath = "";
                bool registerADFHandler = false;
                bool registerServices = false;
                bool registerRest = false;
                bool registerTokens = false;
                bool unregisterADFHandler = false;
                bool unregisterServices = false;
                bool unregisterRest = false;
                bool unregisterTokens = false;
                bool registerHandler = false;
                bool unregisterHandler = false;
                bool is64BitRegistry = false;
                string port = "80";
                string instanceName = "";
                string siteID = "";
                string iisDirectoryPath = "";

                StringBuilder sb= new StringBuilder();
                // Starts at 1 to skip the executable path; every argument is echoed into sb so the
                // log records the full command.
                for (int i = 1; i < args.Length; i++)
                {
                    sb.AppendFormat(" {0}", args[i]);
                    // The options ending in "registeradf" (registerADF and unregisterADF, bare or
                    // with "/" or "-") read args[2] as the port. All other options read args[2] as
                    // the lower-cased instance name and take the port from args[3].
                    if (i == 2)
                    {
                        if (args[1].ToLower().EndsWith("registeradf"))
                        {
                            // Only this branch trims the value. Example: "-rs arcgis 8080" gives
                            // instanceName "arcgis" and port "8080" from args[3]; "registerADF
                            // 8080" gives port "8080". The short form "-ra 8080" does not end in
                            // "registeradf", so "8080" becomes the instance name and the port
                            // stays "80".
                            port = args[i].Trim();
                        }
                        else
                        {
                            instanceName = args[i].ToLower();
                        }
                    }
                    if (i == 3 && !args[1].ToLower().EndsWith("registeradf"))
                    {
                        port = args[i];
                    }
                    // Named options are found by substring anywhere in the argument and checked
                    // after the positional ones in the same pass, so they win: "-ra /Port:8080"
                    // first sets port to "/Port:8080" and then to "8080".
                    if (args[i].ToLower().Contains("/host:"))
                    {
                        hostName = args[i].Substring(args[i].IndexOf(":") + 1);
                    }
                    if (args[i].ToLower().Contains("/port:"))
                    {
                        port = args[i].Substring(args[i].IndexOf(":") + 1);
                    }
                    if (args[i].ToLower().Contains("/siteid:"))
                    {
                        siteID = args[i].Substring(args[i].IndexOf(":") + 1);
                    }
                    if (args[i].ToLower().Contains("/iisdirectorypath:"))
                    {
                        iisDirectoryPath = args[i].Substring(args[i].IndexOf(":") + 1);
                    }
                    if (args[i].ToLower().Contains("/remotewebsitepath:"))
                    {
                        m_remoteWebsitePath = args[i].Substring(args[i].IndexOf(":") + 1);
                    }
                    if (args[i].ToLower().Contains("/remoteinetsrvpath:"))
                    {
                        m_remoteInetsrvPath = args[i].Substring(args[i].IndexOf(":") + 1);
                    }
                    if (args[i].ToLower().Contains("/remotenetframeworkpath:"))
                    {
                        m_remoteNETFrameworkPath = args[i].Substring(args[i].IndexOf(":") + 1);
                    }
                }
                WriteToLogFile(@"--------------------------------");
                WriteToLogFile(@"Date: " + DateTime.Now.ToString());
                WriteToLogFile(@"Command:" + sb.ToString());

                // Site selection order: an explicit ADSI path wins, then a site ID combined with
                // the host, and only then a search of the host's sites for one bound to the port.
                if (!string.IsNullOrEmpty(iisDirectoryPath))
                {
                    m_IISDirectory = iisDirectoryPath;
                    // The site ID is the path's last part, e.g. "1" in "IIS://localhost/W3SVC/1".
                    m_SiteID = iisDirectoryPath.Substring(iisDirectoryPath.LastIndexOf('/') + 1);
                }
                else if (!string.IsNullOrEmpty(siteID))
                {
                    m_SiteID = siteID;
                    m_IISDirectory = string.Format("IIS://{0}/W3SVC/{1}", hostName, siteID);
                }
                else
                {
                    // GetIISDirectoryPath also sets m_SiteID and returns an empty path when no
                    // site binds the port; the run continues and the ADSI-based helpers then log
                    // that the entry is missing.
                    m_IISDirectory = GetIISDirectoryPath(hostName, port);
                }

                // Get IIS Server folder
                m_iisFolder = GetIISFolder(hostName);
                // Runs after GetIISFolder; for a remote host it reads the assembly file version
                // over the admin share, otherwise from app settings.
                m_ADFVersion = GetADFVersion(hostName);
                m_OSMajorVersion = Environment.OSVersion.Version.Major;

                WriteToLogFile(@"Operating System version: " + Environment.OSVersion.VersionString);

                // Strips the file name from this executable's location; ADFUtil64.exe is expected
                // beside it, and RunIISCommand only logs when it is missing.
                utilPath = Assembly.GetExecutingAssembly().Location;
                int pos = utilPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar.ToString());
                utilPath = utilPath.Substring(0, pos);
                string adfutil64 = System.IO.Path.Combine(utilPath, "ADFUtil64.exe");

                // Each action accepts a bare, "/" and "-" form plus a two-letter form; the handler
                // actions accept only bare and "-". Matching is on the lower-cased text, so case
                // does not matter.
                switch (args[1].ToLower())
                {
                    case "registeradf":
                    case "/registeradf":
                    case "-registeradf":
                    case "-ra":
                        registerADFHandler = true; break;
                    case "unregisteradf":
                    case "/unregisteradf":
                    case "-unregisteradf":
                    case "-ua":
                        unregisterADFHandler = true; break;
                    case "registerservices":
                    case "/registerservices":
                    case "-registerservices":
                    case "-rs":
                        registerServices = true; break;
                    case "unregisterservices":
                    case "/unregisterservices":
                    case "-unregisterservices":
                    case "-us":
                        unregisterServices = true; break;
                    case "registerrest":
                    case "/registerrest":
                    case "-registerrest":
                    case "-rr":
                        registerRest = true; break;
                    case "unregisterrest":
                    case "/unregisterrest":
                    case "-unregisterrest":
                    case "-ur":
                        unregisterRest = true; break;
                    case "registertokens":
                    case "/registertokens":
                    case "-registertokens":
                    case "-rt":
                        registerTokens = true; break;
                    case "unregistertokens":
                    case "/unregistertokens":
                    case "-unregistertokens":
                    case "-ut":
                        unregisterTokens = true; break;
                    case "registeradfhandlers":
                    case "-registeradfhandlers":
                        registerHandler = true; break;
                    case "unregisteradfhandlers":
                    case "-unregisteradfhandlers":
                        unregisterHandler = true; break;
                    default:
                        // An unknown option shows the usage box but does not return: no flag is
                        // set, yet the web.config existence check below still runs and can show
                        // its own error.
                        DisplayUsage(); break;
                }

                // These actions work on a named application under the site, so they stop here
                // without one; registerADF, unregisterADF and unregisterADFHandlers do not need
                // it.
                if (registerServices || unregisterServices || registerRest || unregisterRest || registerTokens || unregisterTokens || registerHandler)
                {
                    if (string.IsNullOrEmpty(instanceName))
                    {
                        WriteToLogFile(@"Error: instance name must be provided.");
                        DisplayUsage();
                        return status;
                    }
                }

                string w3WebConfig = "";
                string w64WebConfig = string.Empty;

                // The runtime directory of the running CLR, which ends in a separator; the script
                // maps below depend on that when they append "aspnet_isapi.dll".
                utilPath = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
                WriteToLogFile(@"Runtime directory: " + utilPath);

                // Maps the 32-bit folder to its 64-bit twin, e.g. "...\Framework\vX\" to
                // "...\Framework64\vX\"; the twin's existence is taken as the 64-bit test.
                string rt64Dir = utilPath.Replace("Framework", "Framework64");
                is64BitRegistry = System.IO.Directory.Exists(rt64Dir);

                // When this process itself runs on the 64-bit runtime, the replace above yields
                // "Framework6464", which never exists, so the flag and folder are set from the
                // runtime path directly.
                if (System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory().Contains("Framework64"))
                {
                    is64BitRegistry = true;
                    rt64Dir = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
                }

                m_is64BitOS = is64BitRegistry;

                if (is64BitRegistry)
                {
                    // Joins directory, "CONFIG", separator and "web.config" in that order, giving
                    // "...\Framework64\vX\CONFIG\web.config" because rt64Dir already ends in a
                    // separator.
                    w64WebConfig = string.Format(@"{0}{2}{1}{3}", rt64Dir, System.IO.Path.DirectorySeparatorChar, @"CONFIG", @"web.config");
                    m_rtd64 = rt64Dir;
                    WriteToLogFile(@"64 bit Runtime directory: " + rt64Dir);
                    WriteToLogFile(@"64 bit Web Config: " + w64WebConfig);
                }

                // A host that is neither "localhost" nor this machine's name is treated as remote:
                // the framework folder read from its registry by GetIISFolder, or the
                // /RemoteNETFrameworkPath override, replaces the local runtime directory.
                if (!(hostName.Trim().ToLower().Equals(@"localhost")) && !(hostName.Trim().ToLower().Equals(Environment.MachineName.ToLower())))
                {
                    utilPath = m_netFrameworkFolder;
                    // Modefy .Net path with remote path
                    w3WebConfig = string.Format(@"{0}{2}{1}{3}", m_netFrameworkFolderUNC, System.IO.Path.DirectorySeparatorChar, @"CONFIG", @"web.config");
                    WriteToLogFile(@"Remote Runtime directory: " + utilPath);
                    WriteToLogFile(@"Remote web.config: " + w3WebConfig);
                }
                else
                {
                    w3WebConfig = string.Format(@"{0}{2}{1}{3}", utilPath, System.IO.Path.DirectorySeparatorChar, @"CONFIG", @"web.config");
                }

                // The 32-bit framework folder written into every ADSI script map; it is the local
                // runtime or the remote framework folder depending on the host check above.
                m_rtd32 = utilPath;
                Trace.WriteLineIf(doTrace, @"Get web config: " + w3WebConfig);
                WriteToLogFile(@"web.config: " + w3WebConfig);

                // Stops before any action if the 32-bit web.config is missing; the 64-bit file is
                // not checked here and register or unregister deal with it themselves.
                if (!System.IO.File.Exists(w3WebConfig))
                {
                    Trace.WriteLineIf(doTrace, @"Web.config not found");
                    Trace.Flush();
                    displayError(string.Format(Properties.Resources.FileNotFound, w3WebConfig));
                    WriteToLogFile(@"Web.config not found: " + w3WebConfig);
                    return status;
                }

                // Edits the 32-bit and, when present, the 64-bit framework web.config; register
                // removes old entries first, so running it twice leaves one set.
                if (registerADFHandler)
                {
                    register(w3WebConfig, port);
                    if (is64BitRegistry)
                    {
                        register(w64WebConfig, port);
                    }
                    // On IIS 7 or later the handlers also go into applicationHost.config; on a
                    // 64-bit system with OS major version 6 or more, that part is handed to
                    // ADFUtil64.exe with "-RegisterADF /Host:... /Port:..." and this process waits
                    // for it to exit.
                    if (m_iisMajorVersion >= 7)
                    {
                        if (m_OSMajorVersion >= 6 && is64BitRegistry == true)
                        {
                            string adfargs = string.Format("{0} /Host:{1} /Port:{2}",
                                    "-RegisterADF",
                                    hostName, port);
                            RunIISCommand(adfutil64, adfargs, true);
                        }
                        else
                        {
                            RegisterADFHandler(hostName, "", port);
                        }
                    }

                }

                // Mirrors registerADF in the same order: both framework web.config files, then
                // applicationHost.config directly or through ADFUtil64.exe.
                if (unregisterADFHandler)
                {
                    unregister(w3WebConfig, port);
                    if (is64BitRegistry)
                    {
                        unregister(w64WebConfig, port);
                    }
                    if (m_iisMajorVersion >= 7)
                    {
                        if (m_OSMajorVersion >= 6 && is64BitRegistry == true)
                        {
                            string adfargs = string.Format("{0} /Host:{1} /Port:{2}",
                                   "-unRegisterADF",
                                   hostName, port);
                            RunIISCommand(adfutil64, adfargs, true);
                        }
                        else
                        {
                            unRegisterADFHandler(hostName, "", port);
                        }
                    }

                }

                if (registerServices)
                {
                    // Before IIS 7 the site is changed through ADSI: an .agsx script map on
                    // "{instance}/services" and a "*" wildcard map on the same folder.
                    if (m_iisMajorVersion < 7)
                    {
                        WriteToLogFile(@"Register AGSX: " + hostName + " " + instanceName + ", Port " + port);
                        RegisterAGSX(hostName, instanceName, port, false);
                        WriteToLogFile(@"Register wildcards: " + hostName + " " + instanceName + ", Port " + port);
                        RegisterWildCardInFolder(hostName, instanceName, "services", port, false);
                    }
                    // On IIS 7 or later with OS major version 6 or more, only a 64-bit system gets
                    // work here, passed to ADFUtil64.exe; on 32-bit systems nothing but the MIME
                    // types below is registered.
                    if (m_iisMajorVersion >= 7 && m_OSMajorVersion >= 6)
                    {
                        if (is64BitRegistry)
                        {
                            string adfargs = string.Format("{0} {1} /Host:{2} /Port:{3}",
                                                   "-RegisterServices", instanceName,
                                                   hostName, port);
                            RunIISCommand(adfutil64, adfargs, true);
                        }
                    }
                    // MIME types are set for every registerServices run; SetMimeMapProperty
                    // chooses applicationHost.config or adsutil by IIS version, and each call
                    // handles its own errors so one failure does not stop the next.
                    WriteToLogFile(@"Register Mime type: .nmf");
                    SetMimeMapProperty(hostName, instanceName, port, ".nmf", "application/octet-stream");
                    WriteToLogFile(@"Register Mime type: .amp");
                    SetMimeMapProperty(hostName, instanceName, port, ".amp", "application/octet-stream");
                    WriteToLogFile(@"Register Mime type: .kmz");
                    SetMimeMapProperty(hostName, instanceName, port, ".kmz", "application/vnd.google-earth.kmz");
                }

                // Runs the ADSI removals whatever the IIS version; when the directory entry cannot
                // be found the helpers log and return without change.
                if (unregisterServices)
                {
                    WriteToLogFile(@"Un-register AGSX: " + hostName + " " + instanceName);
                    RegisterAGSX(hostName, instanceName, port, true); // true = remove
                    WriteToLogFile(@"Un-register wildcards: " + hostName + " " + instanceName);
                    RegisterWildCardInFolder(hostName, instanceName, "services", port, true);
                }

                // Only IIS before 7 gets a wildcard map on "{instance}/rest"; on later versions
                // this action only writes the log line.
                if (registerRest)
                {
                    WriteToLogFile(@"Register Rest wildcards: " + hostName + " " + instanceName + ", Port " + port);
                    if (m_iisMajorVersion < 7)
                    {
                        RegisterWildCardInFolder(hostName, instanceName, "rest", port, false);
                    }
                }

                if (unregisterRest)
                {
                    WriteToLogFile(@"Un-register Rest wildcards: " + hostName + " " + instanceName);
                    RegisterWildCardInFolder(hostName, instanceName, "rest", port, true);
                }

                // Same pattern as rest for the "tokens" folder: a wildcard map before IIS 7, only
                // a log line after.
                if (registerTokens)
                {
                    WriteToLogFile(@"Register Tokens wildcards: " + hostName + " " + instanceName + ", Port " + port);
                    if (m_iisMajorVersion < 7)
                    {
                        RegisterWildCardInFolder(hostName, instanceName, "tokens", port, false);
                    }
                }

                if (unregisterTokens)
                {
                    WriteToLogFile(@"Un-register Tokens wildcards: " + hostName + " " + instanceName);
                    RegisterWildCardInFolder(hostName, instanceName, "tokens", port, true);
                }

                // Acts only on IIS 7 or later; before that nothing is done beyond logging.
                if (registerHandler)
                {
                    WriteToLogFile(@"Register ADF Hander: " + hostName + " " + instanceName + ", Port " + port);
                    if (m_iisMajorVersion >= 7)
                    {
                        if (m_OSMajorVersion >= 6 && is64BitRegistry == true)
                        {
                            string adfargs = string.Format("{0} /Host:{1} {2} /Port:{3}",
                                    "-RegisterADFHandler",
                                   hostName, instanceName, port);
                            RunIISCommand(adfutil64, adfargs, true);
                        }
                        else
                        {
                            RegisterADFHandler(hostName, instanceName, port);
                        }
                    }
                }

                if (unregisterHandler)
                {
                    WriteToLogFile(@"Un-register ADF Hander: " + hostName + " " + instanceName + ", Port " + port);
                    if (m_iisMajorVersion >= 7)
                    {
                        if (m_OSMajorVersion >= 6 && is64BitRegistry == true)
                        {
                            string adfargs = string.Format("{0} /Host:{1} {2} /Port:{3}",
                                    "-unRegisterADFHandler",
                                    hostName, instanceName, port);
                            RunIISCommand(adfutil64, adfargs, true);
                        }
                        else
                        {
                            // The instance is passed empty here, which makes no difference because
                            // unRegisterADFHandler edits applicationHost.config and uses none of
                            // its host, instance or port arguments.
                            unRegisterADFHandler(hostName, "", port);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                WriteToLogFile(exc.Message);
            }
            Trace.Flush();
            // Flushes trace listeners so trace output from the run is written before the form
            // closes.
            return false;
        }

        /// <summary>
        /// Shows the option summary in a modal message box; the caller waits until the user closes
        /// it.
        /// </summary>
        private  static void DisplayUsage()
        {
            StringBuilder sbUsage = new StringBuilder();
            sbUsage.Append(@"usage parameters:" + "\n\n");
            sbUsage.Append(@"ADFUtil -{option} {instanceName} {port}"+"\n");
            sbUsage.Append("\t" + @"{option} - the following options are supported:" + "\n");
            sbUsage.Append("\t\t" + @"-- registerADF {port} - registers the ADF Custom Handlers" + "\n");
            sbUsage.Append("\t\t" + @"-- registerServices {instanceName} {port} - registers the ArcGIS Services web framework" + "\n");
            sbUsage.Append("\t\t" + @"-- registerRest {instanceName} {port} - registers the ArcGIS Rest web framework" + "\n");
            sbUsage.Append("\t\t" + @"-- registerTokens {instanceName} {port} - registers the ArcGIS Token web framework" + "\n");
            sbUsage.Append("\t\t" + @"-- unregisterADF {port} - unregisters the ADF Custom Handlers " + "\n");
            sbUsage.Append("\t\t" + @"-- unregisterServices {instanceName} {port} - unregisters the ArcGIS Services web framework" + "\n\n");
            sbUsage.Append("\t\t" + @"-- unregisterRest {instanceName} {port} - unregisters the ArcGIS Rest web framework" + "\n\n");
            sbUsage.Append("\t\t" + @"-- unregisterTokens {instanceName} {port} - unregisters the ArcGIS Token web framework" + "\n\n");
            sbUsage.Append("\t" + @"{instanceName} - Only required with registering services" + "\n");
            sbUsage.Append("\t\t" + @"-- The location of where the ArcGIS Server Instance was installed (e.g. /ArcGIS)" + "\n");
            sbUsage.Append("\t" + @"{port} - Only required when using non-default port (default is port 80)" + "\n");
            sbUsage.Append("\t\t" + @"-- The web site port number where the ArcGIS Server Instance was installed (e.g. /ArcGIS)" + "\n");
            sbUsage.Append("\n\tAdditional optional parameters:"+"\n");
            sbUsage.Append("\t" + @"</Host:localhost> -- Name of host."+"\n");
            sbUsage.Append("\t" + @"</Port:80> -- Port number on host." + "\n");
            sbUsage.Append("\t" + @"</SiteID:1> -- Website id on host." + "\n");
            sbUsage.Append("\t" + @"</IISDirectoryPath:IIS://localhost/W3SVC/1> -- IIS ADS directory path on host."+"\n");
            sbUsage.Append("\t" + @"</RemoteWebsitePath:\\RemoteComputer\C$\Inetpub\wwwroot> -- Directory path to Website on remote computer." + "\n");
            sbUsage.Append("\t" + @"</RemoteInetsrvPath:\\RemoteComputer\C$\WINDOWS\system32\inetsrv> -- Directory path to Inetsrv on remote computer." + "\n");
            sbUsage.Append("\t" + @"</RemoteNETFrameworkPath:\\RemoteComputer\C$\WINDOWS\Microsoft.NET\Framework> -- Directory path to .NET Framework on remote computer." + "\n");
            MessageBox.Show(sbUsage.ToString(), "ADFUtil");
        }

        /// <summary>
        /// Returns the version used in handler type names and also stores it in m_ADFVersion. For a
        /// remote host it reads InstallDir from the remote registry and builds an admin-share path:
        /// InstallDir "C:\Apps\Srv" on host "gis1" gives "\\gis1\C$\Apps\Srv\DotNet\" plus the
        /// assembly file name, whose file version is used. If the key is absent the previous value
        /// is kept.
        /// </summary>
        private static string GetADFVersion(string host)
        {
            if (!(host.Trim().ToLower().Equals(@"localhost")) && !(host.Trim().ToLower().Equals(Environment.MachineName.ToLower())))
            {
                RegistryKey newKey = null;
                // Open the HKLM or the remote machine..
                newKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, host);

                if (newKey != null)
                {
                    string registryFolder = "";
                    RegistryKey regKeySoftware = newKey.OpenSubKey(@"SOFTWARE\ESRI\ArcServer", false);
                    if (regKeySoftware != null)
                    {
                        // Get the Install directory
                        registryFolder = regKeySoftware.GetValue(@"InstallDir") as string;

                        string path = string.Format(@"{0}{0}{1}{0}{2}${3}{0}{4}{0}{5}",
                            System.IO.Path.DirectorySeparatorChar.ToString(), host.Trim(), registryFolder.Substring(0, 1),
                            registryFolder.Substring(2), "DotNet", "ESRI.ArcGIS.ADF.dll");
                        FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(path);
                        m_ADFVersion = fileVersionInfo.FileVersion;
                        regKeySoftware.Close();
                    }
                    newKey.Close();
                }
            }
            else
            {
                // Locally, the "Version" app setting comes first; an empty value or the one
                // literal version tested below falls back to this executable's own assembly
                // version.
                m_ADFVersion = ConfigurationManager.AppSettings["Version"];
                WriteToLogFile(@"AppSetting Version: " + m_ADFVersion);

                if (string.IsNullOrEmpty(m_ADFVersion) || m_ADFVersion.Equals("9.2.0.0"))
                {
                    m_ADFVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    WriteToLogFile(@"Version not found in AppSetting file. Using Assembly Version: " + m_ADFVersion);
                    WriteToLogFile(@"AppSetting ADF Version: " + m_ADFVersion);
                }
            }
            return m_ADFVersion;
        }

        /// <summary>
        /// Adds the four handler entries to the httpHandlers element of one web.config. Detection
        /// of earlier entries is a plain text search for the exact opening `&lt;add path="..."
        /// verb="*"`, so entries written with other attribute order or quoting are not seen here.
        /// </summary>
        static void register(string webConfig, string port)
        {
            FileStream fs = new FileStream(webConfig, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs);
            string filecontents = sr.ReadToEnd();
            sr.Close();
            fs.Close();
            Trace.WriteLineIf(doTrace, "Opened web.config");
            WriteToLogFile(@"Opened web.config: " + webConfig);

            string mimeEntry = "<add path=\"" + MIME_HANDLER + "\" verb=\"*\"";
            string oldMimeEntry = "<add path=\"" + OLD_MIME_HANDLER + "\" verb=\"*\"";
            string tileEntry = "<add path=\"" + TILE_HANDLER + "\" verb=\"*\"";
            string mapEntry = "<add path=\"" + MAP_HANDLER + "\" verb=\"*\"";

            // If any known handler is already present, removal runs first and the file is read
            // again, so the document parsed next reflects the removal rather than the stale text.
            if (filecontents.IndexOf(mimeEntry) > -1 || filecontents.IndexOf(oldMimeEntry) > -1 || filecontents.IndexOf(tileEntry) > -1 || filecontents.IndexOf(mapEntry) > -1 || filecontents.IndexOf("<add path=\"*.agsx\" verb=\"*\" ") > -1)
            {
                Trace.WriteLineIf(doTrace, "Already registered.  Unregistering...");
                WriteToLogFile(@"Already registered.  Unregistering...");
                unregister(webConfig, port);

                fs = new FileStream(webConfig, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);
                filecontents = sr.ReadToEnd();
                sr.Close();
                fs.Close();

            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(filecontents);

            string ns = doc.DocumentElement.NamespaceURI;

            // Uses the root element's namespace so the lookup also works when the configuration
            // element declares one; only the first httpHandlers element found in document order is
            // edited.
            XmlNodeList nodes = doc.GetElementsByTagName("httpHandlers", ns);
            if (nodes != null)
            {
                XmlNode node;
                if (nodes.Count > 0)
                {
                    node = nodes[0];
                }
                else
                {
                    Trace.WriteLineIf(doTrace, "httpHandler element not found.");
                    WriteToLogFile(@"httpHandler element not found.");
                    // Without an httpHandlers element the method returns before saving, so the
                    // file is left as read (after any removal above).
                    return;
                }
                XmlNode newHandler;
                XmlAttribute verbAttrib;
                XmlAttribute pathAttrib;
                XmlAttribute typeAttrib;
                XmlAttribute validateAttrib;
                newHandler = doc.CreateNode(XmlNodeType.Element, "add", ns);
                verbAttrib = doc.CreateAttribute("verb");
                verbAttrib.Value = "*";
                pathAttrib = doc.CreateAttribute("path");
                pathAttrib.Value = MIME_HANDLER;
                // The handler type is an assembly-qualified name whose Version part comes from
                // m_ADFVersion, so GetADFVersion must have run first.
                string implemType = string.Format("ESRI.ArcGIS.ADF.Web.ImageHandler, ESRI.ArcGIS.ADF.Web, Version={0}, Culture=neutral, PublicKeyToken=8fc3cc631e44ad86", m_ADFVersion);
                typeAttrib = doc.CreateAttribute("type");
                typeAttrib.Value = implemType;
                validateAttrib = doc.CreateAttribute("validate");
                validateAttrib.Value = "false";
                WriteToLogFile(@"ESRI.ArcGIS.ADF.Web.ImageHandler written.");

                newHandler.Attributes.Append(pathAttrib);
                newHandler.Attributes.Append(verbAttrib);
                newHandler.Attributes.Append(typeAttrib);
                newHandler.Attributes.Append(validateAttrib);
                // Each new entry is inserted before the current first child, so after all four the
                // order from the top is map, tile, old image, new image handler, ahead of any
                // existing entries.
                node.InsertBefore(newHandler, node.FirstChild);

                Trace.WriteLineIf(doTrace, "Mime Node Added: " + newHandler.OuterXml);
                WriteToLogFile(@"Mime Node Added: " + newHandler.OuterXml);

                newHandler = doc.CreateNode(XmlNodeType.Element, "add", ns);
                verbAttrib = doc.CreateAttribute("verb");
                verbAttrib.Value = "*";
                pathAttrib = doc.CreateAttribute("path");
                pathAttrib.Value = OLD_MIME_HANDLER;
                implemType = string.Format("ESRI.ArcGIS.Server.WebControls.ImageHandler, ESRI.ArcGIS.Server.WebControls, Version={0}, Culture=neutral, PublicKeyToken=8fc3cc631e44ad86", m_ADFVersion);
                typeAttrib = doc.CreateAttribute("type");
                typeAttrib.Value = implemType;
                validateAttrib = doc.CreateAttribute("validate");
                validateAttrib.Value = "false";
                WriteToLogFile(@"ESRI.ArcGIS.Server.WebControls.ImageHandler written.");

                newHandler.Attributes.Append(pathAttrib);
                newHandler.Attributes.Append(verbAttrib);
                newHandler.Attributes.Append(typeAttrib);
                newHandler.Attributes.Append(validateAttrib);
                node.InsertBefore(newHandler, node.FirstChild);

                Trace.WriteLineIf(doTrace, "Mime Node Added: " + newHandler.OuterXml);
                WriteToLogFile(@"Mime Node Added: " + newHandler.OuterXml);

                newHandler = doc.CreateNode(XmlNodeType.Element, "add", ns);
                verbAttrib = doc.CreateAttribute("verb");
                verbAttrib.Value = "*";
                pathAttrib = doc.CreateAttribute("path");
                pathAttrib.Value = TILE_HANDLER;
                implemType = string.Format("ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer.TileHandler, ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer, Version={0}, Culture=neutral, PublicKeyToken=8fc3cc631e44ad86", m_ADFVersion);
                typeAttrib = doc.CreateAttribute("type");
                typeAttrib.Value = implemType;
                validateAttrib = doc.CreateAttribute("validate");
                validateAttrib.Value = "false";
                newHandler.Attributes.Append(pathAttrib);
                newHandler.Attributes.Append(verbAttrib);
                newHandler.Attributes.Append(typeAttrib);
                newHandler.Attributes.Append(validateAttrib);
                node.InsertBefore(newHandler, node.FirstChild);

                Trace.WriteLineIf(doTrace, "Tile Handler Node Added: " + newHandler.OuterXml);
                WriteToLogFile(@"Tile Handler  Node Added: " + newHandler.OuterXml);

                newHandler = doc.CreateNode(XmlNodeType.Element, "add", ns);
                verbAttrib = doc.CreateAttribute("verb");
                verbAttrib.Value = "*";
                pathAttrib = doc.CreateAttribute("path");
                pathAttrib.Value = MAP_HANDLER;
                implemType = string.Format("ESRI.ArcGIS.ADF.Web.UI.WebControls.MapHandler, ESRI.ArcGIS.ADF.Web.UI.WebControls, Version={0}, Culture=neutral, PublicKeyToken=8fc3cc631e44ad86", m_ADFVersion);
                typeAttrib = doc.CreateAttribute("type");
                typeAttrib.Value = implemType;
                validateAttrib = doc.CreateAttribute("validate");
                validateAttrib.Value = "false";
                newHandler.Attributes.Append(pathAttrib);
                newHandler.Attributes.Append(verbAttrib);
                newHandler.Attributes.Append(typeAttrib);
                newHandler.Attributes.Append(validateAttrib);
                node.InsertBefore(newHandler, node.FirstChild);

                Trace.WriteLineIf(doTrace, "Map Handler Node Added: " + newHandler.OuterXml);
                WriteToLogFile(@"Map Handler  Node Added: " + newHandler.OuterXml);
            }

            // Saves the whole document back over the same path; XmlDocument may change formatting
            // and whitespace of the rest of the file.
            doc.Save(webConfig);
            Trace.WriteLineIf(doTrace, @"Registered successfully.");
            WriteToLogFile(@"Registered successfully.");
        }

        /// <summary>
        /// Removes entries whose decoded path equals one of the four handler constants and saves
        /// only when at least one was removed. A read failure is logged and nothing else happens;
        /// the port argument is not used.
        /// </summary>
        static void unregister(string webConfig, string port)
        {
            StreamReader sr = null;
            FileStream fs = null;
            string filecontents = "";
            try
            {
                fs = new FileStream(webConfig, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);
                filecontents = sr.ReadToEnd();
                Trace.WriteLineIf(doTrace, "Opened web.config");
                WriteToLogFile(@"Opened web.config.");
            }
            catch (Exception e)
            {
                WriteToLogFile(string.Format("Error: {0}", e.Message));
                return;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(filecontents);

            string ns = doc.DocumentElement.NamespaceURI;
            XmlNodeList nodes = doc.GetElementsByTagName("httpHandlers", ns);
            if (nodes != null)
            {
                XmlNode node;
                if (nodes.Count > 0)
                {
                    node = nodes[0];
                }
                else
                {
                    Trace.WriteLineIf(doTrace, "httpHandler element not found.");
                    WriteToLogFile(@"httpHandler element not found.");
                    return;
                }
                XmlNodeList handlers = node.ChildNodes;
                XmlNode handler;
                XmlAttribute path;
                string pathVal;
                bool modified = false;

                // Walks backwards because RemoveChild shrinks the live ChildNodes list; going
                // forward would skip the node that slides into a removed slot.
                for (int i = handlers.Count - 1; i > -1; i--)
                {
                    handler = handlers[i];
                    // Looks for a path attribute with no namespace; nodes without one are skipped.
                    path = handler.Attributes["path", ""];
                    if (path != null && path.Value != null)
                    {
                        pathVal = Decode(path.Value);
                        if (pathVal == MIME_HANDLER)
                        {
                            node.RemoveChild(handler);
                            modified = true;
                            Trace.WriteLineIf(doTrace, "MIME Handler was removed.");
                            WriteToLogFile(@"MIME Handler was removed.");
                        }
                        else if (pathVal == OLD_MIME_HANDLER)
                        {
                            node.RemoveChild(handler);
                            modified = true;
                            Trace.WriteLineIf(doTrace, "OLD MIME Handler was removed.");
                            WriteToLogFile(@"OLD MIME Handler was removed.");
                        }
                        else if (pathVal == TILE_HANDLER)
                        {
                            node.RemoveChild(handler);
                            modified = true;
                            Trace.WriteLineIf(doTrace, "Tile Handler was removed.");
                            WriteToLogFile(@"Tile Handler was removed.");
                        }
                        else if (pathVal == MAP_HANDLER)
                        {
                            node.RemoveChild(handler);
                            modified = true;
                            Trace.WriteLineIf(doTrace, "Map Handler was removed.");
                            WriteToLogFile(@"Map Handler was removed.");
                        }
                    }
                }
                if (modified)
                {
                    doc.Save(webConfig);
                    Trace.WriteLineIf(doTrace, @"MIME Unregistration Successful.");
                    WriteToLogFile(@"MIME Unregistration Successful.");
                }
                else
                {
                    Trace.WriteLineIf(doTrace, @"MIME Unregistration failed.");
                    WriteToLogFile(@"MIME Unregistration failed.");
                }
            }

        }


        //--- IIS section. Used to support IIS 7.0 Legacy mode
        static void RegisterADFHandler(string server, string instance, string port)
        {
            unRegisterADFHandler(server, instance, port);

            string applicationHost = System.IO.Path.Combine(m_iisFolder, @"config\applicationHost.config");

            string ns = "handlers";
            registerApplicationHost(applicationHost,
                ns,
                "ESRI_mime91", OLD_MIME_HANDLER,
                string.Format("ESRI.ArcGIS.Server.WebControls.ImageHandler, ESRI.ArcGIS.Server.WebControls, Version={0}, Culture=neutral, PublicKeyToken=8fc3cc631e44ad86",
                m_ADFVersion));
            registerApplicationHost(applicationHost, ns,
                "ESRI_mime", MIME_HANDLER,
                string.Format("ESRI.ArcGIS.ADF.Web.ImageHandler, ESRI.ArcGIS.ADF.Web, Version={0}, Culture=neutral, PublicKeyToken=8fc3cc631e44ad86",
                m_ADFVersion));
            registerApplicationHost(applicationHost, ns,
                "ESRI_tileHandler", TILE_HANDLER,
                string.Format("ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer.TileHandler, ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer, Version={0}, Culture=neutral, PublicKeyToken=8fc3cc631e44ad86",
                m_ADFVersion));
            registerApplicationHost(applicationHost, ns,
                "ESRI_mapHandler", MAP_HANDLER,
                string.Format("ESRI.ArcGIS.ADF.Web.UI.WebControls.MapHandler, ESRI.ArcGIS.ADF.Web.UI.WebControls, Version={0}, Culture=neutral, PublicKeyToken=8fc3cc631e44ad86",
                m_ADFVersion));
        }

        /// <summary>
        /// Removes the four entries from applicationHost.config one after another; each call reads,
        /// edits and saves the file on its own, and entries are matched by path only.
        /// </summary>
        static void unRegisterADFHandler(string server, string instance, string port)
        {
            string applicationHost = System.IO.Path.Combine(m_iisFolder, @"config\applicationHost.config");
            string ns = "handlers";

            unregisterApplicationHost(applicationHost, ns, "ESRI_mime91", OLD_MIME_HANDLER);
            unregisterApplicationHost(applicationHost, ns, "ESRI_mime", MIME_HANDLER);
            unregisterApplicationHost(applicationHost, ns, "ESRI_tileHandler", TILE_HANDLER);
            unregisterApplicationHost(applicationHost, ns, "ESRI_mapHandler", MAP_HANDLER);
        }

        /// <summary>
        /// Adds one `&lt;add name path verb type preCondition&gt;` element to the first element
        /// named nodeName. If the exact text `&lt;add name="N" path="P"` is found, the entry is
        /// removed and the file reread first. The new element goes right after the last
        /// `&lt;clear&gt;` child, or at the top when there is none. All exceptions are logged and
        /// swallowed.
        /// </summary>
        static void registerApplicationHost(string webConfig, string nodeName, string valueName, string valuePath, string valueType)
        {
            try
            {
                FileStream fs = new FileStream(webConfig, FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(fs);
                string filecontents = sr.ReadToEnd();
                sr.Close();
                fs.Close();
                Trace.WriteLineIf(doTrace, "Opened applicationHost.config");
                WriteToLogFile(@"Opened config file: " + webConfig);

                string xmlTest;
                xmlTest = "<add name=\"" + valueName + "\" path=\"" + valuePath + "\"";

                if (filecontents.IndexOf(xmlTest) > -1)
                {
                    Trace.WriteLineIf(doTrace, "Already registered.  Unregistering...");
                    WriteToLogFile(@"Already registered.  Unregistering...");
                    unregisterApplicationHost(webConfig, nodeName, valueName, valuePath);

                    fs = new FileStream(webConfig, FileMode.Open, FileAccess.Read);
                    sr = new StreamReader(fs);
                    filecontents = sr.ReadToEnd();
                    sr.Close();
                    fs.Close();

                }
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(filecontents);

                string ns = doc.DocumentElement.NamespaceURI;

                XmlNodeList nodes = doc.GetElementsByTagName(nodeName, ns);
                if (nodes != null)
                {
                    XmlNode node;
                    if (nodes.Count > 0)
                    {
                        node = nodes[0];
                    }
                    else
                    {
                        Trace.WriteLineIf(doTrace, nodeName + " element not found.");
                        WriteToLogFile(nodeName + @" element not found.");
                        return;
                    }
                    XmlNodeList childrenList = node.ChildNodes;
                    XmlNode subnode = null;

                    // The loop keeps overwriting subnode, so the last `<clear>` wins; placing the
                    // entry after it keeps it from being wiped by that clear.
                    for (XmlNode oneNode = childrenList[0]; oneNode != null; oneNode = oneNode.NextSibling)
                    {
                        if (oneNode.Name.ToLower().Equals("clear"))
                        {
                            subnode = oneNode;
                        }
                    }

                    XmlNode newHandler;
                    XmlAttribute nameAttrib;
                    XmlAttribute verbAttrib;
                    XmlAttribute pathAttrib;
                    XmlAttribute typeAttrib;
                    XmlAttribute preConditionAttrib;
                    newHandler = doc.CreateNode(XmlNodeType.Element, "add", ns);
                    nameAttrib = doc.CreateAttribute("name");
                    nameAttrib.Value = valueName;
                    verbAttrib = doc.CreateAttribute("verb");
                    verbAttrib.Value = "*";
                    pathAttrib = doc.CreateAttribute("path");
                    pathAttrib.Value = valuePath;
                    typeAttrib = doc.CreateAttribute("type");
                    typeAttrib.Value = valueType;
                    preConditionAttrib = doc.CreateAttribute("preCondition");
                    // Marks the entry for integrated pipeline mode only.
                    preConditionAttrib.Value = "integratedMode";
                    WriteToLogFile(valueName + @" written.");

                    newHandler.Attributes.Append(nameAttrib);
                    newHandler.Attributes.Append(pathAttrib);
                    newHandler.Attributes.Append(verbAttrib);
                    newHandler.Attributes.Append(typeAttrib);
                    newHandler.Attributes.Append(preConditionAttrib);

                    if (subnode == null)
                        node.InsertBefore(newHandler, node.FirstChild);
                    else
                        node.InsertAfter(newHandler, subnode);
                    Trace.WriteLineIf(doTrace, "Node value Added: " + newHandler.OuterXml);
                    WriteToLogFile(@"Node value Added: " + newHandler.OuterXml);
                }

                doc.Save(webConfig);
                Trace.WriteLineIf(doTrace, valueName + @" Registered successfully.");
                WriteToLogFile(valueName + @" Registered successfully.");
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(doTrace, e.Message);
                WriteToLogFile(e.Message);
            }
        }

        /// <summary>
        /// Removes every child of the first nodeName element whose decoded path equals valuePath;
        /// valueName is not compared, so any entry sharing the path is removed whatever its name.
        /// Saves only when something was removed.
        /// </summary>
        static void unregisterApplicationHost(string webConfig, string nodeName, string valueName, string valuePath)
        {
            StreamReader sr = null;
            FileStream fs = null;
            string filecontents = "";
            try
            {
                fs = new FileStream(webConfig, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);
                filecontents = sr.ReadToEnd();
                Trace.WriteLineIf(doTrace, "Opened applicationHost.config");
                WriteToLogFile(@"Opened configuration file: " + webConfig);
            }
            catch (Exception e)
            {
                WriteToLogFile(string.Format("Error: {0} {1}", webConfig, e.Message));
                return;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(filecontents);

            string ns = doc.DocumentElement.NamespaceURI;
            XmlNodeList nodes = doc.GetElementsByTagName(nodeName, ns);
            if (nodes != null)
            {
                XmlNode node;
                if (nodes.Count > 0)
                {
                    node = nodes[0];
                }
                else
                {
                    Trace.WriteLineIf(doTrace, nodeName + " element not found.");
                    WriteToLogFile(nodeName + @" element not found.");
                    return;
                }
                XmlNodeList handlers = node.ChildNodes;
                XmlNode handler;
                XmlAttribute path;
                string pathVal;
                bool modified = false;

                for (int i = handlers.Count - 1; i > -1; i--)
                {
                    handler = handlers[i];
                    path = handler.Attributes["path", ""];
                    if (path != null && path.Value != null)
                    {
                        pathVal = Decode(path.Value);
                        if (valuePath.Equals(pathVal))
                        {
                            node.RemoveChild(handler);
                            modified = true;
                            Trace.WriteLineIf(doTrace, "Node value removed: " + valuePath);
                            WriteToLogFile(@"Node value removed: " + valuePath);
                        }
                    }
                }
                if (modified)
                {
                    doc.Save(webConfig);
                    Trace.WriteLineIf(doTrace, @"Removed successfully: " + valuePath);
                    WriteToLogFile(@"Removed successfully: " + valuePath);
                }
                else
                {
                    Trace.WriteLineIf(doTrace, @"value not removed: " + valuePath);
                    WriteToLogFile(@"value not removed:: " + valuePath);
                }
            }

        }


        /// <summary>
        /// Turns the four XML entity spellings back into characters in order, with "&amp;amp;"
        /// first: "a&amp;amp;b" gives "a&amp;b". The patterns hold no regex metacharacters, so each
        /// replace is a literal substitution.
        /// </summary>
        static string Decode(string input)
        {
            string output = input;
            output = Regex.Replace(output, "&amp;", "&");
            output = Regex.Replace(output, "&lt;", "<");
            output = Regex.Replace(output, "&gt;", ">");
            output = Regex.Replace(output, "&quot;", "\"");
            return output;
        }

        /// <summary>
        /// Adds or removes the .agsx script map on the ADSI entry
        /// "{m_IISDirectory}/ROOT/{instance}/services". Only the entry and m_rtd32 shape the
        /// result; server and port are unused. Errors are logged and swallowed.
        /// </summary>
        static void RegisterAGSX(string server, string instance, string port, bool removeMapping)
        {

            string opVirDir = string.Format(@"{0}/{1}", m_IISDirectory, "ROOT");
            try
            {

                DirectoryEntry service = getDirectoryEntry(opVirDir, instance, "services");

                if (service == null)
                {
                    Trace.WriteLineIf(doTrace, "IIS directory entry does not exist for " + opVirDir + " " + instance + " Services");
                    WriteToLogFile(@"IIS directory entry does not exist for " + opVirDir + " " + instance + " Services");
                    return;
                }

                PropertyCollection prop = service.Properties;

                // Example: m_rtd32 "C:\Windows\Microsoft.NET\Framework\vX\" gives
                // ".agsx,C:\Windows\Microsoft.NET\Framework\vX\aspnet_isapi.dll,1,GET,HEAD,POST,TRACE,DEBUG".
                string scriptMap = string.Format(".agsx,{0}aspnet_isapi.dll,1,GET,HEAD,POST,TRACE,DEBUG", m_rtd32);
                WriteToLogFile(@"Register Mapping: " + scriptMap);

                bool mappingExist = false;
                foreach (Object scriptMapping in (Array)prop["ScriptMaps"].Value)
                {
                    Trace.WriteLineIf(doTrace, scriptMapping.ToString());
                    // Any mapping with "agsx" after its first character counts as present, so an
                    // existing ".agsx" map pointing at another runtime also blocks insertion.
                    if (scriptMapping.ToString().IndexOf("agsx") > 0)
                    {
                        WriteToLogFile(@"Mapping already exist.");
                        mappingExist = true;
                        break;
                    }
                }

                if (removeMapping)
                {
                    if (mappingExist)
                    {
                        // Removal deletes only a value equal to the string built above; a present
                        // .agsx map with a different path or verb list stays.
                        prop["ScriptMaps"].Remove(scriptMap);
                    }
                }
                if (!removeMapping)
                {
                    if (!mappingExist)
                    {
                        // Inserted at the front of ScriptMaps; CommitChanges below writes the list
                        // back to the IIS metabase.
                        prop["ScriptMaps"].Insert(0, scriptMap);
                    }
                }

                service.CommitChanges();

                // The suffix follows the requested direction, not whether a value actually
                // changed.
                string suffix = removeMapping ? "removed" : "added";
                Trace.WriteLineIf(doTrace, ".agsx ScriptMap " + suffix);
                WriteToLogFile(@".agsx ScriptMap " + suffix);
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(doTrace, e.Message);
                WriteToLogFile(e.Message);
            }
        }


        static void RegisterAGSXHandler(string server, string instance, string port)
        {

            string ipInstanceInfo = server + ":" + port;

            WriteToLogFile(@"Register Handler Mapping for: " + ipInstanceInfo + @"/" + instance);

            // Allow new mapping
            string adfargs = string.Format("unlock config \"http://{0}/{1}\" /section:handlers", ipInstanceInfo, instance);
            RunIISCommand(m_iisAppCmd, adfargs, true);

            // Register new mapping
            adfargs = string.Format("set config \"http://{0}/{1}\" /section:handlers /+[name='ESRI_agsx',path='.agsx',verb='GET,HEAD,POST,TRACE,DEBUG',type='{2}aspnet_isapi.dll',preCondition='managedHandler']", ipInstanceInfo, instance, m_rtd32);
            RunIISCommand(m_iisAppCmd, adfargs, true);


        }

        static void RegisterADFHandlerWithAppCmd(string server, string instance, string port)
        {

            // Unregister to clean any previous existing handler and mimeMap
            unRegisterADFHandler(server, instance, port);

            string ipInstanceInfo = server + ":" + port;
            WriteToLogFile(@"Register Handler Mapping for: " + ipInstanceInfo + @"/" + instance);

            string adfargs = string.Empty;
            adfargs = string.Format("set config \"http://{0}/{1}\" /section:handlers /+[name='ESRI_mime',path='{2}',verb='*',type='{3},Version={4},Culture=neutral,PublicKeyToken=8fc3cc631e44ad86',preCondition='integratedMode,runtimeVersionv2.0']", ipInstanceInfo, instance, MIME_HANDLER, "ESRI.ArcGIS.ADF.Web.ImageHandler,ESRI.ArcGIS.ADF.Web", m_ADFVersion);
            RunIISCommand(m_iisAppCmd, adfargs, true);
            adfargs = string.Format("set config \"http://{0}/{1}\" /section:handlers /+[name='ESRI_mime91',path='{2}',verb='*',type='{3},Version={4},Culture=neutral,PublicKeyToken=8fc3cc631e44ad86',preCondition='integratedMode,runtimeVersionv2.0']", ipInstanceInfo, instance, OLD_MIME_HANDLER, "ESRI.ArcGIS.Server.WebControls.ImageHandler,ESRI.ArcGIS.Server.WebControls", m_ADFVersion);
            RunIISCommand(m_iisAppCmd, adfargs, true);
            adfargs = string.Format("set config \"http://{0}/{1}\" /section:handlers /+[name='ESRI_tileHandler',path='{2}',verb='*',type='{3},Version={4},Culture=neutral,PublicKeyToken=8fc3cc631e44ad86',preCondition='integratedMode,runtimeVersionv2.0']", ipInstanceInfo, instance, TILE_HANDLER, "ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer.TileHandler,ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer", m_ADFVersion);
            RunIISCommand(m_iisAppCmd, adfargs, true);
            adfargs = string.Format("set config \"http://{0}/{1}\" /section:handlers /+[name='ESRI_mapHandler',path='{2}',verb='*',type='{3},Version={4},Culture=neutral,PublicKeyToken=8fc3cc631e44ad86',preCondition='integratedMode,runtimeVersionv2.0']", ipInstanceInfo, instance, MAP_HANDLER, "ESRI.ArcGIS.ADF.Web.UI.WebControls.MapHandler,ESRI.ArcGIS.ADF.Web.UI.WebControls", m_ADFVersion);
            RunIISCommand(m_iisAppCmd, adfargs, true);
        }

        /// <summary>
        /// Finds the site or application folder with "appcmd list VDIRS", then removes the six
        /// named handler entries from that folder's web.config and restarts IIS through IISExec.exe
        /// when anything changed.
        /// </summary>
        static void unRegisterADFHandlerWithAppCmd(string server, string instance, string port)
        {
            string w3WebConfig = null;
            FileStream fs = null;
            StreamReader sr = null;
            string keyVal = "physicalPath" + ":";
            string ipInstanceInfo = server + ":" + port;

            WriteToLogFile(@"Un-register Handler Mapping for: " + ipInstanceInfo + @"/" + instance);

            string adfargs = string.Empty;
            if (string.IsNullOrEmpty(instance))
            {
                adfargs = string.Format("list VDIRS \"http://{0}/\"", ipInstanceInfo);
            }
            else
            {
                adfargs = string.Format("list VDIRS \"http://{0}/{1}/\"", ipInstanceInfo, instance);
            }
            // RunIISCommand returns stderr plus a space plus stdout whenever the tool ran, so the
            // empty case below only arises when AppCmd was not found or the call threw.
            string output = RunIISCommand(m_iisAppCmd, adfargs, true);
            int index1;
            int index2;
            if (string.IsNullOrEmpty(output))
            {
                output = m_iisWWWRoot;
            }
            else
            {
                // Takes the text between "physicalPath:" and the next ")": a line like `VDIR
                // "Default Web Site/" (physicalPath:C:\inetpub\wwwroot)` gives
                // "C:\inetpub\wwwroot". Without the key the IIS web root from the registry is
                // used.
                index1 = output.IndexOf(keyVal);
                if (index1 >= 0)
                {
                    index1 += keyVal.Length;
                    index2 = output.IndexOf(")", index1);
                    output = output.Substring(index1, index2 - index1);
                }
                else
                {
                    output = m_iisWWWRoot;
                }
            }

            WriteToLogFile(@"path to website: " + output);
            w3WebConfig = System.IO.Path.Combine(output, "web.config");
            WriteToLogFile(@"Un-register Handler Mapping in: " + w3WebConfig);
            string filecontents = "";

            try
            {
                // A missing web.config is logged and ends the method; there is nothing to remove.
                if (!System.IO.File.Exists(w3WebConfig))
                {
                    WriteToLogFile(@"File does not exist: " + w3WebConfig);
                    return;
                }

                fs = new FileStream(w3WebConfig, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);
                filecontents = sr.ReadToEnd();
                Trace.WriteLineIf(doTrace, "Opened file: " + w3WebConfig);
                WriteToLogFile(@"Opened file: " + w3WebConfig);
            }
            catch (Exception e)
            {
                WriteToLogFile(string.Format("Error: {0} {1}", w3WebConfig, e.Message));
                return;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(filecontents);

            string ns = doc.DocumentElement.NamespaceURI;
            XmlNodeList nodes = doc.GetElementsByTagName("handlers", ns);
            if (nodes != null)
            {
                XmlNode node;
                if (nodes.Count > 0)
                {
                    node = nodes[0];
                }
                else
                {
                    Trace.WriteLineIf(doTrace, "Handler mapping element not found.");
                    WriteToLogFile(@"Handler mapping element not found.");
                    return;
                }
                XmlNodeList handlers = node.ChildNodes;
                XmlNode handler;
                XmlAttribute nameAttrib;
                string scriptName;
                bool modified = false;

                // Backward walk for the same reason as in unregister: removals shift the live
                // child list.
                for (int i = handlers.Count - 1; i > -1; i--)
                {
                    handler = handlers[i];
                    // Matches by the name attribute, unlike the path-based removals elsewhere, so
                    // the entries AppCmd added under these names are found wherever their paths
                    // point.
                    nameAttrib = handler.Attributes["name", ""];
                    if (nameAttrib != null && nameAttrib.Value != null)
                    {
                        scriptName = nameAttrib.Value;
                        if (scriptName.Equals("ESRI_mapHandler"))
                        {
                            node.RemoveChild(handler);
                            modified = true;
                            Trace.WriteLineIf(doTrace, "Handler Mapping removed: " + scriptName);
                            WriteToLogFile(@"Handler Mapping removed: " + scriptName);
                        }
                        if (scriptName.Equals("ESRI_tileHandler"))
                        {
                            node.RemoveChild(handler);
                            modified = true;
                            Trace.WriteLineIf(doTrace, "Handler Mapping removed: " + scriptName);
                            WriteToLogFile(@"Handler Mapping removed: " + scriptName);
                        }
                        if (scriptName.Equals("ESRI_mime"))
                        {
                            node.RemoveChild(handler);
                            modified = true;
                            Trace.WriteLineIf(doTrace, "Handler Mapping removed: " + scriptName);
                            WriteToLogFile(@"Handler Mapping removed: " + scriptName);
                        }
                        if (scriptName.Equals("ESRI_mime91"))
                        {
                            node.RemoveChild(handler);
                            modified = true;
                            Trace.WriteLineIf(doTrace, "Handler Mapping removed: " + scriptName);
                            WriteToLogFile(@"Handler Mapping removed: " + scriptName);
                        }
                        if (scriptName.Equals("ESRI_agsx"))
                        {
                            node.RemoveChild(handler);
                            modified = true;
                            Trace.WriteLineIf(doTrace, "Handler Mapping removed: " + scriptName);
                            WriteToLogFile(@"Handler Mapping removed: " + scriptName);
                        }
                        if (scriptName.Equals("ESRI_Asterisk"))
                        {
                            node.RemoveChild(handler);
                            modified = true;
                            Trace.WriteLineIf(doTrace, "Handler Mapping removed: " + scriptName);
                            WriteToLogFile(@"Handler Mapping removed: " + scriptName);
                        }
                    }
                }
                if (modified)
                {
                    doc.Save(w3WebConfig);
                    Trace.WriteLineIf(doTrace, @"Handler Mapping Unregistration Successful.");
                    WriteToLogFile(@"Handler Mapping Unregistration Successful.");
                    string localPath = Assembly.GetExecutingAssembly().Location;
                    int pos = localPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar.ToString());
                    string iisutilPath = localPath.Substring(0, pos);
                    string iisExec = System.IO.Path.Combine(iisutilPath, "IISExec.exe");
                    // IISExec.exe is expected beside this executable; if it is missing
                    // RunIISCommand only logs that.
                    RunIISCommand(iisExec, "ResetIIS", true);
                }
                else
                {
                    Trace.WriteLineIf(doTrace, @"Handler Mapping Unregistration not required.");
                    WriteToLogFile(@"Handler Mapping Unregistration not required.");
                }
            }
        }

        // Update AppHost config file for file extension operation
        static void ApplicationHostSetOverrideModeDefault(string appHostConfig, string sectionName, string attributeName, string allowDeny)
        {
            System.Xml.XmlDocument appHostXmlDoc = new System.Xml.XmlDocument();

            appHostXmlDoc.Load(appHostConfig);

            if (appHostXmlDoc.DocumentElement == null)
            {
                WriteToLogFile(@"File not found: " + appHostConfig);
                return;
            }

            // Get all "sectionGroup" node named "system.webServer"
            System.Xml.XmlNode sectionGroup = appHostXmlDoc.SelectSingleNode("configuration/configSections/sectionGroup[@name='system.webServer']");

            // Get the "SectionName" node 
            System.Xml.XmlNode sectionNode = sectionGroup.SelectSingleNode(string.Format("section[@name='{0}']", sectionName));

            // Get attribute of section
            System.Xml.XmlAttributeCollection attributes = sectionNode.Attributes;

            // Set attribute node.
            System.Xml.XmlNode allowDefinition = attributes.GetNamedItem(attributeName, appHostXmlDoc.DocumentElement.NamespaceURI);

            // Set value
            allowDefinition.Value = allowDeny;

            // save to disk
            appHostXmlDoc.Save(appHostConfig);
        }

        // Update AppHost config file for file extension
        static void ApplicationHostSetStaticContent(string appHostConfig, string staticContentName, string staticContent, string attributeName, string attributeValue)
        {
            try
            {
                System.Xml.XmlDocument appHostXmlDoc = new System.Xml.XmlDocument();

                appHostXmlDoc.Load(appHostConfig);

                if (appHostXmlDoc.DocumentElement == null)
                {
                    WriteToLogFile(@"File not found: " + appHostConfig);
                    return;
                }

                // Get the "staticContent" node
                System.Xml.XmlNode sectionModule = appHostXmlDoc.SelectSingleNode("configuration/system.webServer/staticContent");

                // Without a staticContent section under configuration/system.webServer nothing is
                // written.
                if (sectionModule != null)
                {
                    // Get the "mimeMap" node that matches the given attribute value
                    System.Xml.XmlNode sectionNode = sectionModule.SelectSingleNode(string.Format("mimeMap[@{0}='{1}']", staticContentName, staticContent));

                    if (sectionNode != null)
                    {
                        // Get attribute of section
                        System.Xml.XmlAttributeCollection attributes = sectionNode.Attributes;

                        if (attributes != null)
                        {
                            // Set attribute node.
                            System.Xml.XmlNode identity = attributes.GetNamedItem(attributeName, appHostXmlDoc.DocumentElement.NamespaceURI);

                            // An existing mimeMap that lacks the attribute is left unchanged and
                            // the file is not saved.
                            if (identity != null)
                            {
                                // Set value
                                identity.Value = attributeValue;

                                // save to disk
                                appHostXmlDoc.Save(appHostConfig);
                            }
                        }
                    }
                    else
                    {
                        System.Xml.XmlElement element = appHostXmlDoc.CreateElement("mimeMap");
                        element.SetAttribute(staticContentName, staticContent);
                        element.SetAttribute(attributeName, attributeValue);

                        sectionModule.AppendChild(element);
                        // save to disk
                        appHostXmlDoc.Save(appHostConfig);
                    }
                }
            }
            catch (Exception e)
            {
                WriteToLogFile(string.Format("Error: {0}", e.Message));
            }
        }
        //--- IIS section. Used to support IIS 7.0 Legacy mode

        static DirectoryEntry getDirectoryEntry(string path, string instance, string childInstance)
        {
            DirectoryEntry site = new DirectoryEntry(path);

            DirectoryEntries instances = site.Children;

            foreach (DirectoryEntry child in instances)
            {
                if (child.Name.ToLower() == instance.ToLower())
                {
                    foreach (DirectoryEntry grandchild in child.Children)
                    {
                        if (grandchild.Name.ToLower().Equals(childInstance.ToLower()))
                        {
                            return grandchild;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first direct child of path whose name matches instance case-insensitively,
        /// or null.
        /// </summary>
        static DirectoryEntry getDirectoryEntry(string path, string instance)
        {
            DirectoryEntry site = new DirectoryEntry(path);

            if (site == null)
            {
                Trace.WriteLineIf(doTrace, string.Format(@"Could not locate {0} Directory Entry", instance));
                WriteToLogFile(string.Format(@"Could not locate {0} Directory Entry", instance));
                return null;
            }

            DirectoryEntries instances = site.Children;

            foreach (DirectoryEntry child in instances)
            {
                if (child.Name.ToLower() == instance.ToLower())
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds or removes the "*" wildcard script map on
        /// "{m_IISDirectory}/ROOT/{instance}/{childInstance}". The directory lookup runs outside
        /// the try block, so ADSI errors there go to ExecuteCommand's handler and end the run,
        /// while errors in the map update are logged here.
        /// </summary>
        static void RegisterWildCardInFolder(string server, string instance, string childInstance, string port, bool removeMapping)
        {
            if (string.IsNullOrEmpty(childInstance))
            {
                // Nothing to do
                return;
            }

            string opVirDir = string.Format(@"{0}/{1}", m_IISDirectory, "ROOT");

            DirectoryEntry entry = getDirectoryEntry(opVirDir, instance, childInstance);
            if (entry == null)
            {
                Trace.WriteLineIf(doTrace, string.Format(@"Could not locate {0}/{1} Directory Entry", instance, childInstance));
                WriteToLogFile(string.Format(@"Could not locate {0}/{1} Directory Entry", instance, childInstance));
                return;
            }

            PropertyCollection prop = entry.Properties;

            try
            {
                // Example: m_rtd32 "C:\Windows\Microsoft.NET\Framework\vX\" gives
                // "*,C:\Windows\Microsoft.NET\Framework\vX\aspnet_isapi.dll,1,GET,HEAD,POST,TRACE,DEBUG".
                string scriptMap = string.Format(@"*,{0}aspnet_isapi.dll,1,GET,HEAD,POST,TRACE,DEBUG", m_rtd32);
                WriteToLogFile(@"Register Mapping " + scriptMap);

                bool mappingExist = false;
                foreach (Object scriptMapping in (Array)prop["ScriptMaps"].Value)
                {
                    Trace.WriteLineIf(doTrace, scriptMapping.ToString());
                    // An entry counts as present when it maps "*", as the one written below does.
                    if (scriptMapping.ToString().StartsWith("*,"))
                    {
                        WriteToLogFile(@"Mapping already exist.");
                        mappingExist = true;
                        break;
                    }
                }

                if (removeMapping)
                {
                    if (mappingExist)
                    {
                        // Like the .agsx case, only a value equal to the string built above is
                        // removed, even though any "*," map counts as present.
                        prop["ScriptMaps"].Remove(scriptMap);
                    }
                }
                if (!removeMapping)
                {
                    if (!mappingExist)
                    {
                        prop["ScriptMaps"].Insert(0, scriptMap);
                    }
                }

                entry.CommitChanges();

                string suffix = removeMapping ? "removed" : "inserted";
                Trace.WriteLineIf(doTrace, @".* ScriptMap " + suffix);
                WriteToLogFile(@".* ScriptMap " + suffix);

            }
            catch (Exception e)
            {
                Trace.WriteLineIf(doTrace, e.Message);
                WriteToLogFile(e.Message);
            }
        }

        /// <summary>
        /// Registers one extension-to-type pair. IIS 7 or later writes applicationHost.config;
        /// earlier versions read and rewrite the site's MimeMap through adsutil run by CScript.
        /// Errors are logged and swallowed, and the server, instance and port arguments are unused.
        /// </summary>
        static void SetMimeMapProperty(string server, string instance, string port, string newExtension, string newMimeType)
        {
            try
            {
                if (m_iisMajorVersion >= 7)
                {
                    string appHostConfig = System.IO.Path.Combine(m_iisFolder, @"config\applicationHost.config");
                    ApplicationHostSetStaticContent(appHostConfig, "fileExtension", newExtension, "mimeType", newMimeType);
                    WriteToLogFile(@"Set Mime type " + newExtension + @" " + newMimeType);
                }
                else
                {
                    string newMimeMapRecord = string.Format(@"{0},{1}", newExtension, newMimeType);
                    ArrayList listMimeMapping = new ArrayList();

                    string commandLine = string.Format(@"{0} GET w3svc/{1}/root/MimeMap", m_iisAdsUtil, m_SiteID);
                    // Reads the current list first because the SET below replaces the whole
                    // MimeMap, so every existing entry must be passed back.
                    string outputStr = RunIISCommand(System.IO.Path.Combine(System.Environment.SystemDirectory, "CScript.exe"), commandLine, true);

                    string compareSt = "(MimeMapList)";
                    // The text after "(MimeMapList)" holds quoted "ext,type" pairs; splitting on
                    // quotes and dropping blank pieces yields them. Example: `(MimeMapList)
                    // ".nmf,application/octet-stream" ".xyz,text/plain"` gives those two records.
                    int index = outputStr.IndexOf(compareSt);
                    if (index > 0)
                    {
                        outputStr = outputStr.Substring(index + compareSt.Length);
                        outputStr = outputStr.Replace("\r\n", "");
                        outputStr = outputStr.Trim();
                        string[] arrParam = outputStr.Split('"');
                        if (arrParam.Length > 0)
                        {
                            for (int j = 0; j < arrParam.Length; j++)
                            {
                                string str = arrParam[j];
                                str = str.Trim();
                                if (!string.IsNullOrEmpty(str))
                                {
                                    listMimeMapping.Add(str);
                                    // An exact record match, ignoring case, means the mapping
                                    // already exists and nothing is written; a different type for
                                    // the same extension does not match and gets appended.
                                    if (newMimeMapRecord.ToLower().Equals(str.ToLower()))
                                    {
                                        WriteToLogFile(@"Already exist, mime type: " + newExtension + @" " + newMimeType);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    listMimeMapping.Add(newMimeMapRecord);

                    string arguments = string.Empty;
                    for (int i = 0; i < listMimeMapping.Count; i++)
                    {
                        // Each record is wrapped in double quotes and space-separated, e.g. `
                        // ".xyz,text/plain" ".amp,application/octet-stream"`.
                        arguments = arguments + @" " + @"""" + listMimeMapping[i] + @"""";
                    }

                    commandLine = string.Format(@"{0} SET w3svc/{1}/root/MimeMap {2}", m_iisAdsUtil, m_SiteID, arguments);

                    RunIISCommand(System.IO.Path.Combine(System.Environment.SystemDirectory, "CScript.exe"), commandLine, true);
                    WriteToLogFile(@"Set Mime type " + newExtension + @" " + newMimeType);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(doTrace, e.Message);
                WriteToLogFile(e.Message);
            }
        }

        /// <summary>
        /// Searches the host's W3SVC children of schema class IIsWebServer for one bound to the
        /// port and returns its ADSI path, also setting m_SiteID. Plain bindings are checked before
        /// SSL bindings, and the first match ends the search. Exceptions are logged and return
        /// whatever path had been set.
        /// </summary>
        static string GetIISDirectoryPath(string host, string port)
        {
            string adsPath = string.Format(@"IIS://{0}/W3SVC", host);
            m_IISDirectory = string.Empty;
            string portInstance = string.Empty;
            string securePortInstance = string.Empty;
            bool portFound = false;
            try
            {
                DirectoryEntry root = new DirectoryEntry(adsPath);
                if (root == null || root.Children == null)
                {
                    return string.Empty;
                }
                foreach (DirectoryEntry entry in root.Children)
                {
                    // Is it a Web Service if so get the Path and Name
                    if (entry.SchemaClassName == @"IIsWebServer")
                    {
                        // Site ID and path are stored before the bindings are tested, so they
                        // always hold the last site visited; the check after the loop clears them
                        // when the port never matched.
                        m_SiteID = entry.Name;
                        m_IISDirectory = entry.Path;
                        WriteToLogFile(@"IIS ADS directory: " + m_IISDirectory);
                        PropertyCollection pCollection = entry.Properties;

                        if (pCollection != null)
                        {
                            // ServerComment has the value of Website Name
                            PropertyValueCollection servercomment = pCollection["ServerComment"];
                            m_IISWebsiteName = servercomment.Value.ToString();

                            WriteToLogFile(@"IIS Website Name: " + m_IISWebsiteName);

                            // ServerBindings has the value of Website Port
                            // Porperty can be string or array
                            PropertyValueCollection serverbindings = pCollection["ServerBindings"];
                            if (serverbindings != null && serverbindings.Value != null)
                            {
                                string binding = string.Empty;
                                // A single binding comes back as a string and several as an object
                                // array, hence the two ways of reading Value.
                                for (int i = 0; i < serverbindings.Count; i++)
                                {
                                    if (serverbindings.Count > 1)
                                    {
                                        Object[] sBindingObject = serverbindings.Value as Object[];
                                        binding = sBindingObject.GetValue(i) as string;
                                    }
                                    else
                                    {
                                        binding = serverbindings.Value as string;
                                    }
                                    if (!string.IsNullOrEmpty(binding))
                                    {
                                        WriteToLogFile(@"IIS Website ServerBinding: " + binding);
                                        binding = binding.Trim();
                                        // Bindings have the form "ip:port:hostheader": ":80:"
                                        // splits into "", "80", "" and gives port "80".
                                        string[] arrString = binding.Split(':');

                                        if (arrString.Length >= 2)
                                        {
                                            portInstance = arrString[1];
                                        }
                                        if (portInstance.Equals(port))
                                        {
                                            entry.Close();
                                            portFound = true;
                                            WriteToLogFile(@"Found Website Port: " + portInstance);
                                            break;
                                        }
                                    }
                                }
                                if (portFound)
                                {
                                    break;
                                }
                            }
                            // Secure Indetity has the value of Website SSL Port
                            PropertyValueCollection secureBindings = pCollection["SecureBindings"];
                            if (secureBindings != null && secureBindings.Value != null)
                            {
                                string binding = string.Empty;
                                for (int i = 0; i < secureBindings.Count; i++)
                                {
                                    if (secureBindings.Count > 1)
                                    {
                                        Object[] sBindingObject = secureBindings.Value as Object[];
                                        binding = sBindingObject.GetValue(i) as string;
                                    }
                                    else
                                    {
                                        binding = secureBindings.Value as string;
                                    }

                                    if (!string.IsNullOrEmpty(binding))
                                    {
                                        WriteToLogFile(@"IIS Website SSL ServerBinding: " + binding);
                                        binding = binding.Trim();
                                        string[] arrString = binding.Split(':');
                                        if (arrString.Length >= 2)
                                        {
                                            securePortInstance = arrString[1];
                                        }
                                        if (securePortInstance.Equals(port))
                                        {
                                            entry.Close();
                                            portFound = true;
                                            WriteToLogFile(@"Found Website SSL Port: " + securePortInstance);
                                            break;
                                        }
                                    }
                                }
                                if (portFound)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    entry.Close();
                }
                root.Close();
                // portInstance and securePortInstance keep the last value parsed, which equals the
                // port only when the loops broke on a match.
                if (!portInstance.Equals(port) && !securePortInstance.Equals(port))
                {
                    m_SiteID = string.Empty;
                    m_IISDirectory = string.Empty;
                    WriteToLogFile(@"Website does not exist on port " + port);
                }
                else
                {
	                if(!string.IsNullOrEmpty(m_IISDirectory))
	                {

		                // Get Website Physical path
		                string physicalPath = "";
		                string error = "";
		                // The physical folder is read from "{site}/Root" and only logged; a given
		                // /RemoteWebsitePath replaces it in that log line.
		                string siteRoot = string.Format(@"{0}/Root", m_IISDirectory);
		                if (GetPhysicalPath(siteRoot, out physicalPath, out error))
		                {
		                    if (!string.IsNullOrEmpty(m_remoteWebsitePath))
		                    {
		                        physicalPath = m_remoteWebsitePath;
		                    }
		                    WriteToLogFile(@"Website path on Disk: " + physicalPath);
		                }
		                else
		                {
		                    WriteToLogFile(@"Error: " + error);
		                }
	                }
                }
            }
            catch (Exception e)
            {
                WriteToLogFile(e.Message);
            }
            return m_IISDirectory;
        }

        /// <summary>
        /// Reads the "Path" property of an ADSI entry; any failure returns false with the message
        /// in status and a null path.
        /// </summary>
        static bool GetPhysicalPath(string iisPath, out string physicalPath, out string status)
        {
            try
            {
                DirectoryEntry vDir = new DirectoryEntry(iisPath);
                physicalPath = vDir.Properties["Path"].Value.ToString();
                status = null;
            }
            catch (Exception e)
            {
                status = "Error: " + e.Message;
                physicalPath = null;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Reads IIS and .NET locations from HKLM locally or on a remote host and stores them in
        /// the static fields; it returns m_iisFolder, which keeps its previous value if the
        /// registry cannot be read. The IIS version set here controls most branches in
        /// ExecuteCommand.
        /// </summary>
        static string GetIISFolder(string host)
        {
            try
            {
                WriteToLogFile(@"Getting from registry IIS information for host " + host);
                RegistryKey newKey = null;
                // Open the HKLM or the remote machine..
                if (!(host.Trim().ToLower().Equals(@"localhost")) && !(host.Trim().ToLower().Equals(Environment.MachineName.ToLower())))
                {
                    newKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, host);
                }
                else
                {
                    newKey = Registry.LocalMachine;
                }
                if (newKey != null)
                {
                    // Open the Software Key..
                    RegistryKey regKeySoftware = newKey.OpenSubKey(@"SOFTWARE\Microsoft\InetStp", false);

                    if (regKeySoftware != null)
                    {
                        // Get the Install directory
                        m_iisFolder = regKeySoftware.GetValue(@"InstallPath") as string;
                        m_iisFolder.Trim();
                        // Get the WWW Root directory
                        m_iisWWWRoot = regKeySoftware.GetValue(@"PathWWWRoot") as string;
                        m_iisWWWRoot.Trim();
                        // Get WWW MajorVersion
                        m_iisMajorVersion = Convert.ToInt32(regKeySoftware.GetValue(@"MajorVersion"), System.Globalization.CultureInfo.InvariantCulture);

                        // Modefy with remote path
                        if (!string.IsNullOrEmpty(m_remoteInetsrvPath) && !string.IsNullOrEmpty(m_remoteWebsitePath))
                        {
                            m_iisFolder = m_remoteInetsrvPath;
                            m_iisWWWRoot = m_remoteWebsitePath;
                        }
                        m_iisAppCmd = System.IO.Path.Combine(m_iisFolder, "AppCmd.exe");
                        // Drops a trailing separator so the parent folder can be found:
                        // "C:\inetpub\wwwroot\" becomes "C:\inetpub\wwwroot", whose parent gives
                        // "C:\inetpub\AdminScripts\adsutil.vbs".
                        if (m_iisWWWRoot.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                        {
                            m_iisWWWRoot = m_iisWWWRoot.Substring(0, m_iisWWWRoot.Length - 1);
                        }
                        string pathTemp = m_iisWWWRoot.Substring(0, m_iisWWWRoot.LastIndexOf(System.IO.Path.DirectorySeparatorChar.ToString()));
                        m_iisAdsUtil = System.IO.Path.Combine(pathTemp, @"AdminScripts\adsutil.vbs");
                        regKeySoftware.Close();
                    }

                    // Open the Software Key..
                    RegistryKey regKeyFW = newKey.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework", false);
                    if (regKeyFW != null)
                    {
                        // Get the InstallRoot
                        string installRoot = regKeyFW.GetValue("InstallRoot") as string;
                        if (!installRoot.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                        {
                            installRoot = installRoot + System.IO.Path.DirectorySeparatorChar;
                        }
                        // Get NET version.
                        string dotNetFrameworkVersion = System.Environment.Version.ToString();
                        dotNetFrameworkVersion = dotNetFrameworkVersion.Substring(0, dotNetFrameworkVersion.LastIndexOf("."));
                        m_netFrameworkFolder = string.Format("{0}v{1}{2}", installRoot, dotNetFrameworkVersion, System.IO.Path.DirectorySeparatorChar);
                        m_netFrameworkFolderUNC = m_netFrameworkFolder;

                        if (!string.IsNullOrEmpty(m_remoteNETFrameworkPath))
                        {
                            m_netFrameworkFolderUNC = m_remoteNETFrameworkPath;
                        }
                        regKeyFW.Close();
                    }
                    newKey.Close();
                }
                WriteToLogFile(@"IIS Server: " + m_iisFolder);
                WriteToLogFile(@"IIS Location: " + m_iisWWWRoot);
                WriteToLogFile(@"IIS version: " + m_iisMajorVersion.ToString());
            }
            catch (Exception e)
            {
                WriteToLogFile(e.Message);
            }
            return m_iisFolder;
        }

        /// <summary>
        /// Starts a program hidden with both output streams redirected and, when asked, waits for
        /// it and returns its error text, a space, then its output, logging each non-empty part. A
        /// missing file is logged and gives an empty string; exceptions are logged too. Without
        /// waiting it returns empty and Close only releases the handle.
        /// </summary>
        static string RunIISCommand(string filename, string commandline, bool waitforexit)
        {
            string output = string.Empty;
            try
            {
                if (System.IO.File.Exists(filename))
                {
                    WriteToLogFile(@"Running IIS command: " + filename + " " + commandline);
                    Process newProcess = new Process();
                    newProcess.StartInfo.UseShellExecute = false;
                    newProcess.StartInfo.RedirectStandardOutput = true;
                    newProcess.StartInfo.RedirectStandardError = true;
                    newProcess.StartInfo.ErrorDialog = false;
                    newProcess.StartInfo.CreateNoWindow = true;
                    newProcess.StartInfo.FileName = filename;
                    newProcess.StartInfo.Arguments = commandline;
                    newProcess.Start();
                    if (waitforexit)
                    {
                        int count = 0;
                        StringBuilder outputText = new StringBuilder();
                        char[] buffer = new char[1024];
                        // Standard error is read in the background while standard output is read
                        // here, so a child that fills either pipe does not block.
                        System.Threading.Tasks.Task<string> errorRead = newProcess.StandardError.ReadToEndAsync();
                        while ((count = newProcess.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            outputText.Append(buffer, 0, count);
                        }
                        string errorText = errorRead.Result;
                        newProcess.WaitForExit();
                        if (errorText.Length > 0)
                        {
                            WriteToLogFile(errorText);
                        }
                        if (outputText.Length > 0)
                        {
                            WriteToLogFile(outputText.ToString());
                        }
                        output = errorText + " " + outputText.ToString();
                    }
                    newProcess.Close();
                }
                else
                {
                    WriteToLogFile(filename + @" Does not exist.");
                }
            }
            catch (Exception e)
            {
                WriteToLogFile(e.Message);
            }
            return output;
        }

        /// <summary>
        /// Shows the message in a modal box with no caption.
        /// </summary>
        static void displayError(string message)
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// Appends the message to the log file, writing each '\n'-separated piece as its own line.
        /// Any exception, such as an unwritable path, is swallowed and only reported by the false
        /// result, which the callers ignore.
        /// </summary>
        static bool WriteToLogFile(string Msg)
        {
            bool success=false;
            try
            {
                using (StreamWriter w = File.AppendText(m_LogFile))
                {
                    // Tab characters become four spaces; a backslash followed by "t", as in
                    // "C:\temp", is kept.
                    Msg = Msg.Replace("\t", "    ");
                    string[] strArray = Msg.Split('\n'); 

                    for (int i = 0; i < strArray.Length; i++)
                    {
                        w.WriteLine(strArray[i]);
                    }
                }
                success = true;
            }
            catch
            {
            }
            return success;
        }

        /// <summary>
        /// Chooses the log folder once per run: if the support folder path built from the
        /// executable's folder exists, the log goes there, otherwise beside the executable. A
        /// second call would prefix a folder again, since it appends to the current m_LogFile.
        /// </summary>
        static void SetLogFilename()
        {
            try
            {
                string assemblyFileName = Assembly.GetExecutingAssembly().Location;
                int pos = assemblyFileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar.ToString());
                string assemblyFolder = assemblyFileName.Substring(0, pos);
                string supportFolder = string.Format(@"{0},{1}..{1}{2}", assemblyFolder, System.IO.Path.DirectorySeparatorChar, "support");
                if (Directory.Exists(supportFolder))
                {
                    m_LogFile = supportFolder + m_LogFile;
                }
                else
                {
                    m_LogFile = assemblyFolder + m_LogFile;
                }
            }
            catch
            {

            }
        }
    }
}
