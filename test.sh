#!/usr/bin/env bash
# Builds the plug-in, the stand-ins and the tests, and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"

missing=()
command -v mono >/dev/null || missing+=(mono-devel)
command -v xvfb-run >/dev/null || missing+=(xvfb)
command -v xauth >/dev/null || missing+=(xauth)
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel xvfb xauth
fi

dotnet build tests/Valmebex.Logger.DeltaSeries.UI.Tests.csproj -nologo -v q
dotnet build example/ExampleHost.csproj -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
log=$(mktemp)
status=0
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Valmebex.Logger.DeltaSeries.UI.Tests.dll -noappdomain 2>&1 | tee "$log" || status=$?

# The runner's summary: "=== TEST EXECUTION SUMMARY ===" then "   <assembly>  Total: N, Errors: N, Failed: N, Skipped: N, Time: ..."
summary=$(grep -E "Total: [0-9]+" "$log" | tail -n 1 || true)
total=$(echo "$summary" | sed -nE 's/.*Total: ([0-9]+).*/\1/p')
failed=$(echo "$summary" | sed -nE 's/.*Failed: ([0-9]+).*/\1/p')
errors=$(echo "$summary" | sed -nE 's/.*Errors: ([0-9]+).*/\1/p')
skipped=$(echo "$summary" | sed -nE 's/.*Skipped: ([0-9]+).*/\1/p')
rm -f "$log"
total=${total:-0}; failed=${failed:-0}; errors=${errors:-0}; skipped=${skipped:-0}
failed=$((failed + errors))
passed=$((total - failed - skipped))
echo "$passed passed, $failed failed"
[ "$status" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$passed" -gt 0 ]
