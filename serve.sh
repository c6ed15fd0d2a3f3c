#!/usr/bin/env bash
# Builds ElevatorApiEx and serves it on http://127.0.0.1:8080 (fastcgi-mono-server4 behind nginx).
# `bash serve.sh` serves until stopped; `bash serve.sh test` runs the tests against it, then stops it.
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD host=$PWD/.host
dotnet build src -nologo -v q
mkdir -p src/App_Data
[ -f src/App_Data/platform.db ] || sqlite3 src/App_Data/platform.db < stubs/platform.sql
mkdir -p "$host"
cat > "$host/nginx.conf" <<CONF
daemon off; pid $host/nginx.pid; error_log $host/error.log;
events {}
http {
  access_log off; client_body_temp_path $host; fastcgi_temp_path $host;
  server {
    listen 127.0.0.1:8080; root $root/src;
    location / { fastcgi_pass 127.0.0.1:9000; include /etc/nginx/fastcgi_params; fastcgi_param PATH_INFO ""; fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; }
  }
}
CONF
trap 'kill $(jobs -p) 2>/dev/null' EXIT
fastcgi-mono-server4 /applications=/:"$root/src/" /socket=tcp:127.0.0.1:9000 &
nginx -c "$host/nginx.conf" -p "$host" &
if [ "${1:-}" = test ]; then
  for i in $(seq 60); do curl -sf http://127.0.0.1:8080/api/ValEx > /dev/null && break; sleep 1; done
  dotnet test tests -nologo
else
  wait
fi
