#!/usr/bin/env bash
# Builds the application-server stand-in (stubs/AppServer) and starts it in the background on 127.0.0.1 unless it already answers; ART=<folder> builds into that artifacts folder.
set -euo pipefail
cd "$(dirname "$0")/.."
port=$(grep -oP '"Port"\s*:\s*\K\d+' stubs/AppServer/appserver.json)
answers() { curl -s -o /dev/null "http://127.0.0.1:$port/Server/Token/TestHome"; }
answers && exit 0
dotnet build stubs/AppServer/AppServer.csproj -nologo -v q -clp:NoSummary ${ART:+--artifacts-path "$ART"}
exe=${ART:+$ART/bin/AppServer/debug/AppServer.exe}
exe=${exe:-stubs/AppServer/bin/Debug/net48/AppServer.exe}
(setsid mono "$exe" >/tmp/appserver.log 2>&1 &)
for i in $(seq 30); do answers && exit 0; sleep 1; done
echo "appserver.sh: the stand-in does not answer on port $port (see /tmp/appserver.log)" >&2
exit 1
