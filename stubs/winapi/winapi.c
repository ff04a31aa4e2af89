/*
 * Windows API stand-in: the kernel32, user32 and shcore calls that util's winapi class declares,
 * for a non-Windows OS under Mono (util.dll.config maps the three DLLs to this library).
 *
 * user32: FindWindow/FindWindowEx find the taskbar ("Shell_TrayWnd") and its notification area
 *   ("TrayNotifyWnd") only when WINAPI_TRAY_RECT ("left,top,right,bottom") is set; GetWindowRect
 *   of the notification area returns that rectangle. MonitorFromPoint returns a monitor.
 * shcore: GetDpiForMonitor returns WINAPI_DPI (96 when unset) on both axes.
 * kernel32: IsWow64Process succeeds with false. Named pipes live inside one process:
 *   CreateNamedPipe makes a connected socket pair and keeps the far end under the pipe's name
 *   (one instance: a second server of a served name fails), CreateFile of that name hands out
 *   the far end (a name nobody serves fails with ERROR_FILE_NOT_FOUND), ConnectNamedPipe succeeds
 *   once a client has opened it, and PIPE_NOWAIT makes the server end non-blocking.
 *   Mono's FileStream takes only handles that Mono opened, so each end is a descriptor that Mono
 *   opened on /dev/null, with the socket put in its place by dup2. Last errors go through errno.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <unistd.h>

/* Mono's embedding API, exported by the mono executable that loads this library. */
typedef struct _MonoObject MonoObject;
extern void *mono_get_corlib(void);
extern void *mono_domain_get(void);
extern void *mono_class_from_name(void *image, const char *name_space, const char *name);
extern void *mono_class_get_method_from_name(void *klass, const char *name, int param_count);
extern MonoObject *mono_runtime_invoke(void *method, void *obj, void **params, MonoObject **exc);
extern void *mono_string_new(void *domain, const char *text);
extern void *mono_object_unbox(MonoObject *obj);

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PIPE_BUSY 231
#define ERROR_PIPE_LISTENING 536
#define PIPE_NOWAIT 0x1

typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int x, y; } POINT;

#define TASKBAR ((void *)0x7101)
#define NOTIFY_AREA ((void *)0x7102)

static int tray_rect(RECT *r)
{
	const char *s = getenv("WINAPI_TRAY_RECT");
	return s && sscanf(s, "%d,%d,%d,%d", &r->left, &r->top, &r->right, &r->bottom) == 4;
}

void *FindWindow(const char *class_name, const char *window_name)
{
	RECT r;
	return tray_rect(&r) && class_name && strcmp(class_name, "Shell_TrayWnd") == 0 ? TASKBAR : NULL;
}

void *FindWindowEx(void *parent, void *child_after, const char *class_name, const char *window_name)
{
	return parent == TASKBAR && class_name && strcmp(class_name, "TrayNotifyWnd") == 0 ? NOTIFY_AREA : NULL;
}

int GetWindowRect(void *hwnd, RECT *rect)
{
	memset(rect, 0, sizeof *rect);
	if (hwnd != NOTIFY_AREA || !tray_rect(rect)) {
		errno = 1400; /* ERROR_INVALID_WINDOW_HANDLE */
		return 0;
	}
	return 1;
}

void *MonitorFromPoint(POINT pt, unsigned flags)
{
	return (void *)0x7201;
}

int GetDpiForMonitor(void *monitor, int dpi_type, unsigned *dpi_x, unsigned *dpi_y)
{
	const char *s = getenv("WINAPI_DPI");
	*dpi_x = *dpi_y = s ? (unsigned)atoi(s) : 96;
	return 0; /* S_OK */
}

int IsWow64Process(void *process, int *wow64)
{
	*wow64 = 0;
	return 1;
}

/* A descriptor opened by Mono's File.Open on /dev/null, with fd put in its place. The stream's
 * handle is then marked invalid, so that neither it nor its finalizer closes the descriptor. */
