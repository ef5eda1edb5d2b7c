/* Stand-in for the exchange-file converter BmInterOpRevitProject.dll (older name InterOpRevitProject.dll).
   The real one reads the exchange program's binary format; here the file at sPath holds its output already,
   the "InterOpToRevit" XML text. Answers are UTF-16, kept until the next call. */
#include "u16.h"
#include <stdio.h>
#include <dirent.h>
#include <sys/stat.h>
#include <libxml/xpath.h>

static uint16_t *result;

static const uint16_t *answer(const char *s)
{
    free(result);
    result = to16(s, NULL);
    return result;
}

/* Copies the plain files of folder from into folder to. */
static void copy_files(const char *from, const char *to)
{
    DIR *d = opendir(from);
    struct dirent *e;
    struct stat st;
    char a[4096], b[4096], buf[65536];
    size_t r;
    while (d && (e = readdir(d))) {
        snprintf(a, sizeof a, "%s/%s", from, e->d_name);
        snprintf(b, sizeof b, "%s/%s", to, e->d_name);
        if (stat(a, &st) || !S_ISREG(st.st_mode)) continue;
        FILE *i = fopen(a, "rb"), *o = i ? fopen(b, "wb") : NULL;
        while (o && (r = fread(buf, 1, sizeof buf, i)) > 0) fwrite(buf, 1, r, o);
        if (o) fclose(o);
        if (i) fclose(i);
    }
    if (d) closedir(d);
}

/* As the real converter does, the answer's title names the converted file, and the family files go to a new
   temporary folder of the converter's own, which FamilyXmlDir names (the import deletes it). */
const uint16_t *ConvertToRevit(const uint16_t *sPath, int bInitVALMEVIO)
{
    char *p = to8(sPath), *text = NULL, tmp[4096];
    size_t n = 0, r;
    FILE *f = fopen(p, "rb");
    if (!f) {
        free(p);
        return answer("OpenBmkFileFailed");
    }
    do {
        text = realloc(text, n + 65537);
        r = fread(text + n, 1, 65536, f);
        n += r;
    } while (r > 0);
    text[n] = 0;
    int failed = ferror(f);
    fclose(f);
    /* Text that is no XML is handed back as it is. */
    xmlDocPtr doc = failed ? NULL : xmlReadMemory(text, n, NULL, NULL, XML_PARSE_NOERROR | XML_PARSE_NOWARNING);
    if (!doc) answer(failed ? "OpenBmkFileFailed" : text);
    free(text);
    if (doc) {
        xmlNodePtr root = xmlDocGetRootElement(doc), e;
        xmlChar *dir, *buf;
        int len;
        xmlSetProp(root, BAD_CAST "title", BAD_CAST p);
        for (e = root->children; e; e = e->next)
            if (e->type == XML_ELEMENT_NODE && !xmlStrcmp(e->name, BAD_CAST "FamilyXmlDir") && (dir = xmlGetProp(e, BAD_CAST "dir"))) {
                snprintf(tmp, sizeof tmp, "%s/InterOpToRevitXXXXXX", getenv("TMPDIR") ? getenv("TMPDIR") : "/tmp");
                if (*dir && mkdtemp(tmp)) {
                    copy_files((char *)dir, tmp);
                    xmlSetProp(e, BAD_CAST "dir", BAD_CAST tmp);
                }
                xmlFree(dir);
            }
        xmlDocDumpMemoryEnc(doc, &buf, &len, "UTF-8");
        answer((char *)buf);
        xmlFree(buf);
        xmlFreeDoc(doc);
    }
    free(p);
    return result;
}

/* Evaluates an XPath string expression about the element with the given id, e.g. its type. */
static xmlChar *value(xmlXPathContextPtr ctx, const char *fmt, const char *id)
{
    char q[512];
    snprintf(q, sizeof q, fmt, id);
    xmlXPathObjectPtr o = xmlXPathEvalExpression(BAD_CAST q, ctx);
    xmlChar *s = xmlStrdup(o && o->stringval ? o->stringval : BAD_CAST "");
    xmlXPathFreeObject(o);
    return s;
}

