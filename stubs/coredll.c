/*
 * Stand-in for Windows CE's coredll.dll: the calls the program makes through DllImport, on Linux.
 * Built by stubs/Stubs.csproj into libcoredll.so; Mono finds it through the <dllmap> in the
 * program's config file (001_PDAClient/App.config).
 *
 * - CreateMutex/ReleaseMutex/CloseHandle/GetLastError: a named mutex is a lock (flock) on a file
 *   in the user's session directory ($COREDLL_SESSION_DIR, else $XDG_RUNTIME_DIR/coredll, else
 *   ${TMPDIR:-/tmp}/coredll-<uid>), held until its handle is closed or the process ends; a second
 *   CreateMutex of the same name while it is held sets last error 183 (ERROR_ALREADY_EXISTS).
 *   The last error is kept per thread here (GetLastError is called directly) and mirrored to errno
 *   for DllImports marked SetLastError.
 * - GetDiskFreeSpaceEx: the real figures of the path's file system (statvfs).
 * - GetSystemPowerStatusEx: mains power, no battery.
 * - SystemParametersInfo(SPI_GETOEMINFO): the OEM text from $COREDLL_OEMINFO (default below),
 *   written as CE's UTF-16 into the caller's buffer.
 * - CreateProcess: starts the program at the path if it exists, else fails with
 *   ERROR_FILE_NOT_FOUND.
 * - Window, beep, input panel, power and idle calls: no windows of other programs exist here, so
 *   FindWindow finds none; the others do nothing and answer success.
 * Paths are read as MONO_IOMAP=all reads them: '\' is '/', and names are matched ignoring case.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <unistd.h>

extern char **environ;

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_PARAMETER 87
#define ERROR_ALREADY_EXISTS 183
#define SPI_GETOEMINFO 258

static __thread int last_error;

static void set_error(int code)
{
    last_error = code;
    errno = code;
}

int GetLastError(void)
{
    return last_error;
}

/* --- paths --------------------------------------------------------------------------------- */

/* Maps a CE path to this host: '\' becomes '/', and a part that does not exist as written is
 * looked up in its directory ignoring case. */
static void host_path(const char *in, char *out, size_t size)
{
    char tmp[PATH_MAX];
    size_t n = 0;
    snprintf(tmp, sizeof tmp, "%s", in);
    for (char *p = tmp; *p; p++)
        if (*p == '\\')
            *p = '/';
    out[0] = '\0';
    if (tmp[0] == '/') {
        snprintf(out, size, "/");
        n = 1;
    }
    char *save = NULL;
    for (char *part = strtok_r(tmp, "/", &save); part; part = strtok_r(NULL, "/", &save)) {
        char candidate[PATH_MAX];
        struct stat st;
        snprintf(candidate, sizeof candidate, "%s%s", out, part);
        if (stat(candidate, &st) != 0) {
            DIR *dir = opendir(n == 0 ? "." : out);
            if (dir) {
                struct dirent *e;
                while ((e = readdir(dir)) != NULL) {
                    if (strcasecmp(e->d_name, part) == 0) {
                        snprintf(candidate, sizeof candidate, "%s%s", out, e->d_name);
                        break;
                    }
                }
                closedir(dir);
            }
        }
        snprintf(out, size, "%s/", candidate);
        n = strlen(out);
    }
    /* no trailing '/' unless the path is the root */
    if (n > 1 && out[n - 1] == '/')
        out[n - 1] = '\0';
    if (out[0] == '\0')
        snprintf(out, size, ".");
}

/* --- handles and named mutexes ------------------------------------------------------------- */

#define MAX_HANDLES 256
#define HANDLE_BASE 0x100

static struct { int used; int fd; } handles[MAX_HANDLES];

static intptr_t new_handle(int fd)
{
    for (int i = 0; i < MAX_HANDLES; i++) {
        if (!__atomic_exchange_n(&handles[i].used, 1, __ATOMIC_SEQ_CST)) {
            handles[i].fd = fd;
            return HANDLE_BASE + i;
        }
    }
    return 0;
}

static int handle_index(intptr_t h)
{
    intptr_t i = h - HANDLE_BASE;
    return (i >= 0 && i < MAX_HANDLES && handles[i].used) ? (int)i : -1;
}

static void session_dir(char *out, size_t size)
{
    const char *dir = getenv("COREDLL_SESSION_DIR");
    if (dir && *dir) {
        snprintf(out, size, "%s", dir);
    } else if ((dir = getenv("XDG_RUNTIME_DIR")) && *dir) {
        snprintf(out, size, "%s/coredll", dir);
    } else {
        const char *tmp = getenv("TMPDIR");
        snprintf(out, size, "%s/coredll-%u", tmp && *tmp ? tmp : "/tmp", (unsigned)getuid());
    }
    mkdir(out, 0700);
}

