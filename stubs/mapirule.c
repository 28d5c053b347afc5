/* Stand-in for the phone's mapirule.dll, which catches SMS as they arrive.
   An arriving SMS is a line "number<TAB>body" of incoming.txt in the working folder; while capturing
   is on and messages are being passed, SmsMessageAvailable takes the first line out of that file. */
#include <time.h>
#include "phonefile.h"

static volatile int capturing;
static volatile int passing;

int ChangeCapturingFlag(int value)
{
    capturing = value;
    return 1;
}

int CaptureSmsMessages(void)
{
    passing = 1;
    return 1;
}

void TerminateSmsMessagePassing(void)
{
    passing = 0;
}

int SmsMessageAvailable(char *message, char *phoneNumber, FILETIME *arrived, int *count)
{
    long size;
    char *content, *end, *number, *body;
    uint64_t now;
    if (!capturing || !passing || !(content = read_all("incoming.txt", &size)))
        return 0;
    if (size == 0)
    {
        free(content);
        return 0;
    }
    end = line_end(content, content + size);
    remove_line("incoming.txt", content, size, content, end);
    split_sms(content, end, &number, &body);
    copy_text(phoneNumber, number, 64);
    copy_text(message, body, 1464);
    now = unix_to_filetime((uint64_t)time(NULL));
    arrived->low = (uint32_t)now;
    arrived->high = (uint32_t)(now >> 32);
    free(content);
    return 1;
}
