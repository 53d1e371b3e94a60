#!/usr/bin/env bash
# Starts the client as its users have it: readies the machine (scripts/machine.sh: the zh-CN locale, the default virtual
# PDF printer), starts MariaDB and every server stand-in that a job of the client reaches (scripts/standins.sh), puts the
# settings that point the client at them (scripts/settings: maxmis.ini, Finanace.ini) beside maxmis.exe and runs it under
# Mono in the zh-CN culture (in Xvfb when no display is set); ART=<folder> builds into that artifacts folder.
set -euo pipefail
cd "$(dirname "$0")/.."
export LANG=zh_CN.UTF-8 MONO_IOMAP=all
scripts/machine.sh
scripts/db.sh
scripts/standins.sh
dotnet build Jalmevik.Forest.Tiger/Maxmis.csproj -nologo -v q -clp:ErrorsOnly ${ART:+--artifacts-path "$ART"}
dir=${ART:+$ART/bin/Maxmis/debug}
dir=${dir:-Jalmevik.Forest.Tiger/bin/Debug/net48}
cp scripts/settings/maxmis.ini scripts/settings/Finanace.ini "$dir/"
cd "$dir"
if [ -n "${DISPLAY:-}" ]; then exec mono maxmis.exe; else exec xvfb-run -a mono maxmis.exe; fi
