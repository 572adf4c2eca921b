/* Shared by the phone's stand-in libraries: prints count UTF-16 units as UTF-8 (the basic plane
   is enough for file names, numbers and short messages). */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>

static void print_utf16(const uint16_t *s, size_t count)
{
    for (size_t i = 0; i < count; i++) {
        uint16_t c = s[i];
        if (c < 0x80) putchar(c);
        else if (c < 0x800) { putchar(0xC0 | (c >> 6)); putchar(0x80 | (c & 0x3F)); }
        else { putchar(0xE0 | (c >> 12)); putchar(0x80 | ((c >> 6) & 0x3F)); putchar(0x80 | (c & 0x3F)); }
    }
}

static size_t utf16_length(const uint16_t *s)
{
    size_t length = 0;
    while (s && s[length]) length++;
    return length;
}
