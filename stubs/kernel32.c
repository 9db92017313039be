/* Stand-in for the two INI functions of Windows' kernel32 that the client calls
   (GetPrivateProfileString, WritePrivateProfileString). Mono has no kernel32, so
   src/App.config maps kernel32.dll to this library off Windows. Strings arrive as UTF-8. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Cuts the spaces around a piece of a line; returns its start and sets its end. */
static char *trim(char *s, char **end)
{
    char *e = s + strlen(s);
    while (*s == ' ' || *s == '\t') s++;
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n')) e--;
    *end = e;
    return s;
}

static int is_section(char *line, const char *section, int *is_header)
{
    char *end, *s = trim(line, &end);
    *is_header = *s == '[' && end > s && end[-1] == ']';
    return *is_header && (size_t)(end - s - 2) == strlen(section) && !strncmp(s + 1, section, end - s - 2);
}

/* Gives the start of the value if the line holds the key, else NULL. */
static char *key_value(char *line, const char *key)
{
    char *end, *s = trim(line, &end), *eq = memchr(s, '=', end - s), *k;
    if (!eq) return NULL;
    k = eq;
    while (k > s && (k[-1] == ' ' || k[-1] == '\t')) k--;
    return (size_t)(k - s) == strlen(key) && !strncmp(s, key, k - s) ? eq + 1 : NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *value, int size, const char *file)
{
    char line[4096], *found = NULL, *end;
    int in_section = 0, header;
    size_t n;
    FILE *f = fopen(file, "r");
    while (f && !found && fgets(line, sizeof line, f)) {
        int match = is_section(line, section, &header);
        if (header) in_section = match;
        else if (in_section) found = key_value(line, key);
    }
    if (f) fclose(f);
    if (found) { found = trim(found, &end); *end = 0; }
    else found = (char *)(def ? def : "");
    if (size <= 0) return 0;
    n = strlen(found);
    if (n > (size_t)size - 1) {
        n = size - 1;
        while (n > 0 && ((unsigned char)found[n] & 0xC0) == 0x80) n--; /* whole UTF-8 characters only */
    }
    memcpy(value, found, n);
    value[n] = 0;
    return (int)n;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    char line[4096], *text = NULL;
    size_t length = 0, at = (size_t)-1, cut = 0;   /* where the new line goes, and how much of the old one is replaced */
    int in_section = 0, seen = 0, header;
    FILE *f = fopen(file, "r");
    while (f && fgets(line, sizeof line, f)) {
        size_t l = strlen(line);
        int match = is_section(line, section, &header);
        if (header) in_section = match;
        if (match) seen = 1;
        if (in_section && !header && cut == 0 && key_value(line, key)) { at = length; cut = l; }
        text = realloc(text, length + l + 1);
        memcpy(text + length, line, l);
        length += l;
        if (in_section && l > 1 && cut == 0) at = length;   /* after the section's last line so far */
    }
    if (f) fclose(f);
    if (!(f = fopen(file, "w"))) { free(text); return 0; }
    if (!seen) {
        fwrite(text, 1, length, f);
        if (length > 0 && text[length - 1] != '\n') fputc('\n', f);
        fprintf(f, "[%s]\n%s=%s\n", section, key, value);
    } else {
        fwrite(text, 1, at, f);
        if (at > 0 && text[at - 1] != '\n') fputc('\n', f);
        fprintf(f, "%s=%s\n", key, value);
        fwrite(text + at + cut, 1, length - at - cut, f);
    }
    free(text);
    return fclose(f) == 0;
}
