#!/usr/bin/env bash
# Builds everything, installs and starts the stub server, and runs every test against it.
set -euo pipefail
cd "$(dirname "$0")"
export PORT="${PORT:-3417}"
dotnet build LiveMeetings.sln
(cd stubs/server && npm ci --no-audit --no-fund)
node stubs/server/server.js &
server=$!
trap 'kill $server' EXIT
for _ in $(seq 50); do curl -s "http://127.0.0.1:$PORT/stub/log" >/dev/null && break; sleep 0.2; done
kill -0 $server
export LIVEMEETINGS_API="http://127.0.0.1:$PORT" LIVEMEETINGS_SOCKET="http://127.0.0.1" LIVEMEETINGS_SOCKET_PORT="$PORT"
export LIVEMEETINGS_CONTACTS="$PWD/stubs/server/data.json"
TZ="${TZ:-America/Sao_Paulo}" dotnet test LiveMeetings.sln --no-build
