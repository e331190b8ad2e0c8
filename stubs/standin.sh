#!/usr/bin/env bash
# Stand-in meter on a pseudo-terminal, for the tests and the example; not a real meter.
#   standin.sh build                           builds ptyshim.so and the stand-in program
#   standin.sh start LINK MODEL FILE [OPTION]  serves MODEL (zendevia or telbetor) with FILE's
#                                              readings on LINK, e.g. /dev/ttyUSB0
#   standin.sh stop LINK
# The process that opens LINK needs LD_PRELOAD=<this folder>/ptyshim.so (see ptyshim.c).
set -e
here=$(cd "$(dirname "$0")" && pwd)
case "$1" in
    build)
        gcc -shared -fPIC -o "$here/ptyshim.so" "$here/ptyshim.c" -ldl
        dotnet build -nologo -v q "$here/StandInMeter" >/dev/null
        ;;
    start)
        "$0" stop "$2"
        file=$(cd "$(dirname "$4")" && pwd)/$(basename "$4")
        socat pty,link="$2",raw,echo=0,ignoreeof \
            EXEC:"mono $here/StandInMeter/bin/Debug/net48/StandInMeter.exe $3 $file $5" &
        echo $! > "/tmp/standin.$(basename "$2").pid"
        while [ ! -e "$2" ]; do sleep 0.1; done
        ;;
    stop)
        pidfile="/tmp/standin.$(basename "$2").pid"
        if [ -f "$pidfile" ]; then
            kill "$(cat "$pidfile")" 2>/dev/null || true
            rm -f "$pidfile"
        fi
        while [ -e "$2" ]; do sleep 0.1; done
        ;;
esac
