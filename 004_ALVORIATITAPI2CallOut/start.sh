#!/usr/bin/env bash
# Starts the TAPI2CallOut tool-test window with the stand-ins of tapi32 (built beside it) and of
# the DorroNo phone (copied beside it), IExplore.exe's stand-in on the PATH, and the settings a
# start needs in a registry of its own under CALLOUT_RUN_DIR (default: run/ beside this script).
# Build first (README).
set -eu
here=$(cd "$(dirname "$0")" && pwd)
bin="$here/bin/Debug/net48"
stubs="$here/../stubs"
cp "$stubs/DorroNoPhone/bin/Debug/net48/DorroNoPhone.dll" "$bin/"
run="${CALLOUT_RUN_DIR:-$here/run}"
export MONO_REGISTRY_PATH="$run/registry" HOME="$run/home" MONO_IOMAP=all
export TAPI32_LINES="${TAPI32_LINES:-ISDN Line 1,Analog Line 2}"
export DORRONO_LINES="${DORRONO_LINES:-DorroNo Line 1,DorroNo Line 2}"
export PATH="$stubs/iexplore:$PATH"

. "$stubs/mono-registry.sh"
hklm="$MONO_REGISTRY_PATH/LocalMachine"
hkcu="$HOME/.mono/registry/CurrentUser"
mkdir -p "$run/install"
key "$hklm" 'Software\Microsoft\Windows\CurrentVersion\Telephony\Locations' CurrentID=1
key "$hklm" 'Software\Microsoft\Windows\CurrentVersion\Telephony\Locations\Location1' Country=49 AreaCode=30 OutsideAccess=0
key "$hkcu" 'Software\ALVORIA\CallInfo4CRM' "path=$run/install" debug=true
key "$hkcu" 'Software\ALVORIA\TAPI CallOut' "line_name=Analog" "path=$run/install"
cd "$bin"
exec mono ALVORIA.TI.TAPI2CallOut.exe "$@"
