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
    # A home of their own keeps the tests' settings (Mono's registry), logs and id map apart
    # from the user's and from any other run.
    home="$(mktemp -d)"
    HOME="$home" xvfb-run -a mono "$runner" tests/QuabeLio.Tests/bin/Release/net48/QuabeLio.Tests.dll -noshadow -parallel none -xml "$results" || status=$?
    rm -rf "$home"
    python3 - "$results" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print('%s passed, %s failed, %s skipped' % (a.get('passed'), a.get('failed'), a.get('skipped')))
PY
    exit $status
    ;;
  start)
    for project in QuabeLio.csproj stubs/Server/QuabeLio.Server.csproj stubs/Outlook/OutlookStandIn.csproj; do
      dotnet build "$project" -c Release -nologo -v q
    done
    port="${PORT:-8085}"
    # The server stand-in runs until its standard input closes: this script holds it open until it ends.
    exec 3> >(mono stubs/Server/bin/Release/net48/QuabeLio.Server.exe "$port")
    server=$!
    trap 'kill "$server" 2>/dev/null' EXIT
    dn="/o=Example/ou=First Administrative Group/cn=Recipients/cn"
    # SiteUrl points the add-in at the server stand-in; the login page would store the password
    # (Mono's WebBrowser shows no pages), so it is stored here when PASSWORD is given.
    key='HKEY_CURRENT_USER\Software\Tallerel\QuabeLio'
    csharp -e "Microsoft.Win32.Registry.SetValue(@\"$key\", \"SiteUrl\", \"${SITE_URL:-http://127.0.0.1:$port}\");
      if (\"${PASSWORD:-}\" != \"\") Microsoft.Win32.Registry.SetValue(@\"$key\\Passwords\", \"$dn=ann.lee\", \"${PASSWORD:-}\");"
    mono stubs/Outlook/bin/Release/net48/OutlookStandIn.exe --mailbox "${MAILBOX:-$HOME/.quabelio-mailbox.json}" \
      --addin bin/Release/net48/QuabeLio.dll --user-dn "$dn=ann.lee" --user-name "Ann Lee" --user-smtp ann.lee@example.test \
      --contact "Ben Ortiz=$dn=ben.ortiz" --contact "Room Alder=$dn=room.alder" --contact "Room Birch=$dn=room.birch" \
      --contact "Room Cedar=$dn=room.cedar" --contact "Room Dogwood=$dn=room.dogwood"
    ;;
  *)
    echo "usage: ./run.sh [test|start]" >&2
    exit 2
    ;;
esac
