#!/usr/bin/env python3
"""Stands in for the hotspot gateways and the web behind them, as the Wi-Fi login plug-ins
(001, 002, 003) and the personal-network probe (PersonalWifi) meet them: one HTTP server on
127.0.0.1 that answers proxy requests for any address (the program runs with http_proxy pointing
here) and requests for its own pages. What answers follows the network the stand-in radio is
associated with ($STUB_DEVICE/run/ssid.*): GIHotspot speaks GIS XML messages, ITHotspot IT's
comment tags with cgi-bin login and logoff, NXHotspot NX's tags with /usg/process; until the login
there every address gives the hotspot's redirect page, afterwards and on any other network the
web is open. A login is accepted for the user name (a realm after @ is ignored) and password given.

Usage: gateway.py [port [user [password]]]  (8098 user1 secret1); it ends with the process that
started it."""
import glob, os, sys, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

PORT, USER, PASSWORD = sys.argv[1:4] + ["8098", "user1", "secret1"][len(sys.argv) - 1:]
DEVICE = os.environ.get("STUB_DEVICE") or os.path.join(os.path.dirname(os.path.abspath(__file__)), "device")
ME = "http://127.0.0.1:" + PORT
PROTOCOLS = {"GIHotspot": "gis", "ITHotspot": "it", "NXHotspot": "nx"}
logged_in = set()  # hotspots past their login
results = {}  # NX login id -> credentials accepted


def associated():
    for name in glob.glob(os.path.join(DEVICE, "run", "ssid.*")):
        with open(name) as f:
            return next((l.strip() for l in f if not l.startswith("#")), None)


def gis(message, *tags):
    return ("<html><!--<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<WISPAccessGatewayParam>\n<%s>\n%s</%s>\n"
            "</WISPAccessGatewayParam>--></html>") % (message, "".join("<%s>%s</%s>\n" % (t, v, t) for t, v in tags), message)


def comments(**tags):
    return "<html>" + "".join("<!--%s=%s-->" % (t.replace("_", " "), v) for t, v in tags.items()) + "</html>"


class Gateway(BaseHTTPRequestHandler):
    def do_GET(self):
        self.answer({})

    def do_POST(self):
        form = parse_qs(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("ascii"))
        self.answer({k: v[0] for k, v in form.items()})

    def accepted(self, form, user, password):
        return form.get(user, "").split("@")[0] == USER and form.get(password) == PASSWORD

    def answer(self, form):
        url = urlsplit(self.path)
        ssid = associated()
        kind = PROTOCOLS.get(ssid)
        if ssid is None:
            return self.reply(502, "<html>No network</html>")
        own = url.netloc in ("", "127.0.0.1:" + PORT)
        if own and kind == "gis" and url.path == "/gis/login":
            ok = self.accepted(form, "UserName", "Password")
            logged_in.update([ssid] if ok else [])
            return self.reply(200, gis("AuthenticationReply", ("MessageType", 120), ("ResponseCode", 50 if ok else 100),
                                       ("LogoffURL", ME + "/gis/logoff")))
        if own and kind == "gis" and url.path == "/gis/logoff":
            logged_in.discard(ssid)
            return self.reply(200, gis("LogoffReply", ("MessageType", 130), ("ResponseCode", 150)))
        if own and kind == "it" and url.path == "/cgi-bin/login.sh":
            ok = self.accepted(form, "user", "password")
            logged_in.update([ssid] if ok else [])
            return self.reply(200, comments(error=0, session=id(form)) if ok else comments(error=100))
        if own and kind == "it" and url.path == "/cgi-bin/logoff.sh":
            logged_in.discard(ssid)
            return self.reply(200, comments(error=0))
        if own and kind == "nx" and url.path == "/usg/process":
            results[str(len(results))] = self.accepted(form, "username", "password")
            return self.reply(302, comments(error=0), "/usg/result?id=%d" % (len(results) - 1))
        if own and kind == "nx" and url.path == "/usg/result":
            ok = results.get(parse_qs(url.query).get("id", [""])[0])
            logged_in.update([ssid] if ok else [])
            return self.reply(200, comments(error=0 if ok else 100))
        if own and kind == "nx" and url.path == "/usg/logoff":
            logged_in.discard(ssid)
            return self.reply(200, comments(access_procedure="nx.1", error=0))
        if kind == "nx" and ssid in logged_in and url.hostname == "1.1.1.1":
            return self.reply(302, comments(access_procedure="nx.1", error=150), ME + "/usg/logoff")
        if kind is None or ssid in logged_in:
            return self.reply(200, "<html>Open web</html>")
        if kind == "gis":
            return self.reply(302, gis("Redirect", ("AccessProcedure", "1.0"), ("LocationName", ssid), ("LoginURL", ME + "/gis/login"),
                                       ("MessageType", 100), ("ResponseCode", 0)), ME + "/gis/")
        if kind == "it":
            return self.reply(302, comments(access_procedure="IT.1"), ME + "/it/")
        self.reply(302, comments(access_procedure="nx.1", ndxid=ssid, protocol="http", ndxhost="127.0.0.1", ndxport=PORT), ME + "/nx/")

    def reply(self, status, body, location=None):
        data = body.encode()
        self.send_response(status)
        if location:
            self.send_header("Location", location)
        self.send_header("Content-Type", "text/html")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def watch(parent):
    while os.getppid() == parent:
        time.sleep(1)
    os._exit(0)


threading.Thread(target=watch, args=(os.getppid(),), daemon=True).start()
ThreadingHTTPServer(("127.0.0.1", int(PORT)), Gateway).serve_forever()
