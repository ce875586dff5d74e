#!/usr/bin/env python3
"""Stand-in for the online services the program and its library call, which cannot be reached here.

- The elevation service that AltitudesCorrector asks for terrain heights (point the library at it
  with ELEVATION_API_URL=http://127.0.0.1:PORT/elevation/): GET .../json?locations=LAT,LNG|...
  is answered, for each location, with the elevation of the nearest sample in terrain.csv beside
  this file, status "OK", in the shape of the service's JSON reply.
- The update server (VersionMonitor's versions.xml and the files it names), reached over HTTPS
  through http_proxy=http://127.0.0.1:PORT, so the URLs in the code stay: a CONNECT to it ends
  here in TLS with the certificate for updates.example in updates.example.pem beside this file
  (its key too, so it proves nothing but the stand-in), and any other GET through that tunnel is
  answered with the file of that path in the updates folder (--updates, default updates/ beside
  this file). Update files are not served over plain HTTP.

Standard library only.

Usage: python3 stubs/web.py [--port PORT] [--updates DIR]   (port 0 picks a free one; the chosen
port is printed)
"""
import argparse
import json
import os
import ssl
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))


def load_terrain(path):
    samples = []
    with open(path) as f:
        for line in f:
            line = line.strip()
            if line and not line.startswith("#"):
                lat, lng, elevation = (float(v) for v in line.split(","))
                samples.append((lat, lng, elevation))
    return samples


TERRAIN = load_terrain(os.path.join(HERE, "terrain.csv"))
TLS = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
TLS.load_cert_chain(os.path.join(HERE, "updates.example.pem"))


def elevation_at(lat, lng):
    return min(TERRAIN, key=lambda s: (s[0] - lat) ** 2 + (s[1] - lng) ** 2)[2]


def elevation_reply(query):
    locations = parse_qs(query).get("locations", [""])[0]
    results = []
    for location in filter(None, locations.split("|")):
        lat, lng = (float(v) for v in location.split(","))
        results.append({"elevation": elevation_at(lat, lng),
                        "location": {"lat": lat, "lng": lng},
                        "resolution": 90.0})
    if not results:
        return {"results": [], "status": "INVALID_REQUEST"}
    return {"results": results, "status": "OK"}


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        path = os.path.normpath(os.path.join(self.server.updates, url.path.lstrip("/")))
        if url.path.endswith("/json"):
            self.send(200, "application/json", json.dumps(elevation_reply(url.query)).encode())
        elif isinstance(self.connection, ssl.SSLSocket) and path.startswith(self.server.updates + os.sep) and os.path.isfile(path):
            with open(path, "rb") as f:
                self.send(200, "application/octet-stream", f.read())
        else:
            self.send(404, "text/plain", b"not found")

    def do_CONNECT(self):
        self.send_response(200, "Connection established")
        self.end_headers()
        self.connection = TLS.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb")
        self.close_connection = False

    def send(self, status, content_type, body):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        sys.stderr.write("web.py: " + format % args + "\n")


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("--updates", default=os.path.join(HERE, "updates"))
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.updates = os.path.abspath(args.updates)
    print("web.py listening on 127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
