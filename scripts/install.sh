#!/usr/bin/env bash
# Installs what the product needs on Debian 12 (the .NET SDK is on the machine).
set -e
pkgs="mono-complete mono-fastcgi-server4 nginx libmono-microsoft-web-infrastructure1.0-cil mariadb-server redis-server xvfb fonts-wqy-microhei"
if ! dpkg -s $pkgs >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $pkgs
fi
