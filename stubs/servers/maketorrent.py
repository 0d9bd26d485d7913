#!/usr/bin/env python3
"""Makes a multi-file .torrent of a folder with a web seed (BEP 19 url-list), for test data and
for the update server stand-in. The torrent is named after the folder, and its file paths are
relative to the folder, so a seed address ending in '/' serves <address><folder name>/<path>.

usage: maketorrent.py <folder> <out.torrent> <web seed address> [piece length]
"""
import hashlib, os, sys


def bencode(value):
    if isinstance(value, int):
        return b'i%de' % value
    if isinstance(value, str):
        value = value.encode('utf-8')
    if isinstance(value, bytes):
        return b'%d:%s' % (len(value), value)
    if isinstance(value, list):
        return b'l' + b''.join(bencode(v) for v in value) + b'e'
    return b'd' + b''.join(bencode(k) + bencode(value[k]) for k in sorted(value)) + b'e'


def main():
    folder, out, seed = sys.argv[1:4]
    piece_length = int(sys.argv[4]) if len(sys.argv) > 4 else 65536
    files, data = [], b''
    for root, dirs, names in os.walk(folder):
        dirs.sort()
        for name in sorted(names):
            path = os.path.join(root, name)
            with open(path, 'rb') as f:
                content = f.read()
            files.append({'length': len(content), 'path': os.path.relpath(path, folder).split(os.sep)})
            data += content
    pieces = b''.join(hashlib.sha1(data[i:i + piece_length]).digest() for i in range(0, len(data), piece_length))
    info = {'name': os.path.basename(os.path.normpath(folder)), 'piece length': piece_length, 'pieces': pieces, 'files': files}
    with open(out, 'wb') as f:
        f.write(bencode({'info': info, 'url-list': seed}))


if __name__ == '__main__':
    main()
