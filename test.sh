#!/bin/bash
# Builds the game and runs its tests: the tests that start the game get a 1280x720 Xvfb screen, null audio,
# and a network namespace of their own (loopback only, multicast on), so no game traffic leaves the machine.
set -e
cd "$(dirname "$0")"
. ./scripts/setup.sh
dotnet build tests/AirCombat3D.Tests
unshare -n sh -c '
    ip link set lo up && ip link set lo multicast on && ip route add 224.0.0.0/4 dev lo
    Xvfb :77 -screen 0 1280x720x24 -nolisten tcp >/dev/null 2>&1 & XVFB=$!
    for i in $(seq 50); do DISPLAY=:77 xdotool getdisplaygeometry >/dev/null 2>&1 && break; sleep 0.2; done
    DISPLAY=:77 ALSOFT_DRIVERS=null XDG_DATA_HOME="$(mktemp -d)" dotnet test tests/AirCombat3D.Tests --no-build "$@"; RESULT=$?
    kill $XVFB; exit $RESULT' sh "$@"
