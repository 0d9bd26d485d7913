#!/usr/bin/env bash
# Publishes VERSION on the update server stand-in (for the mirrors, the proxy and the beta host):
# CONTENT_FOLDER, laid out like the game folder, becomes the content of <VERSION>.torrent with the
# server as its web seed, and latestversion.php names VERSION. Without CONTENT_FOLDER the content
# is what every version carries: mods/fh2/bin/mod.desc naming VERSION.
# usage: publish.sh VERSION [CONTENT_FOLDER]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
www=${FH2_WWW:-/tmp/fh2-www}
version=$1
content=${2:-}
if [ -z "$content" ]; then
  content=$(mktemp -d)
  mkdir -p "$content/mods/fh2/bin"
  printf '<?xml version="1.0" encoding="windows-1252"?>\n<mod>\n  <title>FH2</title>\n  <version>%s</version>\n</mod>\n' "$version" > "$content/mods/fh2/bin/mod.desc"
fi
for place in mirror1.example/fh2share beta.example/torrents; do
  dir="$www/${place#*/}"
  rm -rf "$dir/content/$version"
  mkdir -p "$dir/content"
  cp -r "$content" "$dir/content/$version"
  python3 "$here/maketorrent.py" "$dir/content/$version" "$dir/$version.torrent" "https://$place/content/"
  echo "$version" > "$dir/latestversion.php"
done
