/* Stand-in for the ERP's CDN_PROC.dll: DANEBINARNEWSTAWC stores a binary item in a data folder
   (setting ERP_BINARY_DIR, default <TMPDIR or /tmp>/erp_danebinarne): the content as <id>.<extension>
   and a line "id, ObiTyp, ObiNumer, TypID, Nazwa, Rozszerzenie" (tab-separated) in index.txt; returns
   the new id (1, 2, ...) or 0 on failure. The strings come as BSTRs: under Mono a UTF-16 string with
   its byte length in the 4 bytes before it; they are stored as UTF-8. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

static char *utf8(const uint16_t *s)
{
    size_t n = s ? ((const uint32_t *)s)[-1] / 2 : 0, j = 0;
    char *o = malloc(n * 3 + 1);
    for (size_t i = 0; o && i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80)
            o[j++] = (char)c;
        else if (c < 0x800)
            o[j++] = (char)(0xC0 | c >> 6), o[j++] = (char)(0x80 | (c & 0x3F));
        else if (c < 0x10000)
            o[j++] = (char)(0xE0 | c >> 12), o[j++] = (char)(0x80 | (c >> 6 & 0x3F)), o[j++] = (char)(0x80 | (c & 0x3F));
        else
            o[j++] = (char)(0xF0 | c >> 18), o[j++] = (char)(0x80 | (c >> 12 & 0x3F)),
            o[j++] = (char)(0x80 | (c >> 6 & 0x3F)), o[j++] = (char)(0x80 | (c & 0x3F));
    }
    if (o)
        o[j] = 0;
    return o;
}

int DANEBINARNEWSTAWC(int ObiTyp, int ObiNumer, int TypID, uint16_t *Nazwa, uint16_t *Rozszerzenie, uint16_t *Dane)
{
    char dir[4096], path[4200], line[256];
    const char *d = getenv("ERP_BINARY_DIR"), *tmp = getenv("TMPDIR");
    char *nazwa = utf8(Nazwa), *ext = utf8(Rozszerzenie), *dane = utf8(Dane);
    int id = 0;
    FILE *f;
    if (d && *d)
        snprintf(dir, sizeof dir, "%s", d);
    else
        snprintf(dir, sizeof dir, "%s/erp_danebinarne", tmp && *tmp ? tmp : "/tmp");
    mkdir(dir, 0777);
    snprintf(path, sizeof path, "%s/index.txt", dir);
    if ((f = fopen(path, "r"))) {
        while (fgets(line, sizeof line, f))
            if (strchr(line, '\n'))
                id++;
        fclose(f);
    }
    id++;
    if (!nazwa || !ext || !dane || strchr(ext, '/')) {
        id = 0;
        goto koniec;
    }
    snprintf(path, sizeof path, "%s/%d.%s", dir, id, ext);
    if (!(f = fopen(path, "wb")) || fwrite(dane, 1, strlen(dane), f) != strlen(dane)) {
        if (f)
            fclose(f);
        id = 0;
        goto koniec;
    }
    fclose(f);
    snprintf(path, sizeof path, "%s/index.txt", dir);
    if (!(f = fopen(path, "a"))) {
        id = 0;
        goto koniec;
    }
    fprintf(f, "%d\t%d\t%d\t%d\t%s\t%s\n", id, ObiTyp, ObiNumer, TypID, nazwa, ext);
    fclose(f);
koniec:
    free(nazwa);
    free(ext);
    free(dane);
    return id;
}
