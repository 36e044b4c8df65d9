#!/usr/bin/env bash
# Builds the solution (net48, dotnet SDK) and runs the xunit tests under Mono inside Xvfb.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build DranoTia.sln -c Release -nologo -v q
runner="$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" tests/DranoTia.Tests/bin/Release/net48/DranoTia.Tests.dll -noshadow -parallel none "$@"
