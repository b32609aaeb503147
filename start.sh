#!/usr/bin/env bash
# Starts Welvera on a virtual display with a tray (Xvfb + icewm), beside the Welvera server
# stand-in from stubs/WelveraServer. Arguments are handed to Welvera.exe.
# Run as root on a new Debian machine: it installs what the program needs first.
set -e
cd "$(dirname "$0")"
root=$(pwd)

if [ "$(id -u)" = 0 ] && ! command -v icewm >/dev/null; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -q
    # Mono and WinForms' drawing, the display and its tray, and the file manager that
    # "Open Welvera folder" hands the folder to (xdg-open).
    apt-get install -y -q mono-devel libgdiplus xvfb xauth icewm xdg-utils pcmanfm >/dev/null
fi
# The server's host name in Preferences points at this machine.
grep -q "api.sync.example" /etc/hosts || echo "127.0.0.1 api.sync.example" >> /etc/hosts

dotnet build Welvera.sln -v q -nologo

export DISPLAY=${DISPLAY:-:1}
if ! pgrep -f "Xvfb $DISPLAY( |$)" >/dev/null; then
    Xvfb "$DISPLAY" -screen 0 1280x900x24 >/dev/null 2>&1 &
    sleep 1
    icewm >/dev/null 2>&1 &
fi

if ! pgrep -f WelveraServer.exe >/dev/null; then
    mono stubs/WelveraServer/bin/Debug/net48/WelveraServer.exe > /tmp/welvera-server.log 2>&1 &
fi

cd Welvera/bin/Debug/net48
MONO_IOMAP=all exec mono Welvera.exe "$@"
