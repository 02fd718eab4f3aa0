// Stand-in for the outside servers the program talks to, bound to 127.0.0.1:
// the tax bureau's upload service (bureau.js), the public "your IP" page FPUpload reads, and the
// cloud platform (platform.js: its command channel and REST paths).
// Usage: node --openssl-legacy-provider server.js [port]   (port 0 or none: a free port); prints
// "listening <port>". The legacy provider gives Node the DES the login's answer needs.
'use strict';
const http = require('http');
const bureau = require('./bureau');
const platform = require('./platform');

const server = http.createServer((req, res) => {
  const chunks = [];
  req.on('data', (c) => chunks.push(c));
  req.on('end', () => {
    const url = new URL(req.url, 'http://127.0.0.1');
    const path = url.pathname;
    const body = Buffer.concat(chunks).toString('utf8');
    if (platform.handle(req, res, path, url, body)) {
      return;
    } else if (req.method === 'POST' && body.includes('<tripPackage')) {
      res.writeHead(200, { 'Content-Type': 'text/xml; charset=utf-8' });
      res.end(bureau.handle(body));
    } else if (req.method === 'GET' && path === '/static/customercare/yourip.asp') {
      res.writeHead(200, { 'Content-Type': 'text/html' });
      res.end(`<html><body>[${req.socket.remoteAddress.replace(/^::ffff:/, '')}]</body></html>`);
    } else {
      res.writeHead(404);
      res.end();
    }
  });
});

platform.attach(server);
// Idle connections stay open: the .NET clients reuse them, and one closed by the server as it is
// reused fails that request.
server.keepAliveTimeout = 0;

server.listen(Number(process.argv[2] || 0), '127.0.0.1', () => {
  console.log('listening ' + server.address().port);
});
