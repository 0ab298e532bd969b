// Stand-in for a CIMD2 SMSC, written from the packets that the meldetec7 CIMD2 client sends and reads:
// what SMSCclientCIMD2 talks to in tests and tries.
// node stubs/cimd2.js --port N [--user U --password P]
// Packet: STX, "OO:NNN" TAB, fields "FFF:value" TAB, two hex digits of checksum, ETX.
'use strict';
const net = require('net');
const { options, log, timestamp } = require('./common');

const opts = options();
const STX = '\x02', ETX = '\x03', TAB = '\t';
const INVALID_LOGIN = 100, NOT_LOGGED_IN = 3, BAD_DESTINATION = 300, UNKNOWN_OPERATION = 1;

function encode(operation, number, fields) {
	let text = STX + String(operation).padStart(2, '0') + ':' + String(number).padStart(3, '0') + TAB;
	for (const [code, value] of fields)
		text += String(code).padStart(3, '0') + ':' + value + TAB;
	let sum = 0;
	for (const byte of Buffer.from(text, 'latin1'))
		sum = (sum + byte) & 0xff;
	return text + sum.toString(16).toUpperCase().padStart(2, '0') + ETX;
}

function decode(text) {
	const parts = text.slice(1, -1).split(TAB);
	const [operation, number] = parts[0].split(':').map(Number);
	const fields = new Map();
	for (const part of parts.slice(1, -1)) {
		const at = part.indexOf(':');
		fields.set(Number(part.slice(0, at)), part.slice(at + 1));
	}
	return { operation, number, fields };
}

const server = net.createServer(socket => {
	let pending = '', loggedIn = false, number = 0;
	function send(operation, packetNumber, fields) {
		const text = encode(operation, packetNumber, fields);
		log('out', text.slice(1, -4).split(TAB).join(' '));
		socket.write(Buffer.from(text, 'latin1'));
	}
	function request(operation, fields) {
		number = (number + 2) % 256;
		send(operation, number, fields);
	}
	function handle(packet) {
		const f = packet.fields, reply = (fields) => send(packet.operation + 50, packet.number, fields);
		switch (packet.operation) {
		case 1:
			loggedIn = (opts.user === null || f.get(10) === opts.user) && (opts.password === null || f.get(11) === opts.password);
			return reply(loggedIn ? [] : [[900, INVALID_LOGIN]]);
		case 2:
			loggedIn = false;
			return reply([]);
		case 40:
			return reply([]);
		case 3: {
			if (!loggedIn)
				return reply([[900, NOT_LOGGED_IN]]);
			if (!f.get(21))
				return reply([[900, BAD_DESTINATION]]);
			const stamp = timestamp(new Date());
			reply([[21, f.get(21)], [60, stamp]]);
			const echo = [[21, f.get(23) || f.get(27) || ''], [23, f.get(21)]];
			for (const code of [30, 32, 33, 34])
				if (f.has(code))
					echo.push([code, f.get(code)]);
			request(20, echo.concat([[60, stamp]]));
			if (f.has(56))
				request(23, [[21, f.get(21)], [60, stamp], [61, 4], [63, stamp]]);
			return;
		}
		case 70:
		case 73:
			return;
		default:
			return send(99, packet.number, [[900, UNKNOWN_OPERATION]]);
		}
	}
	socket.on('data', data => {
		pending += data.toString('latin1');
		let end;
		while ((end = pending.indexOf(ETX)) >= 0) {
			const text = pending.slice(pending.indexOf(STX), end + 1);
			pending = pending.slice(end + 1);
			log('in', text.slice(1, -4).split(TAB).join(' '));
			handle(decode(text));
		}
	});
	socket.on('error', () => {});
});

server.listen(opts.port, '127.0.0.1', () => log('listening', String(server.address().port)));
