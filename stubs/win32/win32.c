/* Stand-in for the Win32 calls that the project makes (user32 and kernel32), built by the build into
 * libuser32.so beside the assemblies. It plays the host's side: PostMessage queues messages that
 * PeekMessage hands back in order, FindWindowW gives the host's window, SendMessageW with WM_COPYDATA
 * writes "<code> <text>" on standard output as the host would receive it, and
 * WritePrivateProfileStringW writes a key into its section of an INI file. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { void *hwnd; uint32_t message; intptr_t wParam, lParam; uint32_t time; int32_t x, y; } MSG;
typedef struct { uintptr_t dwData; uint32_t cbData; const uint16_t *lpData; } COPYDATASTRUCT;

static MSG queue[1024];
static int queued;

int PostMessage(void *hWnd, uint32_t msg, int32_t wParam, int32_t lParam)
{
    if (queued == 1024) return 0;
    queue[queued++] = (MSG){ hWnd, msg, wParam, lParam };
    return 1;
}

/* Hands back the oldest message for hWnd (any window when NULL) within [min, max] (any when both are 0);
 * removes it when remove has PM_REMOVE (1). */
int PeekMessage(MSG *out, void *hWnd, uint32_t min, uint32_t max, uint32_t remove)
{
    for (int i = 0; i < queued; i++) {
        MSG *m = &queue[i];
        if ((hWnd && m->hwnd != hWnd) || ((min || max) && (m->message < min || m->message > max))) continue;
        *out = *m;
        if (remove & 1) memmove(m, m + 1, (--queued - i) * sizeof(MSG));
        return 1;
    }
    return 0;
}

/* UTF-16 (n units, or up to the NUL when n < 0) as a new UTF-8 string. */
static char *utf8(const uint16_t *s, long n)
{
    if (n < 0) for (n = 0; s[n]; n++);
    char *o = malloc(n * 3 + 1), *p = o;
    for (long i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 63); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 63); *p++ = 0x80 | (c & 63); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 63); *p++ = 0x80 | (c >> 6 & 63); *p++ = 0x80 | (c & 63); }
    }
    *p = 0;
    return o;
}

void *FindWindowW(const uint16_t *className, const uint16_t *windowName)
{
    return (void *)0x10010;
}

intptr_t SendMessageW(void *hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    if (msg != 0x004A) return 0; /* WM_COPYDATA */
    const COPYDATASTRUCT *data = (const COPYDATASTRUCT *)lParam;
    char *text = utf8(data->lpData, data->cbData / 2);
    printf("%lu %s\n", (unsigned long)data->dwData, text);
    fflush(stdout);
    free(text);
    return 1;
}

int WritePrivateProfileStringW(const uint16_t *app, const uint16_t *key, const uint16_t *value, const uint16_t *file)
{
    char *a = utf8(app, -1), *k = utf8(key, -1), *v = utf8(value, -1), *f = utf8(file, -1), line[4096], *text;
    size_t size, alen = strlen(a), klen = strlen(k);
    for (char *p = f; *p; p++) if (*p == '\\') *p = '/';
    FILE *in = fopen(f, "r"), *out = open_memstream(&text, &size);
    int inSection = 0, done = 0;
    while (in && fgets(line, sizeof line, in)) {
        if (line[0] == '[') {
            if (inSection && !done) done = fprintf(out, "%s=%s\n", k, v);
            inSection = !strncasecmp(line + 1, a, alen) && line[1 + alen] == ']';
        } else if (inSection && !strncasecmp(line, k, klen) && line[klen] == '=') {
            if (!done) done = fprintf(out, "%s=%s\n", k, v);
            continue;
        }
        fputs(line, out);
    }
    if (!done) {
        if (!inSection) fprintf(out, "[%s]\n", a);
        fprintf(out, "%s=%s\n", k, v);
    }
    if (in) fclose(in);
    fclose(out);
    FILE *ini = fopen(f, "w");
    if (ini) { fputs(text, ini); fclose(ini); }
    free(a); free(k); free(v); free(f); free(text);
    return ini != NULL;
}
