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
mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/Tests.dll -parallel none -noshadow | tee "$work/xunit.log"
status=${PIPESTATUS[0]}
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' "$work/xunit.log" | tail -1 | while read -r total errors failed; do
    echo "$((total - failed)) passed, $((failed + errors)) failed"
done
exit $status
