#!/usr/bin/env python3
"""Stand-in for vCenter's SOAP endpoint, which commands other machines and is not rebuilt here.

Serves https://localhost:PORT/sdk from an inventory file and answers the five calls this project
makes: RetrieveServiceContent, Login, Logout, RetrieveProperties and UpdateConfig. UpdateConfig
writes the inventory file back, so its effect can be read there.

Usage: vcenter.py PORT INVENTORY CERTIFICATE KEY
"""
import http.server
import secrets
import ssl
import sys
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape, quoteattr

port, inventory, certificate, key = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
NS = {'soap': 'http://schemas.xmlsoap.org/soap/envelope/', 'v': 'urn:vim25'}
sessions = set()


class Fault(Exception):
    pass


def reference(tag, kind, value, extra=''):
    return '<%s%s type=%s>%s</%s>' % (tag, extra, quoteattr(kind), escape(value), tag)


def properties(objects, obj):
    props = '<propSet><name>name</name><val xsi:type="xsd:string">%s</val></propSet>' % escape(obj.get('name'))
    if obj.get('parent'):
        parent = reference('val', objects[obj.get('parent')].tag, obj.get('parent'), ' xsi:type="ManagedObjectReference"')
        props += '<propSet><name>parent</name>%s</propSet>' % parent
    return '<returnval>%s%s</returnval>' % (reference('obj', obj.tag, obj.get('id')), props)


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def do_POST(self):
        request = ET.fromstring(self.rfile.read(int(self.headers['Content-Length'])))
        call = request.find('soap:Body', NS)[0]
        operation = call.tag.split('}')[1]
        session = self.headers.get('Cookie', '').partition('vcenter_session=')[2].split(';')[0]
        tree = ET.parse(inventory)
        root = tree.getroot()
        objects = {obj.get('id'): obj for obj in root}
        cookie = None
        try:
            if operation == 'RetrieveServiceContent':
                folder = next(obj for obj in root if not obj.get('parent'))
                result = '<returnval>%s%s%s</returnval>' % (
                    reference('rootFolder', folder.tag, folder.get('id')),
                    reference('propertyCollector', 'PropertyCollector', 'propertyCollector'),
                    reference('sessionManager', 'SessionManager', 'SessionManager'))
            elif operation == 'Login':
                if (call.findtext('v:userName', None, NS), call.findtext('v:password', None, NS)) != (root.get('user'), root.get('password')):
                    raise Fault('Cannot complete login due to an incorrect user name or password.')
                session = secrets.token_hex(16)
                sessions.add(session)
                cookie = 'vcenter_session=%s; Path=/' % session
                result = ''
            elif session not in sessions:
                raise Fault('The session is not authenticated.')
            elif operation == 'Logout':
                sessions.discard(session)
                result = ''
            elif operation == 'RetrieveProperties':
                kind = call.findtext('v:specSet/v:propSet/v:type', None, NS)
                result = ''.join(properties(objects, obj) for obj in root if obj.tag == kind)
            elif operation == 'UpdateConfig':
                pool = objects.get(call.findtext('v:_this', None, NS))
                if pool is None or pool.tag != 'ResourcePool':
                    raise Fault('The object has already been deleted or has not been completely created.')
                pool.set('name', call.findtext('v:name', None, NS))
                for part in ('cpuAllocation', 'memoryAllocation'):
                    sent, kept = call.find('v:config/v:' + part, NS), pool.find(part)
                    kept.set('level', sent.findtext('v:shares/v:level', None, NS))
                    kept.set('shares', sent.findtext('v:shares/v:shares', None, NS))
                    kept.set('expandableReservation', sent.findtext('v:expandableReservation', None, NS))
                tree.write(inventory, encoding='unicode')
                result = ''
            else:
                raise Fault('Unknown call ' + operation)
            self.reply(200, '<%sResponse xmlns="urn:vim25">%s</%sResponse>' % (operation, result, operation), cookie)
        except Fault as fault:
            self.reply(500, '<soap:Fault><faultcode>soap:Server</faultcode><faultstring>%s</faultstring></soap:Fault>' % escape(str(fault)))

    def reply(self, status, body, cookie=None):
        data = ('<?xml version="1.0" encoding="UTF-8"?><soap:Envelope xmlns:soap="%s" xmlns:xsd="http://www.w3.org/2001/XMLSchema" '
                'xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance"><soap:Body>%s</soap:Body></soap:Envelope>' % (NS['soap'], body)).encode()
        self.send_response(status)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        if cookie:
            self.send_header('Set-Cookie', cookie)
        self.end_headers()
        self.wfile.write(data)


server = http.server.ThreadingHTTPServer(('localhost', port), Handler)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(certificate, key)
server.socket = context.wrap_socket(server.socket, server_side=True)
server.serve_forever()
