#!/usr/bin/env bash
# Starts the replacement server on 127.0.0.1:5080 with the sample data and the app on the stand-in
# device, pointed at it; type commands, one a line ("quit" ends). Usage: ./start.sh [data folder]
set -e
cd "$(dirname "$0")"
dotnet build FGO_Helper.slnx -v q --nologo >/dev/null
dotnet stubs/SheetServer/bin/Debug/net10.0/SheetServer.dll 5080 "${1:-stubs/data}" >/dev/null &
trap 'kill $!' EXIT
sleep 1
FGO_SCRIPT_HOST=http://127.0.0.1:5080 FGO_NEWS_SITE=http://127.0.0.1:5080 dotnet example/bin/Debug/net10.0/example.dll device-data
