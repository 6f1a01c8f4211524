/*
 * kernel32.c: stand-in for the Windows library Kernel32.dll, built into libKernel32.dll.so. It
 * is not Windows: it has GetLastError alone, which gives the last error that a stand-in set on
 * this thread. The stand-ins keep it in errno, as .NET does for Marshal.GetLastWin32Error here.
 */
#include <errno.h>
#include <stdint.h>

uint32_t GetLastError(void)
{
    return (uint32_t)errno;
}