/* For each id: an element of the file with family name and type is exported as its geometry, <id>.dwg in
   sOutputPath (the element itself stands for the geometry), and listed under Instances with its attributes;
   any other id is listed under ExportedSummaryNodes with the reason. FamilyXmlDir names sOutputPath. */
const uint16_t *ConvertToRevitByGeometry(const uint16_t *sPath, const uint16_t *sOutputPath, const uint16_t *sIds, int bInitVALMEVIO)
{
    char *p = to8(sPath), *dir = to8(sOutputPath), *ids = to8(sIds), *id, *save, file[4096];
    xmlDocPtr in = xmlReadFile(p, NULL, XML_PARSE_NOERROR | XML_PARSE_NOWARNING), out = xmlNewDoc(BAD_CAST "1.0");
    xmlNodePtr root = xmlNewNode(NULL, BAD_CAST "InterOpToRevit"), instances, summary, e;
    xmlXPathContextPtr ctx;
    xmlChar *buf;
    int len;
    free(p);
    if (!in) {
        free(dir);
        free(ids);
        xmlFreeDoc(out);
        xmlFreeNode(root);
        return answer("OpenBmkFileFailed");
    }
    xmlDocSetRootElement(out, root);
    xmlNewProp(xmlNewChild(root, NULL, BAD_CAST "FamilyXmlDir", NULL), BAD_CAST "dir", BAD_CAST dir);
    instances = xmlNewChild(root, NULL, BAD_CAST "Instances", NULL);
    summary = xmlNewChild(root, NULL, BAD_CAST "ExportedSummaryNodes", NULL);
    ctx = xmlXPathNewContext(in);
    for (id = strtok_r(ids, ",", &save); id; id = strtok_r(NULL, ",", &save)) {
        char q[256];
        snprintf(q, sizeof q, "//*[@id='%s']", id);
        xmlXPathObjectPtr o = xmlXPathEvalExpression(BAD_CAST q, ctx);
        e = o && o->nodesetval && o->nodesetval->nodeNr ? o->nodesetval->nodeTab[0] : NULL;
        if (e && xmlHasProp(e, BAD_CAST "fname") && xmlHasProp(e, BAD_CAST "type")) {
            snprintf(file, sizeof file, "%s/%s.dwg", dir, id);
            FILE *f = fopen(file, "w");
            if (f) {
                xmlElemDump(f, in, e);
                fclose(f);
            }
            xmlNodeSetName(xmlAddChild(instances, xmlDocCopyNode(e, out, 2)), BAD_CAST "Instance");
        } else {
            xmlNodePtr s = xmlNewChild(summary, NULL, BAD_CAST "Element", NULL);
            xmlChar *v[3] = { value(ctx, "name((//*[@id='%s'])[1])", id),
                value(ctx, "string(//Level[@id=string((//*[@id='%s'])[1]/@levelId)]/@name)", id),
                value(ctx, "string((//*[@id='%s'])[1]/@type)", id) };
            xmlNewProp(s, BAD_CAST "ID", BAD_CAST id);
            xmlNewProp(s, BAD_CAST "Category", v[0]);
            xmlNewProp(s, BAD_CAST "Storey", v[1]);
            xmlNewProp(s, BAD_CAST "Type", v[2]);
            xmlNewProp(s, BAD_CAST "Reason", BAD_CAST (e ? "no family name or type" : "id not in file"));
            for (int i = 0; i < 3; i++) xmlFree(v[i]);
        }
        xmlXPathFreeObject(o);
    }
    xmlXPathFreeContext(ctx);
    xmlDocDumpFormatMemoryEnc(out, &buf, &len, "UTF-8", 1);
    answer((char *)buf);
    xmlFree(buf);
    xmlFreeDoc(out);
    xmlFreeDoc(in);
    free(dir);
    free(ids);
    return result;
}
