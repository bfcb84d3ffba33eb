/* Stand-in for Windows (kernel32, setupapi, powrprof, user32, ole32, oleaut32) and the notebook's
   devices and firmware, for running ePower DMC under Mono: the machine's state is plain text in the
   folder named by EPM_HOST_DIR. */
/* Library:  gcc -shared -fPIC -O2 -o libwinhost.so stubs/winhost.c -lX11
   Command:  gcc -DHOST_COMMAND -O2 -o epm-host stubs/winhost.c -lX11 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>
#include <ctype.h>
#include <errno.h>
#include <time.h>
#include <unistd.h>
#include <dirent.h>
#include <pthread.h>
#include <sys/stat.h>
#include <X11/Xlib.h>

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { uint32_t cbSize; GUID ClassGuid; uint32_t DevInst; uint64_t Reserved; } DEVINFO;
typedef struct { uint32_t cbSize; GUID Guid; uint32_t Flags; uint64_t Reserved; } IFDATA;
typedef struct { uint16_t vt, r1, r2, r3; union { int32_t l; uint16_t *b; uint8_t raw[16]; } u; } VARIANT;

#define INVALID ((void *)-1)
#define MAXDEV 64
#define HR(x) ((int32_t)(x##u))

static pthread_mutex_t seed_lock = PTHREAD_MUTEX_INITIALIZER, x_lock = PTHREAD_MUTEX_INITIALIZER;

static void set32(void *p, int off, uint32_t v) { memcpy((char *)p + off, &v, 4); }
static uint32_t get32(const void *p, int off) { uint32_t v; memcpy(&v, (const char *)p + off, 4); return v; }

/* ---- state files ---- */

/* Full path of a state file; creates the folders on the way. */
static void path_of(char *out, size_t n, const char *name)
{
    const char *d = getenv("EPM_HOST_DIR"), *h = getenv("HOME");
    if (d && *d) snprintf(out, n, "%s/%s", d, name);
    else snprintf(out, n, "%s/.epm-host/%s", h ? h : ".", name);
    for (char *p = out + 1; *p; p++)
        if (*p == '/') { *p = 0; mkdir(out, 0755); *p = '/'; }
}

static char *slurp(const char *name)            /* whole file, NULL when missing */
{
    char p[4096];
    path_of(p, sizeof p, name);
    FILE *f = fopen(p, "r");
    if (!f) return NULL;
    size_t cap = 4096, len = 0, r;
    char *s = malloc(cap);
    while ((r = fread(s + len, 1, cap - len - 1, f)) > 0)
        if ((len += r) + 1 == cap) s = realloc(s, cap *= 2);
    s[len] = 0;
    fclose(f);
    return s;
}

static void put(const char *name, const char *text)  /* replace atomically */
{
    char p[4096], t[4200];
    path_of(p, sizeof p, name);
    snprintf(t, sizeof t, "%s.XXXXXX", p);
    int fd = mkstemp(t);
    if (fd < 0) return;
    fchmod(fd, 0644);
    FILE *f = fdopen(fd, "w");
    fputs(text, f);
    fclose(f);
    rename(t, p);
}

static void append(const char *name, const char *line)
{
    char p[4096];
    path_of(p, sizeof p, name);
    FILE *f = fopen(p, "a");
    if (f) { fputs(line, f); fclose(f); }
}

static void tohex(char *out, const uint8_t *b, int n)
{
    for (int i = 0; i < n; i++) sprintf(out + 2 * i, "%02x", b[i]);
    out[2 * n] = 0;
}

static int hexval(int c) { return isdigit(c) ? c - '0' : tolower(c) - 'a' + 10; }

static void fromhex(uint8_t *b, int n, const char *s)  /* missing digits read as zero */
{
    memset(b, 0, n);
    for (int i = 0; i < n && s && isxdigit((unsigned char)s[2 * i]) && isxdigit((unsigned char)s[2 * i + 1]); i++)
        b[i] = hexval(s[2 * i]) << 4 | hexval(s[2 * i + 1]);
}

static const struct { const char *name; GUID g; const char *dflt; } cls[5] = {
    {"Net", {0x4d36e972, 0xe325, 0x11ce, {0xbf, 0xc1, 0x08, 0x00, 0x2b, 0xe1, 0x03, 0x18}}, "1 Ethernet\n"},
    {"PCMCIA", {0x4d36e977, 0xe325, 0x11ce, {0xbf, 0xc1, 0x08, 0x00, 0x2b, 0xe1, 0x03, 0x18}}, "1 CardBus Controller\n"},
    {"1394", {0x6bdd1fc1, 0x810f, 0x11d0, {0xbe, 0xc7, 0x08, 0x00, 0x2b, 0xe2, 0x09, 0x2f}}, "1 1394 Host Controller\n"},
    {"CDROM", {0x4d36e965, 0xe325, 0x11ce, {0xbf, 0xc1, 0x08, 0x00, 0x2b, 0xe1, 0x03, 0x18}}, "1 DVD-ROM\n"},
    {"Battery", {0x72631e54, 0x78a4, 0x11d0, {0xbc, 0xf7, 0x00, 0xaa, 0x00, 0xb7, 0xb3, 0x2a}}, "1 Battery\n"},
};
#define BATTERY 4
static const char *bat_guid = "{72631e54-78a4-11d0-bcf7-00aa00b7b32a}";

