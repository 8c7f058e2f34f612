#!/usr/bin/env python3
"""Stand-in for the CAN library update server: a plain HTTP server on 127.0.0.1 that serves
the files of a folder (by default stubs/canlib_updates: a newer, unsigned profile and its
timestamp file). DALVIREX's settings point the library's update addresses at it.

    python3 stubs/canlib_update_server.py [folder] [port]
"""
import functools
import http.server
import os
import sys

folder = sys.argv[1] if len(sys.argv) > 1 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "canlib_updates")
port = int(sys.argv[2]) if len(sys.argv) > 2 else 8086
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=folder)
server = http.server.ThreadingHTTPServer(("127.0.0.1", port), handler)
print("serving", folder, "on port", port, flush=True)
server.serve_forever()
