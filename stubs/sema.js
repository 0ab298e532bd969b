// Stand-in for a SEMA SMSC, written from the packet layout that the meldetec7 SEMA client writes and reads:
// what SMSCclientSEMA talks to in tests and tries.
// node stubs/sema.js --port N
// Packet: sequence (uint32 LE), kind (0 request, 1 response), command, 0 (uint16), body length (uint16 LE), body.
'use strict';
const net = require('net');
const { options, log, timestamp } = require('./common');

const opts = options();
const INIT = 11, SUBMIT = 0, DELIVER = 4, REPORT = 9;
const BAD_ADDRESS = 3, UNKNOWN_COMMAND = 255;
let nextId = 1;

function packet(sequence, kind, command, body) {
	const header = Buffer.alloc(10);
	header.writeUInt32LE(sequence, 0);
	header[4] = kind;
	header[5] = command;
	header.writeUInt16LE(body.length, 8);
	return Buffer.concat([header, body]);
}

function address(text, ton, npi) {
	const digits = Buffer.from((ton + 8).toString(16) + npi.toString(16) + text, 'latin1');
	return Buffer.concat([Buffer.from([digits.length]), digits]);
}

function readAddress(body, at) {
	const length = body[at];
	return { ton: parseInt(body.toString('latin1', at + 1, at + 2), 16) - 8, npi: parseInt(body.toString('latin1', at + 2, at + 3), 16),
		text: body.toString('latin1', at + 3, at + 1 + length), next: at + 1 + length };
}

function parseSubmit(body) {
	const senderLength = body[0];
	const sender = body.toString('latin1', 1, 1 + senderLength);
	const destination = readAddress(body, 1 + senderLength + 6);
	let at = destination.next + 1;
	const dcs = body[at], reportRequested = body[at + 1] !== 0, udhi = body[at + 3], septets = body[at + 4], octets = body[at + 5];
	const data = body.subarray(at + 6, at + 6 + (dcs === 0 ? octets : septets));
	return { sender, destination, dcs, reportRequested, udhi, septets, octets, data };
}

const server = net.createServer(socket => {
	let pending = Buffer.alloc(0), sequence = 1000, originator = null;
	function send(buffer, text) {
		log('out', text);
		socket.write(buffer);
	}
	function answer(request, body, text) {
		send(packet(request.sequence, 1, request.command, body), 'response-' + request.command + ' seq=' + request.sequence + ' ' + text);
	}
	function handle(request) {
		const body = request.body;
		if (request.kind === 0 && (request.command === DELIVER || request.command === REPORT))
			return log('in', 'ack-' + request.command + ' seq=' + request.sequence + ' status=' + body[0]);
		if (request.command === INIT) {
			const from = readAddress(body, 0);
			log('in', 'init seq=' + request.sequence + ' originator=' + from.text + ' ton=' + from.ton + ' npi=' + from.npi);
			if (!from.text)
				return answer(request, Buffer.from([BAD_ADDRESS]), 'status=' + BAD_ADDRESS);
			originator = from;
			return answer(request, Buffer.from([0]), 'status=0');
		}
		if (request.command === SUBMIT) {
			const message = parseSubmit(body);
			log('in', 'submit seq=' + request.sequence + ' sender=' + message.sender + ' destination=' + message.destination.text +
				' dcs=' + message.dcs + ' report=' + message.reportRequested + ' data=' + message.data.toString('hex'));
			if (!message.destination.text)
				return answer(request, Buffer.from([BAD_ADDRESS]), 'status=' + BAD_ADDRESS);
			const id = nextId++, now = new Date(), stamp = timestamp(now) + '00';
			const response = Buffer.alloc(5);
			response.writeUInt32LE(id, 1);
			answer(request, Buffer.concat([response, Buffer.from(stamp, 'latin1')]), 'status=0 id=' + id);
			const from = { text: message.sender, ton: originator ? originator.ton : 1, npi: originator ? originator.npi : 1 };
			const echo = Buffer.concat([address(message.destination.text, message.destination.ton, message.destination.npi), Buffer.alloc(4),
				address(from.text, from.ton, from.npi), Buffer.from([message.dcs, 0, message.udhi, message.septets, message.octets]), message.data]);
			send(packet(sequence++, 0, DELIVER, echo), 'deliver seq=' + (sequence - 1));
			if (message.reportRequested) {
				const idBytes = Buffer.alloc(4);
				idBytes.writeUInt32LE(id, 0);
				const report = Buffer.concat([address(message.destination.text, message.destination.ton, message.destination.npi), Buffer.alloc(5), idBytes,
					Buffer.from(stamp, 'latin1'), Buffer.from([0]), Buffer.from(stamp, 'latin1'), address(from.text, from.ton, from.npi)]);
				send(packet(sequence++, 0, REPORT, report), 'report seq=' + (sequence - 1) + ' id=' + id);
			}
			return;
		}
		log('in', 'unknown-' + request.command + ' seq=' + request.sequence);
		answer(request, Buffer.from([UNKNOWN_COMMAND]), 'status=' + UNKNOWN_COMMAND);
	}
	socket.on('data', data => {
		pending = Buffer.concat([pending, data]);
		while (pending.length >= 10 && pending.length >= 10 + pending.readUInt16LE(8)) {
			const length = 10 + pending.readUInt16LE(8);
			handle({ sequence: pending.readUInt32LE(0), kind: pending[4], command: pending[5], body: pending.subarray(10, length) });
			pending = pending.subarray(length);
		}
	});
	socket.on('error', () => {});
});

server.listen(opts.port, '127.0.0.1', () => log('listening', String(server.address().port)));
