#!/usr/bin/python3
"""Stand-in for Microsoft SQL Server, for this project's runs and tests only.

It listens on 127.0.0.1 and speaks SQL Server's wire protocol (TDS 7.4) as far as
System.Data.SqlClient uses it for the project's calls: PRELOGIN (no encryption),
LOGIN7, SQL batches and attention. Each batch is rewritten from the T-SQL forms that
the project sends into PostgreSQL's dialect and run by PostgreSQL, one PostgreSQL
session for each client connection; the results go back as TDS tokens.
Usage: tds_stub.py PORT POSTGRES_DSN SCHEMA_SCRIPT
"""
import datetime
import decimal
import re
import socketserver
import struct
import sys

import psycopg2

INTEGERS = {20: (8, "<q"), 21: (2, "<h"), 23: (4, "<i")}
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
TYPES = [(r"\bNVARCHAR\s*\(\s*MAX\s*\)", "TEXT"), (r"\bN?VARCHAR\b", "VARCHAR"),
         (r"\bDATETIME\b", "TIMESTAMP"), (r"\bBIT\b", "SMALLINT"),
         (r"\bDECIMAL\b(?!\s*\()", "NUMERIC(18,0)"), (r"\bFLOAT\b", "FLOAT8")]


def convert_calls(sql):
    """CONVERT(type, x[, style]) -> CAST(x AS type)."""
    while True:
        m = re.search(r"\bCONVERT\s*\(", sql, re.I)
        if not m:
            return sql
        depth, args, start = 1, [], m.end()
        i = start
        while depth:
            c = sql[i]
            if c == "(":
                depth += 1
            elif c == ")":
                depth -= 1
            if (c == "," and depth == 1) or depth == 0:
                args.append(sql[start:i])
                start = i + 1
            i += 1
        sql = sql[:m.start()] + "CAST(%s AS %s)" % (args[1], args[0]) + sql[i:]


def to_pg(sql):
    literals = []

    def keep(m):
        literals.append(m.group(1))
        return "\0%d\0" % (len(literals) - 1)

    sql = re.sub(r"(?:\bN)?('(?:[^']|'')*')", keep, sql)
    sql = re.sub(r"\bSET\s+DATEFORMAT\s+\w+", "", sql, flags=re.I)
    sql = re.sub(r"\[([^\]]*)\]", r"\1", sql)
    sql = re.sub(r"\bnext\s+value\s+for\s+([\w.]+)", r"nextval('\1')", sql, flags=re.I)
    sql = re.sub(r"\bCACHE\s*$", "", sql.rstrip(), flags=re.I)
    sql = re.sub(r"\bgetdate\s*\(\s*\)", "LOCALTIMESTAMP", sql, flags=re.I)
    sql = re.sub(r"\bISNULL\s*\(", "COALESCE(", sql, flags=re.I)
    sql = re.sub(r"\bDELETE\s+(?!FROM\b)", "DELETE FROM ", sql, flags=re.I)
    sql = re.sub(r"\s*\+\s*(?=\0)|(?<=\0)\s*\+\s*", " || ", sql)
    sql = convert_calls(sql)
    for pattern, name in TYPES:
        sql = re.sub(pattern, name, sql, flags=re.I)
    sql = re.sub(r"@(\w+)", r"p_\1", sql)
    sql = re.sub(r"\bAS\s+BEGIN\s+RETURN\s*(.*)\bEND\s*$", r"AS $$ SELECT \1 $$ LANGUAGE sql STABLE", sql,
                 flags=re.I | re.S)
    return re.sub(r"\0(\d+)\0", lambda m: literals[int(m.group(1))], sql)


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def token_done(status=0, count=0, cmd=0xC1):
    return struct.pack("<BHHQ", 0xFD, status, cmd, count)


def column(oid, values):
    """(TYPE_INFO, value encoder) for a PostgreSQL type."""
    if oid in INTEGERS:
        size, fmt = INTEGERS[oid]
        return bytes([0x26, size]), lambda v: bytes([size]) + struct.pack(fmt, v)
    if oid == 16:
        return bytes([0x68, 1]), lambda v: bytes([1, int(v)])
    if oid in (700, 701):
        return bytes([0x6D, 8]), lambda v: struct.pack("<Bd", 8, v)
    if oid == 1700:
        scale = min(38, max([-v.as_tuple().exponent for v in values if v is not None and v.is_finite()] + [0]))

        def enc(v):
            n = int(v.scaleb(scale).to_integral_value(decimal.ROUND_HALF_UP))
            return bytes([17, 1 if n >= 0 else 0]) + abs(n).to_bytes(16, "little")
        return bytes([0x6A, 17, 38, scale]), enc
    if oid in (1082, 1114, 1184):
        def enc(v):
            if not isinstance(v, datetime.datetime):
                v = datetime.datetime(v.year, v.month, v.day)
            midnight = v.replace(hour=0, minute=0, second=0, microsecond=0, tzinfo=None)
            ticks = round(((v.replace(tzinfo=None) - midnight).total_seconds()) * 300)
            return struct.pack("<BiI", 8, (midnight - datetime.datetime(1900, 1, 1)).days, ticks)
        return bytes([0x6F, 8]), enc

    def enc(v):
        data = str(v).encode("utf-16-le")[:8000]
        return struct.pack("<H", len(data)) + data
    return bytes([0xE7]) + struct.pack("<H", 8000) + COLLATION, enc


