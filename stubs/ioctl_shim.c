/*
 * Stand-in shim, not part of the Harvester: loaded with LD_PRELOAD so that Mono's SerialPort
 * can open a pseudo-terminal (the stand-in box, stubs/box.py). Mono sets the DTR and RTS lines
 * when it opens a port, and a pseudo-terminal refuses those ioctls ("Inappropriate ioctl for
 * device"). On a terminal that refuses them, TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC succeed
 * here (TIOCMGET reads no lines set); every other call passes through.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list ap;
	void *arg;
	int r;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	r = real_ioctl(fd, request, arg);
	if (r == -1 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)
		&& isatty(fd)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		errno = 0;
		return 0;
	}
	return r;
}
