#!/bin/bash
# Builds everything and runs every test (under Mono and Xvfb, with a fresh home folder).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Codriver.Tests -c Release
RUNNER="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
HOME="$(mktemp -d)" MONO_IOMAP=all xvfb-run -a mono "$RUNNER" tests/Codriver.Tests/bin/Release/net48/Codriver.Tests.dll -parallel none