void *CreateMutex(void *attributes, int initialOwner, const char *name)
{
    (void)attributes;
    (void)initialOwner;
    int fd = -1;
    int exists = 0;
    if (name && *name) {
        char dir[PATH_MAX], path[PATH_MAX + 64], safe[128];
        size_t i;
        for (i = 0; name[i] && i < sizeof safe - 1; i++)
            safe[i] = (name[i] == '/' || name[i] == '\\') ? '_' : name[i];
        safe[i] = '\0';
        session_dir(dir, sizeof dir);
        snprintf(path, sizeof path, "%s/%s.mutex", dir, safe);
        fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0600);
        if (fd < 0) {
            set_error(ERROR_PATH_NOT_FOUND);
            return NULL;
        }
        if (flock(fd, LOCK_EX | LOCK_NB) != 0)
            exists = 1;
    }
    intptr_t h = new_handle(fd);
    if (!h) {
        if (fd >= 0)
            close(fd);
        set_error(ERROR_NOT_ENOUGH_MEMORY);
        return NULL;
    }
    set_error(exists ? ERROR_ALREADY_EXISTS : ERROR_SUCCESS);
    return (void *)h;
}

/* Ownership is not tracked between threads: releasing keeps the named object (and its lock). */
int ReleaseMutex(void *mutex)
{
    if (handle_index((intptr_t)mutex) < 0) {
        set_error(ERROR_INVALID_HANDLE);
        return 0;
    }
    set_error(ERROR_SUCCESS);
    return 1;
}

int CloseHandle(int handle)
{
    int i = handle_index(handle);
    if (i < 0) {
        /* handles made by other stand-ins (e.g. the Bluetooth one) are theirs to close */
        set_error(ERROR_SUCCESS);
        return 1;
    }
    if (handles[i].fd >= 0)
        close(handles[i].fd);
    handles[i].fd = -1;
    __atomic_store_n(&handles[i].used, 0, __ATOMIC_SEQ_CST);
    set_error(ERROR_SUCCESS);
    return 1;
}

/* --- windows, input panel, sound, power ------------------------------------------------------ */

void *FindWindow(const char *className, const char *windowName)
{
    (void)className;
    (void)windowName;
    set_error(ERROR_SUCCESS);
    return NULL;
}

int SetForegroundWindow(void *hWnd) { (void)hWnd; set_error(ERROR_SUCCESS); return 1; }
int ShowWindow(void *hWnd, int cmdShow) { (void)hWnd; (void)cmdShow; set_error(ERROR_SUCCESS); return 1; }
int ShowWindowAsync(void *hWnd, int cmdShow) { (void)hWnd; (void)cmdShow; set_error(ERROR_SUCCESS); return 1; }
int IsIconic(void *hWnd) { (void)hWnd; set_error(ERROR_SUCCESS); return 0; }
int MessageBeep(unsigned int type) { (void)type; set_error(ERROR_SUCCESS); return 1; }
void SipShowIM(unsigned int flags) { (void)flags; set_error(ERROR_SUCCESS); }
void SystemIdleTimerReset(void) { set_error(ERROR_SUCCESS); }

int DevicePowerNotify(const char *device, int state, int flags)
{
    (void)device;
    (void)state;
    (void)flags;
    set_error(ERROR_SUCCESS);
    return ERROR_SUCCESS;
}

typedef struct {
    uint8_t ACLineStatus;
    uint8_t BatteryFlag;
    uint8_t BatteryLifePercent;
    uint8_t Reserved1;
    uint32_t BatteryLifeTime;
    uint32_t BatteryFullLifeTime;
    uint8_t Reserved2;
    uint8_t BackupBatteryFlag;
    uint8_t BackupBatteryLifePercent;
    uint8_t Reserved3;
    uint32_t BackupBatteryLifeTime;
    uint32_t BackupBatteryFullLifeTime;
} SYSTEM_POWER_STATUS_EX;

int GetSystemPowerStatusEx(SYSTEM_POWER_STATUS_EX *status, int update)
{
    (void)update;
    if (!status) {
        set_error(ERROR_INVALID_PARAMETER);
        return 0;
    }
    memset(status, 0, sizeof *status);
    status->ACLineStatus = 1;                 /* AC_LINE_ONLINE */
    status->BatteryFlag = 128;                /* BATTERY_FLAG_NO_BATTERY */
    status->BatteryLifePercent = 255;         /* BATTERY_PERCENTAGE_UNKNOWN */
    status->BatteryLifeTime = 0xFFFFFFFFu;    /* BATTERY_LIFE_UNKNOWN */
    status->BatteryFullLifeTime = 0xFFFFFFFFu;
    status->BackupBatteryFlag = 128;
    status->BackupBatteryLifePercent = 255;
    status->BackupBatteryLifeTime = 0xFFFFFFFFu;
    status->BackupBatteryFullLifeTime = 0xFFFFFFFFu;
    set_error(ERROR_SUCCESS);
    return 1;
}

