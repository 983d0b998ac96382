/*
 * Stand-in for a serial port's modem lines on a pty: an LD_PRELOAD library, not part of the
 * library. Mono's SerialPort sets DTR and RTS with TIOCMGET/TIOCMSET, which a Linux pty refuses
 * with ENOTTY. Where the real ioctl fails so, this keeps the line bits itself for TIOCMGET,
 * TIOCMSET, TIOCMBIS and TIOCMBIC; every other call goes through unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, arg);
    if (result != -1 || errno != ENOTTY)
        return result;
    int *bits = arg;
    switch (request)
    {
    case TIOCMGET:
        *bits = lines;
        return 0;
    case TIOCMSET:
        lines = *bits;
        return 0;
    case TIOCMBIS:
        lines |= *bits;
        return 0;
    case TIOCMBIC:
        lines &= ~*bits;
        return 0;
    }
    return result;
}
