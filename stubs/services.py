#!/usr/bin/env python3
"""Stand-ins for the outside services that the AldaBex proxies call.

These are not the real services: each is a small working replacement, written from the proxies'
calls, that serves on this machine's loopback so that every public call of the library runs here.
Python 3's standard library only.

  Cyvovo ID      http://localhost:52741/   token endpoint (app setting ProductServicesUrl)
  Easy Access    http://localhost:52742/   (app setting QuadriForBrowserUrl)
  Map service    http://localhost:52743/   (app setting QuadriMapsUrl)
  Topics         http://localhost:52744/   REST, and the SignalR hub "TopicsHub" (signalr.py)
  Quadri server  http://localhost:52745/   and Quadri Cloud https://localhost:52746/ (quadri.py)

The sign-in endpoints are plain stand-ins: a password grant, or a clientSessionId / idToken that the
data file gives a user, gets a new bearer token; every other call needs a token that one of them
issued (the map service has no token endpoint of its own).
What the services have on record comes from the data file; what callers create is kept in memory.

Usage: python3 stubs/services.py [DATA_FILE]     (default: stubs/data.json)
"""
import email.parser
import email.policy
import json
import os
import re
import secrets
import ssl
import sys
import threading
import uuid
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

from signalr import Hub

HERE = os.path.dirname(os.path.abspath(__file__))
HOST = '127.0.0.1'
TOKENS = {}  # bearer token -> user, for every sign-in stand-in


class Handler(BaseHTTPRequestHandler):
    """Reads one request, finds the service's route for it and writes the answer."""
    protocol_version = 'HTTP/1.1'
    service = None

    def log_message(self, *args):
        pass

    def handle_request(self):
        url = urlsplit(self.path)
        self.query = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        self.body = self.read_body()
        self.user = TOKENS.get(self.bearer())
        for method, pattern, action in self.service.routes:
            match = pattern.match(url.path)
            if match and method == self.command:
                if self.user is None and not self.service.is_public(url.path):
                    return self.send(401, {'Message': 'Authorization has been denied for this request.'})
                answer = action(self.service, self, *match.groups())
                return None if answer is None else self.send(*answer)
        self.send(404, {'Message': 'No resource at ' + url.path})

    do_GET = do_POST = do_PUT = do_DELETE = handle_request

    def read_body(self):
        if 'chunked' in self.headers.get('Transfer-Encoding', ''):
            data = b''
            while True:
                size = int(self.rfile.readline().split(b';')[0], 16)
                if size == 0:
                    self.rfile.readline()
                    return data
                data += self.rfile.read(size)
                self.rfile.readline()
        return self.rfile.read(int(self.headers.get('Content-Length') or 0))

    def bearer(self):
        scheme, _, token = self.headers.get('Authorization', '').partition(' ')
        return token if scheme.lower() == 'bearer' else None

    def json(self):
        return json.loads(self.body.decode('utf-8-sig'))

    def form(self):
        return {k: v[0] for k, v in parse_qs(self.body.decode(), keep_blank_values=True).items()}

    def image_part(self):
        """The bytes of the multipart part named "image", or None."""
        head = b'Content-Type: ' + self.headers.get('Content-Type', '').encode() + b'\r\n\r\n'
        message = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(head + self.body)
        if message.is_multipart():
            for part in message.iter_parts():
                if part.get_param('name', header='content-disposition') == 'image':
                    return part.get_payload(decode=True)
        return None

    def send(self, status, answer=None, content_type='application/json; charset=utf-8'):
        body = answer if isinstance(answer, bytes) else b'' if answer is None else json.dumps(answer).encode()
        self.send_response(status)
        if body:
            self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


class Store:
    """Objects kept in memory under a parent key, each given a new GUID Id when added."""

    def __init__(self):
        self.items = {}

    def list(self, parent):
        return list(self.items.get(parent, {}).values())

    def get(self, parent, item_id):
        return self.items.get(parent, {}).get(item_id)

    def add(self, parent, item, **fields):
        item.update(fields, Id=str(uuid.uuid4()))
        self.items.setdefault(parent, {})[item['Id']] = item
        return item

    def put(self, parent, item_id, item, **fields):
        if self.get(parent, item_id) is None:
            return None
        item.update(fields, Id=item_id)
        self.items[parent][item_id] = item
        return item

    def delete(self, parent, item_id):
        return self.items.get(parent, {}).pop(item_id, None)


