#!/usr/bin/env python3
"""SMTP receiver for the tests: accepts every message (any AUTH is accepted) and writes each one
to OUTDIR as <time>-<n>.eml. Usage: smtp-sink.py HOST PORT OUTDIR"""
import itertools
import os
import socketserver
import sys
import time

counter = itertools.count(1)


class Handler(socketserver.StreamRequestHandler):
    def reply(self, line):
        self.wfile.write((line + "\r\n").encode())

    def handle(self):
        self.reply("220 welvera-test SMTP sink")
        sender, rcpts = None, []
        while True:
            raw = self.rfile.readline()
            if not raw:
                return
            line = raw.decode("utf-8", "replace").rstrip("\r\n")
            verb = line.split(" ", 1)[0].upper()
            if verb == "EHLO":
                self.reply("250-welvera-test")
                self.reply("250-AUTH PLAIN LOGIN")
                self.reply("250 8BITMIME")
            elif verb == "HELO":
                self.reply("250 welvera-test")
            elif verb == "AUTH":
                parts = line.split()
                if parts[1].upper() == "LOGIN":
                    for prompt in ("VXNlcm5hbWU6", "UGFzc3dvcmQ6"):
                        self.reply("334 " + prompt)
                        self.rfile.readline()
                elif len(parts) < 3:
                    self.reply("334 ")
                    self.rfile.readline()
                self.reply("235 2.7.0 Authentication successful")
            elif verb == "MAIL":
                sender, rcpts = line[10:].strip(), []
                self.reply("250 OK")
            elif verb == "RCPT":
                rcpts.append(line[8:].strip())
                self.reply("250 OK")
            elif verb == "DATA":
                self.reply("354 End data with <CR><LF>.<CR><LF>")
                body = []
                while True:
                    raw = self.rfile.readline()
                    if not raw or raw in (b".\r\n", b".\n"):
                        break
                    body.append(raw[1:] if raw.startswith(b"..") else raw)
                name = "%d-%d.eml" % (time.time() * 1000, next(counter))
                with open(os.path.join(self.server.outdir, name), "wb") as f:
                    f.write(("X-Sink-From: %s\r\nX-Sink-To: %s\r\n" % (sender, ", ".join(rcpts))).encode())
                    f.writelines(body)
                self.reply("250 OK queued as " + name)
            elif verb in ("RSET", "NOOP"):
                self.reply("250 OK")
            elif verb == "QUIT":
                self.reply("221 Bye")
                return
            else:
                self.reply("502 Command not implemented")


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    host, port, outdir = sys.argv[1], int(sys.argv[2]), sys.argv[3]
    os.makedirs(outdir, exist_ok=True)
    server = Server((host, port), Handler)
    server.outdir = outdir
    server.serve_forever()
