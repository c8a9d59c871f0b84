#!/usr/bin/env bash
# Builds every project of the solution, then runs the xunit tests under Mono.
# Its last line is "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
dotnet build SelvaVio.sln -nologo -v:q -clp:ErrorsOnly
runner="$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net472)/xunit.console.exe"
log="$(mktemp)"
set +e
MONO_IOMAP=all mono "$runner" tests/SelvaVio.Tests/bin/Debug/net48/SelvaVio.Tests.dll -noshadow -parallel none "$@" | tee "$log"
rc=${PIPESTATUS[0]}
set -e
total=$(grep -oE 'Total: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+' || echo 0)
failed=$(grep -oE 'Failed: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+' || echo 0)
errors=$(grep -oE 'Errors: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+' || echo 0)
skipped=$(grep -oE 'Skipped: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+' || echo 0)
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
exit $rc
