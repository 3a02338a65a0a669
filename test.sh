#!/usr/bin/env bash
# Builds everything and runs the tests: the native stand-ins, the stand-in database (PostgreSQL),
# the solution, the stand-in services, then every test project under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
export LD_LIBRARY_PATH="$PWD/stubs/native/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
[ -f stubs/native/Makefile ] && make -s -C stubs/native
bash stubs/db/setup.sh
dotnet build BranchSynchro.slnx -nologo -v q
[ -f stubs/services/start.sh ] && bash stubs/services/start.sh
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 & XVFB=$!
  trap 'kill $XVFB 2>/dev/null || true' EXIT
  export DISPLAY=:99
fi
# One test project at a time: they share the stand-in database and the services.
out=$(mktemp)
set +e
dotnet test BranchSynchro.slnx --no-build -nologo -m:1 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
set -e
awk '/^(Passed|Failed)!/ { for (i = 1; i < NF; i++) { if ($i == "Passed:") p += $(i+1); if ($i == "Failed:") f += $(i+1) } }
     END { printf "%d passed, %d failed\n", p, f }' "$out"
rm -f "$out"
exit $rc
