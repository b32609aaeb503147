#!/usr/bin/env bash
# Try by hand behind the licence check (see ImapScanTry.cs). Needs `dotnet build Welvera.sln` and
# tests/start-hosts.sh first. Usage: tests/try/try-imap-scan.sh [FOLDER]
set -eu
here="$(cd "$(dirname "$0")" && pwd)"
bin="$here/../../Welvera/bin/Debug/net48"
folder="${1:-$(mktemp -d)}"
refs=""
for dll in Welvera.exe Chilkat.dll MailKit.dll MimeKit.dll log4net.dll; do refs="$refs -r:$bin/$dll"; done
mcs -nologo -out:"$bin/ImapScanTry.exe" $refs -r:System.Data -r:System.Windows.Forms "$here/ImapScanTry.cs"
export XDG_DATA_HOME="${XDG_DATA_HOME:-$(mktemp -d)}" MONO_IOMAP=all
cd "$bin" && mono ImapScanTry.exe "$folder" | grep -E "^(connect|file|cached):|saveAttachments|sending: .*add_file" | cut -c1-220
