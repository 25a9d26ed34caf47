/* Stand-in for the Win32 entry points that SharpMedia calls (kernel32, dwmapi, ole32), for systems
   without Windows. Mono's dllmap in the program's and the players' .config files points the
   DllImports here. */
#include <stdint.h>
#include <stddef.h>
#include <time.h>

/* kernel32: a monotonic counter in nanoseconds */
int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    *count = (int64_t)ts.tv_sec * 1000000000LL + ts.tv_nsec;
    return 1;
}

/* dwmapi: there is no desktop composition to switch */
int DwmIsCompositionEnabled(int *enabled)
{
    *enabled = 0;
    return 0;
}

int DwmEnableComposition(unsigned int action)
{
    return 0;
}

/* ole32: there is no structured storage, so bookmark files cannot be opened or created */
#define STG_E_FILENOTFOUND ((int)0x80030002)
#define E_NOTIMPL ((int)0x80004001)

int StgOpenStorage(const void *name, void *priority, int mode, void *exclude, int reserved, void **storage)
{
    *storage = NULL;
    return STG_E_FILENOTFOUND;
}

int StgCreateDocfile(const void *name, int mode, int reserved, void **storage)
{
    *storage = NULL;
    return STG_E_FILENOTFOUND;
}

int OleSaveToStream(void *persist, void *stream)
{
    return E_NOTIMPL;
}

int OleLoadFromStream(void *stream, void *iid, void **obj)
{
    *obj = NULL;
    return E_NOTIMPL;
}
