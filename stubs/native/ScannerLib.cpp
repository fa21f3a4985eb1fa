/* Stand-in for the board scanner library ScannerLib.dll, written on OpenCV
   (core and imgproc): finds the board (the largest bright convex
   quadrilateral) in a 24-bit B,G,R frame and straightens it by a
   perspective warp.  Bitmap rows are padded to a multiple of 4 bytes. */
#include <stdio.h>
#include <math.h>
#include <vector>
#include <opencv2/core.hpp>
#include <opencv2/core/ocl.hpp>
#include <opencv2/imgproc.hpp>

struct PLUS_RESULTDITECT { int tl_x, tl_y, tr_x, tr_y, bl_x, bl_y, br_x, br_y, type; };

#define API extern "C" __attribute__((visibility("default")))

static size_t stride(int w) { return ((size_t)w * 3 + 3) & ~(size_t)3; }

/* straightened size for the corners; 0 when an edge length is 0 */
static int adjusted_size(const PLUS_RESULTDITECT *r, int maxLen, int *w, int *h)
{
    double W = fmax(hypot(r->tl_x - r->tr_x, r->tl_y - r->tr_y), hypot(r->bl_x - r->br_x, r->bl_y - r->br_y));
    double H = fmax(hypot(r->tl_x - r->bl_x, r->tl_y - r->bl_y), hypot(r->tr_x - r->br_x, r->tr_y - r->br_y));
    double s;
    if (W <= 0 || H <= 0 || maxLen <= 0) return 0;
    s = maxLen / fmax(W, H);
    *w = (int)lround(W * s); if (*w < 1) *w = 1;
    *h = (int)lround(H * s); if (*h < 1) *h = 1;
    return 1;
}

/* cached transform, with the corners and maxLen it was made for */
static int c_ok, c_maxLen, c_w, c_h;
static PLUS_RESULTDITECT c_r;
static cv::Mat c_M;

static int same(const PLUS_RESULTDITECT *a, const PLUS_RESULTDITECT *b)
{
    return a->tl_x == b->tl_x && a->tl_y == b->tl_y && a->tr_x == b->tr_x && a->tr_y == b->tr_y &&
           a->bl_x == b->bl_x && a->bl_y == b->bl_y && a->br_x == b->br_x && a->br_y == b->br_y;
}

static int init_adjust(const PLUS_RESULTDITECT *r, int maxLen)
{
    int w, h;
    if (c_ok && c_maxLen == maxLen && same(&c_r, r)) return 1;
    c_ok = 0;
    if (!adjusted_size(r, maxLen, &w, &h)) return 0;
    cv::Point2f s[4] = { cv::Point2f(r->tl_x, r->tl_y), cv::Point2f(r->tr_x, r->tr_y),
                         cv::Point2f(r->br_x, r->br_y), cv::Point2f(r->bl_x, r->bl_y) };
    cv::Point2f d[4] = { cv::Point2f(0, 0), cv::Point2f(w - 1, 0),
                         cv::Point2f(w - 1, h - 1), cv::Point2f(0, h - 1) };
    c_M = cv::getPerspectiveTransform(s, d);
    c_r = *r; c_maxLen = maxLen; c_w = w; c_h = h; c_ok = 1;
    return 1;
}

API void getOpenCVVersion(char *buffer, int bufmax)
{
    if (buffer && bufmax > 0) snprintf(buffer, bufmax, "%s", cv::getVersionString().c_str());
}

API int plusHaveOpenCL()
{
    return cv::ocl::haveOpenCL() ? 1 : 0;
}

API int plusDitectCornerPoint(unsigned char *bytes, int h, int w, PLUS_RESULTDITECT *result)
{
    if (!bytes || !result || w <= 0 || h <= 0) return 0;
    cv::Mat src(h, w, CV_8UC3, bytes, stride(w)), g, bw;
    cv::cvtColor(src, g, cv::COLOR_BGR2GRAY);
    cv::GaussianBlur(g, g, cv::Size(5, 5), 0);
    cv::threshold(g, bw, 0, 255, cv::THRESH_BINARY | cv::THRESH_OTSU);

    /* the bright and dark classes must differ clearly (not a flat noisy frame) */
    double n = (double)w * h, nh = cv::countNonZero(bw);
    if (nh < 1 || nh > n - 1) return 0;
    double m = cv::mean(g)[0], mh = cv::mean(g, bw)[0], ml = (m * n - mh * nh) / (n - nh);
    if (mh - ml < 40) return 0;

    std::vector<std::vector<cv::Point> > cs;
    std::vector<cv::Point> ap, best;
    double bestA = 0.01 * n;
    cv::findContours(bw, cs, cv::RETR_EXTERNAL, cv::CHAIN_APPROX_SIMPLE);
    for (size_t i = 0; i < cs.size(); i++) {
        double a = cv::contourArea(cs[i]);
        if (a < bestA) continue;
        cv::approxPolyDP(cs[i], ap, 0.02 * cv::arcLength(cs[i], true), true);
        if (ap.size() != 4 || !cv::isContourConvex(ap)) continue;
        double qa = cv::contourArea(ap);
        if (qa < bestA || a < 0.85 * qa) continue;   /* region must fill its quadrilateral */
        bestA = qa; best = ap;
    }
    if (best.empty()) return 0;

    cv::Point tl = best[0], tr = best[0], bl = best[0], br = best[0];
    for (int i = 1; i < 4; i++) {
        cv::Point p = best[i];
        if (p.x + p.y < tl.x + tl.y) tl = p;
        if (p.x + p.y > br.x + br.y) br = p;
        if (p.x - p.y > tr.x - tr.y) tr = p;
        if (p.y - p.x > bl.y - bl.x) bl = p;
    }
    result->tl_x = tl.x; result->tl_y = tl.y; result->tr_x = tr.x; result->tr_y = tr.y;
    result->bl_x = bl.x; result->bl_y = bl.y; result->br_x = br.x; result->br_y = br.y;
    return 1;
}

API int plusGetAdjustedImageSize(PLUS_RESULTDITECT *result, int *width, int *height, int maxLen)
{
    int w, h;
    if (!result || !width || !height || !adjusted_size(result, maxLen, &w, &h)) return 0;
    *width = w; *height = h;
    return 1;
}

API void plusInitAdjust(PLUS_RESULTDITECT *result, int maxLen)
{
    if (result) init_adjust(result, maxLen);
}

API void plusAdjustDitectedPoints(unsigned char *src, unsigned char *dst, int h, int w,
                                  PLUS_RESULTDITECT *result, int maxLen, int doFlip)
{
    if (!src || !dst || !result || w <= 0 || h <= 0 || !init_adjust(result, maxLen)) return;
    cv::Mat s(h, w, CV_8UC3, src, stride(w));
    cv::Mat d(c_h, c_w, CV_8UC3, dst, stride(c_w)), t;
    if (doFlip) {
        cv::warpPerspective(s, t, c_M, d.size(), cv::INTER_LINEAR);
        cv::flip(t, d, -1);
    } else {
        cv::warpPerspective(s, d, c_M, d.size(), cv::INTER_LINEAR);
    }
}
