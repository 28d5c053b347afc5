/* Stand-in for the phone's sms.dll: SmsOpen, SmsSendMessage and SmsClose only.
   A sent SMS is appended as a line "number<TAB>body" (UTF-8) to sent.txt in the working folder. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define TEXT_PROTOCOL "Microsoft Text SMS Protocol"
#define MAX_ADDRESS_LENGTH 128

int SmsOpen(const char *protocol, int32_t modes, void **handle, int32_t messageAvailableEvent)
{
    if (strcmp(protocol, TEXT_PROTOCOL) != 0)
        return 1;
    *handle = malloc(1);
    return 0;
}

/* A character of a phone number: a digit, '+', '*' or '#', as one UTF-16LE code unit. */
static int dialable(const uint8_t *c)
{
    return c[1] == 0 && c[0] != 0 && strchr("0123456789+*#", c[0]) != NULL;
}

/* Appends count UTF-16LE code units as UTF-8. */
static void put_utf16(FILE *file, const uint8_t *data, size_t count)
{
    size_t i;
    for (i = 0; i < count; i++)
    {
        uint32_t c = data[2 * i] | (data[2 * i + 1] << 8);
        uint32_t next = i + 1 < count ? (data[2 * i + 2] | (data[2 * i + 3] << 8)) : 0;
        if (c >= 0xD800 && c < 0xDC00 && next >= 0xDC00 && next < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (next - 0xDC00);
            i++;
        }
        if (c < 0x80)
            fputc(c, file);
        else if (c < 0x800)
            fprintf(file, "%c%c", 0xC0 | (c >> 6), 0x80 | (c & 0x3F));
        else if (c < 0x10000)
            fprintf(file, "%c%c%c", 0xE0 | (c >> 12), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
        else
            fprintf(file, "%c%c%c%c", 0xF0 | (c >> 18), 0x80 | ((c >> 12) & 0x3F), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
    }
}

int SmsSendMessage(void *handle, int32_t smscAddress, const uint8_t *destinationAddress, int32_t validityPeriod,
                   const uint8_t *data, int32_t dataSize, const uint8_t *providerData, int32_t providerDataSize,
                   int32_t dataEncoding, int32_t options, int32_t messageId)
{
    /* The number follows a 4-byte address type and ends with a NUL. */
    const uint8_t *number = destinationAddress + 4;
    size_t length = 0, digits = 0;
    FILE *file;
    while (length < MAX_ADDRESS_LENGTH && dialable(number + 2 * length))
    {
        digits += number[2 * length] >= '0' && number[2 * length] <= '9';
        length++;
    }
    if (!handle || digits == 0 || !(file = fopen("sent.txt", "ab")))
        return 1;
    put_utf16(file, number, length);
    fputc('\t', file);
    put_utf16(file, data, dataSize / 2);
    fputc('\n', file);
    fclose(file);
    return 0;
}

int SmsClose(void *handle)
{
    free(handle);
    return 0;
}
