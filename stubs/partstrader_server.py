#!/usr/bin/env python3
"""Stand-in for PartsTrader's sign-in service, which cannot be had here.

It listens on 127.0.0.1 and accepts the one account given at its start: POST /api/auth/signin with JSON
{"username", "password"} answers 200 and a session token for that account, 401 and an error otherwise.

    python3 stubs/partstrader_server.py --port 8720 --user USER --password PASSWORD
"""
import argparse
import json
import secrets
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    def log_message(self, fmt, *args):
        pass

    def do_POST(self):
        try:
            req = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)) or b"{}")
        except ValueError:
            req = {}
        if self.path != "/api/auth/signin":
            code, body = 404, {"error": "Not found"}
        elif (req.get("username"), req.get("password")) == (self.user, self.password):
            code, body = 200, {"token": secrets.token_hex(16)}
        else:
            code, body = 401, {"error": "Invalid user name or password"}
        data = json.dumps(body).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--user", required=True)
    parser.add_argument("--password", required=True)
    args = parser.parse_args()
    Handler.user, Handler.password = args.user, args.password
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print("PartsTrader stand-in on http://127.0.0.1:%d/" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
