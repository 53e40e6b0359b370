#!/usr/bin/python3
"""Stand-in for the bank's virtual POS (the 3D gate and the XML API of its 3D model), for this
project's runs and tests only; it moves no money.

POST /fim/est3dgate takes the card form, checks the merchant's hash, and posts back to okUrl
(or failUrl when the card can't be authenticated) with the 3D fields and HASH made with the store key.
POST /fim/api takes DATA=<CC5Request> and answers a CC5Response: "Declined" unless a test's own
call to POST /test/approve with the body "1" has told it to approve ("0" takes that back).
Usage: bank_stub.py PORT STORE_KEY
"""
import base64
import hashlib
import html
import secrets
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs


def sha1_base64(text):
    return base64.b64encode(hashlib.sha1(text.encode("iso-8859-9")).digest()).decode()


def luhn(number):
    digits = [int(c) for c in number][::-1]
    return len(digits) >= 12 and sum(d if i % 2 == 0 else (d * 2 - 9 if d > 4 else d * 2)
                                     for i, d in enumerate(digits)) % 10 == 0


class Bank(BaseHTTPRequestHandler):
    approve = False
    cards = {}

    def do_POST(self):
        encoding = "iso-8859-9" if self.path == "/fim/api" else "utf-8"
        raw = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode(encoding)
        form = {k: v[0] for k, v in parse_qs(raw, keep_blank_values=True, encoding=encoding).items()}
        if self.path == "/fim/est3dgate":
            self.gate(form)
        elif self.path == "/fim/api":
            self.api(ET.fromstring(form["DATA"].encode("iso-8859-9")))
        elif self.path == "/test/approve":
            Bank.approve = raw.strip() == "1"
            self.reply("text/plain", "approve=%s" % Bank.approve)
        else:
            self.send_error(404)

    def gate(self, form):
        key = self.server.store_key
        signed = "".join(form.get(f, "") for f in ("clientid", "oid", "amount", "okUrl", "failUrl", "rnd"))
        pan = form.pop("pan", "").replace(" ", "")
        card_ok = (pan.isdigit() and luhn(pan) and form.get("Ecom_Payment_Card_ExpDate_Month", "").isdigit()
                   and 1 <= int(form["Ecom_Payment_Card_ExpDate_Month"]) <= 12 and form.get("cv2", "").isdigit())
        if sha1_base64(signed + key) != form.pop("hash", None) or not card_ok:
            form.update(mdStatus="0", md="", cavv="", eci="", ErrMsg="3D doğrulaması yapılamadı.")
            target = form.get("failUrl", "")
        else:
            md = secrets.token_hex(16)
            Bank.cards[md] = pan
            form.update(mdStatus="1", md=md, eci="05", xid=secrets.token_urlsafe(20), cavv=secrets.token_urlsafe(20))
            target = form["okUrl"]
        form["HASHPARAMS"] = "clientid:oid:mdStatus:cavv:eci:md:rnd:"
        form["HASHPARAMSVAL"] = "".join(form.get(f, "") for f in form["HASHPARAMS"].split(":") if f)
        form["HASH"] = sha1_base64(form["HASHPARAMSVAL"] + key)
        fields = "".join('<input type="hidden" name="%s" value="%s" />' % (html.escape(k), html.escape(v))
                         for k, v in form.items())
        self.reply("text/html; charset=utf-8", '<html><body onload="document.forms[0].submit()"><form method="post" '
                   'action="%s">%s<noscript><input type="submit" value="Devam" /></noscript></form></body></html>'
                   % (html.escape(target), fields))

    def api(self, request):
        number = request.findtext("Number", "")
        answer = {"OrderId": request.findtext("OrderId", ""), "AuthCode": "", "HostRefNum": "",
                  "TransId": secrets.token_hex(8)}
        if number not in Bank.cards:
            answer.update(Response="Error", ProcReturnCode="99", ErrMsg="Kart bilgisi bulunamadı.")
        elif not Bank.approve:
            answer.update(Response="Declined", ProcReturnCode="05", ErrMsg="İşlem onaylanmadı.")
        else:
            answer.update(Response="Approved", ProcReturnCode="00", ErrMsg="",
                          AuthCode="%06d" % secrets.randbelow(10 ** 6), HostRefNum="%012d" % secrets.randbelow(10 ** 12))
        root = ET.Element("CC5Response")
        for name, value in answer.items():
            ET.SubElement(root, name).text = value
        self.reply("text/xml; charset=ISO-8859-9", '<?xml version="1.0" encoding="ISO-8859-9"?>'
                   + ET.tostring(root, encoding="unicode"), "iso-8859-9")

    def reply(self, content_type, text, encoding="utf-8"):
        body = text.encode(encoding)
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Bank)
    server.store_key = sys.argv[2]
    server.serve_forever()
