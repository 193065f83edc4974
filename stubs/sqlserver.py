#!/usr/bin/env python3
"""Stand-in for the till's SQL Server, which this machine lacks. It speaks as much of TDS as Mono's
SqlClient needs, on 127.0.0.1:PORT, and hands each batch, as written, to SQLite over the database
that the SQL file builds; GETDATE() is given to SQLite. Every column is answered as NVARCHAR.
Usage: python3 sqlserver.py PORT DATABASE.sql"""
import datetime
import socketserver
import sqlite3
import struct
import sys

TABULAR_RESULT = 0x04
NVARCHAR = 0xE7
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def us_varchar(text):
    return struct.pack("<H", len(text)) + text.encode("utf-16-le")


def nvarchar(value):
    if value is None:
        return b"\xff\xff"
    data = str(value).encode("utf-16-le")
    return struct.pack("<H", len(data)) + data


def done(status, rows=0):
    return struct.pack("<BHHQ", 0xFD, status, 0, rows)


def token(kind, body):
    return struct.pack("<BH", kind, len(body)) + body


def getdate():
    return datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S.%f")[:-3]


def rows_answer(rows, columns):
    """COLMETADATA, a ROW token a row, and DONE with the count."""
    answer = b""
    if columns:
        answer += struct.pack("<BH", 0x81, len(columns))
        for column in columns:
            answer += struct.pack("<IHBH", 0, 0x01, NVARCHAR, 8000) + COLLATION + b_varchar(column[0])
        for row in rows:
            answer += b"\xd1" + b"".join(nvarchar(value) for value in row)
    return answer + done(0x10, len(rows))


def error_answer(message):
    return token(0xAA, struct.pack("<IBB", 50000, 1, 16) + us_varchar(message) + b_varchar("sqlserver.py")
                 + b_varchar("") + struct.pack("<I", 1)) + done(0x02)


class Session(socketserver.BaseRequestHandler):
    def message(self):
        """Reads one message, which may span several packets; returns its type and payload."""
        payload = b""
        while True:
            header = self.recv_exactly(8)
            if not header:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            payload += self.recv_exactly(length - 8)
            if status & 0x01:
                return kind, payload

    def recv_exactly(self, count):
        data = b""
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                return b""
            data += chunk
        return data

    def send(self, payload):
        self.request.sendall(struct.pack(">BBHHBB", TABULAR_RESULT, 0x01, len(payload) + 8, 0, 1, 0) + payload)

    def handle(self):
        database = sqlite3.connect(":memory:")
        database.create_function("GETDATE", 0, getdate)
        with open(sys.argv[2]) as script:
            database.executescript(script.read())
        while True:
            kind, payload = self.message()
            if kind is None:
                return
            if kind == 0x12:  # PRELOGIN: version, and ENCRYPTION = ENCRYPT_NOT_SUP, so no TLS
                self.send(bytes([0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF]) + bytes([15, 0, 0x07, 0xD0, 0, 0]) + b"\x02")
            elif kind == 0x10:  # LOGIN7: any login is taken
                ack = struct.pack("<B", 1) + payload[4:8][::-1] + b_varchar("SQLite stand-in") + bytes([15, 0, 0x07, 0xD0])
                self.send(token(0xAD, ack) + done(0))
            elif kind == 0x01:  # SQLBatch: ALL_HEADERS, then the SQL text
                sql = payload[struct.unpack("<I", payload[:4])[0]:].decode("utf-16-le")
                try:
                    cursor = database.execute(sql)
                    rows = cursor.fetchall()
                    answer = rows_answer(rows, cursor.description)
                except sqlite3.Error as error:
                    rows = error
                    answer = error_answer(str(error))
                print(f"SQL Server stand-in: {sql} -> {rows}", flush=True)
                self.send(answer)


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(("127.0.0.1", int(sys.argv[1])), Session).serve_forever()
