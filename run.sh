#!/bin/bash
# Starts AirCombat3D on a machine with no phone and no screen (see README):
#   ./run.sh        one phone: display :1, the game in a network namespace of its own (loopback, multicast on)
#   ./run.sh two    two phones: displays :1 and :2, two namespaces linked by a veth pair, multicast routed between them
# Each phone is a 1280x720 Xvfb screen with a window manager; sound goes to OpenAL's null output.
set -e
cd "$(dirname "$0")"
. ./scripts/setup.sh
dotnet build -c Release -o out AirCombat3D.csproj
PIDS=()
cleanup() { kill "${PIDS[@]}" 2>/dev/null || true; ip netns del phone1 2>/dev/null || true; ip netns del phone2 2>/dev/null || true; }
trap cleanup EXIT

screen() {
    Xvfb :$1 -screen 0 1280x720x24 -nolisten tcp >/dev/null 2>&1 & PIDS+=($!)
    for i in $(seq 50); do DISPLAY=:$1 xdotool getdisplaygeometry >/dev/null 2>&1 && break; sleep 0.2; done
    DISPLAY=:$1 matchbox-window-manager -use_titlebar no >/dev/null 2>&1 & PIDS+=($!)
}
game() {  # display, then the command that enters the phone's network namespace
    local display=$1; shift
    "$@" env DISPLAY=:$display ALSOFT_DRIVERS=null XDG_DATA_HOME="$PWD/out/phone$display" dotnet out/AirCombat3D.dll & PIDS+=($!)
}

if [ "$1" = two ]; then
    for n in 1 2; do ip netns add phone$n; ip -n phone$n link set lo up; done
    ip link add veth1 netns phone1 type veth peer name veth2 netns phone2
    for n in 1 2; do
        ip -n phone$n addr add 192.0.2.$n/24 dev veth$n
        ip -n phone$n link set veth$n up
        ip -n phone$n route add 224.0.0.0/4 dev veth$n
    done
    for n in 1 2; do screen $n; game $n ip netns exec phone$n; done
else
    screen 1
    game 1 unshare -n sh -c 'ip link set lo up && ip link set lo multicast on && ip route add 224.0.0.0/4 dev lo && exec "$@"' phone
fi
echo "AirCombat3D is running on display :1$([ "$1" = two ] && echo ' and :2'); Ctrl-C ends it"
wait "${PIDS[-1]}"
