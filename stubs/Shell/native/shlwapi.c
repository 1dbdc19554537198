/* Stand-in for the one shlwapi.dll function that ALLATO binds natively: StrCmpLogicalW.
   Strings arrive as UTF-16 (CharSet.Unicode). Runs of digits compare by their value, other
   characters compare case-insensitively, as the Windows shell orders file names. */
#include <stdint.h>

typedef uint16_t wchar16;

static int is_digit(wchar16 c) { return c >= '0' && c <= '9'; }

static wchar16 fold(wchar16 c) { return (c >= 'A' && c <= 'Z') ? (wchar16)(c - 'A' + 'a') : c; }

int StrCmpLogicalW(const wchar16 *a, const wchar16 *b)
{
    while (*a && *b) {
        if (is_digit(*a) && is_digit(*b)) {
            const wchar16 *sa, *sb;
            int la, lb;
            while (*a == '0') a++;
            while (*b == '0') b++;
            sa = a; sb = b;
            while (is_digit(*a)) a++;
            while (is_digit(*b)) b++;
            la = (int)(a - sa); lb = (int)(b - sb);
            if (la != lb) return la < lb ? -1 : 1;
            for (; sa < a; sa++, sb++)
                if (*sa != *sb) return *sa < *sb ? -1 : 1;
            continue;
        }
        if (fold(*a) != fold(*b)) return fold(*a) < fold(*b) ? -1 : 1;
        a++; b++;
    }
    if (*a) return 1;
    if (*b) return -1;
    return 0;
}
