#!/usr/bin/env bash
# Runs the mail API stand-in (stubs/MailApi) that WelveRio's EmailService posts to, as a background process.
# Mails are kept as JSON files in $EQQ_MAIL_DIR (default /tmp/eqq-mail); it listens on 127.0.0.1:$EQQ_MAILAPI_PORT (default 8025).
#   bash scripts/mailapi.sh start|stop
set -euo pipefail
cd "$(dirname "$0")/.."
run="$(pwd)/.run/mailapi"
port=${EQQ_MAILAPI_PORT:-8025}
folder=${EQQ_MAIL_DIR:-/tmp/eqq-mail}
url="http://127.0.0.1:$port/AcmeUtilsAPI/api/Email/SendEmail"

stop_api() {
  if [ -f "$run/mailapi.pid" ]; then
    local pid; pid=$(cat "$run/mailapi.pid")
    kill "$pid" 2>/dev/null || true
    for _ in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
    rm -f "$run/mailapi.pid"
  fi
}

start_api() {
  stop_api
  dotnet build stubs/MailApi/MailApi.csproj -nologo -v q
  mkdir -p "$run"
  nohup mono stubs/MailApi/bin/Debug/MailApi.exe "$port" "$folder" > "$run/mailapi.log" 2>&1 < /dev/null &
  echo $! > "$run/mailapi.pid"
  for _ in $(seq 1 50); do   # a GET answers 405 once the listener is up
    [ "$(curl -s -o /dev/null -w '%{http_code}' "$url" || true)" = 405 ] && { echo "mail API on $url, mails in $folder"; return 0; }
    sleep 0.2
  done
  echo "mail API did not start; see $run/mailapi.log" >&2
  return 1
}

case "${1:-}" in
  start) start_api ;;
  stop) stop_api ;;
  *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
