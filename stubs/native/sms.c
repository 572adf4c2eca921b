/* Stand-in for the phone's sms.dll: opens a handle and prints each message it would send. */
#include "utf16.h"

static int handle_value;

intptr_t SmsOpen(const char *protocol, intptr_t modes, intptr_t *handle, intptr_t event)
{
    *handle = (intptr_t)&handle_value;
    return 0;
}

/* The destination is an SMS_ADDRESS: a 32-bit address type, then the zero-terminated UTF-16 number. */
intptr_t SmsSendMessage(intptr_t handle, void *smsc, const uint8_t *destination, void *validity,
                        const uint8_t *data, size_t size, const uint8_t *providerData, size_t providerSize,
                        int encoding, size_t options, void *messageId)
{
    if (handle != (intptr_t)&handle_value || destination == NULL)
        return 0x80070057; /* E_INVALIDARG */
    const uint16_t *number = (const uint16_t *)(destination + 4);
    fputs("SMS to ", stdout);
    print_utf16(number, utf16_length(number));
    fputs(": ", stdout);
    print_utf16((const uint16_t *)data, size / 2);
    putchar('\n');
    fflush(stdout);
    return 0;
}

intptr_t SmsClose(intptr_t handle)
{
    return 0;
}
