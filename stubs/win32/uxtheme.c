/* Stand-in for Windows' uxtheme.dll (libuxtheme.so), for Mono on Linux.
 * There are no Win32 windows to theme, so SetWindowTheme answers E_HANDLE. */
#include <stdint.h>

int32_t SetWindowTheme(void *h, const uint16_t *uygulama, const uint16_t *kimlik)
{ return (int32_t)0x80070006; }
