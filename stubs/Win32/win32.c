/* Stand-in for the Win32 entry points that SharpMedia calls (kernel32, dwmapi), for systems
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
