#!/usr/bin/env python3
"""Stand-in for the Harvester's box, not the real device: a 20x2 LCD, a four-way USB switch and
four LEDs on a serial port, driven by LcdUsbController.

It opens a pseudo-terminal and links it as COM1 in the run folder (Mono opens a port name as a
path). It decodes what LcdUsbController sends: 0x0C clears; 0x01 or 0x02, two position bytes, then
text, writes line 1 or 2; 0x80 and a mask sets the USB channels; 0x82 and a mask sets the LEDs,
and prints the LCD's two lines and the USB and LED state whenever they change. When the USB mask
selects encoder N it links the drive path (E:\\ in the run folder) to the folder encoders/N beside
it, and removes the link when the USB channels go off. It makes no recordings: put .mpg and .jpg
files into encoders/N.

usage: box.py RUN_FOLDER [DRIVE_NAME]
"""
import os
import pty
import sys
import tty

run = os.path.abspath(sys.argv[1])
drive = os.path.join(run, sys.argv[2] if len(sys.argv) > 2 else "E:\\")
port = os.path.join(run, "COM1")

master, slave = pty.openpty()
tty.setraw(slave)
for link in (port, drive):
    if os.path.islink(link):
        os.remove(link)
os.symlink(os.ttyname(slave), port)

lines = [" " * 20, " " * 20]
usb = led = 0
shown = None


def switch_usb(mask):
    if os.path.islink(drive):
        os.remove(drive)
    for n in range(4):
        if mask & (1 << n):
            os.symlink(os.path.join(run, "encoders", str(n + 1)), drive)
            break


def show():
    global shown
    state = (tuple(lines), usb, led)
    if state != shown:
        shown = state
        print("LCD |%s|\nLCD |%s|\nUSB %s LED %s" % (lines[0], lines[1],
              [n + 1 for n in range(4) if usb & (1 << n)], [n + 1 for n in range(4) if led & (1 << n)]), flush=True)


command = None   # command byte waiting for its arguments
args = []
line = None      # LCD line the text goes to
column = 0
while True:
    for b in os.read(master, 1024):
        if command is not None:
            args.append(b)
            if command == 0x80 and len(args) == 1:
                usb = b
                switch_usb(usb)
            elif command == 0x82 and len(args) == 1:
                led = b
            elif command in (0x01, 0x02) and len(args) == 2:
                line, column = command - 1, 0
            else:
                continue
            command, args = None, []
        elif b in (0x01, 0x02, 0x80, 0x82):
            command, args, line = b, [], None
        elif b == 0x0C:
            lines = [" " * 20, " " * 20]
        elif line is not None and 0x20 <= b < 0x80 and column < 20:
            lines[line] = lines[line][:column] + chr(b) + lines[line][column + 1:]
            column += 1
    show()