static intptr_t mono_handle_for(int fd)
{
	void *corlib = mono_get_corlib();
	void *open = mono_class_get_method_from_name(mono_class_from_name(corlib, "System.IO", "File"), "Open", 4);
	void *get_safe_handle = mono_class_get_method_from_name(
		mono_class_from_name(corlib, "System.IO", "FileStream"), "get_SafeFileHandle", 0);
	void *safe_handle = mono_class_from_name(corlib, "System.Runtime.InteropServices", "SafeHandle");
	void *get_handle = mono_class_get_method_from_name(safe_handle, "DangerousGetHandle", 0);
	void *set_invalid = mono_class_get_method_from_name(safe_handle, "SetHandleAsInvalid", 0);
	int mode = 3 /* FileMode.Open */, access = 3 /* FileAccess.ReadWrite */, share = 3 /* FileShare.ReadWrite */;
	void *args[] = { mono_string_new(mono_domain_get(), "/dev/null"), &mode, &access, &share };
	MonoObject *exc = NULL, *stream, *handle, *value;

	stream = mono_runtime_invoke(open, NULL, args, &exc);
	if (exc || !stream)
		return INVALID_HANDLE_VALUE;
	handle = mono_runtime_invoke(get_safe_handle, stream, NULL, &exc);
	if (exc || !handle)
		return INVALID_HANDLE_VALUE;
	value = mono_runtime_invoke(get_handle, handle, NULL, &exc);
	if (exc || !value)
		return INVALID_HANDLE_VALUE;
	intptr_t h = *(intptr_t *)mono_object_unbox(value);
	mono_runtime_invoke(set_invalid, handle, NULL, &exc);
	if (exc || dup2(fd, (int)h) < 0)
		return INVALID_HANDLE_VALUE;
	close(fd);
	return h;
}

struct pipe_entry {
	char *name;
	int far_end;   /* -1 once a client has taken it */
	intptr_t server;
	ino_t server_ino;
	struct pipe_entry *next;
};
static struct pipe_entry *pipes;

static ino_t inode_of(intptr_t fd)
{
	struct stat st;
	return fstat((int)fd, &st) == 0 ? st.st_ino : 0;
}

/* Whether the entry's server end is still open (its descriptor may since stand for another file). */
static int server_open(const struct pipe_entry *p)
{
	return inode_of(p->server) == p->server_ino;
}

/* The entry of a name whose server end is still open. */
static struct pipe_entry *served(const char *name)
{
	for (struct pipe_entry *p = pipes; p; p = p->next)
		if (strcmp(p->name, name) == 0 && server_open(p))
			return p;
	return NULL;
}

intptr_t CreateNamedPipe(const char *name, unsigned open_mode, unsigned pipe_mode, unsigned max_instances,
	unsigned out_size, unsigned in_size, unsigned timeout, void *security)
{
	int sv[2];
	if (served(name)) {
		errno = ERROR_PIPE_BUSY;
		return INVALID_HANDLE_VALUE;
	}
	if (socketpair(AF_UNIX, SOCK_STREAM, 0, sv) < 0)
		return INVALID_HANDLE_VALUE;
	intptr_t server = mono_handle_for(sv[0]);
	if (server == INVALID_HANDLE_VALUE) {
		close(sv[0]);
		close(sv[1]);
		return INVALID_HANDLE_VALUE;
	}
	if (pipe_mode & PIPE_NOWAIT)
		fcntl((int)server, F_SETFL, fcntl((int)server, F_GETFL) | O_NONBLOCK);

	struct pipe_entry *p = calloc(1, sizeof *p);
	p->name = strdup(name);
	p->far_end = sv[1];
	p->server = server;
	p->server_ino = inode_of(server);
	p->next = pipes;
	pipes = p;
	return server;
}

intptr_t CreateFile(const char *name, unsigned access, unsigned share, void *security, unsigned disposition,
	unsigned flags, void *template_file)
{
	struct pipe_entry *p = served(name);
	if (!p) {
		errno = ERROR_FILE_NOT_FOUND;
		return INVALID_HANDLE_VALUE;
	}
	if (p->far_end < 0) {
		errno = ERROR_PIPE_BUSY;
		return INVALID_HANDLE_VALUE;
	}
	intptr_t client = mono_handle_for(p->far_end);
	if (client != INVALID_HANDLE_VALUE)
		p->far_end = -1;
	return client;
}

int ConnectNamedPipe(intptr_t server, void *overlapped)
{
	for (struct pipe_entry *p = pipes; p; p = p->next)
		if (p->server == server && server_open(p)) {
			if (p->far_end < 0)
				return 1;
			errno = ERROR_PIPE_LISTENING;
			return 0;
		}
	errno = 6; /* ERROR_INVALID_HANDLE */
	return 0;
}
