// Stand-in for the tax bureau's upload service that EVNOLIO's FPUpload posts trip packages to.
// It keeps what is uploaded (invoice details, red-letter forms) in memory and answers from that:
// invoice upload (FPMXSC, OP 9020), upload result check (FPMXJG), red-letter form upload (OP 9031),
// download (OP 9032) and cancel (GGFW_HZXXBCX).
'use strict';
const crypto = require('crypto');

const gbkDecoder = new TextDecoder('gbk');
let gbkTable = null;
// GBK encoding, from a table built once by decoding every two-byte GBK code.
function gbk(text) {
  if (!gbkTable) {
    gbkTable = new Map();
    for (let hi = 0x81; hi <= 0xfe; hi++) {
      for (let lo = 0x40; lo <= 0xfe; lo++) {
        const ch = gbkDecoder.decode(Buffer.from([hi, lo]));
        if (ch.length === 1 && ch !== '\ufffd' && !gbkTable.has(ch)) gbkTable.set(ch, [hi, lo]);
      }
    }
  }
  const bytes = [];
  for (const ch of text) {
    const code = ch.codePointAt(0);
    if (code < 0x80) bytes.push(code);
    else bytes.push(...(gbkTable.get(ch) || [0x3f]));
  }
  return Buffer.from(bytes);
}
const fromB64 = (s) => gbkDecoder.decode(Buffer.from(s, 'base64'));
const toB64 = (s) => gbk(s).toString('base64');
const tag = (xml, name) => { const m = new RegExp(`<${name}>([^<]*)</${name}>`).exec(xml); return m ? m[1] : ''; };
const attr = (xml, name) => { const m = new RegExp(`\\s${name}="([^"]*)"`).exec(xml); return m ? m[1] : ''; };
const unescape = (s) => s.replace(/&lt;/g, '<').replace(/&gt;/g, '>').replace(/&quot;/g, '"').replace(/&amp;/g, '&');

const uploads = [];   // { nsrsbh, skph, fplx, fpmx, checked }
const forms = [];     // { nsrsbh, resBillNo, date, xml }
let seq = 0;

// The upload result ciphertext the device takes back: 72 characters, the invoice number, then the
// upload status (8 characters) and 12 more.
function mxjgmw(u) {
  const [fpdm, fphm] = u.fpmx.split(',');
  const head = (u.nsrsbh + u.skph + fpdm).padEnd(72, '0').slice(0, 72);
  return head + fphm + '00000000' + String(++seq).padStart(12, '0');
}

function business(nsrsbh, skph, group) {
  const data = Object.entries(group).map(([k, v]) => `<data name="${k}" value="${v}"/>`).join('');
  return `<?xml version="1.0" encoding="gbk"?><business><body nsrsbh="${nsrsbh}" skph="${skph}"><group xh="1">${data}</group></body></business>`;
}
const tyxx = (code, msg) => `<?xml version="1.0" encoding="gbk"?><business><body><tyxx><returncode>${code}</returncode><returnmsg>${msg}</returnmsg></tyxx></body></business>`;

function handleBusiness(xml) {
  const id = attr(/<business[^>]*>/.exec(xml)[0], 'id');
  const body = (/<body[^>]*>/.exec(xml) || [''])[0];
  const nsrsbh = attr(body, 'nsrsbh'), skph = attr(body, 'skph');
  const data = (name) => { const m = new RegExp(`<data value="([^"]*)" name="${name}"/>`).exec(xml); return m ? unescape(m[1]) : ''; };
  if (id === 'FPMXSC') {
    uploads.push({ nsrsbh, skph, fplx: data('fplx_dm'), fpmx: data('fpmx'), checked: false });
    return business(nsrsbh, skph, { returnCode: '00', returnMessage: '' });
  }
  if (id === 'FPMXJG') {
    const fplx = data('fplx_dm');
    const u = uploads.find((x) => x.nsrsbh === nsrsbh && x.fplx === fplx && !x.checked);
    if (!u) return business(nsrsbh, skph, { returnCode: '01', returnMessage: 'no invoice uploaded' });
    u.checked = true;
    return business(nsrsbh, skph, { returnCode: '00', returnMessage: '', fplx_dm: fplx, mxjgmw: mxjgmw(u) });
  }
  if (id === 'GGFW_HZXXBCX') {
    const i = forms.findIndex((f) => f.nsrsbh === tag(xml, 'nsrsbh') && f.resBillNo === tag(xml, 'hzxxbbh'));
    if (i < 0) return tyxx('01', 'form not found');
    forms.splice(i, 1);
    return tyxx('00', '');
  }
  return tyxx('99', 'unsupported business ' + id);
}

