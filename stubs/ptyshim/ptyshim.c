/*
 * Stand-in for the modem lines (DTR, RTS, ...) of a real serial port, for serial code run against
 * a pseudo-terminal. A pty serves none of the modem-line ioctls (TIOCMGET, TIOCMSET, TIOCMBIS,
 * TIOCMBIC fail with ENOTTY or EINVAL), so Mono's SerialPort.Open with DTR on fails there with
 * "Inappropriate ioctl for device". Preloaded (LD_PRELOAD), this library lets those four ioctls
 * succeed on a terminal that refuses them, keeping the line bits per descriptor; every other call,
 * and every call a real port serves, goes through unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

#define MAX_FDS 4096

static int lines[MAX_FDS];

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	int *bits, result, error;

	va_start(ap, request);
	bits = va_arg(ap, int *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, bits);
	if (result != -1 || (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC))
		return result;
	error = errno;
	if ((error != ENOTTY && error != EINVAL) || fd < 0 || fd >= MAX_FDS || !isatty(fd)) {
		errno = error;
		return result;
	}
	if (request == TIOCMGET)
		*bits = lines[fd];
	else if (request == TIOCMSET)
		lines[fd] = *bits;
	else if (request == TIOCMBIS)
		lines[fd] |= *bits;
	else
		lines[fd] &= ~*bits;
	return 0;
}
