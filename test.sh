#!/usr/bin/env bash
# Builds every project of the solution and runs every test project under tests/.
# net48 (WinForms) tests run under Mono and Xvfb; the others run with dotnet test.
# Ends with one line: "N passed, N failed".
set -u
cd "$(dirname "$0")"

passed=0
failed=0
status=0

if ! dotnet build DorleVan.sln -nologo -v:q -clp:ErrorsOnly; then
    echo "build failed"
    echo "0 passed, 1 failed"
    exit 1
fi

packages="${NUGET_PACKAGES:-$HOME/.nuget/packages}"
xunit_console="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"

for proj in tests/*/*.csproj; do
    name="$(basename "$proj" .csproj)"
    dir="$(dirname "$proj")"
    if grep -q "<TargetFramework>net48</TargetFramework>" "$proj"; then
        out="$(xvfb-run -a mono "$xunit_console" "$dir/bin/Debug/net48/$name.dll" 2>&1)"
        rc=$?
        echo "$out"
        line="$(echo "$out" | grep -E "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+" | tail -1)"
        total="$(echo "$line" | sed -E 's/.*Total: ([0-9]+).*/\1/')"
        errors="$(echo "$line" | sed -E 's/.*Errors: ([0-9]+).*/\1/')"
        fails="$(echo "$line" | sed -E 's/.*Failed: ([0-9]+).*/\1/')"
        skipped="$(echo "$line" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')"
        if [ -z "$line" ]; then total=0; errors=1; fails=0; skipped=0; fi
        passed=$((passed + total - fails - skipped - errors))
        failed=$((failed + fails + errors))
    else
        out="$(dotnet test "$proj" --no-build -nologo 2>&1)"
        rc=$?
        echo "$out"
        line="$(echo "$out" | grep -E "Failed: +[0-9]+, Passed: +[0-9]+" | tail -1)"
        if [ -z "$line" ]; then
            failed=$((failed + 1))
        else
            fails="$(echo "$line" | sed -E 's/.*Failed: +([0-9]+).*/\1/')"
            ok="$(echo "$line" | sed -E 's/.*Passed: +([0-9]+).*/\1/')"
            passed=$((passed + ok))
            failed=$((failed + fails))
        fi
    fi
    [ "$rc" -ne 0 ] && status=1
done

[ "$failed" -ne 0 ] && status=1
echo "$passed passed, $failed failed"
exit $status
