#!/usr/bin/env bash
# Starts the branch administrator program with what it needs here: the native stand-ins, the
# stand-in database, the build, the stand-in services and a display (Xvfb on :99 when DISPLAY is unset).
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
export LD_LIBRARY_PATH="$PWD/stubs/native/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
make -s -C stubs/native
PGPASSWORD="${ERP_DB_PASSWORD:-erp}" psql -q -h "${ERP_DB_HOST:-127.0.0.1}" -p "${ERP_DB_PORT:-5432}" -U "${ERP_DB_USER:-erp}" -d "${ERP_DB_NAME:-erp}" \
  -c "SELECT 1 FROM cdn.picokonfig LIMIT 0" >/dev/null 2>&1 || bash stubs/db/setup.sh
dotnet build OfflineManager/OfflineManager.csproj -nologo -v q >/dev/null
bash stubs/services/start.sh
if [ -z "${DISPLAY:-}" ]; then
  [ -e /tmp/.X11-unix/X99 ] || { Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 & sleep 1; }
  export DISPLAY=:99
fi
LANG=pl_PL.UTF-8 exec mono OfflineManager/bin/Debug/net48/OfflineManager.exe
