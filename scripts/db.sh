#!/usr/bin/env bash
# Starts MariaDB (the stand-in for SQL Server) on 127.0.0.1:${B2B_DB_PORT:-3307} and, when the
# database ${B2B_DB:-b2b} is missing or "fresh" is given, creates it from NorvoDor.B2B.DAL/db/.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
dir=${B2B_DB_DIR:-/tmp/b2b-mariadb}
port=${B2B_DB_PORT:-3307}
db=${B2B_DB:-b2b}
sock=$dir/sock
if ! [ -S "$sock" ] || ! mariadb -uroot --socket="$sock" -e "select 1" >/dev/null 2>&1; then
  if ! [ -d "$dir/data/mysql" ]; then
    mkdir -p "$dir/data"
    mariadb-install-db --user=root --datadir="$dir/data" --auth-root-authentication-method=normal >"$dir/install.log" 2>&1
  fi
  (setsid mariadbd --user=root --datadir="$dir/data" --socket="$sock" --port="$port" --bind-address=127.0.0.1 \
     --pid-file="$dir/pid" --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
     --log-bin-trust-function-creators=1 >"$dir/server.log" 2>&1 &)
  for i in $(seq 1 60); do mariadb -uroot --socket="$sock" -e "select 1" >/dev/null 2>&1 && break; sleep 0.5; done
fi
if [ "$1" = fresh ] || ! mariadb -uroot --socket="$sock" -e "use \`$db\`" >/dev/null 2>&1; then
  "$root/NorvoDor.B2B.DAL/db/create.sh" "$db" "$sock"
fi
