/* Stands in for coredll.dll, the device's operating system, as the C# calls it
   (VeltaLio/src/Win32.cs, taltaFen/src/Crypto.cs):
   - CryptoAPI: MD5 hash, RC4 key derived from it, encrypt/decrypt in place (Debian's libcrypto);
     KernelIoControl answers the device ID from device.txt;
   - named message queues between processes: FIFOs in run/q/ of the device folder, each message one
     record of a 4-byte length and the queue's message size; handles 1..64; waits poll the FIFOs;
   - CreateMutex: a lock file in run/locks/ held with flock, error 183 while any process holds it;
   - FindWindowW/SetForegroundWindow on the X11 display; CreateProcess (\windows\ is stubs/windows/,
     a managed .exe runs under mono), the process list from /proc (the processes started with this
     device folder) and kill;
   - Request{Power,Device}Notifications keep the queue in run/power/ or run/device/, where the
     notify command finds it. */
#define OPENSSL_SUPPRESS_DEPRECATED
#include "stub.h"
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <openssl/md5.h>
#include <openssl/rc4.h>
#include <poll.h>
#include <pthread.h>
#include <signal.h>
#include <spawn.h>
#include <sys/file.h>
#include <sys/ioctl.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>
#include <X11/Xlib.h>

#define INFINITE 0xFFFFFFFFu
#define WAIT_TIMEOUT 0x102
#define WAIT_FAILED 0xFFFFFFFFu

extern char **environ;
static __thread int32_t last_error;

int32_t GetLastError(void)
{
	return last_error;
}

/* Crypto */

struct key {
	RC4_KEY start, now;
};

int32_t CryptAcquireContext(intptr_t *prov, const char *container, const char *provider, uint32_t type, uint32_t flags)
{
	*prov = 1;
	return 1;
}

int32_t CryptReleaseContext(intptr_t prov, uint32_t flags)
{
	return 1;
}

int32_t CryptCreateHash(intptr_t prov, uint32_t alg, intptr_t key, uint32_t flags, intptr_t *hash)
{
	MD5_CTX *c;
	if (alg != 0x8003 || !(c = malloc(sizeof *c)))
		return 0;
	MD5_Init(c);
	*hash = (intptr_t)c;
	return 1;
}

int32_t CryptHashData(intptr_t hash, const uint8_t *data, uint32_t len, uint32_t flags)
{
	return MD5_Update((MD5_CTX *)hash, data, len);
}

/* The base provider's RC4 key: 40 bits of the hash (the default length), the other 11 bytes zero. */
int32_t CryptDeriveKey(intptr_t prov, uint32_t alg, intptr_t hash, uint32_t flags, intptr_t *key)
{
	uint8_t md[16];
	struct key *k;
	if (alg != 0x6801 || !(k = malloc(sizeof *k)))
		return 0;
	MD5_Final(md, (MD5_CTX *)hash);
	memset(md + 5, 0, 11);
	RC4_set_key(&k->start, 16, md);
	k->now = k->start;
	*key = (intptr_t)k;
	return 1;
}

int32_t CryptDecrypt(intptr_t key, intptr_t hash, int32_t final, uint32_t flags, uint8_t *data, uint32_t *len)
{
	struct key *k = (struct key *)key;
	if (data) {
		RC4(&k->now, *len, data, data);
		if (final)
			k->now = k->start;
	}
	return 1;
}

/* A stream cipher: the size query leaves *len as it is. */
int32_t CryptEncrypt(intptr_t key, intptr_t hash, int32_t final, uint32_t flags, uint8_t *data, uint32_t *len, uint32_t size)
{
	return CryptDecrypt(key, hash, final, flags, data, len);
}

int32_t CryptDestroyHash(intptr_t hash)
{
	free((void *)hash);
	return 1;
}

int32_t CryptDestroyKey(intptr_t key)
{
	free((void *)key);
	return 1;
}

/* IOCTL_HAL_GET_DEVICEID: DEVICE_ID with the preset and platform IDs of device.txt. */
int32_t KernelIoControl(int32_t code, void *in, int32_t in_size, uint8_t *out, int32_t out_size, int32_t *returned)
{
	struct table t;
	const char *preset = "", *platform = "";
	int32_t lp, lq, need;
	if (code != 0x01010054) {
		errno = 50;
		return 0;
	}
	if (load(&t, "device.txt")) {
		preset = t.f[0][0];
		platform = t.f[0][1];
	}
	lp = strlen(preset);
	lq = strlen(platform);
	need = 20 + lp + lq;
	if (out_size < need) {
		if (out_size >= 4)
			put32(out, need);
		errno = 122;
		return 0;
	}
	put32(out, need);
	put32(out + 4, 20);
	put32(out + 8, lp);
	put32(out + 12, 20 + lp);
	put32(out + 16, lq);
	memcpy(out + 20, preset, lp);
	memcpy(out + 20 + lp, platform, lq);
	*returned = need;
	return 1;
}

