/*
 * Stand-in for the Windows kernel32 functions that FenviBex.Utils imports, built as
 * libkernel32.so so that Mono on Linux finds it for DllImport("kernel32"):
 * the private-profile (INI file) functions, working on real INI files, and the mailslot functions.
 * Sections and keys match without case, a path may use '\' as its separator,
 * and the buffers and counts follow the Windows functions that the callers rely on.
 * Mailslots live in this process: a slot and the handles that write to it are small positive
 * numbers, and a slot's messages are read in the order they were written.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <stdint.h>
#include <pthread.h>

typedef struct
{
    char **lines;
    int count;
} Ini;

static char *unix_path(const char *path)
{
    char *copy = strdup(path);
    for (char *c = copy; *c; c++)
        if (*c == '\\')
            *c = '/';
    return copy;
}

static void ini_load(const char *file, Ini *ini)
{
    ini->lines = NULL;
    ini->count = 0;
    char *path = unix_path(file);
    FILE *f = fopen(path, "r");
    free(path);
    if (!f)
        return;
    char *line = NULL;
    size_t cap = 0;
    ssize_t n;
    while ((n = getline(&line, &cap, f)) >= 0)
    {
        while (n > 0 && (line[n - 1] == '\n' || line[n - 1] == '\r'))
            line[--n] = 0;
        ini->lines = realloc(ini->lines, (ini->count + 1) * sizeof(char *));
        ini->lines[ini->count++] = strdup(line);
    }
    free(line);
    fclose(f);
}

static int ini_save(const char *file, Ini *ini)
{
    char *path = unix_path(file);
    FILE *f = fopen(path, "w");
    free(path);
    if (!f)
        return 0;
    for (int i = 0; i < ini->count; i++)
        fprintf(f, "%s\r\n", ini->lines[i]);
    fclose(f);
    return 1;
}

static void ini_free(Ini *ini)
{
    for (int i = 0; i < ini->count; i++)
        free(ini->lines[i]);
    free(ini->lines);
}

static void ini_insert(Ini *ini, int at, char *line)
{
    ini->lines = realloc(ini->lines, (ini->count + 1) * sizeof(char *));
    memmove(ini->lines + at + 1, ini->lines + at, (ini->count - at) * sizeof(char *));
    ini->lines[at] = line;
    ini->count++;
}

/* Copies the text between first and last, without surrounding blanks, into out. */
static void trimmed(const char *first, const char *last, char *out, size_t size)
{
    while (first < last && isspace((unsigned char)*first))
        first++;
    while (last > first && isspace((unsigned char)last[-1]))
        last--;
    size_t len = (size_t)(last - first) < size - 1 ? (size_t)(last - first) : size - 1;
    memcpy(out, first, len);
    out[len] = 0;
}

/* The section name of a "[name]" line into name; 0 when the line is no section header. */
static int header_name(const char *line, char *name, size_t size)
{
    while (isspace((unsigned char)*line))
        line++;
    const char *close = strchr(line, ']');
    if (*line != '[' || !close)
        return 0;
    trimmed(line + 1, close, name, size);
    return 1;
}

/* Splits a "key=value" line; 0 for blank lines, comments and lines without '='. */
static int entry(const char *line, char *key, size_t ksize, char *value, size_t vsize)
{
    const char *eq = strchr(line, '=');
    const char *start = line;
    while (isspace((unsigned char)*start))
        start++;
    if (!eq || *start == ';' || *start == '[')
        return 0;
    trimmed(line, eq, key, ksize);
    trimmed(eq + 1, line + strlen(line), value, vsize);
    size_t len = strlen(value);
    if (len >= 2 && value[0] == '"' && value[len - 1] == '"')
    {
        memmove(value, value + 1, len - 2);
        value[len - 2] = 0;
    }
    return 1;
}

/* Index of the section's header line, or -1. */
static int find_section(Ini *ini, const char *section)
{
    char name[1024];
    for (int i = 0; i < ini->count; i++)
        if (header_name(ini->lines[i], name, sizeof name) && strcasecmp(name, section) == 0)
            return i;
    return -1;
}

/* Index of the line after the section that starts at header. */
static int section_end(Ini *ini, int header)
{
    char name[1024];
    int i = header + 1;
    while (i < ini->count && !header_name(ini->lines[i], name, sizeof name))
        i++;
    return i;
}

static int find_key(Ini *ini, int header, const char *key, char *value, size_t vsize)
{
    char k[1024];
    int end = section_end(ini, header);
    for (int i = header + 1; i < end; i++)
        if (entry(ini->lines[i], k, sizeof k, value, vsize) && strcasecmp(k, key) == 0)
            return i;
    return -1;
}

