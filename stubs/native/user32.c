/*
 * Stand-in for the three window functions of Windows' user32.dll that the wrapper uses to reach
 * the case-file program: window messages are registered here, windows are looked up in
 * windows.txt (class=handle) and posted messages recorded in messages.txt (see standin.h).
 */
#include "standin.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_MESSAGES 64

static char *messages[MAX_MESSAGES];
static int messageCount;

/* The same name (any case) always gets the same number, from 0xC000 on; 0 when full. */
EXPORT int RegisterWindowMessage(const char *name)
{
    int i;
    for (i = 0; i < messageCount; i++)
    {
        if (strcasecmp(messages[i], name) == 0)
            return 0xC000 + i;
    }
    if (messageCount == MAX_MESSAGES)
        return 0;
    messages[messageCount] = strdup(name);
    return 0xC000 + messageCount++;
}

EXPORT void *FindWindow(const char *className, const char *windowName)
{
    char value[64];
    (void)windowName;
    if (className == NULL || !si_value("windows.txt", className, value, sizeof value))
        return NULL;
    return (void *)(size_t)strtoull(value, NULL, 10);
}

EXPORT int PostMessage(void *hwnd, int msg, int wParam, int lParam)
{
    char line[128];
    snprintf(line, sizeof line, "%zu %d %d %d", (size_t)hwnd, msg, wParam, lParam);
    return si_write("messages.txt", "a", line);
}
