#!/usr/bin/env python3
"""Stand-in for the devices on the network: door panels, indoor monitors and access controllers.

One listener on port 80 of every address answers whatever path the server sends (forward.cgi,
name_dial.cgi, config.cgi, key.cgi, function.cgi, e_alarm.cgi, RemoteControl, ...) with 200 OK
and prints each request with the address it was sent to. Devices in tests and tries get 127.x
addresses. The requests received are listed as JSON at http://127.0.0.1:5679/requests?to=<ip>.
"""
import json
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

requests = []
lock = threading.Lock()


class Device(BaseHTTPRequestHandler):
    def handle_request(self):
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length).decode(errors="replace") if length else ""
        entry = {"to": self.connection.getsockname()[0], "method": self.command, "path": self.path,
                 "auth": self.headers.get("Authorization"), "body": body}
        print(json.dumps(entry), flush=True)
        with lock:
            requests.append(entry)
        self.send_response(200)
        self.send_header("Content-Length", "2")
        self.end_headers()
        self.wfile.write(b"OK")

    do_GET = do_POST = handle_request

    def log_message(self, *args):
        pass


class Log(BaseHTTPRequestHandler):
    def do_GET(self):
        to = parse_qs(urlsplit(self.path).query).get("to", [None])[0]
        with lock:
            payload = json.dumps([r for r in requests if to in (None, r["to"])]).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    log = ThreadingHTTPServer(("127.0.0.1", 5679), Log)
    threading.Thread(target=log.serve_forever, daemon=True).start()
    ThreadingHTTPServer(("0.0.0.0", 80), Device).serve_forever()
