/*
 * Stand-in for the case-file host's text library dvphantext001.dll: the active matter comes from
 * active.txt, and the matter/address picker answers with dialog.txt (see standin.h).
 */
#include "standin.h"
#include <string.h>

#define TEXT_MAX 255

/* Writes the active matter's text (buffer of 100 bytes); 0 when none is active. */
EXPORT int GetAktiveAkte(char *matter)
{
    return si_first_line("active.txt", matter, 100);
}

/*
 * Answers 1 when dialog.txt holds an address text (BETART.LFDNR); every buffer whose key is
 * there is filled, the others keep what they hold (the matter text its preset). Bet.-art and
 * number come from the address text.
 */
EXPORT int AkteBetundAdressAuswahl(void *hwnd, int locStart, int actStart, char *betrieb, char *akte,
                                   char *rubrum, char *adressText, char *inhalt, char *name1,
                                   char *name2, char *name3, char *betArt, char *lfdNr)
{
    const char *keys[] = { "betrieb", "aktetext", "rubrum", "inhalt", "name1", "name2", "name3" };
    char *buffers[] = { betrieb, akte, rubrum, inhalt, name1, name2, name3 };
    char value[TEXT_MAX];
    char *dot;
    size_t i;
    (void)hwnd;
    (void)locStart;
    (void)actStart;
    if (!si_value("dialog.txt", "adresstext", value, sizeof value))
        return 0;
    si_copy(adressText, TEXT_MAX, value);
    dot = strchr(value, '.');
    si_copy(lfdNr, TEXT_MAX, dot != NULL ? dot + 1 : "");
    if (dot != NULL)
        *dot = '\0';
    si_copy(betArt, TEXT_MAX, value);
    for (i = 0; i < sizeof keys / sizeof keys[0]; i++)
    {
        if (si_value("dialog.txt", keys[i], value, sizeof value))
            si_copy(buffers[i], TEXT_MAX, value);
    }
    return 1;
}
