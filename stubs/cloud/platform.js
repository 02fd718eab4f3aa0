// Stand-in for the cloud platform the assistant works with: the command channel (socket.io 2.x on
// path /bridge, the root and any other namespace) and the REST paths the client calls. What the
// client posts is kept in memory; a test hands it commands to send and reads what it kept through
// the /test/ paths.
'use strict';
const socketio = require('socket.io');
const data = require('./data.json');
const login = require('./login');

const gbkDecoder = new TextDecoder('gbk');
const kept = [];          // { path, query, headers, body, json, data }
const acks = [];          // { event, nsp, args }
const replies = {};       // path -> { status, body }, set by a test
const sockets = new Map(); // socket id -> socket
const taxTokens = {};     // nsrsbh -> the tax bureau token the client handed in (taxmech/token)

function attach(server) {
  const io = socketio(server, { path: '/bridge', serveClient: false });
  const keep = (socket) => {
    sockets.set(socket.id, socket);
    socket.on('disconnect', () => sockets.delete(socket.id));
  };
  io.of(/.*/).on('connection', keep);
  // The VAT channel (vat-message) is on the root namespace, which /.*/ does not match. Every
  // connection to a named namespace joins the root too, with the same query: the output channel's,
  // which carry skpbh, are kept under their own namespace only.
  io.on('connection', (socket) => { if (!socket.handshake.query.skpbh) keep(socket); });
}

function json(res, status, body) {
  res.writeHead(status, { 'Content-Type': 'application/json; charset=utf-8' });
  res.end(typeof body === 'string' ? body : JSON.stringify(body));
}

function parse(text) {
  try { return JSON.parse(text); } catch (e) { return null; }
}

// A return message is {context, data}, data the Base64 of GBK JSON.
function decodeData(body) {
  if (!body || typeof body.data !== 'string') return null;
  return parse(gbkDecoder.decode(Buffer.from(body.data, 'base64')));
}

// The test's own paths.
function test(req, res, path, url, body) {
  if (path === '/test/emit') {
    // {event, data, nsrsbh?}: sends the command to every connected client (of that taxpayer) with
    // an ack, and keeps what each client answers through it.
    const cmd = parse(body);
    let sent = 0;
    for (const socket of sockets.values()) {
      if (cmd.nsrsbh && socket.handshake.query.nsrsbh !== cmd.nsrsbh) continue;
      socket.emit(cmd.event, cmd.data, (...args) => acks.push({ event: cmd.event, nsp: socket.nsp.name, args }));
      sent++;
    }
    return json(res, 200, { sent });
  }
  if (path === '/test/clients') {
    return json(res, 200, [...sockets.values()].map((s) => ({ nsp: s.nsp.name, query: s.handshake.query })));
  }
  if (path === '/test/acks') return json(res, 200, acks);
  if (path === '/test/kept') return json(res, 200, kept.filter((k) => k.path === url.searchParams.get('path')));
  if (path === '/test/reply') {
    // {path, status, body}: how the platform answers that path (any method) from now on; no status
    // restores it.
    const r = parse(body);
    if (r.status) replies[r.path] = { status: r.status, body: r.body };
    else delete replies[r.path];
    return json(res, 200, {});
  }
  if (path === '/test/reset') {
    kept.length = 0;
    acks.length = 0;
    for (const k of Object.keys(replies)) delete replies[k];
    for (const k of Object.keys(taxTokens)) delete taxTokens[k];
    return json(res, 200, {});
  }
  json(res, 404, {});
}

const ok = (datas) => ({ code: '0000', msg: '成功', datas: datas === undefined ? null : datas });
const taxpayer = (nsrsbh) => data.taxpayers[nsrsbh] || {};
const privateapi = '/invoiceclient-web/privateapi/';

