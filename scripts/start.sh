#!/usr/bin/env bash
# Собирает и запускает заглушку SQL Server (127.0.0.1:14330) и сайт:
# fastcgi-mono-server4 (127.0.0.1:9000) за nginx (http://127.0.0.1:8080).
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
web=$root/001_MCUB/src/Allabex.MCUB.WEB
run=$root/run
mkdir -p "$run/tmp" "$run/nginx/logs"
# сформированные отчеты и скачанные файлы - кэш данных прошлого запуска заглушки SQL Server
rm -rf "$web/TEMP" "$web/UPLOADS_GATE"

sql=$root/stubs/SqlServer
dotnet build "$sql/SqlServer.csproj" -nologo -v q -o "$run/sqlserver"
dotnet build "$web/Allabex.MCUB.WEB.csproj" -nologo -v q

wait_port() {
	for _ in $(seq 1 120); do
		ss -ltn | grep -q "127.0.0.1:$1 " && return 0
		sleep 0.5
	done
	echo "порт $1 не открылся" >&2
	return 1
}

nohup dotnet "$run/sqlserver/SqlServer.dll" 14330 "$web/App_Data/mcub.sql" "$sql/bks.sql" > "$run/sqlserver.log" 2>&1 &
echo $! > "$run/sqlserver.pid"
wait_port 14330

TMPDIR=$run/tmp nohup fastcgi-mono-server4 --applications=/:"$web" --socket=tcp:127.0.0.1:9000 \
	> "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
wait_port 9000

cat > "$run/nginx/nginx.conf" <<CONF
pid $run/nginx/nginx.pid;
error_log $run/nginx/logs/error.log;
events { worker_connections 64; }
http {
	access_log $run/nginx/logs/access.log;
	client_body_temp_path $run/nginx/client_body;
	proxy_temp_path $run/nginx/proxy;
	fastcgi_temp_path $run/nginx/fastcgi;
	uwsgi_temp_path $run/nginx/uwsgi;
	scgi_temp_path $run/nginx/scgi;
	server {
		listen 127.0.0.1:8080;
		root $web;
		# заглушка модуля ЭЦП браузера
		location /eds/ { alias $root/stubs/Eds/; }
		location / {
			fastcgi_pass 127.0.0.1:9000;
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_param SCRIPT_NAME \$fastcgi_script_name;
			fastcgi_param REQUEST_METHOD \$request_method;
			fastcgi_param QUERY_STRING \$query_string;
			fastcgi_param CONTENT_TYPE \$content_type;
			fastcgi_param CONTENT_LENGTH \$content_length;
			fastcgi_param REQUEST_URI \$request_uri;
			fastcgi_param SERVER_PROTOCOL \$server_protocol;
			fastcgi_param REMOTE_ADDR \$remote_addr;
			fastcgi_param SERVER_NAME \$server_name;
			fastcgi_param SERVER_PORT \$server_port;
		}
	}
}
CONF
nginx -p "$run/nginx/" -c "$run/nginx/nginx.conf"
wait_port 8080
echo "МЦУБ: http://127.0.0.1:8080/Login"
