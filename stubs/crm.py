#!/usr/bin/env python3
"""Stand-in for Microsoft CRM's Web API, accounts only: GET accounts ($select, $filter=FIELD ne null),
POST accounts, PATCH accounts(ID); accounts kept in memory. Usage: crm.py PORT (on 127.0.0.1)."""
import json, re, sys, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

accounts = {}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # the adapter's WebClient reuses connections

    def reply(self, code, body=None, headers={}):
        data = b"" if body is None else json.dumps(body).encode()
        self.send_response(code)
        for name, value in dict(headers, **{"Content-Type": "application/json", "Content-Length": len(data)}).items():
            self.send_header(name, str(value))
        self.end_headers()
        self.wfile.write(data)

    def fields(self):
        return json.loads(self.rfile.read(int(self.headers["Content-Length"])))

    def do_GET(self):
        query = parse_qs(urlsplit(self.path).query)
        rows = list(accounts.values())
        for field in re.findall(r"(\w+) ne null", query.get("$filter", [""])[0]):
            rows = [a for a in rows if a.get(field) is not None]
        if "$select" in query:
            rows = [{k: a.get(k) for k in query["$select"][0].split(",")} for a in rows]
        self.reply(200, {"value": rows})

    def do_POST(self):
        account = dict(self.fields(), accountid=str(uuid.uuid4()), statecode=0, statuscode=1)
        accounts[account["accountid"]] = account
        self.reply(204, headers={"OData-EntityId": "%s(%s)" % (self.path, account["accountid"])})

    def do_PATCH(self):
        found = re.search(r"accounts\((.+)\)$", self.path)
        if not found or found[1] not in accounts:
            return self.reply(404, {"error": "no such account"})
        accounts[found[1]].update(self.fields())
        self.reply(204)


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
