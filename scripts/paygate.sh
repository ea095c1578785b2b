#!/usr/bin/env bash
# Starts the stand-in payment gateway (WeChat Pay and Alipay, stubs/paygate) on 127.0.0.1:${1:-8070},
# the address Web.config's WxPayGateway/AliPayGateway point at, unless one answers there already.
# It is built first when its exe is missing.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
port=${1:-${B2B_PAYGATE_PORT:-8070}}
run=${B2B_RUN:-/tmp/b2b-run}
exe=$root/stubs/paygate/bin/Debug/net48/PayGate.exe
mkdir -p "$run"
if [ "$(curl -s -m 2 "http://127.0.0.1:$port/" || true)" = paygate ]; then echo "paygate: http://127.0.0.1:$port/"; exit 0; fi
[ -f "$exe" ] || dotnet build "$root/stubs/paygate/PayGate.csproj" >"$run/paygate-build.log" 2>&1
setsid mono "$exe" "$port" >"$run/paygate-$port.log" 2>&1 < /dev/null &
for i in $(seq 1 40); do
  [ "$(curl -s -m 2 "http://127.0.0.1:$port/" || true)" = paygate ] && { echo "paygate: http://127.0.0.1:$port/"; exit 0; }
  sleep 0.25
done
echo "paygate did not start (see $run/paygate-$port.log)" >&2; exit 1
