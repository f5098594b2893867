/* Stands in for iphlpapi.dll, the device's IP helper (HardwareAssembly/src/General.HardwareCS.cs):
   GetAdaptersInfo lists the adapters present (adapters.txt of the device folder less those detached). */
#include "stub.h"

/* IP_ADAPTER_INFO records as on the 32-bit device, 640 bytes each: Next (low 32 bits of the next
   record's address), AdapterName at 8, Description at 268, AddressLength at 400, Address at 404,
   Type at 416, the IP address at 432. */
int32_t GetAdaptersInfo(uint8_t *buf, int32_t *size)
{
	struct table a;
	int i, n = adapters(&a);
	uint8_t *r;
	if (!n)
		return 232;
	if (!buf || *size < n * 640) {
		*size = n * 640;
		return 111;
	}
	memset(buf, 0, n * 640);
	for (i = 0; i < n; i++) {
		r = buf + i * 640;
		put32(r, i + 1 < n ? (int32_t)(uintptr_t)(r + 640) : 0);
		snprintf((char *)r + 8, 260, "%s", a.f[i][0]);
		snprintf((char *)r + 268, 132, "%s", a.f[i][1]);
		put32(r + 400, 6);
		get_mac(r + 404, a.f[i][3]);
		put32(r + 416, atoi(a.f[i][2]));
		snprintf((char *)r + 432, 16, "%s", a.f[i][4]);
	}
	return 0;
}
