#!/usr/bin/env python3
"""Stand-in for the login service the launcher checks online accounts with (GameSpy.VerifyLogin):
the presence server's login exchange on TCP port 29900. It sends a challenge, takes a login whose
response is md5(md5(password) + 48 spaces + nick + client challenge + server challenge +
md5(password)), and accepts the nicks and passwords of a file of "nick:password" lines.

usage: loginserver.py <accounts file> [port]
"""
import hashlib, random, socketserver, string, sys


def md5(text):
    return hashlib.md5(text.encode('latin-1')).hexdigest()


class Handler(socketserver.BaseRequestHandler):
    def handle(self):
        challenge = ''.join(random.choice(string.ascii_uppercase) for _ in range(10))
        self.request.sendall(('\\lc\\1\\challenge\\%s\\id\\1\\final\\' % challenge).encode())
        data = b''
        while not data.endswith(b'\\final\\'):
            chunk = self.request.recv(1024)
            if not chunk:
                return
            data += chunk
        parts = data.decode('latin-1').split('\\')
        fields = dict(zip(parts[1::2], parts[2::2]))
        nick = fields.get('uniquenick', '')
        with open(self.server.accounts, encoding='utf-8') as f:
            accounts = dict(line.rstrip('\n').split(':', 1) for line in f if ':' in line)
        if nick not in accounts:
            reply = '\\error\\\\err\\265\\fatal\\\\errmsg\\The nick provided is incorrect.\\id\\1\\final\\'
        else:
            hashed = md5(accounts[nick])
            expected = md5(hashed + ' ' * 48 + nick + fields.get('challenge', '') + challenge + hashed)
            if fields.get('response') == expected:
                reply = '\\lc\\2\\sesskey\\1\\userid\\1\\profileid\\1\\uniquenick\\%s\\id\\1\\final\\' % nick
            else:
                reply = '\\error\\\\err\\260\\fatal\\\\errmsg\\The password provided is incorrect.\\id\\1\\final\\'
        self.request.sendall(reply.encode('latin-1'))


def main():
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 29900
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    server = socketserver.ThreadingTCPServer(('127.0.0.1', port), Handler)
    server.accounts = sys.argv[1]
    server.serve_forever()


if __name__ == '__main__':
    main()
