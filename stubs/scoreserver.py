#!/usr/bin/env python3
"""Stand-in for the game's score server (a game's server is not rebuilt here): the three requests that
RankManager makes, answered from what was submitted, kept in memory while it runs.

    python3 stubs/scoreserver.py PORT

The game reaches it through http_proxy=http://127.0.0.1:PORT, so a request's path is the whole URL."""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

players = {}  # id -> (latest name, best score)


class Handler(BaseHTTPRequestHandler):
    def answer(self, code, text):
        body = text.encode('utf-8')
        self.send_response(code)
        self.send_header('Content-Type', 'text/plain; charset=utf-8')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        if not urlsplit(self.path).path.endswith('/vect/scoresubmit'):
            return self.answer(404, 'not found')
        length = int(self.headers.get('Content-Length', 0))
        form = parse_qs(self.rfile.read(length).decode('utf-8'), keep_blank_values=True)
        try:
            pid, name, score, auth = (form[key][0] for key in ('id', 'name', 'score', 'auth'))
            score = int(score)
            if int(auth) != ~score & 0xfff:
                return self.answer(403, 'auth does not match')
        except (KeyError, ValueError):
            return self.answer(400, 'bad submission')
        players[pid] = (name, max(score, players.get(pid, (name, score))[1]))
        self.answer(200, 'OK')

    def do_GET(self):
        path = urlsplit(self.path).path
        ranked = sorted(players.items(), key=lambda player: -player[1][1])
        if path.endswith('/vect/score_top_100.dat'):
            return self.answer(200, ''.join('%s|%s|%d\n' % (pid, name, score) for pid, (name, score) in ranked[:100]))
        if path.endswith('/vect/score_total.dat'):
            scores = [score for _, (_, score) in ranked]
            lines = ('%d|%d\n' % (score, 1 + sum(1 for other in scores if other > score)) for score in sorted(set(scores), reverse=True))
            return self.answer(200, ''.join(lines))
        self.answer(404, 'not found')


if __name__ == '__main__':
    HTTPServer(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 8090), Handler).serve_forever()
