# Writes a key of Mono's registry (a folder of lower-case names holding values.xml) with string
# values name=value, unless it is there already: key <hive folder> '<key path>' name=value ...
# Sourced by the start scripts to set the values a start needs.
key() {
  local dir; dir="$1/$(echo "$2" | tr 'A-Z\\' 'a-z/')"; shift 2
  [ -f "$dir/values.xml" ] && return 0
  mkdir -p "$dir"
  { echo "<values>"; for nv in "$@"; do echo "<value name=\"${nv%%=*}\" type=\"string\">${nv#*=}</value>"; done; echo "</values>"; } > "$dir/values.xml"
}
# Sets one string value of a key written by key (or by Mono), keeping its other values:
# setvalue <hive folder> '<key path>' name=value
setvalue() {
  local f n="${3%%=*}"; f="$1/$(echo "$2" | tr 'A-Z\\' 'a-z/')/values.xml"
  sed -zi "s|<value name=\"$n\"[^<]*</value>\n||; s|</values>|<value name=\"$n\" type=\"string\">${3#*=}</value>\n</values>|" "$f"
}
