#!/usr/bin/env bash
# The project's test command: installs the Debian packages the tests need when missing, restores
# and builds, then runs the xunit tests under mono with Xvfb, in a HOME of their own holding a test
# certificate (the USB token's stand-in).
set -euo pipefail
cd "$(dirname "$0")/.."
missing=""
for package in mono-complete xvfb xdotool openssl; do
    dpkg -s "$package" > /dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing > /dev/null
fi
dotnet build SignInvoice.sln -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
HOME=$(mktemp -d)
export HOME
stubs/token/install-cert.sh > /dev/null
status=0
xvfb-run -a -s "-screen 0 1024x768x24" mono "$runner" tests/bin/Debug/net48/SignInvoice.Tests.dll -noshadow | tee "$HOME/xunit.log" || status=$?
# xunit's summary as the plain closing line.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$HOME/xunit.log" |
    while read -r total errors failed skipped; do echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"; done
exit $status
