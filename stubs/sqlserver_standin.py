#!/usr/bin/env python3
"""Stand-in for SQL Server, not SQL Server: a TDS server that runs the T-SQL on in-memory SQLite
per Initial Catalog. Usage: sqlserver_standin.py [PORT]; prints the port."""
import re, socketserver, sqlite3, struct, sys

COLLATION, dbs = b'\x09\x04\xd0\x00\x34', {}
TSQL = re.compile(r"(?:\bN)?('(?:[^']|'')*')|\bdbo\.|\+")


def done(status, count=0):
    return b'\xfd' + struct.pack('<HHQ', status, 0, count)


def result(cur):
    rows = cur.fetchall()
    ints = [all(type(r[i]) is int for r in rows if r[i] is not None) for i in range(len(cur.description))]
    out = b'\x81' + struct.pack('<H', len(ints))
    for column, is_int in zip(cur.description, ints):
        out += struct.pack('<IH', 0, 1) + (b'\x26\x04' if is_int else b'\xe7\x40\x1f' + COLLATION) + bytes([len(column[0])]) + column[0].encode('utf-16le')
    for row in rows:
        out += b'\xd1'
        for v, is_int in zip(row, ints):
            data = b'' if v is None else struct.pack('<i', v) if is_int else str(v).encode('utf-16le')
            out += (bytes([len(data)]) if is_int else struct.pack('<H', 0xFFFF if v is None else len(data))) + data
    return out + done(0x11, len(rows))


def execute(db, sql, params):
    reply, text = b'', ''
    try:
        for part in TSQL.sub(lambda m: m.group(1) or ('||' if m.group(0) == '+' else ''), sql).split(';'):
            text += part + ';'
            if text.strip(' \r\n\t;') and sqlite3.complete_statement(text):
                cur, text = db.execute(text, params), ''
                reply += result(cur) if cur.description else done(0x11, max(cur.rowcount, 0))
        return reply[:-12] + b'\x10' + reply[-11:]
    except Exception as error:
        message = str(error)
        body = struct.pack('<iBBH', 50000, 1, 16, len(message)) + message.encode('utf-16le') + bytes(6)
        return reply + b'\xaa' + struct.pack('<H', len(body)) + body + done(2)


def rpc(data):
    pos, params = struct.unpack_from('<I', data)[0] + 6, []
    while pos < len(data):
        key = data[pos + 3:pos + 1 + 2 * data[pos]].decode('utf-16le')
        pos += 1 + 2 * data[pos]
        if data[pos + 1] == 0x26:
            start, size = pos + 4, data[pos + 3]
            params.append((key, int.from_bytes(data[start:start + size], 'little', signed=True)))
        else:
            start, size = pos + 11, struct.unpack_from('<H', data, pos + 9)[0]
            params.append((key, data[start:start + size].decode('utf-16le')))
        pos = start + size
    return params[0][1], dict(params[2:])


class Connection(socketserver.StreamRequestHandler):
    def send(self, data):
        for start in range(0, len(data), 4088):
            chunk = data[start:start + 4088]
            self.wfile.write(struct.pack('>BBHHBB', 4, start + 4088 >= len(data), len(chunk) + 8, 0, 1, 0) + chunk)

    def handle(self):
        while True:
            data, status = b'', 0
            while not status & 1:
                header = self.rfile.read(8)
                if len(header) < 8:
                    return
                kind, status, length = struct.unpack_from('>BBH', header)
                data += self.rfile.read(length - 8)
            if kind == 0x12:
                self.send(b'\x00\x00\x0b\x00\x06\x01\x00\x11\x00\x01\xff' + bytes(6) + b'\x02')
            elif kind == 0x10:
                offset, length = struct.unpack_from('<HH', data, 68)
                db = dbs.setdefault(data[offset:offset + 2 * length], sqlite3.connect(':memory:', check_same_thread=False))
                ack = b'\x01\x74\x00\x00\x04' + bytes(5)
                self.send(b'\xe3\x08\x00\x07\x05' + COLLATION + b'\x00\xad' + struct.pack('<H', len(ack)) + ack + done(0))
            elif kind == 0x01:
                self.send(execute(db, data[struct.unpack_from('<I', data)[0]:].decode('utf-16le'), {}))
            else:
                self.send(execute(db, *rpc(data)))


if __name__ == '__main__':
    server = socketserver.ThreadingTCPServer(('127.0.0.1', int((sys.argv + ['0'])[1])), Connection)
    print(server.server_address[1], flush=True)
    server.serve_forever()
