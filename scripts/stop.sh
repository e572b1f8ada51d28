#!/usr/bin/env bash
# Останавливает сайт, запущенный start.sh.
root=$(cd "$(dirname "$0")/.." && pwd)
run=$root/run
[ -f "$run/nginx/nginx.pid" ] && nginx -p "$run/nginx/" -c "$run/nginx/nginx.conf" -s quit 2>/dev/null
[ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null
rm -f "$run/fastcgi.pid"
exit 0
