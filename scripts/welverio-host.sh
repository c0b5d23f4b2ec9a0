#!/usr/bin/env bash
# Hosts the WelveRio web API (002_WelveRio/site) on http://127.0.0.1:$WELVERIO_PORT (default 8090):
# mono-fastcgi-server4 runs the ASP.NET site, nginx-light forwards HTTP to it. Both run as plain background
# processes with their pid, logs and temp folders in .run/welverio/. WELVERIO_SITE serves another site folder.
#   bash scripts/welverio-host.sh [start]   build the site, (re)start the host, wait until it answers
#   bash scripts/welverio-host.sh stop      stop the host
set -euo pipefail
cd "$(dirname "$0")/.."
root=$(pwd)
site=${WELVERIO_SITE:-"$root/002_WelveRio/site"}   # a deployed copy (e.g. by the installer) may be served instead
run="$root/.run/welverio"
http_port=${WELVERIO_PORT:-8090}
fcgi_port=${WELVERIO_FCGI_PORT:-9090}

stop_host() {
  local name pid
  for name in nginx fastcgi; do
    if [ -f "$run/$name.pid" ]; then
      pid=$(cat "$run/$name.pid")
      kill "$pid" 2>/dev/null || true
      for _ in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
      rm -f "$run/$name.pid"
    fi
  done
}

start_host() {
  stop_host
  dotnet build 002_WelveRio/WelveRio.csproj -nologo -v q
  mkdir -p "$run/temp"
  cat > "$run/nginx.conf" <<EOF
daemon off;
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
  access_log $run/nginx-access.log;
  client_body_temp_path $run/temp/client_body;
  proxy_temp_path $run/temp/proxy;
  fastcgi_temp_path $run/temp/fastcgi;
  uwsgi_temp_path $run/temp/uwsgi;
  scgi_temp_path $run/temp/scgi;
  client_max_body_size 50m;
  server {
    listen 127.0.0.1:$http_port;
    location / {
      root $site;
      fastcgi_pass 127.0.0.1:$fcgi_port;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_read_timeout 300s;
    }
  }
}
EOF
  nohup fastcgi-mono-server4 "/applications=/:$site/" "/socket=tcp:127.0.0.1:$fcgi_port" \
    > "$run/fastcgi.log" 2>&1 < /dev/null &
  echo $! > "$run/fastcgi.pid"
  nohup nginx -c "$run/nginx.conf" -p "$run" > "$run/nginx.out" 2>&1 < /dev/null &

  # The first request compiles Global.asax and starts the application: wait until the site answers.
  local code
  for _ in $(seq 1 180); do
    code=$(curl -s -o /dev/null -w '%{http_code}' --max-time 120 "http://127.0.0.1:$http_port/" || true)
    case "$code" in
      000|502|503|504) sleep 1 ;;
      *) echo "WelveRio answers on http://127.0.0.1:$http_port/ (logs: $run)"; return 0 ;;
    esac
  done
  echo "WelveRio did not answer on port $http_port; see $run/fastcgi.log and $run/nginx-error.log" >&2
  return 1
}

case "${1:-start}" in
  start) start_host ;;
  stop) stop_host ;;
  *) echo "usage: $0 [start|stop]" >&2; exit 2 ;;
esac
