#!/usr/bin/env bash
# Builds the library and runs every test under Xvfb, with the ioctl wrapper preloaded so that
# SerialPort opens the socat pty pairs the tests use in place of a cable.
set -euo pipefail
cd "$(dirname "$0")"
. stubs/prepare.sh
dotnet build tests/FENDARIA.Tests
LD_PRELOAD="$PTY_WRAPPER" xvfb-run -a dotnet test tests/FENDARIA.Tests --no-build
