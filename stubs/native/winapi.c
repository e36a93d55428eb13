/*
 * Stand-in for the Windows calls that the add-in makes through P/Invoke (user32, kernel32 and
 * shlwapi). The build compiles this file into libuser32.so, libkernel32.so and libshlwapi.so,
 * which Mono finds beside the assemblies. X11 has no foreground-window rules to work around, so
 * the window calls only report success; GetCurrentThreadId and SHCreateMemStream do real work.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/syscall.h>

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)

/* ---- user32 ---- */
void *GetForegroundWindow(void) { return NULL; }
int SetForegroundWindow(void *hwnd) { return hwnd != NULL; }
int BringWindowToTop(void *hwnd) { return hwnd != NULL; }
int ShowWindow(void *hwnd, int cmd) { (void)hwnd; (void)cmd; return 1; }
int AttachThreadInput(uint32_t attach, uint32_t attachTo, int fAttach) { (void)attach; (void)attachTo; (void)fAttach; return 1; }
uint32_t GetWindowThreadProcessId(void *hwnd, uint32_t *processId)
{
    (void)hwnd;
    if (processId) *processId = 0;
    return 0; /* no window belongs to another thread here */
}

/* ---- kernel32 ---- */
uint32_t GetCurrentThreadId(void) { return (uint32_t)syscall(SYS_gettid); }

/* ---- shlwapi: a read-only IStream over a copy of the bytes ---- */
typedef struct MemStream MemStream;
typedef struct { void *fn[14]; } StreamVtbl;
struct MemStream {
    const StreamVtbl *vtbl;
    int32_t refs;
    uint32_t size, pos;
    uint8_t *data;
};

static const uint8_t ole_tail[8] = { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };

static int is_ole_iid(const GUID *iid, uint32_t d1)
{
    return iid->d1 == d1 && iid->d2 == 0 && iid->d3 == 0 && memcmp(iid->d4, ole_tail, 8) == 0;
}

static HRESULT ms_query(MemStream *s, const GUID *iid, void **out)
{
    if (!out) return E_POINTER;
    /* IUnknown and IStream */
    if (is_ole_iid(iid, 0x00000000) || is_ole_iid(iid, 0x0000000C)) {
        s->refs++;
        *out = s;
        return S_OK;
    }
    *out = NULL;
    return E_NOINTERFACE;
}

static uint32_t ms_addref(MemStream *s) { return (uint32_t)++s->refs; }

static uint32_t ms_release(MemStream *s)
{
    int32_t left = --s->refs;
    if (left == 0) {
        free(s->data);
        free(s);
    }
    return (uint32_t)left;
}

static HRESULT ms_read(MemStream *s, void *buf, uint32_t count, uint32_t *read)
{
    uint32_t n = s->size - s->pos;
    if (n > count) n = count;
    if (n) memcpy(buf, s->data + s->pos, n);
    s->pos += n;
    if (read) *read = n;
    return n == count ? S_OK : S_FALSE;
}

static HRESULT ms_notimpl(void) { return E_NOTIMPL; }

static const StreamVtbl ms_vtbl = { {
    (void *)ms_query, (void *)ms_addref, (void *)ms_release, (void *)ms_read,
    (void *)ms_notimpl, (void *)ms_notimpl, (void *)ms_notimpl, (void *)ms_notimpl,
    (void *)ms_notimpl, (void *)ms_notimpl, (void *)ms_notimpl, (void *)ms_notimpl,
    (void *)ms_notimpl, (void *)ms_notimpl } };

void *SHCreateMemStream(const uint8_t *init, uint32_t size)
{
    MemStream *s = calloc(1, sizeof *s);
    if (!s) return NULL;
    s->data = malloc(size ? size : 1);
    if (!s->data) { free(s); return NULL; }
    if (init && size) memcpy(s->data, init, size);
    s->vtbl = &ms_vtbl;
    s->refs = 1;
    s->size = init ? size : 0;
    return s;
}