// The platform's own REST paths (under the names of config/NetConfig.txt); an entry is kept for
// each call, the answer comes from data.json and the channel's connections.
const routes = {
  // Return messages of issued invoices and print results.
  'POST /clientmessage/privateapi/clientapp/v2/message': () => ok(),
  'POST /clientmessage/privateapi/clientapp/tax/print': () => ok(),
  // GetCommuType: the taxpayer's channel, as plain text ("mq" is RabbitMQ); nothing for one it does
  // not know.
  ['GET ' + privateapi + 'taxmech/commutype/*']: (e) => taxpayer(e.path.split('/').pop()).commuType || '',
  // ExistConn: each device asked about, with status 10 and the computer's address while an
  // assistant has it on the command channel, else 20.
  ['POST ' + privateapi + 'taxmech/existconn']: (e) => (e.json || []).map((c) => {
    const s = [...sockets.values()].find((x) => x.handshake.query.nsrsbh === c.nsrsbh && x.handshake.query.skpbh === c.taxMechCode);
    return { nsrsbh: c.nsrsbh, taxMechCode: c.taxMechCode, status: s ? 10 : 20, ipclient: s ? s.handshake.query.ipclient : '' };
  }),
  // The tax bureau's authentication address of a taxpayer.
  ['GET ' + privateapi + 'taxmech/taxaddress']: (e) => (taxpayer(e.query.nsrsbh).taxAddress
    ? ok(taxpayer(e.query.nsrsbh).taxAddress) : { code: '9999', msg: '未找到该税号的税局地址', datas: null }),
  // Device status (10 started, 20 stopped), the token (also held for its taxpayer), the inventory
  // and gathered invoices: kept.
  ['POST ' + privateapi + 'taxmech/status']: () => ok(),
  ['GET ' + privateapi + 'taxmech/token']: (e) => { taxTokens[e.query.nsrsbh] = e.query.token; return ok(); },
  // Whether the taxpayer's token expired, as a status inside datas: "dppt" while no token was
  // handed in for it.
  ['GET ' + privateapi + 'taxmech/tokenexpire']: (e) => ok(ok(taxTokens[e.query.nsrsbh] ? null : 'dppt')),
  ['POST ' + privateapi + 'inventory/send']: () => ok(),
  ['POST ' + privateapi + 'einvoice/save']: () => ok(),
  ['GET ' + privateapi + 'einvoice/gatherfail']: () => ok(),
  // The registration code of a UKey is a licence: the registration service is not reproduced, and
  // every request is refused.
  ['POST ' + privateapi + 'taxmech/zcm']: () => ({ statusCode: '403', message: '注册码服务拒绝了申请', data: null }),
  // The client's update check: the newest version.
  'POST /update': () => ok(data.update),
  // Login (login.js): the unified paths, and the older ones of NetConfig.txt.
  'GET /cas/v1/user/login/pubkey': () => ok(login.pubkey),
  'POST /cas/v1/mobile/user/mobilelogin/v2/with-corps': (e) => login.login(e.json || {}, e.base),
  'POST /cas/v1/user/login/with-corps': (e) => login.login(e.json || {}, e.base),
  'GET /cas/v1/mobile/user/mobilelogin/v2/corp-list': (e) => login.corpList(e.query.token),
  'GET /cas/v1/user/login/corp-list': (e) => login.corpList(e.query.token),
  'POST /cas/v1/mobile/user/mobilelogin/v2/switch-corp': (e) => login.switchCorp(e.query.token, e.json, e.base),
  'POST /cas/v1/user/login/switch-corp': (e) => login.switchCorp(e.query.token, e.json, e.base, true),
  'POST /cas/v1/mobile/user/mobilelogin/v2/token-validate': (e) => login.tokenValidate(e.json),
  'POST /invoiceclient-web/clientapp/encconfiginfo': (e) => login.encConfigInfo(e.query.token),
};

function route(method, path) {
  const key = method + ' ' + path;
  if (routes[key]) return routes[key];
  const wild = Object.keys(routes).find((k) => k.endsWith('/*') && key.startsWith(k.slice(0, -1)));
  return wild && routes[wild];
}

function handle(req, res, path, url, body) {
  if (path.startsWith('/test/')) {
    test(req, res, path, url, body);
    return true;
  }
  const serve = route(req.method, path);
  const reply = replies[path];
  if (!serve && !reply) return false;
  const parsed = parse(body);
  const entry = { path, query: Object.fromEntries(url.searchParams), headers: req.headers, body, json: parsed, data: decodeData(parsed),
    base: 'http://' + req.headers.host };
  kept.push(entry);
  if (reply) json(res, reply.status, reply.body === undefined ? '' : reply.body);
  else json(res, 200, serve(entry));
  return true;
}

module.exports = { attach, handle, routes, kept, ok, parse };
