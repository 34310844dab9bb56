#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server with the ERP's tables and stored procedures.

Not a real SQL Server: a small TDS 7.4 server (Python standard library only) that keeps its
data in a SQLite file and answers only what torteDor sends through System.Data.SqlClient:
plain SQL batches and sp_executesql calls (mapped onto SQLite: the dbo schema, top N,
string +, declare/select @var) and `exec <procedure> @a,@b,...` for the ERP procedures
sp_efa_paramsave, sp_efa_paramload, sp_impisdoc_dof, sp_impisdoc_pol and sp_impisdoc_zal.
A new database file gets stubs/erp_schema.sql (tables and seed data).

  tds_server.py --port 14330 --db stubs/data/erp.sqlite --user sa --password heslo
"""
import argparse
import datetime
import decimal
import os
import re
import socketserver
import sqlite3
import struct
import threading

COLLATION = struct.pack('<I', 0x0405 | (1 << 20) | (1 << 22) | (1 << 23)) + b'\x00'  # Czech_CI_AS
PACKET = 4096
DONE_MORE, DONE_ERROR, DONE_COUNT = 0x01, 0x02, 0x10


def u16(text):
    return text.encode('utf-16-le')


def b_varchar(text):
    return bytes([len(text)]) + u16(text)


def token(tok, body):
    return bytes([tok]) + struct.pack('<H', len(body)) + body


def done(status, count=0, tok=0xFD):
    return struct.pack('<BHHQ', tok, status, 0xC1, count)


def error(number, msg, cls=16):
    body = struct.pack('<IBB', number, 1, cls) + struct.pack('<H', len(msg)) + u16(msg)
    return token(0xAA, body + b_varchar('ERPSTUB') + b_varchar('') + struct.pack('<I', 1))


class SqlError(Exception):
    pass


# ---------------------------------------------------------------- database and procedures
class Database:
    def __init__(self, path):
        schema = os.path.join(os.path.dirname(os.path.abspath(__file__)), 'erp_schema.sql')
        if not os.path.exists(path):
            os.makedirs(os.path.dirname(os.path.abspath(path)), exist_ok=True)
            with sqlite3.connect(path) as init, open(schema, encoding='utf-8') as f:
                init.executescript(f.read())
        self.con = sqlite3.connect(':memory:', check_same_thread=False, isolation_level=None)
        self.con.execute('attach database ? as dbo', (path,))
        self.lock = threading.Lock()
        self.procs = {
            'sp_efa_paramsave': (['dofrada', 'dofradazal', 'dofstr', 'dofarchiv', 'dofmask', 'odfarchiv',
                                  'odfexport', 'dofimport', 'adresa', 'skkcislo', 'skkaltcislo', 'skkplu',
                                  'skkean', 'shoda', 'skkname', 'baseurl', 'clientid', 'clientsec', 'switch'],
                                 self.param_save),
            'sp_efa_paramload': (['switch'], self.param_load),
            'sp_impisdoc_dof': (self.columns('imp_dof'), self.imp_dof),
            'sp_impisdoc_pol': (self.columns('imp_pol'), self.imp_child('imp_pol')),
            'sp_impisdoc_zal': (self.columns('imp_zal'), self.imp_child('imp_zal')),
        }

    def columns(self, table):
        return [r[1] for r in self.con.execute('pragma dbo.table_info(%s)' % table)][1:]

    def query(self, sql, args=()):
        cur = self.con.execute(sql, args)
        return [d[0] for d in cur.description] if cur.description else None, cur.fetchall(), cur.rowcount

    def insert(self, table, args):
        names = list(args)
        cur = self.con.execute('insert into dbo.%s (%s) values (%s)' % (table, ','.join(names), ','.join('?' * len(names))),
                               [args[n] for n in names])
        return cur.lastrowid

    def param_save(self, a):
        self.con.execute('delete from dbo.efa_param where switch = ?', (a['switch'],))
        self.insert('efa_param', a)
        return None

    def param_load(self, a):
        return self.query('select dofrada as DofRada, dofradazal as DofRadaZal, dofstr as DofStr, dofarchiv, dofmask, '
                          'odfarchiv, odfexport, dofimport as Dofimport, shoda, baseurl, clientid, clientsec '
                          'from dbo.efa_param where switch = ?', (a['switch'],))

    @staticmethod
    def result(ide, popis, flag):
        now = datetime.datetime.now().strftime('%d.%m.%Y %H:%M:%S')
        return ['ide', 'dta00000', 'popis', 'flag'], [(ide, now, popis, flag)], 1

    def imp_dof(self, a):
        live = self.query("select 1 from dbo.axdrady15400 r join dbo.axokruh16100 o on o.ide_okruh00000 = r.ide_okruh00000 "
                          "where o.okruh16101 = 'DOF' and r.sto00000 = 0 and r.rada15401 = ?", (a['RadaCislo'],))[1]
        if not live:
            return self.result(0, 'Rada %s není platná řada okruhu DOF.' % a['RadaCislo'], 1)
        if self.query('select 1 from dbo.imp_dof where DokladID = ?', (a['DokladID'],))[1]:
            return self.result(0, 'Doklad %s (DokladID %s) byl již importován.' % (a['Doklad'], a['DokladID']), 1)
        ide = self.insert('imp_dof', a)
        return self.result(ide, 'Doklad %s zapsán do řady %s.' % (a['Doklad'], a['RadaCislo']), 0)

    def imp_child(self, table):
        def run(a):
            if not self.query('select 1 from dbo.imp_dof where DokladID = ?', (a['DokladID'],))[1]:
                return self.result(0, 'Hlavička dokladu %s neexistuje.' % a['DokladID'], 1)
            ide = self.insert(table, a)
            return self.result(ide, ('Řádek %s zapsán.' if table == 'imp_pol' else 'Záloha %s zapsána.') % ide, 0)
        return run


# ---------------------------------------------------------------- T-SQL subset onto SQLite
STMT_START = re.compile(r'(declare|select|update|insert|delete|exec|execute)\b', re.I)
STRING_FUNCS = ('rtrim', 'ltrim', 'substring', 'upper', 'lower', 'replace', 'left', 'right', 'cast', 'isnull')
TOKEN = re.compile(r"'(?:[^']|'')*'|@\w+|\w+|\s+|.", re.S)


def split_statements(sql):
    parts, start, depth, line_start, i = [], 0, 0, True, 0
    while i < len(sql):
        c = sql[i]
        if c == "'":
            i = sql.index("'", i + 1) + 1 if "'" in sql[i + 1:] else len(sql)
            line_start = False
            continue
        if c == '(':
            depth += 1
        elif c == ')':
            depth -= 1
        elif c == ';' and depth == 0:
            parts.append(sql[start:i]); start = i + 1; line_start = True
        elif c == '\n':
            line_start = True
        elif not c.isspace():
            if line_start and depth == 0 and i > start and sql[start:i].strip() and STMT_START.match(sql, i):
                parts.append(sql[start:i]); start = i
            line_start = False
        i += 1
    parts.append(sql[start:])
    return [p.strip() for p in parts if p.strip()]


def translate(sql):
    toks = TOKEN.findall(sql)
    words = [(i, t) for i, t in enumerate(toks) if not t.isspace()]
    for n, (i, t) in enumerate(words):
        if t == '+':
            before = words[n - 1][1] if n else ''
            after = words[n + 1][1].lower() if n + 1 < len(words) else ''
            if before.startswith("'") or after.startswith("'") or after in STRING_FUNCS:
                toks[i] = '||'
        elif t.startswith('@'):
            toks[i] = ':' + t[1:].lower()
        elif t.lower() == 'isnull':
            toks[i] = 'ifnull'
    sql = ''.join(toks)
    # select top N ... -> select ... limit N, at the end of the enclosing parenthesis or statement
    while True:
        m = re.search(r'\bselect\s+top\s+(\d+)\s+', sql, re.I)
        if not m:
            return sql
        depth, end = 0, len(sql)
        for j in range(m.end(), len(sql)):
            if sql[j] == '(':
                depth += 1
            elif sql[j] == ')':
                if depth == 0:
                    end = j
                    break
                depth -= 1
        sql = sql[:m.start()] + 'select ' + sql[m.end():end] + ' limit ' + m.group(1) + sql[end:]


def sqlite_value(v):
    if isinstance(v, decimal.Decimal):
        return float(v)
    if isinstance(v, datetime.datetime):
        return v.strftime('%Y-%m-%d %H:%M:%S')
    if isinstance(v, bool):
        return int(v)
    return v


def literal(arg, variables):
    arg = arg.strip()
    if arg.startswith('@'):
        if arg[1:].lower() not in variables:
            raise SqlError('Must declare the scalar variable "%s".' % arg)
        return variables[arg[1:].lower()]
    if arg.startswith("'"):
        return arg[1:-1].replace("''", "'")
    if arg.lower() == 'null':
        return None
    return float(arg) if '.' in arg else int(arg)


def execute(db, sql, variables):
    """Runs a batch; returns a list of (columns, rows, rowcount) for its statements."""
    results = []
    variables = {k.lower(): sqlite_value(v) for k, v in variables.items()}
    for stmt in split_statements(sql):
        m = re.match(r'declare\s+(.*)$', stmt, re.I | re.S)
        if m:
            for name in re.findall(r'@(\w+)', m.group(1)):
                variables[name.lower()] = None
            continue
        m = re.match(r'select\s+@(\w+)\s*=\s*(.*)$', stmt, re.I | re.S)
        if m:
            rows = db.query(translate('select ' + m.group(2)), variables)[1]
            variables[m.group(1).lower()] = rows[0][0] if rows else None
            continue
        m = re.match(r'exec(?:ute)?\s+(?:dbo\.)?(\w+)\s*(.*)$', stmt, re.I | re.S)
        if m:
            name = m.group(1).lower()
            if name not in db.procs:
                raise SqlError("Could not find stored procedure '%s'." % m.group(1))
            sig, proc = db.procs[name]
            args = [a for a in re.findall(r"'(?:[^']|'')*'|[^,]+", m.group(2)) if a.strip()]
            if len(args) != len(sig):
                raise SqlError('Procedure or function %s has %s arguments specified.' %
                               (m.group(1), 'too many' if len(args) > len(sig) else 'too few'))
            res = proc({n: sqlite_value(literal(a, variables)) for n, a in zip(sig, args)})
            if res:
                results.append(res)
            continue
        results.append(db.query(translate(stmt), variables))
    return results


# ---------------------------------------------------------------- result encoding
def colmeta_and_rows(cols, rows):
    kinds, meta = [], b''
    for i, name in enumerate(cols):
        vals = [r[i] for r in rows if r[i] is not None]
        if vals and all(isinstance(v, int) for v in vals):
            kind = 'int' if all(-2 ** 31 <= v < 2 ** 31 for v in vals) else 'bigint'
            info = bytes([0x26, 4 if kind == 'int' else 8])
        elif vals and all(isinstance(v, (int, float)) for v in vals):
            kind, info = 'float', bytes([0x6D, 8])
        elif any(len(str(v)) > 4000 for v in vals):
            kind, info = 'plp', b'\xE7\xFF\xFF' + COLLATION
        else:
            kind, info = 'str', b'\xE7' + struct.pack('<H', 8000) + COLLATION
        kinds.append(kind)
        meta += struct.pack('<IH', 0, 0x0001) + info + b_varchar(name)
    out = b'\x81' + struct.pack('<H', len(cols)) + meta
    for r in rows:
        out += b'\xD1'
        for kind, v in zip(kinds, r):
            if kind in ('int', 'bigint'):
                out += b'\x00' if v is None else (b'\x04' + struct.pack('<i', v) if kind == 'int' else b'\x08' + struct.pack('<q', v))
            elif kind == 'float':
                out += b'\x00' if v is None else b'\x08' + struct.pack('<d', float(v))
            elif kind == 'plp':
                e = u16(str(v)) if v is not None else None
                out += b'\xFF' * 8 if e is None else struct.pack('<Q', len(e)) + (struct.pack('<I', len(e)) + e if e else b'') + b'\0\0\0\0'
            else:
                e = u16(str(v)) if v is not None else None
                out += b'\xFF\xFF' if e is None else struct.pack('<H', len(e)) + e
    return out


def encode_results(results, rpc):
    out = b''
    for n, (cols, rows, count) in enumerate(results):
        more = DONE_MORE if (rpc or n + 1 < len(results)) else 0
        if cols is not None:
            out += colmeta_and_rows(cols, rows) + done(more | DONE_COUNT, len(rows), 0xFF if rpc else 0xFD)
        else:
            out += done(more | (DONE_COUNT if count >= 0 else 0), max(count, 0), 0xFF if rpc else 0xFD)
    if rpc:
        return out + b'\x79' + struct.pack('<i', 0) + done(0, 0, 0xFE)
    return out or done(0)


# ---------------------------------------------------------------- request decoding
class Reader:
    def __init__(self, data, pos=0):
        self.d, self.p = data, pos

    def take(self, n):
        v = self.d[self.p:self.p + n]
        self.p += n
        return v

    def unpack(self, fmt):
        v = struct.unpack_from('<' + fmt, self.d, self.p)
        self.p += struct.calcsize('<' + fmt)
        return v[0] if len(v) == 1 else v

    def plp(self):
        total = self.unpack('Q')
        if total == 0xFFFFFFFFFFFFFFFF:
            return None
        data = b''
        while True:
            n = self.unpack('I')
            if n == 0:
                return data
            data += self.take(n)

    def typed(self):
        t = self.unpack('B')
        fixed = {0x30: 'B', 0x34: 'h', 0x38: 'i', 0x7F: 'q', 0x3E: 'd', 0x3B: 'f', 0x32: '?'}
        if t in fixed:
            return self.unpack(fixed[t])
        if t == 0x1F:
            return None
        if t in (0x26, 0x68, 0x6D, 0x6F, 0x24):                     # INTN BITN FLTN DATETIMN GUID
            self.unpack('B')
            n = self.unpack('B')
            raw = self.take(n)
            if n == 0:
                return None
            if t == 0x26:
                return int.from_bytes(raw, 'little', signed=True)
            if t == 0x68:
                return raw != b'\0'
            if t == 0x6D:
                return struct.unpack('<d' if n == 8 else '<f', raw)[0]
            if t == 0x6F:
                if n == 4:
                    days, minutes = struct.unpack('<HH', raw)
                    return datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, minutes=minutes)
                days, ticks = struct.unpack('<iI', raw)
                return datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
            return raw.hex()
        if t in (0x6C, 0x6A):                                       # NUMERICN DECIMALN
            _, _, scale = self.unpack('BBB')
            n = self.unpack('B')
            if n == 0:
                return None
            raw = self.take(n)
            value = decimal.Decimal(int.from_bytes(raw[1:], 'little')).scaleb(-scale)
            return value if raw[0] else -value
        if t in (0xE7, 0xEF, 0xA7, 0xAF, 0xA5, 0xAD):               # strings and binary
            maxlen = self.unpack('H')
            if t in (0xE7, 0xEF, 0xA7, 0xAF):
                self.take(5)
            if maxlen == 0xFFFF:
                raw = self.plp()
            else:
                n = self.unpack('H')
                raw = None if n == 0xFFFF else self.take(n)
            if raw is None or t in (0xA5, 0xAD):
                return raw
            return raw.decode('utf-16-le' if t in (0xE7, 0xEF) else 'cp1250')
        raise SqlError('Unsupported parameter type 0x%02X.' % t)


def parse_rpc(data):
    r = Reader(data, struct.unpack_from('<I', data, 0)[0])
    n = r.unpack('H')
    proc = r.unpack('H') if n == 0xFFFF else r.take(2 * n).decode('utf-16-le')
    r.unpack('H')
    params = []
    while r.p < len(data):
        name = r.take(2 * r.unpack('B')).decode('utf-16-le')
        r.unpack('B')
        params.append((name, r.typed()))
    if proc not in (10, 'sp_executesql'):
        raise SqlError('Only sp_executesql is supported.')
    return params[0][1], {k.lstrip('@'): v for k, v in params[2:]}


# ---------------------------------------------------------------- connection handling
class Handler(socketserver.BaseRequestHandler):
    def recv_exact(self, n):
        buf = b''
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                return None
            buf += chunk
        return buf

    def read_message(self):
        data = b''
        while True:
            hdr = self.recv_exact(8)
            if hdr is None:
                return None, None
            typ, status, length = struct.unpack('>BBH', hdr[:4])
            body = self.recv_exact(length - 8)
            if body is None:
                return None, None
            data += body
            if status & 0x01:
                return typ, data

    def send(self, payload, typ=0x04):
        chunks = [payload[i:i + PACKET - 8] for i in range(0, len(payload), PACKET - 8)] or [b'']
        for n, part in enumerate(chunks):
            last = n + 1 == len(chunks)
            self.request.sendall(struct.pack('>BBHHBB', typ, 1 if last else 0, len(part) + 8, 0, (n + 1) & 0xFF, 0) + part)

    def prelogin(self):
        opts = [(0, bytes([15, 0, 0x07, 0xD0, 0, 0])), (1, b'\x02'), (2, b'\x00'),
                (3, struct.pack('>I', threading.get_ident() & 0xFFFFFFFF)), (4, b'\x00')]
        head, body, off = b'', b'', 5 * len(opts) + 1
        for code, value in opts:
            head += struct.pack('>BHH', code, off + len(body), len(value))
            body += value
        self.send(head + b'\xFF' + body)

    def login(self, d):
        def field(at):
            off, n = struct.unpack_from('<HH', d, at)
            return d[off:off + 2 * n]
        user = field(40).decode('utf-16-le')
        password = bytes((((b ^ 0xA5) & 0x0F) << 4) | ((b ^ 0xA5) >> 4) for b in field(44)).decode('utf-16-le')
        database = field(68).decode('utf-16-le') or 'erp'
        cfg = self.server.cfg
        if user != cfg.user or password != cfg.password:
            self.send(error(18456, "Login failed for user '%s'." % user, 14) + done(DONE_ERROR))
            return False
        ack = bytes([1]) + struct.pack('>I', 0x74000004) + b_varchar('Microsoft SQL Server') + bytes([15, 0, 7, 0xD0])
        self.send(token(0xE3, bytes([1]) + b_varchar(database) + b_varchar('master'))
                  + token(0xE3, bytes([7, len(COLLATION)]) + COLLATION + b'\x00')
                  + token(0xE3, bytes([4]) + b_varchar(str(PACKET)) + b_varchar(str(PACKET)))
                  + token(0xAD, ack) + done(0))
        return True

    def handle(self):
        db = self.server.db
        while True:
            typ, data = self.read_message()
            if typ is None:
                return
            if typ == 0x12:
                self.prelogin()
            elif typ == 0x10:
                if not self.login(data):
                    return
            elif typ == 0x06:
                self.send(done(0x20))
            elif typ in (0x01, 0x03):
                rpc = typ == 0x03
                try:
                    with db.lock:
                        if rpc:
                            sql, params = parse_rpc(data)
                        else:
                            sql, params = data[struct.unpack_from('<I', data, 0)[0]:].decode('utf-16-le'), {}
                        self.send(encode_results(execute(db, sql, params), rpc))
                except (SqlError, sqlite3.Error, ValueError, KeyError) as ex:
                    self.send(error(50000, str(ex)) + done(DONE_ERROR, 0, 0xFE if rpc else 0xFD))


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def main():
    ap = argparse.ArgumentParser(description='Stand-in for the ERP\'s Microsoft SQL Server (TDS on SQLite).')
    ap.add_argument('--port', type=int, default=14330)
    ap.add_argument('--db', default=os.path.join(os.path.dirname(os.path.abspath(__file__)), 'data', 'erp.sqlite'))
    ap.add_argument('--user', default='sa')
    ap.add_argument('--password', default='heslo')
    cfg = ap.parse_args()
    server = Server(('127.0.0.1', cfg.port), Handler)
    server.cfg, server.db = cfg, Database(cfg.db)
    print('tds_server listening on 127.0.0.1:%d, database %s' % (cfg.port, cfg.db), flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
