#!/usr/bin/env python3
# Stand-in for the installation API and for the host that serves MeldaZa's updater,
# on 127.0.0.1, port 5080 or the one given as argument.
import json, subprocess, sys, tempfile
from http.server import BaseHTTPRequestHandler, HTTPServer

records = {}
updater = tempfile.mkdtemp() + "/MeldaZaUpdater.exe"
with open(updater + ".cs", "w") as f:
    f.write('class P { static void Main(string[] a) { System.Console.WriteLine("MeldaZa updater stand-in ran: " + string.Join(" ", a)); } }')
subprocess.run(["mcs", "-out:" + updater, updater + ".cs"], check=True)


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body=b""):
        self.send_response(status)
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        try:
            record = json.loads(self.rfile.read(int(self.headers["Content-Length"])))
        except (TypeError, ValueError):
            record = None
        if self.path != "/api/installations":
            return self.answer(404)
        if not isinstance(record, dict) or "MacId" not in record:
            return self.answer(400)
        records[record["MacId"]] = record
        print(json.dumps(record), flush=True)
        self.answer(200)

    def do_GET(self):
        if self.path == "/api/installations":
            return self.answer(200, json.dumps(list(records.values())).encode())
        if self.path != "/MeldaZaUpdater.exe":
            return self.answer(404)
        with open(updater, "rb") as f:
            self.answer(200, f.read())


HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 5080), Handler).serve_forever()
