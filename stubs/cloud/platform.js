// Stand-in for the cloud platform the assistant works with: the command channel (socket.io 2.x on
// path /bridge, any namespace) and the REST paths the client calls. What the client posts is kept in
// memory; a test hands it commands to send and reads what it kept through the /test/ paths.
'use strict';
const socketio = require('socket.io');

const gbkDecoder = new TextDecoder('gbk');
const kept = [];          // { path, query, headers, body, json, data }
const acks = [];          // { event, nsp, args }
const replies = {};       // path -> { status, body }, set by a test
const sockets = new Map(); // socket id -> socket

function attach(server) {
  const io = socketio(server, { path: '/bridge', serveClient: false });
  io.of(/.*/).on('connection', (socket) => {
    sockets.set(socket.id, socket);
    socket.on('disconnect', () => sockets.delete(socket.id));
  });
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
    return json(res, 200, {});
  }
  json(res, 404, {});
}

const ok = (datas) => ({ code: '0000', msg: '成功', datas: datas === undefined ? null : datas });

// The platform's own REST paths; answers false for a path it does not serve.
const routes = {
  // Return messages of issued invoices and print results.
  'POST /clientmessage/privateapi/clientapp/v2/message': () => ok(),
  'POST /clientmessage/privateapi/clientapp/tax/print': () => ok(),
};

function handle(req, res, path, url, body) {
  if (path.startsWith('/test/')) {
    test(req, res, path, url, body);
    return true;
  }
  const route = routes[req.method + ' ' + path];
  const reply = replies[path];
  if (!route && !reply) return false;
  const parsed = parse(body);
  const entry = { path, query: Object.fromEntries(url.searchParams), headers: req.headers, body, json: parsed, data: decodeData(parsed) };
  kept.push(entry);
  if (reply) json(res, reply.status, reply.body === undefined ? '' : reply.body);
  else json(res, 200, route(entry));
  return true;
}

module.exports = { attach, handle, routes, kept, ok, parse };
