/*
 * A Windows Forms tool that finds folders which Migrate.is92Application accepts and runs Migrate
 * on each one the user checks. The first tab lists IIS applications of the website picked in
 * cmbWebsites, using IISHelper. The second tab scans the immediate subfolders of a browsed folder.
 * Both tabs fill checkedListBoxWebSites with plain path strings or IisWebApplication wrappers, and
 * btnMigrate_Click turns each checked item back into a physical path. Progress goes to
 * richTextBoxMsg and to a text log that is appended one line at a time. With more than two
 * command-line arguments the form migrates one folder without a dialog and closes.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.Web.Migration;

namespace ADFUtil
{
		public class MigrationForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;

        private System.Windows.Forms.Button buttonUpdate;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckedListBox checkedListBoxWebSites;
        private System.Windows.Forms.RichTextBox richTextBoxMsg;
        private System.Windows.Forms.Button buttonExit;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.ComboBox cmbWebsites;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.TextBox tbPath;
        private System.Windows.Forms.Label labelTitleDescription;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button buttonViewLogFile;
        /// <summary>
        /// Lets the checked list show an IIS application by its virtual path, while
        /// btnMigrate_Click reads info.PhysicalPath to migrate it.
        /// </summary>
        private class IisWebApplication
        {
            public IIsVirtualDirectoryInfo info;
            /// <summary>
            /// The list box shows each item's ToString. Only one leading slash is removed, so
            /// "/Maps" shows as "Maps" and "Maps/Sub" is shown unchanged.
            /// </summary>
            public override string ToString()
            {
                string virtualPath = info.VirtualPath;
                if (virtualPath.StartsWith("/")) virtualPath = virtualPath.Substring(1);
                return virtualPath;
            }
            public IisWebApplication(IIsVirtualDirectoryInfo vdir)
            {
                info = vdir;
            }
        };

        /// <summary>
        /// InitializeForm fills these static fields from the registry and from file versions, and
        /// writes them to the log header. ArcGISName also appears in the not-installed message of
        /// InitializeFormWebsite.
        /// </summary>
        private static string ArcGISName = "ArcGIS Server";
        private static string InstallDir = String.Empty;
        private static string InstallVersion = String.Empty;
        private static string SPVersion = String.Empty;
        private static string ADFVersion = String.Empty;
        private static string BuildNumber = String.Empty;

        /// <summary>
        /// InitializeFormWebsite sets this from IISHelper.GetIISLocation. An empty result sends the
        /// form down the not-installed branch.
        /// </summary>
        private static string IISDirectoryPath = String.Empty;
        private static string IISPhysicalPath = String.Empty;
        private static string IISAppRoot = String.Empty;
        /// <summary>
        /// Passed to every IISHelper call, so all IIS lookups target the local server.
        /// </summary>
        private string servername = "localhost";
        /// <summary>
        /// Holds a bare file name, resolved against the current directory, until SetLogFilename
        /// turns it into a full path.
        /// </summary>
        private string MigrationLogFile = "WebApplicationMigrationUtility.txt";
        /// <summary>
        /// Starts true and becomes false only when GetWebsitesOnIISServer throws. From then on the
        /// website tab just clears the list, and an empty folder path falls back to the current
        /// directory instead of the IIS root.
        /// </summary>
        private bool hasIISWebSites = true;

        public MigrationForm()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, System.EventArgs e)
        {
            string[] args = System.Environment.GetCommandLineArgs();
            // GetCommandLineArgs puts the executable at index 0, so a length above 2 means at
            // least two user arguments. The second one, args[2], is the folder to migrate. Close
            // and return skip all UI setup, including SetLogFilename.
            if (args.Length > 2)
            {
                string path = args[2];
                RunSilent(path);
                Close();
                return;
            }
            SetLogFilename();

            // A path starting with a double backslash means the program runs from a network share.
            // Migrate and Browse are disabled, and the method stops before any registry or IIS
            // lookup.
            if (Application.ExecutablePath.StartsWith(@"\\"))
            {
                tbPath.Text = "";
                richTextBoxMsg.AppendText(
                    Properties.Resources.RunningFromRemoteLocation + Environment.NewLine +
                    Properties.Resources.NotAllowedRemoteAccessToSystemResources + Environment.NewLine +
                    Properties.Resources.RecommendedCopyToThisComputer + Environment.NewLine);
                WriteToLogFile(richTextBoxMsg.Text);
                buttonUpdate.Enabled = false;
                btnBrowse.Enabled = false;
                return;
            }

            // Let the user know we're busy
            checkedListBoxWebSites.Items.Add(Properties.Resources.SearchingForWebApplicationsToMigrate);
            // These placeholder strings stay in the list until a scan clears them. They are
            // disabled so they can't be checked.
            checkedListBoxWebSites.Items.Add(Properties.Resources.ThisMayTakeAFewMinutes);
            checkedListBoxWebSites.Enabled = false;
            // Update repaints the list right away. InitializeForm and InitializeFormWebsite below
            // run on the UI thread and would otherwise hold back painting while IIS is searched.
            checkedListBoxWebSites.Update();
            buttonUpdate.Enabled = false;
            btnBrowse.Enabled = false;
            // InitializeForm runs first so the product header lines come before the website and
            // application entries in the log.
            InitializeForm();
            InitializeFormWebsite();
        }

        /// <summary>
        /// Migrates one folder with no dialog. Failures are reported in message boxes. The
        /// migrator's messages go to the console only, so they never reach the log file.
        /// </summary>
        private void RunSilent(string path)
        {
            if (!Directory.Exists(path))
            {
                MessageBox.Show(string.Format(Properties.Resources.PathNotFound, path), this.Text);
                return;
            }
            // A folder that is92Application rejects is reported and skipped before any Migrate
            // object is built.
            if (!Migrate.is92Application(path))
            {
                MessageBox.Show(string.Format(Properties.Resources.No92WebsiteFoundInPath, path), this.Text);
                return;
            }
            Migrate migrator = new Migrate(path);
            migrator.OnMessage += new Migrate.LogMessageEventHandler(onMessageConsole);
            migrator.Start();
        }

        private void btnMigrate_Click(object sender, System.EventArgs e)
        {
            richTextBoxMsg.Focus();
            // With nothing checked, only a note is shown. No log lines are written and the list is
            // not rebuilt.
            if (checkedListBoxWebSites.CheckedItems.Count <= 0)
            {
                richTextBoxMsg.AppendText(Properties.Resources.NoItemsSelected + Environment.NewLine);
                return;
            }
            // Writes an empty line to the log, which separates this run from earlier entries in
            // the appended file.
            onMessage("");
            richTextBoxMsg.AppendText(Properties.Resources.MigratingSelectedApplications + Environment.NewLine);
            onMessage(Properties.Resources.MigratingSelectedApplications);
            try
            {
                string str;
                // Only checked indices are visited. Items are path strings (folder tab, or the IIS
                // root added by GetIISWebApplications) or IisWebApplication wrappers.
                foreach (int i in checkedListBoxWebSites.CheckedIndices)
                {
                    object obj = checkedListBoxWebSites.Items[i];
                    string filePath = null;
                    if (obj is string)
                    {
                        filePath = (string)obj;
                    }
                    else if (obj is IisWebApplication)
                    {
                        filePath = ((IisWebApplication)obj).info.PhysicalPath;
                    }
                    // An item of neither type leaves filePath null, which Directory.Exists reports
                    // as missing. That item gets the not-found message and the loop moves on.
                    if (!Directory.Exists(filePath))
                    {
                        richTextBoxMsg.AppendText(string.Format(Properties.Resources.ErrorDirectoryPathNotFound, filePath));
                        richTextBoxMsg.AppendText(Environment.NewLine);
                        onMessage(string.Format(Properties.Resources.ErrorDirectoryPathNotFound, filePath));
                        continue;
                    }
                    str = string.Format(Properties.Resources.MigratingWebsite, filePath);
                    onMessage(str);
                    // The inner try keeps one failing site from stopping the rest. Its error
                    // appears in the text box, the log and a message box, and the loop continues.
                    try
                    {
                        Migrate migrator = new Migrate(filePath);
                        // The migrator's own messages go only to the log through onMessage. The
                        // text box gets just the summary lines written here.
                        migrator.OnMessage += new Migrate.LogMessageEventHandler(onMessage);
                        migrator.Start();

                        str = string.Format(Properties.Resources.MigratingOfSiteComplete, filePath);
                        richTextBoxMsg.AppendText(str + Environment.NewLine);
                        onMessage(str);
                        onMessage(Properties.Resources.Separator);
                        onMessage("");
                    }
                    catch (Exception ex)
                    {
                        richTextBoxMsg.AppendText(ex.Message);
                        WriteToLogFile(ex.Message);
                        MessageBox.Show(ex.Message, this.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                richTextBoxMsg.AppendText(ex.Message);
                WriteToLogFile(ex.Message);
                MessageBox.Show(ex.Message, this.Text);
            }
            richTextBoxMsg.AppendText(Properties.Resources.MigratingFinished + System.Environment.NewLine);
            onMessage(Properties.Resources.MigratingFinished);
            richTextBoxMsg.AppendText(String.Format(Properties.Resources.ViewLogFile, MigrationLogFile) + Environment.NewLine);
            richTextBoxMsg.AppendText(Properties.Resources.Separator + Environment.NewLine);
            onMessage(Properties.Resources.Separator);
            onMessage("");
            // Re-runs the scan for the active tab. This rebuilds the list with nothing checked and
            // disables Migrate again, so the list reflects the folders as they are after
            // migration.
            tabControl1_SelectedIndexChanged(null, null);
            buttonExit.Focus();
        }

        /// <summary>
        /// Handler for Migrate.OnMessage in the interactive path. It writes each message to the log
        /// file only.
        /// </summary>
        private void onMessage(string message)
        {
            WriteToLogFile(message);
        }

        private void onMessageConsole(string message)
        {
            Console.WriteLine(message);
        }

        private void btnGetDir_Click(object sender, System.EventArgs e)
        {
            // Opens the dialog at the current path only when that folder exists. Otherwise the
            // dialog keeps its earlier SelectedPath, such as the IIS root set by
            // InitializeFormWebsite.
            if (Directory.Exists(tbPath.Text)) folderBrowserDialog1.SelectedPath = tbPath.Text;
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                tbPath.Text = folderBrowserDialog1.SelectedPath;
                InitializeFormFileFolder();
            }
        }

        private void InitializeFormFileFolder()
        {
            this.checkedListBoxWebSites.Items.Clear();
            this.checkedListBoxWebSites.Items.Add(Properties.Resources.SearchingForWebApplicationsToMigrate);
            this.checkedListBoxWebSites.Items.Add(Properties.Resources.ThisMayTakeAFewMinutes);
            this.checkedListBoxWebSites.Enabled = false;
            // Migrate stays disabled after a scan. Only
            // checkedListBoxWebSites_SelectedIndexChanged enables it, once the user checks an
            // item.
            this.buttonUpdate.Enabled = false;
            this.WriteToLogFile(string.Format(Properties.Resources.SelectedFolder, tbPath.Text));
            bool foundAtLeastOneApp = false;
            try
            {
                // If the chosen folder itself passes the test, it becomes the only item and its
                // subfolders are not scanned.
                if (IsTemplateApp(tbPath.Text))
                {
                    checkedListBoxWebSites.Items.Clear();
                    checkedListBoxWebSites.Enabled = true;
                    foundAtLeastOneApp = true;
                    checkedListBoxWebSites.Items.Add(tbPath.Text, false);
                }
                else
                {
                    // The empty-path fallback runs only after the check above has already been
                    // tried with the empty text.
                    if (String.IsNullOrEmpty(tbPath.Text))
                        tbPath.Text = hasIISWebSites ? IISHelper.GetPhysicalIISRootDirectory("localhost") : Directory.GetCurrentDirectory();
                    DirectoryInfo directoryInfo = new DirectoryInfo(tbPath.Text);
                    // GetDirectories returns immediate subfolders only, so applications nested
                    // deeper are not found.
                    DirectoryInfo[] directoryInfos = directoryInfo.GetDirectories();
                    foreach (DirectoryInfo subDirectoryInfo in directoryInfos)
                    {
                        if (IsTemplateApp(subDirectoryInfo.FullName))
                        {
                            // The first match clears the placeholder items and enables the list.
                            // The log header is written only once per scan.
                            if (foundAtLeastOneApp == false)
                            {
                                checkedListBoxWebSites.Items.Clear();
                                checkedListBoxWebSites.Enabled = true;
                                foundAtLeastOneApp = true;
                                WriteToLogFile(Properties.Resources.WebApplications);
                            }
                            checkedListBoxWebSites.Items.Add(subDirectoryInfo.FullName, false);
                            WriteToLogFile("    " + subDirectoryInfo.FullName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                richTextBoxMsg.AppendText(ex.Message);
                WriteToLogFile(ex.Message);
                MessageBox.Show(ex.Message, this.Text);
            }

            // When nothing matches, or an exception cut the scan short before any match, the list
            // holds a single disabled message item instead.
            if (foundAtLeastOneApp == false)
            {
                string msg = Properties.Resources.FolderDoesNotContainWebApplicationsToMigrate;
                checkedListBoxWebSites.Items.Clear();
                checkedListBoxWebSites.Items.Add(msg, false);
                checkedListBoxWebSites.Enabled = false;
                buttonUpdate.Enabled = false;
                WriteToLogFile(msg);
                WriteToLogFile("");
            }
        }

        /// <summary>
        /// The single place where this form decides whether a folder can be migrated. Both scans
        /// and the IIS root check go through it.
        /// </summary>
        private static bool IsTemplateApp(string physicalPath)
        {
            return Migrate.is92Application(physicalPath);
        }

        private void InitializeForm()
        {
            StartPosition = FormStartPosition.CenterScreen;
            // Sets the minimum size to the layout size, so the window can grow but not shrink
            // below it.
            base.MinimumSize = base.Size;
            // Any exception here, such as a missing DLL for GetVersionInfo, is swallowed by the
            // empty catch. The remaining header lines are then silently left out of the log.
            try
            {
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey arcServerKey = localMachine.OpenSubKey(@"SOFTWARE\ESRI\ArcServer\Microsoft .NET Framework Edition");
                // The ArcServer key is tried first and the ArcIMS key only when it is absent. If
                // neither exists, the fields keep their earlier values and the header logs them as
                // they are.
                if (arcServerKey != null)
                {
                    ArcGISName = "ArcGIS Server";
                    InstallDir = arcServerKey.GetValue("InstallDir") as string;
                    BuildNumber = arcServerKey.GetValue("BuildNumber") as string;
                    SPVersion = arcServerKey.GetValue("SPBuild") as string;
                }
                else
                {
                    RegistryKey arcIMSKey = localMachine.OpenSubKey(@"SOFTWARE\ESRI\ArcIMS\Microsoft .NET Framework Edition");
                    if (arcIMSKey != null)
                    {
                        ArcGISName = "ArcIMS";
                        InstallDir = arcIMSKey.GetValue("InstallDir") as string;
                        BuildNumber = arcIMSKey.GetValue("BuildNumber") as string;
                        SPVersion = arcIMSKey.GetValue("SPBuild") as string;
                    }
                }

                // File versions are read only when an install directory was found. Otherwise
                // ADFVersion stays empty in the header.
                if (!string.IsNullOrEmpty(InstallDir))
                {
                    FileVersionInfo cartoInfo = FileVersionInfo.GetVersionInfo(InstallDir + @"\DotNet\ESRI.ArcGIS.Carto.dll");
                    InstallVersion = cartoInfo.FileVersion;
                    FileVersionInfo adfInfo = FileVersionInfo.GetVersionInfo(InstallDir + @"\DotNet\ESRI.ArcGIS.ADF.dll");
                    ADFVersion = adfInfo.FileVersion;
                }
                WriteToLogFile(string.Format(Properties.Resources.Date, DateTime.Now.ToString()));
                WriteToLogFile(ArcGISName);
                WriteToLogFile(string.Format(Properties.Resources.BuildNumber, BuildNumber));
                if (!string.IsNullOrEmpty(SPVersion))
                    WriteToLogFile(string.Format(Properties.Resources.ServicePackNumber, SPVersion));
                WriteToLogFile(string.Format(Properties.Resources.InstallationDirectory, InstallDir));
                WriteToLogFile(string.Format(Properties.Resources.ADFVersion, ADFVersion));
                WriteToLogFile(Properties.Resources.Separator);
            }
            catch 
            {
            }
        }

        private void InitializeFormWebsite()
        {
            // Once IIS enumeration has failed, this method only clears the list. The Browse
            // button, enabled in the failure branch below, stays usable.
            if (!hasIISWebSites)
            {
                checkedListBoxWebSites.Items.Clear();
                checkedListBoxWebSites.Enabled = false;
                buttonUpdate.Enabled = false;
                return;
            }
            try
            {
                buttonUpdate.Enabled = false;
                // The selection is saved before DataSource is replaced, because rebinding resets
                // it. -1 (nothing selected) is treated as 0, and the index is restored only if the
                // new list is long enough.
                int selectedIndex = cmbWebsites.SelectedIndex;
                if (selectedIndex < 0) selectedIndex = 0;
                List<IIsWebsiteInfo> websiteInfos;
                try
                {
                    // A failure here is taken to mean there are no IIS websites. hasIISWebSites
                    // goes false for the rest of the session and the combo box is disabled.
                    websiteInfos = IISHelper.GetWebsitesOnIISServer(servername);
                }
                catch
                {
                    hasIISWebSites = false;
                    checkedListBoxWebSites.Items.Clear();
                    checkedListBoxWebSites.Enabled = false;
                    btnBrowse.Enabled = true;
                    cmbWebsites.Enabled = false;
                    string errMsg = Properties.Resources.NoIISWebSitesFound + System.Environment.NewLine;
                    richTextBoxMsg.AppendText(errMsg);
                    richTextBoxMsg.Enabled = true;
                    buttonUpdate.Enabled = false;
                    WriteToLogFile(errMsg);
                    return;
                }

                // The handler is detached while DataSource and DisplayMember are set, so binding
                // does not start an application scan part-way through. The scan then runs through
                // GetIISWebApplications below.
                cmbWebsites.SelectedIndexChanged -= cmbWebsites_SelectedIndexChanged;
                cmbWebsites.DataSource = websiteInfos;
                cmbWebsites.DisplayMember = "FriendlyName";
                cmbWebsites.SelectedIndexChanged += cmbWebsites_SelectedIndexChanged;
                if (selectedIndex < websiteInfos.Count)
                    cmbWebsites.SelectedIndex = selectedIndex;
                string rootObjectADSIPath = String.Empty;
                IISDirectoryPath = IISHelper.GetIISLocation(servername, ":80", out rootObjectADSIPath);
                if (!String.IsNullOrEmpty(IISDirectoryPath))
                {
                    IISPhysicalPath = IISHelper.GetPhysicalIISRootDirectory(servername);
                    // The IIS root fills the path only when it is empty, so a folder already
                    // chosen on the second tab is kept.
                    if (String.IsNullOrEmpty(tbPath.Text))
                        tbPath.Text = IISPhysicalPath;
                    this.folderBrowserDialog1.SelectedPath = IISPhysicalPath;
                    GetIISWebApplications();
                }
                else
                {
                    this.checkedListBoxWebSites.Items.Clear();
                    this.checkedListBoxWebSites.Enabled = true;
                    richTextBoxMsg.AppendText(ArcGISName + " " + Properties.Resources.Error93NotInstalled + System.Environment.NewLine);
                    richTextBoxMsg.Enabled = true;
                    buttonUpdate.Enabled = false;
                    WriteToLogFile(richTextBoxMsg.Text);
                }
                btnBrowse.Enabled = true;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                richTextBoxMsg.AppendText(ex.Message);
                WriteToLogFile(ex.Message);
                // Only this one COM error code gets the MigrationErrorAccessDenied message. Every
                // other COM error shows its own text.
                if (ex.ErrorCode == -2147024891)
                    MessageBox.Show(Properties.Resources.MigrationErrorAccessDenied, this.Text);
                else
                    MessageBox.Show(ex.Message, this.Text);
            }
            catch (Exception ex)
            {
                richTextBoxMsg.AppendText(ex.Message);
                WriteToLogFile(ex.Message);
                MessageBox.Show(ex.Message, this.Text);
            }
        }

        private void GetIISWebApplications()
        {
            // Returns without touching the list when nothing is selected, for example before the
            // combo box is bound.
            if (!(this.cmbWebsites.SelectedItem is IIsWebsiteInfo)) return;
            IIsWebsiteInfo info = this.cmbWebsites.SelectedItem as IIsWebsiteInfo;
            if (info == null) return;

            WriteToLogFile(string.Format(Properties.Resources.SelectedWebsite, cmbWebsites.Text));
            this.checkedListBoxWebSites.Items.Clear();
            this.checkedListBoxWebSites.Items.Add(Properties.Resources.SearchingForWebApplicationsToMigrate);
            this.checkedListBoxWebSites.Items.Add(Properties.Resources.ThisMayTakeAFewMinutes);
            this.checkedListBoxWebSites.Enabled = false;
            this.buttonUpdate.Enabled = false;

            // This call sits outside the try below, so its exceptions go to the caller. When it is
            // reached from InitializeFormWebsite, that method's handlers catch them.
            List<IIsVirtualDirectoryInfo> dirInfos = IISHelper.GetIISApplicationDirectories(servername, info.WebsiteID);
            bool foundAtLeastOneApp = false;
            try
            {
                for (int i = 0; i < dirInfos.Count; i++)
                {
                    // Each application directory of the chosen website is tested by its physical
                    // path and added as a wrapper that displays the virtual path.
                    if (IsTemplateApp(dirInfos[i].PhysicalPath))
                    {
                        if (foundAtLeastOneApp == false)
                        {
                            checkedListBoxWebSites.Items.Clear();
                            checkedListBoxWebSites.Enabled = true;
                            foundAtLeastOneApp = true;
                            WriteToLogFile(Properties.Resources.WebApplications);
                        }
                        checkedListBoxWebSites.Items.Add(new IisWebApplication(dirInfos[i]), false);
                        WriteToLogFile("    " + dirInfos[i].VirtualPath);
                    }
                }
                // The root comes from the server, not from the chosen website. It is tested after
                // the applications and added as a full path string, so migration uses it directly.
                string appRootPath = IISHelper.GetPhysicalIISRootDirectory(servername);
                if (IsTemplateApp(appRootPath))
                {
                    if (foundAtLeastOneApp == false)
                    {
                        checkedListBoxWebSites.Items.Clear();
                        checkedListBoxWebSites.Enabled = true;
                        foundAtLeastOneApp = true;
                    }
                    checkedListBoxWebSites.Items.Add(appRootPath, false);
                }
            }
            catch (Exception ex)
            {
                richTextBoxMsg.AppendText(ex.Message);
                WriteToLogFile(ex.Message);
                MessageBox.Show(ex.Message, this.Text);
            }

            // As in the folder scan, finding nothing leaves one disabled message item and Migrate
            // stays disabled.
            if (foundAtLeastOneApp == false)
            {
                string msg = Properties.Resources.FolderDoesNotContainWebApplicationsToMigrate;
                checkedListBoxWebSites.Items.Clear();
                checkedListBoxWebSites.Items.Add(msg, false);
                this.checkedListBoxWebSites.Enabled = false;
                buttonUpdate.Enabled = false;
                WriteToLogFile(msg);
                WriteToLogFile("");
            }
        }

        private void buttonExit_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void cmbWebsites_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            GetIISWebApplications();
        }

        private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Tab 0 is the website tab and any other index is the folder tab. btnMigrate_Click
            // also calls this with null arguments to rebuild the list after migrating.
            if (tabControl1.SelectedIndex == 0)
            {
                InitializeFormWebsite();
            }
            else
            {
                InitializeFormFileFolder();
            }
        }

        private void checkedListBoxWebSites_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The only place that enables Migrate. It follows whether at least one item is
            // checked.
            buttonUpdate.Enabled = checkedListBoxWebSites.CheckedItems.Count > 0;
        }

        /// <summary>
        /// Opens, appends one line and closes the file on every call. AppendText creates the file
        /// if it is missing. It returns false instead of throwing when the write fails, so logging
        /// never interrupts the form.
        /// </summary>
        public bool WriteToLogFile(string Msg)
        {
            bool bRc = false;
            try
            {
                using (StreamWriter Logger = File.AppendText(MigrationLogFile))
                {
                    Logger.WriteLine(Msg);
                    Logger.Flush();
                    Logger.Close();
                }
                bRc = true;
            }
            catch
            {
            }
            return bRc;
        }

        private void SetLogFilename()
        {
            try
            {
                // Store log file in the user's documents folder. If that folder does not exist, store it in the application's directory
                string appDir = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // Cuts the path at the last directory separator to get the executable's folder. For
                // example, "C:\Tools\Util.exe" gives "C:\Tools".
                int strPos = appDir.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                string appDirPath = appDir.Substring(0, strPos);
            
                // The user's documents folder, preferred when it exists.
                string datPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                if (Directory.Exists(datPath))
                {
                    // Path.Combine returns its second argument when that is already rooted, so
                    // calling this again leaves the full path unchanged. If the assembly location
                    // has no separator, Substring above throws and the catch keeps the bare name.
                    MigrationLogFile = System.IO.Path.Combine(datPath, MigrationLogFile);
                }
                else
                {
                    MigrationLogFile = System.IO.Path.Combine(appDirPath, MigrationLogFile);
                }
            }
            catch { }
        }

        private void buttonViewLogFile_Click(object sender, EventArgs e)
        {
            try
            {
                if (File.Exists(MigrationLogFile))
                {
                    Process myProc = new Process();
                    myProc.StartInfo.UseShellExecute = false;
                    myProc.StartInfo.RedirectStandardOutput = true;
                    myProc.StartInfo.RedirectStandardError = true;
                    myProc.StartInfo.ErrorDialog = false;
                    myProc.StartInfo.CreateNoWindow = true;
                    myProc.StartInfo.FileName = "Notepad.exe";
                    // The path is quoted so a documents folder with spaces reaches Notepad as one
                    // argument.
                    myProc.StartInfo.Arguments = "\"" + MigrationLogFile + "\"";
                    myProc.Start();
                    // Close releases this Process object without waiting for Notepad or ending it.
                    // Any failure to start is ignored by the empty catch.
                    myProc.Close();
                }
                else
                {
                    richTextBoxMsg.AppendText(System.Environment.NewLine + Properties.Resources.LogFileDoesNotExist + System.Environment.NewLine);
                }
            }
            catch
            {
            }
        }

        private void MigrationForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Creates the controls, applies their localized layout and text from the form's resources,
        /// and wires the events. buttonUpdate goes to btnMigrate_Click, btnBrowse to
        /// btnGetDir_Click, tab and list changes to their handlers, and Load to Form1_Load, which
        /// starts the scans.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MigrationForm));
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.checkedListBoxWebSites = new System.Windows.Forms.CheckedListBox();
            this.richTextBoxMsg = new System.Windows.Forms.RichTextBox();
            this.buttonExit = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.label4 = new System.Windows.Forms.Label();
            this.cmbWebsites = new System.Windows.Forms.ComboBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.label1 = new System.Windows.Forms.Label();
            this.tbPath = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.labelTitleDescription = new System.Windows.Forms.Label();
            this.labelTitle = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.buttonViewLogFile = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // folderBrowserDialog1
            // 
            this.folderBrowserDialog1.ShowNewFolderButton = false;
            // 
            // buttonUpdate
            // 
            resources.ApplyResources(this.buttonUpdate, "buttonUpdate");
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.btnMigrate_Click);
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.BackColor = System.Drawing.SystemColors.Control;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // checkedListBoxWebSites
            // 
            resources.ApplyResources(this.checkedListBoxWebSites, "checkedListBoxWebSites");
            this.checkedListBoxWebSites.CheckOnClick = true;
            this.checkedListBoxWebSites.FormattingEnabled = true;
            this.checkedListBoxWebSites.Name = "checkedListBoxWebSites";
            this.checkedListBoxWebSites.ThreeDCheckBoxes = true;
            this.checkedListBoxWebSites.SelectedIndexChanged += new System.EventHandler(this.checkedListBoxWebSites_SelectedIndexChanged);
            // 
            // richTextBoxMsg
            // 
            resources.ApplyResources(this.richTextBoxMsg, "richTextBoxMsg");
            this.richTextBoxMsg.BackColor = System.Drawing.SystemColors.Control;
            this.richTextBoxMsg.CausesValidation = false;
            this.richTextBoxMsg.DetectUrls = false;
            this.richTextBoxMsg.Name = "richTextBoxMsg";
            this.richTextBoxMsg.ReadOnly = true;
            this.richTextBoxMsg.TabStop = false;
            // 
            // buttonExit
            // 
            resources.ApplyResources(this.buttonExit, "buttonExit");
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.UseVisualStyleBackColor = true;
            this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.label4);
            this.tabPage1.Controls.Add(this.cmbWebsites);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // cmbWebsites
            // 
            resources.ApplyResources(this.cmbWebsites, "cmbWebsites");
            this.cmbWebsites.FormattingEnabled = true;
            this.cmbWebsites.Name = "cmbWebsites";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.label1);
            this.tabPage2.Controls.Add(this.tbPath);
            this.tabPage2.Controls.Add(this.btnBrowse);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tbPath
            // 
            resources.ApplyResources(this.tbPath, "tbPath");
            this.tbPath.Name = "tbPath";
            this.tbPath.ReadOnly = true;
            // 
            // btnBrowse
            // 
            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnGetDir_Click);
            // 
            // labelTitleDescription
            // 
            resources.ApplyResources(this.labelTitleDescription, "labelTitleDescription");
            this.labelTitleDescription.BackColor = System.Drawing.Color.White;
            this.labelTitleDescription.Name = "labelTitleDescription";
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.BackColor = System.Drawing.Color.White;
            this.labelTitle.Name = "labelTitle";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // buttonViewLogFile
            // 
            resources.ApplyResources(this.buttonViewLogFile, "buttonViewLogFile");
            this.buttonViewLogFile.Name = "buttonViewLogFile";
            this.buttonViewLogFile.UseVisualStyleBackColor = true;
            this.buttonViewLogFile.Click += new System.EventHandler(this.buttonViewLogFile_Click);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonViewLogFile);
            this.Controls.Add(this.labelTitleDescription);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.buttonExit);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.checkedListBoxWebSites);
            this.Controls.Add(this.richTextBoxMsg);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.buttonUpdate);
            this.Controls.Add(this.tabControl1);
            this.Name = "MigrationForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MigrationForm_FormClosed);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
    }
}
