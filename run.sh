#!/usr/bin/env bash
# Builds QuabeLio and runs its tests (./run.sh test), or starts it with its stand-ins (./run.sh start).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

case "${1:-test}" in
  test)
    dotnet build tests/QuabeLio.Tests/QuabeLio.Tests.csproj -c Release -nologo -v q
    runner="$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)"
    results="$(mktemp)"
    status=0
    xvfb-run -a mono "$runner" tests/QuabeLio.Tests/bin/Release/net48/QuabeLio.Tests.dll -noshadow -parallel none -xml "$results" || status=$?
    python3 - "$results" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print('%s passed, %s failed, %s skipped' % (a.get('passed'), a.get('failed'), a.get('skipped')))
PY
    exit $status
    ;;
  *)
    echo "usage: ./run.sh [test]" >&2
    exit 2
    ;;
esac