static const char *scheme_names[6] = {"Home/Office Desk", "Portable/Laptop", "Presentation",
                                      "Always On", "Minimal Power Management", "Max Battery"};
/* idleAc, idleDc, videoAc, videoDc, spinAc, spinDc */
static const uint32_t scheme_times[6][6] = {{0, 1200, 1200, 300, 0, 600}, {1200, 300, 900, 300, 1800, 300},
    {0, 0, 0, 0, 0, 300}, {0, 0, 1200, 1200, 0, 1800}, {0, 0, 900, 900, 0, 900}, {1200, 120, 900, 120, 900, 120}};

typedef struct { char name[256], desc[256]; uint8_t pw[144], pr[156]; } Scheme;

static void seed_proc(uint8_t *pr)
{
    memset(pr, 0, 156);
    set32(pr, 0, 1); set32(pr, 4, 1); pr[8] = 0;       /* AC: no dynamic throttle */
    set32(pr, 80, 1); pr[84] = 3;                       /* DC: adaptive */
}

static void scheme_put(uint32_t i, const Scheme *s)
{
    char n[32], pw[289], pr[313], *t = malloc(1200);
    tohex(pw, s->pw, 144);
    tohex(pr, s->pr, 156);
    snprintf(t, 1200, "name=%s\ndesc=%s\npower=%s\nprocessor=%s\n", s->name, s->desc, pw, pr);
    snprintf(n, sizeof n, "schemes/%u", i);
    put(n, t);
    free(t);
}

/* Writes the default of a missing file (folders devices/ and schemes/ as a whole). */
static void seed(const char *name)
{
    char p[4096];
    struct stat st;
    pthread_mutex_lock(&seed_lock);
    if (!strncmp(name, "devices/", 8) || !strncmp(name, "schemes/", 8)) {
        int dev = name[0] == 'd';
        path_of(p, sizeof p, dev ? "devices" : "schemes");
        if (stat(p, &st) != 0 && mkdir(p, 0755) == 0) {
            for (int i = 0; dev && i < 5; i++) {
                snprintf(p, sizeof p, "devices/%s", cls[i].name);
                put(p, cls[i].dflt);
            }
            for (int i = 0; !dev && i < 6; i++) {
                Scheme s;
                memset(&s, 0, sizeof s);
                const uint32_t *t = scheme_times[i];
                snprintf(s.name, sizeof s.name, "%s", scheme_names[i]);
                set32(s.pw, 0, 1); set32(s.pw, 4, 2); set32(s.pw, 16, 2);   /* idle action: sleep */
                set32(s.pw, 28, t[0]); set32(s.pw, 32, t[1]); set32(s.pw, 56, t[2]);
                set32(s.pw, 60, t[3]); set32(s.pw, 64, t[4]); set32(s.pw, 68, t[5]);
                s.pw[76] = s.pw[77] = 100;
                set32(s.pw, 80, 1);
                seed_proc(s.pr);
                scheme_put(i, &s);
            }
        }
    } else {
        path_of(p, sizeof p, name);
        if (stat(p, &st) != 0) {
            const char *t = NULL;
            char g[400];
            if (!strcmp(name, "power")) t = "ac=1\npercent=100\nlife=-1\nfull_life=-1\ndesigned=48000\nfull=45000\n";
            if (!strcmp(name, "firmware")) t = "60 1 0\n70 1 0\n82 1 100\n90 1 0\n";
            if (!strcmp(name, "active")) t = "0\n";
            if (!strcmp(name, "display_modes")) t = "1024 768 32 60\n1024 768 32 75\n1024 768 32 85\n800 600 32 60\n800 600 32 75\n";
            if (!strcmp(name, "display")) t = "1024 768 32 85\n";
            if (!strcmp(name, "global")) {
                uint8_t b[192] = {0};
                set32(b, 0, 1); set32(b, 172, 1); set32(b, 176, 1);
                tohex(g, b, 192);
                strcat(g, "\n");
                t = g;
            }
            if (t) put(name, t);
        }
    }
    pthread_mutex_unlock(&seed_lock);
}

static char *load(const char *name) { seed(name); return slurp(name); }

/* Splits text in place into its non-empty lines. */
static int split(char *t, char **v, int max)
{
    int n = 0;
    char *sv;
    for (char *l = t ? strtok_r(t, "\n", &sv) : NULL; l && n < max; l = strtok_r(NULL, "\n", &sv)) {
        l[strcspn(l, "\r")] = 0;
        if (*l) v[n++] = l;
    }
    return n;
}

static long kv(const char *t, const char *key, long def)  /* value of key=value line */
{
    size_t k = strlen(key);
    for (const char *l = t; l && *l; l = strchr(l, '\n') ? strchr(l, '\n') + 1 : NULL)
        if (!strncmp(l, key, k) && l[k] == '=') return strtol(l + k + 1, NULL, 10);
    return def;
}

static int dev_count(int c)
{
    char n[64], *v[MAXDEV];
    snprintf(n, sizeof n, "devices/%s", cls[c].name);
    char *t = load(n);
    int k = split(t, v, MAXDEV);
    free(t);
    return k;
}

