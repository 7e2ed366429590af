/*
 * Stand-in for kernel32 on Linux, for the tests: the calls the program makes, doing the real
 * work against a running process. Built with gcc as kernel32.dll.so, the name .NET's Linux
 * probing finds for DllImport("kernel32.dll").
 *
 * A process handle carries the pid. Reads and writes go through process_vm_readv/writev, so an
 * unmapped address fails and returns FALSE as on Windows. Toolhelp lists the files mapped in
 * /proc/<pid>/maps: name = the file's base name, base = its lowest address, size = the span.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <signal.h>
#include <unistd.h>
#include <sys/mman.h>
#include <sys/types.h>
#include <sys/uio.h>

typedef int BOOL;

#define SNAPSHOT_TAG 0x534e4150u

typedef struct {
    uint32_t dwSize, th32ModuleID, th32ProcessID, GlblcntUsage, ProccntUsage;
    uint8_t *modBaseAddr;
    uint32_t modBaseSize;
    void *hModule;
    char szModule[256];
    char szExePath[260];
} MODULEENTRY32;

typedef struct { char path[260]; uintptr_t lo, hi; } module_t;
typedef struct { uint32_t tag; int count, next; module_t *mods; } snapshot_t;

static pid_t handle_pid(void *h) { return (pid_t)(uintptr_t)h; }

void *OpenProcess(uint32_t access, BOOL inherit, int pid)
{
    (void)access; (void)inherit;
    if (pid <= 0 || kill(pid, 0) != 0) return NULL;
    return (void *)(uintptr_t)pid;
}

static BOOL transfer(int write, void *h, void *remote, void *local, size_t n, size_t *done)
{
    struct iovec l = { local, n }, r = { remote, n };
    ssize_t k = write ? process_vm_writev(handle_pid(h), &l, 1, &r, 1, 0)
                      : process_vm_readv(handle_pid(h), &l, 1, &r, 1, 0);
    if (done) *done = k < 0 ? 0 : (size_t)k;
    return k == (ssize_t)n;
}

BOOL ReadProcessMemory(void *h, void *address, void *buffer, size_t n, size_t *read)
{
    return transfer(0, h, address, buffer, n, read);
}

BOOL WriteProcessMemory(void *h, void *address, const void *buffer, size_t n, size_t *written)
{
    return transfer(1, h, address, (void *)buffer, n, written);
}

/*
 * In the calling process this maps fresh pages. In another process it hands out zeroed room,
 * 16-byte aligned, from the file named heap that the game stand-in maps (stubs/fm.c): the first
 * 8 bytes there hold the next free offset. NULL when the room is used up or no heap is mapped.
 */
void *VirtualAllocEx(void *h, void *address, size_t n, uint32_t type, uint32_t protect)
{
    (void)address; (void)type; (void)protect;
    if (handle_pid(h) == getpid()) {
        void *m = mmap(NULL, n, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
        return m == MAP_FAILED ? NULL : m;
    }
    char path[64], line[1024];
    snprintf(path, sizeof path, "/proc/%d/maps", handle_pid(h));
    FILE *f = fopen(path, "r");
    if (!f) return NULL;
    unsigned long lo = 0, hi = 0;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\n")] = 0;
        size_t k = strlen(line);
        if (k > 5 && strcmp(line + k - 5, "/heap") == 0 && sscanf(line, "%lx-%lx", &lo, &hi) == 2) break;
        lo = 0;
    }
    fclose(f);
    uint64_t next;
    if (!lo || !transfer(0, h, (void *)lo, &next, 8, NULL)) return NULL;
    if (next == 0) next = 16;
    uint64_t end = next + ((n + 15) & ~(size_t)15);
    if (end > hi - lo || !transfer(1, h, (void *)lo, &end, 8, NULL)) return NULL;
    return (void *)(lo + next);
}

void *CreateToolhelp32Snapshot(uint32_t flags, int pid)
{
    (void)flags;
    char path[64];
    snprintf(path, sizeof path, "/proc/%d/maps", pid > 0 ? pid : getpid());
    FILE *f = fopen(path, "r");
    if (!f) return (void *)(intptr_t)-1;

    snapshot_t *s = calloc(1, sizeof *s);
    s->tag = SNAPSHOT_TAG;
    char line[1024];
    while (fgets(line, sizeof line, f)) {
        unsigned long lo, hi;
        int off = 0;
        if (sscanf(line, "%lx-%lx %*s %*s %*s %*s %n", &lo, &hi, &off) < 2 || off == 0) continue;
        char *file = line + off;
        file[strcspn(file, "\n")] = 0;
        if (file[0] != '/') continue;
        int i;
        for (i = 0; i < s->count && strcmp(s->mods[i].path, file) != 0; i++) {}
        if (i == s->count) {
            s->mods = realloc(s->mods, (size_t)(s->count + 1) * sizeof *s->mods);
            strncpy(s->mods[i].path, file, sizeof s->mods[i].path - 1);
            s->mods[i].path[sizeof s->mods[i].path - 1] = 0;
            s->mods[i].lo = lo;
            s->mods[i].hi = hi;
            s->count++;
        }
        if (lo < s->mods[i].lo) s->mods[i].lo = lo;
        if (hi > s->mods[i].hi) s->mods[i].hi = hi;
    }
    fclose(f);
    return s;
}

static BOOL fill(snapshot_t *s, MODULEENTRY32 *me)
{
    if (!s || s->tag != SNAPSHOT_TAG || s->next >= s->count) return 0;
    module_t *m = &s->mods[s->next++];
    const char *slash = strrchr(m->path, '/');
    me->modBaseAddr = (uint8_t *)m->lo;
    me->modBaseSize = (uint32_t)(m->hi - m->lo);
    me->hModule = (void *)m->lo;
    strncpy(me->szModule, slash ? slash + 1 : m->path, sizeof me->szModule - 1);
    me->szModule[sizeof me->szModule - 1] = 0;
    strncpy(me->szExePath, m->path, sizeof me->szExePath - 1);
    me->szExePath[sizeof me->szExePath - 1] = 0;
    return 1;
}

BOOL Module32First(void *snap, MODULEENTRY32 *me)
{
    snapshot_t *s = snap;
    if (!s || s->tag != SNAPSHOT_TAG) return 0;
    s->next = 0;
    return fill(s, me);
}

BOOL Module32Next(void *snap, MODULEENTRY32 *me) { return fill(snap, me); }

BOOL CloseHandle(void *h)
{
    snapshot_t *s = h;
    /* Process handles are pids, well below any heap address. */
    if ((uintptr_t)h > 0x400000 && (intptr_t)h != -1 && s->tag == SNAPSHOT_TAG) {
        s->tag = 0;
        free(s->mods);
        free(s);
    }
    return 1;
}
