/*
 * user32.c: stand-in for the Windows library user32, built into libuser32.so. It is not
 * Windows: there is no window system, so it has PostMessageA alone, which takes any window but
 * 0 and delivers nothing. Posting to window 0 fails with ERROR_INVALID_WINDOW_HANDLE, kept in
 * errno, where the Kernel32.dll stand-in's GetLastError reads it. Left out: DefWindowProcA,
 * CallWindowProcA and SetWindowLongA, which nothing calls.
 */
#include <errno.h>
#include <stdint.h>

#define ERROR_INVALID_WINDOW_HANDLE 1400

int PostMessageA(int hwnd, int msg, int wparam, int64_t *lparam)
{
    (void)msg;
    (void)wparam;
    (void)lparam;
    if (hwnd == 0) {
        errno = ERROR_INVALID_WINDOW_HANDLE;
        return 0;
    }
    return 1;
}