def found(item):
    return (200, item) if item is not None else (404, {'Message': 'Not found'})


class Service:
    """One stand-in service on its own port, with its routes."""
    public_paths = ()

    def __init__(self, data, port):
        self.data, self.port = data, port
        self.routes = [(method, re.compile(pattern + '$'), action) for method, pattern, action in self.route_table()]

    def route_table(self):
        return []

    def is_public(self, path):
        return path.startswith(self.public_paths)


class SignInService(Service):
    """A service with its own token endpoint, and the images its callers upload."""
    public_paths = ('/token', '/images/')

    def __init__(self, data, port):
        self.images = {}
        super().__init__(data, port)

    def route_table(self):
        return [('POST', '/token', SignInService.sign_in), ('GET', r'/images/(\w+)', SignInService.image)]

    def url(self, path):
        return 'http://localhost:%d/%s' % (self.port, path)

    def sign_in(self, req):
        """Password grant; a clientSessionId or idToken in the query must name the same user."""
        form = req.form()
        given = {key: req.query.get(name) for key, name in (('ClientSessionId', 'clientSessionId'), ('IdToken', 'idToken')) if req.query.get(name)}
        if form.get('username') or form.get('password'):
            given.update(LoginName=form.get('username'), Password=form.get('password'))
        users = [user for user in self.data['users'] if all(user.get(k) == v for k, v in given.items())]
        if form.get('grant_type') != 'password' or not given or len(users) != 1:
            return 400, {'error': 'invalid_grant'}
        token = secrets.token_hex(16)
        TOKENS[token] = users[0]
        return 200, {'access_token': token, 'token_type': 'bearer'}

    def store_image(self, req):
        image = req.image_part()
        if image is None:
            return None
        image_id = uuid.uuid4().hex
        self.images[image_id] = image
        return image_id

    def image(self, req, image_id):
        return found(self.images.get(image_id)) + ('image/jpeg',)


def profile(user):
    return {k: v for k, v in user.items() if k not in ('Password', 'ClientSessionId', 'IdToken')}


def parse_date(text):
    """A date in ISO 8601, the form the services read in a query and hold in the data file."""
    return datetime.fromisoformat(text.replace('Z', '')).replace(tzinfo=None)


def change_log(data, qms_project_id, start=None, end=None):
    """The Quadri project's transactions; only those within start and end when both are given."""
    transactions = data['quadri']['changeLog'].get(str(qms_project_id), [])
    if start and end:
        start, end = parse_date(start), parse_date(end)
        transactions = [t for t in transactions if start <= parse_date(t['DateTime']) <= end]
    return transactions


class CyvovoID(SignInService):
    """Cyvovo ID: the token endpoint only."""


