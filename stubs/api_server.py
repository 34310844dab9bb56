#!/usr/bin/env python3
"""Stand-in for the access point provider's HTTP API ("pošťák"); not the provider's service.

Answers what efaCoreAPI calls (Python standard library only, state in memory):
  POST /auth/token                                  client_credentials -> bearer token
  POST /document/send                               store a UBL document for its receiver
  GET  /document/receive?limit=&status=&pageToken=  list documents addressed to the caller
  GET  /document/receive/{id}                       one document, payload in Base64
  POST /document/receive/{id}/acknowledge           RECEIVED -> ACKNOWLEDGED (again: 409)
Every call but the token needs "Authorization: Bearer <token>" and "X-Peppol-Participant-Id".
At start each UBL file of --inbox becomes a RECEIVED document for its buyer's EndpointID.

  api_server.py --port 8089 --client-id demo --client-secret demo-secret --inbox stubs/inbox
"""
import argparse
import base64
import datetime
import glob
import hashlib
import json
import os
import secrets
import threading
import time
import uuid
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlparse

CAC = '{urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2}'
CBC = '{urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2}'
UBL = ('urn:oasis:names:specification:ubl:schema:xsd:Invoice-2', 'urn:oasis:names:specification:ubl:schema:xsd:CreditNote-2')
TOKEN_SECONDS = 900


def now():
    return datetime.datetime.now(datetime.timezone.utc).strftime('%Y-%m-%dT%H:%M:%SZ')


class ApiError(Exception):
    def __init__(self, status, code, message, category='CLIENT', retryable=False):
        super().__init__(message)
        self.status, self.code, self.category, self.retryable = status, code, category, retryable


def ubl_root(xml_bytes):
    """Root element of a UBL Invoice or CreditNote, else None."""
    try:
        root = ET.fromstring(xml_bytes)
    except ET.ParseError:
        return None
    return root if root.tag in ('{%s}Invoice' % UBL[0], '{%s}CreditNote' % UBL[1]) else None


def endpoint(root, party):
    ep = root.find('%s%s/%sParty/%sEndpointID' % (CAC, party, CAC, CBC))
    if ep is None or not (ep.text or '').strip():
        return ''
    scheme = ep.get('schemeID', '').strip()
    return (scheme + ':' if scheme else '') + ep.text.strip()


