#!/usr/bin/env bash
# Builds the library and runs all its tests: starts the throw-away database (db/server.sh), the CUPS
# PDF printer that Mono's printing needs, and the stand-ins of the outside servers (stubs/servizi: SOAP
# on 127.0.0.1:8081, SMTP on 127.0.0.1:2525, keeping what they receive in /tmp/alralix-servizi) first.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all LANG=it_IT.UTF-8 DOTNET_CLI_UI_LANGUAGE=en
bash db/server.sh
pgrep -x cupsd >/dev/null || cupsd
lpstat -p PDF >/dev/null 2>&1 || { lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd && lpoptions -d PDF >/dev/null; }
dotnet build -v q -nologo -clp:ErrorsOnly stubs/servizi/Servizi.csproj
rm -rf /tmp/alralix-servizi
(cd stubs/servizi/bin/Debug/net48 && exec mono Servizi.exe 8081 2525 /tmp/alralix-servizi) &
trap "kill $! 2>/dev/null" EXIT
for i in $(seq 30); do (echo > /dev/tcp/127.0.0.1/8081) 2>/dev/null && break; sleep 1; done
xvfb-run -a dotnet test tests/AlraLix.Tests.csproj "$@"