/* Message queues */

#define NQ 64
static struct {
	int used, fd, count, size;
	char name[128];
} q[NQ];
static pthread_mutex_t q_lock = PTHREAD_MUTEX_INITIALIZER;

static int q_fd(intptr_t h)
{
	return h > 0 && h <= NQ && q[h - 1].used ? q[h - 1].fd : -1;
}

static int64_t now_ms(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec * 1000LL + t.tv_nsec / 1000000;
}

/* Options: dwSize, dwFlags, dwMaxMessages, cbMaxMessage, bReadAccess. Both ends read and write the
   FIFO, so it never blocks on open nor reports an end. */
intptr_t CreateMsgQueue(const uint8_t *name, const int32_t *o)
{
	char n[128], path[PATH_MAX];
	int fd, i;
	get_str(n, name, INT_MAX, sizeof n);
	if (o[3] < 1 || o[3] > PIPE_BUF - 4 || strchr(n, '/'))
		return 0;
	run_path(path, "q", n);
	mkfifo(path, 0600);
	if ((fd = open(path, O_RDWR | O_NONBLOCK | O_CLOEXEC)) < 0)
		return 0;
	pthread_mutex_lock(&q_lock);
	for (i = 0; i < NQ && q[i].used; i++)
		;
	if (i < NQ) {
		q[i].used = 1;
		q[i].fd = fd;
		q[i].count = o[2];
		q[i].size = o[3];
		strcpy(q[i].name, n);
	} else
		close(fd);
	pthread_mutex_unlock(&q_lock);
	return i < NQ ? i + 1 : 0;
}

int32_t CloseMsgQueue(intptr_t h)
{
	int fd = q_fd(h);
	if (fd < 0)
		return 0;
	q[h - 1].used = 0;
	close(fd);
	return 1;
}

/* Waits until one of the queues holds a message: its index, -1 on timeout, -2 for a bad handle. */
static int q_wait(int n, const int32_t *h, uint32_t ms)
{
	struct pollfd p[NQ];
	int64_t end = now_ms() + ms;
	int i, r;
	if (n < 1 || n > NQ)
		return -2;
	for (i = 0; i < n; i++) {
		p[i].fd = q_fd(h[i]);
		p[i].events = POLLIN;
		if (p[i].fd < 0)
			return -2;
	}
	do
		r = poll(p, n, ms == INFINITE ? -1 : end > now_ms() ? (int)(end - now_ms()) : 0);
	while (r < 0 && errno == EINTR);
	for (i = 0; i < n; i++)
		if (p[i].revents & POLLIN)
			return i;
	return -1;
}

int32_t ReadMsgQueue(int32_t h, uint8_t *buf, uint32_t size, uint32_t *read_len, uint32_t ms, uint32_t *flags)
{
	uint8_t r[PIPE_BUF];
	int i = q_wait(1, &h, ms);
	uint32_t n;
	if (i < 0 || read(q[h - 1].fd, r, 4 + q[h - 1].size) != 4 + q[h - 1].size) {
		last_error = i == -2 ? 6 : 1460;
		return 0;
	}
	n = get32(r);
	memcpy(buf, r + 4, n < size ? n : size);
	*read_len = n;
	*flags = 0;
	if (n > size)
		last_error = 122;
	return n <= size;
}

/* A full queue (count messages) is waited on, polling every 10 ms. */
int32_t WriteMsgQueue(intptr_t h, const uint8_t *buf, uint32_t len, uint32_t ms, uint32_t flags)
{
	uint8_t r[PIPE_BUF] = { 0 };
	int fd = q_fd(h), queued, size;
	int64_t end = now_ms() + ms;
	if (fd < 0 || len > (uint32_t)q[h - 1].size) {
		last_error = 87;
		return 0;
	}
	size = 4 + q[h - 1].size;
	put32(r, len);
	memcpy(r + 4, buf, len);
	for (;;) {
		if (ioctl(fd, FIONREAD, &queued) == 0 && queued / size < q[h - 1].count && write(fd, r, size) == size)
			return 1;
		if (ms != INFINITE && now_ms() >= end) {
			last_error = 1460;
			return 0;
		}
		usleep(10000);
	}
}

uint32_t WaitForSingleObject(intptr_t h, uint32_t ms)
{
	int32_t one = h;
	int i = q_wait(1, &one, ms);
	return i == 0 ? 0 : i == -1 ? WAIT_TIMEOUT : WAIT_FAILED;
}

