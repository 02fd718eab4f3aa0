// The platform's login, from data.json: the RSA key the password travels under (raw RSA, the key
// made anew at each start), the login itself with its answers (0000, 4001 wrong password with the
// tries left, 4002 locked, 9010 not real-name verified with the logins left, 9011 none left), the
// company list and switch (the older switch keeps the session's token), the token check, and the
// company's billing stations with the MqUri, DES-CBC encrypted under the key and IV that
// LoginViewModel decrypts with.
'use strict';
const crypto = require('crypto');
const data = require('./data.json');

const key = crypto.generateKeyPairSync('rsa', { modulusLength: 1024 }).privateKey.export({ format: 'jwk' });
const big = (b64url) => BigInt('0x' + Buffer.from(b64url, 'base64url').toString('hex'));
const n = big(key.n);
const d = big(key.d);
const hex = (b64url) => Buffer.from(b64url, 'base64url').toString('hex');

function modPow(base, exp, mod) {
  let result = 1n;
  base %= mod;
  for (; exp > 0n; exp >>= 1n) {
    if (exp & 1n) result = (result * base) % mod;
    base = (base * base) % mod;
  }
  return result;
}

function decryptPassword(cipherHex) {
  let h = modPow(BigInt('0x' + cipherHex), d, n).toString(16);
  if (h.length % 2) h = '0' + h;
  return Buffer.from(h, 'hex').toString('utf8');
}

const failures = {};          // account -> wrong passwords in a row
const tokens = new Map();     // token -> { account, corp }
const MAX_TRIES = 5;

function issue(account, corp) {
  const token = crypto.randomBytes(16).toString('hex');
  tokens.set(token, { account, corp });
  return token;
}

function login(body, base) {
  const user = data.users.find((u) => u.account === body.account);
  if (!user) return { code: '4001', msg: '用户名或密码错误', datas: null };
  if ((failures[user.account] || 0) >= MAX_TRIES) return { code: '4002', msg: '账号已锁定，请联系管理员', datas: null };
  let password;
  try { password = decryptPassword(body.password); } catch (e) { password = null; }
  if (password !== user.password) {
    failures[user.account] = (failures[user.account] || 0) + 1;
    const left = MAX_TRIES - failures[user.account];
    return left > 0 ? { code: '4001', msg: '用户名或密码错误，还可以尝试' + left + '次', datas: null }
      : { code: '4002', msg: '账号已锁定，请联系管理员', datas: null };
  }
  failures[user.account] = 0;
  const datas = { token: issue(user.account, user.corps.length === 1 ? user.corps[0] : null), bMultiCorps: user.corps.length > 1, domainUrl: base, verifyUrl: base };
  if (user.realName) return { code: '0000', msg: '成功', datas };
  if (!(user.unverifiedLogins > 0)) return { code: '9011', msg: '用户未实名认证，禁止登录', datas: null };
  user.unverifiedLogins--;
  return { code: '9010', msg: '用户未实名认证，还可以登录' + user.unverifiedLogins + '次', datas: Object.assign(datas, { times: user.unverifiedLogins }) };
}

const refused = (msg) => ({ code: '4003', msg, datas: null });

function corpList(token) {
  const t = tokens.get(token);
  if (!t) return refused('token无效');
  const user = data.users.find((u) => u.account === t.account);
  return { code: '0000', msg: '成功', datas: user.corps.map((id) => ({ CordID: id, name: data.corps[id].name })) };
}

// The unified switch gives a new token; the older one (keep) switches the session's token, which
// its client goes on using.
function switchCorp(token, body, base, keep) {
  const t = tokens.get(token);
  const user = t && data.users.find((u) => u.account === t.account);
  if (!user || !body || !user.corps.includes(body.corpId)) return refused('无权切换到该公司');
  if (keep) t.corp = body.corpId;
  return { code: '0000', msg: '成功', datas: { token: keep ? token : issue(user.account, body.corpId), domainUrl: base, verifyUrl: base } };
}

function tokenValidate(body) {
  return body && tokens.has(body.token) ? { code: '0000', msg: '成功', datas: null } : refused('token无效');
}

function encConfigInfo(token) {
  const t = tokens.get(token);
  if (!t || !t.corp) return refused('token无效或未选择公司');
  const corp = data.corps[t.corp];
  const cipher = crypto.createCipheriv('des-cbc', Buffer.from('<DESKEY>'), Buffer.from('<DES_IV>'));
  const url = Buffer.concat([cipher.update(data.mqUri, 'utf8'), cipher.final()]).toString('base64');
  return { code: '0000', msg: '成功', datas: { corpid: t.corp, url, protocol: corp.protocol, billingstation: corp.billingstation } };
}

module.exports = {
  pubkey: { modules: hex(key.n), exponent: hex(key.e) },
  login, corpList, switchCorp, tokenValidate, encConfigInfo,
};
