#!/usr/bin/python3
"""Stand-in for the cloud conversion API, whose host can't be reached from here.
It renders no web page: it draws the infile address as text on a white page and
keeps it as a JPEG (app=html2image) or a PDF (app=html2pdf). It keeps no accounts.
It answers a proxy's CONNECT with TLS, under a certificate of its own for the host
that it makes Mono trust in the folder given, for XDG_CONFIG_HOME.
Start: python3 stubs/cloud_api.py [port [folder]] (8089 and /tmp/cloud_api if none),
then run the program with http_proxy=http://127.0.0.1:8089 XDG_CONFIG_HOME=folder"""
import os
import ssl
import subprocess
import sys
import tempfile
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

from PIL import Image, ImageDraw

OUT, KEYS = tempfile.mkdtemp(), tempfile.mkdtemp()  # files served under /out/, and the TLS keys kept apart
FORMATS = {"html2image": "JPEG", "html2pdf": "PDF"}
TLS = {}


def tls(host):  # a certificate of its own for host, made once and trusted by Mono
    if host not in TLS:
        key, cert = os.path.join(KEYS, host + ".key"), os.path.join(KEYS, host + ".crt")
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-keyout", key, "-out", cert,
                        "-subj", "/CN=" + host, "-addext", "subjectAltName=DNS:" + host], check=True, capture_output=True)
        subprocess.run(["cert-sync", "--user", cert], check=True, capture_output=True,
                       env=dict(os.environ, XDG_CONFIG_HOME=sys.argv[2] if len(sys.argv) > 2 else "/tmp/cloud_api"))
        TLS[host] = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        TLS[host].load_cert_chain(cert, key)
    return TLS[host]


class Handler(BaseHTTPRequestHandler):
    def do_CONNECT(self):
        context = tls(self.path.split(":")[0])
        self.send_response(200)
        self.end_headers()
        with context.wrap_socket(self.connection, server_side=True) as tunnel:
            Handler(tunnel, self.client_address, self.server)

    def do_GET(self):
        url = urlsplit(self.path)
        if url.path.startswith("/out/"):
            path = os.path.join(OUT, os.path.basename(url.path))
            if not os.path.isfile(path):
                return self.send_error(404)
            with open(path, "rb") as f:
                return self.answer(f.read())
        if url.path != "/api/":
            return self.send_error(404)
        query = {key: values[0] for key, values in parse_qs(url.query).items()}
        needed = [key for key in ("apikey", "infile", "outfile") if not query.get(key)]
        if needed:
            return self.answer(b"error: " + ", ".join(needed).encode() + b" needed")
        if query.get("app") not in FORMATS:
            return self.answer(b"error: app html2image or html2pdf needed")
        name = os.path.basename(query["outfile"])
        page = Image.new("RGB", (800, 600), "white")
        ImageDraw.Draw(page).text((40, 40), query["infile"], fill="black")
        page.save(os.path.join(OUT, name), FORMATS[query["app"]])
        self.answer(("[Output]http://%s/out/%s<br>" % (self.headers["Host"], name)).encode())

    def answer(self, body):
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8089), Handler).serve_forever()
