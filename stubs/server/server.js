// Stand-in for the LiveMeetings back end: the REST API the app calls and the meeting socket
// (socket.io). Its accounts, meetings, recurrences, presentations and contacts come from
// data.json (STUB_DATA names another file); what clients create or change is kept in memory.
// PORT (default 3000) is where it listens. GET /stub/log lists the invites and password resets
// it received; POST /stub/drop-connections/{hash} cuts the connections of a meeting's sockets.
'use strict';
const http = require('http');
const crypto = require('crypto');
const fs = require('fs');
const os = require('os');
const path = require('path');
const Busboy = require('busboy');
const { Server } = require('socket.io');

const data = JSON.parse(fs.readFileSync(process.env.STUB_DATA || path.join(__dirname, 'data.json'), 'utf8'));
const port = Number(process.env.PORT || 3000);
const leaveGraceMs = Number(process.env.STUB_LEAVE_GRACE_MS || 15000);
const uploads = fs.mkdtempSync(path.join(os.tmpdir(), 'lm-uploads-'));
const log = [];
const tokens = new Map();
const day = 24 * 3600 * 1000;
let nextId = 1;

const random = (n) => crypto.randomBytes(n).toString('hex').toUpperCase().slice(0, n);
const iso = (date) => date.toISOString().replace(/\.\d{3}Z$/, 'Z');
const fromDay = (inDays, at) => {
  const [h, m] = at.split(':').map(Number);
  const now = new Date();
  return new Date(Date.UTC(now.getUTCFullYear(), now.getUTCMonth(), now.getUTCDate() + inDays, h, m));
};

// Scheduled dates of a series, from its start until the end of its end date's day.
function scheduleDates(start, frequency, until) {
  const dates = [];
  const end = until.getTime() + day;
  for (let d = new Date(start), i = 0; d < end && i < 1000; i++) {
    const weekday = d.getUTCDay();
    if (frequency !== 'weekdaily' || (weekday !== 0 && weekday !== 6)) dates.push(new Date(d));
    if (frequency === 'daily' || frequency === 'weekdaily') d.setUTCDate(d.getUTCDate() + 1);
    else if (frequency === 'weekly') d.setUTCDate(d.getUTCDate() + 7);
    else if (frequency === 'monthly') d.setUTCMonth(d.getUTCMonth() + 1);
    else if (frequency === 'yearly') d.setUTCFullYear(d.getUTCFullYear() + 1);
    else break;
  }
  return dates;
}

const accounts = data.accounts;
const meetings = new Map();
const recurrences = new Map();

function addMeeting(fields) {
  const meeting = Object.assign({
    id: nextId++, hash: random(6), description: '', utcOffset: 0, isPrivate: false, recurrenceId: 0,
    invites: new Map(), ownerTokens: new Set(), ownerInvite: 'OWN' + random(8), end: null, started: null
  }, fields);
  meeting.openTokSession = 'session-' + meeting.hash;
  meetings.set(meeting.hash, meeting);
  return meeting;
}

for (const m of data.meetings) {
  const start = fromDay(m.inDays, m.at);
  const meeting = addMeeting({ hash: m.hash, owner: m.owner, name: m.name, description: m.description, start, isPrivate: m.isPrivate,
    end: m.endedHours ? new Date(start.getTime() + m.endedHours * 3600 * 1000) : null, started: m.endedHours ? start : null });
  for (const invite of m.invites || []) meeting.invites.set(invite.inviteHash, { name: invite.name });
}
for (const r of data.recurrences) {
  const start = fromDay(r.inDays, r.at);
  recurrences.set(r.id, { id: r.id, owner: r.owner, name: r.name, description: r.description, isPrivate: r.isPrivate,
    dates: scheduleDates(start, r.frequency, new Date(start.getTime() + r.untilDays * day)) });
  nextId = Math.max(nextId, r.id + 1);
}

const member = (account) => ({
  id: account.id, accountId: account.id, name: account.name, email: account.email, profileImageUrl: null,
  account: { id: account.id, accountNumber: account.accountNumber, name: account.name, hasMonthlySubscription: account.hasMonthlySubscription }
});

const meetingLookup = (m) => Object.assign({
  id: m.id, hash: m.hash, name: m.name, description: m.description, start_date: iso(m.start), utc_offset: m.utcOffset,
  is_private: m.isPrivate, opentok_session_id: m.openTokSession, meeting_recurrence_id: m.recurrenceId
}, m.end ? { start_time: iso(m.started || m.start), end_time: iso(m.end) } : {});

const recurrenceLookup = (r, from, to) => ({
  id: r.id, name: r.name, description: r.description,
  scheduled_start_dates: r.dates.filter((d) => d >= from && d < to &&
    ![...meetings.values()].some((m) => m.recurrenceId === r.id && m.start.getTime() === d.getTime())).map(iso)
});