/* Any of the queues; waiting for all is not supported. */
uint32_t WaitForMultipleObjects(int32_t n, const int32_t *h, int32_t all, uint32_t ms)
{
	int i = all ? -2 : q_wait(n, h, ms);
	return i >= 0 ? (uint32_t)i : i == -1 ? WAIT_TIMEOUT : WAIT_FAILED;
}

/* Notifications: the queue's name with what it asked for, in run/<kind>/<queue>. */
static intptr_t request(const char *kind, int32_t h, const char *what)
{
	char path[PATH_MAX];
	FILE *f;
	if (q_fd(h) < 0)
		return 0;
	run_path(path, kind, q[h - 1].name);
	if (!(f = fopen(path, "w")))
		return 0;
	fprintf(f, "%s\n", what);
	fclose(f);
	return h;
}

intptr_t RequestPowerNotifications(int32_t h, uint32_t flags)
{
	char what[16];
	snprintf(what, sizeof what, "%u", flags);
	return request("power", h, what);
}

intptr_t RequestDeviceNotifications(const uint8_t *guid, int32_t h, int32_t all)
{
	char what[40];
	int i;
	for (i = 0; i < 16; i++)
		sprintf(what + 2 * i, "%02x", guid[i]);
	return request("device", h, what);
}

/* Mutex */

int32_t CreateMutex(void *attr, int32_t owner, const uint8_t *name)
{
	char n[128], path[PATH_MAX];
	int fd;
	get_str(n, name, INT_MAX, sizeof n);
	run_path(path, "locks", n);
	if ((fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0600)) < 0) {
		last_error = 5;
		return 0;
	}
	last_error = flock(fd, LOCK_EX | LOCK_NB) ? 183 : 0;
	return fd;
}

/* Windows */

static int x_ignore(Display *d, XErrorEvent *e)
{
	return 0;
}

static Window find_window(Display *d, Window w, const char *title)
{
	Window root, parent, *kids = NULL, found = 0;
	unsigned n = 0, i;
	char *name = NULL;
	if (XFetchName(d, w, &name) && name && !strcmp(name, title))
		found = w;
	XFree(name);
	if (!found && XQueryTree(d, w, &root, &parent, &kids, &n))
		for (i = n; i > 0 && !found; i--) /* from the top of the stacking order, as on the device */
			found = find_window(d, kids[i - 1], title);
	XFree(kids);
	return found;
}

/* 0 without a display. */
intptr_t FindWindowW(const uint8_t *cls, const uint8_t *title)
{
	char t[1024];
	Display *d = XOpenDisplay(NULL);
	XErrorHandler old;
	Window w;
	if (!d)
		return 0;
	get_str(t, title, INT_MAX, sizeof t);
	old = XSetErrorHandler(x_ignore);
	w = find_window(d, DefaultRootWindow(d), t);
	XCloseDisplay(d);
	XSetErrorHandler(old);
	return w;
}

int32_t SetForegroundWindow(intptr_t w)
{
	Display *d = w ? XOpenDisplay(NULL) : NULL;
	XErrorHandler old;
	if (!d)
		return 0;
	old = XSetErrorHandler(x_ignore);
	XRaiseWindow(d, w);
	XCloseDisplay(d);
	XSetErrorHandler(old);
	return 1;
}

/* Processes: a handle is the process id. */

/* Splits a command line the Windows way: blanks separate, double quotes group, 2n backslashes and
   a quote are n backslashes, 2n+1 are n and a literal quote; other backslashes are literal. */
static int split(const char *s, char *out, char **argv, int max)
{
	int n = 0, quoted;
	size_t k;
	while (n < max) {
		while (*s == ' ' || *s == '\t')
			s++;
		if (!*s)
			break;
		argv[n++] = out;
		for (quoted = 0; *s && (quoted || (*s != ' ' && *s != '\t')); s++) {
			k = strspn(s, "\\");
			if (s[k] != '"') {
				memcpy(out, s, k ? k : 1);
				out += k ? k : 1;
				s += k ? k - 1 : 0;
				continue;
			}
			memset(out, '\\', k / 2);
			out += k / 2;
			s += k;
			if (k % 2)
				*out++ = '"';
			else
				quoted = !quoted;
		}
		*out++ = 0;
	}
	return n;
}

static void *reap(void *pid)
{
	waitpid((pid_t)(intptr_t)pid, NULL, 0);
	return NULL;
}

