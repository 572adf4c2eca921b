#!/usr/bin/env bash
# Builds the client and the web services' stand-in, starts the stand-in, and runs the client on
# the current X display ($DISPLAY) against it. The stand-in stops when the client ends.
# Usage: ./run.sh [http-port] [smtp-port]   (defaults 8080 and 25; stubs/AppConfig.xml names 8080)
set -e
cd "$(dirname "$0")"
root=$(pwd)
dotnet build TinyTwitter/TinyTwitter.csproj
dotnet build stubs/Services/Services.csproj

services=stubs/Services/bin/Debug/net48
mono "$services/Services.exe" "${1:-8080}" "${2:-25}" "$root/$services/mail" &
standin=$!
trap 'kill $standin 2>/dev/null' EXIT

bin=TinyTwitter/bin/Debug/net48
[ -f "$bin/AppConfig.xml" ] || cp stubs/AppConfig.xml "$bin/AppConfig.xml"
cd "$bin"
MONO_IOMAP=all mono TinyTwitter.exe
