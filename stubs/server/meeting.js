// Stand-in for the meeting socket server: rooms "lm:{meeting hash}", each meeting's live state,
// and the replies and broadcasts the app needs. Clients emit "send" with
// {token: meeting hash, application, eventType, deviceDetails, user, data} and hear "receive".
'use strict';

const STREAM_SLOTS = 17;

module.exports = function meetingServer(io, { data, meetings, leaveGraceMs }) {
  const states = new Map();
  const pendingLeaves = new Map();

  function stateOf(meeting) {
    if (!states.has(meeting.hash)) {
      states.set(meeting.hash, {
        uuid: meeting.hash, owner: meeting.ownerInvite, presenter: meeting.ownerInvite,
        streams: new Array(STREAM_SLOTS).fill(null),
        settings: { background: 'default', customBackground: null },
        modules: {
          chat: { enabled: true, shouldUseBatchMode: false, history: [] },
          draw: { enabled: true, historyStep: 0, isWhiteboardVisible: false, history: [] },
          files: { enabled: true, history: [] },
          participants: { enabled: true, history: {} },
          mediaPresenter: { currentlyShowing: null, browser: { location: null, scrollTop: 0 }, presentations: { presentation: null, activeSlideNumber: 0 } },
          questions: { enabled: true, history: [] }
        }
      });
    }
    const state = states.get(meeting.hash);
    if (meeting.started) state.started = meeting.started.toISOString();
    if (meeting.end) state.finished = meeting.end.toISOString();
    return state;
  }

  const envelope = (eventType, msg, fields) => Object.assign({ application: 'lm', eventType, token: msg.token }, fields);
  const room = (hash) => `lm:${hash}`;
  const reply = (socket, eventType, msg, fields) => socket.emit('receive', envelope(eventType, msg, fields));
  const toRoom = (hash, eventType, msg, fields) => io.to(room(hash)).emit('receive', envelope(eventType, msg, fields));
  const toOthers = (socket, hash, eventType, msg, fields) => socket.to(room(hash)).emit('receive', envelope(eventType, msg, fields));
  const error = (socket, msg, code, message) => reply(socket, msg.eventType, msg, { error: { code, message } });

  function leave(meeting, participant, fromBlockEvent) {
    const state = stateOf(meeting);
    delete state.modules.participants.history[participant.inviteHash];
    state.streams = state.streams.map((s) => (s === participant.inviteHash ? null : s));
    toRoom(meeting.hash, 'participant:leave', { token: meeting.hash }, { user: participant, data: { fromBlockEvent } });
  }

  // Hands a participant whose socket dropped to the socket it came back on.
  function takeOver(socket, hash, inviteHash) {
    const key = hash + '/' + inviteHash;
    if (pendingLeaves.has(key)) clearTimeout(pendingLeaves.get(key).timer);
    pendingLeaves.delete(key);
    const participant = stateOf(meetings.get(hash)).modules.participants.history[inviteHash];
    if (participant) participant.socketId = socket.id;
    socket.data.participant = { hash, inviteHash };
    socket.join(room(hash));
  }

  // Each handler answers one event type; the sender's participant is "me" when it has joined.
  const handlers = {
    'meeting:validate-owner': (socket, msg, meeting) => {
      if (!meeting.ownerTokens.has(msg.user && msg.user.inviteHash)) return error(socket, msg, 'INVALID_OWNER_TOKEN', 'This launch link is not valid.');
      reply(socket, msg.eventType, msg, { token: meeting.hash, data: { ssid: meeting.ownerInvite } });
    },
    'participant:join': (socket, msg, meeting, state) => {
      const inviteHash = msg.user && msg.user.inviteHash;
      const isOwner = inviteHash === meeting.ownerInvite;
      const invite = meeting.invites.get(inviteHash);
      if (!isOwner && (!invite || invite.blocked)) return error(socket, msg, 'INVALID_USER', 'You are not invited to this meeting.');
      if (meeting.end) return error(socket, msg, 'MEETING_ENDED', 'This meeting has ended.');
      const participant = {
        socketId: socket.id, inviteHash, name: isOwner ? meeting.ownerName : invite.name, username: null, joined: new Date().toISOString(),
        isOwner, isCameraOn: false, isFullscreen: false, isMinimized: false, isPaused: false, isMuted: false,
        hasAllowedMediaAccess: isOwner, streamHasLocked: false, isPresenter: inviteHash === state.presenter, mobileType: msg.user.mobileType
      };
      state.modules.participants.history[inviteHash] = participant;
      socket.data.participant = { hash: meeting.hash, inviteHash };
      reply(socket, msg.eventType, msg, { user: participant });
      toRoom(meeting.hash, msg.eventType, msg, { user: participant, data: { currentMeetingState: state } });
    },
    'meeting:current-state': (socket, msg, meeting, state, me) => reply(socket, msg.eventType, msg, { user: me || msg.user, data: { meeting: state } }),
    'meeting:start': (socket, msg, meeting, state) => {
      meeting.started = new Date();
      toOthers(socket, meeting.hash, msg.eventType, msg, { user: msg.user, data: { currentMeetingState: stateOf(meeting) } });
    },
    'meeting:end': (socket, msg, meeting) => {
      meeting.end = new Date();
      toRoom(meeting.hash, msg.eventType, msg, { user: msg.user, data: msg.data });
    },
    'popup:chat:new-message': (socket, msg, meeting, state, me) => {
      const message = { text: msg.data && msg.data.text, timestamp: new Date().toISOString(), author: { inviteHash: me.inviteHash, name: me.name } };
      state.modules.chat.history.push(message);
      toRoom(meeting.hash, msg.eventType, msg, { user: me, data: { message } });
    },
    'popup:chat:clear': (socket, msg, meeting, state) => {
      state.modules.chat.history = [];
      toRoom(meeting.hash, msg.eventType, msg, { user: msg.user, data: msg.data });
    },
    'popup:chat:toggle-enabled': (socket, msg, meeting, state) => {
      state.modules.chat.enabled = !!(msg.data && msg.data.newEnabledState);
      toRoom(meeting.hash, msg.eventType, msg, { user: msg.user, data: { newEnabledState: state.modules.chat.enabled } });
    },
    'popup:participants:toggle-enabled': (socket, msg, meeting, state) => {
      state.modules.participants.enabled = !!(msg.data && msg.data.newEnabledState);
      const data = { newEnabledState: state.modules.participants.enabled };
      if (data.newEnabledState) data.currentMeetingState = state;
      toRoom(meeting.hash, msg.eventType, msg, { user: msg.user, data });
    },
    'participant:presenter:change': (socket, msg, meeting, state) => {
      const next = msg.data && msg.data.newPresenter && state.modules.participants.history[msg.data.newPresenter.inviteHash];
      if (!next) return error(socket, msg, 'INVALID_USER', 'That participant is not in the meeting.');
      for (const p of Object.values(state.modules.participants.history)) p.isPresenter = p === next;
      state.presenter = next.inviteHash;
      toRoom(meeting.hash, msg.eventType, msg, { user: msg.user, data: { newPresenter: next, currentMeetingState: state } });
    },
    'participant:block': (socket, msg, meeting, state) => {
      const blocked = msg.data && msg.data.participant && state.modules.participants.history[msg.data.participant.inviteHash];
      if (!blocked) return error(socket, msg, 'INVALID_USER', 'That participant is not in the meeting.');
      const invite = meeting.invites.get(blocked.inviteHash);
      if (invite) invite.blocked = true;
      toRoom(meeting.hash, msg.eventType, msg, { user: msg.user, data: { participant: blocked } });
      leave(meeting, blocked, true);
    },
    'participant:toggle-camera': (socket, msg, meeting, state) => {
      const d = msg.data || {};
      const who = d.participant && state.modules.participants.history[d.participant.inviteHash];
      if (who) {
        who.isCameraOn = !!d.newCameraState;
        state.streams = state.streams.map((s) => (s === who.inviteHash ? null : s));
        if (who.isCameraOn && d.podNumber >= 0 && d.podNumber < STREAM_SLOTS) state.streams[d.podNumber] = who.inviteHash;
      }
      toRoom(meeting.hash, msg.eventType, msg, { user: msg.user, data: d });
    },
    'participant:toggle-mute': (socket, msg, meeting, state) => {
      const who = msg.data && msg.data.participant && state.modules.participants.history[msg.data.participant.inviteHash];
      if (who) who.isMuted = !!msg.data.newMuteState;
      toOthers(socket, meeting.hash, msg.eventType, msg, { user: msg.user, data: msg.data });
    },
    'participant:toggle-pause': (socket, msg, meeting, state) => {
      const who = msg.data && msg.data.participant && state.modules.participants.history[msg.data.participant.inviteHash];
      if (who) who.isPaused = !!msg.data.newPauseState;
      toOthers(socket, meeting.hash, msg.eventType, msg, { user: msg.user, data: msg.data });
    },
    'lobby:background:change': (socket, msg, meeting, state) => {
      const d = msg.data || {};
      state.settings.background = d.newBackgroundName;
      if (d.newCustomBackground) state.settings.customBackground = d.newCustomBackground;
      toRoom(meeting.hash, msg.eventType, msg, { user: msg.user, data: d });
    },
    'media-presenter:presentation:start': (socket, msg, meeting, state) => {
      const presentation = msg.data && msg.data.presentation;
      state.modules.mediaPresenter.currentlyShowing = 'presentation';
      state.modules.mediaPresenter.presentations = { presentation, activeSlideNumber: 1 };
      toRoom(meeting.hash, msg.eventType, msg, { user: msg.user, data: { presentation, startSlide: 1 } });
    },
    'media-presenter:presentation:change-slide': (socket, msg, meeting, state) => {
      const slides = ((state.modules.mediaPresenter.presentations.presentation || {}).slides || []).length;
      const number = msg.data && msg.data.newSlideNumber;
      if (!(number >= 1 && number <= slides)) return error(socket, msg, 'INVALID_SLIDE', 'There is no such slide.');
      state.modules.mediaPresenter.presentations.activeSlideNumber = number;
      toRoom(meeting.hash, msg.eventType, msg, { user: msg.user, data: msg.data });
    },
    'media-presenter:presentation:end': (socket, msg, meeting, state) => {
      state.modules.mediaPresenter.currentlyShowing = null;
      state.modules.mediaPresenter.presentations = { presentation: null, activeSlideNumber: 0 };
      toRoom(meeting.hash, msg.eventType, msg, { user: msg.user, data: msg.data });
    },
    // The history is kept newest first, and historyStep counts the newest strokes undone: the
    // app replays the history in reverse, then undoes historyStep strokes.
    'whiteboard:draw': (socket, msg, meeting, state) => {
      const draw = state.modules.draw;
      draw.history = draw.history.slice(draw.historyStep);
      draw.history.unshift(msg.data);
      draw.historyStep = 0;
      toRoom(meeting.hash, msg.eventType, msg, { user: msg.user, data: msg.data });
    },
    'whiteboard:undo': (socket, msg, meeting, state) => {
      state.modules.draw.historyStep = Math.min(state.modules.draw.history.length, state.modules.draw.historyStep + 1);
      toRoom(meeting.hash, msg.eventType, msg, { user: msg.user });
    },
    'whiteboard:redo': (socket, msg, meeting, state) => {
      state.modules.draw.historyStep = Math.max(0, state.modules.draw.historyStep - 1);
      toRoom(meeting.hash, msg.eventType, msg, { user: msg.user });
    },
    'whiteboard:clear': (socket, msg, meeting, state) => {
      state.modules.draw.history = [];
      state.modules.draw.historyStep = 0;
      toRoom(meeting.hash, msg.eventType, msg, { user: msg.user });
    },
    'whiteboard:toggle-visibility': (socket, msg, meeting, state) => {
      state.modules.draw.isWhiteboardVisible = !!(msg.data && msg.data.newVisibleState);
      toOthers(socket, meeting.hash, msg.eventType, msg, { user: msg.user, data: msg.data });
    },
    'meeting:toggle-question-visibility': (socket, msg, meeting, state) => {
      state.modules.questions.enabled = !!(msg.data && msg.data.newVisibleState);
      toOthers(socket, meeting.hash, msg.eventType, msg, { user: msg.user, data: msg.data });
    },
    'meeting:ask-question': (socket, msg, meeting, state, me) => {
      const message = { text: msg.data && msg.data.text, author: me, timestamp: new Date().toISOString() };
      state.modules.questions.history.push(message);
      const owner = state.modules.participants.history[meeting.ownerInvite];
      if (owner) io.to(owner.socketId).emit('receive', envelope(msg.eventType, msg, { user: me, data: { message } }));
    }
  };

  io.on('connection', (socket) => {
    socket.on('subscribe', (name) => {
      socket.join(name);
      // A client that reconnects subscribes again, naming nobody: it takes over the room's dropped
      // participant only when there is just one. Otherwise its next "send", which names it, does.
      const dropped = [...pendingLeaves.values()].filter((pending) => room(pending.hash) === name);
      if (socket.data.participant || dropped.length !== 1) return;
      takeOver(socket, dropped[0].hash, dropped[0].inviteHash);
    });

    socket.on('send', (msg) => {
      if (!msg || typeof msg !== 'object') return;
      const meeting = meetings.get(msg.token);
      if (!meeting) return error(socket, msg, 'MEETING_NOT_FOUND', 'Meeting not found.');
      const device = msg.deviceDetails || {};
      if (!(device.version >= data.minimumAppVersion) || device.application !== 'live-meetings') {
        return error(socket, msg, 'INVALID_DEVICE_DETAILS', 'This version of the app is no longer supported. Please update it.');
      }
      if (!meeting.ownerName) meeting.ownerName = (data.accounts.find((a) => a.id === meeting.owner) || {}).name;
      const state = stateOf(meeting);
      const mine = socket.data.participant;
      let me = mine && mine.hash === meeting.hash ? state.modules.participants.history[mine.inviteHash] : null;
      const known = !me && msg.user && state.modules.participants.history[msg.user.inviteHash];
      const old = known && io.of('/').sockets.get(known.socketId);
      if (known && !(old && old.connected)) {
        // A participant whose connection dropped and came back on a new socket.
        me = known;
        takeOver(socket, meeting.hash, me.inviteHash);
      }
      const handler = handlers[msg.eventType];
      if (!handler) return toOthers(socket, meeting.hash, msg.eventType, msg, { user: msg.user, data: msg.data });
      if (!me && !['meeting:validate-owner', 'participant:join', 'meeting:current-state'].includes(msg.eventType)) {
        return error(socket, msg, 'NOT_JOINED', 'Join the meeting first.');
      }
      handler(socket, msg, meeting, state, me);
    });

    socket.on('disconnect', () => {
      const mine = socket.data.participant;
      if (!mine) return;
      const meeting = meetings.get(mine.hash);
      const participant = meeting && stateOf(meeting).modules.participants.history[mine.inviteHash];
      if (!participant || participant.socketId !== socket.id) return;
      const key = mine.hash + '/' + mine.inviteHash;
      pendingLeaves.set(key, Object.assign({}, mine, {
        timer: setTimeout(() => {
          pendingLeaves.delete(key);
          if (stateOf(meeting).modules.participants.history[mine.inviteHash] === participant) leave(meeting, participant, false);
        }, leaveGraceMs)
      }));
    });
  });
};
