#!/usr/bin/env python3
# Stand-in for the Eldalin licensing server (eldalin/licensing-service), which can't be had here.
# It always refuses: every request gets HTTP 403 with the server's reply wrapper
# {"isSuccess": false, "error": "..."} naming the refused request. It never grants a licence.
# Usage: licensing-server.py [port]  (listens on 127.0.0.1; port 0 or none picks a free one,
# and the port taken is printed as the first line on stdout).
import json, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Refuse(BaseHTTPRequestHandler):
    def refuse(self):
        length = int(self.headers.get("Content-Length") or 0)
        if length:
            self.rfile.read(length)
        body = json.dumps({"isSuccess": False,
                           "error": f"Licence refused: {self.command} {self.path.lstrip('/')}"}).encode()
        self.send_response(403)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(body)

    do_GET = do_POST = do_PUT = do_DELETE = refuse

    def log_message(self, *args):
        pass


server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 0), Refuse)
print(server.server_address[1], flush=True)
server.serve_forever()
