/* Stand-in for the maker's native folder picker PickFolder4Team.dll (P/Invoked by
 * ERService/src/PickFolder4Team/PickFolderLib_P4T.cs). It shows no dialog: the picker is
 * one that the user confirms unchanged, so DoModal returns 1 (OK) and the selection is the
 * folders that were preselected (entry ID and store ID, UTF-16 strings as LPWStr marshals them)
 * and that it lists: those of the mail store (the files in $ER_MAILSTORE, default
 * $HOME/.er-mailstore, see stubs/Outlook/MailStore.cs), each with its path "\\<store>\<folder>...";
 * where there is no mail store, all of them, without a path.
 * The session (the Redemption stand-in, a managed object that Mono passes as an opaque pointer,
 * not a callable COM interface) is not used: the caller resolves the IDs through its own session.
 * Built by PickFolder4Team.proj. */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar;
#define E_INVALIDARG ((int)0x80070057)
#define E_INSUFFICIENT_BUFFER ((int)0x8007007A)

typedef struct { wchar *entry, *store, *path; } Folder;
typedef struct { Folder *sel; int count; } Picker;

static size_t wlen(const wchar *s) { size_t n = 0; if (s) while (s[n]) n++; return n; }

static wchar *wdup(const wchar *s)
{
    size_t n = wlen(s);
    wchar *d = malloc((n + 1) * sizeof(wchar));
    if (n) memcpy(d, s, n * sizeof(wchar));
    d[n] = 0;
    return d;
}

static int weq(const wchar *a, const wchar *b)
{
    size_t n = wlen(a);
    return n == wlen(b) && (n == 0 || !memcmp(a, b, n * sizeof(wchar)));
}

static wchar *widen(const char *s)
{
    size_t n = strlen(s), i;
    wchar *w = malloc((n + 1) * sizeof(wchar));
    for (i = 0; i <= n; i++) w[i] = (unsigned char)s[i];
    return w;
}

/* Puts the value of "key=" in a file of such lines into value; 0 when the file has none. */
static int read_key(const char *file, const char *key, char *value, size_t cap)
{
    char line[1024];
    size_t n = strlen(key);
    int found = 0;
    FILE *f = fopen(file, "r");
    if (!f) return 0;
    while (!found && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if ((found = !strncmp(line, key, n) && line[n] == '=')) snprintf(value, cap, "%s", line + n + 1);
    }
    fclose(f);
    return found;
}

/* Whether the folder of that entry ID is dir or below it; path gets "\\<name>" for each level. */
static int find_folder(const char *dir, const char *entry, char *path, size_t cap)
{
    char file[4400], id[512];
    size_t n = strlen(path);
    int found;
    DIR *d;
    struct dirent *e;
    snprintf(file, sizeof file, "%s/.folder", dir);
    if (read_key(file, "EntryID", id, sizeof id) && !strcmp(id, entry)) return 1;
    if (!(d = opendir(dir))) return 0;
    for (found = 0; !found && (e = readdir(d)); ) {
        if (e->d_name[0] == '.') continue;
        snprintf(file, sizeof file, "%s/%s", dir, e->d_name);
        snprintf(path + n, cap - n, "\\%s", e->d_name);
        found = find_folder(file, entry, path, cap);
    }
    closedir(d);
    if (!found) path[n] = 0;
    return found;
}

static int wcopy(wchar *buf, int cch, const wchar *s)
{
    size_t n = wlen(s);
    if (!buf || cch <= 0 || n >= (size_t)cch) return E_INSUFFICIENT_BUFFER;
    if (n) memcpy(buf, s, n * sizeof(wchar));
    buf[n] = 0;
    return 0;
}

int PickFolderLib_Init(void **hLib, const wchar *product, const wchar *lang, const wchar *mask, int log)
{
    static int lib;
    if (!hLib) return E_INVALIDARG;
    *hLib = &lib;
    return 0;
}

int PickFolderLib_Init2(void **hLib, const wchar *product, const wchar *lang, const wchar *mask, int log,
                        const wchar *logNameExt)
{
    return PickFolderLib_Init(hLib, product, lang, mask, log);
}

