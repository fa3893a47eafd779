#!/usr/bin/env bash
# ./run.sh       build, start the stand-ins and the site on http://127.0.0.1:8080/, stop all on Ctrl-C
# ./run.sh test  the same with a fresh database, then the tests; exits with the tests' status
set -u
cd "$(dirname "$0")"
root=$(pwd)
run=$root/.run
mkdir -p "$run"
pids=()
stop() {
  [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null
  for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null; done
  wait 2>/dev/null
}
trap 'stop; exit 130' INT TERM

dotnet build src/tc.csproj -nologo -v q || exit 1
dotnet build stubs/Servers/Servers.csproj -nologo -v q || exit 1
[ "${1:-}" = test ] && rm -f src/App_Data/tc.db*

mono stubs/Servers/bin/Debug/net48/Servers.exe 1433 src/App_Data/tc.db src/App_Data/tc.sql 8081 > "$run/servers.log" 2>&1 &
pids+=($!)
MONO_IOMAP=all fastcgi-mono-server4 --applications=/:"$root/src" --socket=tcp:127.0.0.1:9000 > "$run/site.log" 2>&1 &
pids+=($!)
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run;
  fastcgi_temp_path $run;
  server {
    listen 127.0.0.1:8080;
    root $root/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF
nginx -c "$run/nginx.conf" &
pids+=($!)

for _ in $(seq 1 120); do
  curl -sf -o /dev/null "http://127.0.0.1:8080/api/GetToken/GetToken?staffId=0" && break
  sleep 1
done
curl -sf -o /dev/null "http://127.0.0.1:8080/api/GetToken/GetToken?staffId=0" || { echo "the site did not start; see $run/" >&2; stop; exit 1; }
echo "site on http://127.0.0.1:8080/"

if [ "${1:-}" = test ]; then
  dotnet test tests
  status=$?
  stop
  exit $status
fi
wait
