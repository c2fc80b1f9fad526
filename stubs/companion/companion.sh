#!/usr/bin/env bash
# Stand-in for the companion app's install: when its registry key has no StationData, writes
# StationData (the absolute path of this folder's Shift_JIS station file) and Use (one of the
# companion's own rows as its favourite), as the companion app would.
set -e
here=$(cd "$(dirname "$0")" && pwd)
csharp -e "
var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@\"Software\CyteVex\MuRadiko\");
if (k.GetValue(\"StationData\") == null) {
    k.SetValue(\"StationData\", \"$here/stations.csv\");
    k.SetValue(\"Use\", \"2\");
}
k.Close();
"
