/* Stand-in for the phone's coredll.dll: the exports the client's DllImports name. */
#include <stdlib.h>
#include "utf16.h"

#define LMEM_ZEROINIT 0x40

/* Same field order and types as ShellExecuteInfo in Shell.cs. */
typedef struct {
    uint32_t cbSize;
    uint32_t fMask;
    void *hwnd;
    void *lpVerb;
    const uint16_t *lpFile;
    void *lpParameters;
    void *lpDirectory;
    int32_t nShow;
    void *hInstApp;
    void *lpIDList;
    void *lpClass;
    void *hkeyClass;
    uint32_t dwHotKey;
    void *hIcon;
    void *hProcess;
} ShellExecuteInfo;

static int last_error;

void *LocalAlloc(int flags, int size)
{
    void *p = (flags & LMEM_ZEROINIT) ? calloc(1, size) : malloc(size);
    last_error = p ? 0 : 8; /* ERROR_NOT_ENOUGH_MEMORY */
    return p;
}

void LocalFree(void *ptr)
{
    free(ptr);
}

int GetLastError(void)
{
    return last_error;
}

/* There is no shell to open the file with: the stand-in prints what it would open. */
int ShellExecuteEx(ShellExecuteInfo *info)
{
    fputs("ShellExecuteEx: ", stdout);
    print_utf16(info->lpFile, utf16_length(info->lpFile));
    putchar('\n');
    fflush(stdout);
    return 1;
}

/* The stand-in's speaker is at full volume on both channels. */
int waveOutGetVolume(void *hwo, uint32_t *volume)
{
    *volume = 0xFFFFFFFF;
    return 0;
}
