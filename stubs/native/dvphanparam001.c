/*
 * Stand-in for the case-file host's parameter and login library dvphanparam001.dll: parameters
 * come from params.txt, the user who may log in from user.txt, and the login itself is kept in
 * session.txt, all in the data folder (see standin.h).
 */
#include "standin.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Writes parameter iParam into buffer (*max bytes) and sets *max to its length; 0 when unknown. */
EXPORT int GetParamString(int iParam, char *buffer, int *max)
{
    char key[16];
    size_t n = (max != NULL && *max > 0) ? (size_t)*max : 1;
    int found;
    snprintf(key, sizeof key, "%d", iParam);
    found = si_value("params.txt", key, buffer, n);
    if (!found && buffer != NULL)
        buffer[0] = '\0';
    if (max != NULL)
        *max = buffer != NULL ? (int)strlen(buffer) : 0;
    return found;
}

static int read_user(const char *file, int *user, int *location)
{
    char value[64];
    if (!si_value(file, "user", value, sizeof value))
        return 0;
    *user = atoi(value);
    *location = si_value(file, "location", value, sizeof value) ? atoi(value) : 0;
    return 1;
}

/* Logs in the user of user.txt; fails when there is none. */
EXPORT int Login(int iDb, int *user, int *location, int flags)
{
    char text[128];
    int u, l;
    (void)iDb;
    (void)flags;
    if (!read_user("user.txt", &u, &l))
        return 0;
    snprintf(text, sizeof text, "user=%d\nlocation=%d", u, l);
    if (!si_write("session.txt", "w", text))
        return 0;
    *user = u;
    *location = l;
    return 1;
}

/* Ends the login; answers whether someone was logged in. */
EXPORT int Logout(void)
{
    char path[4096];
    return si_path("session.txt", path, sizeof path) && remove(path) == 0;
}

EXPORT int IsLoggedIn(int *location, int *id)
{
    int u, l;
    if (!read_user("session.txt", &u, &l))
        return 0;
    *id = u;
    *location = l;
    return 1;
}
