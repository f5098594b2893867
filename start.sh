#!/usr/bin/env bash
# Starts the program from bin/ with the stand-ins of stubs/ (building first when bin/ lacks it):
# the stand-in device folder, the stand-in hotspot gateway as the web proxy (arguments: the user
# name and password it accepts), Xvfb when there is no display, MONO_IOMAP for the program's
# backslash paths, a named culture and the help page in /windows (make -C stubs install), the
# device's fonts (stubs/fonts.conf) and, on a display with no window manager, matchbox placing each
# window at the top left of the screen as the device's shell does.
set -e
cd "$(dirname "$0")"
[ -n "$DISPLAY" ] || exec xvfb-run -a -s "-screen 0 240x294x24" "$PWD/${0##*/}" "$@"
[ -f bin/jalsaLor3.exe ] && [ -f bin/libcoredll.so ] || { make -C stubs && dotnet build jalsaLor3.slnx; }
make -s -C stubs install 2>/dev/null || [ -d /windows/help ] || echo "No write access to /windows: help is off (README)" >&2
export MONO_IOMAP=all STUB_DEVICE="${STUB_DEVICE:-$PWD/stubs/device}"
python3 stubs/updateserver.py 8099 stubs/updates "$STUB_DEVICE/run/sqm" >/dev/null & # the update server, ends with the program
export http_proxy=http://127.0.0.1:8098; python3 stubs/gateway.py 8098 "$@" &
case "${LANG:-C}" in C|C.*|POSIX) export LANG=en_US.UTF-8 ;; esac
export FONTCONFIG_FILE=$PWD/stubs/fonts.conf
xprop -root _NET_SUPPORTING_WM_CHECK | grep -q "window id" && exec mono bin/jalsaLor3.exe
matchbox-window-manager -use_titlebar no & trap "kill $!" EXIT # ends with the program
mono bin/jalsaLor3.exe
