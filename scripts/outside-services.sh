#!/usr/bin/env bash
# Starts the stand-in outside servers (stubs/OutsideServices) on 127.0.0.1:5100 in the background,
# built in the given configuration (default Release), unless they already answer.
set -euo pipefail
cd "$(dirname "$0")/.."
config=${1:-Release}

if ! curl -sf http://127.0.0.1:5100/.well-known/openid-configuration >/dev/null; then
    (cd stubs/OutsideServices && nohup dotnet "bin/$config/net10.0/OutsideServices.dll" >/tmp/outside-services.log 2>&1 &)
    for _ in $(seq 1 60); do curl -sf http://127.0.0.1:5100/.well-known/openid-configuration >/dev/null && break; sleep 1; done
fi
