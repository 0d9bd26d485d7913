#!/usr/bin/env bash
# Publishes the Community Map Pack on the web server stand-in: the versions that its hosts serve
# (updater/mod_t: version.txt for its updater tool, minimodversion.txt, tournamentversion.txt and
# spversion.txt) and its updater tool (updater/tournament/fh2-community-updater.exe), which is the
# game stand-in: started, it records its command line in fh2-community-updater.cmdline beside it.
# The stand-in is built first when it is not (CONFIGURATION, default Debug). start.sh publishes
# version 1 of each; a newer one, for a try: publish-mappack.sh 2 2 1 1
# usage: publish-mappack.sh [UPDATER_VERSION [MINIMOD_VERSION [TOURNAMENT_VERSION [SP_VERSION]]]]
set -euo pipefail
root=$(cd "$(dirname "$0")/../.." && pwd)
www=${FH2_WWW:-/tmp/fh2-www}
conf=${CONFIGURATION:-Debug}
standin="$root/stubs/game/bin/$conf/net48/GameStandIn.exe"
[ -f "$standin" ] || dotnet build "$root/stubs/game/GameStandIn.csproj" -c "$conf" -nologo -v q >&2
mkdir -p "$www/updater/mod_t" "$www/updater/tournament"
echo "${1:-1}" > "$www/updater/mod_t/version.txt"
echo "${2:-1}" > "$www/updater/mod_t/minimodversion.txt"
echo "${3:-1}" > "$www/updater/mod_t/tournamentversion.txt"
echo "${4:-1}" > "$www/updater/mod_t/spversion.txt"
cp "$standin" "$www/updater/tournament/fh2-community-updater.exe"