int SystemParametersInfo(int action, int param, void *pv, int winIni)
{
    (void)winIni;
    if (action != SPI_GETOEMINFO || !pv || param < 2) {
        set_error(ERROR_INVALID_PARAMETER);
        return 0;
    }
    const char *oem = getenv("COREDLL_OEMINFO");
    if (!oem)
        oem = "Symbol handheld (host stand-in)";
    /* CE text is UTF-16. param is the buffer's size in bytes, but callers pass more than their
     * buffer holds, so the buffer's own text (as UTF-16, or as the UTF-8 copy Mono makes of an
     * ANSI string) also bounds the write. */
    uint16_t *out = pv;
    const unsigned char *bytes = pv;
    size_t capacity = 0;
    if (bytes[0] != 0 && bytes[1] == 0) {
        while (out[capacity])
            capacity++;
        capacity = (capacity + 1) * 2;
    } else {
        capacity = strlen(pv) + 1;
    }
    if (capacity > (size_t)param)
        capacity = (size_t)param;
    if (capacity < 2) {
        set_error(ERROR_INVALID_PARAMETER);
        return 0;
    }
    size_t max = capacity / 2 - 1, i;
    for (i = 0; oem[i] && i < max; i++)
        out[i] = (unsigned char)oem[i];
    out[i] = 0;
    set_error(ERROR_SUCCESS);
    return 1;
}

/* --- storage --------------------------------------------------------------------------------- */

int GetDiskFreeSpaceEx(const char *directory, uint64_t *freeBytesAvailable, uint64_t *totalBytes,
                       uint64_t *totalFreeBytes)
{
    char path[PATH_MAX];
    struct statvfs vfs;
    host_path(directory && *directory ? directory : "/", path, sizeof path);
    if (statvfs(path, &vfs) != 0) {
        set_error(errno == ENOENT || errno == ENOTDIR ? ERROR_PATH_NOT_FOUND : ERROR_INVALID_PARAMETER);
        return 0;
    }
    if (freeBytesAvailable)
        *freeBytesAvailable = (uint64_t)vfs.f_bavail * vfs.f_frsize;
    if (totalBytes)
        *totalBytes = (uint64_t)vfs.f_blocks * vfs.f_frsize;
    if (totalFreeBytes)
        *totalFreeBytes = (uint64_t)vfs.f_bfree * vfs.f_frsize;
    set_error(ERROR_SUCCESS);
    return 1;
}

/* --- processes ------------------------------------------------------------------------------- */

typedef struct {
    void *hProcess;
    void *hThread;
    int ProcessId;
    int ThreadId;
} PROCESS_INFORMATION;

int CreateProcess(const char *imageName, const char *cmdLine, void *processAttributes,
                  void *threadAttributes, int inheritHandles, int creationFlags, void *environment,
                  void *currentDir, void *startInfo, PROCESS_INFORMATION *info)
{
    (void)processAttributes;
    (void)threadAttributes;
    (void)inheritHandles;
    (void)creationFlags;
    (void)environment;
    (void)currentDir;
    (void)startInfo;
    char path[PATH_MAX];
    if (!imageName || !*imageName) {
        set_error(ERROR_INVALID_PARAMETER);
        return 0;
    }
    host_path(imageName, path, sizeof path);
    if (access(path, X_OK) != 0) {
        set_error(ERROR_FILE_NOT_FOUND);
        return 0;
    }
    char args[4096];
    char *argv[64];
    int argc = 0;
    argv[argc++] = path;
    snprintf(args, sizeof args, "%s", cmdLine ? cmdLine : "");
    char *save = NULL;
    for (char *a = strtok_r(args, " \t", &save); a && argc < 63; a = strtok_r(NULL, " \t", &save))
        argv[argc++] = a;
    argv[argc] = NULL;
    pid_t pid;
    if (posix_spawn(&pid, path, NULL, NULL, argv, environ) != 0) {
        set_error(ERROR_FILE_NOT_FOUND);
        return 0;
    }
    if (info) {
        info->hProcess = (void *)(intptr_t)pid;
        info->hThread = NULL;
        info->ProcessId = pid;
        info->ThreadId = 0;
    }
    set_error(ERROR_SUCCESS);
    return 1;
}
