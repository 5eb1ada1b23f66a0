/*
 * Stand-in for the case-file host's dialog library dvphandlg001.dll: the matter and address
 * dialogs answer with dialog.txt in the data folder (akte= / adresse= LOCATION NUMBER, see
 * standin.h); without an answer they count as cancelled.
 */
#include "standin.h"
#include <stdio.h>

struct AkteNr
{
    short Standort;
    int Nr;
};

struct Adresse
{
    int Standort;
    int Nr;
};

static int answer(const char *key, int *location, int *nr)
{
    char value[128];
    return si_value("dialog.txt", key, value, sizeof value) && sscanf(value, "%d %d", location, nr) == 2;
}

/* Returns the result when a matter was chosen, NULL when the dialog was cancelled. */
EXPORT void *DialogOpenAkte(void *hwndParent, struct AkteNr *start, struct AkteNr *result, int actId)
{
    int location, nr;
    (void)hwndParent;
    (void)start;
    (void)actId;
    if (!answer("akte", &location, &nr))
        return NULL;
    result->Standort = (short)location;
    result->Nr = nr;
    return result;
}

EXPORT void *DialogAdressListe(void *hwndParent, struct Adresse *result)
{
    int location, nr;
    (void)hwndParent;
    if (!answer("adresse", &location, &nr))
        return NULL;
    result->Standort = location;
    result->Nr = nr;
    return result;
}
