#!/usr/bin/env bash
# Starts redis-server on 127.0.0.1:6379 (RedisData's address) unless one answers there.
dir=${B2B_RUN:-/tmp/b2b-run}/redis
mkdir -p "$dir"
redis-cli -h 127.0.0.1 -p 6379 ping >/dev/null 2>&1 || setsid redis-server --port 6379 --bind 127.0.0.1 --daemonize yes --save "" --dir "$dir"
for i in $(seq 1 20); do redis-cli -h 127.0.0.1 -p 6379 ping >/dev/null 2>&1 && exit 0; sleep 0.3; done
