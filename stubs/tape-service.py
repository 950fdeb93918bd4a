#!/usr/bin/env python3
# Stand-in for the node's tape library service (127.0.0.1:8080), which GarbeTix's TapeController relays to.
# GET /status, /load, /unload answer with the plain-text name of the library state (CyriNor ETapeFilesystemState).
# Load and unload move through Loading/Unloading and settle on Loaded/Unloaded after TAPE_SETTLE_SECONDS (default 2).
# A load or unload while the other is in progress is refused with 409 and the current state name.
import os
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

SETTLE_SECONDS = float(os.environ.get("TAPE_SETTLE_SECONDS", "2"))
PORT = int(os.environ.get("TAPE_PORT", "8080"))

lock = threading.Lock()
state = {"name": "Unloaded", "settles_at": 0.0, "target": None}


def current():
    with lock:
        if state["target"] and time.monotonic() >= state["settles_at"]:
            state["name"], state["target"] = state["target"], None
        return state["name"]


def move(moving, settled):
    name = current()
    with lock:
        if name == settled or name == moving:
            return 200, name
        if state["target"]:
            return 409, name
        state.update(name=moving, target=settled, settles_at=time.monotonic() + SETTLE_SECONDS)
        return 200, moving


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if self.path == "/status":
            code, body = 200, current()
        elif self.path == "/load":
            code, body = move("Loading", "Loaded")
        elif self.path == "/unload":
            code, body = move("Unloading", "Unloaded")
        else:
            code, body = 404, "Not found"
        data = body.encode()
        self.send_response(code)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(data)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