/* Copies src into dst of size chars, cut to fit; gives the count copied. */
static int copy_cut(char *dst, const char *src, int size)
{
    if (size <= 0)
        return 0;
    int len = (int)strlen(src);
    if (len > size - 1)
        len = size - 1;
    memcpy(dst, src, len);
    dst[len] = 0;
    return len;
}

/* Adds one string to a double-null-terminated list; 0 once the buffer is full. */
static int list_add(char *buffer, int size, int *pos, const char *item)
{
    int len = (int)strlen(item);
    if (*pos + len + 2 > size)
    {
        int room = size - *pos - 2;
        if (room > 0)
        {
            memcpy(buffer + *pos, item, room);
            *pos += room;
        }
        return 0;
    }
    memcpy(buffer + *pos, item, len + 1);
    *pos += len + 1;
    return 1;
}

/* Closes a list; the count leaves out the final terminator, and is size - 2 when cut off. */
static int list_end(char *buffer, int size, int pos, int complete)
{
    if (size < 2)
        return 0;
    if (!complete)
    {
        buffer[size - 2] = 0;
        buffer[size - 1] = 0;
        return size - 2;
    }
    if (pos == 0)
        buffer[pos + 1] = 0;
    buffer[pos] = 0;
    return pos;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *buffer, int size, const char *file)
{
    Ini ini;
    char value[4096];
    ini_load(file, &ini);
    int header = find_section(&ini, section);
    int found = header >= 0 && find_key(&ini, header, key, value, sizeof value) >= 0;
    ini_free(&ini);
    return copy_cut(buffer, found ? value : (def ? def : ""), size);
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    if (!section || !key)
        return 0;
    Ini ini;
    char old[4096];
    ini_load(file, &ini);
    int header = find_section(&ini, section);
    int line = header >= 0 ? find_key(&ini, header, key, old, sizeof old) : -1;
    int result = 1;
    if (!value)
    {
        if (line >= 0)
        {
            free(ini.lines[line]);
            memmove(ini.lines + line, ini.lines + line + 1, (ini.count - line - 1) * sizeof(char *));
            ini.count--;
            result = ini_save(file, &ini);
        }
        ini_free(&ini);
        return result;
    }
    char *text;
    if (asprintf(&text, "%s=%s", key, value) < 0)
        return 0;
    if (line >= 0)
    {
        free(ini.lines[line]);
        ini.lines[line] = text;
    }
    else if (header >= 0)
    {
        int at = section_end(&ini, header);
        while (at > header + 1 && ini.lines[at - 1][strspn(ini.lines[at - 1], " \t")] == 0)
            at--;
        ini_insert(&ini, at, text);
    }
    else
    {
        char *head;
        if (asprintf(&head, "[%s]", section) < 0)
            return 0;
        ini_insert(&ini, ini.count, head);
        ini_insert(&ini, ini.count, text);
    }
    result = ini_save(file, &ini);
    ini_free(&ini);
    return result;
}

int GetPrivateProfileSection(const char *section, char *buffer, int size, const char *file)
{
    Ini ini;
    char key[1024], value[4096], item[5200];
    int pos = 0, complete = 1;
    ini_load(file, &ini);
    int header = find_section(&ini, section);
    if (header >= 0)
    {
        int end = section_end(&ini, header);
        for (int i = header + 1; i < end && complete; i++)
        {
            if (!entry(ini.lines[i], key, sizeof key, value, sizeof value))
                continue;
            snprintf(item, sizeof item, "%s=%s", key, value);
            complete = list_add(buffer, size, &pos, item);
        }
    }
    ini_free(&ini);
    return list_end(buffer, size, pos, complete);
}

int GetPrivateProfileSectionNames(char *buffer, int size, const char *file)
{
    Ini ini;
    char name[1024];
    int pos = 0, complete = 1;
    ini_load(file, &ini);
    for (int i = 0; i < ini.count && complete; i++)
        if (header_name(ini.lines[i], name, sizeof name))
            complete = list_add(buffer, size, &pos, name);
    ini_free(&ini);
    return list_end(buffer, size, pos, complete);
}

/* Mailslots */

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define MAILSLOT_NO_MESSAGE (-1)
#define MAX_HANDLES 64

typedef struct Message
{
    struct Message *next;
    int size;
    char data[];
} Message;

typedef struct
{
    int used;
    int isSlot;
    char name[260];
    Message *first, *last;
    int count;
    intptr_t slot; /* a writer's slot, 0 once the slot is closed */
} Handle;

