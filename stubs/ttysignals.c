/*
 * Stand-in for a serial port's modem-control lines (DTR, RTS, CTS, DSR, CD) on the pseudo-terminal
 * that socat makes for the serial label printer (see README). Mono's SerialPort sets DTR and RTS
 * when it opens a port; a Linux pty (kernel 5.13 and later) refuses those ioctls with ENOTTY, and
 * Mono 6.8 then fails the open. Loaded with LD_PRELOAD, this keeps the lines of each pty itself:
 * TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC on a pty the kernel refuses are answered from a table
 * (the far end, the printer, shows CTS, DSR and CD up). Every other ioctl, and the modem ioctls of
 * real serial ports, go to the host unchanged. Built by stubs/Stubs.csproj into libttysignals.so.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

#define MAX_FDS 1024
#define PTY_SLAVE_FIRST_MAJOR 136    /* UNIX98 pty slaves: majors 136-143 */
#define PTY_SLAVE_LAST_MAJOR 143
#define FAR_END (TIOCM_CTS | TIOCM_DSR | TIOCM_CD)

static int lines[MAX_FDS];

static int is_pty(int fd)
{
    struct stat st;
    if (fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode))
        return 0;
    unsigned int m = major(st.st_rdev);
    return m >= PTY_SLAVE_FIRST_MAJOR && m <= PTY_SLAVE_LAST_MAJOR;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*host_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!host_ioctl)
        host_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int r = host_ioctl(fd, request, arg);
    if (r == 0 || (errno != ENOTTY && errno != EINVAL) || fd < 0 || fd >= MAX_FDS || arg == NULL || !is_pty(fd))
        return r;
    int *bits = (int *)arg;
    switch (request) {
    case TIOCMGET:
        *bits = (lines[fd] & (TIOCM_DTR | TIOCM_RTS)) | FAR_END;
        return 0;
    case TIOCMSET:
        lines[fd] = *bits;
        return 0;
    case TIOCMBIS:
        lines[fd] |= *bits;
        return 0;
    case TIOCMBIC:
        lines[fd] &= ~*bits;
        return 0;
    default:
        return r;
    }
}
