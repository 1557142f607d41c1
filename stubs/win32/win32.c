/*
 * Stand-in for the Win32 functions the bridge imports from kernel32, user32 and advapi32 (the
 * bridge's dllmap config points those names here). Each does the real work with POSIX calls:
 * thread ids, counting semaphores (handles are small numbers), thread message queues, and file
 * copy and delete, and the registry value that locates the .NET Framework.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <semaphore.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/syscall.h>
#include <time.h>
#include <unistd.h>

#define MAX_HANDLES 1024
#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102
#define WAIT_FAILED 0xffffffffu
#define INFINITE 0xffffffffu

static sem_t *semaphores[MAX_HANDLES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static sem_t *semaphore(void *h)
{
    long i = (long)h;
    return i > 0 && i < MAX_HANDLES ? semaphores[i] : NULL;
}

unsigned GetCurrentThreadId(void)
{
    return (unsigned)syscall(SYS_gettid);
}

void *CreateSemaphoreA(void *attributes, int initial, int maximum, const char *name)
{
    pthread_mutex_lock(&lock);
    for (long i = 1; i < MAX_HANDLES; i++) {
        if (!semaphores[i]) {
            semaphores[i] = malloc(sizeof(sem_t));
            sem_init(semaphores[i], 0, (unsigned)initial);
            pthread_mutex_unlock(&lock);
            return (void *)i;
        }
    }
    pthread_mutex_unlock(&lock);
    return NULL;
}

int ReleaseSemaphore(void *h, int count, int *previous)
{
    sem_t *s = semaphore(h);
    if (!s) return 0;
    if (previous) sem_getvalue(s, previous);
    while (count-- > 0) sem_post(s);
    return 1;
}

unsigned WaitForSingleObject(void *h, unsigned ms)
{
    sem_t *s = semaphore(h);
    if (!s) return WAIT_FAILED;
    if (ms == INFINITE) {
        while (sem_wait(s) != 0)
            if (errno != EINTR) return WAIT_FAILED;
        return WAIT_OBJECT_0;
    }
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    t.tv_sec += ms / 1000;
    t.tv_nsec += (long)(ms % 1000) * 1000000;
    if (t.tv_nsec >= 1000000000) { t.tv_sec++; t.tv_nsec -= 1000000000; }
    while (sem_timedwait(s, &t) != 0) {
        if (errno == ETIMEDOUT) return WAIT_TIMEOUT;
        if (errno != EINTR) return WAIT_FAILED;
    }
    return WAIT_OBJECT_0;
}

int CloseHandle(void *h)
{
    pthread_mutex_lock(&lock);
    sem_t *s = semaphore(h);
    if (s) {
        sem_destroy(s);
        free(s);
        semaphores[(long)h] = NULL;
    }
    pthread_mutex_unlock(&lock);
    return s != NULL;
}

#define MAX_MESSAGES 256
static struct { unsigned thread, message, wparam; int lparam; } messages[MAX_MESSAGES];
static int message_count;

int PostThreadMessageA(unsigned thread, unsigned message, unsigned wparam, int lparam)
{
    pthread_mutex_lock(&lock);
    int ok = message_count < MAX_MESSAGES;
    if (ok) {
        messages[message_count].thread = thread;
        messages[message_count].message = message;
        messages[message_count].wparam = wparam;
        messages[message_count].lparam = lparam;
        message_count++;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int DeleteFileA(const char *path)
{
    return unlink(path) == 0;
}

int CopyFileA(const char *from, const char *to, int fail_if_exists)
{
    if (fail_if_exists && access(to, F_OK) == 0) return 0;
    FILE *in = fopen(from, "rb");
    if (!in) return 0;
    FILE *out = fopen(to, "wb");
    if (!out) { fclose(in); return 0; }
    char buf[65536];
    size_t n;
    int ok = 1;
    while ((n = fread(buf, 1, sizeof buf, in)) > 0)
        if (fwrite(buf, 1, n, out) != n) { ok = 0; break; }
    fclose(in);
    ok &= fclose(out) == 0;
    return ok;
}

/* The registry: only the .NET Framework's InstallRoot is known, read from the setting
   NETFRAMEWORK_INSTALLROOT (a folder of this machine), with Framework64 or Framework below it for
   the 64-bit or 32-bit view. A key handle is the view it was opened in. */
#define KEY_WOW64_64KEY 0x100
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_MORE_DATA 234

int RegOpenKeyExA(void *parent, const char *name, unsigned options, unsigned access, void **key)
{
    if (!getenv("NETFRAMEWORK_INSTALLROOT") || strcasecmp(name, "SOFTWARE\\Microsoft\\.NETFramework") != 0)
        return ERROR_FILE_NOT_FOUND;
    *key = (void *)(long)(access & KEY_WOW64_64KEY ? 64 : 32);
    return 0;
}

int RegQueryValueExA(void *key, const char *name, unsigned *reserved, unsigned *type, unsigned char *data, unsigned *size)
{
    const char *root = getenv("NETFRAMEWORK_INSTALLROOT");
    if (!root || strcasecmp(name, "InstallRoot") != 0) return ERROR_FILE_NOT_FOUND;
    char value[4096];
    snprintf(value, sizeof value, "%s/%s/", root, (long)key == 64 ? "Framework64" : "Framework");
    unsigned n = (unsigned)strlen(value) + 1;
    if (type) *type = 1; /* REG_SZ */
    if (data && *size < n) { *size = n; return ERROR_MORE_DATA; }
    if (data) memcpy(data, value, n);
    *size = n;
    return 0;
}

int RegCloseKey(void *key)
{
    return 0;
}
