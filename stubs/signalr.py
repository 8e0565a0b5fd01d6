"""The SignalR 2 hub "TopicsHub" of the Topics stand-in (services.py), under /signalr on its port.

A stand-in, not ASP.NET SignalR: it serves what the Microsoft.AspNet.SignalR.Client HubConnection of
TopicsAPIProxy.CreateHubConnection uses: negotiate, connect (Server-Sent Events or long polling; negotiate
says no to WebSockets), start, send, poll and abort. The connection's query value "id" names the
project; the Topics REST calls tell the hub of each change, and it sends that event to the
connections of that project only. A client's invoke of startedTyping / stoppedTyping is relayed as
that event to the project's other connections. Every request needs a bearer token the stand-ins issued.
"""
import json
import queue
import threading
import uuid

HUB = 'TopicsHub'
RELAYED = ('startedTyping', 'stoppedTyping')
KEEP_ALIVE = 20.0


class Connection:
    def __init__(self, project):
        self.project = project
        self.messages = queue.Queue()
        self.cursor = 0

    def envelope(self, messages, **fields):
        self.cursor += 1
        return dict(fields, C='c-%d' % self.cursor, M=messages)


class Hub:
    def __init__(self):
        self.connections = {}
        self.lock = threading.Lock()

    def route_table(self):
        return [(method, '/signalr/' + name, lambda service, req, action=action: action(self, req)) for method, name, action in (
            ('GET', 'negotiate', Hub.negotiate), ('GET', 'connect', Hub.connect), ('GET', 'start', Hub.start),
            ('POST', 'send', Hub.send), ('POST', 'poll', Hub.poll), ('POST', 'abort', Hub.abort))]

    def send_to_project(self, project, event, item, sender=None):
        with self.lock:
            targets = [c for c in self.connections.values() if c.project == project and c is not sender]
        for connection in targets:
            connection.messages.put({'H': HUB, 'M': event, 'A': item})

    def connection(self, req):
        with self.lock:
            return self.connections.get(req.query.get('connectionToken'))

    def negotiate(self, req):
        hubs = json.loads(req.query.get('connectionData') or '[]')
        if not any(h.get('Name', '').lower() == HUB.lower() for h in hubs):
            return 400, {'Message': 'Unknown hub'}
        token = uuid.uuid4().hex
        with self.lock:
            self.connections[token] = Connection(req.query.get('id'))
        return 200, {'Url': '/signalr', 'ConnectionToken': token, 'ConnectionId': token,
                     'KeepAliveTimeout': KEEP_ALIVE, 'DisconnectTimeout': 30.0, 'ConnectionTimeout': 110.0,
                     'TryWebSockets': False, 'ProtocolVersion': req.query.get('clientProtocol', '1.5'),
                     'TransportConnectTimeout': 5.0, 'LongPollDelay': 0.0}

    def connect(self, req):
        connection = self.connection(req)
        if connection is None:
            return 403, {'Message': 'Unknown connection'}
        init = connection.envelope([], S=1)
        if req.query.get('transport') == 'longPolling':
            return 200, init
        if req.query.get('transport') != 'serverSentEvents':
            return 400, {'Message': 'Transport not served'}
        req.send_response(200)
        req.send_header('Content-Type', 'text/event-stream')
        req.send_header('Cache-Control', 'no-cache')
        req.send_header('Transfer-Encoding', 'chunked')
        req.end_headers()
        req.close_connection = True
        try:
            write_event(req, 'initialized')
            write_event(req, json.dumps(init))
            while True:
                try:
                    message = connection.messages.get(timeout=KEEP_ALIVE / 3)
                except queue.Empty:
                    write_event(req, '{}')
                    continue
                if message is None:
                    break
                write_event(req, json.dumps(connection.envelope([message])))
            req.wfile.write(b'0\r\n\r\n')
        except OSError:
            self.drop(req.query.get('connectionToken'))
        return None

    def start(self, req):
        return (200, {'Response': 'started'}) if self.connection(req) else (403, {'Message': 'Unknown connection'})

    def poll(self, req):
        connection = self.connection(req)
        if connection is None:
            return 403, {'Message': 'Unknown connection'}
        messages = []
        try:
            messages.append(connection.messages.get(timeout=KEEP_ALIVE / 2))
            while not connection.messages.empty():
                messages.append(connection.messages.get_nowait())
        except queue.Empty:
            pass
        return 200, connection.envelope([m for m in messages if m is not None])

    def send(self, req):
        connection = self.connection(req)
        if connection is None:
            return 403, {'Message': 'Unknown connection'}
        invocation = json.loads(req.form().get('data', '{}'))
        method = next((m for m in RELAYED if m.lower() == str(invocation.get('M', '')).lower()), None)
        if method is None:
            return 200, {'I': invocation.get('I'), 'E': "'%s' method could not be resolved." % invocation.get('M')}
        self.send_to_project(connection.project, method, invocation.get('A', []), sender=connection)
        return 200, {'I': invocation.get('I')}

    def abort(self, req):
        self.drop(req.query.get('connectionToken'))
        return 200, None

    def drop(self, token):
        with self.lock:
            connection = self.connections.pop(token, None)
        if connection is not None:
            connection.messages.put(None)


def write_event(req, data):
    chunk = ('data: %s\n\n' % data).encode()
    req.wfile.write(b'%x\r\n%s\r\n' % (len(chunk), chunk))
    req.wfile.flush()
