#!/usr/bin/env bash
# Try by hand behind the licence check (see EmailVersionsTry.cs). Needs `dotnet build Welvera.sln`,
# tests/start-hosts.sh and an X display (e.g. `Xvfb :17 & DISPLAY=:17 icewm &`).
# Usage: DISPLAY=:17 tests/try/try-email-versions.sh [FOLDER]
set -eu
here="$(cd "$(dirname "$0")" && pwd)"
bin="$here/../../Welvera/bin/Debug/net48"
folder="${1:-$(mktemp -d)}"
mkdir -p "$folder"
refs=""
for dll in Welvera.exe Chilkat.dll MailKit.dll MimeKit.dll log4net.dll; do refs="$refs -r:$bin/$dll"; done
mcs -nologo -out:"$bin/EmailVersionsTry.exe" $refs -r:System.Data -r:System.Windows.Forms -r:System.Drawing "$here/EmailVersionsTry.cs"
export XDG_DATA_HOME="${XDG_DATA_HOME:-$(mktemp -d)}" MONO_IOMAP=all
cd "$bin" && exec mono EmailVersionsTry.exe "$folder"
