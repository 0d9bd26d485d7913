#!/usr/bin/env bash
# Starts the server stand-ins on this machine; run as root. The https web server (webserver.py)
# serves $FH2_WWW (default /tmp/fh2-www) for every host name the code names (the server list
# service's list is its fh2/serverlist.txt), which /etc/hosts
# points at 127.0.0.1, with a certificate from a local CA that Mono trusts. Beta logins it
# accepts are the "login:password" lines of $FH2_STUBS/beta-logins (default /tmp/fh2-stubs). The
# login service (loginserver.py, port 29900) accepts the "nick:password" lines of gamespy-logins.
# It publishes version 1 of the Community Map Pack and its updater tool (publish-mappack.sh).
# Used by .ci/run, the README and the tests; running it again restarts the servers.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
state=${FH2_STUBS:-/tmp/fh2-stubs}
www=${FH2_WWW:-/tmp/fh2-www}
hosts="mirror1.example mirror2.example proxy.example beta.example dl.community.example dl.mappack.example master.gamespy.example gpcm.gamespy.example"
mkdir -p "$state" "$www"
touch "$state/beta-logins" "$state/gamespy-logins"

[ -f "$state/ca.pem" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=FH2 stand-in CA" -keyout "$state/ca.key" -out "$state/ca.pem" 2>/dev/null
# The server's certificate is made anew when the host names change.
if [ "$(cat "$state/hosts" 2>/dev/null)" != "$hosts" ]; then
  openssl req -newkey rsa:2048 -nodes -subj "/CN=FH2 stand-in" -keyout "$state/server.key" -out "$state/server.csr" 2>/dev/null
  echo "subjectAltName=$(echo $hosts | sed 's/\([^ ]*\)/DNS:\1/g; s/ /,/g')" > "$state/ext"
  openssl x509 -req -in "$state/server.csr" -CA "$state/ca.pem" -CAkey "$state/ca.key" -CAcreateserial -days 3650 -extfile "$state/ext" -out "$state/server.pem" 2>/dev/null
  echo "$hosts" > "$state/hosts"
fi
cp "$state/ca.pem" /usr/local/share/ca-certificates/fh2-stand-in-ca.crt
update-ca-certificates >/dev/null 2>&1
cert-sync --quiet "$state/ca.pem" >/dev/null 2>&1 || true  # Mono's own store

sed -i '/# fh2 stand-ins$/d' /etc/hosts
echo "127.0.0.1 $hosts # fh2 stand-ins" >> /etc/hosts

bash "$here/publish-mappack.sh"

for pid in "$state"/*.pid; do [ -f "$pid" ] && { kill "$(cat "$pid")" 2>/dev/null || true; }; done; sleep 0.5
nohup python3 "$here/webserver.py" "$www" "$state/server.pem" "$state/server.key" "$state/beta-logins" >"$state/webserver.log" 2>&1 &
echo $! > "$state/webserver.pid"
nohup python3 "$here/loginserver.py" "$state/gamespy-logins" >"$state/loginserver.log" 2>&1 &
echo $! > "$state/loginserver.pid"
for i in $(seq 50); do
  python3 -c "import socket, urllib.request; urllib.request.urlopen('https://mirror1.example/'); socket.create_connection(('127.0.0.1', 29900))" 2>/dev/null && exit 0
  sleep 0.2
done
echo "the server stand-ins did not start; see $state/*.log" >&2
exit 1
