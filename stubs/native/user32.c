/* Stand-in for the two user32.dll functions that DFProcess imports. This machine has no window
   system with top-level windows, so a broadcast reaches nobody. */
#include <stdint.h>

/* Same name, same id in every process: a hash of the name folded into 0xC000..0xFFFF. */
unsigned int RegisterWindowMessage(const char *message)
{
    uint32_t hash = 2166136261u;
    if (message == 0 || *message == 0)
        return 0;
    for (; *message; message++)
        hash = (hash ^ (unsigned char)*message) * 16777619u;
    return 0xC000u + (hash % 0x4000u);
}

/* No top-level windows here: nothing is sent, and nothing has timed out. */
intptr_t SendMessageTimeout(intptr_t hwnd, unsigned int msg, intptr_t wParam, intptr_t lParam,
                            unsigned int flags, unsigned int timeout, uintptr_t result)
{
    return 1;
}
