#!/usr/bin/env bash
# Останавливает сайт и заглушку SQL Server, запущенные start.sh.
root=$(cd "$(dirname "$0")/.." && pwd)
run=$root/run
[ -f "$run/nginx/nginx.pid" ] && nginx -p "$run/nginx/" -c "$run/nginx/nginx.conf" -s quit 2>/dev/null
[ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null
[ -f "$run/sqlserver.pid" ] && kill "$(cat "$run/sqlserver.pid")" 2>/dev/null
rm -f "$run/fastcgi.pid" "$run/sqlserver.pid"
# ждем, пока порты освободятся
for _ in $(seq 1 40); do
	ss -ltn | grep -qE "127.0.0.1:(8080|9000|14330) " || break
	sleep 0.5
done
exit 0