/* Info: PROCESS_INFORMATION (process and thread handles, then their ids). */
int32_t CreateProcess(const uint8_t *image, const uint8_t *cmd, void *pa, void *ta, int32_t inherit, int32_t flags,
	void *env, void *dir, void *si, uint8_t *info)
{
	char exe[PATH_MAX], path[PATH_MAX], line[8192], args[8192], mz[2] = "", *argv[64], *s;
	int argc = 0;
	intptr_t h;
	pid_t pid;
	pthread_t t;
	FILE *f;
	get_str(exe, image, INT_MAX, sizeof exe);
	for (s = exe; *s; s++)
		*s = *s == '\\' ? '/' : *s;
	if (!strncasecmp(exe, "/windows/", 9)) {
		for (s = exe; *s; s++)
			*s = tolower((unsigned char)*s);
		stubs_path(path, exe + 1);
	} else
		strcpy(path, exe);
	if ((f = fopen(path, "rb"))) {
		fread(mz, 1, 2, f);
		fclose(f);
	}
	if (!memcmp(mz, "MZ", 2))
		argv[argc++] = "mono";
	argv[argc++] = path;
	if (cmd) {
		get_str(line, cmd, INT_MAX, sizeof line);
		argc += split(line, args, argv + argc, 62);
	}
	argv[argc] = NULL;
	dev_path(line, "");
	setenv("STUB_DEVICE", line, 0); /* the child runs on this device */
	if (posix_spawnp(&pid, argv[0], NULL, NULL, argv, environ)) {
		last_error = 2;
		return 0;
	}
	if (!pthread_create(&t, NULL, reap, (void *)(intptr_t)pid))
		pthread_detach(t);
	h = pid;
	memcpy(info, &h, sizeof h);
	memcpy(info + sizeof h, &h, sizeof h);
	put32(info + 2 * sizeof h, pid);
	put32(info + 2 * sizeof h + 4, pid);
	return 1;
}

int32_t CloseHandle(intptr_t h)
{
	return 1;
}

intptr_t OpenProcess(int32_t access, int32_t inherit, int32_t pid)
{
	return pid > 0 && kill(pid, 0) == 0 ? pid : 0;
}

int32_t TerminateProcess(intptr_t h, int32_t code)
{
	return kill(h, SIGKILL) == 0;
}

intptr_t CreateToolhelp32Snapshot(int32_t flags, int32_t pid)
{
	DIR *d = opendir("/proc");
	return d ? (intptr_t)d : -1;
}

int32_t CloseToolhelp32Snapshot(intptr_t snap)
{
	return closedir((DIR *)snap) == 0;
}

/* The processes of this device are those started with the same device folder (STUB_DEVICE). */
static int on_device(int pid)
{
	static char env[65536];
	char path[64], mine[PATH_MAX], theirs[PATH_MAX], *e;
	int fd, n;
	snprintf(path, sizeof path, "/proc/%d/environ", pid);
	n = (fd = open(path, O_RDONLY | O_CLOEXEC)) < 0 ? 0 : read(fd, env, sizeof env - 1);
	if (fd >= 0)
		close(fd);
	env[n > 0 ? n : 0] = 0;
	dev_path(path, "");
	for (e = env; e < env + n; e += strlen(e) + 1)
		if (!strncmp(e, "STUB_DEVICE=", 12))
			return realpath(e + 12, theirs) && realpath(path, mine) && !strcmp(mine, theirs);
	return 0;
}

/* PROCESSENTRY32: the process id at 8, the exe name at 36. A program run by mono is named by
   its .exe. */
int32_t Process32Next(intptr_t snap, uint8_t *entry)
{
	char path[64], cmd[4096], *name, *a;
	struct dirent *de;
	int fd, pid, n;
	while ((de = readdir((DIR *)snap))) {
		if ((pid = atoi(de->d_name)) <= 0 || !on_device(pid))
			continue;
		snprintf(path, sizeof path, "/proc/%d/cmdline", pid);
		n = (fd = open(path, O_RDONLY | O_CLOEXEC)) < 0 ? 0 : read(fd, cmd, sizeof cmd - 1);
		if (fd >= 0)
			close(fd);
		if (n <= 0)
			continue;
		cmd[n] = 0;
		name = strrchr(cmd, '/') ? strrchr(cmd, '/') + 1 : cmd;
		if (!strncmp(name, "mono", 4) || !strcmp(name, "cli"))
			for (a = cmd + strlen(cmd) + 1; a < cmd + n; a += strlen(a) + 1)
				if (strlen(a) > 4 && !strcasecmp(a + strlen(a) - 4, ".exe")) {
					name = strrchr(a, '/') ? strrchr(a, '/') + 1 : a;
					break;
				}
		put32(entry + 8, pid);
		memset(entry + 36, 0, 520);
		put_str16(entry + 36, name, 259);
		return 1;
	}
	last_error = 18;
	return 0;
}

int32_t Process32First(intptr_t snap, uint8_t *entry)
{
	rewinddir((DIR *)snap);
	return Process32Next(snap, entry);
}
