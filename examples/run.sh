#!/usr/bin/env bash
# Runs the example: starts the database (db/server.sh), creates the example schemas npuntocassa and
# negozio1 from db/*.sql with the shop NEGOZIO1 registered, then builds and runs examples/Esempio.
set -e
cd "$(dirname "$0")/.."
bash db/server.sh
M="mysql -h127.0.0.1 -P3307 -ualralix -palralix"
for s in npuntocassa negozio1; do
  $M -e "drop database if exists $s; create database $s default charset latin1"
  cat db/*.sql | $M $s
  $M $s -e "insert into daticentri (NomeCentro,numcodice,codpas,Nomedb,ip,iplocal,azienda,ragionesociale)
    values ('NEGOZIO1',1,'1','negozio1','127.0.0.1','127.0.0.1','AZIENDA','NEGOZIO 1 SRL')"
done
dotnet build -v q -nologo -clp:ErrorsOnly examples/Esempio/Esempio.csproj
MONO_IOMAP=all LANG=it_IT.UTF-8 mono examples/Esempio/bin/Debug/net48/Esempio.exe
