#!/usr/bin/env bash
# Builds, starts the server stand-in, runs the Player for the seconds given (default 20), then stops the server.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Game.sln -v q -nologo
# The server reads its stdin until it closes: fd 3 is that stdin, closed when this script ends.
exec 3> >(dotnet stubs/Backend/bin/Debug/net10.0/Backend.dll)
sleep 2
dotnet Player/bin/Debug/net10.0/Player.dll "${1:-20}"