// Parses "N unit" timeouts such as "1 month" or "2 seconds"; the data file's lifetime otherwise.
function lifetimeMs(timeout) {
  const match = /^(\d+)\s*(second|minute|hour|day|week|month)s?$/.exec((timeout || '').trim());
  const units = { second: 1e3, minute: 6e4, hour: 36e5, day: day, week: 7 * day, month: 30 * day };
  return match ? Number(match[1]) * units[match[2]] : data.tokenLifetimeSeconds * 1000;
}

// ---------------------------------------------------------------- REST

function send(res, status, body, headers) {
  res.writeHead(status, Object.assign({ 'Content-Type': 'application/json' }, headers || {}));
  res.end(JSON.stringify(body));
}
const ok = (res, result) => send(res, 200, { result });
const fail = (res, status, message, headers) => send(res, status, { error: { code: status, message } }, headers);

function readBody(req) {
  return new Promise((resolve) => {
    const type = req.headers['content-type'] || '';
    if (type.startsWith('multipart/form-data')) {
      const fields = {};
      const busboy = Busboy({ headers: req.headers });
      busboy.on('file', (name, stream, info) => {
        const stored = random(8) + '-' + path.basename(info.filename || 'upload');
        stream.pipe(fs.createWriteStream(path.join(uploads, stored)));
        fields[name] = stored;
      });
      busboy.on('field', (name, value) => { fields[name] = value; });
      busboy.on('close', () => resolve(fields));
      req.pipe(busboy);
      return;
    }
    const chunks = [];
    req.on('data', (c) => chunks.push(c));
    req.on('end', () => {
      const text = Buffer.concat(chunks).toString('utf8');
      if (type.includes('json')) resolve(text ? JSON.parse(text) : {});
      else resolve(Object.fromEntries(new URLSearchParams(text)));
    });
  });
}

// The member the bearer token belongs to; null once a reply has been sent.
function authorize(req, res, userId) {
  const bearer = (req.headers.authorization || '').replace(/^Bearer\s*/, '');
  const token = tokens.get(bearer);
  if (!token) return fail(res, 401, 'You are not logged in.'), null;
  if (token.expires < Date.now()) return fail(res, 401, 'Your session has expired.', { 'TF-Unauthorized-Reason': 'auth-token-expired' }), null;
  const account = accounts.find((a) => a.id === token.accountId);
  if (userId !== undefined && String(account.id) !== userId && account.accountNumber !== userId) return fail(res, 403, 'Not your account.'), null;
  return account;
}

function ownMeeting(res, account, hash) {
  const meeting = meetings.get(hash);
  if (!meeting || meeting.owner !== account.id) return fail(res, 404, 'Meeting not found.'), null;
  return meeting;
}

