#!/usr/bin/env bash
# Builds GARDANIX and serves it on http://127.0.0.1:${PORT:-8080}/ through fastcgi-mono-server4 behind nginx.
# Stays in the foreground; both servers stop when it ends.
set -euo pipefail
cd "$(dirname "$(readlink -f "$0")")"
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
dotnet build src/GARDANIX.Web.csproj -nologo -v q
APP="$PWD/src"
RUN=$(mktemp -d)
mkdir -p "$RUN/tmp"
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 256; }
http {
  access_log $RUN/nginx-access.log;
  client_body_temp_path $RUN/tmp/body;
  fastcgi_temp_path $RUN/tmp/fastcgi;
  proxy_temp_path $RUN/tmp/proxy;
  uwsgi_temp_path $RUN/tmp/uwsgi;
  scgi_temp_path $RUN/tmp/scgi;
  client_max_body_size 200m;
  server {
    listen 127.0.0.1:$PORT;
    root $APP;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_read_timeout 300s;
    }
  }
}
CONF
export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$APP" /socket=tcp:127.0.0.1:$FCGI_PORT /printlog=false > "$RUN/fastcgi.log" 2>&1 &
FCGI=$!
nginx -c "$RUN/nginx.conf" &
NGINX=$!
trap 'kill $NGINX $FCGI 2>/dev/null; wait 2>/dev/null; rm -rf "$RUN"' EXIT INT TERM
echo "GARDANIX on http://127.0.0.1:$PORT/ (fastcgi log: $RUN/fastcgi.log)"
wait -n $FCGI $NGINX
