#!/usr/bin/env bash
# Starts a throw-away MariaDB for the library on 127.0.0.1:3307 (or $ALRALIX_DB_PORT; data folder
# /tmp/alralix-db-PORT), unless one already answers there, with the sql_mode the code was written for, case-insensitive table names
# as on the shops' Windows servers, and the user that the config files name (alralix / alralix).
set -e
PORT=${ALRALIX_DB_PORT:-3307}
DATA=/tmp/alralix-db-$PORT
if mysqladmin --protocol=tcp -h127.0.0.1 -P$PORT -ualralix -palralix ping >/dev/null 2>&1; then exit 0; fi
rm -rf "$DATA" && mkdir -p "$DATA"
OPT="--datadir=$DATA --lower-case-table-names=1"
mariadb-install-db --user=root $OPT --auth-root-authentication-method=normal >"$DATA.log" 2>&1
nohup mariadbd --user=root $OPT --bind-address=127.0.0.1 --port=$PORT --socket="$DATA/mysqld.sock" \
  --sql-mode=NO_ENGINE_SUBSTITUTION --character-set-server=latin1 --collation-server=latin1_swedish_ci \
  --max-allowed-packet=64M --log-bin-trust-function-creators=1 >>"$DATA.log" 2>&1 &
for i in $(seq 60); do mysqladmin --socket="$DATA/mysqld.sock" ping >/dev/null 2>&1 && break; sleep 1; done
mysql --socket="$DATA/mysqld.sock" -uroot -e "CREATE USER 'alralix'@'%' IDENTIFIED BY 'alralix';
  CREATE USER 'alralix'@'localhost' IDENTIFIED BY 'alralix'; GRANT ALL ON *.* TO 'alralix'@'%' WITH GRANT OPTION;
  GRANT ALL ON *.* TO 'alralix'@'localhost' WITH GRANT OPTION;"
