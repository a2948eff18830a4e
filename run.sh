#!/usr/bin/env bash
# The README's commands:
#   ./run.sh test              install what is missing, build the solution, run every test under Xvfb
#   ./run.sh build             install what is missing and build the solution
#   ./run.sh start [-o FILE]   start the main program (001) under Mono
#   ./run.sh client            start the spike sorter client (011) under Mono
#   ./run.sh sample FILE       make a sample raw data file with the recording stand-in
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
export MONO_IOMAP=all
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

install() {
    local need=()
    command -v mono >/dev/null || need+=(mono-complete)
    command -v Xvfb >/dev/null || need+=(xvfb)
    command -v ffmpeg >/dev/null || need+=(ffmpeg)
    [ -e /usr/include/hdf5/serial/hdf5.h ] || need+=(libhdf5-dev)
    if [ ${#need[@]} -gt 0 ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
    fi
}

build() {
    install
    dotnet build CMOSMEATools.sln -nologo -v q -clp:ErrorsOnly
}

# Starts Xvfb on a free display unless one is set
display() {
    if [ -z "${DISPLAY:-}" ]; then
        local n=90
        while [ -e /tmp/.X11-unix/X$n ] || [ -e /tmp/.X$n-lock ]; do n=$((n + 1)); done
        Xvfb :$n -screen 0 1600x1000x24 >/dev/null 2>&1 &
        XVFB_PID=$!
        trap 'kill $XVFB_PID 2>/dev/null || true' EXIT
        export DISPLAY=:$n
        sleep 1
    fi
}

# Builds the solution unless the program $1 is there
built() { EXE=$1; [ -e "$EXE" ] || build; }

runner() { ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe; }

case "${1:-test}" in
    build) build ;;
    test)
        build
        display
        mkdir -p tests/results
        rm -f tests/results/*.xml
        status=0
        for dll in tests/bin/Debug/CMOSMEATools.Tests.dll; do
            mono "$(runner)" "$dll" -noshadow -xml tests/results/"$(basename "$dll" .dll)".xml || status=1
        done
        python3 - tests/results/*.xml <<'PY'
import os, sys, xml.etree.ElementTree as ET
p = f = 0
for path in sys.argv[1:]:
    if not os.path.exists(path):  # the runner died before writing its results
        f += 1
        continue
    for a in ET.parse(path).getroot().iter("assembly"):
        p += int(a.get("passed", 0)); f += int(a.get("failed", 0)) + int(a.get("errors", 0))
print(f"{p} passed, {f} failed")
PY
        exit $status ;;
    start) shift; built 001_CMOSMEATools/bin/Debug/CMOS_MEA_Tools.exe; display; mono "$EXE" "$@" ;;
    client) shift; built 011_BranelorCMOSSpikeSorterClient/bin/Debug/Branelor.CMOS.SpikeSorterClient.exe; display; mono "$EXE" "$@" ;;
    sample) shift; built stubs/RecordingStandIn/bin/Debug/RecordingStandIn.exe; exec mono "$EXE" "$@" ;;
    *) echo "usage: $0 [test|build|start|client|sample]" >&2; exit 2 ;;
esac