static int scheme_get(uint32_t i, Scheme *s)
{
    char n[32], *v[16];
    snprintf(n, sizeof n, "schemes/%u", i);
    char *t = load(n);
    if (!t) return 0;
    memset(s, 0, sizeof *s);
    int k = split(t, v, 16);
    for (int j = 0; j < k; j++) {
        if (!strncmp(v[j], "name=", 5)) snprintf(s->name, sizeof s->name, "%s", v[j] + 5);
        if (!strncmp(v[j], "desc=", 5)) snprintf(s->desc, sizeof s->desc, "%s", v[j] + 5);
        if (!strncmp(v[j], "power=", 6)) fromhex(s->pw, 144, v[j] + 6);
        if (!strncmp(v[j], "processor=", 10)) fromhex(s->pr, 156, v[j] + 10);
    }
    free(t);
    return 1;
}

/* ---- power (kernel32 / powrprof) ---- */

int GetSystemPowerStatus(uint8_t *p)
{
    if (!p) return 0;
    char *t = load("power");
    long ac = kv(t, "ac", 1), pc = kv(t, "percent", 100), life = kv(t, "life", -1), fl = kv(t, "full_life", -1);
    free(t);
    int flag = (pc > 66 ? 1 : 0) | (pc < 33 ? 2 : 0) | (pc < 5 ? 4 : 0) | (ac == 1 && pc < 100 ? 8 : 0);
    if (!dev_count(BATTERY)) { flag = 128; pc = 255; life = fl = -1; }
    p[0] = (uint8_t)ac; p[1] = (uint8_t)flag; p[2] = (uint8_t)pc; p[3] = 0;
    set32(p, 4, (uint32_t)life);
    set32(p, 8, (uint32_t)fl);
    return 1;
}

uint8_t ReadPwrScheme(uint32_t index, void *pw)
{
    Scheme s;
    if (!pw || !scheme_get(index, &s)) return 0;
    memcpy(pw, s.pw, 144);
    return 1;
}

uint8_t ReadProcessorPwrScheme(uint32_t index, void *pr)
{
    Scheme s;
    if (!pr || !scheme_get(index, &s)) return 0;
    memcpy(pr, s.pr, 156);
    return 1;
}

uint8_t WritePwrScheme(uint32_t *pIndex, const char *name, const char *desc, const void *pw)
{
    Scheme s, s0;
    if (!pIndex || !pw) return 0;
    if (!scheme_get(*pIndex, &s)) {              /* new scheme */
        memset(&s, 0, sizeof s);
        if (scheme_get(0, &s0)) memcpy(s.pr, s0.pr, 156);
        else { set32(s.pr, 0, 1); set32(s.pr, 4, 1); set32(s.pr, 80, 1); }
    }
    if (name) snprintf(s.name, sizeof s.name, "%s", name);
    if (desc) snprintf(s.desc, sizeof s.desc, "%s", desc);
    memcpy(s.pw, pw, 144);
    scheme_put(*pIndex, &s);
    return 1;
}

uint8_t WriteProcessorPwrScheme(uint32_t index, const void *pr)
{
    Scheme s;
    if (!pr || !scheme_get(index, &s)) return 0;
    memcpy(s.pr, pr, 156);
    scheme_put(index, &s);
    return 1;
}

uint8_t GetActivePwrScheme(uint32_t *pIndex)
{
    if (!pIndex) return 0;
    char *t = load("active");
    *pIndex = t ? (uint32_t)strtoul(t, NULL, 10) : 0;
    free(t);
    return 1;
}

uint8_t WriteGlobalPwrPolicy(const void *g)
{
    char h[400];
    if (!g) return 0;
    tohex(h, g, 192);
    strcat(h, "\n");
    put("global", h);
    return 1;
}

uint8_t SetActivePwrScheme(uint32_t index, const void *g, const void *pw)
{
    Scheme s;
    char a[32];
    if (!scheme_get(index, &s)) return 0;
    snprintf(a, sizeof a, "%u\n", index);
    put("active", a);
    if (pw) { memcpy(s.pw, pw, 144); scheme_put(index, &s); }
    if (g) WriteGlobalPwrPolicy(g);
    return 1;
}

uint8_t CanUserWritePwrScheme(void) { return 1; }

uint8_t ReadGlobalPwrPolicy(void *g)
{
    if (!g) return 0;
    char *t = load("global");
    fromhex(g, 192, t);
    free(t);
    return 1;
}

typedef uint8_t (*PWRSCHEMESENUMPROC)(uint32_t, uint32_t, char *, uint32_t, char *, void *, intptr_t);

uint8_t EnumPwrSchemes(PWRSCHEMESENUMPROC cb, intptr_t lParam)
{
    char p[4096];
    uint32_t idx[256];
    int n = 0;
    seed("schemes/");
    path_of(p, sizeof p, "schemes");
    DIR *d = opendir(p);
    for (struct dirent *e; d && (e = readdir(d)) && n < 256;)
        if (isdigit((unsigned char)e->d_name[0]) && !e->d_name[strspn(e->d_name, "0123456789")]) {
            uint32_t v = (uint32_t)strtoul(e->d_name, NULL, 10);
            int j = n++;
            for (; j > 0 && idx[j - 1] > v; j--) idx[j] = idx[j - 1];   /* keep sorted */
            idx[j] = v;
        }
    if (d) closedir(d);
    if (!cb || !n) return 0;
    for (int i = 0; i < n; i++) {
        Scheme s;
        if (scheme_get(idx[i], &s) &&
            !cb(idx[i], strlen(s.name) + 1, s.name, strlen(s.desc) + 1, s.desc, s.pw, lParam))
            break;
    }
    return 1;
}

