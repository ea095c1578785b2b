#!/usr/bin/env bash
# Starts the web shop: MariaDB (created and loaded when new), Redis, the payment stand-in, then the site on http://127.0.0.1:8080/.
set -e
cd "$(dirname "$0")"
bash scripts/db.sh
bash scripts/redis.sh
bash scripts/paygate.sh
[ -f NorvoDor.B2B.Web/bin/NorvoDor.B2B.Web.dll ] || dotnet build B2B.slnx
bash scripts/site.sh
