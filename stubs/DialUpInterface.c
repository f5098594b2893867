/* Stands in for DialUpInterface.dll, the device's modem and RAS dialer (DialUpAssembly/src/DialUp.cs).
   The modems are modems.txt of the device folder; AddRASEntry keeps the one phonebook entry in
   run/rasentry.txt; a dial gets the result dial.txt names. Debug logging is ignored. */
#include "stub.h"

static intptr_t conn, last_conn;
static char conn_ip[64];
static int32_t conn_bps;

void RegisterDebugLog(const uint8_t *path, int32_t level)
{
}

void StopDebugLog(void)
{
}

/* Records of 300 bytes: size, name (128 chars), type (16 chars). */
int32_t EnumModems(uint8_t *buf, int32_t *count)
{
	struct table t;
	int i, n = load(&t, "modems.txt");
	for (i = 0; buf && i < n && i < *count; i++) {
		put_str(buf + i * 300 + 4, t.f[i][0], 128);
		put_str(buf + i * 300 + 264, t.f[i][1], 16);
	}
	*count = buf ? i : n;
	return 0;
}

static void get_field(char *out, const uint8_t *p, int max, int size)
{
	int n = get32(p);
	get_str(out, p + 4, n < max ? n : max, size);
}

/* RasEntryInfo: phone number at 32, device name at 292, device type at 552. */
int32_t AddRASEntry(const uint8_t *e)
{
	char phone[512], dev[512], type[64], path[PATH_MAX];
	FILE *f;
	get_field(phone, e + 32, 128, sizeof phone);
	get_field(dev, e + 292, 128, sizeof dev);
	get_field(type, e + 552, 16, sizeof type);
	run_path(path, NULL, "rasentry.txt");
	if (!(f = fopen(path, "w")))
		return 621;
	fprintf(f, "# The phonebook entry: modem name, modem type, number\n%s\t%s\t%s\n", dev, type, phone);
	fclose(f);
	return 0;
}

int32_t DialRASSynchronously(const uint8_t *dial_info, intptr_t *h)
{
	struct table e, m, d;
	int i;
	if (!load(&e, "run/rasentry.txt"))
		return 623;
	for (i = load(&m, "modems.txt"); i-- > 0 && strcmp(m.f[i][0], e.f[0][0]);)
		;
	if (i < 0)
		return 608;
	if (!load(&d, "dial.txt"))
		return 678;
	if (atoi(d.f[0][0]))
		return atoi(d.f[0][0]);
	snprintf(conn_ip, sizeof conn_ip, "%s", d.f[0][1]);
	conn_bps = atoi(d.f[0][2]);
	*h = conn = ++last_conn;
	return 0;
}

void DisconnectRAS(intptr_t h)
{
	if (h == conn)
		conn = 0;
}

/* 15 chars, one NUL after a shorter address. */
int32_t GetIP(intptr_t h, uint8_t *ip)
{
	int n;
	if (!h || h != conn)
		return 0;
	n = put_str16(ip, conn_ip, 15);
	if (n < 15)
		ip[2 * n] = ip[2 * n + 1] = 0;
	return 1;
}

int32_t GetBps(intptr_t h, int32_t *bps)
{
	if (!h || h != conn)
		return 0;
	*bps = conn_bps;
	return 1;
}
