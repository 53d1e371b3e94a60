#!/usr/bin/env bash
# Starts MariaDB on 127.0.0.1 (table names case-blind, as the code's SQL needs) if it isn't running, then drops, creates and loads the databases of every */db/**/*.sql (a folder under db/ names the database of its files).
set -euo pipefail
cd "$(dirname "$0")/.."
up() { mariadb -uroot -e 'select 1' >/dev/null 2>&1; }
if up && [ "$(mariadb -uroot -N -e 'select @@lower_case_table_names')" != 1 ]; then
  mariadb-admin -uroot shutdown
  while up; do sleep 1; done
fi
if ! up; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql >/dev/null
  (setsid mysqld_safe --bind-address=127.0.0.1 --lower-case-table-names=1 >/dev/null 2>&1 &)
  for i in $(seq 60); do up && break; sleep 1; done
fi
mariadb -uroot -e "CREATE USER IF NOT EXISTS 'maxmis'@'localhost' IDENTIFIED BY 'maxmis';
  CREATE USER IF NOT EXISTS 'maxmis'@'127.0.0.1' IDENTIFIED BY 'maxmis';
  GRANT ALL ON *.* TO 'maxmis'@'localhost'; GRANT ALL ON *.* TO 'maxmis'@'127.0.0.1';"
files=$(for t in Jalmevik.Forest.Tiger Jalmevik; do find $t/db -name '*.sql' | sort; done 2>/dev/null)
dbs=$( (for f in $files; do d=$(basename "$(dirname "$f")"); [ "$d" != db ] && echo "$d"; done
        grep -ohiP 'create database if not exists \K\w+' $files) | sort -u)
for d in $dbs; do
  mariadb -uroot -e "DROP DATABASE IF EXISTS \`$d\`; CREATE DATABASE \`$d\` DEFAULT CHARACTER SET utf8mb4;"
done
for f in $files; do
  d=$(basename "$(dirname "$f")"); [ "$d" = db ] && d=
  mariadb -uroot --default-character-set=utf8mb4 $d < "$f" || { echo "db.sh: $f failed" >&2; exit 1; }
done
