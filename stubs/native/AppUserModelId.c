/* Stand-in for AppUserModelId.dll: the id of a shortcut is kept in a file beside it,
   "<shortcut>.AppUserModelId", as UTF-16 units. 0 means success, as DFShortcut expects. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define ID_CHARS 256

/* UTF-16 path to a UTF-8 path with '/' separators, plus the suffix of the id file. */
static int id_file(const uint16_t *filename, char *path, size_t size, int with_suffix)
{
    size_t n = 0;
    const char *suffix = with_suffix ? ".AppUserModelId" : "";
    for (; *filename; filename++) {
        uint32_t c = *filename;
        if (c >= 0xD800 && c < 0xDC00 && filename[1] >= 0xDC00 && filename[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++filename - 0xDC00);
        if (c == '\\')
            c = '/';
        if (n + 5 + strlen(suffix) >= size)
            return -1;
        if (c < 0x80) {
            path[n++] = (char)c;
        } else if (c < 0x800) {
            path[n++] = (char)(0xC0 | (c >> 6));
            path[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            path[n++] = (char)(0xE0 | (c >> 12));
            path[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            path[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            path[n++] = (char)(0xF0 | (c >> 18));
            path[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            path[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            path[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    strcpy(path + n, suffix);
    return 0;
}

static int shortcut_exists(const uint16_t *filename)
{
    char path[4096];
    FILE *f;
    if (id_file(filename, path, sizeof path, 0) != 0 || (f = fopen(path, "rb")) == 0)
        return 0;
    fclose(f);
    return 1;
}

int SetAppUserModelId(const uint16_t *filename, const uint16_t *appUserModelId)
{
    char path[4096];
    size_t length = 0;
    FILE *f;
    if (!shortcut_exists(filename) || id_file(filename, path, sizeof path, 1) != 0)
        return 1;
    while (appUserModelId[length])
        length++;
    if (length >= ID_CHARS || (f = fopen(path, "wb")) == 0)
        return 1;
    fwrite(appUserModelId, sizeof(uint16_t), length, f);
    fclose(f);
    return 0;
}

/* Fills at most ID_CHARS - 1 units and the terminator; a shortcut without a stored id gives "". */
int GetAppUserModelId(const uint16_t *filename, uint16_t *appUserModelId)
{
    char path[4096];
    size_t length = 0;
    FILE *f;
    if (!shortcut_exists(filename) || id_file(filename, path, sizeof path, 1) != 0)
        return 1;
    if ((f = fopen(path, "rb")) != 0) {
        length = fread(appUserModelId, sizeof(uint16_t), ID_CHARS - 1, f);
        fclose(f);
    }
    appUserModelId[length] = 0;
    return 0;
}
