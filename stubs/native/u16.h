/* Shared by the native stand-ins: the C# side marshals strings as UTF-16 (CharSet.Unicode); Linux calls take UTF-8. */
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

static char *conv(const char *to, const char *from, const char *in, size_t len, size_t *outlen)
{
    iconv_t cd = iconv_open(to, from);
    char *out = calloc(len * 2 + 4, 1), *o = out, *i = (char *)in;
    size_t il = len, ol = len * 2;
    iconv(cd, &i, &il, &o, &ol);
    iconv_close(cd);
    if (outlen) *outlen = o - out;
    return out;
}

static char *to8(const uint16_t *s)
{
    size_t n = 0;
    if (!s) return NULL;
    while (s[n]) n++;
    return conv("UTF-8", "UTF-16LE", (const char *)s, n * 2, NULL);
}

static uint16_t *to16(const char *s, size_t *n)
{
    size_t b;
    uint16_t *r = (uint16_t *)conv("UTF-16LE", "UTF-8", s, strlen(s), &b);
    if (n) *n = b / 2;
    return r;
}
