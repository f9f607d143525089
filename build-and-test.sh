#!/usr/bin/env bash
# Builds every part, the stand-ins and the tests, then runs all tests under Mono and Xvfb with
# a registry of their own (tests/run/).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build TelephonyIntegration.slnx
rm -rf tests/run && mkdir -p tests/run/registry tests/run/home
xvfb-run -a dotnet test TelephonyIntegration.slnx --no-build \
  -e MONO_REGISTRY_PATH="$PWD/tests/run/registry" -e HOME="$PWD/tests/run/home" -e MONO_IOMAP=all
