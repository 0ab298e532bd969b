// Stand-in for an SMPP 3.4 SMSC, on the npm package smpp: what the meldetec7 SMPP client talks to in tests and tries.
// node stubs/smpp.js --port N [--user U --password P]
'use strict';
const smpp = require('smpp');
const { options, log } = require('./common');

const opts = options();
const messages = new Map();
let nextId = 1;

function fields(pdu) {
	const shown = {};
	for (const key of ['system_id', 'source_addr', 'destination_addr', 'short_message', 'message_id', 'esm_class', 'registered_delivery', 'data_coding', 'message_state']) {
		if (pdu[key] !== undefined && pdu[key] !== '')
			shown[key] = key === 'short_message' && pdu[key].message !== undefined ? pdu[key].message : pdu[key];
	}
	if (pdu.dest_address)
		shown.dest_address = pdu.dest_address.map(d => d.destination_addr);
	return JSON.stringify(shown);
}

function line(pdu) {
	return pdu.command + ' seq=' + pdu.sequence_number + ' status=' + pdu.command_status + ' ' + fields(pdu);
}

function smscDate(date) {
	const two = n => String(n).padStart(2, '0');
	return two(date.getUTCFullYear() % 100) + two(date.getUTCMonth() + 1) + two(date.getUTCDate()) +
		two(date.getUTCHours()) + two(date.getUTCMinutes()) + two(date.getUTCSeconds()) + '000+';
}

const server = smpp.createServer(session => {
	let mode = null;
	session.on('pdu', pdu => log('in', line(pdu)));
	session.on('send', pdu => log('out', line(pdu)));
	session.on('error', () => {});

	function bind(kind) {
		return pdu => {
			const ok = (opts.user === null || pdu.system_id === opts.user) && (opts.password === null || pdu.password === opts.password);
			if (ok)
				mode = kind;
			session.send(pdu.response({ command_status: ok ? smpp.ESME_ROK : smpp.ESME_RINVPASWD, system_id: 'stub' }));
		};
	}
	session.on('bind_transceiver', bind('transceiver'));
	session.on('bind_transmitter', bind('transmitter'));
	session.on('bind_receiver', bind('receiver'));

	function accept(pdu, source, destination, text) {
		const id = String(nextId++);
		messages.set(id, { source, destination, text, submitted: new Date() });
		return id;
	}

	function followUp(pdu, id, source, destination) {
		if (mode === 'transmitter' || mode === null)
			return;
		const text = pdu.short_message && pdu.short_message.message !== undefined ? pdu.short_message.message : '';
		session.deliver_sm({ source_addr: destination, destination_addr: source, short_message: text });
		if (pdu.registered_delivery & 1) {
			const date = smscDate(messages.get(id).submitted).slice(0, 10);
			session.deliver_sm({ source_addr: destination, destination_addr: source, esm_class: 4,
				short_message: 'id:' + id + ' sub:001 dlvrd:001 submit date:' + date + ' done date:' + date + ' stat:DELIVRD err:000 text:' });
		}
	}

	function submit(pdu) {
		if (!pdu.destination_addr)
			return session.send(pdu.response({ command_status: smpp.ESME_RINVDSTADR }));
		const id = accept(pdu, pdu.source_addr, pdu.destination_addr);
		session.send(pdu.response({ message_id: id }));
		followUp(pdu, id, pdu.source_addr, pdu.destination_addr);
	}
	session.on('submit_sm', submit);
	session.on('data_sm', submit);
	session.on('submit_multi', pdu => {
		const destinations = (pdu.dest_address || []).map(d => d.destination_addr).filter(d => d);
		if (destinations.length === 0)
			return session.send(pdu.response({ command_status: smpp.ESME_RINVDSTADR }));
		const id = accept(pdu, pdu.source_addr, destinations.join(';'));
		session.send(pdu.response({ message_id: id }));
	});
	session.on('query_sm', pdu => {
		const message = messages.get(pdu.message_id);
		if (!message)
			return session.send(pdu.response({ command_status: smpp.ESME_RQUERYFAIL }));
		session.send(pdu.response({ message_id: pdu.message_id, final_date: message.cancelled ? '' : smscDate(message.submitted),
			message_state: message.cancelled ? 4 : 2, error_code: 0 }));
	});
	session.on('cancel_sm', pdu => {
		const message = messages.get(pdu.message_id);
		if (!message || message.cancelled)
			return session.send(pdu.response({ command_status: smpp.ESME_RCANCELFAIL }));
		message.cancelled = true;
		session.send(pdu.response());
	});
	session.on('enquire_link', pdu => session.send(pdu.response()));
	session.on('unbind', pdu => {
		session.send(pdu.response());
		mode = null;
	});
	session.on('unknown', pdu => session.send(pdu.response()));
});

server.listen(opts.port, '127.0.0.1', () => log('listening', String(server.address().port)));
