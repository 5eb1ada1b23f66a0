/* Stand-in for the case-file host's native libraries: shared helpers (see standin.h). */
#include "standin.h"
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int si_path(const char *file, char *out, size_t n)
{
    const char *dir = getenv("PHANTASY_STANDIN_DIR");
    if (dir == NULL || *dir == '\0')
        return 0;
    snprintf(out, n, "%s/%s", dir, file);
    return 1;
}

static void chomp(char *s)
{
    size_t len = strlen(s);
    while (len > 0 && (s[len - 1] == '\n' || s[len - 1] == '\r'))
        s[--len] = '\0';
}

int si_value(const char *file, const char *key, char *out, size_t n)
{
    char path[4096], line[4096];
    size_t klen = strlen(key);
    FILE *f;
    int found = 0;
    if (!si_path(file, path, sizeof path) || (f = fopen(path, "r")) == NULL)
        return 0;
    while (!found && fgets(line, sizeof line, f) != NULL)
    {
        chomp(line);
        if (strncmp(line, key, klen) == 0 && line[klen] == '=')
        {
            si_copy(out, n, line + klen + 1);
            found = 1;
        }
    }
    fclose(f);
    return found;
}

int si_first_line(const char *file, char *out, size_t n)
{
    char path[4096], line[4096];
    FILE *f;
    if (!si_path(file, path, sizeof path) || (f = fopen(path, "r")) == NULL)
        return 0;
    line[0] = '\0';
    if (fgets(line, sizeof line, f) == NULL)
        line[0] = '\0';
    fclose(f);
    chomp(line);
    si_copy(out, n, line);
    return line[0] != '\0';
}

int si_write(const char *file, const char *mode, const char *text)
{
    char path[4096];
    FILE *f;
    if (!si_path(file, path, sizeof path) || (f = fopen(path, mode)) == NULL)
        return 0;
    fprintf(f, "%s\n", text);
    return fclose(f) == 0;
}

static const char *digits(const char *s, long *value)
{
    const char *start;
    while (*s == ' ')
        s++;
    start = s;
    *value = 0;
    while (isdigit((unsigned char)*s))
        *value = *value * 10 + (*s++ - '0');
    return s == start ? NULL : s;
}

int si_parse_matter(const char *text, int *location, int *nr)
{
    long serial, year, loc = 0;
    const char *s = text ? digits(text, &serial) : NULL;
    while (s != NULL && *s == ' ')
        s++;
    if (s == NULL || *s++ != '-' || (s = digits(s, &year)) == NULL)
        return 0;
    while (*s == ' ')
        s++;
    if (*s == '/')
    {
        /* The location may be written in groups (32-35), as the program shows it. */
        for (s++; *s != '\0'; s++)
        {
            if (isdigit((unsigned char)*s))
                loc = loc * 10 + (*s - '0');
        }
    }
    *nr = (int)(year * 1000000 + serial);
    *location = (int)loc;
    return 1;
}

void si_copy(char *dst, size_t n, const char *src)
{
    if (dst == NULL || n == 0)
        return;
    strncpy(dst, src, n - 1);
    dst[n - 1] = '\0';
}
