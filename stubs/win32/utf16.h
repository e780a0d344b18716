/* Shared by the Win32 stand-ins: Mono hands the W functions UTF-16 strings; Linux wants UTF-8. */
#ifndef QUARANIX_UTF16_H
#define QUARANIX_UTF16_H
#include <stdint.h>
#include <stdlib.h>

/* UTF-16 -> newly allocated UTF-8 (caller frees); NULL stays NULL. With bolu, '\' becomes '/'. */
static char *utf8(const uint16_t *s, int bolu)
{
	size_t n = 0, i = 0;
	char *d;
	if (!s) return NULL;
	while (s[n]) n++;
	d = malloc(n * 3 + 1);
	if (!d) return NULL;
	for (size_t k = 0; k < n; k++) {
		uint32_t c = s[k];
		/* A surrogate pair joins into one code point; a lone half is kept as it is. */
		if (c >= 0xD800 && c < 0xDC00 && s[k + 1] >= 0xDC00 && s[k + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++k] - 0xDC00);
		if (bolu && c == '\\') c = '/';
		if (c < 0x80) d[i++] = (char)c;
		else if (c < 0x800) { d[i++] = 0xC0 | c >> 6; d[i++] = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { d[i++] = 0xE0 | c >> 12; d[i++] = 0x80 | (c >> 6 & 0x3F); d[i++] = 0x80 | (c & 0x3F); }
		else { d[i++] = 0xF0 | c >> 18; d[i++] = 0x80 | (c >> 12 & 0x3F); d[i++] = 0x80 | (c >> 6 & 0x3F); d[i++] = 0x80 | (c & 0x3F); }
	}
	d[i] = 0;
	return d;
}
#endif
