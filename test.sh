#!/bin/sh
# Builds everything and runs all tests under Mono, windows under Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build LORREVEX.slnx
packages=${NUGET_PACKAGES:-$HOME/.nuget/packages}
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/LORREVEX.Tests.dll -noshadow
