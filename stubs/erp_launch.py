#!/usr/bin/env python3
"""Stand-in for the ERP's side of the launch protocol (not part of the program).

The ERP starts torteDor.exe with one argument: the connection string
MODE=...;name=<server>;database=...;uid=...;pwd=... as cp1250 bytes in hex,
scrambled in the form Program.DecodeParam.DecodeParamFX reverses:

  W <subst chars><cr char><lf char> W W <original chars> W <payload>

W is a marker char absent from the rest; in the payload every original char is
written as its substitute, CR and LF as the two chars after the substitutes.

  erp_launch.py --encode "MODE=send;name=..."   prints the parameter
  erp_launch.py "MODE=send;name=..." [exe]      runs mono <exe> <parameter>
"""
import os
import sys

MARKERS = "|~^`#"
SPARE = "!$%&*+,-/:<>?@[]{}0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz"


def encode(text):
    marker = next(c for c in MARKERS if c not in text)
    free = [c for c in SPARE if c not in text and c != marker]
    originals = "".join(c for c in "=;" if c in text)
    subst = "".join(free[:len(originals)])
    cr, lf = free[len(originals)], free[len(originals) + 1]
    payload = text.replace("\r", cr).replace("\n", lf)
    for o, s in zip(originals, subst):
        payload = payload.replace(o, s)
    plain = marker + subst + cr + lf + marker + marker + originals + marker + payload
    return plain.encode("cp1250").hex().upper()


def main(argv):
    if len(argv) >= 2 and argv[0] == "--encode":
        print(encode(argv[1]))
        return 0
    if not argv:
        print(__doc__)
        return 2
    exe = argv[1] if len(argv) > 1 else os.path.join(os.path.dirname(os.path.abspath(__file__)),
                                                   "..", "src", "bin", "Debug", "net48", "torteDor.exe")
    env = dict(os.environ, MONO_IOMAP="all")
    os.execvpe("mono", ["mono", exe, encode(argv[0])], env)


if __name__ == "__main__":
    sys.exit(main(sys.argv[1:]))
