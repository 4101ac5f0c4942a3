#!/usr/bin/env bash
# Builds and starts the server (start.sh), stores the test admins, restarts the server when they
# were new so that it loads them, and runs the tests against it.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
"$root/start.sh"
seeded=$("$root/tests/seed-admin.sh" installer installer-pass true; "$root/tests/seed-admin.sh" staff staff-pass false)
[ -n "$seeded" ] && "$root/start.sh"
dotnet test "$root/tests/Server.Tests" -nologo
