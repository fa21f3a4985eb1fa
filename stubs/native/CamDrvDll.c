/* Stand-in for the camera driver CamDrvDll.dll: there is no real camera; the
   camera's view is read from the binary PPM (P6, maxval 255) file named by
   CAMDRV_FRAME, scaled to the opened size and handed out as B,G,R rows.
   The camera counts as attached while that file exists. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>

#define MAXCAM 8
#define MAXSET 32

struct cam {
    int used, w, h;
    unsigned char *frame;          /* last good frame, w*h*3 bytes B,G,R */
    int nset;
    char name[MAXSET][64];
    double val[MAXSET];
};
static struct cam cams[MAXCAM];

/* next header number, skipping whitespace and '#' comment lines; -1 on error */
static long ppm_num(FILE *f)
{
    int c = fgetc(f);
    long v = 0;
    for (;;) {
        if (c == '#') { while (c != '\n' && c != EOF) c = fgetc(f); }
        else if (isspace(c)) c = fgetc(f);
        else break;
    }
    if (!isdigit(c)) return -1;
    while (isdigit(c)) { v = v * 10 + (c - '0'); if (v > 1000000) return -1; c = fgetc(f); }
    if (c != EOF && !isspace(c)) return -1;   /* one whitespace ends the number */
    return v;
}

/* reads the PPM into a new R,G,B buffer; NULL when it cannot be read */
static unsigned char *ppm_read(const char *path, int *pw, int *ph)
{
    FILE *f;
    long w, h, m;
    size_t n;
    unsigned char *p = NULL;
    if (!path || !*path || !(f = fopen(path, "rb"))) return NULL;
    if (fgetc(f) == 'P' && fgetc(f) == '6' && (w = ppm_num(f)) > 0 &&
        (h = ppm_num(f)) > 0 && (m = ppm_num(f)) == 255) {
        n = (size_t)w * h * 3;
        if ((p = malloc(n)) && fread(p, 1, n, f) != n) { free(p); p = NULL; }
        *pw = (int)w; *ph = (int)h;
    }
    fclose(f);
    return p;
}

/* reads the frame file, scales it (nearest neighbour) into c->frame as B,G,R */
static int load(struct cam *c)
{
    int pw, ph, x, y;
    unsigned char *rgb = ppm_read(getenv("CAMDRV_FRAME"), &pw, &ph), *d = c->frame;
    size_t *xs;
    if (!rgb) return -1;
    if (!(xs = malloc(c->w * sizeof *xs))) { free(rgb); return -1; }
    for (x = 0; x < c->w; x++) xs[x] = (size_t)((long long)x * pw / c->w) * 3;
    for (y = 0; y < c->h; y++) {
        const unsigned char *s = rgb + (size_t)((long long)y * ph / c->h) * pw * 3;
        for (x = 0; x < c->w; x++, d += 3) {
            const unsigned char *q = s + xs[x];
            d[0] = q[2]; d[1] = q[1]; d[2] = q[0];
        }
    }
    free(xs);
    free(rgb);
    return 0;
}

static struct cam *get(int n)
{
    return n >= 0 && n < MAXCAM && cams[n].used ? &cams[n] : NULL;
}

int OpenCam(const char *name, int w, int h, int fps)
{
    int i;
    struct cam *c;
    (void)name; (void)fps;
    if (w <= 0 || h <= 0) return -1;
    for (i = 0; i < MAXCAM && cams[i].used; i++) ;
    if (i == MAXCAM) return -1;
    c = &cams[i];
    memset(c, 0, sizeof *c);
    c->w = w; c->h = h;
    if (!(c->frame = malloc((size_t)w * h * 3))) return -1;
    if (load(c) != 0) { free(c->frame); c->frame = NULL; return -1; }
    c->used = 1;
    return i;
}

void GetCamImage(int camNum, void *buffer)
{
    struct cam *c = get(camNum);
    if (!c || !buffer) return;
    load(c);                       /* on failure the last good frame stays */
    memcpy(buffer, c->frame, (size_t)c->w * c->h * 3);
}

void CloseCam(int camNum)
{
    struct cam *c = get(camNum);
    if (!c) return;
    free(c->frame);
    memset(c, 0, sizeof *c);
}

void ShowCameraSetDialog(int camNum)
{
    struct cam *c = get(camNum);
    int i;
    if (!c) return;
    for (i = 0; i < c->nset; i++) fprintf(stderr, "%s=%g\n", c->name[i], c->val[i]);
}

int SetCameraSetting(const char *prop, int camNum, double value)
{
    struct cam *c = get(camNum);
    int i;
    if (!c) return 0;
    if (!prop) prop = "";
    for (i = 0; i < c->nset && strncmp(c->name[i], prop, sizeof c->name[i] - 1); i++) ;
    if (i == c->nset) {
        if (i == MAXSET) return 1;     /* list full: value not kept */
        snprintf(c->name[i], sizeof c->name[i], "%s", prop);
        c->nset++;
    }
    c->val[i] = value;
    return 1;
}
