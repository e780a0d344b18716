/* Stand-in for Windows' shell32.dll (libshell32.so), for Mono on Linux.
 * No full-screen game or presentation is running here, so the user accepts notifications. */
#include <stdint.h>

#define QUNS_ACCEPTS_NOTIFICATIONS 5

int32_t SHQueryUserNotificationState(int32_t *durum)
{ if (durum) *durum = QUNS_ACCEPTS_NOTIFICATIONS; return 0; }
