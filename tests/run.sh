#!/usr/bin/env bash
# Builds everything in the normal and the beta configuration and runs every test project under
# Mono and Xvfb, after (re)starting the server stand-ins (stubs/servers/start.sh; needs root).
set -uo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
log=$(mktemp)
status=0
bash stubs/servers/start.sh || exit 1
for conf in Debug Beta; do
  dotnet build FH2.slnx -c "$conf" -nologo -v q || exit 1
  for dll in tests/*/bin/"$conf"/net48/*.Tests.dll tests/*/game/"$conf"/mods/fh2/bin/*.Tests.dll; do
    echo "== $dll"
    timeout 1200 xvfb-run -a mono "$runner" "$dll" -parallel none -noshadow 2>&1 | tee "$log.run"
    # A run counts by its summary line. After it, Mono's shutdown aborts the threads that are
    # left, and an abort that meets its timer thread in the middle of a sort ends the runner
    # with another exit code although every test passed.
    grep -q "Total: [0-9]*, Errors: 0, Failed: 0," "$log.run" || status=1
    cat "$log.run" >> "$log"
  done
done
# One closing line over every run: "N passed, N failed".
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" |
  awk '{ t += $1; e += $2; f += $3; s += $4 } END { printf "%d passed, %d failed, %d skipped\n", t - f - s, f + e, s }'
exit $status
