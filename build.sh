#!/bin/bash
# Builds the add-in, its helper program, the stand-ins and the tests into bin/; `./build.sh test` also runs the tests.
set -e
cd "$(dirname "$0")"
for p in tests/InterOpVALMEVIO.Tests.csproj stubs/RevitHost/RevitHost.csproj InterOpVALMEVIOHelper/InterOpVALMEVIOHelper.csproj; do
    dotnet build "$p" -nologo -v q -clp:NoSummary
done
bash stubs/native/build.sh bin
if [ "$1" = test ]; then
    cd bin
    export PATH="$PWD/../stubs:$PATH" LocalAppData="${LocalAppData:-$PWD/LocalAppData}"
    xvfb-run -a mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" InterOpVALMEVIO.Tests.dll -noappdomain | tee test.log
    rc=${PIPESTATUS[0]}
    # The plain closing line: N passed, N failed.
    sed -nE 's/.*Total: ([0-9]+), Errors: ([0-9]+), Failed: ([0-9]+), Skipped: ([0-9]+).*/\1 \2 \3 \4/p' test.log | while read t e f s; do echo "$((t - e - f - s)) passed, $((e + f)) failed, $s skipped"; done
    exit $rc
fi
