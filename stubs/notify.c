/* The device's power and adapter events, made by a person:
     notify power on|off|critical|boot|idle|suspend|unattended|reset   POWER_BROADCAST of a transition
     notify attach|detach NAME   DEVDETAIL of the class asked for; a detached adapter (run/detached/NAME)
                                 is left out of adapters.txt by the adapter stand-ins until attached
   posted into every queue that asked for them (RequestPowerNotifications and
   RequestDeviceNotifications of coredll.c, kept in run/power/ and run/device/). */
#include "stub.h"
#include <dirent.h>
#include <unistd.h>

intptr_t CreateMsgQueue(const uint8_t *name, const int32_t *options);
int32_t WriteMsgQueue(intptr_t h, const uint8_t *buf, uint32_t len, uint32_t ms, uint32_t flags);
int32_t CloseMsgQueue(intptr_t h);

static const char *states[] = { "on", "off", "critical", "boot", "idle", "suspend", "unattended", "reset", NULL };

int main(int argc, char **argv)
{
	const int32_t options[] = { 20, 0, 20, 512, 0 };
	uint8_t msg[512] = { 0 }, name[256] = { 0 };
	char path[PATH_MAX], what[64] = "";
	int power = argc == 3 && !strcmp(argv[1], "power"), i = 0, posted = 0;
	struct dirent *e;
	intptr_t h;
	DIR *d;
	FILE *f;
	while (power && states[i] && strcmp(states[i], argv[2]))
		i++;
	if (power ? !states[i] : argc != 3 || (strcmp(argv[1], "attach") && strcmp(argv[1], "detach"))) {
		fprintf(stderr, "usage: notify power on|off|critical|boot|idle|suspend|unattended|reset\n"
			"       notify attach|detach NAME\n");
		return 2;
	}
	if (power) {
		put32(msg, 1);
		put32(msg + 4, 0x10000 << i);
		put32(msg + 8, 2 * (put_str16(msg + 12, argv[2], 32) + 1));
	} else {
		run_path(path, "detached", argv[2]);
		if (!strcmp(argv[1], "attach"))
			unlink(path);
		else if ((f = fopen(path, "w")))
			fclose(f);
		put32(msg + 20, !strcmp(argv[1], "attach"));
		put32(msg + 24, 2 * (put_str16(msg + 28, argv[2], 200) + 1));
	}
	dev_path(path, power ? "run/power" : "run/device");
	d = opendir(path);
	while (d && (e = readdir(d))) {
		dev_path(path, power ? "run/power/" : "run/device/");
		strcat(path, e->d_name);
		if (*e->d_name == '.' || !(f = fopen(path, "r")))
			continue;
		fgets(what, sizeof what, f);
		fclose(f);
		if (power && !(atoi(what) & 1))
			continue;
		for (i = 0; !power && i < 16; i++)
			sscanf(what + 2 * i, "%2hhx", msg + i);
		memset(name, 0, sizeof name);
		put_str16(name, e->d_name, 120);
		if ((h = CreateMsgQueue(name, options))) {
			posted += WriteMsgQueue(h, msg, sizeof msg, 1000, 0);
			CloseMsgQueue(h);
		}
	}
	if (d)
		closedir(d);
	printf("posted to %d queue(s)\n", posted);
	return 0;
}
