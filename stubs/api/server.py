#!/usr/bin/env python3
"""Stand-in for the e-invoice web service that SignInvoice talks to (src/Service/RestApiService.cs).

Serves every endpoint RestApiService calls, under /api/, from the seed data in a JSON file, and keeps
what it receives (key stores, uploaded signed invoices, posted statuses) in a state folder.
Standard library only.

    python3 stubs/api/server.py --port 8765 --seed stubs/api/seed.json --state /tmp/signinvoice-api
"""
import argparse
import copy
import io
import json
import os
import re
import tempfile
import threading
import zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.etree import ElementTree

# RestResultCode values (src/Common/AppConstants.cs)
NO_ERROR, SESSION_ENDED, LOGIN_FAILED, INVOICE_NOT_FOUND = 1, 4, 2001, 5003


class Service:
    """The service's data: the seed, with what was received since laid over it."""

    def __init__(self, seed_file, state_dir):
        self.state_dir = state_dir
        os.makedirs(state_dir, exist_ok=True)
        with open(seed_file, encoding='utf-8') as f:
            self.data = json.load(f)
        saved = os.path.join(state_dir, 'state.json')
        if os.path.exists(saved):
            with open(saved, encoding='utf-8') as f:
                self.data.update(json.load(f))
        self.lock = threading.Lock()

    def save(self):
        state = {k: self.data[k] for k in ('keystores', 'invoices')}
        with open(os.path.join(self.state_dir, 'state.json'), 'w', encoding='utf-8') as f:
            json.dump(state, f, ensure_ascii=False, indent=1)

    def find(self, kind, **match):
        return next((x for x in self.data[kind] if all(x.get(k) == v for k, v in match.items())), None)

    def account(self, token):
        account = self.find('accounts', token=token)
        if account is None:
            return None
        company = copy.deepcopy(self.find('companies', id=account['companyId']))
        return {'token': token, 'company': company}

    def release_invoice(self, invoice):
        return {'invoiceId': invoice['id'], 'invoiceNo': invoice['no'], 'verificationCode': invoice.get('verificationCode'),
                'dateRelease': invoice.get('dateRelease', ''), 'printed': False, 'signed': invoice.get('signed', False)}

    def invoice_xml(self, invoice):
        root = ElementTree.Element('invoice')
        data = ElementTree.SubElement(root, 'invoiceData', id='data')
        for tag, value in (('invoiceAppRecordId', invoice['id']), ('invoiceNumber', invoice['no']),
                           ('buyerLegalName', invoice['customerName']), ('totalAmountWithVAT', invoice['total'])):
            ElementTree.SubElement(data, tag).text = str(value)
        items = ElementTree.SubElement(data, 'items')
        for line, item in enumerate(invoice.get('items', []), 1):
            node = ElementTree.SubElement(items, 'item')
            for tag, value in (('lineNumber', line), ('itemName', item['productName']),
                               ('quantity', item['quantity']), ('unitPrice', item['price'])):
                ElementTree.SubElement(node, tag).text = str(value)
        return b'<?xml version="1.0" encoding="utf-8"?>\n' + ElementTree.tostring(root, encoding='utf-8')


def invoice_pdf(invoice):
    """A one-page PDF with the invoice's number, customer and total."""
    lines = ['HOA DON GIA TRI GIA TANG', 'So: %s' % invoice['no'], 'Khach hang: %s' % invoice['customerName'],
             'Tong cong: %s VND' % invoice['total']]
    escape = lambda s: s.replace('\\', '\\\\').replace('(', '\\(').replace(')', '\\)')
    text = 'BT /F1 14 Tf 60 760 Td 22 TL ' + ' '.join('(%s) Tj T*' % escape(l) for l in lines) + ' ET'
    objects = ['<< /Type /Catalog /Pages 2 0 R >>',
               '<< /Type /Pages /Kids [3 0 R] /Count 1 >>',
               '<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>',
               '<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>',
               '<< /Length %d >>\nstream\n%s\nendstream' % (len(text.encode('latin-1')), text)]
    out, offsets = bytearray(b'%PDF-1.4\n'), []
    for number, body in enumerate(objects, 1):
        offsets.append(len(out))
        out += ('%d 0 obj\n%s\nendobj\n' % (number, body)).encode('latin-1')
    xref = len(out)
    out += ('xref\n0 %d\n0000000000 65535 f \n' % (len(objects) + 1)).encode()
    out += b''.join(b'%010d 00000 n \n' % o for o in offsets)
    out += ('trailer\n<< /Size %d /Root 1 0 R >>\nstartxref\n%d\n%%%%EOF\n' % (len(objects) + 1, xref)).encode()
    return bytes(out)


