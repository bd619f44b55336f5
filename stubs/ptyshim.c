/* Stand-in for a serial port's modem lines on a pseudo-terminal: an LD_PRELOAD library for Mono.
 * Mono's SerialPort.Open sets DTR/RTS (TIOCM*) and, for a baud rate such as 250000, a custom divisor
 * (TIOCGSERIAL/TIOCSSERIAL); a pty refuses these with ENOTTY, so on a pty they are answered here.
 * A pty also drops a parity bit it is given, which fails Mono's next open with that parity; the bit
 * is not handed to a pty.
 * Built by stubs/env.sh; the device stand-ins under stubs/devices/ serve such ptys. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <linux/serial.h>

static int is_pty(int fd)
{
    char link[64], target[256];
    snprintf(link, sizeof link, "/proc/self/fd/%d", fd);
    ssize_t n = readlink(link, target, sizeof target - 1);
    if (n <= 0)
        return 0;
    target[n] = 0;
    return strncmp(target, "/dev/pts/", 9) == 0;
}

int tcsetattr(int fd, int actions, const struct termios *t)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    if (!real_tcsetattr)
        real_tcsetattr = dlsym(RTLD_NEXT, "tcsetattr");
    struct termios copy = *t;
    if (is_pty(fd))
        copy.c_cflag &= ~(PARENB | PARODD);
    return real_tcsetattr(fd, actions, &copy);
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result == 0 || (errno != ENOTTY && errno != EINVAL) || !is_pty(fd))
        return result;

    switch (request) {
    case TIOCMGET:
        *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        return 0;
    case TIOCMSET: case TIOCMBIS: case TIOCMBIC: case TIOCSSERIAL:
        return 0;
    case TIOCGSERIAL:
        memset(arg, 0, sizeof(struct serial_struct));
        ((struct serial_struct *)arg)->baud_base = 4000000;
        return 0;
    }
    return result;
}