uint32_t SetThreadExecutionState(uint32_t flags)
{
    static uint32_t last;
    char l[32];
    snprintf(l, sizeof l, "0x%08x\n", flags);
    append("exec_state", l);
    return __sync_lock_test_and_set(&last, flags);
}

/* ---- devices (setupapi + cfgmgr) ---- */

typedef struct { int cls, n, has[MAXDEV + 1]; uint8_t prm[MAXDEV + 1][20]; } DevList;  /* [MAXDEV] = whole list */

static int class_of(const GUID *g)
{
    for (int i = 0; g && i < 5; i++)
        if (!memcmp(g, &cls[i].g, sizeof *g)) return i;
    return -1;
}

static int line_of(const DevList *l, const DEVINFO *d)  /* device index in the list, -1 when not ours */
{
    if (!d || (int)(d->DevInst >> 16) != l->cls + 1) return -1;
    int i = (int)(d->DevInst & 0xffff) - 1;
    return i >= 0 && i < l->n ? i : -1;
}

static void fill_devinfo(DEVINFO *d, int c, int i)
{
    d->ClassGuid = cls[c].g;
    d->DevInst = (uint32_t)(c + 1) << 16 | (uint32_t)(i + 1);
}

void *SetupDiGetClassDevsA(const GUID *guid, const char *enumerator, void *hwnd, uint32_t flags)
{
    DevList *l = calloc(1, sizeof *l);
    l->cls = class_of(guid);
    l->n = l->cls < 0 ? 0 : dev_count(l->cls);
    return l;
}

int SetupDiClassGuidsFromNameA(const char *name, GUID *list, uint32_t size, uint32_t *required)
{
    int c = -1;
    for (int i = 0; name && i < 5; i++)
        if (!strcasecmp(name, cls[i].name)) c = i;
    if (required) *required = c >= 0;
    if (c < 0 || size < 1 || !list) return 0;
    *list = cls[c].g;
    return 1;
}

int SetupDiEnumDeviceInfo(void *list, uint32_t index, DEVINFO *d)
{
    DevList *l = list;
    if (!l || l == INVALID || !d || index >= (uint32_t)l->n) return 0;
    fill_devinfo(d, l->cls, index);
    return 1;
}

uint32_t CM_Get_DevNode_Status(uint32_t *status, uint32_t *problem, uint32_t devInst, uint32_t flags)
{
    int c = (int)(devInst >> 16) - 1, i = (int)(devInst & 0xffff) - 1;
    char n[64], *v[MAXDEV];
    if (!status || !problem) return 0x03;        /* CR_INVALID_POINTER */
    if (c < 0 || c >= 5 || i < 0) return 0x0D;
    snprintf(n, sizeof n, "devices/%s", cls[c].name);
    char *t = load(n);
    int k = split(t, v, MAXDEV), en = i < k && atoi(v[i]) != 0;
    free(t);
    if (i >= k) return 0x0D;                      /* CR_NO_SUCH_DEVNODE */
    *status = en ? 0x8 | 0x2 : 0x400 | 0x2;
    *problem = en ? 0 : 0x16;
    return 0;
}

int SetupDiSetClassInstallParamsA(void *list, DEVINFO *d, void *params, uint32_t size)
{
    DevList *l = list;
    if (!l || l == INVALID) return 0;
    int i = d ? line_of(l, d) : MAXDEV;
    if (i < 0) return 0;
    memset(l->prm[i], 0, 20);
    if (params) memcpy(l->prm[i], params, size < 20 ? size : 20);
    l->has[i] = params != NULL;
    return 1;
}

int SetupDiCallClassInstaller(uint32_t dif, void *list, DEVINFO *d)
{
    DevList *l = list;
    char n[64], *v[MAXDEV];
    int done = 0, one = -1;
    if (dif != 0x12 || !l || l == INVALID || l->cls < 0 || (d && (one = line_of(l, d)) < 0)) return 0;
    snprintf(n, sizeof n, "devices/%s", cls[l->cls].name);
    char *t = load(n), *out = malloc((t ? strlen(t) : 0) + 2 * MAXDEV + 1), *o = out;
    int k = split(t, v, MAXDEV);
    for (int i = 0; i < k; i++) {
        /* the device's own params, else the whole list's (always the list's when d is NULL) */
        const uint8_t *p = d && i < l->n && l->has[i] ? l->prm[i] : l->has[MAXDEV] ? l->prm[MAXDEV] : NULL;
        uint32_t st = p ? get32(p, 8) : 0;
        int en = atoi(v[i]) != 0;
        if ((!d || i == one) && p && get32(p, 4) == 0x12 && (st == 1 || st == 2)) { en = st == 1; done = 1; }
        char *name = strchr(v[i], ' ');
        o += sprintf(o, "%d %s\n", en, name ? name + 1 : "");
    }
    *o = 0;
    if (done) put(n, out);
    free(t);
    free(out);
    return done;
}

int SetupDiDestroyDeviceInfoList(void *list)
{
    if (list != INVALID) free(list);
    return 1;
}

int SetupDiEnumDeviceInterfaces(void *list, DEVINFO *d, const GUID *ifGuid, uint32_t index, IFDATA *out)
{
    DevList *l = list;
    if (!l || l == INVALID || l->cls < 0 || !out || class_of(ifGuid) != l->cls || index >= (uint32_t)l->n)
        return 0;
    out->Guid = cls[l->cls].g;
    out->Flags = 1;                              /* SPINT_ACTIVE */
    out->Reserved = index;
    return 1;
}

