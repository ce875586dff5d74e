#!/usr/bin/env python3
"""Stand-in for the device and the pipe server that serves it, which cannot be had here.

It listens on the Unix socket that the program's pipe \\\\.\\pipe\\NAME stands for (/tmp/NAME, see
stubs/win32/kernel32.c) and answers one JSON request per connection, then closes it:

  {"cmd": "deviceInfo"}                      -> {"error": 0, "hwver": H, "fwver": F}
  {"cmd": "airspacesRead", "path": P, "mode": M}
      writes the stored airspaces file to P, only its metadata header for mode 0, the whole file
      for mode 1; {"error": 1, ...} when none is stored
  {"cmd": "airspacesWrite", "path": P}       -> stores a copy of the file P as the airspaces file
  {"cmd": "firmwareWrite", "path": P}        -> stores a copy of the file P as the firmware

What it stores lives in the --store folder; every other reply is {"error": 1, "message": ...}.
Standard library only.

Usage: python3 stubs/device.py [--pipe NAME] [--hw H] [--fw F] [--store DIR]
"""
import argparse
import json
import os
import shutil
import socket

HERE = os.path.dirname(os.path.abspath(__file__))
# Version, segment count, upload date, 256-byte name, 32-byte hash, 2000-byte description.
METADATA_SIZE = 4 + 4 + 4 + 256 + 32 + 2000


class Device:
    def __init__(self, hw, fw, store):
        self.hw, self.fw, self.store = hw, fw, store
        os.makedirs(store, exist_ok=True)
        self.airspaces = os.path.join(store, "airspaces.as")
        self.firmware = os.path.join(store, "firmware.bin")

    def handle(self, request):
        cmd = request.get("cmd")
        if cmd == "deviceInfo":
            return {"error": 0, "hwver": self.hw, "fwver": self.fw}
        if cmd == "airspacesRead":
            if not os.path.exists(self.airspaces):
                return {"error": 1, "message": "no airspaces stored"}
            with open(self.airspaces, "rb") as f:
                data = f.read(METADATA_SIZE) if request.get("mode") == 0 else f.read()
            with open(request["path"], "wb") as f:
                f.write(data)
            return {"error": 0}
        if cmd == "airspacesWrite":
            shutil.copyfile(request["path"], self.airspaces)
            return {"error": 0}
        if cmd == "firmwareWrite":
            shutil.copyfile(request["path"], self.firmware)
            return {"error": 0}
        return {"error": 1, "message": "unknown request"}


def read_request(connection):
    """Reads until the bytes received form one JSON text."""
    data = b""
    while True:
        chunk = connection.recv(65536)
        if not chunk:
            raise ValueError("connection closed before a whole request")
        data += chunk
        try:
            return json.loads(data.decode("utf-8"))
        except ValueError:
            continue


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--pipe", default="AscentDevice")
    parser.add_argument("--hw", type=int, default=2)
    parser.add_argument("--fw", type=int, default=1060)
    parser.add_argument("--store", default=os.path.join(HERE, "device-store"))
    args = parser.parse_args()
    device = Device(args.hw, args.fw, args.store)

    path = "/tmp/" + args.pipe
    if os.path.exists(path):
        os.unlink(path)
    server = socket.socket(socket.AF_UNIX, socket.SOCK_STREAM)
    server.bind(path)
    server.listen(5)
    print("device.py listening on " + path, flush=True)
    while True:
        connection, _ = server.accept()
        with connection:
            try:
                reply = device.handle(read_request(connection))
            except (ValueError, KeyError, OSError) as error:
                reply = {"error": 1, "message": str(error)}
            connection.sendall(json.dumps(reply).encode("utf-8"))


if __name__ == "__main__":
    main()
