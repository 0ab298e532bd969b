// Stand-in for a UCP (EMI) SMSC, written from what the meldetec7 UCP client sends and reads:
// what SMSCclientUCP talks to in tests and tries.
// node stubs/ucp.js --port N [--user U --password P] [--inbound HOST:PORT]
// Packet: STX, TRN/LEN/O-R/OT/, '/'-separated fields, checksum, ETX.
// With --inbound, deliveries (52) and notifications (53) go over a connection this stand-in opens to HOST:PORT.
'use strict';
const net = require('net');
const { options, log } = require('./common');

const opts = options({ inbound: null });
const STX = '\x02', ETX = '\x03';
const SYNTAX_ERROR = '02', NOT_SUPPORTED = '03', NOT_ALLOWED = '04', BAD_ADDRESS = '06', AUTHENTICATION_FAILURE = '07';
const FIELDS = 33, AdC = 0, OAdC = 1, NRq = 3, SCTS = 14, Dst = 15, Rsn = 16, DSCTS = 17, MT = 18, NB = 19, Msg = 20, XSer = 30;
const messages = [];

function frame(trn, kind, operation, data) {
	const head = String(trn).padStart(2, '0') + '/' + String(16 + data.length).padStart(5, '0') + '/' + kind + '/' + String(operation).padStart(2, '0') + '/';
	let sum = 0;
	for (const byte of Buffer.from(head + data, 'latin1'))
		sum = (sum + byte) & 0xff;
	return head + data + sum.toString(16).toUpperCase().padStart(2, '0');
}

function parse(text) {
	const parts = text.split('/');
	return { trn: Number(parts[0]), kind: parts[2], operation: Number(parts[3]), fields: parts.slice(4, -1) };
}

function stamp(date) {
	const two = n => String(n).padStart(2, '0');
	return two(date.getDate()) + two(date.getMonth() + 1) + two(date.getFullYear() % 100) + two(date.getHours()) + two(date.getMinutes()) + two(date.getSeconds());
}

const ira = text => Buffer.from(text, 'latin1').toString('hex').toUpperCase();
const fromIra = hex => Buffer.from(hex, 'hex').toString('latin1');

function connection(socket, name) {
	let pending = '', trn = 0;
	const link = {
		send(text) {
			log('out', text);
			socket.write(STX + text + ETX, 'latin1');
		},
		request(operation, fields) {
			trn = (trn + 1) % 100;
			link.send(frame(trn, 'O', operation, fields.join('/') + '/'));
		},
		socket,
	};
	socket.on('data', data => {
		pending += data.toString('latin1');
		let end;
		while ((end = pending.indexOf(ETX)) >= 0) {
			const text = pending.slice(pending.indexOf(STX) + 1, end);
			pending = pending.slice(end + 1);
			log('in', text);
			link.onPacket(parse(text));
		}
	});
	socket.on('error', () => {});
	return link;
}

let inbound = null;
function inboundLink(fallback, then) {
	if (!opts.inbound)
		return then(fallback);
	if (inbound && !inbound.socket.destroyed)
		return then(inbound);
	const [host, port] = opts.inbound.split(':');
	const socket = net.connect(Number(port), host, () => then(inbound));
	inbound = connection(socket, 'inbound');
	inbound.onPacket = () => {};
	socket.on('error', () => log('inbound', 'unreachable'));
}

const server = net.createServer(socket => {
	const link = connection(socket, 'session');
	let loggedIn = opts.password === null;
	link.onPacket = packet => {
		const f = packet.fields;
		const ack = sm => link.send(frame(packet.trn, 'R', packet.operation, 'A//' + sm + '/'));
		const nack = (code, sm) => link.send(frame(packet.trn, 'R', packet.operation, 'N/' + code + '/' + sm + '/'));
		if (packet.kind === 'R')
			return;
		switch (packet.operation) {
		case 60:
			loggedIn = (opts.user === null || f[0] === opts.user) && fromIra(f[4] || '') === opts.password;
			return loggedIn ? ack('') : nack(AUTHENTICATION_FAILURE, 'Authentication failure');
		case 31:
		case 1:
			return ack('');
		case 51: {
			if (f.length !== FIELDS)
				return nack(SYNTAX_ERROR, 'Syntax error');
			if (!loggedIn)
				return nack(AUTHENTICATION_FAILURE, 'Not logged in');
			if (!f[AdC])
				return nack(BAD_ADDRESS, 'AdC invalid');
			const now = new Date(), scts = stamp(now);
			messages.push({ adc: f[AdC], oadc: f[OAdC], scts });
			ack(f[AdC] + ':' + scts);
			inboundLink(link, out => {
				const echo = Array(FIELDS).fill('');
				echo[AdC] = f[OAdC];
				echo[OAdC] = f[AdC];
				echo[SCTS] = scts;
				for (const i of [MT, NB, Msg, XSer])
					echo[i] = f[i];
				out.request(52, echo);
				if (f[NRq] === '1') {
					const note = Array(FIELDS).fill('');
					note[AdC] = f[OAdC];
					note[OAdC] = f[AdC];
					note[SCTS] = scts;
					note[Dst] = '0';
					note[Rsn] = '000';
					note[DSCTS] = stamp(new Date());
					note[MT] = '3';
					note[Msg] = ira('Message for ' + f[AdC] + ' delivered');
					out.request(53, note);
				}
			});
			return;
		}
		case 55:
		case 56: {
			const at = messages.findIndex(m => m.adc === f[AdC] && m.oadc === f[OAdC] && (!f[SCTS] || m.scts === f[SCTS]));
			if (at < 0)
				return nack(NOT_ALLOWED, 'Message not found');
			const message = messages[at];
			if (packet.operation === 56)
				messages.splice(at, 1);
			return ack(message.adc + ':' + message.scts);
		}
		default:
			return nack(NOT_SUPPORTED, 'Operation not supported');
		}
	};
});

server.listen(opts.port, '127.0.0.1', () => log('listening', String(server.address().port)));
