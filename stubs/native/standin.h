/*
 * Stand-in for the case-file host's native libraries (dvphan*.dll, user32): shared helpers.
 * The host's data lives here in a plain folder named by the environment variable
 * PHANTASY_STANDIN_DIR:
 *   params.txt    number=value (1002 = text path)          db.txt      path=..., name=...
 *   user.txt      user=..., location=... (who may log in)   session.txt written by Login
 *   active.txt    the active matter's text                  executed.sql  IsExecute's statements
 *   dialog.txt    the dialogs' answers: akte=LOCATION NUMBER, adresse=LOCATION NUMBER, and for
 *                 the matter/address picker adresstext=BETART.LFDNR, aktetext=, betrieb=, rubrum=,
 *                 inhalt=, name1=, name2=, name3=
 *   windows.txt   class=handle (FindWindow)                 messages.txt  PostMessage's messages
 *   foko_LOCATION_NUMBER_SUBACCOUNT.csv  claims-account bookings: a header of FTC* column names,
 *                 then one booking a line, fields separated by ';', dates dd.MM.yyyy.
 * Matter text: SERIAL-YY/LOCATION, e.g. 56789-23/100 for number 23056789 (YY * 1,000,000 +
 * SERIAL) at location 100; the host leaves the century digit out of the text.
 */
#ifndef STANDIN_H
#define STANDIN_H
#include <stddef.h>

#define EXPORT __attribute__((visibility("default")))

/* Full path of a file in the data folder; 0 when PHANTASY_STANDIN_DIR is not set. */
int si_path(const char *file, char *out, size_t n);
/* The value of key in a key=value file; 1 when found. */
int si_value(const char *file, const char *key, char *out, size_t n);
/* The first line of a file; 1 when it is not empty. */
int si_first_line(const char *file, char *out, size_t n);
/* Writes (mode "w") or appends (mode "a") text and a line end; 1 on success. */
int si_write(const char *file, const char *mode, const char *text);
/* Parses matter text into location and number; 1 when it holds a matter. */
int si_parse_matter(const char *text, int *location, int *nr);
/* Copies src into a buffer of n bytes, cut to fit. */
void si_copy(char *dst, size_t n, const char *src);

#endif
