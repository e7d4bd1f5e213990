#!/usr/bin/env bash
# Starts the stub server and the app (the example does Android's part), with an optional meeting
# link: ./run.sh [tflivemeetings://meetings.app.example/ABC123]
set -euo pipefail
cd "$(dirname "$0")"
export PORT="${PORT:-3417}"
(cd stubs/server && npm ci --no-audit --no-fund >/dev/null)
node stubs/server/server.js &
server=$!
trap 'kill $server' EXIT
for _ in $(seq 50); do curl -s "http://127.0.0.1:$PORT/stub/log" >/dev/null && break; sleep 0.2; done
kill -0 $server
export LIVEMEETINGS_API="http://127.0.0.1:$PORT" LIVEMEETINGS_SOCKET="http://127.0.0.1" LIVEMEETINGS_SOCKET_PORT="$PORT"
export LIVEMEETINGS_CONTACTS="${LIVEMEETINGS_CONTACTS:-$PWD/stubs/server/data.json}"
dotnet run --project example/Example.csproj -- "$@"
