"""Stand-ins for the Quadri server (SOAP) and Quadri Cloud, started by services.py.

Not the real servers: they read the SOAP envelopes that NVDB builds and answer from the data file's
"quadri" part, in the form that EasyAccessMappingHelper reads (GetTaskTypesResponse,
GetChangeLogResponse); GetFeatures is answered as XML of the stand-in's own making
(GetFeaturesResponse with Feature and Attribute elements). The ModelSchemaName header must name a
schema on record, else 503.

  Quadri server  http://localhost:52745/{ApplicationName}/soap   (QuadriDCMProxy, Address and Port)
  Quadri Cloud   https://localhost:52746/{site}quadri/soap      (QuadriCloudProxy, Address "localhost:52746" + site)

The on-premises form runs over plain HTTP and asks no Digest challenge: Debian's Mono HttpClient throws
on any Digest challenge (InvalidProgramException in AuthenticationHelper.ComputeHash), a runtime fault.
Quadri Cloud needs a bearer token on record (else 401), asked at the site path that the data file
gives the token (else 404), and HTTPS, with the self-signed certificate for localhost that the setup
makes (stubs/localhost.crt and stubs/localhost.key, see README).
"""
import xml.etree.ElementTree as ET

from services import Service, change_log

SOAP = 'http://schemas.xmlsoap.org/soap/envelope/'


class QuadriServer(Service):
    """The on-premises Quadri server: SOAP over HTTP, no authentication asked."""
    public_paths = ('/',)

    def route_table(self):
        return [('POST', r'/[^/]+/soap', QuadriServer.soap)]

    def refuse(self, req):
        return None

    def soap(self, req, *site):
        refusal = self.refuse(req, *site)
        if refusal is not None:
            return refusal
        if req.headers.get('ModelSchemaName') not in self.data['quadri']['schemas']:
            return 503, b'Model unavailable', 'text/plain'
        request = ET.fromstring(req.body).find('{%s}Body' % SOAP)[0]
        operation = {'GetTaskTypes': get_task_types, 'GetChangeLog': get_change_log, 'GetFeatures': get_features}.get(request.tag)
        if operation is None:
            return 500, b'Unknown operation ' + request.tag.encode(), 'text/plain'
        answer = ET.Element(request.tag + 'Response')
        try:
            operation(self.data, request, answer)
        except ValueError as error:
            return 500, str(error).encode(), 'text/plain'
        envelope = ET.Element('soap-env:Envelope', {'xmlns:soap-env': SOAP})
        ET.SubElement(envelope, 'soap-env:Body').append(answer)
        return 200, ET.tostring(envelope, encoding='utf-8'), 'text/xml; charset=utf-8'


class QuadriCloud(QuadriServer):
    """Quadri Cloud: the same SOAP service, over HTTPS, for a bearer token on record at its site path."""

    def route_table(self):
        return [('POST', r'(/(?:[^/]+/)*)quadri/soap', QuadriCloud.soap)]

    def refuse(self, req, site):
        tokens = self.data['quadri']['cloudTokens']
        if req.bearer() not in tokens:
            return 401, b'Unauthorized', 'text/plain'
        if tokens[req.bearer()] != site:
            return 404, b'No Quadri Cloud site at ' + site.encode(), 'text/plain'
        return None


def find_task_type(nodes, task_type_id):
    for node in nodes:
        if node['ID'] == task_type_id:
            return node
        found = find_task_type(node.get('TaskTypes', []), task_type_id)
        if found is not None:
            return found
    return None


def subtree_ids(node):
    return {node['ID']}.union(*(subtree_ids(child) for child in node.get('TaskTypes', [])))


def tagged(nodes):
    """Only the task types that carry a TAG; the tagged descendants of an untagged one move up."""
    kept = []
    for node in nodes:
        children = tagged(node.get('TaskTypes', []))
        kept += [dict(node, TaskTypes=children)] if node.get('TAG') else children
    return kept


def add_task_types(parent, nodes):
    for node in nodes:
        children = node.get('TaskTypes', [])
        attributes = {k: node[k] for k in ('ID', 'Guid', 'Type', 'TAG', 'Name', 'Description', 'LastExecuted') if k in node}
        element = ET.SubElement(parent, 'TaskType', attributes, SignificantChildrenCount=str(len(children)))
        add_task_types(element, children)


def get_task_types(data, request, answer):
    root = find_task_type(data['quadri']['taskTypes'], request.find('TaskType').get('ID'))
    if root is not None:
        add_task_types(answer, tagged([root]) if request.find('TaskTypesFilter') is not None else [root])


def get_change_log(data, request, answer):
    period = request.find('TransactionPeriod')
    period = period.attrib if period is not None else {}
    for transaction in change_log(data, request.find('Project').get('ID'), period.get('startTimestamp'), period.get('endTimestamp')):
        attributes = {k: transaction[k] for k in ('ID', 'DateTime', 'UserID', 'UserFullName', 'Description')}
        element = ET.SubElement(answer, 'Transaction', attributes)
        for kind in ('TaskUpdate', 'FeatureUpdate'):
            for update in transaction[kind + 's']:
                ET.SubElement(element, kind, update)


def inside(x, y, polygon):
    """Ray casting: whether (x, y) lies inside the polygon of (x, y) corners."""
    result = False
    for (x1, y1), (x2, y2) in zip(polygon, polygon[1:] + polygon[:1]):
        if (y1 > y) != (y2 > y) and x < x1 + (y - y1) * (x2 - x1) / (y2 - y1):
            result = not result
    return result


def get_features(data, request, answer):
    """All of NVDB's forms: by feature type and feature id, by the feature query's selected types
    (one feature and one attribute with FeatureFilterById / SelectedAttributeType), inside the
    location query's polygon, or every feature of the task type and the task types below it."""
    quadri = data['quadri']
    task_type = find_task_type(quadri['taskTypes'], request.find('TaskType').get('ID'))
    scope = subtree_ids(task_type) if task_type is not None else set()
    features = [f for f in quadri['features'] if f['TaskType'] in scope]
    attribute = None
    feature_type = request.find('FeatureType')
    if feature_type is not None:
        ids = {f.get('ID') for f in feature_type.findall('Feature')}
        features = [f for f in features if f['FeatureType'] == feature_type.get('ID') and f['ID'] in ids]
    selected = request.findall('FeatureQuery/SelectedFeatureType')
    if selected:
        features = [f for f in features if f['FeatureType'] in {s.get('ID') for s in selected}]
        by_id = request.find('FeatureQuery/SelectedFeatureType/FeatureFilterById')
        if by_id is not None:
            features = [f for f in features if f['ID'] == by_id.get('featureID')]
            attribute = request.find('FeatureQuery/SelectedFeatureType/SelectedAttributeType').get('ID')
    points = request.find('LocationQuery/LocationFilter/LocationRequest/FreeShape/Point2DArray')
    if points is not None:
        numbers = [float(n) for n in points.text.split()]
        polygon = list(zip(numbers[0::2], numbers[1::2]))
        features = [f for f in features if inside(f['X'], f['Y'], polygon)]
    for feature in features:
        element = ET.SubElement(answer, 'Feature', ID=feature['ID'], FeatureTypeID=feature['FeatureType'], TaskTypeID=feature['TaskType'],
                                Name=feature['Name'], X=str(feature['X']), Y=str(feature['Y']))
        for attribute_id, value in feature['Attributes'].items():
            if attribute is None or attribute == attribute_id:
                ET.SubElement(element, 'Attribute', ID=attribute_id, Value=value)