const routes = [
  ['POST', /^\/auth-token$/, async (req, res, m, body) => {
    const account = accounts.find((a) => a.accountNumber === body.accountNumber);
    if (!account || account.password !== body.password) return fail(res, 401, 'The account number or password is wrong.');
    const token = random(32);
    const expires = Date.now() + lifetimeMs(body.timeout);
    tokens.set(token, { accountId: account.id, expires });
    ok(res, { token, expiresAt: iso(new Date(expires)), User: member(account) });
  }],
  ['GET', /^\/auth-token\/([^/]+)$/, async (req, res, m) => {
    const token = tokens.get(m[1]);
    if (!token) return fail(res, 404, 'Unknown session.');
    if (token.expires < Date.now()) return fail(res, 401, 'Your session has expired.', { 'TF-Unauthorized-Reason': 'auth-token-expired' });
    ok(res, member(accounts.find((a) => a.id === token.accountId)));
  }],
  ['POST', /^\/secure\/app\/login\/_pwd\.asp$/, async (req, res, m, body) => {
    const account = accounts.find((a) => a.accountNumber === body.uid || String(a.id) === body.uid);
    if (!account) return fail(res, 404, 'No account has that member id.');
    log.push({ type: 'password-reset', accountNumber: account.accountNumber });
    ok(res, { sent: true });
  }],
  ['GET', /^\/users\/([^/]+)\/meetings$/, async (req, res, m, body, query) => {
    const account = authorize(req, res, m[1]);
    if (!account) return;
    const from = new Date(query.get('filters[startDate]')), to = new Date(query.get('filters[endDate]'));
    ok(res, [...meetings.values()].filter((x) => x.owner === account.id && x.start >= from && x.start < to).map(meetingLookup));
  }],
  ['GET', /^\/users\/([^/]+)\/meeting-recurrences$/, async (req, res, m, body, query) => {
    const account = authorize(req, res, m[1]);
    if (!account) return;
    const from = new Date(query.get('filters[startDate]')), to = new Date(query.get('filters[endDate]'));
    ok(res, [...recurrences.values()].filter((r) => r.owner === account.id).map((r) => recurrenceLookup(r, from, to)).filter((r) => r.scheduled_start_dates.length));
  }],
  ['POST', /^\/users\/([^/]+)\/meetings$/, async (req, res, m, body) => {
    const account = authorize(req, res, m[1]);
    if (!account) return;
    if (!body.name || isNaN(Date.parse(body.startDate))) return fail(res, 422, 'A meeting needs a name and a start date.');
    const recurrenceId = Number(body.meetingRecurrenceId || 0);
    ok(res, meetingLookup(addMeeting({ owner: account.id, name: body.name, description: body.description || '', start: new Date(body.startDate),
      utcOffset: Number(body.utcOffset || 0), isPrivate: body.isPrivate === 'true', recurrenceId: recurrences.has(recurrenceId) ? recurrenceId : 0 })));
  }],
  ['POST', /^\/users\/([^/]+)\/meeting-recurrences$/, async (req, res, m, body) => {
    const account = authorize(req, res, m[1]);
    if (!account) return;
    const start = new Date(body.startDate), until = new Date(body.recurrenceEndDate);
    if (!body.name || isNaN(start) || isNaN(until) || !['daily', 'weekdaily', 'weekly', 'monthly', 'yearly'].includes(body.recurrenceFrequency)) {
      return fail(res, 422, 'A series needs a name, a start date, a frequency and an end date.');
    }
    const series = { id: nextId++, owner: account.id, name: body.name, description: body.description || '', isPrivate: body.isPrivate === 'true',
      dates: scheduleDates(start, body.recurrenceFrequency, until) };
    recurrences.set(series.id, series);
    ok(res, recurrenceLookup(series, new Date(0), new Date(8640000000000000)));
  }],
  ['PUT', /^\/users\/([^/]+)\/meetings\/([^/]+)$/, async (req, res, m, body) => {
    const account = authorize(req, res, m[1]);
    const meeting = account && ownMeeting(res, account, m[2]);
    if (!meeting) return;
    if (body.name) meeting.name = body.name;
    if (!isNaN(Date.parse(body.startDate))) meeting.start = new Date(body.startDate);
    if (body.isPrivate !== undefined) meeting.isPrivate = body.isPrivate === 'true';
    if (body.description !== undefined) meeting.description = body.description;
    ok(res, meetingLookup(meeting));
  }],
  ['DELETE', /^\/users\/([^/]+)\/meetings\/([^/]+)$/, async (req, res, m) => {
    const account = authorize(req, res, m[1]);
    const meeting = account && ownMeeting(res, account, m[2]);
    if (!meeting) return;
    meetings.delete(meeting.hash);
    ok(res, {});
  }],
  ['DELETE', /^\/users\/([^/]+)\/meeting-recurrences\/(\d+)$/, async (req, res, m) => {
    const account = authorize(req, res, m[1]);
    if (!account) return;
    const series = recurrences.get(Number(m[2]));
    if (!series || series.owner !== account.id) return fail(res, 404, 'Recurring meeting not found.');
    recurrences.delete(series.id);
    for (const meeting of [...meetings.values()]) if (meeting.recurrenceId === series.id) meetings.delete(meeting.hash);
    ok(res, {});
  }],
  ['POST', /^\/user\/([^/]+)\/meetings\/([^/]+)\/owner$/, async (req, res, m) => {
    const account = authorize(req, res, m[1]);
    const meeting = account && ownMeeting(res, account, m[2]);
    if (!meeting) return;
    const token = random(16);
    meeting.ownerTokens.add(token);
    ok(res, { token });
  }],
  ['POST', /^\/users\/([^/]+)\/meetings\/([^/]+)\/invite$/, async (req, res, m, body) => {
    const account = authorize(req, res, m[1]);
    const meeting = account && ownMeeting(res, account, m[2]);
    if (!meeting) return;
    // The sender and each contact come as strings that hold JSON.
    const parse = (value) => (typeof value === 'string' ? JSON.parse(value) : value);
    const recipients = (body.contacts || []).map(parse).filter((c) => /^[^@\s]+@[^@\s]+$/.test((c && c.email) || ''));
    if (!recipients.length) return fail(res, 422, 'No valid recipients.');
    log.push({ type: 'invite', meeting: meeting.hash, from: parse(body.contactInfo), recipients, subject: body.subject, message: body.message });
    ok(res, { result: 'sent', count: recipients.length });
  }],
  ['POST', /^\/user\/([^/]+)\/meetings\/([^/]+)\/files$/, async (req, res, m, body) => {
    const account = authorize(req, res, m[1]);
    if (!account) return;
    if (!meetings.has(m[2])) return fail(res, 404, 'Meeting not found.');
    if (!body.file) return fail(res, 422, 'No file.');
    ok(res, { url: `http://${req.headers.host}/files/${body.file}` });
  }],
  ['GET', /^\/files\/([^/]+)$/, async (req, res, m) => {
    const file = path.join(uploads, path.basename(m[1]));
    if (!fs.existsSync(file)) return fail(res, 404, 'No such file.');
    res.writeHead(200, { 'Content-Type': 'application/octet-stream' });
    fs.createReadStream(file).pipe(res);
  }],
  ['GET', /^\/meetings\/([^/]+)$/, async (req, res, m) => {
    const meeting = meetings.get(m[1]);
    if (!meeting) return fail(res, 404, 'Meeting not found.');
    ok(res, meetingLookup(meeting));
  }],
  ['POST', /^\/meetings\/([^/]+)\/opentok\/token$/, async (req, res, m) => {
    if (!meetings.has(m[1])) return fail(res, 404, 'Meeting not found.');
    ok(res, { token: 'T1==' + random(24) });
  }],
  ['POST', /^\/meetings\/([^/]+)\/attendees$/, async (req, res, m, body) => {
    const meeting = meetings.get(m[1]);
    if (!meeting) return fail(res, 404, 'Meeting not found.');
    if (meeting.end) return fail(res, 410, 'This meeting has ended.');
    if (meeting.isPrivate) return fail(res, 403, 'This meeting is private.');
    if (!(body.name || '').trim()) return fail(res, 422, 'A name is needed.');
    const inviteHash = random(10);
    meeting.invites.set(inviteHash, { name: body.name.trim(), state: body.state, joinTime: body.joinTime });
    ok(res, { name: body.name.trim(), invite_hash: inviteHash });
  }],
  ['GET', /^\/meeting\/([^/]+)\/attendee\/([^/]+)$/, async (req, res, m) => {
    const meeting = meetings.get(m[1]);
    const invite = meeting && meeting.invites.get(m[2]);
    if (!invite) return fail(res, 404, 'Invite not found.');
    ok(res, { name: invite.name, invite_hash: m[2] });
  }],
  ['GET', /^\/meetings\/([^/]+)\/presentations$/, async (req, res, m) => {
    if (!meetings.has(m[1])) return fail(res, 404, 'Meeting not found.');
    ok(res, data.presentations.filter((p) => !p.hidden).map((p) => ({ default: { id: p.id, language: null }, name: p.name, languages: p.languages || [] })));
  }],
  ['GET', /^\/meetings\/([^/]+)\/presentations\/([^/]+)$/, async (req, res, m) => {
    const presentation = data.presentations.find((p) => p.id === m[2] && p.slides);
    if (!meetings.has(m[1]) || !presentation) return fail(res, 404, 'Presentation not found.');
    ok(res, { id: presentation.id, name: presentation.name, slides: presentation.slides.map((s) => Object.assign({ isPaused: true, currentTime: 0 }, s)) });
  }],
  ['GET', /^\/stub\/log$/, async (req, res) => send(res, 200, log)],
  // Cuts the connections of the clients in a meeting, as a dropped network would; they reconnect.
  ['POST', /^\/stub\/drop-connections\/([^/]+)$/, async (req, res, m) => {
    for (const socket of await io.in('lm:' + m[1]).fetchSockets()) socket.conn.close();
    send(res, 200, {});
  }]
];