def result_tokens(cur):
    if cur.description is None:
        return token_done(0x10 if cur.rowcount >= 0 else 0, max(cur.rowcount, 0), 0xC3)
    rows = cur.fetchall()
    meta, encoders = b"", []
    for i, col in enumerate(cur.description):
        info, enc = column(col.type_code, [r[i] for r in rows])
        encoders.append((enc, 0xFFFF.to_bytes(2, "little") if info[0] == 0xE7 else b"\0"))
        meta += struct.pack("<IH", 0, 1) + info + b_varchar(col.name.upper())
    out = [b"\x81" + struct.pack("<H", len(cur.description)) + meta]
    for row in rows:
        out.append(b"\xD1" + b"".join(null if v is None else enc(v) for v, (enc, null) in zip(row, encoders)))
    return b"".join(out) + token_done(0x10, len(rows))


def error_tokens(message):
    text = message.strip()[:2000]
    body = struct.pack("<iBB", 50000, 1, 16) + struct.pack("<H", len(text)) + text.encode("utf-16-le")
    body += b_varchar("stub") + b_varchar("") + struct.pack("<i", 1)
    return b"\xAA" + struct.pack("<H", len(body)) + body + token_done(0x02)


class Connection(socketserver.BaseRequestHandler):
    def read_message(self):
        kind, data = None, b""
        while True:
            header = self.recv_exact(8)
            if header is None:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack(">H", header[2:4])[0]
            data += self.recv_exact(length - 8)
            if status & 0x01:
                return kind, data

    def recv_exact(self, n):
        buf = b""
        while len(buf) < n:
            part = self.request.recv(n - len(buf))
            if not part:
                return None
            buf += part
        return buf

    def send(self, payload):
        chunks = [payload[i:i + 4088] for i in range(0, len(payload), 4088)] or [b""]
        for n, chunk in enumerate(chunks):
            last = 1 if n == len(chunks) - 1 else 0
            self.request.sendall(struct.pack(">BBHHBB", 0x04, last, len(chunk) + 8, 0, (n + 1) % 256, 0) + chunk)

    def handle(self):
        pg = None
        try:
            while True:
                kind, data = self.read_message()
                if kind is None:
                    return
                if kind == 0x12:
                    self.send(prelogin_answer())
                elif kind == 0x10:
                    pg = psycopg2.connect(self.server.dsn)
                    pg.autocommit = True
                    self.send(login_answer())
                elif kind == 0x01:
                    self.send(self.batch(pg, data[struct.unpack("<I", data[:4])[0]:].decode("utf-16-le")))
                elif kind == 0x06:
                    self.send(token_done(0x20))
                else:
                    self.send(error_tokens("Unsupported request type %d" % kind))
        finally:
            if pg is not None:
                pg.close()

    @staticmethod
    def batch(pg, sql):
        try:
            with pg.cursor() as cur:
                cur.execute(to_pg(sql))
                return result_tokens(cur)
        except psycopg2.Error as err:
            return error_tokens(str(err))


def prelogin_answer():
    options = [(0, bytes([14, 0, 0x0C, 0x1C, 0, 0])), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
    offset, head, body = 5 * len(options) + 1, b"", b""
    for token, value in options:
        head += struct.pack(">BHH", token, offset + len(body), len(value))
        body += value
    return head + b"\xFF" + body


def login_answer():
    def env(kind, new, old):
        body = bytes([kind]) + new + old
        return b"\xE3" + struct.pack("<H", len(body)) + body
    ack = bytes([1]) + struct.pack(">I", 0x74000004) + b_varchar("Microsoft SQL Server") + bytes([14, 0, 0x0C, 0x1C])
    return (env(1, b_varchar("master"), b_varchar("master")) + env(7, bytes([5]) + COLLATION, b"\0")
            + b"\xAD" + struct.pack("<H", len(ack)) + ack + token_done())


def create_schema(dsn, script):
    pg = psycopg2.connect(dsn)
    pg.autocommit = True
    with pg.cursor() as cur:
        cur.execute("SELECT 1 FROM information_schema.schemata WHERE schema_name = 'dbo'")
        if cur.fetchone() is None:
            cur.execute("CREATE SCHEMA dbo")
            for batch in re.split(r"^\s*GO\s*$", open(script, encoding="utf-8").read(), flags=re.M | re.I):
                if batch.strip():
                    cur.execute(to_pg(batch))
    pg.close()


if __name__ == "__main__":
    port, dsn = int(sys.argv[1]), sys.argv[2] + " options='-c search_path=dbo,public -c DateStyle=ISO,DMY'"
    create_schema(dsn, sys.argv[3])
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    server = socketserver.ThreadingTCPServer(("127.0.0.1", port), Connection)
    server.daemon_threads = True
    server.dsn = dsn
    server.serve_forever()
