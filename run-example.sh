#!/usr/bin/env bash
# Runs example/ against DeviceStandIn on a socat pty pair: the example on the near end, the
# stand-in on the far end. Needs a display (on a headless machine, under xvfb-run as the README says).
set -euo pipefail
cd "$(dirname "$0")"
. stubs/prepare.sh
dotnet build example/Example.csproj
dotnet build stubs/DeviceStandIn/DeviceStandIn.csproj
work=$(mktemp -d)
socat pty,raw,echo=0,link="$work/near" pty,raw,echo=0,link="$work/far" &
socat_pid=$!
standin_pid=
trap 'kill $standin_pid $socat_pid 2>/dev/null; wait 2>/dev/null; rm -rf "$work"' EXIT
while [ ! -e "$work/near" ] || [ ! -e "$work/far" ]; do sleep 0.1; done
LD_PRELOAD="$PTY_WRAPPER" mono stubs/DeviceStandIn/bin/Debug/net48/DeviceStandIn.exe "$work/far" > "$work/stand-in.log" &
standin_pid=$!
timeout 20 bash -c "until grep -q listening \"$work/stand-in.log\"; do sleep 0.1; done"
LD_PRELOAD="$PTY_WRAPPER" mono example/bin/Debug/net48/Example.exe "$work/near"
