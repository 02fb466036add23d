using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace ADFUtil.Tests
{
    /// <summary>
    /// A temporary IIS 7 install in a folder: inetsrv/config/applicationHost.config with one site
    /// on port 80, and wwwroot. Register points the InetStp registry values at it; Dispose puts
    /// back the values that were there before.
    /// </summary>
    sealed class IisHost : IDisposable
    {
        const string InetStp = @"SOFTWARE\Microsoft\InetStp";
        public readonly string InetSrv;
        public readonly string WwwRoot;
        public readonly string Config;
        bool registered;
        Dictionary<string, object> saved;

        public IisHost(string folder, string applications)
        {
            InetSrv = Path.Combine(folder, "inetsrv");
            WwwRoot = Path.Combine(folder, "wwwroot");
            Config = Path.Combine(InetSrv, "config", "applicationHost.config");
            Directory.CreateDirectory(Path.GetDirectoryName(Config));
            Directory.CreateDirectory(WwwRoot);
            // The handlers list has an entry before a clear element, and .kmz already has a
            // text/plain map, so tests can check placement after clear and replacement of an
            // existing type.
            File.WriteAllText(Config, "<configuration><system.applicationHost><sites>" +
                "<site name=\"Default Web Site\" id=\"1\">" + Application("/", WwwRoot) + applications +
                "<bindings><binding protocol=\"http\" bindingInformation=\"*:80:\" /></bindings></site>" +
                "</sites></system.applicationHost><system.webServer><handlers><add name=\"Before\" path=\"*.old\" /><clear />" +
                "<add name=\"StaticFile\" path=\"*\" /></handlers><staticContent><mimeMap fileExtension=\".kmz\" mimeType=\"text/plain\" />" +
                "</staticContent></system.webServer></configuration>");
        }

        /// <summary>
        /// Both values go into attributes unescaped, so they must hold no quotes or ampersands.
        /// </summary>
        public static string Application(string path, string physicalPath)
        {
            return "<application path=\"" + path + "\"><virtualDirectory path=\"/\" physicalPath=\"" + physicalPath + "\" /></application>";
        }

        public void Register()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InetStp))
            {
                // When InetStp does not exist, saved stays null and Dispose only deletes the key
                // this created.
                if (key != null)
                    saved = key.GetValueNames().ToDictionary(name => name, name => key.GetValue(name));
            }
            // SetValue stores the int 7 as a DWORD.
            Write(new Dictionary<string, object> { { "InstallPath", InetSrv }, { "PathWWWRoot", WwwRoot }, { "MajorVersion", 7 } });
            registered = true;
        }

        static void Write(Dictionary<string, object> values)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InetStp))
            {
                foreach (KeyValuePair<string, object> value in values)
                    key.SetValue(value.Key, value.Value);
            }
        }

        public void Dispose()
        {
            // Without Register the registry was not changed, so there is nothing to restore.
            if (!registered)
                return;
            // Deleting the whole key also drops values such as MajorVersion that may not have
            // existed before; the saved ones are then written back.
            Registry.LocalMachine.DeleteSubKeyTree(InetStp);
            if (saved != null)
                Write(saved);
        }
    }
}
