#!/usr/bin/env bash
# Starts the program from bin/ with the stand-ins of stubs/ (building first when bin/ lacks it):
# the stand-in device folder, Xvfb when there is no display, MONO_IOMAP for the program's
# backslash paths, a named culture and the help page in /windows (make -C stubs install).
set -e
cd "$(dirname "$0")"
[ -f bin/jalsaLor3.exe ] && [ -f bin/libcoredll.so ] || { make -C stubs && dotnet build jalsaLor3.slnx; }
make -s -C stubs install 2>/dev/null || [ -d /windows/help ] || echo "No write access to /windows: help is off (README)" >&2
export MONO_IOMAP=all STUB_DEVICE="${STUB_DEVICE:-$PWD/stubs/device}"
case "${LANG:-C}" in C|C.*|POSIX) export LANG=en_US.UTF-8 ;; esac
if [ -z "$DISPLAY" ]; then
	exec xvfb-run -a -s "-screen 0 240x320x24" mono bin/jalsaLor3.exe
fi
exec mono bin/jalsaLor3.exe
