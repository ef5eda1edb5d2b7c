#!/bin/bash
# Builds the add-in, the Revit stand-ins, the host and the tests into bin/; `./build.sh test` also runs the tests.
set -e
cd "$(dirname "$0")"
for p in tests/InterOpVALMEVIO.Tests.csproj stubs/RevitHost/RevitHost.csproj InterOpVALMEVIOHelper/InterOpVALMEVIOHelper.csproj; do
    [ -f "$p" ] && dotnet build "$p" -nologo -v q -clp:NoSummary
done
[ -f stubs/native/build.sh ] && bash stubs/native/build.sh bin
if [ "$1" = test ]; then
    cd bin
    export PATH="$PWD/../stubs:$PATH" LocalAppData="${LocalAppData:-$PWD/LocalAppData}"
    xvfb-run -a mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" InterOpVALMEVIO.Tests.dll -noappdomain
fi