const server = http.createServer(async (req, res) => {
  const url = new URL(req.url, 'http://localhost');
  for (const [method, pattern, handler] of routes) {
    const match = pattern.exec(url.pathname);
    if (match && method === req.method) {
      try {
        return await handler(req, res, match, await readBody(req), url.searchParams);
      } catch (e) {
        return fail(res, 500, e.message);
      }
    }
  }
  fail(res, 404, 'No such address.');
});

// ---------------------------------------------------------------- meeting socket
// The app's socket library waits pingTimeout from its own ping, so it needs the 60 s of the servers of its day.
const io = new Server(server, { allowEIO3: true, pingTimeout: 60000, cors: { origin: '*' } });
// The app's socket library (Engine.IO protocol 3) reads the text of a polling payload as UTF-8
// bytes written one character each, as the servers of its day wrote it.
io.engine.on('connection', (socket) => {
  if (socket.protocol !== 3 || socket.transport.name !== 'polling') return;
  const parser = socket.transport.parser;
  const asBytes = (packet) => (typeof packet.data === 'string' ? Object.assign({}, packet, { data: Buffer.from(packet.data, 'utf8').toString('latin1') }) : packet);
  socket.transport.parser = Object.assign({}, parser, { encodePayload: (packets, binary, done) => parser.encodePayload(packets.map(asBytes), binary, done) });
});
require('./meeting')(io, { data, meetings, leaveGraceMs });

server.listen(port, '127.0.0.1', () => console.log(`stub server on http://127.0.0.1:${port}`));
