#!/usr/bin/env python3
"""Stands in for the update server and the quality-log (SQM) server that Thruput.exe talks to.

updateserver.py PORT UPDATES_DIR SQM_DIR   (PORT 0: a free one; the port is printed first). It ends
with the process that started it.
- POST <any>/proxy, Basic auth pbuser:pbpass: `manifest=data...` opens a session (Set-Cookie) and
  answers the manifest, one line per file of UPDATES_DIR but global.ver:
  URL ?file=<name>&manifest=data, size, version (global.ver up to '/'), Support/Data, a (text);
  `?resetSession=true` ends the session of its cookie; any other manifest is empty.
- GET version/ver.wm/global.ver, and GET ?file=<name> with a session cookie: the file's bytes,
  a Range answered with 206 and at most 64 KiB.
- POST /sqm: the body is kept as a file in SQM_DIR.
"""
import base64, os, re, secrets, sys, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, urlsplit

UPDATES, SQM = sys.argv[2], sys.argv[3]
AUTH = "Basic " + base64.b64encode(b"pbuser:pbpass").decode()
sessions, lock = set(), threading.Lock()


class Handler(BaseHTTPRequestHandler):
    def answer(self, code, body=b"", headers=()):
        self.send_response(code)
        for h in headers:
            self.send_header(*h)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def cookie(self):
        return self.headers.get("Cookie", "").strip()

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("latin-1")
        path = urlsplit(self.path).path
        if path == "/sqm":
            os.makedirs(SQM, exist_ok=True)
            with lock:
                name = "sqm%04d.txt" % (len(os.listdir(SQM)) + 1)
                with open(os.path.join(SQM, name), "w", encoding="latin-1") as f:
                    f.write(body)
            return self.answer(200, b"OK")
        if not path.endswith("/proxy") or self.headers.get("Authorization") != AUTH:
            return self.answer(401 if path.endswith("/proxy") else 404)
        if body == "?resetSession=true":
            with lock:
                sessions.discard(self.cookie())
            return self.answer(200, b"OK")
        sid = "sid=" + secrets.token_hex(8)
        with lock:
            sessions.add(sid)
        rows = ""
        if parse_qs(body).get("manifest") == ["data"]:
            version = read(os.path.join(UPDATES, "global.ver")).split(b"/")[0].decode()
            base = "http://%s%s" % (self.headers["Host"], path)
            for name in sorted(os.listdir(UPDATES)):
                size = os.path.getsize(os.path.join(UPDATES, name))
                if name != "global.ver":
                    rows += "%s?file=%s&manifest=data\t%d\t%s\tSupport/Data\ta\n" % (base, quote(name), size, version)
        self.answer(200, rows.encode(), [("Set-Cookie", sid)])

    def do_GET(self):
        url = urlsplit(self.path)
        name = parse_qs(url.query).get("file", [""])[0]
        if self.headers.get("Authorization") != AUTH:
            return self.answer(401)
        if url.path.endswith("/version/ver.wm/global.ver"):
            name = "global.ver"
        elif self.cookie() not in sessions:
            return self.answer(403)
        if not re.fullmatch(r"[^/\\:]+", name) or not os.path.isfile(os.path.join(UPDATES, name)):
            return self.answer(404)
        data = read(os.path.join(UPDATES, name))
        m = re.fullmatch(r"bytes=(\d+)-(\d*)", self.headers.get("Range", ""))
        if not m:
            return self.answer(200, data)
        start = int(m.group(1))
        end = min(int(m.group(2) or len(data) - 1), len(data) - 1, start + 65535)
        if start >= len(data):
            return self.answer(416, b"", [("Content-Range", "bytes */%d" % len(data))])
        self.answer(206, data[start:end + 1], [("Content-Range", "bytes %d-%d/%d" % (start, end, len(data)))])


def watch(parent=os.getppid()):
    while os.getppid() == parent:
        time.sleep(1)
    os._exit(0)


def read(path):
    with open(path, "rb") as f:
        return f.read()


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    print(server.server_address[1], flush=True)
    threading.Thread(target=watch, daemon=True).start()
    server.serve_forever()
