#!/usr/bin/env bash
# Starts the stand-in remote servers (this folder, see Program.cs) in the background and returns once
# they answer; does nothing when they already answer. Builds first when the build is missing.
# Settings: SERVICES_HTTP_PORT (8790), SERVICES_HTTPS_PORT (8791), SERVICES_DATA (/tmp/branchsynchro-services).
# Log: stubs/services/services.log; process id in stubs/services/services.pid (stop: kill "$(cat services.pid)").
set -euo pipefail
cd "$(dirname "$0")"
PORT=${SERVICES_HTTP_PORT:-8790}
answers() { curl -sf -o /dev/null "http://127.0.0.1:$PORT/FenlaVexSrv/FenlaVexSrv.asmx?wsdl"; }
answers && exit 0
DLL=bin/Debug/net10.0/StandInServices.dll
[ -f "$DLL" ] || dotnet build Services.csproj -nologo -v q >/dev/null
nohup dotnet "$DLL" >services.log 2>&1 </dev/null &
echo $! >services.pid
for i in $(seq 60); do
  answers && { echo "stand-in services on 127.0.0.1:$PORT (HTTPS ${SERVICES_HTTPS_PORT:-8791})"; exit 0; }
  kill -0 $! 2>/dev/null || break
  sleep 1
done
echo "stand-in services did not start; see stubs/services/services.log" >&2
cat services.log >&2
exit 1
