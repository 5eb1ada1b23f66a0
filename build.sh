#!/usr/bin/env bash
# Builds NorriZo.exe, the stand-ins and the tests; `bash build.sh test` then runs the tests with
# the two stand-in servers (module service, SQL Server) started on this machine.
set -euo pipefail
cd "$(dirname "$0")"
for project in NorriZo.csproj stubs/ModuleServer/ModuleServer.csproj stubs/SqlServer/SqlServer.csproj tests/Tests.csproj example/Example.csproj; do
    dotnet build "$project" -nologo -v quiet -clp:ErrorsOnly
done
for folder in bin/Debug tests/bin/Debug example/bin/Debug; do
    bash stubs/native/build.sh "$folder"
done
[ "${1:-}" = test ] || exit 0

export MONO_IOMAP=all
work=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$work"' EXIT
mono stubs/ModuleServer/bin/Debug/ModuleServer.exe 18731 "$work/modules.xml" > "$work/module.log" 2>&1 &
mono stubs/SqlServer/bin/Debug/SqlServer.exe 14330 "$work/sql" > "$work/sql.log" 2>&1 &
export STANDIN_MODULES_FILE="$work/modules.xml"
sleep 2
set +e
# Mono's runner now and then hangs while unloading the test domain after the last test (a timer
# thread aborted mid-sort); so each test is logged, and a runner still alive 30 s after
# "Finished" is stopped and judged by that log.
: > "$work/xunit.log"
mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/Tests.dll -parallel none -noshadow -verbose > "$work/xunit.log" 2>&1 &
runner=$!
tail -n +1 -f --pid=$runner "$work/xunit.log" | grep -v "\[STARTING\]\|\[FINISHED\]" &
waited=0
while kill -0 $runner 2>/dev/null && [ $waited -lt 30 ]; do
    sleep 1
    grep -q "Finished: *Tests" "$work/xunit.log" && waited=$((waited + 1))
done
kill -9 $runner 2>/dev/null && echo "runner stopped after the last test"
wait $runner
status=$?
sleep 1
total=$(grep -c "\[FINISHED\]" "$work/xunit.log")
failed=$(grep -c "\[FAIL\]" "$work/xunit.log")
echo "$((total - failed)) passed, $failed failed"
grep -q "Finished: *Tests" "$work/xunit.log" && [ "$failed" = 0 ] && [ "$total" -gt 0 ] && status=0
exit $status
