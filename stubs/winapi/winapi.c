/*
 * Stand-in for the Windows DLLs (Kernel32.dll, wininet.dll) that the programs call through
 * DllImport; under Mono a <dllmap> in the assembly's .config points them here.
 * Built by the build (winapi.targets) with the machine's C compiler.
 */
#include <stdint.h>
#include <stdio.h>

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

/* wininet.dll: reports a LAN connection (INTERNET_CONNECTION_LAN = 0x02). */
int InternetGetConnectedState(int *flags, int reserved)
{
	*flags = 0x02;
	return 1;
}