const fpxt = (code, mess, data) => `<?xml version="1.0" encoding="gbk"?><FPXT><OUTPUT><CODE>${code}</CODE><MESS>${mess}</MESS><DATA>${data}</DATA></OUTPUT></FPXT>`;

function handleZzsfpxt(xml) {
  const op = tag(xml, 'OP_TYPE'), nsrsbh = tag(xml, 'NSRSBH'), sbbh = tag(xml, 'SBBH');
  const raw = Buffer.from(tag(xml, 'DATA'), 'base64');
  let out;
  if (crypto.createHash('md5').update(raw).digest('hex').toUpperCase() !== tag(xml, 'CRC')) {
    out = fpxt('9999', 'CRC error', '');
  } else if (op === '9020') {
    // device number, type code, 3-digit machine number, then the invoice detail
    const data = gbkDecoder.decode(raw);
    uploads.push({ nsrsbh, skph: sbbh, fplx: tag(xml, 'FPLX_DM'), fpmx: data.slice(sbbh.length + 6), checked: false });
    out = fpxt('0000', '', `<SLXLH>${nsrsbh}${String(++seq).padStart(10, '0')}</SLXLH>`);
  } else if (op === '9031') {
    const form = gbkDecoder.decode(raw);
    const bill = /<RedInvReqBill>[\s\S]*<\/RedInvReqBill>/.exec(form)[0];
    if (tag(bill, 'ReqNsrsbh') !== nsrsbh) {
      out = fpxt('1001', 'ReqNsrsbh differs from the sender', '');
    } else {
      const resBillNo = ('661' + String(Date.now()).slice(-7) + String(++seq).padStart(6, '0')).slice(0, 16);
      forms.push({ nsrsbh, resBillNo, date: tag(bill, 'Date'), xml: bill.replace('</RedInvReqBill>', `<ResBillNo>${resBillNo}</ResBillNo></RedInvReqBill>`) });
      out = fpxt('0000', '', `<RedInvReqBill><ReqBillNo>${tag(bill, 'ReqBillNo')}</ReqBillNo><ResBillNo>${resBillNo}</ResBillNo><StatusDM>TZD0000</StatusDM><StatusMC></StatusMC></RedInvReqBill>`);
    }
  } else if (op === '9032') {
    const q = gbkDecoder.decode(raw);
    const xxbbh = tag(q, 'XXBBH'), from = tag(q, 'TKRQ_Q'), to = tag(q, 'TKRQ_Z');
    const day = (d) => d.replace(/-/g, '');
    const found = forms.filter((f) => f.nsrsbh === nsrsbh && (xxbbh ? f.resBillNo === xxbbh : day(f.date) >= from && day(f.date) <= to));
    out = fpxt('0000', '', found.map((f) => f.xml).join(''));
  } else {
    out = fpxt('9999', 'unsupported OP_TYPE ' + op, '');
  }
  return `<?xml version="1.0" encoding="gbk"?><ZZSFPXT><responseCode>0</responseCode><responseMessage></responseMessage><INPUT><DATA>${toB64(out)}</DATA></INPUT></ZZSFPXT>`;
}

// Takes a trip package, returns the trip package of the reply.
function handle(tripPackage) {
  const technology = tag(tripPackage, 'technology'), content = tag(tripPackage, 'businessContent');
  const digest = crypto.createHash('sha1').update(technology + content).digest('base64');
  let reply;
  const inner = fromB64(content);
  if (digest !== tag(tripPackage, 'messageDigest')) {
    reply = tyxx('98', 'messageDigest error');
  } else if (inner.includes('<ZZSFPXT>')) {
    reply = handleZzsfpxt(inner);
  } else {
    const business = fromB64(tag(inner, 'context'));
    reply = `<?xml version="1.0" encoding="gbk"?><root id=""><digitalEnvelope>0</digitalEnvelope><zip>0</zip><context>${toB64(handleBusiness(business))}</context></root>`;
  }
  return `<?xml version="1.0" encoding="UTF-8"?><tripPackage version="1.0"><technology>${technology}</technology><businessContent>${toB64(reply)}</businessContent></tripPackage>`;
}

module.exports = { handle };
