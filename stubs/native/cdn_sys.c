/* Stand-in for the ERP's cdn_sys.dll compression calls, on zlib.
   In memory: raw deflate (no header); 0 = ok, -5 (Z_BUF_ERROR) = the destination is too small, other
   values = zlib errors; *destLen goes in as the room and comes back as the length written.
   Files (the .xlo packages): gzip; both calls return the size of the packed file (> 0) on success and
   0 on failure; DekompresujPlik refuses a file that is not a package. */
#include <stdio.h>
#include <string.h>
#include <zlib.h>

static int pamiec(int pakuj, unsigned char *dest, int *destLen, const unsigned char *src, int srcLen)
{
    z_stream s;
    int r;
    memset(&s, 0, sizeof s);
    r = pakuj ? deflateInit2(&s, Z_BEST_COMPRESSION, Z_DEFLATED, -15, 8, Z_DEFAULT_STRATEGY) : inflateInit2(&s, -15);
    if (r != Z_OK)
        return r;
    s.next_in = (unsigned char *)src;
    s.avail_in = (unsigned)srcLen;
    s.next_out = dest;
    s.avail_out = (unsigned)*destLen;
    r = pakuj ? deflate(&s, Z_FINISH) : inflate(&s, Z_FINISH);
    if (r == Z_STREAM_END) {
        *destLen = (int)s.total_out;
        r = Z_OK;
    } else if (r == Z_OK || (r == Z_BUF_ERROR && s.avail_out == 0)) {
        r = Z_BUF_ERROR;
    } else if (r == Z_BUF_ERROR) {
        r = Z_DATA_ERROR; /* the input ended before the stream did */
    }
    if (pakuj)
        deflateEnd(&s);
    else
        inflateEnd(&s);
    return r;
}

int KompresujWPamieci_Raw(unsigned char *pDest, int *pDestLen, const unsigned char *pSrc, int lSrcLen)
{
    return pamiec(1, pDest, pDestLen, pSrc, lSrcLen);
}

int DekompresujWPamieci_Raw(unsigned char *pDest, int *pDestLen, const unsigned char *pSrc, int lSrcLen)
{
    return pamiec(0, pDest, pDestLen, pSrc, lSrcLen);
}

static long rozmiar(const char *path)
{
    FILE *f = fopen(path, "rb");
    long n = -1;
    if (f && fseek(f, 0, SEEK_END) == 0)
        n = ftell(f);
    if (f)
        fclose(f);
    return n;
}

/* The Windows DLL takes '\\' separators: they become '/' here. */
static const char *sciezka(const char *path, char *buf)
{
    size_t i;
    for (i = 0; path[i] && i < 4095; i++)
        buf[i] = path[i] == '\\' ? '/' : path[i];
    buf[i] = 0;
    return buf;
}

int KompresujPlik(const char *pSrcWin, const char *pDestWin)
{
    char src[4096], dest[4096];
    const char *pSrc = sciezka(pSrcWin, src), *pDest = sciezka(pDestWin, dest);
    unsigned char buf[65536];
    size_t n;
    int ok = 1;
    FILE *in = fopen(pSrc, "rb");
    gzFile out = in ? gzopen(pDest, "wb9") : NULL;
    if (!out) {
        if (in)
            fclose(in);
        return 0;
    }
    while ((n = fread(buf, 1, sizeof buf, in)) > 0)
        if (gzwrite(out, buf, (unsigned)n) != (int)n)
            ok = 0;
    if (ferror(in))
        ok = 0;
    fclose(in);
    if (gzclose(out) != Z_OK || !ok) {
        remove(pDest);
        return 0;
    }
    return (int)rozmiar(pDest);
}

int DekompresujPlik(const char *pSrcWin, const char *pDestWin)
{
    char src[4096], dest[4096];
    const char *pSrc = sciezka(pSrcWin, src), *pDest = sciezka(pDestWin, dest);
    unsigned char buf[65536];
    int n, ok = 1;
    gzFile in = gzopen(pSrc, "rb");
    FILE *out;
    if (!in)
        return 0;
    n = gzread(in, buf, sizeof buf);
    if (n < 0 || gzdirect(in)) { /* unreadable, or plain data: not a package */
        gzclose(in);
        return 0;
    }
    out = fopen(pDest, "wb");
    if (!out) {
        gzclose(in);
        return 0;
    }
    for (; n > 0; n = gzread(in, buf, sizeof buf))
        if (fwrite(buf, 1, (size_t)n, out) != (size_t)n)
            ok = 0;
    if (n < 0)
        ok = 0;
    if (gzclose(in) != Z_OK)
        ok = 0;
    if (fclose(out) != 0 || !ok) {
        remove(pDest);
        return 0;
    }
    return (int)rozmiar(pSrc);
}
