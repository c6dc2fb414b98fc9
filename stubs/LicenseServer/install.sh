#!/bin/sh
# Stand-in installer of the License Server: copies this folder's conf/ into the install directory and records
# that directory where the real installer does, in HKLM\SOFTWARE\Obrotro\LicenseServer\Install, value
# LS_Install_Dir, here in Mono's emulated registry (MONO_REGISTRY_PATH, if set, chooses its folder).
# Usage: install.sh [INSTALL_DIR]   (default /tmp/LicenseServer; a second run resets conf/)
set -e
here=$(cd "$(dirname "$0")" && pwd)
dir=${1:-/tmp/LicenseServer}
mkdir -p "$dir"
cp -r "$here/conf" "$dir/"
dir=$(cd "$dir" && pwd)
csharp -e "var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\Obrotro\\LicenseServer\\Install\"); key.SetValue(\"LS_Install_Dir\", @\"$dir\"); key.Close();"
# Added for the configuration tool (011) and the installer (009): the rest of an installed, not yet configured
# server. The value Debug marks it as not yet configured (the tool removes it once it has configured the server);
# ls_install_dir is the installer's spelling of LS_Install_Dir (one value on Windows, two names in Mono's registry);
# wsl_install_dir holds the web services (Apache/conf/httpd.conf with their port, SimpleLicenseServiceConfig.xml
# with the renewal option); the FLEXlm key's value License names the folder of the options file OBROTRO.opt
# (a FLEXlm path list, ';'-terminated); PostConfigToolDir is where the configuration tool is.
cp -r "$here/WebServices" "$here/licenses" "$dir/"
tool=$(cd "$here/../.." && pwd)/Licensing.Configuration/bin/Debug
csharp -e "var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\Obrotro\\LicenseServer\\Install\"); key.SetValue(\"ls_install_dir\", @\"$dir\"); key.SetValue(\"wsl_install_dir\", @\"$dir/WebServices\"); key.SetValue(\"ProductVersion\", \"12.0\"); key.SetValue(\"Debug\", \"1\"); key.SetValue(\"PostConfigToolDir\", @\"$tool\"); key.Close(); key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\FLEXlm license manager\\obrotro licensing\"); key.SetValue(\"License\", @\"$dir/licenses;\"); key.Close();"
# Added for the installer (009): a second argument "sls" also records the web services as the earlier Simple License
# Service does (HKLM\SOFTWARE\Obrotro\Licensing\SimpleLicenseService\Install, value sls_Install_Dir), the server an
# upgrade reads its web services port and renewal option from; without it, that key is removed.
if [ "${2:-}" = "sls" ]; then
    csharp -e "var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\Obrotro\\Licensing\\SimpleLicenseService\\Install\"); key.SetValue(\"sls_Install_Dir\", @\"$dir/WebServices\"); key.Close();"
else
    csharp -e "Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@\"SOFTWARE\\Obrotro\\Licensing\\SimpleLicenseService\", false);"
fi
echo "License Server stand-in installed in $dir"
