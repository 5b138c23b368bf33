#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests under Mono on a virtual display.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build -nologo -v q tests
xvfb-run -a -s "-screen 0 1280x1024x24" mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe \
    tests/bin/Debug/net48/SeasTransceiverInterface.Tests.dll -parallel none -noshadow | tee /tmp/seas-tests.log
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/seas-tests.log |
    { read -r t e f s; echo "$((t - e - f - s)) passed, $((e + f)) failed"; }