class State:
    def __init__(self, client_id, client_secret):
        self.client_id, self.client_secret = client_id, client_secret
        self.tokens = {}
        self.docs = {}          # providerDocumentId -> document
        self.idempotency = {}   # (sender, key) -> first answer
        self.lock = threading.Lock()

    def store(self, provider_id, payload, metadata):
        self.docs[provider_id] = {'providerDocumentId': provider_id, 'status': 'RECEIVED', 'receivedAt': now(),
                                  'metadata': metadata, 'payload': payload}

    def load_inbox(self, folder):
        for path in sorted(glob.glob(os.path.join(folder, '*.xml'))):
            with open(path, 'rb') as f:
                payload = f.read()
            root = ubl_root(payload)
            if root is None:
                continue
            uuid_el = root.find(CBC + 'UUID')
            self.store('in-' + hashlib.sha256(payload).hexdigest()[:20], payload, {
                'documentId': uuid_el.text.strip() if uuid_el is not None else os.path.splitext(os.path.basename(path))[0],
                'senderParticipantId': endpoint(root, 'AccountingSupplierParty'),
                'receiverParticipantId': endpoint(root, 'AccountingCustomerParty'),
                'creationDateTime': now()})

    def token(self, body):
        if (body.get('grant_type') != 'client_credentials' or body.get('client_id') != self.client_id
                or body.get('client_secret') != self.client_secret):
            raise ApiError(401, 'invalid_client', 'Neplatné prihlasovacie údaje klienta.', 'AUTH')
        token = secrets.token_hex(24)
        self.tokens[token] = time.time() + TOKEN_SECONDS
        return {'access_token': token, 'token_type': 'Bearer', 'expires_in': TOKEN_SECONDS}

    def send(self, participant, key, body):
        if key and (participant, key) in self.idempotency:
            return self.idempotency[(participant, key)]
        meta, payload = body.get('metadata') or {}, body.get('payload')
        if not isinstance(payload, str) or not meta.get('receiverParticipantId'):
            raise ApiError(400, 'invalid_request', 'Chýba payload alebo receiverParticipantId.')
        raw = base64.b64decode(payload) if 'base64' in (body.get('payloadEncoding') or '').lower() else payload.encode('utf-8')
        if body.get('checksum') != hashlib.sha256(raw).hexdigest():
            raise ApiError(422, 'checksum_mismatch', 'Kontrolný súčet nezodpovedá payloadu.')
        answer = {'providerDocumentId': 'doc-' + uuid.uuid4().hex, 'timestamp': now(), 'receivedAt': now()}
        if ubl_root(raw) is None:
            answer['status'] = 'REJECTED'
        else:
            answer['status'] = 'DELIVERED'
            self.store(answer['providerDocumentId'], raw, {k: meta.get(k) for k in (
                'documentId', 'senderParticipantId', 'receiverParticipantId', 'creationDateTime')})
        if key:
            self.idempotency[(participant, key)] = answer
        return answer

    def own(self, participant, provider_id):
        doc = self.docs.get(provider_id)
        if doc is None or doc['metadata'].get('receiverParticipantId') != participant:
            raise ApiError(404, 'not_found', 'Dokument %s neexistuje.' % provider_id)
        return doc

    def receive_list(self, participant, query):
        limit = max(1, int((query.get('limit') or ['50'])[0]))
        status = (query.get('status') or [None])[0]
        start = int((query.get('pageToken') or ['0'])[0])
        mine = [d for d in self.docs.values() if d['metadata'].get('receiverParticipantId') == participant
                and (status is None or d['status'] == status)]
        page = mine[start:start + limit]
        return {'documents': [{k: d[k] for k in ('providerDocumentId', 'status', 'receivedAt', 'metadata')} for d in page],
                'nextPageToken': str(start + limit) if start + limit < len(mine) else None}

    def receive_one(self, participant, provider_id):
        doc = self.own(participant, provider_id)
        answer = {k: doc[k] for k in ('providerDocumentId', 'status', 'receivedAt', 'metadata')}
        answer.update(payloadFormat='XML', payloadEncoding='base64', payload=base64.b64encode(doc['payload']).decode())
        return answer

    def acknowledge(self, participant, provider_id):
        doc = self.own(participant, provider_id)
        if doc['status'] == 'ACKNOWLEDGED':
            raise ApiError(409, 'already_acknowledged', 'Dokument %s už bol potvrdený.' % provider_id)
        doc['status'] = 'ACKNOWLEDGED'
        return {'providerDocumentId': provider_id, 'status': doc['status']}


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, fmt, *args):
        pass

    def reply(self, status, obj):
        data = json.dumps(obj).encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        self.dispatch('GET')

    def do_POST(self):
        self.dispatch('POST')

    def dispatch(self, method):
        state = self.server.state
        url = urlparse(self.path)
        parts = [unquote(p) for p in url.path.strip('/').split('/')]
        try:
            length = int(self.headers.get('Content-Length') or 0)
            try:
                body = json.loads(self.rfile.read(length) or b'{}') if length else {}
            except ValueError:
                raise ApiError(400, 'invalid_json', 'Telo požiadavky nie je JSON.')
            with state.lock:
                if method == 'POST' and parts == ['auth', 'token']:
                    return self.reply(200, state.token(body))
                auth = self.headers.get('Authorization') or ''
                if not auth.startswith('Bearer ') or state.tokens.get(auth[7:], 0) < time.time():
                    raise ApiError(401, 'unauthorized', 'Chýbajúci alebo neplatný token.', 'AUTH')
                participant = (self.headers.get('X-Peppol-Participant-Id') or '').strip()
                if not participant:
                    raise ApiError(400, 'missing_participant', 'Chýba hlavička X-Peppol-Participant-Id.')
                if method == 'POST' and parts == ['document', 'send']:
                    return self.reply(200, state.send(participant, self.headers.get('Idempotency-Key'), body))
                if method == 'GET' and parts == ['document', 'receive']:
                    return self.reply(200, state.receive_list(participant, parse_qs(url.query)))
                if method == 'GET' and len(parts) == 3 and parts[:2] == ['document', 'receive']:
                    return self.reply(200, state.receive_one(participant, parts[2]))
                if method == 'POST' and len(parts) == 4 and parts[:2] == ['document', 'receive'] and parts[3] == 'acknowledge':
                    return self.reply(200, state.acknowledge(participant, parts[2]))
                raise ApiError(404, 'not_found', 'Neznáma adresa %s %s.' % (method, url.path))
        except ApiError as ex:
            self.reply(ex.status, {'error': {'code': ex.code, 'message': str(ex), 'category': ex.category,
                                             'retryable': ex.retryable, 'correlation_id': str(uuid.uuid4())}})


def main():
    ap = argparse.ArgumentParser(description="Stand-in for the access point provider's API.")
    ap.add_argument('--port', type=int, default=8089)
    ap.add_argument('--client-id', default='demo')
    ap.add_argument('--client-secret', default='demo-secret')
    ap.add_argument('--inbox', default=None)
    cfg = ap.parse_args()
    server = ThreadingHTTPServer(('127.0.0.1', cfg.port), Handler)
    server.daemon_threads = True
    server.state = State(cfg.client_id, cfg.client_secret)
    if cfg.inbox:
        server.state.load_inbox(cfg.inbox)
    print('api_server listening on http://127.0.0.1:%d, %d documents in inbox' % (cfg.port, len(server.state.docs)), flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
