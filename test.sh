#!/usr/bin/env bash
# Builds the library and runs every test under Xvfb, with the ioctl wrapper preloaded so that
# SerialPort opens the socat pty pairs the tests use in place of a cable.
set -euo pipefail
cd "$(dirname "$0")"
. stubs/prepare.sh
dotnet build tests/FENDARIA.Tests
# -noreset: without it Xvfb resets when its first client leaves, and Mono's WinForms, opening
# the display right after, now and then finds none.
LD_PRELOAD="$PTY_WRAPPER" xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" dotnet test tests/FENDARIA.Tests --no-build
