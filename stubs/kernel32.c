/*
 * Stand-in for two Windows kernel32 functions, GetPrivateProfileString and
 * WritePrivateProfileString, which OperateIniFile calls through DllImport("kernel32") and Linux
 * lacks; not part of the library. Built into libkernel32.so, which Mono finds on
 * LD_LIBRARY_PATH. An INI file holds [section] headers and key=value lines; section and key
 * names compare without case. Each returns the type that OperateIniFile declares for it.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct
{
    char **line;
    int count; /* -1 where the file cannot be read */
} Lines;

static Lines load(const char *path)
{
    Lines lines = { NULL, -1 };
    FILE *file = fopen(path, "r");
    if (!file)
        return lines;
    lines.count = 0;
    char *line = NULL;
    size_t capacity = 0;
    ssize_t len;
    while ((len = getline(&line, &capacity, file)) != -1)
    {
        if (len > 0 && line[len - 1] == '\n')
            line[len - 1] = '\0';
        lines.line = realloc(lines.line, (lines.count + 1) * sizeof(char *));
        lines.line[lines.count++] = strdup(line);
    }
    free(line);
    fclose(file);
    return lines;
}

static void release(Lines *lines)
{
    for (int i = 0; i < lines->count; i++)
        free(lines->line[i]);
    free(lines->line);
}

static void trim(const char **start, const char **end)
{
    while (*start < *end && isspace((unsigned char)**start))
        (*start)++;
    while (*end > *start && isspace((unsigned char)(*end)[-1]))
        (*end)--;
}

static int same(const char *start, const char *end, const char *name)
{
    size_t n = end - start;
    return strlen(name) == n && strncasecmp(start, name, n) == 0;
}

/* Whether the line is a [section] header; of this section, where section is not NULL. */
static int is_header(const char *line, const char *section)
{
    const char *start = line, *end = line + strlen(line);
    trim(&start, &end);
    if (end - start < 2 || *start != '[' || end[-1] != ']')
        return 0;
    start++;
    end--;
    trim(&start, &end);
    return section == NULL || same(start, end, section);
}

/* The trimmed value where the line is key=value for this key, else NULL. */
static const char *key_value(const char *line, const char *key, size_t *len)
{
    const char *equals = strchr(line, '=');
    if (!equals)
        return NULL;
    const char *start = line, *end = equals;
    trim(&start, &end);
    if (!same(start, end, key))
        return NULL;
    start = equals + 1;
    end = line + strlen(line);
    trim(&start, &end);
    *len = end - start;
    return start;
}

/*
 * The index of the key's line in the section, or -1. *section_at is the header's index, or -1;
 * *insert_at is the index after the section's last non-blank line, where a new key goes.
 */
static int find(const Lines *lines, const char *section, const char *key, int *section_at, int *insert_at)
{
    size_t len;
    *section_at = -1;
    *insert_at = -1;
    for (int i = 0; i < lines->count; i++)
    {
        const char *line = lines->line[i];
        if (is_header(line, NULL))
        {
            if (*section_at >= 0)
                break;
            if (is_header(line, section))
            {
                *section_at = i;
                *insert_at = i + 1;
            }
            continue;
        }
        if (*section_at < 0)
            continue;
        if (key_value(line, key, &len))
            return i;
        if (line[strspn(line, " \t\r")] != '\0')
            *insert_at = i + 1;
    }
    return -1;
}

long GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size,
                             const char *path)
{
    const char *value = def ? def : "";
    size_t len = strlen(value);
    int section_at, insert_at;
    Lines lines = load(path);
    int at = (section && key) ? find(&lines, section, key, &section_at, &insert_at) : -1;
    if (at >= 0)
        value = key_value(lines.line[at], key, &len);
    if (size <= 0)
        len = 0;
    else
    {
        if (len > (size_t)size - 1)
            len = size - 1;
        memcpy(ret, value, len);
        ret[len] = '\0';
    }
    release(&lines);
    return (long)len;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    if (!section || !key || !value)
        return 0;
    int section_at, insert_at;
    Lines lines = load(path);
    if (lines.count < 0)
        lines.count = 0;
    int at = find(&lines, section, key, &section_at, &insert_at);
    FILE *file = fopen(path, "w");
    if (!file)
    {
        release(&lines);
        return 0;
    }
    for (int i = 0; i <= lines.count; i++)
    {
        if (i == at || (at < 0 && i == insert_at))
            fprintf(file, "%s=%s\n", key, value);
        if (i < lines.count && i != at)
            fprintf(file, "%s\n", lines.line[i]);
    }
    if (section_at < 0)
        fprintf(file, "[%s]\n%s=%s\n", section, key, value);
    int ok = fclose(file) == 0;
    release(&lines);
    return ok;
}
