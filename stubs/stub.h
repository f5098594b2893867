/* Shared by the stand-ins in this folder: the device folder of plain text files, its run folder,
   and the records the C# reads (int32 fields, UTF-16 strings). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* A file of this folder: stubs/ beside the bin/ this library (or stubs/notify) is in. */
static inline void stubs_path(char *out, const char *name)
{
	char me[PATH_MAX] = ".";
	Dl_info info;
	if (dladdr((void *)stubs_path, &info))
		realpath(info.dli_fname, me);
	snprintf(out, PATH_MAX, "%s/stubs/%s", dirname(dirname(me)), name);
}

/* A file of the device folder: $STUB_DEVICE, else stubs/device. */
static inline void dev_path(char *out, const char *name)
{
	const char *dir = getenv("STUB_DEVICE");
	char sub[PATH_MAX];
	snprintf(sub, sizeof sub, "device/%s", name);
	if (dir && *dir)
		snprintf(out, PATH_MAX, "%s/%s", dir, name);
	else
		stubs_path(out, sub);
}

/* A file of the device's run folder (state, not edited by a person), made with its folder. */
static inline void run_path(char *out, const char *dir, const char *name)
{
	dev_path(out, "run");
	mkdir(out, 0700);
	if (dir) {
		strcat(strcat(out, "/"), dir);
		mkdir(out, 0700);
	}
	strcat(strcat(out, "/"), name);
}

/* The records of a device file: one a line, fields separated by tabs, '#' starts a comment line. */
#define MAX_ROWS 64
#define MAX_FIELDS 6
struct table {
	char *f[MAX_ROWS][MAX_FIELDS];
	char buf[16384];
};

static inline int load(struct table *t, const char *name)
{
	char path[PATH_MAX], *line, *save;
	FILE *fp;
	size_t len = 0;
	int n = 0, i;
	dev_path(path, name);
	if ((fp = fopen(path, "r"))) {
		len = fread(t->buf, 1, sizeof t->buf - 1, fp);
		fclose(fp);
	}
	t->buf[len] = 0;
	for (line = strtok_r(t->buf, "\n", &save); line && n < MAX_ROWS; line = strtok_r(NULL, "\n", &save)) {
		if (*line == '#')
			continue;
		line[strcspn(line, "\r")] = 0;
		for (i = 0; i < MAX_FIELDS; i++) {
			t->f[n][i] = line;
			line += strcspn(line, "\t");
			if (*line)
				*line++ = 0;
		}
		n++;
	}
	return n;
}

/* The adapters present: the rows of adapters.txt less those detached (run/detached/NAME, made by notify). */
static inline int adapters(struct table *t)
{
	char path[PATH_MAX], name[PATH_MAX];
	struct stat st;
	int i, n = 0, rows = load(t, "adapters.txt");
	for (i = 0; i < rows; i++) {
		snprintf(name, sizeof name, "run/detached/%s", t->f[i][0]);
		dev_path(path, name);
		if (stat(path, &st))
			memmove(t->f[n++], t->f[i], sizeof t->f[i]);
	}
	return n;
}

static inline void put32(uint8_t *p, int32_t v)
{
	memcpy(p, &v, 4);
}

static inline int32_t get32(const uint8_t *p)
{
	int32_t v;
	memcpy(&v, p, 4);
	return v;
}

/* UTF-8 text as UTF-16 chars (at most max, no terminator); returns the count. */
static inline int put_str16(uint8_t *p, const char *s, int max)
{
	const unsigned char *u = (const unsigned char *)s;
	int n = 0, k;
	unsigned c;
	for (; *u && n < max; n++) {
		c = *u++;
		if (c >= 0xC0)
			for (k = c >= 0xE0 ? 2 : 1, c &= 0x3F >> k; k-- && (*u & 0xC0) == 0x80;)
				c = c << 6 | (*u++ & 0x3F);
		p[2 * n] = c;
		p[2 * n + 1] = c >> 8;
	}
	return n;
}

/* A counted string as the records hold it: int32 char count, then the UTF-16 chars. */
static inline void put_str(uint8_t *p, const char *s, int max)
{
	put32(p, put_str16(p + 4, s, max));
}

/* At most n UTF-16 chars, up to a NUL, as UTF-8 text. */
static inline void get_str(char *out, const uint8_t *p, int n, int size)
{
	int i, k = 0;
	unsigned c;
	for (i = 0; i < n && (c = p[2 * i] | p[2 * i + 1] << 8) && k + 4 < size; i++) {
		if (c < 0x80)
			out[k++] = c;
		else if (c < 0x800) {
			out[k++] = 0xC0 | c >> 6;
			out[k++] = 0x80 | (c & 0x3F);
		} else {
			out[k++] = 0xE0 | c >> 12;
			out[k++] = 0x80 | (c >> 6 & 0x3F);
			out[k++] = 0x80 | (c & 0x3F);
		}
	}
	out[k] = 0;
}

/* A MAC address written 00:11:22:33:44:55 as 6 bytes. */
static inline void get_mac(uint8_t *out, const char *s)
{
	sscanf(s, "%hhx:%hhx:%hhx:%hhx:%hhx:%hhx", out, out + 1, out + 2, out + 3, out + 4, out + 5);
}
