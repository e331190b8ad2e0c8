#!/usr/bin/env bash
# Runs the example against the stand-in meter of stubs/ with the readings file of this folder:
#   bash example/run.sh zendevia|telbetor|zendevia2 [logger]
set -e
cd "$(dirname "$0")/.."
port=/dev/ttyUSB0
bash stubs/standin.sh build
dotnet build -nologo -v q example >/dev/null
bash stubs/standin.sh start $port "${1%2}" "example/${1%2}.txt"
LD_PRELOAD=$PWD/stubs/ptyshim.so mono example/bin/Debug/net48/Example.exe "$@" $port || true
bash stubs/standin.sh stop $port
