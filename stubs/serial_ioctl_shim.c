/*
 * Stand-in for the USB serial driver (not part of the product): a library
 * loaded with LD_PRELOAD so that Mono's SerialPort can open the sensor
 * stand-in's pseudo-terminal. A pseudo-terminal has no modem lines, so the
 * modem-line ioctls (TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC) fail there with
 * ENOTTY; this answers success for them instead. Every other call is the
 * real one.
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
    void *argument;
    int result;

    va_start(args, request);
    argument = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, argument);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)argument = 0;
        return 0;
    }
    return result;
}
