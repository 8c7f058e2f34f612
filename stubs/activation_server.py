#!/usr/bin/env python3
"""Stand-in for the station-activation server, a licence server, on loopback only.

It shouts 01 02 03 04 to 127.0.0.1 on UDP 51385, the port the program listens on, and accepts
TCP on 127.0.0.1:51386, the port the program connects to. It reads each activation request and
always refuses it: it answers nothing and closes the connection. It prints one line a request.
It stops by itself after five minutes.
"""
import socket
import threading
import time


def shout():
    udp = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    for _ in range(600):
        udp.sendto(bytes([1, 2, 3, 4]), ('127.0.0.1', 51385))
        time.sleep(0.5)


threading.Thread(target=shout, daemon=True).start()
server = socket.create_server(('127.0.0.1', 51386))
server.settimeout(300)
print('listening', flush=True)
while True:
    conn, _ = server.accept()
    with conn:
        conn.settimeout(10)
        data = b''
        try:
            while chunk := conn.recv(4096):
                data += chunk
                conn.settimeout(0.5)
        except socket.timeout:
            pass
        # The request frame: FF FF, STX, frame#, length (2), header CRC (2), then the command.
        command = data[8] if len(data) > 8 else 0
        print('refused request %02X of %d bytes' % (command, len(data)), flush=True)
