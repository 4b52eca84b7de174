# Installs the Debian packages that running the game and its tests needs, when missing (sourced by run.sh, test.sh and .ci/run)
NEEDED=""
for p in xvfb xauth matchbox-window-manager xdotool libsdl2-2.0-0 libopenal1 libgl1-mesa-dri iproute2 imagemagick; do
    dpkg -s $p >/dev/null 2>&1 || NEEDED="$NEEDED $p"
done
if [ -n "$NEEDED" ]; then
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q $NEEDED
fi
