#!/bin/bash
# Stand-in for an IIS 7 host, which this machine lacks: lays out FOLDER as IIS's install folder
# (inetsrv/config/applicationHost.config with one site, and wwwroot/), writes the InetStp values
# to Mono's registry (under $MONO_REGISTRY_PATH when it is set) and, where it is missing, the
# framework's root web.config that ADFUtil opens.
# Usage: stubs/IIS/install.sh FOLDER
set -euo pipefail
folder=$(realpath -m "${1:?usage: $0 FOLDER}")
mkdir -p "$folder/inetsrv/config" "$folder/wwwroot"
cat > "$folder/inetsrv/config/applicationHost.config" <<EOF
<?xml version="1.0" encoding="UTF-8"?>
<configuration>
  <system.applicationHost>
    <sites>
      <site name="Default Web Site" id="1">
        <application path="/">
          <virtualDirectory path="/" physicalPath="$folder/wwwroot" />
        </application>
        <bindings>
          <binding protocol="http" bindingInformation="*:80:" />
        </bindings>
      </site>
    </sites>
  </system.applicationHost>
  <system.webServer>
    <handlers>
    </handlers>
    <staticContent>
    </staticContent>
  </system.webServer>
</configuration>
EOF
runtime=$(IIS_FOLDER="$folder" csharp -e '
    var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\InetStp");
    string folder = Environment.GetEnvironmentVariable("IIS_FOLDER");
    key.SetValue("InstallPath", folder + "/inetsrv");
    key.SetValue("PathWWWRoot", folder + "/wwwroot");
    key.SetValue("MajorVersion", 7);
    key.Close();
    print(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory());')
webconfig="${runtime}CONFIG/web.config"
if [ ! -e "$webconfig" ]; then
    mkdir -p "$(dirname "$webconfig")"
    cat > "$webconfig" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <system.web>
    <httpHandlers>
    </httpHandlers>
  </system.web>
</configuration>
EOF
fi
echo "IIS stand-in in $folder; root web.config $webconfig"
