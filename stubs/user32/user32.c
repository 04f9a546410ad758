/* Stand-in for Windows' user32.dll on machines without it: FindWindowW and SendMessageW over a
   table of windows that a stand-in program registers in the same process, by class name and
   window procedure. Built by stubs/mirc/Mirc.csproj into libuser32.so. */
#include <stdint.h>
#include <stddef.h>

typedef uint64_t (*WindowProcedure)(void *hwnd, uint32_t msg, uint32_t wParam, uint32_t lParam);

#define MAX_WINDOWS 16
#define MAX_CLASS_NAME 256

static struct {
    uint16_t className[MAX_CLASS_NAME];
    WindowProcedure procedure;
} windows[MAX_WINDOWS];

static int SameName(const uint16_t *a, const uint16_t *b)
{
    while (*a && *a == *b) {
        a++;
        b++;
    }
    return *a == *b;
}

/* Returns the window's handle, or 0 when the table is full or the name too long. */
void *RegisterWindow(const uint16_t *className, WindowProcedure procedure)
{
    for (intptr_t i = 0; i < MAX_WINDOWS; i++) {
        if (windows[i].procedure == NULL) {
            size_t n = 0;
            while (className[n] && n < MAX_CLASS_NAME - 1) {
                windows[i].className[n] = className[n];
                n++;
            }
            if (className[n]) {
                return NULL;
            }
            windows[i].className[n] = 0;
            windows[i].procedure = procedure;
            return (void *)(i + 1);
        }
    }
    return NULL;
}

void UnregisterWindow(void *hwnd)
{
    intptr_t i = (intptr_t)hwnd - 1;
    if (i >= 0 && i < MAX_WINDOWS) {
        windows[i].procedure = NULL;
    }
}

void *FindWindowW(const uint16_t *className, const uint16_t *windowName)
{
    (void)windowName;
    for (intptr_t i = 0; i < MAX_WINDOWS; i++) {
        if (windows[i].procedure != NULL && (className == NULL || SameName(windows[i].className, className))) {
            return (void *)(i + 1);
        }
    }
    return NULL;
}

uint64_t SendMessageW(void *hwnd, uint32_t msg, uint32_t wParam, uint32_t lParam)
{
    intptr_t i = (intptr_t)hwnd - 1;
    if (i < 0 || i >= MAX_WINDOWS || windows[i].procedure == NULL) {
        return 0;
    }
    return windows[i].procedure(hwnd, msg, wParam, lParam);
}