int SetupDiGetDeviceInterfaceDetailA(void *list, IFDATA *ifd, void *detail, uint32_t size, uint32_t *required, DEVINFO *d)
{
    DevList *l = list;
    char p[128];
    if (!l || l == INVALID || l->cls < 0 || !ifd || ifd->Reserved >= (uint64_t)l->n) return 0;
    unsigned i = (unsigned)ifd->Reserved;
    if (l->cls == BATTERY) snprintf(p, sizeof p, "\\\\?\\ACPI#PNP0C0A#%u#%s", i, bat_guid);
    else snprintf(p, sizeof p, "\\\\?\\%s#%u", cls[l->cls].name, i);
    uint32_t need = 4 + strlen(p) + 1;
    if (required) *required = need;
    if (!detail || size < need) return 0;         /* ERROR_INSUFFICIENT_BUFFER */
    strcpy((char *)detail + 4, p);
    if (d) fill_devinfo(d, l->cls, i);
    return 1;
}

/* ---- battery device (kernel32) ---- */

typedef struct { uint32_t n; } BatHandle;
static BatHandle *bats[64];                       /* handles made by CreateFileA */

static int is_bat(void *h)
{
    for (int i = 0; h && i < 64; i++)
        if (bats[i] == h) return 1;
    return 0;
}

void *CreateFileA(const char *path, uint32_t access, uint32_t share, void *sa, uint32_t disp, uint32_t flags, void *tmpl)
{
    const char *pre = "\\\\?\\ACPI#PNP0C0A#";
    char *e;
    size_t k = strlen(pre);
    if (!path || strncasecmp(path, pre, k) || !isdigit((unsigned char)path[k])) return INVALID;
    unsigned long n = strtoul(path + k, &e, 10);
    if (*e != '#' || strcasecmp(e + 1, bat_guid) || n >= (unsigned long)dev_count(BATTERY)) return INVALID;
    BatHandle *h = malloc(sizeof *h);
    h->n = (uint32_t)n;
    for (int i = 0; i < 64; i++)
        if (__sync_bool_compare_and_swap(&bats[i], NULL, h)) return h;
    free(h);
    return INVALID;
}

int CloseHandle(void *h)
{
    for (int i = 0; h && h != INVALID && i < 64; i++)
        if (__sync_bool_compare_and_swap(&bats[i], (BatHandle *)h, NULL)) { free(h); break; }
    return 1;
}

int DeviceIoControl(void *h, uint32_t code, void *in, uint32_t inSize, void *out, uint32_t outSize, uint32_t *returned, void *ovl)
{
    if (!is_bat(h) || !out) return 0;
    uint32_t tag = ((BatHandle *)h)->n + 1;
    if (code == 0x294040 && outSize >= 4) {              /* IOCTL_BATTERY_QUERY_TAG */
        set32(out, 0, tag);
        if (returned) *returned = 4;
        return 1;
    }
    if (code == 0x294044 && in && inSize >= 12 && outSize >= 36 &&   /* IOCTL_BATTERY_QUERY_INFORMATION */
        get32(in, 0) == tag && get32(in, 4) == 0) {      /* BatteryInformation */
        char *t = load("power");
        memset(out, 0, 36);
        set32(out, 0, 0x80000000u);                      /* BATTERY_SYSTEM_BATTERY */
        ((uint8_t *)out)[4] = 1;                         /* rechargeable */
        memcpy((char *)out + 8, "LION", 4);
        set32(out, 12, (uint32_t)kv(t, "designed", 48000));
        set32(out, 16, (uint32_t)kv(t, "full", 45000));
        free(t);
        if (returned) *returned = 36;
        return 1;
    }
    return 0;
}

void Sleep(uint32_t ms)                          /* a signal ends it early, so Mono can stop the thread */
{
    struct timespec ts = {ms / 1000, (long)(ms % 1000) * 1000000L};
    nanosleep(&ts, NULL);
}

/* ---- BSTR / VARIANT / COM (oleaut32, ole32) ---- */

uint16_t *SysAllocString(const uint16_t *s)
{
    if (!s) return NULL;
    size_t n = 0;
    while (s[n]) n++;
    char *b = malloc(4 + 2 * n + 2);
    set32(b, 0, (uint32_t)(2 * n));
    memcpy(b + 4, s, 2 * n + 2);
    return (uint16_t *)(b + 4);
}

void SysFreeString(uint16_t *b) { if (b) free((char *)b - 4); }

void VariantInit(VARIANT *v) { if (v) v->vt = 0; }

int VariantClear(VARIANT *v)
{
    if (!v) return 0;
    if (v->vt == 8) SysFreeString(v->u.b);
    v->vt = 0;
    return 0;
}

int CoInitializeEx(void *r, uint32_t coinit) { return 0; }
void CoUninitialize(void) {}
int CoSetProxyBlanket(void *proxy, uint32_t a, uint32_t b, uint16_t *c, uint32_t d, uint32_t e, void *f, uint32_t g) { return 0; }

static void narrow(char *out, size_t n, const uint16_t *s)   /* UTF-16 -> ASCII */
{
    size_t i = 0;
    for (; s && s[i] && i + 1 < n; i++) out[i] = s[i] < 128 ? (char)s[i] : '?';
    out[i] = 0;
}

