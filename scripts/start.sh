#!/usr/bin/env bash
# Starts the client: MariaDB and the application-server stand-in, then maxmis.exe under Mono (in Xvfb when no display is set) with a maxmis.ini beside it; ART=<folder> builds into that artifacts folder.
set -euo pipefail
cd "$(dirname "$0")/.."
scripts/db.sh
scripts/appserver.sh
dotnet build 001_JalmevikForestTiger/Maxmis.csproj -nologo -v q -clp:ErrorsOnly ${ART:+--artifacts-path "$ART"}
dir=${ART:+$ART/bin/Maxmis/debug}
dir=${dir:-001_JalmevikForestTiger/bin/Debug/net48}
port=$(grep -oP '"Port"\s*:\s*\K\d+' stubs/AppServer/appserver.json)
printf '[Main]\r\nConnectionType=HTTP\r\nServer=127.0.0.1\r\nPort=%s\r\nCurrentOrgan=0001\r\nMainWindow=w_sys_app\r\n[ServerInfo]\r\nApiHost=http://127.0.0.1:%s\r\nElephantHost=http://127.0.0.1:%s\r\nCatalogHost=http://127.0.0.1:%s\r\nMallHost=http://127.0.0.1:%s\r\n' "$port" "$port" "$port" "$port" "$port" > "$dir/maxmis.ini"
export MONO_IOMAP=all
cd "$dir"
if [ -n "${DISPLAY:-}" ]; then exec mono maxmis.exe; else exec xvfb-run -a mono maxmis.exe; fi
