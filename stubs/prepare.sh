# Sourced by test.sh and run-example.sh: installs what the build and the serial-line stand-ins
# need from Debian's packages, then builds the ioctl wrapper (stubs/ptyioctl.c) into stubs/bin.
missing=$(for p in mono-complete xvfb xauth socat libsqlite3-0 gcc; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
mkdir -p stubs/bin
gcc -shared -fPIC -o stubs/bin/ptyioctl.so stubs/ptyioctl.c -ldl
PTY_WRAPPER="$PWD/stubs/bin/ptyioctl.so"
