/* Stand-in of the five advapi32 registry calls that ProductNameMigration declares, for Linux.
   The registry is a folder tree under $ADVAPI32_ROOT (default $HOME/.advapi32): HKEY_CURRENT_USER is
   the folder "HKEY_CURRENT_USER", a key is a folder, a value is a file holding the value's bytes.
   .NET on Linux binds the plain names (no W suffix), so these are the exported names. */
#define _POSIX_C_SOURCE 200809L
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef struct key { char path[4096]; } *HKEY;
#define HKEY_CURRENT_USER ((HKEY)(intptr_t)(int32_t)0x80000001)

static int32_t win_error(int error)
{
    switch (error)
    {
    case ENOENT: case ENOTDIR: return 2; /* ERROR_FILE_NOT_FOUND */
    case EACCES: case EPERM: case EROFS: return 5; /* ERROR_ACCESS_DENIED */
    case ENOMEM: return 8; /* ERROR_NOT_ENOUGH_MEMORY */
    case ENOSPC: return 112; /* ERROR_DISK_FULL */
    default: return 1016; /* ERROR_REGISTRY_IO_FAILED */
    }
}

/* Appends "/" + name (UTF-16, backslashes as separators) to the path in out, as UTF-8. */
static void append_name(char *out, size_t size, const uint16_t *name)
{
    size_t n = strlen(out);
    if (!name || !*name) return;
    if (n + 1 < size) out[n++] = '/';
    for (; *name && n + 4 < size; name++)
    {
        uint32_t c = *name;
        if (c >= 0xD800 && c < 0xDC00 && name[1] >= 0xDC00 && name[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++name - 0xDC00);
        if (c == '\\') out[n++] = '/';
        else if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | c >> 6); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000)
        {
            out[n++] = (char)(0xE0 | c >> 12); out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            out[n++] = (char)(0xF0 | c >> 18); out[n++] = (char)(0x80 | (c >> 12 & 0x3F));
            out[n++] = (char)(0x80 | (c >> 6 & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = 0;
}

/* Writes the folder of key + "/" + name into out. */
static void key_path(HKEY key, const uint16_t *name, char *out, size_t size)
{
    const char *root = getenv("ADVAPI32_ROOT"), *home = getenv("HOME");
    if (key != HKEY_CURRENT_USER) snprintf(out, size, "%s", key->path);
    else if (root && *root) snprintf(out, size, "%s/HKEY_CURRENT_USER", root);
    else snprintf(out, size, "%s/.advapi32/HKEY_CURRENT_USER", home ? home : "");
    append_name(out, size, name);
}

static int is_folder(const char *path)
{
    struct stat info;
    if (stat(path, &info) != 0) return 0;
    if (!S_ISDIR(info.st_mode)) errno = ENOENT; /* a value of that name is not a key */
    return S_ISDIR(info.st_mode);
}

static int32_t new_handle(const char *path, HKEY *key)
{
    if (!(*key = malloc(sizeof **key))) return 8;
    snprintf((*key)->path, sizeof (*key)->path, "%s", path);
    return 0;
}

int32_t RegOpenKeyEx(HKEY root, const uint16_t *name, uint32_t options, int32_t access, HKEY *key)
{
    char path[4096];
    (void)options; (void)access;
    key_path(root, name, path, sizeof path);
    if (!is_folder(path)) return win_error(errno);
    return new_handle(path, key);
}

int32_t RegCreateKeyEx(HKEY root, const uint16_t *name, int32_t reserved, const uint16_t *kind, uint32_t options,
    int32_t access, void *security, HKEY *key, int32_t *disposition)
{
    char path[4096];
    int created = 0;
    (void)reserved; (void)kind; (void)options; (void)access; (void)security;
    key_path(root, name, path, sizeof path);
    /* Every missing level is created, like mkdir -p. */
    for (char *slash = path + 1; ; slash++)
    {
        if (*slash && *slash != '/') continue;
        char end = *slash;
        *slash = 0;
        if (mkdir(path, 0700) == 0) created = 1;
        else if (errno != EEXIST) return win_error(errno);
        *slash = end;
        if (!end) break;
    }
    if (!is_folder(path)) return win_error(errno);
    if (disposition) *disposition = created ? 1 : 2; /* REG_CREATED_NEW_KEY : REG_OPENED_EXISTING_KEY */
    return new_handle(path, key);
}

/* Copies folder source into folder target recursively; files of the same name are overwritten. */
static int32_t copy_folder(const char *source, const char *target)
{
    DIR *dir = opendir(source);
    struct dirent *entry;
    int32_t result = 0;
    if (!dir) return win_error(errno);
    while (!result && (entry = readdir(dir)))
    {
        char from[4096], to[4096], buffer[65536];
        if (!strcmp(entry->d_name, ".") || !strcmp(entry->d_name, "..")) continue;
        snprintf(from, sizeof from, "%s/%s", source, entry->d_name);
        snprintf(to, sizeof to, "%s/%s", target, entry->d_name);
        if (is_folder(from))
        {
            if (mkdir(to, 0700) != 0 && errno != EEXIST) result = win_error(errno);
            else result = copy_folder(from, to);
            continue;
        }
        int in = open(from, O_RDONLY), out = in < 0 ? -1 : open(to, O_WRONLY | O_CREAT | O_TRUNC, 0600);
        ssize_t count = 0;
        while (out >= 0 && (count = read(in, buffer, sizeof buffer)) > 0)
            if (write(out, buffer, count) != count) { count = -1; break; }
        if (in < 0 || out < 0 || count < 0) result = win_error(errno);
        if (in >= 0) close(in);
        if (out >= 0 && close(out) != 0 && !result) result = win_error(errno);
    }
    closedir(dir);
    return result;
}

int32_t RegCopyTree(HKEY source, const uint16_t *name, HKEY target)
{
    char from[4096], to[4096];
    key_path(source, name, from, sizeof from);
    key_path(target, NULL, to, sizeof to);
    if (!is_folder(from)) return win_error(errno);
    return copy_folder(from, to);
}

int32_t RegRenameKey(HKEY root, const uint16_t *oldName, const uint16_t *newName)
{
    char from[4096], to[4096];
    key_path(root, oldName, from, sizeof from);
    if (!is_folder(from)) return win_error(errno);
    /* The new name is a plain name under the same parent. */
    snprintf(to, sizeof to, "%s", from);
    *strrchr(to, '/') = 0;
    append_name(to, sizeof to, newName);
    struct stat info;
    /* Windows refuses a rename onto an existing name with ERROR_ACCESS_DENIED. */
    if (lstat(to, &info) == 0) return 5;
    return rename(from, to) == 0 ? 0 : win_error(errno);
}

int32_t RegCloseKey(HKEY key)
{
    if (key != HKEY_CURRENT_USER) free(key);
    return 0;
}
