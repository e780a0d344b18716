#!/bin/sh
# Builds the Windows DLL stand-ins into stubs/win32/lib (lib<name>.so, e.g. libuser32.so for
# "user32.dll"). Mono finds them there when that folder is on LD_LIBRARY_PATH; kernel32 and gdi32
# also need the dllmap in src/App.config (see kernel32.c). Runs from any folder.
set -e
cd "$(dirname "$0")"
mkdir -p lib
for c in user32 dwmapi uxtheme shell32 kernel32 gdi32; do
	gcc -shared -fPIC -O2 -Wall -Wno-unused-parameter -o "lib/lib$c.so" "$c.c"
done
