/* Stand-in for OpenCoreDll.dll, the native helper library that ALLATO.Common.OpenCore.OpenCore
   binds. It gives the functions the code calls: start and stop, RGB/HSV conversions, the
   predefined hue slices of the colour editor and the pretty printers for f-numbers, exposure
   times and exposure bias. Each computes its result. Colours are on the library's scales:
   R, G, B 0..255, H 0..360, S and V 0..100. Strings cross as UTF-16 (CharSet.Unicode). */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef uint16_t wchar16;

static int s_initialized;

void OpenCore_Initialize(void) { s_initialized = 1; }

void OpenCore_Deinitialize(void) { s_initialized = 0; }

/* ---- RGB / HSV ---- */

void OC_ColorConversion_RGBtoHSVF(float r, float g, float b, float *h, float *s, float *v)
{
    float max = fmaxf(r, fmaxf(g, b)), min = fminf(r, fminf(g, b)), d = max - min;
    float hue = 0.0f;
    if (d > 0.0f) {
        if (max == r) hue = 60.0f * fmodf((g - b) / d, 6.0f);
        else if (max == g) hue = 60.0f * ((b - r) / d + 2.0f);
        else hue = 60.0f * ((r - g) / d + 4.0f);
        if (hue < 0.0f) hue += 360.0f;
    }
    *h = hue;
    *s = max > 0.0f ? d / max * 100.0f : 0.0f;
    *v = max / 255.0f * 100.0f;
}

void OC_ColorConversion_HSVtoRGBF(float h, float s, float v, float *r, float *g, float *b)
{
    float value = v / 100.0f * 255.0f, c = value * s / 100.0f;
    float hh = fmodf(h, 360.0f);
    if (hh < 0.0f) hh += 360.0f;
    hh /= 60.0f;
    float x = c * (1.0f - fabsf(fmodf(hh, 2.0f) - 1.0f)), m = value - c;
    float rr = 0, gg = 0, bb = 0;
    switch ((int)hh) {
    case 0: rr = c; gg = x; break;
    case 1: rr = x; gg = c; break;
    case 2: gg = c; bb = x; break;
    case 3: gg = x; bb = c; break;
    case 4: rr = x; bb = c; break;
    default: rr = c; bb = x; break;
    }
    *r = rr + m;
    *g = gg + m;
    *b = bb + m;
}

void OC_ColorConversion_RGBtoHSV(int r, int g, int b, int *h, int *s, int *v)
{
    float fh, fs, fv;
    OC_ColorConversion_RGBtoHSVF((float)r, (float)g, (float)b, &fh, &fs, &fv);
    *h = (int)lroundf(fh) % 360;
    *s = (int)lroundf(fs);
    *v = (int)lroundf(fv);
}

void OC_ColorConversion_HSVtoRGB(int h, int s, int v, int *r, int *g, int *b)
{
    float fr, fg, fb;
    OC_ColorConversion_HSVtoRGBF((float)h, (float)s, (float)v, &fr, &fg, &fb);
    *r = (int)lroundf(fr);
    *g = (int)lroundf(fg);
    *b = (int)lroundf(fb);
}

/* ---- Predefined hue slices ---- */

#pragma pack(push, 4)
typedef struct {
    int32_t isLocal;
    float hueRotation, saturationChange, lightnessChange;
    float red, green, blue;
    float lowHue, lowSaturation, highHue, highSaturation;
    float smoothness;
    float homogeneityHue, homogeneitySaturation, homogeneityLightness;
    uint32_t pieType;
    int32_t isInverted;
} OC_ColorCorrection;

typedef struct {
    uint32_t count;
    OC_ColorCorrection corrections[32];
} OC_ColorCorrectionList;
#pragma pack(pop)

/* Splits the hue circle into equal slices, each centred on its own hue at full saturation and
   value, and covering every saturation; an empty edit that the user then changes. */
