#!/usr/bin/env bash
# Runs the desktop installer (bin/jalsaLor3Installer.dll) under Mono's installutil, "/u" to uninstall, on
# a stood-in desktop: the sync software's key and the App Paths of the application manager
# (stubs/CEAppMgr.exe) written into a Mono registry in bin/registry, the device of STUB_DEVICE (default
# stubs/device). Its warnings need a display.
set -e
cd "$(dirname "$0")/.."
[ -f bin/jalsaLor3Installer.dll ] && [ -f bin/librapi.so ] || { make -C stubs && dotnet build jalsaLor3.slnx; }
export STUB_DEVICE="${STUB_DEVICE:-$PWD/stubs/device}" MONO_REGISTRY_PATH="$PWD/bin/registry"
# A key of Mono's registry is a folder (lower case) whose values.xml holds its values.
key() {
	mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/$1"
	echo "<values><value name=\"$2\" type=\"$3\">$4</value></values>" > "$MONO_REGISTRY_PATH/LocalMachine/$1/values.xml"
}
key "software/microsoft/windows ce services" MajorVersion int 4
key "software/microsoft/windows/currentversion/app paths/ceappmgr.exe" "" string "$PWD/stubs/CEAppMgr.exe"
# installutil takes a name starting with "/" for a switch, hence the relative path.
exec mono /usr/lib/mono/4.5/installutil.exe ${1:+"$1"} bin/jalsaLor3Installer.dll
