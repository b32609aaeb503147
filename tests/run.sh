#!/usr/bin/env bash
# The test command: builds, then runs each test class in a test host of its own, with a fresh
# XDG_DATA_HOME (preferences and database), under Xvfb with icewm's tray, where the program's tray
# icon docks as with start.sh. A class's sessions leave the program's background work running
# (downloads waiting for a mailbox, scans), which must not run on into the next class. Needs the
# hosts of tests/start-hosts.sh.
set -u
cd "$(dirname "$0")/.."
dotnet build Welvera.sln -v q -nologo || exit 1
status=0
for class in $(sed -n 's/^ *public class \([A-Za-z]*Tests\)\b.*/\1/p' tests/Welvera.Tests/*.cs); do
    xvfb-run -a env XDG_DATA_HOME="$(mktemp -d)" MONO_IOMAP=all bash -c 'icewm >/dev/null 2>&1 &
        exec dotnet test Welvera.sln --no-build --filter "FullyQualifiedName~Welvera.Tests.$0."' "$class" || status=1
done
exit $status
