#!/usr/bin/env bash
# Builds MqWebAPI and serves src/SourceCode at http://127.0.0.1:$PORT/ (8080) with fastcgi-mono-server4 behind nginx.
# "./run.sh test" starts it the same way, runs the tests against it, stops it and exits with the tests' status.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FASTCGI_PORT=$((PORT + 1))
SITE=$PWD/src/SourceCode
dotnet build src/SourceCode/MqWebAPI.csproj
tmp=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$tmp"' EXIT
cat > "$tmp/nginx.conf" <<CONF
daemon off;
pid $tmp/nginx.pid;
error_log stderr;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:$PORT;
    root $SITE;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
    }
  }
}
CONF
fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FASTCGI_PORT &
nginx -c "$tmp/nginx.conf" &
echo "MqWebAPI at http://127.0.0.1:$PORT/"
if [ "$1" != test ]; then
  wait
  exit
fi
for i in $(seq 120); do
  curl -sf "http://127.0.0.1:$PORT/Admin/AdminService.asmx" >/dev/null && break
  sleep 1
done
MQWEBAPI_URL=http://127.0.0.1:$PORT/ dotnet test tests/MqWebAPI.Tests.csproj
