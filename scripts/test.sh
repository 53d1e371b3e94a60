#!/usr/bin/env bash
# Installs what is missing (Debian packages), readies the machine (scripts/machine.sh: zh-CN locale, default PDF
# printer), builds everything and runs the tests in the users' zh-CN culture.
set -euo pipefail
cd "$(dirname "$0")/.."
need=()
for p in mono-devel libgdiplus libxtst6 xvfb xauth mariadb-server unixodbc odbc-mariadb gcc libc6-dev espeak-ng; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
bash scripts/machine.sh
export LANG=zh_CN.UTF-8 # the users' culture (scripts/machine.sh makes the locale)
[ -x scripts/db.sh ] && scripts/db.sh
export MONO_IOMAP=all
export MONO_DEBUG=no-gdb-backtrace # a crash of the test host ends at once, without Mono's gdb dump (which can wait)
# The test host ended now and then (about 1 run in 10) in libgdiplus: Mono's finalizer thread freed a Region or a
# StringFormat of the drawing (double free or corruption) while the test thread drew. The finalizers run after a
# collection; a nursery of 256 MB in place of 4 MB makes collections, and with them that meeting, far rarer.
export MONO_GC_PARAMS=nursery-size=256m
bash stubs/CardDevice/build.sh
for p in stubs/*/*.csproj Jalmevik/*.csproj Jalmevik.Forest.Tiger/Maxmis.csproj; do
  [ -f "$p" ] && dotnet build "$p" -nologo -v q -clp:NoSummary
done
# A test that waits on a window no one answers is stopped and named after 10 minutes.
xvfb-run -a dotnet test tests/Tests.csproj -nologo --filter 'FullyQualifiedName!~Tests.WebTests' --blame-hang-timeout 10m --blame-hang-dump-type none
# The web part's tests in a process of their own, as on its web server: once the client's code has
# touched System.Web, Mono's web configuration takes over the process's connection strings.
dotnet test tests/Tests.csproj -nologo --no-build --filter 'FullyQualifiedName~Tests.WebTests'
