#!/usr/bin/env bash
# Builds, starts the site on a fresh database (it empties the quarorex database), runs the tests
# under tests/ over HTTP, stops the site, and exits non-zero when a test fails.
set -e
cd "$(dirname "$0")"
FRESH_DB=1 ./start.sh
set +e
dotnet test tests/QUAROREX.Tests -nologo
rc=$?
./start.sh stop
exit $rc
