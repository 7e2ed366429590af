/*
 * Stand-in for the game, for the tests: a process named "fm" that maps a file named
 * game_plugin.dll (sparse, zero-filled) and waits until it is killed. It holds no game logic
 * and no data; a test attaches to it and lays out the game's structures through the program's
 * own memory writes. The module is 0x5000000 bytes for the fixed offsets the program reads,
 * plus room for the objects a test lays out. A second sparse file named heap is the room that
 * VirtualAllocEx hands out (stubs/kernel32.c); its first 8 bytes hold the next free offset.
 */
#define _GNU_SOURCE
#include <fcntl.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/mman.h>
#include <sys/prctl.h>

#define MODULE_SIZE (0x5000000UL + 0x1000000UL)
#define HEAP_SIZE 0x1000000UL

static char dir[] = "/tmp/fm-XXXXXX";
static char path[64], heap[64];

static void stop(int sig)
{
    (void)sig;
    unlink(path);
    unlink(heap);
    rmdir(dir);
    _exit(0);
}

int main(void)
{
    prctl(PR_SET_PTRACER, PR_SET_PTRACER_ANY);
    if (!mkdtemp(dir)) return 1;
    snprintf(path, sizeof path, "%s/game_plugin.dll", dir);
    snprintf(heap, sizeof heap, "%s/heap", dir);
    signal(SIGTERM, stop);
    signal(SIGINT, stop);
    signal(SIGHUP, stop);

    int fd = open(path, O_RDWR | O_CREAT | O_TRUNC, 0600);
    if (fd < 0 || ftruncate(fd, MODULE_SIZE) != 0) return 1;
    void *base = mmap(NULL, MODULE_SIZE, PROT_READ | PROT_WRITE, MAP_PRIVATE, fd, 0);
    if (base == MAP_FAILED) return 1;
    close(fd);
    fd = open(heap, O_RDWR | O_CREAT | O_TRUNC, 0600);
    if (fd < 0 || ftruncate(fd, HEAP_SIZE) != 0) return 1;
    if (mmap(NULL, HEAP_SIZE, PROT_READ | PROT_WRITE, MAP_PRIVATE, fd, 0) == MAP_FAILED) return 1;
    close(fd);

    printf("%p\n", base);
    fflush(stdout);
    for (;;) pause();
}
