#!/usr/bin/env python3
"""Stand-in for the data center (ЦОД) that AbstractSynchronizationManager talks to.

A small HTTPS server on 127.0.0.1 that does the data center's part of each sync step from its own
data folder. It asks for the workstation's client certificate and answers 403 without one.

    python3 server.py --port PORT --data DIR [--certs DIR, default ~/.jalvator-cdb from setup-certs.sh]

The data folder:
    messages.txt                      hello messages, one a line (optional)
    versions.json                     {"file name": "version"} of the files the version document lists,
                                      each with the url /files/<name>; "program" and "restorator" are
                                      the program's folder entries, with the url /files/
    files/                            the files themselves (xsd schemas, .cod references, installers)
    changes.json                      certificate changes: [{"id": 1, "date": "dd.MM.yyyy HH:mm", ...}]
    arms/<tppn>_<plcn>/i.cod          the icod the data center holds for that workstation
    arms/<tppn>_<plcn>/restore.zip    its restore package
    arms/<tppn>_<plcn>/project.xml    its sim project
    saved/                            certificates accepted by the save step (written here)
"""
import argparse
import json
import os
import ssl
import urllib.parse
from datetime import date
from http.server import HTTPServer, BaseHTTPRequestHandler
from xml.etree import ElementTree as ET
from xml.sax.saxutils import quoteattr, escape

CHANGE_ATTRIBUTES = ("id", "date", "oldBlankNo", "oldReferenceNo", "oldStatus", "newBlankNo", "newReferenceNo", "newStatus")


def error_document(status, text):
    return "<dataPacket><status>%d</status><status-text>%s</status-text></dataPacket>" % (status, escape(text))


class DataCenter(BaseHTTPRequestHandler):
    data = None

    def path_of(self, *parts):
        return os.path.join(self.data, *parts)

    def arm_folder(self, query):
        return self.path_of("arms", "%s_%s" % (query.get("tppn", ""), query.get("plcn", "")))

    def send(self, body, content_type="text/xml; charset=utf-8", code=200):
        if isinstance(body, str):
            body = body.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def send_file(self, path):
        if not os.path.isfile(path):
            self.send("not found", "text/plain", 404)
            return
        with open(path, "rb") as f:
            self.send(f.read(), "application/octet-stream")

    def handle_request(self, body=None):
        if self.connection.getpeercert() is None:
            self.send("client certificate required", "text/plain", 403)
            return
        url = urllib.parse.urlsplit(self.path)
        query = dict(urllib.parse.parse_qsl(url.query))
        parts = [p for p in url.path.split("/") if p]
        if parts[:1] == ["files"] and len(parts) == 2:
            self.send_file(self.path_of("files", parts[1]))
        elif parts == ["sim", "project"]:
            self.send_file(os.path.join(self.arm_folder(query), "project.xml"))
        elif len(parts) == 2 and parts[0] == "sync":
            step = parts[1]
            if step == "hello":
                self.send(self.hello())
            elif not os.path.isdir(self.arm_folder(query)):
                self.send(error_document(4, "Unknown workstation"))
            elif step == "icod":
                self.send_file(os.path.join(self.arm_folder(query), "i.cod"))
            elif step == "restore":
                self.send_file(os.path.join(self.arm_folder(query), "restore.zip"))
            elif step == "desktopversion":
                self.send(self.versions())
            elif step == "changes":
                self.send(self.changes(int(query.get("lastKnownChange", "0"))))
            elif step == "save" and body is not None:
                self.send(self.save(urllib.parse.parse_qs(body.decode("utf-8")).get("certBody", [""])[0]))
            else:
                self.send("not found", "text/plain", 404)
        else:
            self.send("not found", "text/plain", 404)

    def do_GET(self):
        self.handle_request()

    def do_POST(self):
        self.handle_request(self.rfile.read(int(self.headers.get("Content-Length", "0"))))

    def hello(self):
        host, port = self.server.server_address[:2]
        messages = []
        if os.path.isfile(self.path_of("messages.txt")):
            with open(self.path_of("messages.txt"), encoding="utf-8") as f:
                messages = [line.strip() for line in f if line.strip()]
        server = 'protocol="https" host="%s" port="%d" path="%s" order="1"'
        return ('<helloResponse><exchangeProtocol version="1.0"/><messages>%s</messages><cdb %s/><sim %s/></helloResponse>'
                % ("".join("<message>%s</message>" % escape(m) for m in messages),
                   server % (host, port, "/sync/"), server % (host, port, "/sim/project")))

    def versions(self):
        with open(self.path_of("versions.json"), encoding="utf-8") as f:
            versions = json.load(f)
        root = "/files/"
        items = "".join('<version name=%s version=%s url=%s/>' % (quoteattr(name), quoteattr(str(version)),
                        quoteattr(root if name in ("program", "restorator") else root + name))
                        for name, version in sorted(versions.items()))
        return "<versionResponse><versions>%s</versions><lastdate>%s</lastdate></versionResponse>" % (items, date.today().isoformat())

    def changes(self, last_known):
        changes = []
        if os.path.isfile(self.path_of("changes.json")):
            with open(self.path_of("changes.json"), encoding="utf-8") as f:
                changes = [c for c in json.load(f) if int(c["id"]) > last_known]
        items = "".join("<certificate-change %s/>" % " ".join("%s=%s" % (k, quoteattr(str(c[k]))) for k in CHANGE_ATTRIBUTES if k in c)
                        for c in sorted(changes, key=lambda c: int(c["id"])))
        return '<changesResponse><clean date="%s" store="1"/>%s</changesResponse>' % (date.today().strftime("%d.%m.%Y"), items)

    def save(self, cert_body):
        saved = self.path_of("saved")
        os.makedirs(saved, exist_ok=True)
        answers, rejected = [], 0
        for certificate in ET.fromstring(cert_body).iter("certificate"):
            blank = certificate.get("id", "")
            error = None
            if not certificate.get("date"):
                error = '<error code="1" property="date">date is missing</error>'
            elif os.path.exists(os.path.join(saved, blank + ".xml")):
                error = '<error code="2" property="id">blank is already used</error>'
            if error:
                rejected += 1
                answers.append('<certificate id=%s status="2" status-text="rejected">%s</certificate>' % (quoteattr(blank), error))
            else:
                with open(os.path.join(saved, blank + ".xml"), "wb") as f:
                    f.write(ET.tostring(certificate))
                answers.append('<certificate id=%s status="0" status-text="saved"/>' % quoteattr(blank))
        return ("<dataPacket><status>%d</status><status-text>%s</status-text><certificates>%s</certificates></dataPacket>"
                % (1 if rejected else 0, "Saved with errors" if rejected else "Saved", "".join(answers)))

    def log_message(self, format, *args):
        pass


def main():
    parser = argparse.ArgumentParser(description="Stand-in data center (ЦОД) for the sync steps")
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--data", required=True)
    parser.add_argument("--certs", default=os.path.join(os.path.expanduser("~"), ".jalvator-cdb"))
    args = parser.parse_args()

    DataCenter.data = os.path.abspath(args.data)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(os.path.join(args.certs, "server.crt"), os.path.join(args.certs, "server.key"))
    context.verify_mode = ssl.CERT_OPTIONAL
    context.load_verify_locations(os.path.join(args.certs, "client.crt"))
    server = HTTPServer(("127.0.0.1", args.port), DataCenter)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("listening on 127.0.0.1:%d" % args.port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
