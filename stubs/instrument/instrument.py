#!/usr/bin/env python3
"""Stand-in for an instrument on a serial line (AquaLab, AquaSorp, Ech2o loggers, Pawkit).

Opens a pseudo-terminal, prints the port name for the host side as its first output line (and
links LINK to it when given), greets with a prompt as a device just switched on, then answers the
line protocol of the BelviVex classes: a command ends with CR; the instrument echoes the command
line, sends the reply lines, each ending with CR, then the prompt '>'; a bare CR gets the prompt
alone. The replies come from REPLYFILE: a line starting with '>' holds a command, the lines after
it are its reply lines (no reply holds '>', the prompt). A command the file lacks gets ERROR. The
stand-in stops when its standard input closes.

    python3 instrument.py REPLYFILE [LINK]
"""
import os
import select
import sys
import tty


def load(path):
    replies, lines = {}, None
    with open(path, 'rb') as f:
        text = f.read()
    for line in text[:-1].split(b'\n') if text.endswith(b'\n') else text.split(b'\n'):
        line = line.rstrip(b'\r')
        if line.startswith(b'>'):
            lines = replies.setdefault(line[1:].strip(), [])
        elif lines is not None:
            lines.append(line)
    return replies


def main():
    replies = load(sys.argv[1])
    master, slave = os.openpty()
    tty.setraw(slave)
    os.write(master, b'>')
    port = os.ttyname(slave)
    link = sys.argv[2] if len(sys.argv) > 2 else None
    if link:
        if os.path.lexists(link):
            os.remove(link)
        os.symlink(port, link)
    print(port, flush=True)
    pending = b''
    try:
        while True:
            ready = select.select([master, 0], [], [])[0]
            if 0 in ready and not os.read(0, 4096):
                break
            if master in ready:
                pending += os.read(master, 4096)
                while b'\r' in pending:
                    command, pending = pending.split(b'\r', 1)
                    command = command.strip(b'\n')
                    if not command.strip():
                        os.write(master, b'>')
                        continue
                    reply = replies.get(command.strip(), [b'ERROR'])
                    os.write(master, command + b'\r' + b''.join(line + b'\r' for line in reply) + b'>')
    finally:
        if link:
            os.remove(link)


if __name__ == '__main__':
    main()
