/* Stands in for GeneralAdapterInterface.dll, the device's network adapter list
   (HardwareAssembly/src/General.HardwareCS.cs): the adapters present (adapters.txt of the device
   folder less those detached). Debug logging is ignored. */
#include "stub.h"

struct adapter_info {
	uint8_t *name;
	int32_t name_len;
	uint8_t *friendly;
	int32_t friendly_len;
	int32_t if_type;
};

void RegisterDebugLog(const uint8_t *path, int32_t level)
{
}

void StopDebugLog(void)
{
}

/* Fills at most *count entries; *count = all adapters, at most max_list. */
void GetNetworkAdapters(struct adapter_info *o, int32_t *count, int32_t max_name, int32_t max_list)
{
	struct table a;
	int i, n = adapters(&a);
	if (n > max_list)
		n = max_list;
	for (i = 0; o && i < n && i < *count; i++) {
		o[i].name_len = put_str16(o[i].name, a.f[i][0], max_name);
		o[i].friendly_len = put_str16(o[i].friendly, a.f[i][1], max_name);
		o[i].if_type = atoi(a.f[i][2]);
	}
	*count = n;
}
