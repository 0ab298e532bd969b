// Shared by the SMSC stand-ins: command-line options and the one-line packet log.
'use strict';

function options(defaults) {
	const result = Object.assign({ port: 0, user: null, password: null }, defaults);
	const args = process.argv.slice(2);
	for (let i = 0; i < args.length; i += 2)
		result[args[i].replace(/^--/, '')] = args[i + 1];
	result.port = Number(result.port);
	return result;
}

function log(direction, text) {
	process.stdout.write(direction + ' ' + text + '\n');
}

function timestamp(date) {
	const two = n => String(n).padStart(2, '0');
	return two(date.getFullYear() % 100) + two(date.getMonth() + 1) + two(date.getDate()) +
		two(date.getHours()) + two(date.getMinutes()) + two(date.getSeconds());
}

module.exports = { options, log, timestamp };
