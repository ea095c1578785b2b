#!/usr/bin/env bash
# Creates a fresh database $1 (over socket $2) from the schema, the procedures and the ERP stand-in data.
set -e
here=$(cd "$(dirname "$0")" && pwd)
db=$1; sock=$2
my() { mariadb -uroot --socket="$sock" --default-character-set=utf8mb4 "$@"; }
my -e "drop database if exists \`$db\`; create database \`$db\` character set utf8mb4 collate utf8mb4_general_ci;
  create user if not exists 'b2b'@'127.0.0.1' identified by 'b2b'; create user if not exists 'b2b'@'localhost' identified by 'b2b';
  grant all on *.* to 'b2b'@'127.0.0.1'; grant all on *.* to 'b2b'@'localhost';"
my "$db" < "$here/schema.sql"
for f in "$here"/procs/*.sql; do [ -e "$f" ] && my "$db" < "$f"; done
for f in "$here"/../../stubs/erp/*.sql; do [ -e "$f" ] && my "$db" < "$f"; done
# CheckRegCode's raw SQL reads dbo.Btype: MariaDB takes dbo as a database.
my -e "create database if not exists dbo; create or replace view dbo.Btype as select * from \`$db\`.Btype;"
# The ERP stand-in's picture folder: blank placeholders (big/, small/, b2b/) under b2b_config.picpath/<dbguid>/.
pics=$(my -N "$db" -e "select concat(picpath, '/', dbguid) from b2b_config order by id limit 1")
mkdir -p "$pics" && cp -r "$here/../../stubs/erp/pictures/." "$pics/"
