#!/usr/bin/env python3
"""Stand-in for the phone server (PBX) that the server drives on 127.0.0.1:5678.

It takes the calls the models send (AddExtension, DeleteExtension, AddPagingGroup, AddRingGroup,
AddMulticastPaging, DeleteGroup), keeps the extensions and groups it is given, prints each call,
and shows what it holds at GET /state as JSON.
"""
import json
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

extensions = {}
groups = {}
lock = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    def handle_call(self):
        url = urlsplit(self.path)
        action = url.path.strip("/")
        args = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length).decode() if length else ""
        print(self.command, action, args, body, flush=True)
        with lock:
            if action == "state":
                return self.reply(200, {"extensions": extensions, "groups": groups})
            if action == "AddExtension" and args.get("num"):
                extensions[args["num"]] = args
            elif action == "DeleteExtension" and args.get("num"):
                extensions.pop(args["num"], None)
            elif action in ("AddPagingGroup", "AddRingGroup", "AddMulticastPaging") and args.get("num"):
                members = [m for m in body.split(",") if m]
                groups[args["num"]] = dict(args, type=action[3:], members=members)
            elif action == "DeleteGroup" and args.get("num"):
                groups.pop(args["num"], None)
            else:
                return self.reply(400, {"error": "unknown call"})
        self.reply(200, {"result": "ok"})

    def reply(self, code, data):
        payload = json.dumps(data).encode()
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    do_GET = do_POST = handle_call

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 5678
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