void ColorCorrection_GetPredefinedSlices(OC_ColorCorrectionList *list, uint32_t slices, float smoothness)
{
    if (slices > 32) slices = 32;
    memset(list, 0, sizeof(*list));
    list->count = slices;
    for (uint32_t i = 0; i < slices; i++) {
        OC_ColorCorrection *cc = &list->corrections[i];
        float half = 180.0f / (float)slices;
        OC_ColorConversion_HSVtoRGBF(360.0f * (float)i / (float)slices, 100.0f, 100.0f, &cc->red, &cc->green, &cc->blue);
        cc->isLocal = 1;
        cc->lowHue = -half;
        cc->highHue = half;
        cc->lowSaturation = -100.0f;
        cc->highSaturation = 100.0f;
        cc->smoothness = smoothness;
    }
}

/* ---- Pretty printers ---- */

static void put(wchar16 *out, int32_t *size, const char *text)
{
    int32_t n = 0;
    if (*size <= 0) return;
    while (text[n] && n < *size - 1) { out[n] = (unsigned char)text[n]; n++; }
    out[n] = 0;
    *size = n;
}

static void put_with_unit(wchar16 *out, int32_t *size, const char *number, const wchar16 *unit)
{
    int32_t n = 0;
    if (*size <= 0) return;
    while (number[n] && n < *size - 1) { out[n] = (unsigned char)number[n]; n++; }
    if (unit && n < *size - 1) out[n++] = ' ';
    for (; unit && *unit && n < *size - 1; unit++) out[n++] = *unit;
    out[n] = 0;
    *size = n;
}

/* f-numbers below 10 keep one decimal unless whole (2.8, 4, 5.6); from 10 on they are whole
   (11, 16). A missing value (zero, negative, not a number) prints "--". */
void PrettyPrint_FormatFNumber(double number, wchar16 *result, int32_t *size)
{
    char text[64];
    if (!(number > 0.0)) snprintf(text, sizeof text, "--");
    else if (number >= 10.0 || fabs(number - round(number)) < 0.05) snprintf(text, sizeof text, "%.0f", number);
    else snprintf(text, sizeof text, "%.1f", number);
    put(result, size, text);
}

/* Exposure times in seconds: below a second as a fraction (1/125), then seconds, minutes and
   hours with the given unit names. A missing value prints "--". */
void PrettyPrint_FormatExposureTime(double number, wchar16 *result, int32_t *size,
    const wchar16 *hour, const wchar16 *hours, const wchar16 *minute, const wchar16 *minutes,
    const wchar16 *second, const wchar16 *seconds)
{
    char text[64];
    if (!(number > 0.0)) { put(result, size, "--"); return; }
    if (number < 1.0) {
        snprintf(text, sizeof text, "1/%.0f", 1.0 / number);
        put(result, size, text);
    } else if (number >= 3600.0) {
        double value = number / 3600.0;
        snprintf(text, sizeof text, "%g", round(value * 10.0) / 10.0);
        put_with_unit(result, size, text, value == 1.0 ? hour : hours);
    } else if (number >= 60.0) {
        double value = number / 60.0;
        snprintf(text, sizeof text, "%g", round(value * 10.0) / 10.0);
        put_with_unit(result, size, text, value == 1.0 ? minute : minutes);
    } else {
        snprintf(text, sizeof text, "%g", round(number * 10.0) / 10.0);
        put_with_unit(result, size, text, number == 1.0 ? second : seconds);
    }
}

/* Exposure bias in stops with its sign and one decimal (+0.3, -1.0); no bias prints "0". */
void PrettyPrint_FormatExposureBias(double number, wchar16 *result, int32_t *size)
{
    char text[64];
    if (isnan(number)) snprintf(text, sizeof text, "--");
    else if (fabs(number) < 0.05) snprintf(text, sizeof text, "0");
    else snprintf(text, sizeof text, "%+.1f", number);
    put(result, size, text);
}
