/* Stand-in for Windows' user32.dll (libuser32.so), for Mono on Linux.
 * Only the functions QuaraNix imports, under the names its CharSet picks (A for the default,
 * W for CharSet.Unicode). This host has no Win32 windows: finding, enumerating and asking
 * about windows finds none, window calls fail, messages return 0, no key is down and there
 * is no keyboard layout to map through. Hot keys and DPI awareness succeed.
 * SystemParametersInfoW(SPI_SETDESKWALLPAPER) keeps the picture path, in UTF-8 with a newline,
 * in $QUARANIX_DUVAR_KAGIDI or else ~/.cache/quaranix-duvar-kagidi.txt. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include "utf16.h"

typedef void *HWND;
typedef int (*PencereIs)(HWND, intptr_t);

HWND FindWindowA(const char *sinif, const char *baslik) { return 0; }
HWND FindWindowExA(HWND ust, HWND sonra, const char *sinif, const char *baslik) { return 0; }
HWND GetForegroundWindow(void) { return 0; }
void *MonitorFromWindow(HWND h, uint32_t bayrak) { return 0; }
int EnumWindows(PencereIs f, intptr_t l) { return 1; }

int IsWindow(HWND h) { return 0; }
int IsWindowVisible(HWND h) { return 0; }
int IsIconic(HWND h) { return 0; }
int IsZoomed(HWND h) { return 0; }
int32_t GetWindowLongA(HWND h, int i) { return 0; }
int32_t SetWindowLongA(HWND h, int i, int32_t v) { return 0; }
HWND SetParent(HWND c, HWND p) { return 0; }
int SetWindowPos(HWND h, HWND sonra, int x, int y, int w, int hh, uint32_t bayrak) { return 0; }
int ShowWindow(HWND h, int k) { return 0; }
int SetForegroundWindow(HWND h) { return 0; }
int GetWindowPlacement(HWND h, void *y) { return 0; }
int SetWindowPlacement(HWND h, const void *y) { return 0; }
int GetMonitorInfoW(void *m, void *bilgi) { return 0; }
int GetCursorInfo(void *bilgi) { return 0; }
void *GetDC(HWND h) { return 0; }
int ReleaseDC(HWND h, void *dc) { return 0; }
int UpdateLayeredWindow(HWND h, void *hedef, void *konum, void *boy, void *kaynak, void *kaynakKonum, uint32_t renk, void *karisim, uint32_t bayrak) { return 0; }
int SetWindowCompositionAttribute(HWND h, void *veri) { return 0; }

/* RECT is four ints. */
int GetWindowRect(HWND h, int32_t *r) { if (r) memset(r, 0, 16); return 0; }
uint32_t GetWindowThreadProcessId(HWND h, uint32_t *pid) { if (pid) *pid = 0; return 0; }
int GetClassNameW(HWND h, uint16_t *s, int n) { if (s && n > 0) s[0] = 0; return 0; }
int GetWindowTextW(HWND h, uint16_t *s, int n) { if (s && n > 0) s[0] = 0; return 0; }

intptr_t SendMessageW(HWND h, uint32_t m, uintptr_t w, intptr_t l) { return 0; }
int PostMessageA(HWND h, uint32_t m, uintptr_t w, intptr_t l) { return 0; }
intptr_t SendMessageTimeoutA(HWND h, uint32_t m, uintptr_t w, intptr_t l, uint32_t f, uint32_t t, uintptr_t *r)
{ if (r) *r = 0; return 0; }

int RegisterHotKey(HWND h, int id, uint32_t tus, uint32_t vk) { return 1; }
int UnregisterHotKey(HWND h, int id) { return 1; }
int SetProcessDPIAware(void) { return 1; }
int SetProcessDpiAwarenessContext(void *v) { return 1; }
uint32_t MapVirtualKeyA(uint32_t kod, uint32_t tur) { return 0; }
int16_t GetAsyncKeyState(int vk) { return 0; }

#define SPI_SETDESKWALLPAPER 0x14

/* Where the wallpaper path is kept: $QUARANIX_DUVAR_KAGIDI, else ~/.cache/quaranix-duvar-kagidi.txt. */
static char *DuvarDosyasi(void)
{
	const char *e = getenv("QUARANIX_DUVAR_KAGIDI"), *ev = getenv("HOME");
	char *d;
	if (e && *e) return strdup(e);
	if (!ev || !*ev) return NULL;
	d = malloc(strlen(ev) + 40);
	if (!d) return NULL;
	sprintf(d, "%s/.cache", ev);
	mkdir(d, 0700);
	strcat(d, "/quaranix-duvar-kagidi.txt");
	return d;
}

/* Only SPI_SETDESKWALLPAPER does anything. The file is written as .yeni, then moved over. */
int SystemParametersInfoW(uint32_t islem, uint32_t p, void *v, uint32_t ini)
{
	char *yol, *dosya, *yeni;
	FILE *f;
	int tamam = 0;
	if (islem != SPI_SETDESKWALLPAPER) return 0;
	yol = utf8(v, 0);
	dosya = DuvarDosyasi();
	yeni = dosya ? malloc(strlen(dosya) + 6) : NULL;
	if (yeni) {
		sprintf(yeni, "%s.yeni", dosya);
		if ((f = fopen(yeni, "w")) != NULL) {
			tamam = fprintf(f, "%s\n", yol ? yol : "") >= 0;
			tamam = fclose(f) == 0 && tamam && rename(yeni, dosya) == 0;
		}
	}
	free(yol); free(dosya); free(yeni);
	return tamam;
}
