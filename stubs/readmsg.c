/* Stand-in for the phone's readmsg.dll, which reads its SMS store.
   The store "Sms" is inbox.txt in the working folder, one SMS a line: "unix-seconds<TAB>number<TAB>body". */
#include "phonefile.h"

typedef struct { int next; } Store;

Store *MapiLogin(const char *msgStore)
{
    Store *store;
    if (strcmp(msgStore, "Sms") != 0)
        return NULL;
    store = calloc(1, sizeof *store);
    return store;
}

int MapiLogout(Store *store)
{
    free(store);
    return 1;
}

/* Gives the next message of the store later than since; with delete, it leaves inbox.txt. */
int GetNextMessage(Store *store, FILETIME since, char *body, char *number, FILETIME *received, int delete)
{
    long size;
    int index = 0;
    char *content, *line, *end, *tab;
    uint64_t after = ((uint64_t)since.high << 32) | since.low, when;
    if (!store || !(content = read_all("inbox.txt", &size)))
        return 0;
    for (line = content; line < content + size; line = end + 1, index++)
    {
        end = line_end(line, content + size);
        if (index < store->next)
            continue;
        when = unix_to_filetime(strtoull(line, &tab, 10));
        if (tab == line || *tab != '\t' || when <= after)
            continue;
        store->next = delete ? index : index + 1;
        if (delete)
            remove_line("inbox.txt", content, size, line, end);
        split_sms(tab + 1, end, &line, &tab);
        copy_text(number, line, 64);
        copy_text(body, tab, 1464);
        received->low = (uint32_t)when;
        received->high = (uint32_t)(when >> 32);
        free(content);
        return 1;
    }
    store->next = index;
    free(content);
    return 0;
}
