#!/usr/bin/env bash
# Starts the wallet API on http://127.0.0.1:8080 (redis-server, the gateway stand-in,
# fastcgi-mono-server4 and nginx, all on loopback) until Ctrl-C.
#   ./run.sh        build and serve
#   ./run.sh test   build, serve, run the tests (dotnet test tests/), stop
set -euo pipefail
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN="$ROOT/.run"
HTTP_PORT=8080 FCGI_PORT=9000 REDIS_PORT=6390 GATEWAY_PORT=8091
export MONO_IOMAP=all
mkdir -p "$RUN/nginx/logs" "$RUN/nginx/temp"
PIDS=()

stop() {
  [ -f "$RUN/nginx/nginx.pid" ] && kill "$(cat "$RUN/nginx/nginx.pid")" 2>/dev/null || true
  for pid in "${PIDS[@]}"; do kill "$pid" 2>/dev/null || true; done
  wait 2>/dev/null || true
}
trap stop EXIT
trap 'exit 130' INT TERM

dotnet build "$ROOT/src/Go.Wallet.Api.csproj" -nologo -v q

redis-server --port $REDIS_PORT --bind 127.0.0.1 --save "" --appendonly no --dir "$RUN" > "$RUN/redis.log" 2>&1 &
PIDS+=($!)
until redis-cli -p $REDIS_PORT ping > /dev/null 2>&1; do sleep 0.2; done
redis-cli -p $REDIS_PORT flushall > /dev/null
redis-cli -p $REDIS_PORT < "$ROOT/src/App_Data/redis-seed.txt" > /dev/null

# The gateway stand-in (WdGatewayUrl in src/Web.config), a static entry point in the stubs library.
MONO_PATH="$ROOT/src/bin" csharp -r:"$ROOT/src/bin/Stubs.dll" -e "Stubs.Gateway.Run(\"http://127.0.0.1:$GATEWAY_PORT/\", \"127.0.0.1:$REDIS_PORT,defaultDatabase=1\", \"$ROOT/src/App_Data/sms-outbox.txt\");" > "$RUN/gateway.log" 2>&1 &
PIDS+=($!)

fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN/fastcgi.log" 2>&1 &
PIDS+=($!)

cat > "$RUN/nginx/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx/nginx.pid;
error_log $RUN/nginx/logs/error.log;
events { worker_connections 256; }
http {
  access_log $RUN/nginx/logs/access.log;
  client_body_temp_path $RUN/nginx/temp/body;
  proxy_temp_path $RUN/nginx/temp/proxy;
  fastcgi_temp_path $RUN/nginx/temp/fastcgi;
  uwsgi_temp_path $RUN/nginx/temp/uwsgi;
  scgi_temp_path $RUN/nginx/temp/scgi;
  server {
    listen 127.0.0.1:$HTTP_PORT;
    root $ROOT/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
    }
  }
}
CONF
nginx -p "$RUN/nginx" -c "$RUN/nginx/nginx.conf" &
PIDS+=($!)

# The first request compiles the site; wait until it answers.
for _ in $(seq 1 120); do
  curl -s -o /dev/null -X POST -H 'Content-Type: application/json' -d '{"data":""}' \
    "http://127.0.0.1:$HTTP_PORT/api/BaseBuses/GetDicsInfo" && break
  sleep 1
done
echo "Serving on http://127.0.0.1:$HTTP_PORT"

if [ "${1:-}" = "test" ]; then
  WALLET_API_URL="http://127.0.0.1:$HTTP_PORT" dotnet test "$ROOT/tests/Go.Wallet.Api.Tests.csproj" -nologo
else
  wait
fi
