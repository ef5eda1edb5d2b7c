/* Stand-in for Compress.dll: ZipDirectory and ZipFile write a real zip through libzip, entries under the folder sEntryName. */
#define _GNU_SOURCE
#include "u16.h"
#include <ftw.h>
#include <libgen.h>
#include <zip.h>

static zip_t *zip;
static char *entry;
static size_t base;

static void add(const char *file, const char *name)
{
    char e[4096];
    snprintf(e, sizeof e, "%s/%s", entry, name);
    zip_file_add(zip, e, zip_source_file(zip, file, 0, -1), ZIP_FL_OVERWRITE | ZIP_FL_ENC_UTF_8);
}

static int walk(const char *file, const struct stat *st, int type, struct FTW *ftw)
{
    const char *name = file + base;
    while (*name == '/') name++;
    if (type == FTW_F) add(file, name);
    return 0;
}

static char *open_zip(const uint16_t *sSrc, const uint16_t *sDestZip, const uint16_t *sEntryName)
{
    char *dest = to8(sDestZip);
    zip = zip_open(dest, ZIP_CREATE | ZIP_TRUNCATE, NULL);
    entry = to8(sEntryName);
    free(dest);
    return to8(sSrc);
}

static void close_zip(char *src)
{
    zip_close(zip);
    free(entry);
    free(src);
}

void ZipDirectory(const uint16_t *sSrcDirName, const uint16_t *sDestZipFileName, const uint16_t *sEntryName)
{
    char *src = open_zip(sSrcDirName, sDestZipFileName, sEntryName);
    base = strlen(src);
    nftw(src, walk, 16, FTW_PHYS);
    close_zip(src);
}

void ZipFile(const uint16_t *sSrcZipFileName, const uint16_t *sDestZipFileName, const uint16_t *sEntryName)
{
    char *src = open_zip(sSrcZipFileName, sDestZipFileName, sEntryName), *copy = strdup(src);
    add(src, basename(copy));
    free(copy);
    close_zip(src);
}
