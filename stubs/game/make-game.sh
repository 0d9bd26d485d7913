#!/usr/bin/env bash
# Lays out a stand-in game install in GAME_FOLDER: the game's executables as GameStandIn copies,
# mods/fh2 with a mod.desc of VERSION, and the built binaries (the .exe and .dll files of each
# BINARIES folder) in mods/fh2/bin, where the launcher and the updater live.
# usage: make-game.sh GAME_FOLDER [VERSION] [BINARIES...]   (build first: dotnet build FH2.slnx)
set -euo pipefail
root=$(cd "$(dirname "$0")/../.." && pwd)
game=$1; version=${2:-2.6.0}; shift $(( $# < 2 ? $# : 2 ))
conf=${CONFIGURATION:-Debug}
[ $# -gt 0 ] || set -- "$root/001_FH2Updater/bin/$conf/net48" "$root/002_FH2Launcher/bin/$conf/net48"
standin="$root/stubs/game/bin/$conf/net48/GameStandIn.exe"

mkdir -p "$game/mods/fh2/bin"
for exe in ForgottenHope2.exe fh2_w32ded.exe openfh2_w32ded.exe; do cp "$standin" "$game/$exe"; done
printf '<?xml version="1.0" encoding="windows-1252"?>\n<mod>\n  <title>FH2</title>\n  <version>%s</version>\n</mod>\n' "$version" > "$game/mods/fh2/mod.desc"
for dir in "$@"; do
  [ -d "$dir" ] && find "$dir" -maxdepth 1 \( -name '*.exe' -o -name '*.dll' -o -name '*.exe.config' \) -exec cp {} "$game/mods/fh2/bin/" \;
done
true
