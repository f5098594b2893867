/* Stands in for rapi.dll, the desktop's link to a device on its cradle
   (jalsaLor3Installer/src/Installer.cs): the device is connected when its folder exists (E_FAIL
   when not; when it does, the init event, waited on through kernel32.c, is signalled at once), and
   its registry is registry.txt of that folder. Keys open under HKEY_LOCAL_MACHINE
   only; a key handle is 1 + its slot. */
#include "stub.h"

#define HKLM 0x80000002u
static char keys[16][512];

/* RAPIINIT: its size, the event signalled when the connection is made, and the connection's result. */
struct rapi_init {
	int32_t cbsize;
	int32_t *event;
	uint32_t result;
};
static int32_t connected;

uint32_t CeRapiInitEx(struct rapi_init *init)
{
	char path[PATH_MAX];
	struct stat st;
	dev_path(path, "");
	if (stat(path, &st))
		return 0x80004005u;
	init->event = &connected;
	init->result = 0;
	connected = 1;
	return 0;
}

/* Opens the key; a key with no values in registry.txt opens as new. */
uint32_t CeRegCreateKeyEx(uint32_t root, const uint8_t *sub, int32_t reserved, const uint8_t *cls, int32_t opts,
	int32_t sam, int32_t sec, uint32_t *key, uint32_t *disp)
{
	struct table r;
	int i, n = load(&r, "registry.txt");
	for (i = 0; i < 16 && keys[i][0]; i++)
		;
	if (root != HKLM || i == 16)
		return 6;
	get_str(keys[i], sub, INT_MAX, sizeof keys[i]);
	*key = i + 1;
	*disp = 1;
	while (n--)
		if (!strcasecmp(r.f[n][0], keys[i]))
			*disp = 2;
	return 0;
}

/* The index-th value of the key: name and type; data as a DWORD (type 4) or a string. */
uint32_t CeRegEnumValue(uint32_t key, int32_t index, uint8_t *name, uint32_t *cch_name, uint32_t *reserved,
	uint32_t *type, uint8_t *data, uint32_t *cb_data)
{
	struct table r;
	int i, n = load(&r, "registry.txt");
	uint32_t len, dword;
	if (key < 1 || key > 16 || !keys[key - 1][0])
		return 6;
	for (i = 0; i < n; i++)
		if (!strcasecmp(r.f[i][0], keys[key - 1]) && !index--)
			break;
	if (i == n)
		return 259;
	if (strlen(r.f[i][1]) >= *cch_name)
		return 234;
	len = put_str16(name, r.f[i][1], *cch_name);
	memset(name + 2 * len, 0, 2);
	*cch_name = len;
	*type = atoi(r.f[i][2]);
	dword = strtoul(r.f[i][3], NULL, 0);
	len = *type == 4 ? 4 : 2 * strlen(r.f[i][3]) + 2;
	if (len > *cb_data)
		return 234;
	if (*type == 4)
		memcpy(data, &dword, 4);
	else
		memset(data + 2 * put_str16(data, r.f[i][3], len), 0, 2);
	*cb_data = len;
	return 0;
}

int32_t CeRegCloseKey(uint32_t key)
{
	if (key < 1 || key > 16 || !keys[key - 1][0])
		return 6;
	keys[key - 1][0] = 0;
	return 0;
}

int32_t CeCloseHandle(uint32_t h)
{
	return !CeRegCloseKey(h);
}
