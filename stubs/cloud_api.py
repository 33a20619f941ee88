#!/usr/bin/python3
"""Stand-in for the cloud conversion API, whose host can't be reached from here.
It renders no web page: it draws the infile address as text on a white page and
keeps it as a JPEG (app=html2image) or a PDF (app=html2pdf). It keeps no accounts.
Start: python3 stubs/cloud_api.py [port] (8089 if none), then run the program
with http_proxy=http://127.0.0.1:8089"""
import os
import sys
import tempfile
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

from PIL import Image, ImageDraw

OUT = tempfile.mkdtemp()
FORMATS = {"html2image": "JPEG", "html2pdf": "PDF"}


class Handler(BaseHTTPRequestHandler):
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
