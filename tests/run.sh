#!/usr/bin/env bash
# Runs the tests one class per process (under Xvfb), so each class meets the program's statics
# as a fresh start has them; a class that hangs is ended after 10 minutes.
cd "$(dirname "$0")/.."
runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
# bin/ as the tests found it, put back when they end: their runs of the program write data, logs
# and settings there as the program does.
found=$(mktemp -d) && cp -a bin/. "$found" && trap 'rm -rf bin && mv "$found" bin' EXIT
status=0
for file in tests/*.cs; do
	namespace=$(sed -n 's/^namespace \([A-Za-z0-9_.]*\).*/\1./p' "$file")
	for class in $(grep -o "class [A-Za-z0-9_]*Tests\b" "$file" | cut -d' ' -f2); do
		timeout 600 xvfb-run -a mono "$runner" bin/jalsaLor3Tests.dll -noshadow -class "$namespace$class" || status=1
	done
done
exit $status
