#!/usr/bin/env bash
# Starts the stand-in portal (stubs/V9Portal), waits for its ports, points the suite at it and
# runs a command: by default the whole suite. The stand-in's output goes to V9Portal.log.
#   stubs/run-suite.sh [command ...]
set -u
cd "$(dirname "$0")/.."
set -m
dotnet run --project stubs/V9Portal > V9Portal.log 2>&1 &
portal=$!
set +m
trap 'kill -- -$portal 2>/dev/null; wait $portal' EXIT
for port in 8443 5080; do
  for i in $(seq 120); do
    (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
    kill -0 $portal 2>/dev/null || { cat V9Portal.log; exit 1; }
    sleep 1
  done
done
export V9_HOST_RULES="MAP * 127.0.0.1:8443"
export V9_HEALTHCHECK_URL="http://127.0.0.1:5080/api/ServiceHealthCheckLog"
[ $# -gt 0 ] || set -- dotnet test Selenium.V9DashboardWidget
"$@"