int PickFolderLib_Done(void *hLib) { return hLib ? 0 : E_INVALIDARG; }

/* The last folder set becomes the first of the selection (the caller sets them in reverse). */
int PickFolder_SetSelFolder(Picker *p, const wchar *entry, const wchar *store)
{
    int i;
    Folder f;
    if (!p || !wlen(entry)) return E_INVALIDARG;
    for (i = 0; i < p->count && !(weq(p->sel[i].entry, entry) && weq(p->sel[i].store, store)); i++);
    if (i < p->count) f = p->sel[i];
    else {
        f.entry = wdup(entry); f.store = wdup(store); f.path = NULL;
        p->sel = realloc(p->sel, (++p->count) * sizeof(Folder));
    }
    memmove(p->sel + 1, p->sel, i * sizeof(Folder));
    p->sel[0] = f;
    return 0;
}

int PickFolder_Create(void *hLib, Picker **pp, void *session, int flags, const wchar *entry, const wchar *store)
{
    if (!hLib || !pp) return E_INVALIDARG;
    *pp = calloc(1, sizeof(Picker));
    if (wlen(entry)) PickFolder_SetSelFolder(*pp, entry, store);
    return 0;
}

/* The user confirms the folders offered: those of the preselection that the store holds. */
intptr_t PickFolder_DoModal(Picker *p, void *hwndParent)
{
    char dir[4096], top[4200], ini[4200], path[4096] = "\\\\", entry[512];
    const char *home = getenv("HOME"), *env = getenv("ER_MAILSTORE");
    int i, k = 0;
    size_t j;
    DIR *d;
    if (!p) return 0;
    if (env && *env) snprintf(dir, sizeof dir, "%s", env);
    else snprintf(dir, sizeof dir, "%s/.er-mailstore", home ? home : ".");
    snprintf(top, sizeof top, "%s/folders", dir);
    if (!(d = opendir(top))) return 1;
    closedir(d);
    snprintf(ini, sizeof ini, "%s/store.ini", dir);
    if (!read_key(ini, "DisplayName", path + 2, sizeof path - 2)) path[2] = 0;
    for (i = 0; i < p->count; i++) {
        for (j = 0; j < wlen(p->sel[i].entry) && j + 1 < sizeof entry; j++) entry[j] = (char)p->sel[i].entry[j];
        entry[j] = 0;
        path[2 + strcspn(path + 2, "\\")] = 0;
        if (find_folder(top, entry, path, sizeof path)) {
            p->sel[i].path = widen(path);
            p->sel[k++] = p->sel[i];
        } else {
            free(p->sel[i].entry); free(p->sel[i].store);
        }
    }
    p->count = k;
    return 1;
}

int PickFolder_GetSelCount(Picker *p, int *count)
{
    if (!p || !count) return E_INVALIDARG;
    *count = p->count;
    return 0;
}

int PickFolder_GetSelFolder2(Picker *p, int index, wchar *entry, int cchEntry, wchar *store, int cchStore,
                             wchar *path, int cchPath)
{
    static const wchar empty[1];
    int hr;
    if (!p || index < 0 || index >= p->count) return E_INVALIDARG;
    if ((hr = wcopy(entry, cchEntry, p->sel[index].entry)) || (hr = wcopy(store, cchStore, p->sel[index].store)))
        return hr;
    return wcopy(path, cchPath, p->sel[index].path ? p->sel[index].path : empty);
}

int PickFolder_Done(Picker *p)
{
    int i;
    if (!p) return E_INVALIDARG;
    for (i = 0; i < p->count; i++) { free(p->sel[i].entry); free(p->sel[i].store); free(p->sel[i].path); }
    free(p->sel);
    free(p);
    return 0;
}

/* The "new folder" dialog (not called by the tray program): the user cancels it (S_FALSE). */
int PickFolderNew_DoModal(void *hLib, void *hwndParent, void *session, wchar *parentEntry, int cchParentEntry,
                          wchar *parentStore, int cchParentStore, wchar *name, int cchName, int *itemType)
{
    return 1;
}

int ReleaseRDOSession(void *session) { return 0; }
