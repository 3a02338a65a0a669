/* Stand-in for the ERP's synchronisation event list: the file named by ERP_EVENTS_FILE (default
   <TMPDIR or /tmp>/erp_events.txt) that the cdn_api stand-in serves through XLPobierzIloscZdarzen/
   XLPobierzZdarzenie. One event a line, UTF-8, tab-separated: Poziom, Status, TSWpisu, Opis.
   Poziom 0 is the run, deeper levels its steps; Status 2 = done (the reader shifts it by -2);
   TSWpisu = local time in seconds from 1990-01-01. Each run starts the list anew. */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

static FILE *zdarzenia_otworz(void)
{
    char path[4096];
    const char *p = getenv("ERP_EVENTS_FILE"), *tmp = getenv("TMPDIR");
    if (!p || !*p) {
        snprintf(path, sizeof path, "%s/erp_events.txt", tmp && *tmp ? tmp : "/tmp");
        p = path;
    }
    return fopen(p, "w");
}

static void zdarzenie(FILE *f, int poziom, int status, const char *fmt, ...)
{
    time_t t = time(NULL);
    struct tm lt;
    va_list ap;
    if (!f)
        return;
    localtime_r(&t, &lt);
    fprintf(f, "%d\t%d\t%ld\t", poziom, status, (long)(t + lt.tm_gmtoff - 631152000L));
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
}
