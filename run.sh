#!/usr/bin/env bash
# Builds SimulPad and starts it under Mono. On a first run it writes the installer's settings
# (window position, volume, Again = -1) and the companion app's stand-in key; values already there
# are kept, since the program writes them on closing and reads them back on the next start.
set -e
cd "$(dirname "$0")"
dotnet build src/SimulPad.csproj -c Release -nologo -v q
csharp -e '
var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\CyteVex\SimulPad");
if (k == null) {
    k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\CyteVex\SimulPad");
    k.SetValue("Left", 100);
    k.SetValue("Top", 100);
    k.SetValue("Volume", 50);
    k.SetValue("Again", -1);
}
k.Close();
'
bash stubs/companion/companion.sh
MONO_IOMAP=all exec mono src/bin/Release/net48/SimulPad.exe