/* Firmware line of id: 1 when present. */
static int fw_get(int32_t id, int32_t *en, int32_t *val)
{
    char *t = load("firmware"), *v[256];
    int k = split(t, v, 256), found = 0;
    for (int i = 0; i < k && !found; i++) {
        int32_t a, b, c;
        if (sscanf(v[i], "%d %d %d", &a, &b, &c) == 3 && a == id) { *en = b; *val = c; found = 1; }
    }
    free(t);
    return found;
}

static int fw_set(int32_t id, int32_t en, int32_t val)
{
    char *t = load("firmware"), *v[256];
    int k = split(t, v, 256), found = 0;
    char *out = malloc((t ? strlen(t) : 0) + 64), *o = out;
    *o = 0;
    for (int i = 0; i < k; i++) {
        if (atoi(v[i]) == id && !found) { o += sprintf(o, "%d %d %d\n", id, en, val); found = 1; }
        else o += sprintf(o, "%s\n", v[i]);
    }
    if (found) put("firmware", out);
    free(t);
    free(out);
    return found;
}

typedef void (*Fn)(void);
typedef struct { const Fn *vt; uint32_t ref; int32_t id, en, val; } Obj;

static Obj *obj_new(const Fn *vt) { Obj *o = calloc(1, sizeof *o); o->vt = vt; o->ref = 1; return o; }
static int32_t qi(Obj *o, const GUID *iid, void **out) { if (out) *out = NULL; return HR(0x80004002); }
static uint32_t addref(Obj *o) { return __sync_add_and_fetch(&o->ref, 1); }
static uint32_t release(Obj *o)
{
    uint32_t r = __sync_sub_and_fetch(&o->ref, 1);
    if (!r) free(o);
    return r;
}
static int32_t notimpl(Obj *o) { return HR(0x80004001); }

static int32_t connect_server(Obj *, uint16_t *, uint16_t *, uint16_t *, uint16_t *, int32_t, uint16_t *, void *, Obj **);
static int32_t get_object(Obj *, uint16_t *, int32_t, void *, Obj **, void **);
static int32_t put_instance(Obj *, Obj *, int32_t, void *, void **);
static int32_t obj_get(Obj *, const uint16_t *, int32_t, VARIANT *, int32_t *, int32_t *);
static int32_t obj_put(Obj *, const uint16_t *, int32_t, VARIANT *, int32_t);

#define U3 (Fn)qi, (Fn)addref, (Fn)release
#define N (Fn)notimpl
static const Fn locator_vt[4] = {U3, (Fn)connect_server};                  /* IWbemLocator */
static const Fn services_vt[26] = {U3, N, N, N, (Fn)get_object, N, N, N, N, N, N, N,  /* IWbemServices */
                                   (Fn)put_instance, N, N, N, N, N, N, N, N, N, N, N};
static const Fn object_vt[6] = {U3, N, (Fn)obj_get, (Fn)obj_put};          /* IWbemClassObject */

static const GUID CLSID_WbemLocator = {0x4590f811, 0x1d3a, 0x11d0, {0x89, 0x1f, 0x00, 0xaa, 0x00, 0x4b, 0x2e, 0x24}};
static const GUID IID_IWbemLocator = {0xdc12a687, 0x737f, 0x11cf, {0x88, 0x4d, 0x00, 0xaa, 0x00, 0x4b, 0x2e, 0x24}};

int CoCreateInstance(const GUID *clsid, void *outer, uint32_t ctx, const GUID *iid, void **out)
{
    if (!out) return HR(0x80004003);             /* E_POINTER */
    *out = NULL;
    if (!clsid || !iid || memcmp(clsid, &CLSID_WbemLocator, sizeof(GUID)) || memcmp(iid, &IID_IWbemLocator, sizeof(GUID)))
        return HR(0x80040154);                   /* REGDB_E_CLASSNOTREG */
    *out = obj_new(locator_vt);
    return 0;
}

static int32_t connect_server(Obj *o, uint16_t *ns, uint16_t *user, uint16_t *pwd, uint16_t *locale,
                              int32_t flags, uint16_t *auth, void *ctx, Obj **svc)
{
    char n[64];
    narrow(n, sizeof n, ns);
    if (!svc) return HR(0x80004003);
    *svc = NULL;
    if (strcasecmp(n, "ROOT\\WMI")) return HR(0x8004100E);  /* WBEM_E_INVALID_NAMESPACE */
    *svc = obj_new(services_vt);
    return 0;
}

static int32_t get_object(Obj *o, uint16_t *path, int32_t flags, void *ctx, Obj **obj, void **cr)
{
    char p[128], *e;
    const char *pre = "EPM_Device.Id=";
    int32_t en, val;
    narrow(p, sizeof p, path);
    if (cr) *cr = NULL;
    if (!obj) return HR(0x80004003);
    *obj = NULL;
    if (strncasecmp(p, pre, strlen(pre)) || !p[strlen(pre)]) return HR(0x8004103A);  /* INVALID_OBJECT_PATH */
    long id = strtol(p + strlen(pre), &e, 10);
    if (*e) return HR(0x8004103A);
    if (!fw_get((int32_t)id, &en, &val)) return HR(0x80041002);   /* WBEM_E_NOT_FOUND */
    Obj *c = obj_new(object_vt);
    c->id = (int32_t)id; c->en = en; c->val = val;
    *obj = c;
    return 0;
}