class EasyAccess(SignInService):
    """Easy Access: storage information, presentations, thumbnails, timeline, projects, user."""

    def __init__(self, data, port):
        super().__init__(data, port)
        self.presentations = Store()

    def route_table(self):
        presentations, one = r'/api/projects/([^/]+)/presentations/?', r'/api/projects/([^/]+)/presentations/([^/]+)'
        return super().route_table() + [
            ('GET', '/api/presentations/storageinformation', lambda s, r: (200, s.data['storageInformation'])),
            ('GET', '/api/presentations/trimbimstorageinformation', lambda s, r: (200, s.data['trimbimStorageInformation'])),
            ('GET', presentations, lambda s, r, p: (200, s.presentations.list(p))),
            ('POST', presentations, lambda s, r, p: (201, s.presentations.add(p, r.json()))),
            ('GET', one, lambda s, r, p, i: found(s.presentations.get(p, i))),
            ('PUT', one, lambda s, r, p, i: found(s.presentations.put(p, i, r.json()))),
            ('DELETE', one, lambda s, r, p, i: (204,) if s.presentations.delete(p, i) else (404,)),
            ('POST', '/api/images/thumbnail', EasyAccess.thumbnail),
            ('GET', r'/projects/([^/]+)/timeline', EasyAccess.timeline),
            ('GET', '/vpsprojects', EasyAccess.vps_projects),
            ('GET', r'/projects/([^/]+)', lambda s, r, p: found(s.project(p))),
            ('GET', '/user', lambda s, r: (200, profile(r.user))),
            ('GET', r'/user/project/([^/]+)/access', EasyAccess.access),
        ]

    def project(self, project_id):
        return next((p for p in self.data['projects'] if p['Id'] == project_id), None)

    def thumbnail(self, req):
        image_id = self.store_image(req)
        return (400, 'No image part') if image_id is None else (200, self.url('images/' + image_id))

    def timeline(self, req, project_id):
        project = self.project(project_id)
        if project is None:
            return found(None)
        try:
            transactions = change_log(self.data, project['QmsProjectId'], req.query.get('startDate'), req.query.get('endDate'))
        except ValueError:
            return 400, {'Message': 'The dates are not in ISO 8601.'}
        return 200, [dict(t, TaskUpdatesCount=len(t['TaskUpdates']), FeatureUpdatesCount=len(t['FeatureUpdates'])) for t in transactions]

    def vps_projects(self, req):
        item = req.query.get('productItemId')
        return 200, [{'Id': p['Id'], 'Name': p['Name'], 'Type': p['Type']} for p in self.data['projects'] if p['ProductItemId'] == item]

    def access(self, req, project_id):
        project = self.project(project_id)
        return 200, project is not None and req.user['LoginName'] in project['Users']


class MapService(Service):
    """Map service: storage information and the maps of each project."""

    def route_table(self):
        return [
            ('GET', '/api/maps/storageinformation', lambda s, r: (200, s.data['mapStorageInformation'])),
            ('GET', r'/api/projects/([^/]+)/maps', lambda s, r, p: found(s.maps(p) or None)),
            ('GET', r'/api/projects/([^/]+)/maps/([^/]+)', lambda s, r, p, m: found(next((x for x in s.maps(p) if x['Id'] == m), None))),
        ]

    def maps(self, project_id):
        return [m for m in self.data['maps'] if m['ProjectId'] == project_id]


