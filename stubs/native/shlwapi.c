/* Stand-in for Windows' shlwapi.dll: StrCmpLogicalW only (natural string order, as Windows Explorer sorts names).
   Mono maps DllImport("shlwapi.dll") to libshlwapi.so; CharSet.Unicode strings arrive as UTF-16. */
#include <stdint.h>

typedef uint16_t wchar16;

static wchar16 fold(wchar16 c)
{
    if (c >= 'A' && c <= 'Z') return c + 32;
    if (c >= 0x0410 && c <= 0x042F) return c + 32;   /* Cyrillic А..Я */
    if (c >= 0x0400 && c <= 0x040F) return c + 80;   /* Cyrillic Ѐ..Џ */
    return c;
}

static int is_digit(wchar16 c) { return c >= '0' && c <= '9'; }

int StrCmpLogicalW(const wchar16 *a, const wchar16 *b)
{
    if (!a || !b) return a == b ? 0 : (a ? 1 : -1);
    while (*a && *b) {
        if (is_digit(*a) && is_digit(*b)) {
            while (*a == '0') a++;
            while (*b == '0') b++;
            const wchar16 *ea = a, *eb = b;
            while (is_digit(*ea)) ea++;
            while (is_digit(*eb)) eb++;
            long la = ea - a, lb = eb - b;
            if (la != lb) return la < lb ? -1 : 1;
            for (; a < ea; a++, b++)
                if (*a != *b) return *a < *b ? -1 : 1;
            continue;
        }
        wchar16 ca = fold(*a), cb = fold(*b);
        if (ca != cb) return ca < cb ? -1 : 1;
        a++; b++;
    }
    return *a ? 1 : (*b ? -1 : 0);
}
