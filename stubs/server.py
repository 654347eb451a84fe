#!/usr/bin/env python3
"""Stand-in for the update server (update.axd): python3 stubs/server.py PORT FOLDER
Listens on 127.0.0.1:PORT. FOLDER/list holds the records, one a line, fields joined by "|@";
FOLDER/<GUID> holds each record's file. querytype=list answers the records joined by "|!";
querytype=d&f=GUID answers that record's file, zipped as the first entry when IsZipFile is True.
NeedProxy=1 is answered the same. Each request is logged on standard error."""
import io, os, sys, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

port, folder = int(sys.argv[1]), sys.argv[2]


def records():
    with open(os.path.join(folder, "list"), encoding="utf-8") as f:
        return [line.rstrip("\r\n") for line in f if line.strip()]


def answer(query):
    if query.get("querytype") == "list":
        return "|!".join(records()).encode("utf-8")
    for fields in (r.split("|@") for r in records()):
        path = os.path.join(folder, fields[7])
        if query.get("querytype") == "d" and fields[7] == query.get("f") and os.path.isfile(path):
            with open(path, "rb") as f:
                data = f.read()
            if fields[9] != "True":
                return data
            zipped = io.BytesIO()
            with zipfile.ZipFile(zipped, "w", zipfile.ZIP_DEFLATED) as z:
                z.writestr(fields[0], data)
            return zipped.getvalue()
    return None


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        body = answer({k: v[0] for k, v in parse_qs(url.query).items()}) if url.path == "/update.axd" else None
        if body is None:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
print("update server on http://127.0.0.1:%d serving %s" % (port, folder), flush=True)
server.serve_forever()