static Handle handles[MAX_HANDLES]; /* entry 0 stays unused, so handles are positive */
static pthread_mutex_t handles_lock = PTHREAD_MUTEX_INITIALIZER;

static intptr_t find_slot(const char *name)
{
    for (intptr_t i = 1; i < MAX_HANDLES; i++)
        if (handles[i].used && handles[i].isSlot && strcasecmp(handles[i].name, name) == 0)
            return i;
    return 0;
}

static intptr_t new_handle(int isSlot, const char *name, intptr_t slot)
{
    for (intptr_t i = 1; i < MAX_HANDLES; i++)
        if (!handles[i].used)
        {
            memset(&handles[i], 0, sizeof handles[i]);
            handles[i].used = 1;
            handles[i].isSlot = isSlot;
            snprintf(handles[i].name, sizeof handles[i].name, "%s", name);
            handles[i].slot = slot;
            return i;
        }
    return INVALID_HANDLE_VALUE;
}

static int is_slot(intptr_t h)
{
    return h > 0 && h < MAX_HANDLES && handles[h].used && handles[h].isSlot;
}

intptr_t CreateMailslot(const char *name, unsigned int maxMessageSize, unsigned int readTimeout, void *security)
{
    pthread_mutex_lock(&handles_lock);
    intptr_t h = find_slot(name) ? INVALID_HANDLE_VALUE : new_handle(1, name, 0);
    pthread_mutex_unlock(&handles_lock);
    return h;
}

/* Opens an open slot's name for writing. */
intptr_t CreateFile(const char *name, unsigned int access, unsigned int share, void *security,
                    unsigned int disposition, int flags, void *templateFile)
{
    pthread_mutex_lock(&handles_lock);
    intptr_t slot = find_slot(name);
    intptr_t h = slot ? new_handle(0, name, slot) : INVALID_HANDLE_VALUE;
    pthread_mutex_unlock(&handles_lock);
    return h;
}

int GetMailslotInfo(intptr_t h, unsigned int *maxMessageSize, int *nextSize, int *messageCount, unsigned int *readTimeout)
{
    pthread_mutex_lock(&handles_lock);
    int ok = is_slot(h);
    if (ok)
    {
        *nextSize = handles[h].first ? handles[h].first->size : MAILSLOT_NO_MESSAGE;
        *messageCount = handles[h].count;
    }
    pthread_mutex_unlock(&handles_lock);
    return ok;
}

/* Takes the next message; fails when there is none or it does not fit. */
int ReadFile(intptr_t h, char *buffer, int size, int *read, void *overlapped)
{
    pthread_mutex_lock(&handles_lock);
    Message *message = is_slot(h) ? handles[h].first : NULL;
    int ok = message && message->size <= size;
    if (ok)
    {
        memcpy(buffer, message->data, message->size);
        *read = message->size;
        handles[h].first = message->next;
        if (!handles[h].first)
            handles[h].last = NULL;
        handles[h].count--;
        free(message);
    }
    pthread_mutex_unlock(&handles_lock);
    return ok;
}

/* Adds one message to the writer's slot. */
int WriteFile(intptr_t h, const char *buffer, int size, int *written, void *overlapped)
{
    pthread_mutex_lock(&handles_lock);
    int ok = h > 0 && h < MAX_HANDLES && handles[h].used && !handles[h].isSlot && handles[h].slot;
    if (ok)
    {
        Handle *slot = &handles[handles[h].slot];
        Message *message = malloc(sizeof(Message) + size);
        message->next = NULL;
        message->size = size;
        memcpy(message->data, buffer, size);
        if (slot->last)
            slot->last->next = message;
        else
            slot->first = message;
        slot->last = message;
        slot->count++;
        *written = size;
    }
    pthread_mutex_unlock(&handles_lock);
    return ok;
}

/* Closes a slot, with its messages, or a writer. */
int CloseHandle(intptr_t h)
{
    pthread_mutex_lock(&handles_lock);
    int ok = h > 0 && h < MAX_HANDLES && handles[h].used;
    if (ok && handles[h].isSlot)
    {
        while (handles[h].first)
        {
            Message *next = handles[h].first->next;
            free(handles[h].first);
            handles[h].first = next;
        }
        for (intptr_t i = 1; i < MAX_HANDLES; i++)
            if (handles[i].used && !handles[i].isSlot && handles[i].slot == h)
                handles[i].slot = 0;
    }
    if (ok)
        handles[h].used = 0;
    pthread_mutex_unlock(&handles_lock);
    return ok;
}
