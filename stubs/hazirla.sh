#!/bin/bash
# Builds the program, the Windows DLL stand-ins and the site stand-in, then lays the outside
# programs' stand-ins (FiveM, GTA V, Discord, Steam, node.exe) where the program looks (kur.sh).
set -euo pipefail
cd "$(dirname "$0")/.."
bash stubs/win32/derle.sh
dotnet build src/QuaraNix.csproj
dotnet build stubs/site/QuaraNixSite.csproj
sh stubs/kur.sh
