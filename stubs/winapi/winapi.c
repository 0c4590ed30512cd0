/*
 * Stand-in for the Windows DLLs (Kernel32.dll, wininet.dll, user32.dll) that the programs call through
 * DllImport; under Mono a <dllmap> in the assembly's .config points them here.
 * Built by the build (winapi.targets) with the machine's C compiler.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <ifaddrs.h>
#include <net/if.h>

/* Kernel32.dll: Windows Error Reporting has nothing to register with here; report success (S_OK). */
int64_t WerRegisterFile(const void *filename, int fileType, int flags)
{
	return 0;
}

/* kernel32.dll: no speaker; the terminal bell stands in for the tone. */
int Beep(int freq, int duration)
{
	fputc('\a', stderr);
	return 1;
}

/* wininet.dll: connected when a network interface other than loopback is up
 * (INTERNET_CONNECTION_LAN = 0x02) or a proxy is set in http_proxy (INTERNET_CONNECTION_PROXY = 0x04). */
int InternetGetConnectedState(int *flags, int reserved)
{
	struct ifaddrs *list, *ifa;
	*flags = 0;
	if (getifaddrs(&list) == 0)
	{
		for (ifa = list; ifa != NULL; ifa = ifa->ifa_next)
			if ((ifa->ifa_flags & IFF_UP) && (ifa->ifa_flags & IFF_RUNNING) && !(ifa->ifa_flags & IFF_LOOPBACK))
				*flags |= 0x02;
		freeifaddrs(list);
	}
	if ((getenv("http_proxy") != NULL && *getenv("http_proxy")) || (getenv("HTTP_PROXY") != NULL && *getenv("HTTP_PROXY")))
		*flags |= 0x04;
	return *flags != 0;
}

/* user32.dll: there are no windows here, so none is found by that title (NULL). */
void *FindWindow(const void *className, const void *windowName)
{
	return NULL;
}

/* user32.dll: no window to bring forward (FALSE). */
int SetForegroundWindow(void *hWnd)
{
	return 0;
}
