#!/usr/bin/env bash
# Starts every server stand-in of stubs/ that a job of the client reaches, each on the address that the settings of
# scripts/settings (and the application server's appserver.json) point the client at, unless something answers there:
# the application server (scripts/appserver.sh), the vendor API, the cloud printer, the mail server, the accounting
# packages and the payment provider. Logs in /tmp/<stand-in>.log; ART=<folder> builds into that artifacts folder.
set -euo pipefail
cd "$(dirname "$0")/.."
setting() { grep -m1 -oP "^$2=\K.*" "scripts/settings/$1" | tr -d '\r'; }
port() { grep -oP ':\K\d+' <<<"$1" | tail -1; }
up() { (echo >"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
# start <project> <exe> <port> <args>...
start() {
  local proj=$1 exe=$2 p=$3; shift 3
  up "$p" && return 0
  dotnet build "stubs/$proj/$proj.csproj" -nologo -v q -clp:NoSummary ${ART:+--artifacts-path "$ART"} >/dev/null
  local bin=${ART:+$ART/bin/$proj/debug}
  (setsid mono "${bin:-stubs/$proj/bin/Debug/net48}/$exe" "$@" >"/tmp/$proj.log" 2>&1 &)
  for i in $(seq 30); do up "$p" && return 0; sleep 1; done
  echo "standins.sh: $proj does not answer on port $p (see /tmp/$proj.log)" >&2
  return 1
}
scripts/appserver.sh
vendor=$(setting maxmis.ini VendorHost)
start VendorApi VendorApiStub.exe "$(port "$vendor")" "$vendor/"
printer=$(setting maxmis.ini n_device_printer_xhyun)
start CloudPrinter CloudPrinterStub.exe "$(port "$printer")" "$printer/" YOUR_APP_ID YOUR_APP_SECRET
mail=$(setting maxmis.ini MailFrom) smtp=$(setting maxmis.ini SmtpPort)
start Smtp SmtpStub.exe "$smtp" "$smtp" "${mail%@*}" "$(setting maxmis.ini Password)"
accounting=$(setting Finanace.ini ApiHost)
start Accounting AccountingStub.exe "$(port "$accounting")" "$accounting/"
pay=$(grep -oP 'ApiHost\\":\\"\K[^\\]+' stubs/AppServer/appserver.json | head -1)
start PayProvider PayProviderStub.exe "$(port "$pay")" "$pay/" '<ACCESS_KEY_1>=<SECRET_KEY_1>'
