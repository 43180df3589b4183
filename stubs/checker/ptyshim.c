/*
 * ptyshim.c - a shim for Mono's System.IO.Ports.SerialPort on a pseudo-terminal,
 * for runs and tests of MelviVik only (it is loaded with LD_PRELOAD, never shipped).
 *
 * Why: Mono 6.8's SerialPort.Open sets DTR/RTS with ioctl(TIOCMGET/TIOCMSET).
 * A pty (the CHECKER stand-in, stubs/checker/checker.py) has no modem lines, so
 * the kernel answers ENOTTY and Open throws
 * "IOException: Inappropriate ioctl for device" (mono/mono#20218, #21203).
 *
 * What: ioctl() is wrapped. For TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC the
 * real ioctl is tried first; if it fails (as it does on a pty), the call is made
 * to succeed on a per-fd software copy of the modem bits (initially
 * DTR|RTS|CTS|DSR|CD, i.e. "cable plugged, device ready"), so TIOCMGET returns
 * plausible bits and reflects what was set. Every other request, and every call
 * on a real serial port, goes to the real ioctl (dlsym RTLD_NEXT) unchanged.
 *
 * Build: gcc -shared -fPIC -O2 -o ptyshim.so ptyshim.c -ldl   (start.sh does it)
 * Use:   LD_PRELOAD=/tmp/melvivik-standins/checker/ptyshim.so mono MelviVik.exe
 * Set PTYSHIM_DEBUG=1 to log each faked call to stderr.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/ioctl.h>
#include <termios.h>

#define SHIM_MAX_FD 4096
#define SHIM_DEFAULT_BITS (TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD)

typedef int (*real_ioctl_t)(int, unsigned long, ...);

static real_ioctl_t real_ioctl_fn;
/* 0 = never set for this fd (use default); otherwise bits | 0x80000000 */
static unsigned int shim_bits[SHIM_MAX_FD];

static real_ioctl_t get_real(void)
{
    if (!real_ioctl_fn)
        real_ioctl_fn = (real_ioctl_t)dlsym(RTLD_NEXT, "ioctl");
    return real_ioctl_fn;
}

static int current_bits(int fd)
{
    if (fd >= 0 && fd < SHIM_MAX_FD && shim_bits[fd])
        return (int)(shim_bits[fd] & 0x7fffffffu);
    return SHIM_DEFAULT_BITS;
}

static void store_bits(int fd, int bits)
{
    if (fd >= 0 && fd < SHIM_MAX_FD)
        shim_bits[fd] = ((unsigned int)bits & 0x7fffffffu) | 0x80000000u;
}

static void debug(const char *what, int fd, int bits)
{
    static int on = -1;
    if (on < 0) {
        const char *e = getenv("PTYSHIM_DEBUG");
        on = (e && *e && *e != '0') ? 1 : 0;
    }
    if (on)
        fprintf(stderr, "ptyshim: faked %s on fd %d (bits 0x%x)\n", what, fd, bits);
}

int ioctl(int fd, unsigned long request, ...)
{
    va_list ap;
    void *arg;
    real_ioctl_t real = get_real();
    int saved_errno, rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    if (!real) {
        errno = ENOSYS;
        return -1;
    }

    if (request != TIOCMGET && request != TIOCMSET &&
        request != TIOCMBIS && request != TIOCMBIC)
        return real(fd, request, arg);

    saved_errno = errno;
    rc = real(fd, request, arg);
    if (rc == 0)
        return 0;              /* a real serial port: leave it alone */
    if (errno == EBADF || errno == EFAULT || arg == NULL)
        return rc;             /* genuine misuse: report it */

    errno = saved_errno;
    switch (request) {
    case TIOCMGET:
        *(int *)arg = current_bits(fd);
        debug("TIOCMGET", fd, *(int *)arg);
        break;
    case TIOCMSET:
        store_bits(fd, *(const int *)arg);
        debug("TIOCMSET", fd, *(const int *)arg);
        break;
    case TIOCMBIS:
        store_bits(fd, current_bits(fd) | *(const int *)arg);
        debug("TIOCMBIS", fd, current_bits(fd));
        break;
    case TIOCMBIC:
        store_bits(fd, current_bits(fd) & ~*(const int *)arg);
        debug("TIOCMBIC", fd, current_bits(fd));
        break;
    }
    return 0;
}