def multipart_file(content_type, body):
    """The content of the first part of a multipart/form-data body."""
    boundary = re.search(r'boundary="?([^";]+)"?', content_type).group(1).encode()
    part = body.split(b'--' + boundary)[1]
    return part.split(b'\r\n\r\n', 1)[1][:-2]


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'
    service = None

    def log_message(self, format, *args):
        pass

    def send(self, status, body=b'', content_type='application/json; charset=utf-8'):
        self.send_response(status)
        if status != 204:
            self.send_header('Content-Type', content_type)
            self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def answer(self, code, data=None, message=None):
        self.send(200, json.dumps({'code': code, 'message': message, 'data': data}, ensure_ascii=False).encode('utf-8'))

    def body(self):
        if self.headers.get('Transfer-Encoding', '').lower() != 'chunked':
            return self.rfile.read(int(self.headers.get('Content-Length', 0)))
        # The client sends JSON bodies of unknown length in chunks.
        body = b''
        while True:
            size = int(self.rfile.readline().split(b';')[0], 16)
            body += self.rfile.read(size)
            self.rfile.readline()
            if size == 0:
                return body

    def route(self, method):
        path = self.path.split('?')[0]
        if not path.startswith('/api/'):
            return self.send(404)
        path = path[len('/api/'):]
        routes = [('GET', r'session/account-info/(.+)', self.account_info, False),
                  ('POST', r'session/login', self.login, False),
                  ('GET', r'keystores/company/(\d+)', self.keystores, True),
                  ('POST', r'keystores', self.update_keystore, True),
                  ('GET', r'release/(\d+)', self.release, True),
                  ('GET', r'invoices/invoice-Of-client/(\d+)', self.client_invoice, True),
                  ('GET', r'invoices/download-xml/(\d+)', self.download_xml, True),
                  ('GET', r'invoices/print-view/(\d+)', self.print_view, True),
                  ('POST', r'release/upload-release-invoices/(\d+)', lambda i: self.upload('release', i), True),
                  ('POST', r'release/client-release-invoices/(\d+)', lambda i: self.upload('client', i), True),
                  ('POST', r'release/update-status/(\d+)', self.update_status, True)]
        for verb, pattern, action, needs_token in routes:
            match = re.fullmatch(pattern, path)
            if verb != method or not match:
                continue
            with self.service.lock:
                if needs_token and self.service.account(self.headers.get('X-Authorization-Token')) is None:
                    # Files are read without looking at a body, so a refused file is a 403.
                    if 'invoices/download-xml' in pattern or 'invoices/print-view' in pattern:
                        return self.send(403)
                    return self.answer(SESSION_ENDED, message='Session ended')
                return action(*match.groups())
        self.send(404)

    def do_GET(self):
        self.route('GET')

    def do_POST(self):
        self.route('POST')

    def account_info(self, token):
        account = self.service.account(token)
        if account is None:
            return self.answer(SESSION_ENDED, message='Session ended')
        self.answer(NO_ERROR, account)

    def login(self):
        login = json.loads(self.body())
        user = self.service.find('users', userId=login.get('userId'), password=login.get('password'))
        if user is None:
            return self.answer(LOGIN_FAILED, message='Login failed')
        self.answer(NO_ERROR, self.service.account(user['token']))

    def keystores(self, company_id):
        self.answer(NO_ERROR, [k for k in self.service.data['keystores'] if k['companyId'] == int(company_id)])

    def update_keystore(self):
        keystore = json.loads(self.body())
        data = self.service.data
        data['keystores'] = [k for k in data['keystores'] if k['companyId'] != keystore['companyId']] + [keystore]
        self.service.save()
        self.answer(NO_ERROR, {})

    def release(self, release_id):
        release = self.service.find('releases', id=int(release_id))
        if release is None:
            return self.answer(INVOICE_NOT_FOUND, message='Release not found')
        self.answer(NO_ERROR, [self.service.release_invoice(self.service.find('invoices', id=i)) for i in release['invoices']])

    def client_invoice(self, invoice_id):
        invoice = self.service.find('invoices', id=int(invoice_id))
        if invoice is None or 'clientSign' not in invoice:
            return self.answer(INVOICE_NOT_FOUND, message='Invoice not found')
        self.answer(NO_ERROR, {'invoiceId': invoice['id'], 'invoiceNo': invoice['no'], 'clientSign': invoice['clientSign']})

    def download_xml(self, invoice_id):
        invoice = self.service.find('invoices', id=int(invoice_id))
        if invoice is None:
            return self.send(404)
        self.send(200, self.service.invoice_xml(invoice), 'application/xml')

    def print_view(self, invoice_id):
        invoice = self.service.find('invoices', id=int(invoice_id))
        if invoice is None:
            return self.send(404)
        self.send(200, invoice_pdf(invoice), 'application/pdf')

    def upload(self, kind, upload_id):
        name, chunk, chunks = self.headers['name'], int(self.headers['chunk']), int(self.headers['chunks'])
        parts = os.path.join(self.service.state_dir, 'parts', kind, upload_id)
        os.makedirs(parts, exist_ok=True)
        with open(os.path.join(parts, str(chunk)), 'wb') as f:
            f.write(multipart_file(self.headers['Content-Type'], self.body()))
        if len(os.listdir(parts)) == chunks:
            archive = b''
            for index in range(chunks):
                with open(os.path.join(parts, str(index)), 'rb') as f:
                    archive += f.read()
                os.remove(os.path.join(parts, str(index)))
            target = os.path.join(self.service.state_dir, 'uploads', kind, upload_id)
            os.makedirs(target, exist_ok=True)
            with open(os.path.join(target, os.path.basename(name)), 'wb') as f:
                f.write(archive)
            zipfile.ZipFile(io.BytesIO(archive)).extractall(target)
        self.send(204)

    def update_status(self, release_id):
        status = json.loads(self.body())
        release_id = int(release_id)
        client = status.get('isClientSign', False)
        if client:
            allowed = [release_id]
        else:
            release = self.service.find('releases', id=release_id)
            allowed = release['invoices'] if release else []
        posted = status.get('invoicesRelease') or []
        if not posted or any(i['invoiceId'] not in allowed for i in posted):
            return self.answer(INVOICE_NOT_FOUND, message='Invoice not in release')
        for item in posted:
            invoice = self.service.find('invoices', id=item['invoiceId'])
            invoice['clientSign' if client else 'signed'] = item.get('signed', False)
            invoice['verificationCode'] = item.get('verificationCode')
            invoice['dateRelease'] = item.get('dateRelease')
        folder = os.path.join(self.service.state_dir, 'status')
        os.makedirs(folder, exist_ok=True)
        with open(os.path.join(folder, '%s-%d.json' % ('client' if client else 'release', release_id)), 'w', encoding='utf-8') as f:
            json.dump(status, f, ensure_ascii=False, indent=1)
        self.service.save()
        self.answer(NO_ERROR, {})


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--port', type=int, default=8765)
    parser.add_argument('--seed', default=os.path.join(here, 'seed.json'))
    parser.add_argument('--state', default=os.path.join(tempfile.gettempdir(), 'signinvoice-api'))
    args = parser.parse_args()
    Handler.service = Service(args.seed, args.state)
    server = ThreadingHTTPServer(('127.0.0.1', args.port), Handler)
    print('e-invoice service stand-in on http://localhost:%d/api/ (state in %s)' % (args.port, args.state), flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
