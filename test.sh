#!/usr/bin/env bash
# Builds every DorneRen project and runs all tests under Mono, installing the Debian packages it needs.
set -euo pipefail
cd "$(dirname "$0")"

missing=""
for pkg in mono-complete fonts-liberation xvfb xauth; do
  dpkg -s "$pkg" >/dev/null 2>&1 || missing="$missing $pkg"
done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends $missing >/dev/null
fi

dotnet build DorneRen.slnx -nologo -v quiet

packages=$(dotnet nuget locals global-packages -l | sed "s/^global-packages: //")
runner="${packages%/}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
mono "$runner" tests/bin/Debug/net48/DorneRen.Tests.dll -noshadow | tee /tmp/dorneren-tests.log
status=${PIPESTATUS[0]}
set -e
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' /tmp/dorneren-tests.log | tail -1)
read -r total errors failed skipped <<<"$(echo "$summary" | tr -dc '0-9 ' | tr -s ' ')"
echo "tests: $((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
exit "$status"
