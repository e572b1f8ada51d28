#!/usr/bin/env bash
# Ставит пакеты Debian, на которых работает сайт: Mono с ASP.NET MVC 3, fastcgi-mono-server4, nginx.
# Повторный запуск безопасен.
set -euo pipefail
pkgs="libmono-system-web-mvc3.0-cil libmono-system-web-razor2.0-cil libmono-system-web-webpages2.0-cil
libmono-microsoft-web-infrastructure1.0-cil mono-fastcgi-server4 nginx"
missing=""
for p in $pkgs; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
