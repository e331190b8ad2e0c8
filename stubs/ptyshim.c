/*
 * Stand-in support, not part of the library: loaded with LD_PRELOAD into the process that opens
 * the stand-in meter's pseudo-terminal. Mono's SerialPort.Open asks the line for its modem signals,
 * which a pseudo-terminal refuses with ENOTTY; those four requests then report success with all
 * signals off. Every other call passes through unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
    {
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    }
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET && arg)
        {
            *(int *)arg = 0;
        }
        return 0;
    }
    return result;
}
