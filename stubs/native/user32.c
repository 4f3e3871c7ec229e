/*
 * Stand-in for Windows' user32.dll: the window functions the add-in calls through P/Invoke
 * (004 DialogHelper, 006 RuntimeUpdater, 009 NativeExcelWindow and ExcelApplication). There is no
 * Win32 window manager here: no window is in the foreground and no native window can be found,
 * so the callers fall back to their own parent window; every window belongs to this process.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

EXPORT int GetForegroundWindow(void)
{
    return 0;
}

EXPORT int GetWindowThreadProcessId(void *hwnd, int *processId)
{
    if (hwnd == 0)
        return 0;
    if (processId)
        *processId = (int)getpid();
    return (int)gettid();
}

EXPORT int SetForegroundWindow(void *hwnd)
{
    (void)hwnd;
    return 0;
}

EXPORT void *FindWindowEx(void *parent, void *childAfter, const char *className, const char *windowName)
{
    (void)parent; (void)childAfter; (void)className; (void)windowName;
    return 0;
}
