#!/usr/bin/env python3
"""Stand-in for the web servers the programs talk to (ServiceUrls: the update mirrors, the proxy,
the beta host, the Community Map Pack hosts): one https static file server over a folder, whatever
the host name; the server list service's list is one of its files (fh2/serverlist.txt, a
"name<TAB>host:port" line a server). The beta host asks for a beta login (HTTP Basic, checked against a file of
"login:password" lines) for the updater's own files, latestversion.php and the .torrent files.

usage: webserver.py <folder> <certificate.pem> <key.pem> <beta logins file> [port]
"""
import base64, functools, http.server, os, ssl, sys

BETA_HOST = 'beta.example'


class Handler(http.server.SimpleHTTPRequestHandler):
    def guard(self):
        host = (self.headers.get('Host') or '').split(':')[0]
        if host != BETA_HOST or not self.path.split('?')[0].endswith(('.php', '.torrent')):
            return True
        auth = self.headers.get('Authorization') or ''
        if auth.startswith('Basic '):
            given = base64.b64decode(auth[6:]).decode('utf-8', 'replace')
            try:
                with open(self.server.logins, encoding='utf-8') as f:
                    if given in (line.rstrip('\n') for line in f):
                        return True
            except OSError:
                pass
        self.send_response(401)
        self.send_header('WWW-Authenticate', 'Basic realm="beta"')
        self.send_header('Content-Length', '0')
        self.end_headers()
        return False

    def do_GET(self):
        if self.guard():
            super().do_GET()

    def do_HEAD(self):
        if self.guard():
            super().do_HEAD()


def main():
    folder, cert, key, logins = sys.argv[1:5]
    port = int(sys.argv[5]) if len(sys.argv) > 5 else 443
    server = http.server.ThreadingHTTPServer(('127.0.0.1', port), functools.partial(Handler, directory=folder))
    server.logins = logins
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
