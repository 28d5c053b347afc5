/* Shared by the stand-ins for the phone's SMS libraries: its SMS are lines of plain files in the
   working folder. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { uint32_t low, high; } FILETIME;

/* The whole file, ended with a '\0', or NULL when it can't be read. */
static char *read_all(const char *path, long *size)
{
    char *content;
    FILE *file = fopen(path, "rb");
    if (!file)
        return NULL;
    fseek(file, 0, SEEK_END);
    *size = ftell(file);
    rewind(file);
    content = calloc(1, *size + 1);
    *size = (long)fread(content, 1, *size, file);
    fclose(file);
    return content;
}

/* The end of the line that starts at line: its '\n', or the end of the content. */
static char *line_end(char *line, char *end)
{
    char *newline = memchr(line, '\n', end - line);
    return newline ? newline : end;
}

/* Writes the content back without the line from line to its end, and the '\n' after it. */
static void remove_line(const char *path, char *content, long size, char *line, char *end)
{
    FILE *file = fopen(path, "wb");
    if (!file)
        return;
    fwrite(content, 1, line - content, file);
    if (end < content + size)
        fwrite(end + 1, 1, content + size - end - 1, file);
    fclose(file);
}

/* Copies at most size - 1 bytes of text and ends it, without cutting a UTF-8 character in two. */
static void copy_text(char *to, const char *text, size_t size)
{
    size_t length = strlen(text);
    if (length > size - 1)
    {
        length = size - 1;
        while (length > 0 && ((unsigned char)text[length] & 0xC0) == 0x80)
            length--;
    }
    memcpy(to, text, length);
    to[length] = '\0';
}

/* Splits the line "number<TAB>body" in place, dropping a '\r' before its end. */
static void split_sms(char *line, char *end, char **number, char **body)
{
    char *tab;
    *end = '\0';
    if (end > line && end[-1] == '\r')
        end[-1] = '\0';
    tab = strchr(line, '\t');
    if (tab)
        *tab++ = '\0';
    *number = line;
    *body = tab ? tab : end;
}

static uint64_t unix_to_filetime(uint64_t seconds)
{
    return (seconds + 11644473600ULL) * 10000000ULL;
}
