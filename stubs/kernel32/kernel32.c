/*
 * Stand-in for GetPrivateProfileString from Windows' kernel32, which Linux lacks: built into
 * libkernel32.so beside the assemblies that call it (see kernel32.targets), so that
 * DllImport("kernel32") finds it. As Windows does, it reads the .ini file, finds the section and
 * the key whatever their letter case, and copies the value, trimmed and cut to the buffer, or the
 * default when the file, section or key is missing; it returns the length copied. Strings are
 * UTF-16, as CharSet.Unicode passes them; the file is read as UTF-8.
 */
#include <stdio.h>
#include <stdint.h>

static int lower(int c)
{
    return c >= 'A' && c <= 'Z' ? c + 32 : c;
}

static int is_space(int c)
{
    return c == ' ' || c == '\t' || c == '\r' || c == '\n';
}

/* Decodes UTF-8 text of up to n bytes into UTF-16, returning the number of code units. */
static int utf8_to_utf16(const unsigned char *text, int n, uint16_t *out)
{
    int length = 0;
    for (int i = 0; i < n; i++) {
        int c = text[i];
        if (c >= 0xE0 && i + 2 < n) {
            c = ((c & 0x0F) << 12) | ((text[i + 1] & 0x3F) << 6) | (text[i + 2] & 0x3F);
            i += 2;
        } else if (c >= 0xC0 && i + 1 < n) {
            c = ((c & 0x1F) << 6) | (text[i + 1] & 0x3F);
            i += 1;
        }
        out[length++] = (uint16_t)c;
    }
    return length;
}

/* True when the trimmed text of length n equals the string s, ignoring case. */
static int same(const uint16_t *text, int n, const uint16_t *s)
{
    while (n > 0 && is_space(text[0])) { text++; n--; }
    while (n > 0 && is_space(text[n - 1])) n--;
    int i = 0;
    for (; i < n && s[i]; i++) {
        if (lower(text[i]) != lower(s[i])) return 0;
    }
    return i == n && s[i] == 0;
}

static int copy(const uint16_t *text, int n, uint16_t *buffer, int size)
{
    while (n > 0 && is_space(text[0])) { text++; n--; }
    while (n > 0 && is_space(text[n - 1])) n--;
    if (size <= 0) return 0;
    if (n > size - 1) n = size - 1;
    for (int i = 0; i < n; i++) buffer[i] = text[i];
    buffer[n] = 0;
    return n;
}

int GetPrivateProfileString(const uint16_t *section, const uint16_t *key, const uint16_t *def,
                            uint16_t *buffer, int size, const uint16_t *file_path)
{
    char path[4096];
    int p = 0;
    for (int i = 0; file_path[i] && p < (int)sizeof(path) - 4; i++) {
        unsigned c = file_path[i];
        if (c < 0x80) {
            path[p++] = (char)c;
        } else if (c < 0x800) {
            path[p++] = (char)(0xC0 | (c >> 6));
            path[p++] = (char)(0x80 | (c & 0x3F));
        } else {
            path[p++] = (char)(0xE0 | (c >> 12));
            path[p++] = (char)(0x80 | ((c >> 6) & 0x3F));
            path[p++] = (char)(0x80 | (c & 0x3F));
        }
    }
    path[p] = 0;

    int def_length = 0;
    while (def && def[def_length]) def_length++;

    FILE *file = fopen(path, "rb");
    if (file) {
        char bytes[4096];
        uint16_t line[4096];
        int in_section = 0;
        while (fgets(bytes, sizeof(bytes), file)) {
            int n = 0;
            while (bytes[n]) n++;
            n = utf8_to_utf16((const unsigned char *)bytes, n, line);
            int start = 0;
            while (start < n && is_space(line[start])) start++;
            if (start < n && line[start] == '[') {
                int end = start + 1;
                while (end < n && line[end] != ']') end++;
                in_section = same(line + start + 1, end - start - 1, section);
            } else if (in_section) {
                int equals = start;
                while (equals < n && line[equals] != '=') equals++;
                if (equals < n && same(line + start, equals - start, key)) {
                    fclose(file);
                    return copy(line + equals + 1, n - equals - 1, buffer, size);
                }
            }
        }
        fclose(file);
    }
    return copy(def, def_length, buffer, size);
}
