/* Stand-in for Windows' kernel32.dll (libkernel32.so), for Mono on Linux.
 * Only what QuaraNix imports: CreateHardLinkW (TamYedek.cs), made as a real hard link.
 * Mono's /etc/mono/config maps kernel32.dll (for Copy/Fill/Move/ZeroMemory) to __Internal, and
 * that map sends every kernel32 import to the process itself, not to this file: QuaraNix.exe.config
 * (src/App.config) maps QuaraNix's own kernel32 imports to libkernel32.so. */
#include <stdlib.h>
#include <unistd.h>
#include "utf16.h"

/* BOOL CreateHardLinkW(LPCWSTR yeni, LPCWSTR varOlan, LPSECURITY_ATTRIBUTES): nonzero on success.
 * A failed link() leaves errno for SetLastError. */
int CreateHardLinkW(const uint16_t *yeni, const uint16_t *varOlan, void *guvenlik)
{
	char *y = utf8(yeni, 1), *v = utf8(varOlan, 1);
	int tamam = y && v && link(v, y) == 0;
	(void)guvenlik;
	free(y); free(v);
	return tamam;
}
