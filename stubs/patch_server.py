#!/usr/bin/env python3
"""Stand-in for the game's patch web server, for trying the launcher on this machine.

Usage: python3 stubs/patch_server.py PORT
Serves on localhost the files under stubs/patch_files/ at /{name}, the list of those files
(name, size, MD5) at /api/files.php, computed at each request, and stubs/news.json at
/api/news.php.
"""
import hashlib
import json
import os
import sys
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
FILES = os.path.join(HERE, "patch_files")


def file_list():
    entries = []
    for folder, _, names in os.walk(FILES):
        for name in sorted(names):
            path = os.path.join(folder, name)
            with open(path, "rb") as f:
                data = f.read()
            entries.append({
                "name": os.path.relpath(path, FILES).replace(os.sep, "/"),
                "size": len(data),
                "hash": hashlib.md5(data).hexdigest(),
            })
    return entries


class Handler(SimpleHTTPRequestHandler):
    def __init__(self, *args, **kwargs):
        super().__init__(*args, directory=FILES, **kwargs)

    def do_GET(self):
        if self.path == "/api/files.php":
            self.send_json(json.dumps(file_list()).encode("utf-8"))
        elif self.path == "/api/news.php":
            with open(os.path.join(HERE, "news.json"), "rb") as f:
                self.send_json(f.read())
        else:
            super().do_GET()

    def send_json(self, body):
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8000
    ThreadingHTTPServer(("localhost", port), Handler).serve_forever()
