#!/usr/bin/env python3
"""Stand-in for the UAM safety laser scanner (a device; not part of the product).

It opens a pseudo-terminal, links its far end to a serial port name (default
/dev/ttyUSB0) and answers the commands OpticalWindowAdjuster sends, from the
state it keeps: serial number, user password, the parameters written with #CW,
setting mode, the contamination DA table, master-slave and lockout settings.
With developer mode 9 and a channel selected, #GT returns that channel's
contamination value at the DA value set: it falls as the DA value rises,
differs per channel and carries a little noise.

Mono's SerialPort needs stubs/serial_ioctl_shim.c preloaded to open the line.
"""
import argparse
import os
import pty
import random
import select
import signal
import sys
import tty

STX, ETX = "\x02", "\x03"
CHANNELS = 8
TABLE_LENGTH = 0x1000


def crc16(text):
    """CRC-16 (polynomial 0x1021, initial value 0) as four upper-case hex digits."""
    crc = 0
    for byte in text.encode("ascii"):
        crc ^= byte << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021) if crc & 0x8000 else (crc << 1)
        crc &= 0xFFFF
    return "%04X" % crc


class Sensor:
    def __init__(self, options):
        self.options = options
        self.params = {
            "serial_number": options.serial,
            "user_password": options.password,
            "diagnostic_mode": "000",
            "developer_mode": "000",
            "s_reserved_02": "00000",
        }
        for number in range(1, 6):
            self.params["reserved_%d" % number] = "00000"
        self.setting_mode = False
        self.flash_writing = False
        low = [1500 + 20 * channel for channel in range(CHANNELS)]
        high = [2000 + 30 * channel for channel in range(CHANNELS)]
        self.table = "".join("%04X" % value for value in low + high).ljust(TABLE_LENGTH, "0")
        self.save()

    def save(self):
        if self.options.state:
            lines = ["%s=%s" % item for item in self.params.items()]
            lines.append("setting_mode=%d" % self.setting_mode)
            lines.append("low=" + ",".join(str(value) for value in self.table_values(0)))
            lines.append("high=" + ",".join(str(value) for value in self.table_values(CHANNELS)))
            with open(self.options.state + ".tmp", "w") as file:
                file.write("\n".join(lines) + "\n")
            os.replace(self.options.state + ".tmp", self.options.state)

    def table_values(self, first):
        return [int(self.table[4 * index:4 * index + 4], 16) for index in range(first, first + CHANNELS)]

    def contamination(self, channel, da_value):
        value = 400 + 15 * (channel - 1) - da_value // 5 + random.randint(-2, 2)
        return min(max(value, 0), 474)

    # ---- #-commands: command + parameters + "FFFF" + "\n"
    def sharp(self, message):
        command, body = message[:3], message[3:-5]
        status, data = "00", ""
        if command == "#IN":
            pass
        elif command == "#PD":
            self.setting_mode = True
        elif command == "#PE":
            self.setting_mode = False
        elif command == "#CR":
            if body in self.params:
                data = ":" + body + "=" + self.params[body]
            else:
                status = "01"
        elif command == "#CW":
            name, _, value = body.partition("=")
            if not self.setting_mode or name not in self.params:
                status = "01"
            else:
                self.params[name] = value
        elif command == "#GT":
            data = self.scan()
        else:
            status = "0E"
        reply = command + status + data
        return reply + crc16(reply) + "\n"

    def scan(self):
        channel = int(self.params["reserved_4"], 16)
        da_value = int(self.params["reserved_5"], 16)
        if int(self.params["developer_mode"], 16) == 9 and channel > 0:
            pairs = [(0, self.contamination(channel, da_value)) for _ in range(10)]
        else:
            pairs = [(3000 + random.randint(-5, 5), 1000 + random.randint(-20, 20)) for _ in range(10)]
        time_stamp = "%012X" % random.getrandbits(32)
        return ":" + time_stamp + ":" + "00" + "0000" + ":" + "".join("%04X%04X" % pair for pair in pairs)

    # ---- framed commands: STX + length + command + payload + CRC + ETX
    def safety(self, frame):
        command, payload = frame[5:7], frame[7:-5]
        if command == "SR" and payload == "07":
            flag = "01" if self.options.master_slave else "00"
            return self.frame("SR", "07", "00", flag + "00" + "00" + "00")
        if command == "AR" and payload == "01":
            lockout = "1" if self.options.lockout else "0"
            error_number = "01" if self.options.lockout else "00"
            head = "000" + lockout + error_number + lockout + "0" * 16 + "0" * 16
            distances = "".join("%04X" % (3000 + random.randint(-5, 5)) for _ in range(1081))
            levels = "".join("%04X" % (1000 + random.randint(-20, 20)) for _ in range(1081))
            return self.frame("AR", "01", "00", head + distances + levels)
        if command == "CR" and payload == "10":
            return self.frame("CR", "10", "00", self.table)
        if not self.setting_mode:
            return self.frame(command, payload[:2], "01", "")
        if command == "FS":
            self.flash_writing = True
            return self.frame("FS", payload, "00", "")
        if command == "CW" and payload[:2] == "10":
            data = payload[2:]
            if not self.flash_writing or len(data) != TABLE_LENGTH:
                return self.frame("CW", "10", "01", "")
            self.table = data
            # SafetyCW reads the status at 0x1001 and the CRC at 0x1003: the echoed data stands around them.
            body = "%04X" % (9 + TABLE_LENGTH + 2 + 4 + 1) + "CW" + "10" + data[:TABLE_LENGTH - 8] + "00"
            return STX + body + crc16(body) + data[TABLE_LENGTH - 8:] + ETX
        if command == "CC":
            return self.frame("CC", "00", "00" if self.flash_writing else "01", "")
        if command == "FE":
            self.flash_writing = False
            if payload == "01":
                self.reboot()
            return self.frame("FE", payload, "00", "")
        return self.frame(command, payload[:2], "0E", "")

    def frame(self, command, echo, status, data):
        body = command + echo + status + data
        text = "%04X" % (1 + 4 + len(body) + 4 + 1) + body
        return STX + text + crc16(text) + ETX

    def reboot(self):
        self.setting_mode = False

    def answer(self, message):
        reply = self.sharp(message) if message.startswith("#") else self.safety(message)
        self.save()
        return reply


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", default="/dev/ttyUSB0", help="port name to link to the pseudo-terminal")
    parser.add_argument("--serial", default="1234567", help="serial number")
    parser.add_argument("--password", default="12345678", help="user password (8 characters)")
    parser.add_argument("--master-slave", action="store_true", help="master-slave function on")
    parser.add_argument("--lockout", action="store_true", help="sensor in lockout")
    parser.add_argument("--state", help="file to write the sensor's state to, one name=value a line")
    options = parser.parse_args()

    sensor = Sensor(options)
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(options.port):
        os.remove(options.port)
    os.symlink(os.ttyname(slave), options.port)

    def stop(*_):
        if os.path.islink(options.port):
            os.remove(options.port)
        sys.exit(0)

    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)
    print("ready " + options.port, flush=True)

    buffer = ""
    while True:
        select.select([master], [], [])
        buffer += os.read(master, 65536).decode("ascii", "replace")
        while True:
            start = min([index for index in (buffer.find("#"), buffer.find(STX)) if index >= 0], default=-1)
            if start < 0:
                buffer = ""
                break
            buffer = buffer[start:]
            end = buffer.find("\n" if buffer[0] == "#" else ETX)
            if end < 0:
                break
            message, buffer = buffer[:end + 1], buffer[end + 1:]
            os.write(master, sensor.answer(message).encode("ascii"))


if __name__ == "__main__":
    main()
