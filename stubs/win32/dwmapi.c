/* Stand-in for Windows' dwmapi.dll (libdwmapi.so), for Mono on Linux.
 * There is no Desktop Window Manager here: every call returns DWM_E_COMPOSITIONDISABLED,
 * and out values are cleared. */
#include <stdint.h>
#include <string.h>

#define DWM_E_COMPOSITIONDISABLED ((int32_t)0x80263001)

int32_t DwmSetWindowAttribute(void *h, uint32_t a, const void *v, uint32_t boy)
{ return DWM_E_COMPOSITIONDISABLED; }

int32_t DwmGetWindowAttribute(void *h, uint32_t a, void *v, uint32_t boy)
{ if (v && boy) memset(v, 0, boy); return DWM_E_COMPOSITIONDISABLED; }

int32_t DwmRegisterThumbnail(void *hedef, void *kaynak, void **kucuk)
{ if (kucuk) *kucuk = 0; return DWM_E_COMPOSITIONDISABLED; }

int32_t DwmUnregisterThumbnail(void *kucuk)
{ return DWM_E_COMPOSITIONDISABLED; }

int32_t DwmUpdateThumbnailProperties(void *kucuk, const void *ozellik)
{ return DWM_E_COMPOSITIONDISABLED; }

/* SIZE is two ints. */
int32_t DwmQueryThumbnailSourceSize(void *kucuk, int32_t *boy)
{ if (boy) boy[0] = boy[1] = 0; return DWM_E_COMPOSITIONDISABLED; }
