#!/usr/bin/env bash
# Собирает и запускает сайт, прогоняет тесты tests/Mcub.Tests по HTTP и останавливает сайт.
set -uo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
trap 'bash "$root/scripts/stop.sh"' EXIT
bash "$root/scripts/start.sh" || exit 1
out=$(mktemp)
dotnet test "$root/tests/Mcub.Tests" -nologo 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
# итоговая строка в виде "N passed, N failed"
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\), Skipped: *\([0-9]*\).*/tests: \2 passed, \1 failed, \3 skipped/p' "$out" | tail -1
rm -f "$out"
exit $rc
