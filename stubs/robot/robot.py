#!/usr/bin/env python3
"""Stand-in for the robot (a device on a serial port): answers the station's wire protocol on one
end of a socat pty pair from its own state, and prints each request it receives.
Usage: robot.py PTY ROBOT_TYPE ROBOT_SERIAL MAINBOARD_SERIAL"""
import os, struct, sys

(CONFIGURATION, TELEMETRY, MISCELLANEOUS, A2D, EEPROM_PARAM_GET, EEPROM_PARAM_GET_DEFAULT, EEPROM_PARAM_SET,
 EEPROM_STRING_GET, EEPROM_STRING_SET, FACTORY_DEFAULT, BIT_START, BIT_RESULT, FAKE_BUTTON_PRESS,
 AUTOMATIC_OPERATION) = range(1, 15)

path, robot_type, robot_serial, mainboard_serial = sys.argv[1], int(sys.argv[2]), sys.argv[3], sys.argv[4]
defaults = [100 + i for i in range(16)]
params = list(defaults)
strings = {}
# temperature, battery (mV), motor and tool current (mA); BIT limits: a reading above one is an error
readings = [25, 12600, 300, 750]
bit_limits = [60, 16800, 1000, 1000]


def numbers(values):
    return b"".join(struct.pack("<i", value) for value in values)


def frame(message_id, data=b""):
    packet = bytes([0xAA, len(data) + 7, 0x1E, message_id, 0, 0]) + data
    return packet + bytes([sum(packet) & 0xFF])


def bit_result(test_type, data):
    limits = list(bit_limits)
    for i in range(5, len(data) - 4, 5):
        limits[data[i]] = struct.unpack_from("<i", data, i + 1)[0]
    errors = sum(1 << i for i, reading in enumerate(readings) if reading > limits[i])
    warnings = sum(1 << i for i, reading in enumerate(readings) if limits[i] * 0.9 < reading <= limits[i])
    outputs = ";".join("reading%d=%d" % (i, reading) for i, reading in enumerate(readings))
    return frame(BIT_RESULT, bytes([test_type]) + data[1:5] + numbers([errors, warnings]) + outputs.encode())


def answer(message_id, data):
    if message_id == CONFIGURATION:
        return [frame(message_id, numbers([robot_type, 7, 3, 1, 120, 4, 15, 2, 9, 5])
                      + robot_serial.encode() + b"\0" + mainboard_serial.encode() + b"\0")]
    if message_id == TELEMETRY:
        return [frame(message_id, numbers(readings))]
    if message_id == MISCELLANEOUS:
        return [frame(message_id, numbers([data[0], sum(data[1:])]))]
    if message_id == A2D:
        return [frame(message_id, numbers([reading * 1023 // 20000 for reading in readings]))]
    if message_id == EEPROM_PARAM_GET:
        return [frame(message_id, numbers([params[data[0]]]))]
    if message_id == EEPROM_PARAM_GET_DEFAULT:
        return [frame(message_id, numbers(defaults))]
    if message_id == EEPROM_PARAM_SET:
        params[data[0]] = struct.unpack_from("<I", data, 1)[0]
    elif message_id == EEPROM_STRING_GET:
        return [frame(message_id, data[:1] + strings.get(data[0], b""))]
    elif message_id == EEPROM_STRING_SET:
        strings[data[0]] = data[1:]
    elif message_id == FACTORY_DEFAULT:
        if data[0] == 0:
            params[:] = defaults
        else:
            strings.clear()
    elif message_id == BIT_START:
        return [frame(message_id), bit_result(data[0], data)]
    elif message_id not in (FAKE_BUTTON_PRESS, AUTOMATIC_OPERATION):
        return []
    return [frame(message_id)]


port = os.open(path, os.O_RDWR | os.O_NOCTTY)
received = b""
while True:
    received += os.read(port, 256)
    while len(received) >= 7:
        if received[0] != 0xAA:
            received = received[1:]
            continue
        length = received[1]
        if len(received) < length:
            break
        packet, received = received[:length], received[length:]
        if sum(packet[:-1]) & 0xFF != packet[-1]:
            continue
        print("request %d %s" % (packet[3], packet[6:-1].hex()), flush=True)
        for reply in answer(packet[3], packet[6:-1]):
            os.write(port, reply)
