#!/usr/bin/env bash
# Builds the server and starts it: MariaDB (database, user and schema made when missing), the
# stand-ins of stubs/ (phone server on 127.0.0.1:5678, devices on port 80), fastcgi-mono-server4 on
# 127.0.0.1:9000 and nginx in front of it on http://127.0.0.1:8080/. Logs and the files the server
# writes go to run/.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
run=$root/run
mkdir -p "$run"

dotnet build "$root/src/Server.csproj" -nologo -v q

if ! mysqladmin ping --silent >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    (mysqld_safe --user=mysql >"$run/mariadb.log" 2>&1 &)
    for _ in $(seq 60); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -e "CREATE DATABASE IF NOT EXISTS concierge;
    CREATE USER IF NOT EXISTS 'concierge'@'127.0.0.1' IDENTIFIED BY 'concierge';
    GRANT ALL ON concierge.* TO 'concierge'@'127.0.0.1';"
mysql concierge <"$root/src/App_Data/schema.sql"

pkill -f "stubs/pbx/pbx.py" || true
pkill -f "stubs/devices/devices.py" || true
pkill -f "fastcgi-mono-server4.*socket=tcp:127.0.0.1:9000" || true
[ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
sleep 1

cd "$run"
nohup python3 "$root/stubs/pbx/pbx.py" >"$run/pbx.log" 2>&1 &
nohup python3 "$root/stubs/devices/devices.py" >"$run/devices.log" 2>&1 &
nohup fastcgi-mono-server4 "/applications=/:$root/src" /socket=tcp:127.0.0.1:9000 >"$run/server.log" 2>&1 &

cat >"$run/nginx.conf" <<NGINX
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
    access_log $run/nginx-access.log;
    client_body_temp_path $run/nginx-body;
    fastcgi_temp_path $run/nginx-fastcgi;
    proxy_temp_path $run/nginx-proxy;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:8080;
        root $root/src;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
NGINX
nohup nginx -c "$run/nginx.conf" -p "$run" >"$run/nginx.log" 2>&1 &

for _ in $(seq 180); do
    if curl -sf -o /dev/null http://127.0.0.1:8080/Home/Index; then
        echo "Server running on http://127.0.0.1:8080/"
        exit 0
    fi
    sleep 1
done
echo "The server did not answer; see $run/server.log" >&2
exit 1
