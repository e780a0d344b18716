#!/bin/bash
# Builds the program, the stand-ins and the tests, then runs every test under Xvfb with MONO_IOMAP=all.
set -euo pipefail
cd "$(dirname "$0")/.."
MONO_IOMAP=all xvfb-run -a dotnet test tests/QuaraNix.Tests.csproj