class Topics(SignInService):
    """Topics: topics, comments, viewpoints, project settings and images, kept in memory; every
    change is told to the hub (signalr.py) of that project."""

    def __init__(self, data, port):
        self.hub = Hub()
        super().__init__(data, port)
        self.topics, self.comments, self.viewpoints, self.settings = Store(), Store(), Store(), Store()

    def route_table(self):
        project, topic = r'/api/projects/([^/]+)', r'/api/projects/([^/]+)/topics/([^/]+)'
        comment = topic + r'/comments/([^/]+)'
        return super().route_table() + self.hub.route_table() + [
            ('GET', project + '/topics/?', lambda s, r, p: (200, s.topics.list(p))),
            ('POST', project + '/topics/?', Topics.post_topic),
            ('GET', topic, lambda s, r, p, t: found(s.topics.get(p, t))),
            ('PUT', topic, Topics.put_topic),
            ('DELETE', topic, Topics.delete_topic),
            ('GET', topic + '/comments/?', lambda s, r, p, t: found(s.comments.list(t) if s.topics.get(p, t) else None)),
            ('POST', topic + '/comments/?', Topics.post_comment),
            ('PUT', comment, lambda s, r, p, t, c: found(s.comments.put(t, c, r.json()))),
            ('DELETE', comment, Topics.delete_comment),
            ('GET', comment + '/viewpoints/?', lambda s, r, p, t, c: found(s.viewpoints.list(c) if s.comments.get(t, c) else None)),
            ('POST', comment + '/viewpoints/?', Topics.post_viewpoint),
            ('PUT', comment + r'/viewpoints/([^/]+)', lambda s, r, p, t, c, v: found(s.viewpoints.put(c, v, r.json()))),
            ('DELETE', comment + r'/viewpoints/([^/]+)', lambda s, r, p, t, c, v: (204,) if s.viewpoints.delete(c, v) else (404,)),
            ('GET', project + '/viewpoints', Topics.first_viewpoints),
            ('GET', project + '/topicprojectsettings', lambda s, r, p: found(next(iter(s.settings.list(p)), None))),
            ('POST', project + '/topicprojectsettings', Topics.post_settings),
            ('PUT', project + r'/topicprojectsettings/([^/]+)', lambda s, r, p, i: found(s.settings.put(p, i, r.json()))),
            ('POST', '/api/images', Topics.upload_image),
        ]

    def tell(self, project_id, event, item):
        if item is not None:
            self.hub.send_to_project(project_id, event, [item])
        return item

    def post_topic(self, req, project_id):
        return 201, self.tell(project_id, 'newTopic', self.topics.add(project_id, req.json(), ProjectId=project_id))

    def put_topic(self, req, project_id, topic_id):
        return found(self.tell(project_id, 'updatedTopic', self.topics.put(project_id, topic_id, req.json(), ProjectId=project_id)))

    def delete_topic(self, req, project_id, topic_id):
        return found(self.tell(project_id, 'deletedTopic', self.topics.delete(project_id, topic_id)))

    def post_comment(self, req, project_id, topic_id):
        if self.topics.get(project_id, topic_id) is None:
            return found(None)
        return 201, self.tell(project_id, 'newComment', self.comments.add(topic_id, req.json()))

    def delete_comment(self, req, project_id, topic_id, comment_id):
        return (204,) if self.tell(project_id, 'deletedComment', self.comments.delete(topic_id, comment_id)) else (404,)

    def post_viewpoint(self, req, project_id, topic_id, comment_id):
        if self.comments.get(topic_id, comment_id) is None:
            return found(None)
        return 201, self.tell(project_id, 'newViewPoint', self.viewpoints.add(comment_id, req.json()))

    def first_viewpoints(self, req, project_id):
        """With firstonly=true the first viewpoint of each topic, else all of the project's."""
        first, first_only = [], req.query.get('firstonly', '').lower() == 'true'
        for topic in self.topics.list(project_id):
            points = [v for c in self.comments.list(topic['Id']) for v in self.viewpoints.list(c['Id'])]
            first += points[:1] if first_only else points
        return found(first or None)

    def post_settings(self, req, project_id):
        self.settings.items.pop(project_id, None)
        return 201, self.settings.add(project_id, req.json())

    def upload_image(self, req):
        image_id = self.store_image(req)
        return (400, 'No image part') if image_id is None else (200, {'Id': image_id, 'Url': self.url('images/' + image_id)})


def serve(service, certificate=None):
    handler = type(type(service).__name__ + 'Handler', (Handler,), {'service': service})
    server = ThreadingHTTPServer((HOST, service.port), handler)
    server.daemon_threads = True
    if certificate is not None:
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(*certificate)
        server.socket = context.wrap_socket(server.socket, server_side=True)
    threading.Thread(target=server.serve_forever, daemon=True).start()
    print('%s on port %d' % (type(service).__name__, service.port))


def main():
    path = sys.argv[1] if len(sys.argv) > 1 else os.path.join(HERE, 'data.json')
    with open(path) as f:
        data = json.load(f)
    sys.modules.setdefault('services', sys.modules[__name__])  # quadri.py imports this module by name
    import quadri
    for service in (CyvovoID(data, 52741), EasyAccess(data, 52742), MapService(data, 52743), Topics(data, 52744), quadri.QuadriServer(data, 52745)):
        serve(service)
    certificate = (os.path.join(HERE, 'localhost.crt'), os.path.join(HERE, 'localhost.key'))
    if os.path.exists(certificate[0]):
        serve(quadri.QuadriCloud(data, 52746), certificate)
    else:
        print('QuadriCloud not served: no stubs/localhost.crt (see README)')
    print('ready', flush=True)
    threading.Event().wait()


if __name__ == '__main__':
    main()