static int32_t put_instance(Obj *o, Obj *inst, int32_t flags, void *ctx, void **cr)
{
    if (cr) *cr = NULL;
    if (!inst || inst->vt != object_vt) return HR(0x80041008);   /* WBEM_E_INVALID_PARAMETER */
    return fw_set(inst->id, inst->en, inst->val) ? 0 : HR(0x80041002);
}

static int32_t *field(Obj *o, const uint16_t *name, int with_id)  /* property by name */
{
    char n[32];
    narrow(n, sizeof n, name);
    if (!strcasecmp(n, "Enabled")) return &o->en;
    if (!strcasecmp(n, "Value")) return &o->val;
    if (with_id && !strcasecmp(n, "Id")) return &o->id;
    return NULL;
}

static int32_t obj_get(Obj *o, const uint16_t *name, int32_t flags, VARIANT *v, int32_t *type, int32_t *flavor)
{
    int32_t *f = field(o, name, 1);
    if (!f) return HR(0x80041002);
    if (v) { memset(v, 0, sizeof *v); v->vt = 3; v->u.l = *f; }
    if (type) *type = 3;                          /* CIM_SINT32 */
    if (flavor) *flavor = 0;
    return 0;
}

static int32_t obj_put(Obj *o, const uint16_t *name, int32_t flags, VARIANT *v, int32_t type)
{
    int32_t *f = field(o, name, 0);
    if (!f) return HR(0x80041002);
    if (!v || v->vt != 3) return HR(0x80041005);  /* WBEM_E_TYPE_MISMATCH */
    *f = v->u.l;
    return 0;
}

/* ---- display (user32) ---- */

static int mode_line(const char *name, uint32_t want, int m[4])  /* mode on line number want */
{
    char *t = load(name), *v[256];
    int k = split(t, v, 256), ok = 0;
    if (want < (uint32_t)k) ok = sscanf(v[want], "%d %d %d %d", &m[0], &m[1], &m[2], &m[3]) == 4;
    free(t);
    return ok;
}

int EnumDisplaySettingsA(const char *device, uint32_t mode, uint8_t *dm)
{
    int m[4];
    if (device || !dm) return 0;
    if (!(mode == 0xFFFFFFFFu ? mode_line("display", 0, m) : mode_line("display_modes", mode, m))) return 0;
    set32(dm, 40, 0x40000 | 0x80000 | 0x100000 | 0x400000);
    set32(dm, 104, m[2]); set32(dm, 108, m[0]); set32(dm, 112, m[1]); set32(dm, 120, m[3]);
    return 1;
}

int ChangeDisplaySettingsA(uint8_t *dm, uint32_t flags)
{
    int m[4] = {0}, c[4];
    if (!dm) return 0;
    mode_line("display", 0, m);
    uint32_t f = get32(dm, 40);
    if (f & 0x80000) m[0] = get32(dm, 108);
    if (f & 0x100000) m[1] = get32(dm, 112);
    if (f & 0x40000) m[2] = get32(dm, 104);
    if (f & 0x400000) m[3] = get32(dm, 120);
    for (int i = 0; mode_line("display_modes", i, c); i++)
        if (!memcmp(c, m, sizeof m)) {
            char l[64];
            snprintf(l, sizeof l, "%d %d %d %d\n", m[0], m[1], m[2], m[3]);
            if (!(flags & 2)) put("display", l);   /* CDS_TEST: check only */
            return 0;                              /* DISP_CHANGE_SUCCESSFUL */
        }
    return -2;                                     /* DISP_CHANGE_BADMODE */
}

/* ---- windows (user32) through X11 ---- */

static int quiet(Display *d, XErrorEvent *e) { return 0; }
static XErrorHandler old_handler;

static Display *x_open(void)                     /* NULL when no display; lock held otherwise */
{
    pthread_mutex_lock(&x_lock);
    Display *d = XOpenDisplay(NULL);
    if (!d) { pthread_mutex_unlock(&x_lock); return NULL; }
    old_handler = XSetErrorHandler(quiet);
    return d;
}

static void x_close(Display *d)
{
    XSync(d, False);
    XSetErrorHandler(old_handler);
    XCloseDisplay(d);
    pthread_mutex_unlock(&x_lock);
}

static void x_post(Display *d, Window w, uint32_t msg, uint32_t wp, int32_t lp)
{
    XEvent ev;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.display = d;
    ev.xclient.window = w;
    ev.xclient.message_type = XInternAtom(d, "_SWF_PostMessageAtom", False);
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = (long)w;
    ev.xclient.data.l[1] = (long)msg;
    ev.xclient.data.l[2] = (long)wp;
    ev.xclient.data.l[3] = (long)lp;
    XSendEvent(d, w, False, 0, &ev);
}

int PostMessageA(void *hwnd, uint32_t msg, uint32_t wp, int32_t lp)
{
    unsigned long w = (uint32_t)(uintptr_t)hwnd;
    char l[96];
    snprintf(l, sizeof l, "%lu %u %u %d\n", w, msg, wp, lp);
    append("messages", l);
    Display *d = x_open();
    if (!d) return 1;
    if (w == 0xFFFF) {                            /* HWND_BROADCAST: every top-level window */
        Window r, p, *k = NULL, *c;
        unsigned n = 0, m;
        if (XQueryTree(d, DefaultRootWindow(d), &r, &p, &k, &n))
            for (unsigned i = 0; i < n; i++) {
                x_post(d, k[i], msg, wp, lp);
                /* Mono's WinForms gives a form's handle to the client window inside its frame */
                if (XQueryTree(d, k[i], &r, &p, &c, &m)) {
                    for (unsigned j = 0; j < m; j++) x_post(d, c[j], msg, wp, lp);
                    if (c) XFree(c);
                }
            }
        if (k) XFree(k);
    } else x_post(d, w, msg, wp, lp);
    x_close(d);
    return 1;
}

