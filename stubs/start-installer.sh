#!/usr/bin/env bash
# Starts the built installer in the stand-in Windows environment (windows-env.sh), in a folder that
# stands for the system drive ($WINDOWS_DRIVE, default /tmp/weldador-c): Mono gives "" for the
# Program Files folders, so the installer's program paths lie below the working folder.
here=$(cd "$(dirname "$0")" && pwd)
exe="$here/../002_WeldaDorLizenzInstaller/src/bin/Debug/net48/WeldaDor.Lizenz.Installer.exe"
mkdir -p "${WINDOWS_DRIVE:=/tmp/weldador-c}" && cd "$WINDOWS_DRIVE" || exit 1
if [ -z "$DISPLAY" ]; then set -- xvfb-run -a mono "$exe" "$@"; else set -- mono "$exe" "$@"; fi
exec bash "$here/windows-env.sh" "$@"
