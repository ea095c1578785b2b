#!/usr/bin/env bash
# Serves a site folder (default: the web shop) with fastcgi-mono-server4 behind nginx on 127.0.0.1.
# usage: site.sh [site-dir] [port] [fastcgi-port] [run-dir]   (defaults: NorvoDor.B2B.Web 8080 9000 /tmp/b2b-run)
# nginx also includes run-dir/vdirs/*.conf: the virtual directories the setup tool publishes.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
site=$(cd "${1:-$root/NorvoDor.B2B.Web}" && pwd)
port=${2:-8080}; fcgi=${3:-9000}; run=${4:-${B2B_RUN:-/tmp/b2b-run}}
mkdir -p "$run/vdirs" "$run/nginx" "$site/xls" "$site/log"
export MONO_IOMAP=all
if ! (exec 3<>/dev/tcp/127.0.0.1/$fcgi) 2>/dev/null; then
  setsid fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcgi >"$run/fastcgi-$fcgi.log" 2>&1 < /dev/null &
fi
cat > "$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx/nginx-$port.pid;
error_log $run/nginx/error-$port.log;
events { worker_connections 64; }
http {
  include /etc/nginx/mime.types;
  access_log off;
  client_body_temp_path $run/nginx/body; proxy_temp_path $run/nginx/proxy;
  fastcgi_temp_path $run/nginx/fastcgi; uwsgi_temp_path $run/nginx/uwsgi; scgi_temp_path $run/nginx/scgi;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$port;
    root $site;
    include $run/vdirs/*.conf;
    location / {
      fastcgi_pass 127.0.0.1:$fcgi;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
if [ -f "$run/nginx/nginx-$port.pid" ] && kill -0 "$(cat "$run/nginx/nginx-$port.pid")" 2>/dev/null; then
  nginx -c "$run/nginx.conf" -s reload
else
  nginx -c "$run/nginx.conf"
fi
for i in $(seq 1 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/Login/Index" || true)
  [ "$code" = 200 ] && break; sleep 1
done
echo "site: http://127.0.0.1:$port/ ($code)"
