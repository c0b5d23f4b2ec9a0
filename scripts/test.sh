#!/usr/bin/env bash
# Builds every program and runs all tests: bash scripts/test.sh
# Needs the packages .ci/run installs (mono-complete, xvfb, mariadb-server, postgresql, nginx-light, mono-fastcgi-server4).
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build Backend.slnx -nologo -v q || exit 1
if [ -x scripts/setup-db.sh ]; then bash scripts/setup-db.sh || exit 1; fi
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
dlls=$(ls tests/*/bin/Debug/*.Tests.dll 2>/dev/null)
[ -n "$dlls" ] || { echo "no test assemblies"; exit 1; }
bash scripts/mailapi.sh start >/dev/null   # the mail web API stand-in the recovery jobs post to
out=$(mktemp)
xvfb-run -a mono "$runner" $dlls -noshadow 2>&1 | tee "$out"; xrc=${PIPESTATUS[0]}
total=0; failed=0
while read -r t f e; do total=$((total + t)); failed=$((failed + f + e)); done < <(
  sed -n 's/.*Total: *\([0-9]*\), Errors: *\([0-9]*\), Failed: *\([0-9]*\), Skipped: *\([0-9]*\).*/\1 \3 \2/p' "$out" | grep -v '^$' | head -n "$(echo $dlls | wc -w)")
rm -f "$out"
bash scripts/mailapi.sh stop >/dev/null
echo "$((total - failed)) passed, $failed failed"
[ "$xrc" -eq 0 ] && [ "$total" -gt 0 ] && [ "$failed" -eq 0 ]
