/* Stands in for WirelessAdapterInterface.dll, the device's Wi-Fi radio (WirelessAssembly/src/Wireless.cs).
   Its interfaces are the adapters present (adapters.txt less those detached) of type 71 (IEEE 802.11);
   every interface sees the networks of networks.txt; the network an interface is associated with is
   kept in run/ssid.<adapter>. Debug logging is ignored. */
#include "stub.h"
#include <unistd.h>

void RegisterDebugLog(const uint8_t *path, int32_t level)
{
}

void StopDebugLog(void)
{
}

/* The row of the Wi-Fi interface named (NUL-terminated UTF-16) in adapters.txt, or -1. */
static int wifi(struct table *a, const uint8_t *name)
{
	char n[512];
	int i;
	get_str(n, name, 128, sizeof n);
	for (i = adapters(a); i-- > 0 && (strcmp(a->f[i][0], n) || atoi(a->f[i][2]) != 71);)
		;
	return i;
}

/* The row of the network in range with this SSID, or -1. */
static int network(struct table *w, const char *ssid)
{
	int i;
	for (i = load(w, "networks.txt"); i-- > 0 && strcmp(w->f[i][0], ssid);)
		;
	return i;
}

static void ssid_name(char *out, const char *adapter)
{
	snprintf(out, NAME_MAX, "ssid.%s", adapter);
}

/* The SSID the interface is associated with, "" when none. */
static void current(char *out, const char *adapter)
{
	struct table t;
	char n[PATH_MAX] = "run/";
	ssid_name(n + 4, adapter);
	snprintf(out, 256, "%s", load(&t, n) ? t.f[0][0] : "");
}

/* Records of stride size: name length, name. */
int32_t EnumInterfacesWZC(uint8_t *buf, int32_t size, int32_t *count)
{
	struct table a;
	int i, n = 0, rows = adapters(&a);
	for (i = 0; i < rows && (!buf || n < *count); i++)
		if (atoi(a.f[i][2]) == 71) {
			if (buf)
				put_str(buf + n * size, a.f[i][0], (size - 4) / 2);
			n++;
		}
	*count = n;
	return 0;
}

/* WZCInterface (632 bytes) and the networks in range as WZCConfig records (224 bytes); no static
   list. 3 asks for a BSSID buffer of *bssid_count. */
int32_t QueryWZC(const uint8_t *adapter, uint8_t *iface, uint8_t *list, int32_t *bssid_count, uint8_t *st_list, int32_t *st_count)
{
	struct table a, w;
	char ssid[256];
	int i, cur, row = wifi(&a, adapter), n = load(&w, "networks.txt");
	uint8_t *r;
	if (row < 0)
		return 1;
	if (n > *bssid_count) {
		*bssid_count = n;
		return 3;
	}
	current(ssid, a.f[row][0]);
	cur = network(&w, ssid);
	put_str(iface + 4, a.f[row][0], 128);
	put_str(iface + 264, a.f[row][1], 128);
	put32(iface + 524, cur < 0);
	if (cur >= 0) {
		put32(iface + 536, atoi(w.f[cur][3]));
		put32(iface + 544, atoi(w.f[cur][2]));
		put_str(iface + 556, ssid, 32);
		get_mac(iface + 624, w.f[cur][4]);
	}
	for (i = 0; i < n; i++) {
		r = list + i * 224;
		get_mac(r + 8, w.f[i][4]);
		put_str(r + 16, w.f[i][0], 32);
		put32(r + 84, atoi(w.f[i][2]));
		put32(r + 88, atoi(w.f[i][1]));
		put32(r + 120, atoi(w.f[i][3]));
	}
	*bssid_count = n;
	*st_count = 0;
	return 0;
}

/* ConnectionInfo: SSID length at 0, SSID at 4, key at 84. Associates with a network in range, a
   protected one (privacy 0 or 6) only when given a key. */
int32_t ConnectWZC(const uint8_t *adapter, const uint8_t *info, int32_t size)
{
	struct table a, w;
	char ssid[256], n[NAME_MAX], path[PATH_MAX];
	int row = wifi(&a, adapter), len = get32(info), net;
	FILE *f;
	get_str(ssid, info + 4, len < 32 ? len : 32, sizeof ssid);
	if (row < 0 || (net = network(&w, ssid)) < 0 || (atoi(w.f[net][2]) != 1 && !(info[84] | info[85])))
		return 1;
	ssid_name(n, a.f[row][0]);
	run_path(path, NULL, n);
	if (!(f = fopen(path, "w")))
		return 1;
	fprintf(f, "# The network %s is associated with\n%s\n", a.f[row][0], ssid);
	fclose(f);
	return 0;
}

/* SSID: length, 32 chars. */
int32_t GetSSID(const uint8_t *adapter, uint8_t *ssid)
{
	char name[512], s[256];
	get_str(name, adapter, 128, sizeof name);
	current(s, name);
	put_str(ssid, s, 32);
	return 0;
}

int32_t Disassociate(const uint8_t *adapter)
{
	char name[512], n[NAME_MAX], path[PATH_MAX];
	get_str(name, adapter, 128, sizeof name);
	ssid_name(n, name);
	run_path(path, NULL, n);
	unlink(path);
	return 0;
}
