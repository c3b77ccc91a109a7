/* Strings from CharSet.Unicode P/Invoke calls arrive as UTF-16; the C library wants UTF-8. */
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>

/* Returns a new UTF-8 string, to be freed by the caller. */
static char *utf16_to_utf8(const uint16_t *text)
{
    size_t units = 0;
    while (text[units])
        units++;
    size_t inLeft = units * 2, outLeft = units * 3;
    char *in = (char *)text, *result = malloc(outLeft + 1), *out = result;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    iconv(cd, &in, &inLeft, &out, &outLeft);
    iconv_close(cd);
    *out = 0;
    return result;
}
