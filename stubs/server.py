#!/usr/bin/env python3
"""Stand-in game server for trying the client: not the game, only its telnet side.

Listens on 127.0.0.1:4000 and takes one client at a time. Offers MCCP (version 2 unless
--mccp 1 or --mccp none) and starts compressing when the client answers DO. Each line typed on
standard input goes to the client in code page 1251 with CRLF; the two characters \\e stand
for ESC, so "\\e[1;33mЗападные ворота" sends a bright yellow line. Each line that the client
sends is printed.
"""
import argparse
import socket
import sys
import threading
import zlib

IAC, DONT, DO, WILL, SB, SE = 255, 254, 253, 251, 250, 240
START = {2: bytes([IAC, SB, 86, IAC, SE]), 1: bytes([IAC, SB, 85, WILL, SE])}


class Client:
    def __init__(self, sock, version):
        self.sock = sock
        self.version = version
        self.compressor = None
        self.lock = threading.Lock()

    def send(self, data, start=b""):
        with self.lock:
            if self.compressor:
                data = self.compressor.compress(data) + self.compressor.flush(zlib.Z_SYNC_FLUSH)
            self.sock.sendall(start + data)

    def answer(self, option, verb):
        # The start marker and the first compressed bytes go out in one write, as a real server does.
        if verb == DO and option == 84 + self.version and not self.compressor:
            with self.lock:
                self.compressor = zlib.compressobj()
            self.send("Сжатие MCCP включено.\r\n".encode("cp1251"), START[self.version])

    def read(self):
        line, command = bytearray(), []
        while True:
            data = self.sock.recv(4096)
            if not data:
                break
            for b in data:
                if command or b == IAC:
                    command.append(b)
                    if command == [IAC, IAC]:
                        line.append(IAC)
                        command = []
                    elif len(command) == 3 or (len(command) == 2 and command[1] < WILL):
                        if len(command) == 3:
                            self.answer(command[2], command[1])
                        command = []
                elif b == 10:
                    print("> " + line.decode("cp1251").rstrip("\r"), flush=True)
                    line = bytearray()
                else:
                    line.append(b)
        print("# client left", flush=True)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--mccp", choices=["1", "2", "none"], default="2")
    parser.add_argument("--port", type=int, default=4000)
    args = parser.parse_args()
    version = 0 if args.mccp == "none" else int(args.mccp)

    listener = socket.socket()
    listener.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    listener.bind(("127.0.0.1", args.port))
    listener.listen(1)
    clients = []

    def accept():
        while True:
            sock, _ = listener.accept()
            client = Client(sock, version)
            clients[:] = [client]
            print("# client connected", flush=True)
            if version:
                client.send(bytes([IAC, WILL, 84 + version]))
            threading.Thread(target=client.read, daemon=True).start()

    threading.Thread(target=accept, daemon=True).start()
    print("# listening on 127.0.0.1:%d, MCCP %s" % (args.port, args.mccp), flush=True)
    for text in sys.stdin:
        for client in clients:
            try:
                client.send((text.rstrip("\r\n").replace("\\e", "\x1b") + "\r\n").encode("cp1251", "replace").replace(b"\xff", b"\xff\xff"))
            except OSError:
                clients.remove(client)


if __name__ == "__main__":
    main()
