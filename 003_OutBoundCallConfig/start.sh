#!/usr/bin/env bash
# Starts OutBoundCallConfig against the CRM stand-in (started here on CRM_STANDIN_PORT, default
# 5555, unless it answers already), with its registry values, a copy of the stand-in's sample
# isv.config and the data files (urllist.xml, fields.xml) under CONFIG_RUN_DIR (default: run/
# beside this script). Build first (README).
set -eu
here=$(cd "$(dirname "$0")" && pwd)
stubs="$here/../stubs"
run="${CONFIG_RUN_DIR:-$here/run}"
port="${CRM_STANDIN_PORT:-5555}"
export MONO_REGISTRY_PATH="$run/registry" MONO_IOMAP=all
mkdir -p "$run/path"
[ -f "$run/isv.config.xml" ] || cp "$stubs/CrmServer/isv.config.xml" "$run/isv.config.xml"
[ -f "$run/path/urllist.xml" ] || cp "$here/data/urllist.xml" "$run/path/"
[ -f "$run/path/fields.xml" ] || cp "$here/data/fields.xml" "$run/path/"
. "$stubs/mono-registry.sh"
key "$MONO_REGISTRY_PATH/LocalMachine" 'Software\ALVORIA\OutBoundCall' "isvconfig=$run/isv.config.xml" \
  "path=$run/path" firstinstall=true
setvalue "$MONO_REGISTRY_PATH/LocalMachine" 'Software\ALVORIA\OutBoundCall' "CrmServerName=127.0.0.1:$port"
if ! (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; then
  mono "$stubs/CrmServer/bin/Debug/net48/CrmServer.exe" "$port" &
  crm=$!
  trap 'kill $crm' EXIT
  sleep 2
fi
cd "$here/bin/Debug/net48"
mono OutBoundCallConfig.exe "$@"
