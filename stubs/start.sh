#!/usr/bin/env bash
# Starts SignInvoice here: builds it if needed, starts the e-invoice service stand-in unless it is
# running, installs a test certificate (the USB token's stand-in) when Mono's store has none, puts
# stubs/bin on PATH and runs SignInvoice.exe under mono on the caller's DISPLAY.
# Usage: stubs/start.sh '{"token":"TOKEN-VENDOR","releaseId":1,"isClientSign":false}'
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
exe="$root/src/bin/Debug/net48/SignInvoice.exe"
[ -f "$exe" ] || dotnet build "$root/src/SignInvoice.csproj" -nologo -v q
port=$(grep -o 'localhost:[0-9]*' "$exe.config" | cut -d: -f2)
if ! (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
    setsid python3 "$root/stubs/api/server.py" --port "$port" --state "${SIGNINVOICE_API_STATE:-/tmp/signinvoice-api}" > /dev/null 2>&1 &
    for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
fi
ls "$HOME/.config/.mono/certs/My/"*.cer > /dev/null 2>&1 || "$root/stubs/token/install-cert.sh" > /dev/null
export PATH="$root/stubs/bin:$PATH" MONO_IOMAP=all
exec mono "$exe" "$@"
