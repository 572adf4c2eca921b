/* Stand-in for the phone's sms.dll: opens a handle and prints each message it would send. */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>

static int handle_value;

intptr_t SmsOpen(const char *protocol, intptr_t modes, intptr_t *handle, intptr_t event)
{
    *handle = (intptr_t)&handle_value;
    return 0;
}

/* The UTF-16 text of size bytes, printed as UTF-8. */
static void print_utf16_n(const uint16_t *s, size_t count)
{
    for (size_t i = 0; i < count; i++) {
        uint16_t c = s[i];
        if (c < 0x80) putchar(c);
        else if (c < 0x800) { putchar(0xC0 | (c >> 6)); putchar(0x80 | (c & 0x3F)); }
        else { putchar(0xE0 | (c >> 12)); putchar(0x80 | ((c >> 6) & 0x3F)); putchar(0x80 | (c & 0x3F)); }
    }
}

/* The destination is an SMS_ADDRESS: a 32-bit address type, then the zero-terminated UTF-16 number. */
intptr_t SmsSendMessage(intptr_t handle, void *smsc, const uint8_t *destination, void *validity,
                        const uint8_t *data, size_t size, const uint8_t *providerData, size_t providerSize,
                        int encoding, size_t options, void *messageId)
{
    if (handle != (intptr_t)&handle_value || destination == NULL)
        return 0x80070057; /* E_INVALIDARG */
    const uint16_t *number = (const uint16_t *)(destination + 4);
    size_t length = 0;
    while (number[length]) length++;
    fputs("SMS to ", stdout);
    print_utf16_n(number, length);
    fputs(": ", stdout);
    print_utf16_n((const uint16_t *)data, size / 2);
    putchar('\n');
    fflush(stdout);
    return 0;
}

intptr_t SmsClose(intptr_t handle)
{
    return 0;
}
