#!/usr/bin/env bash
# Builds everything and starts the SQL Server stand-in (stubs/SqlServer), then runs the program
# ("./run.sh", data kept in RecognizeSignature.db) or the tests ("./run.sh test", on a fresh
# database under Xvfb); the stand-in stops at the end.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build RecognizeSignature.slnx -nologo -v q
if [ "${1:-}" = test ]; then db=$(mktemp -u --suffix .db); else db=RecognizeSignature.db; fi
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$db" db/RecognizeSignature.sql &
server=$!
trap 'kill $server; [ "${1:-}" != test ] || rm -f "$db"' EXIT
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 0.2; done
if [ "${1:-}" = test ]; then
	xvfb-run -a dotnet test RecognizeSignature.slnx --no-build
elif [ -n "${DISPLAY:-}" ]; then
	mono src/bin/Debug/net48/RecognizeSignature.exe
else
	xvfb-run -a mono src/bin/Debug/net48/RecognizeSignature.exe
fi
