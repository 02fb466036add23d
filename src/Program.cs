/*
 * Opens one of three Windows Forms windows depending on the first command-line argument, which is
 * compared case-insensitively: MigrationForm, IdentityForm, or the default Registerer. For the
 * identity option, the second argument is split into a user name and password. An optional domain
 * before a backslash is separated off, and the resulting Identity's string form is shown in
 * IdentityForm.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF;

namespace ADFUtil
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);


            ////args[1]=/i, args[2]=<Username>;<Password>
            string[] args = Environment.GetCommandLineArgs();
            string option = string.Empty;
            // GetCommandLineArgs puts the program path at index 0, so the option is at index 1;
            // with no option the switch falls to the default.
            if (args.Length > 1)
                option = args[1];

            switch (option.ToLower())
            {
                case "-m":
                case "/m":
                case "m":
                    Application.Run(new MigrationForm());
                    break;

                case "-i":
                case "/i":
                case "i":
                    string identityInfo = string.Empty;
                    if (args.Length > 2)
                        identityInfo = args[2];
                    if (string.IsNullOrEmpty(identityInfo))
                    {
                        MessageBox.Show("Usage:- %adfutil -i <username>;<password>", "Invalid Usage");
                        return;
                    }
                    // RemoveEmptyEntries drops empty pieces, so "user;" yields one entry and fails
                    // the check below; pieces after the second are ignored.
                    string[] usernameAndPassword = identityInfo.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
                    if (usernameAndPassword != null && usernameAndPassword.Length > 1)
                    {
                        string username = usernameAndPassword[0];
                        string password = usernameAndPassword[1];
                        string name = username;
                        string domain = string.Empty;
                        // Example: "dom\bob" gives domain "dom" and name "bob"; without a
                        // backslash the domain stays empty.
                        int index = username.IndexOf("\\");
                        if (index > -1)
                        {
                            name = username.Substring(index + 1);
                            domain = username.Substring(0, index);
                        }
                        Identity id = new Identity(name, password, domain);
                        Application.Run(new IdentityForm(id.ToString(), "Encrypted Identity"));
                    }
                    else
                    {
                        MessageBox.Show("Usage:- %adfutil -i <username>;<password>", "Invalid Usage");
                    }
                    break;
			
	            default:
		            //// show default GUI
		            Application.Run(new Registerer());
		            break;
            }
        }
    }
}
