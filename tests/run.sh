#!/bin/bash
# Builds the program, the stand-ins and the tests, starts the site stand-in, and runs every test
# under Xvfb with MONO_IOMAP=all. Program data goes to a fresh temporary home (XDG folders).
set -euo pipefail
cd "$(dirname "$0")/.."
gecici=$(mktemp -d)
export XDG_DATA_HOME=$gecici/veri XDG_CONFIG_HOME=$gecici/ayar QUARANIX_PORT=18765
bash stubs/hazirla.sh
dotnet build tests/QuaraNix.Tests.csproj
. stubs/ortam.sh
# The site works on a copy of its data so the tests may change its settings.
cp -r stubs/site "$gecici/site"
export QUARANIX_SITE_VERI=$gecici/site
mono stubs/site/bin/Debug/net48/QuaraNixSite.exe $QUARANIX_PORT "$gecici/site" > "$gecici/site.log" 2>&1 &
site=$!
# Xvfb takes the first display it can really open (-displayfd) and writes its number when it is
# ready; without it no window can be made, so its log is shown if it is gone, and the run stops.
Xvfb -displayfd 3 -screen 0 1280x800x24 3>"$gecici/ekran" > "$gecici/xvfb.log" 2>&1 &
xvfb=$!
trap 'kill -0 $xvfb 2>/dev/null || cat "$gecici/xvfb.log"; kill $site $xvfb 2>/dev/null; rm -rf "$gecici"' EXIT
for i in $(seq 100); do [ -s "$gecici/ekran" ] && break; sleep 0.1; done
[ -s "$gecici/ekran" ] || { echo "Xvfb did not start:"; exit 1; }
export DISPLAY=:$(cat "$gecici/ekran")
for i in $(seq 50); do curl -s -o /dev/null "$QUARANIX_SITE/api/katalog" && break; sleep 0.2; done
dotnet test tests/QuaraNix.Tests.csproj --no-build | tee "$gecici/test.log"
# The runner's summary as a plain closing line.
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\),.*/\2 passed, \1 failed/p' "$gecici/test.log" | tail -1