void *GetForegroundWindow(void)
{
    Display *d = x_open();
    if (!d) return NULL;
    Window f, r, p, *k, res = 0;
    unsigned n;
    int rv;
    XGetInputFocus(d, &f, &rv);
    while (f != None && f != PointerRoot && XQueryTree(d, f, &r, &p, &k, &n)) {
        if (k) XFree(k);
        if (f == r) break;                        /* the root itself */
        if (p == r) { res = f; break; }           /* child of the root */
        f = p;
    }
    x_close(d);
    return (void *)(uintptr_t)res;
}

int GetWindowRect(void *hwnd, int32_t *rect)
{
    if (!rect) return 0;
    Display *d = x_open();
    if (!d) return 0;
    Window w = (uint32_t)(uintptr_t)hwnd, ch;
    XWindowAttributes a;
    int x, y, ok = w && XGetWindowAttributes(d, w, &a) && XTranslateCoordinates(d, w, a.root, 0, 0, &x, &y, &ch);
    if (ok) { rect[0] = x; rect[1] = y; rect[2] = x + a.width; rect[3] = y + a.height; }
    x_close(d);
    return ok;
}

/* ---- the command ---- */
#ifdef HOST_COMMAND
static int num(const char *s, long *v)
{
    char *e;
    errno = 0;
    *v = strtol(s, &e, 0);
    return *s && !*e && !errno;
}

static int usage(void)
{
    fprintf(stderr, "usage: epm-host power [ac=N] [percent=N] [life=N] [full_life=N] [designed=N] [full=N]\n"
                    "       epm-host post <msg> <wParam> <lParam>\n"
                    "       epm-host fullscreen\n");
    return 2;
}

int main(int argc, char **argv)
{
    const char *me = strrchr(argv[0], '/');
    me = me ? me + 1 : argv[0];
    if (!strcasecmp(me, "ePM_UI.exe")) {          /* stand-in for the power-management program */
        append("launches", "launched\n");
        return 0;
    }
    if (argc >= 2 && !strcmp(argv[1], "power")) {
        static const char *keys[6] = {"ac", "percent", "life", "full_life", "designed", "full"};
        long val[6];
        int set[6] = {0};
        for (int i = 2; i < argc; i++) {
            char *eq = strchr(argv[i], '=');
            int k = 0;
            while (eq && k < 6 && (strlen(keys[k]) != (size_t)(eq - argv[i]) || strncmp(argv[i], keys[k], eq - argv[i]))) k++;
            if (!eq || k == 6 || !num(eq + 1, &val[k])) return usage();
            set[k] = 1;
        }
        char *t = load("power"), *v[256];
        int n = split(t, v, 256);
        char *out = malloc((t ? strlen(t) : 0) + 256), *o = out;
        *o = 0;
        for (int i = 0; i < n; i++) {             /* replace the given keys, keep the rest */
            int k = 0;
            while (k < 6 && !(set[k] && !strncmp(v[i], keys[k], strlen(keys[k])) && v[i][strlen(keys[k])] == '=')) k++;
            if (k < 6) { o += sprintf(o, "%s=%ld\n", keys[k], val[k]); set[k] = 0; }
            else o += sprintf(o, "%s\n", v[i]);
        }
        for (int k = 0; k < 6; k++)
            if (set[k]) o += sprintf(o, "%s=%ld\n", keys[k], val[k]);
        put("power", out);
        free(t);
        free(out);
        PostMessageA((void *)0xFFFF, 0x218, 0xA, 0);   /* WM_POWERBROADCAST, PBT_APMPOWERSTATUSCHANGE */
        return 0;
    }
    if (argc == 5 && !strcmp(argv[1], "post")) {
        long m, w, l;
        if (!num(argv[2], &m) || !num(argv[3], &w) || !num(argv[4], &l)) return usage();
        PostMessageA((void *)0xFFFF, (uint32_t)m, (uint32_t)w, (int32_t)l);
        return 0;
    }
    if (argc == 2 && !strcmp(argv[1], "fullscreen")) {
        Display *d = XOpenDisplay(NULL);
        if (!d) { fprintf(stderr, "epm-host: cannot open display\n"); return 1; }
        XSetErrorHandler(quiet);
        int s = DefaultScreen(d);
        XSetWindowAttributes a;
        a.override_redirect = True;
        a.background_pixel = BlackPixel(d, s);
        Window w = XCreateWindow(d, RootWindow(d, s), 0, 0, DisplayWidth(d, s), DisplayHeight(d, s), 0,
                                 CopyFromParent, InputOutput, CopyFromParent, CWOverrideRedirect | CWBackPixel, &a);
        XMapRaised(d, w);
        XSync(d, False);
        XSetInputFocus(d, w, RevertToParent, CurrentTime);
        XSync(d, False);
        printf("%lu\n", w);
        fflush(stdout);
        for (;;) pause();
    }
    return usage();
}
#endif
