#!/usr/bin/env bash
# Builds if needed, starts the Cloudflare API stand-in (stubs/) on 127.0.0.1, then the program
# pointed at it through CLOUDFLARE_API_BASE_URL; the stand-in stops when the program closes.
# Without a display the program runs on a virtual one (xvfb-run).
set -euo pipefail
cd "$(dirname "$0")"
port="${STUB_PORT:-8787}"
dotnet build CloudflareZoneImporter.sln --nologo -v q
mono stubs/bin/Debug/net48/CloudflareApiStub.exe "$port" stubs/seed.json &
stub=$!
trap 'kill "$stub" 2>/dev/null' EXIT
for attempt in $(seq 50); do
    (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.2
done
export CLOUDFLARE_API_BASE_URL="http://127.0.0.1:$port/client/v4/"
if [ -n "${DISPLAY:-}" ]; then
    mono src/bin/Debug/net48/CloudflareZoneImporter.exe
else
    xvfb-run -a mono src/bin/Debug/net48/CloudflareZoneImporter.exe
fi
