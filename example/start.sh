#!/usr/bin/env bash
# Installs what is missing, builds, and starts memcached (127.0.0.1:21211 and :21212), the
# config-centre and alert stand-in (127.0.0.1:18080), fastcgi-mono-server4 and nginx serving
# this example on http://127.0.0.1:8088/. Run files go to /tmp/telreno-run.
set -euo pipefail
cd "$(dirname "$0")/.."
ROOT=$PWD
RUN=/tmp/telreno-run
need=""
for p in mono-devel memcached nginx mono-fastcgi-server4 curl; do
  dpkg-query -W -f '${Status}' "$p" 2>/dev/null | grep -q "ok installed" || need="$need $p"
done
if [ -n "$need" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi
dotnet build stubs/ServerStandIn -o "$RUN/stand-in"
dotnet publish src/TelreNo -o example/bin

# Stop what an earlier run left.
for f in "$RUN"/*.pid; do [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null || true; done
sleep 1
mkdir -p "$RUN"
cp stubs/ServerStandIn/source.txt "$RUN/source.txt"
: > "$RUN/warn.txt"
for port in 21211 21212; do
  memcached -d -u root -l 127.0.0.1 -p $port -P "$RUN/memcached-$port.pid"
done
nohup mono "$RUN/stand-in/ServerStandIn.exe" 18080 "$RUN/source.txt" "$RUN/warn.txt" > "$RUN/stand-in.log" 2>&1 &
echo $! > "$RUN/stand-in.pid"
MONO_IOMAP=all http_proxy=http://127.0.0.1:18080 nohup fastcgi-mono-server4 /applications=/:"$ROOT/example/" /socket=tcp:127.0.0.1:9123 > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
sed -e "s#RUN#$RUN#g" -e "s#ROOT#$ROOT/example#g" example/nginx.conf > "$RUN/nginx.conf"
nginx -c "$RUN/nginx.conf"
for i in $(seq 60); do
  curl -sf -o /dev/null http://127.0.0.1:8088/Default.ashx && break
  sleep 1
done
curl -sf http://127.0.0.1:8088/Default.ashx > /dev/null
echo "Open http://127.0.0.1:8088/Default.ashx"
