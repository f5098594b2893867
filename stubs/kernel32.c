/* Stands in for the desktop's kernel32.dll, for the one call the installer makes to it
   (jalsaLor3Installer/src/Installer.cs): waiting on the event that CeRapiInitEx (rapi.c) hands
   back. An event is an int32 that its owner sets to 1 when it is signalled. */
#include "stub.h"
#include <unistd.h>

#define INFINITE 0xFFFFFFFFu

uint32_t WaitForSingleObject(volatile int32_t *event, uint32_t ms)
{
	for (;;) {
		if (event && *event)
			return 0;	/* WAIT_OBJECT_0 */
		if (ms != INFINITE && ms < 10)
			return 0x102;	/* WAIT_TIMEOUT */
		usleep(10000);
		if (ms != INFINITE)
			ms -= 10;
	}
}
