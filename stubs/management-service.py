#!/usr/bin/env python3
# Stand-in for the management service's account routes (eldalin-management container), as ObraTix's RestAPI calls them:
# GET / (ready), GET /account/shouldregister, POST /account/register, POST /account/login.
# Accounts live in memory; registration is open only while no account exists, as shouldregister reports.
# Listens on 127.0.0.1:$MANAGEMENT_PORT (default 5080).
import hashlib
import json
import os
import secrets
import threading
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT = int(os.environ.get("MANAGEMENT_PORT", "5080"))
lock = threading.Lock()
accounts = {}  # username -> (user id, salt, password hash)


def password_hash(salt, password):
    return hashlib.pbkdf2_hmac("sha256", password.encode(), salt, 100_000)


def token(user_id):
    return {"userId": user_id, "accessToken": secrets.token_urlsafe(32)}


class Handler(BaseHTTPRequestHandler):
    def reply(self, code, payload=None):
        data = json.dumps(payload).encode() if payload is not None else b""
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        if self.path == "/":
            self.reply(200, {})
        elif self.path == "/account/shouldregister":
            with lock:
                self.reply(200, {"shouldRegister": not accounts})
        else:
            self.reply(404)

    def do_POST(self):
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        username, password = body.get("Username") or "", body.get("Password") or ""
        with lock:
            if self.path == "/account/register":
                if accounts or not username or not password:
                    return self.reply(400, {"error": "Registration is closed"})
                salt = secrets.token_bytes(16)
                accounts[username] = (str(uuid.uuid4()), salt, password_hash(salt, password))
                return self.reply(200, token(accounts[username][0]))
            if self.path == "/account/login":
                account = accounts.get(username)
                if account is None or not secrets.compare_digest(account[2], password_hash(account[1], password)):
                    return self.reply(401, {"error": "Invalid username or password"})
                return self.reply(200, token(account[0]))
        self.reply(404)

    def log_message(self, *args):
        pass


ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
