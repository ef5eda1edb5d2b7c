/* Stand-in for the Windows kernel32.dll calls of the add-in: environment variables of this process and SetDllDirectory. */
#include "u16.h"

static char *dll_dir;

/* Windows rules: 0 when missing or empty, the length when it fits, else the size needed with the terminating null. */
int GetEnvironmentVariable(const uint16_t *name, uint16_t *buf, int size)
{
    char *n = to8(name), *v = getenv(n);
    size_t len;
    uint16_t *w;
    int ret;
    free(n);
    if (!v) return 0;
    w = to16(v, &len);
    ret = (int)len;
    if (ret < size) memcpy(buf, w, (len + 1) * 2);
    else ret = (int)len + 1;
    free(w);
    return ret;
}

/* A null value deletes the variable, as on Windows. */
int SetEnvironmentVariable(const uint16_t *name, const uint16_t *value)
{
    char *n = to8(name), *v = to8(value);
    int ok = (v ? setenv(n, v, 1) : unsetenv(n)) == 0;
    free(n);
    free(v);
    return ok;
}

int SetDllDirectory(const uint16_t *dir)
{
    free(dll_dir);
    dll_dir = to8(dir);
    return 1;
}
