/* Stand-in for Windows' gdi32.dll (libgdi32.so), for Mono on Linux: only the device-context calls
 * QuaraNix's own code imports (the cursor trail window). There are no Win32 device contexts on this
 * host, so each call fails. Mono's own System.Drawing keeps its gdi32 map; QuaraNix.exe.config
 * (src/App.config) sends only QuaraNix's imports here. */
#include <stddef.h>

void *CreateCompatibleDC(void *dc) { return NULL; }
int DeleteDC(void *dc) { return 0; }
void *SelectObject(void *dc, void *o) { return NULL; }
int DeleteObject(void *o) { return 0; }
