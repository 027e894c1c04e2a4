#!/usr/bin/env python3
"""STAND-IN for the hand and fingerprint readers (not a real device), for the RecogSys.RdrAccess
replacement in stubs/RdrAccess to talk to.

Protocol, shared with stubs/RdrAccess/RdrAccess.cs: ASCII lines that end in \\n.
  request  <seq> <family> <address> STATUS
           <seq> <family> <address> DATABANK <offset>
           family: RSI_READER_FAMILY_HANDKEY or RSI_READER_FAMILY_FINGERKEY;
           address: the address byte as the caller set it, in decimal.
  reply    the request followed by " OK"; none when no reader of that family has that address.
A hand reader n has address byte n, a fingerprint reader n the ASCII digit byte ord('0') + n.
On the modem line, "ATDT<number>\\r" is answered "CONNECT\\r\\n" for --phone and "NO CARRIER\\r\\n"
otherwise; requests there are answered only while connected.

Lines: TCP on 127.0.0.1:3001, a serial line linked as COM3 and a modem line linked as COM4 in the
working folder. Each request is printed, one line each.
  python3 stubs/reader_standin.py --hand 3 --finger 5 --phone 5551234567
"""
import argparse, os, pty, re, signal, socket, sys, threading, tty

HAND, FINGER = "RSI_READER_FAMILY_HANDKEY", "RSI_READER_FAMILY_FINGERKEY"


def serve(name, read, write, readers, phone=None):
    connected, pending = phone is None, b""
    while True:
        try:
            data = read()
        except OSError:
            return
        if not data:
            return
        *lines, pending = re.split(rb"[\r\n]", pending + data)
        for line in (l.decode("ascii", "replace").strip() for l in lines):
            if not line:
                continue
            print(name, line, flush=True)
            if phone is not None and line.startswith("ATDT"):
                connected = line[4:] == phone
                write(b"CONNECT\r\n" if connected else b"NO CARRIER\r\n")
                continue
            words = line.split()
            if (connected and len(words) in (4, 5) and words[3] in ("STATUS", "DATABANK")
                    and (words[1], words[2]) in readers):
                write((line + " OK\n").encode())


def serial_line(link, readers, phone=None):
    master, slave = pty.openpty()
    tty.setraw(slave)  # the slave stays open here, so its raw mode holds between users
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    threading.Thread(target=serve, daemon=True, args=(
        link, lambda: os.read(master, 1024), lambda b: os.write(master, b), readers, phone)).start()


def main():
    parser = argparse.ArgumentParser(description="Reader stand-in")
    parser.add_argument("--hand", type=int, action="append", default=[], help="hand reader address")
    parser.add_argument("--finger", type=int, action="append", default=[], help="fingerprint reader address")
    parser.add_argument("--phone", default="5551234567", help="number the modem line answers")
    args = parser.parse_args()
    readers = {(HAND, str(n)) for n in args.hand} | {(FINGER, str(ord("0") + n)) for n in args.finger}

    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    server = socket.create_server(("127.0.0.1", 3001))
    try:
        serial_line("COM3", readers)
        serial_line("COM4", readers, args.phone)
        print("reader stand-in ready", flush=True)
        while True:
            conn, _ = server.accept()
            threading.Thread(target=serve, daemon=True,
                             args=("TCP", lambda c=conn: c.recv(1024), conn.sendall, readers)).start()
    finally:
        for link in ("COM3", "COM4"):
            if os.path.lexists(link):
                os.remove(link)


if __name__ == "__main__":
    main()
