/*
 * Stand-in for the BarcodeXpress worker engine
 * (Drarivan.BarcodeXpress14.WorkerExportsNetCore64.ssm), which is not available here.
 * It exports the Worker* functions that the .NET library calls, with the argument types of
 * their delegates in WorkerImports.cs, and reads barcodes through Debian's libzbar.
 * Status 0 is OK; errors are the codes that ErrorHandler knows.
 */
#include <limits.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <zbar.h>

#define EXPORT __attribute__((visibility("default")))

enum {
    STATUS_OK = 0,
    STATUS_OUT_OF_MEMORY = 9000,
    STATUS_INVALID_PARAMETER = 9001,
    STATUS_OUT_OF_RANGE = 9002,
    STATUS_INVALID_BITMAP = 9003,
    STATUS_INVALID_INDEX = 9006,
    STATUS_INVALID_LICENSE = 9011,
    STATUS_INVALID_AREA = 9015,
    STATUS_STREAM_PARSE_ERROR = 9200,
    STATUS_UNLICENSED = 9304
};

static const char EVALUATION_LICENSE_KEY[] = "<EVALUATION_LICENSE_KEY>";

/* Integer settings: name, lowest accepted value, default. */
#define INT_SETTINGS(X) \
    X(AdditionalReadingPass, 0, 0) \
    X(AppendCheckSum, 0, 0) \
    X(AustralianPostCustomDecodeMode, 0, 0) \
    X(Code39StartStopPatternsAreMandatory, 0, 0) \
    X(GrayscaleProcessing, 0, 0) \
    X(IncludeControlCharacters, 0, 0) \
    X(InkColor, 0, 0) \
    X(MaximumBarcodes, 1, 100) \
    X(MinimumBarcodeSize, 0, 0) \
    X(Orientation, 0, 0) \
    X(ReturnPossibleBarcodes, 0, 0) \
    X(RoyalMailVariableLengthDecoding, 0, 0) \
    X(TraceDistance, 1, 1)

enum { INK_WHITE = 1 };
enum { ORIENTATION_HORIZONTAL = 1, ORIENTATION_VERTICAL = 2 };

typedef struct {
#define X(name, lowest, initial) int name;
    INT_SETTINGS(X)
#undef X
    int64_t BarcodeTypes;
    int AreaX, AreaY, AreaWidth, AreaHeight;
} settings_t;

typedef struct {
    char *value;
    int length;
    const char *name;
    int64_t type;
    int x, y, width, height;
    int pointX[4], pointY[4];
    int skew, confidence, validCheckSum, checkSumChars;
} result_t;

typedef struct {
    int (*designRun)(void *workspace);
    void *user;
} workspace_t;

typedef struct {
    settings_t settings;
    int evaluation;
    int evalMode;
    char solutionName[256];
    char lastError[256];
    result_t *results;
    int count;
    uint16_t *stream;
} barcode_t;

static int fail(barcode_t *b, int status, const char *message)
{
    snprintf(b->lastError, sizeof b->lastError, "%s", message);
    return status;
}

/* ---- workspace and barcode handles ---- */

EXPORT int WorkerInitialize(void **workspaceID, const uint16_t *componentName, int32_t controlType,
                            int (*designRun)(void *), void *user)
{
    (void)componentName;
    (void)controlType;
    if (!workspaceID)
        return STATUS_INVALID_PARAMETER;
    workspace_t *w = calloc(1, sizeof *w);
    if (!w)
        return STATUS_OUT_OF_MEMORY;
    w->designRun = designRun;
    w->user = user;
    *workspaceID = w;
    return STATUS_OK;
}

EXPORT int WorkerInitializeBarcode(void *workspaceID, void **barcodeID)
{
    if (!workspaceID || !barcodeID)
        return STATUS_INVALID_PARAMETER;
    barcode_t *b = calloc(1, sizeof *b);
    if (!b)
        return STATUS_OUT_OF_MEMORY;
#define X(name, lowest, initial) b->settings.name = initial;
    INT_SETTINGS(X)
#undef X
    *barcodeID = b;
    return STATUS_OK;
}

static void free_results(barcode_t *b)
{
    for (int i = 0; i < b->count; i++)
        free(b->results[i].value);
    free(b->results);
    b->results = NULL;
    b->count = 0;
}

EXPORT int WorkerDestroyBarcode(barcode_t *b)
{
    if (!b)
        return STATUS_INVALID_PARAMETER;
    free_results(b);
    free(b->stream);
    free(b);
    return STATUS_OK;
}

EXPORT int WorkerDestroyWorkspace(workspace_t *w)
{
    if (!w)
        return STATUS_INVALID_PARAMETER;
    free(w);
    return STATUS_OK;
}

/* ---- licensing ---- */

EXPORT int WorkerSetOEMLicenseKey(barcode_t *b, const char *key)
{
    if (!b)
        return STATUS_INVALID_PARAMETER;
    if (key && strcmp(key, EVALUATION_LICENSE_KEY) == 0) {
        b->evaluation = 1;
        return STATUS_OK;
    }
    return fail(b, STATUS_INVALID_LICENSE, "the OEM license key was not accepted");
}

EXPORT int WorkerSetSolutionName(barcode_t *b, const char *name)
{
    if (!b || !name)
        return STATUS_INVALID_PARAMETER;
    snprintf(b->solutionName, sizeof b->solutionName, "%s", name);
    return STATUS_OK;
}

EXPORT int WorkerSetSolutionKey(barcode_t *b, uint32_t key1, uint32_t key2, uint32_t key3, uint32_t key4)
{
    (void)key1;
    (void)key2;
    (void)key3;
    (void)key4;
    if (!b)
        return STATUS_INVALID_PARAMETER;
    return fail(b, STATUS_INVALID_LICENSE, "the solution key was not accepted");
}

EXPORT int WorkerGetEvalMode(barcode_t *b, int *value)
{
    if (!b || !value)
        return STATUS_INVALID_PARAMETER;
    *value = b->evalMode;
    return STATUS_OK;
}

EXPORT int WorkerSetEvalMode(barcode_t *b, int mode)
{
    if (!b)
        return STATUS_INVALID_PARAMETER;
    if (mode < 0 || mode > 2)
        return fail(b, STATUS_OUT_OF_RANGE, "evaluation mode out of range");
    b->evalMode = mode;
    return STATUS_OK;
}

EXPORT int WorkerGetLastErrorMessage(barcode_t *b, const char **message)
{
    if (!b || !message)
        return STATUS_INVALID_PARAMETER;
    *message = b->lastError;
    return STATUS_OK;
}

/* ---- settings ---- */

#define X(name, lowest, initial) \
    EXPORT int WorkerGet##name(barcode_t *b, int *value) \
    { \
        if (!b || !value) \
            return STATUS_INVALID_PARAMETER; \
        *value = b->settings.name; \
        return STATUS_OK; \
    } \
    EXPORT int WorkerSet##name(barcode_t *b, int value) \
    { \
        if (!b) \
            return STATUS_INVALID_PARAMETER; \
        if (value < lowest) \
            return fail(b, STATUS_OUT_OF_RANGE, #name " out of range"); \
        b->settings.name = value; \
        return STATUS_OK; \
    }
INT_SETTINGS(X)
#undef X

EXPORT int WorkerGetBarcodeTypes(barcode_t *b, int64_t *value)
{
    if (!b || !value)
        return STATUS_INVALID_PARAMETER;
    *value = b->settings.BarcodeTypes;
    return STATUS_OK;
}

EXPORT int WorkerSetBarcodeTypes(barcode_t *b, int64_t value)
{
    if (!b)
        return STATUS_INVALID_PARAMETER;
    b->settings.BarcodeTypes = value;
    return STATUS_OK;
}

EXPORT int WorkerGetArea(barcode_t *b, int *x, int *y, int *width, int *height)
{
    if (!b || !x || !y || !width || !height)
        return STATUS_INVALID_PARAMETER;
    *x = b->settings.AreaX;
    *y = b->settings.AreaY;
    *width = b->settings.AreaWidth;
    *height = b->settings.AreaHeight;
    return STATUS_OK;
}

EXPORT int WorkerSetArea(barcode_t *b, int x, int y, int width, int height)
{
    if (!b)
        return STATUS_INVALID_PARAMETER;
    b->settings.AreaX = x;
    b->settings.AreaY = y;
    b->settings.AreaWidth = width;
    b->settings.AreaHeight = height;
    return STATUS_OK;
}

/* ---- settings as text: one Name=value line each ---- */

EXPORT int WorkerBarcodeWriteToStream(barcode_t *b, uint16_t **stream)
{
    if (!b || !stream)
        return STATUS_INVALID_PARAMETER;
    char text[2048];
    const settings_t *s = &b->settings;
    int n = snprintf(text, sizeof text, "BarcodeTypes=%lld\nArea=%d,%d,%d,%d\n",
                     (long long)s->BarcodeTypes, s->AreaX, s->AreaY, s->AreaWidth, s->AreaHeight);
#define X(name, lowest, initial) n += snprintf(text + n, sizeof text - n, #name "=%d\n", s->name);
    INT_SETTINGS(X)
#undef X
    uint16_t *wide = malloc((n + 1) * sizeof *wide);
    if (!wide)
        return STATUS_OUT_OF_MEMORY;
    for (int i = 0; i <= n; i++)
        wide[i] = (unsigned char)text[i];
    free(b->stream);
    b->stream = wide;
    *stream = wide;
    return STATUS_OK;
}

static int parse_int(const char *text, long long lowest, long long highest, long long *value)
{
    char *end;
    if (*text == '\0')
        return 0;
    *value = strtoll(text, &end, 10);
    return *end == '\0' && *value >= lowest && *value <= highest;
}

static int parse_setting(settings_t *s, const char *name, const char *value)
{
    long long v[4];
    if (strcmp(name, "BarcodeTypes") == 0) {
        if (!parse_int(value, LLONG_MIN, LLONG_MAX, &v[0]))
            return 0;
        s->BarcodeTypes = v[0];
        return 1;
    }
    if (strcmp(name, "Area") == 0) {
        char parts[4][24];
        if (sscanf(value, "%23[^,],%23[^,],%23[^,],%23s", parts[0], parts[1], parts[2], parts[3]) != 4)
            return 0;
        for (int i = 0; i < 4; i++)
            if (!parse_int(parts[i], INT_MIN, INT_MAX, &v[i]))
                return 0;
        s->AreaX = (int)v[0];
        s->AreaY = (int)v[1];
        s->AreaWidth = (int)v[2];
        s->AreaHeight = (int)v[3];
        return 1;
    }
#define X(field, lowest, initial) \
    if (strcmp(name, #field) == 0) { \
        if (!parse_int(value, lowest, INT_MAX, &v[0])) \
            return 0; \
        s->field = (int)v[0]; \
        return 1; \
    }
    INT_SETTINGS(X)
#undef X
    return 0;
}

EXPORT int WorkerBarcodeReadFromStream(barcode_t *b, const uint16_t *stream)
{
    if (!b || !stream)
        return STATUS_INVALID_PARAMETER;
    size_t n = 0;
    while (stream[n])
        n++;
    char *text = malloc(n + 1);
    if (!text)
        return STATUS_OUT_OF_MEMORY;
    for (size_t i = 0; i <= n; i++)
        text[i] = stream[i] < 0x80 ? (char)stream[i] : '\x7f';
    settings_t s = b->settings;
    int ok = 1;
    for (char *line = strtok(text, "\r\n"); ok && line; line = strtok(NULL, "\r\n")) {
        char *equals = strchr(line, '=');
        if (!equals) {
            ok = 0;
            break;
        }
        *equals = '\0';
        ok = parse_setting(&s, line, equals + 1);
    }
    free(text);
    if (!ok)
        return fail(b, STATUS_STREAM_PARSE_ERROR, "the settings text could not be parsed");
    b->settings = s;
    return STATUS_OK;
}

/* ---- analysis ---- */

static const struct {
    int64_t bit;
    zbar_symbol_type_t symbol;
} symbologies[] = {
    {2, ZBAR_I25},           {256, ZBAR_CODE39},       {512, ZBAR_CODABAR},
    {1024, ZBAR_CODE93},     {2048, ZBAR_CODE128},     {4096, ZBAR_EAN13},
    {8192, ZBAR_EAN8},       {16384, ZBAR_UPCA},       {32768, ZBAR_UPCE},
    {65536, ZBAR_EAN5},      {131072, ZBAR_EAN2},      {262144, ZBAR_CODE128},
    {2097152, ZBAR_PDF417},  {33554432, ZBAR_QRCODE},  {1073741824, ZBAR_DATABAR},
    {1073741824, ZBAR_DATABAR_EXP},
};

static int64_t type_bit(const zbar_symbol_t *symbol)
{
    switch (zbar_symbol_get_type(symbol)) {
    case ZBAR_EAN13:
    case ZBAR_ISBN13:
    case ZBAR_ISBN10: return 4096;
    case ZBAR_EAN8: return 8192;
    case ZBAR_UPCA: return 16384;
    case ZBAR_UPCE: return 32768;
    case ZBAR_EAN2: return 131072;
    case ZBAR_EAN5: return 65536;
    case ZBAR_I25: return 2;
    case ZBAR_CODABAR: return 512;
    case ZBAR_CODE39: return 256;
    case ZBAR_CODE93: return 1024;
    case ZBAR_CODE128:
        return (zbar_symbol_get_modifiers(symbol) & (1 << ZBAR_MOD_GS1)) ? 262144 : 2048;
    case ZBAR_DATABAR:
    case ZBAR_DATABAR_EXP: return 1073741824;
    case ZBAR_QRCODE: return 33554432;
    case ZBAR_PDF417: return 2097152;
    default: return 0;
    }
}

static void fill_result(result_t *r, const zbar_symbol_t *symbol, int64_t type, int offsetX, int offsetY)
{
    zbar_symbol_type_t kind = zbar_symbol_get_type(symbol);
    unsigned points = zbar_symbol_get_loc_size(symbol);
    int left = INT_MAX, top = INT_MAX, right = INT_MIN, bottom = INT_MIN;
    for (unsigned i = 0; i < points; i++) {
        int x = zbar_symbol_get_loc_x(symbol, i), y = zbar_symbol_get_loc_y(symbol, i);
        left = x < left ? x : left;
        right = x > right ? x : right;
        top = y < top ? y : top;
        bottom = y > bottom ? y : bottom;
    }
    if (points == 0)
        left = top = right = bottom = 0;
    r->x = left + offsetX;
    r->y = top + offsetY;
    r->width = right - left;
    r->height = bottom - top;
    if (kind == ZBAR_QRCODE && points == 4) {
        for (int i = 0; i < 4; i++) {
            r->pointX[i] = zbar_symbol_get_loc_x(symbol, i) + offsetX;
            r->pointY[i] = zbar_symbol_get_loc_y(symbol, i) + offsetY;
        }
    } else {
        int xs[4] = {r->x, r->x + r->width, r->x + r->width, r->x};
        int ys[4] = {r->y, r->y, r->y + r->height, r->y + r->height};
        memcpy(r->pointX, xs, sizeof xs);
        memcpy(r->pointY, ys, sizeof ys);
    }
    int orientation = zbar_symbol_get_orientation(symbol);
    r->skew = orientation < 0 ? 0 : orientation * 90;
    int quality = zbar_symbol_get_quality(symbol);
    r->confidence = quality < 0 ? 0 : quality > 100 ? 100 : quality;
    r->type = type;
    r->name = zbar_get_symbol_name(kind);
    switch (kind) {
    case ZBAR_EAN13: case ZBAR_ISBN13: case ZBAR_ISBN10: case ZBAR_EAN8: case ZBAR_UPCA: case ZBAR_UPCE:
        r->validCheckSum = 1;
        r->checkSumChars = 1;
        break;
    case ZBAR_CODE128: case ZBAR_CODE93: case ZBAR_DATABAR: case ZBAR_DATABAR_EXP: case ZBAR_QRCODE:
        r->validCheckSum = 1;
        break;
    default:
        break;
    }
}

static int compare_results(const void *a, const void *b)
{
    const result_t *ra = a, *rb = b;
    if (ra->y != rb->y)
        return ra->y < rb->y ? -1 : 1;
    return ra->x < rb->x ? -1 : ra->x > rb->x;
}

/* Scans a top-down 8-bit gray image (width x height, no padding) and keeps the results. */
static int analyze_gray(barcode_t *b, unsigned char *gray, int width, int height, int *pCount)
{
    const settings_t *s = &b->settings;
    int offsetX = 0, offsetY = 0;
    if (s->InkColor == INK_WHITE)
        for (size_t i = 0; i < (size_t)width * height; i++)
            gray[i] = 255 - gray[i];
    if (s->AreaWidth != 0 && s->AreaHeight != 0) {
        if (s->AreaX < 0 || s->AreaY < 0 || s->AreaWidth < 0 || s->AreaHeight < 0 ||
            s->AreaX > width - s->AreaWidth || s->AreaY > height - s->AreaHeight)
            return fail(b, STATUS_INVALID_AREA, "the area is not inside the image");
        for (int y = 0; y < s->AreaHeight; y++)
            memmove(gray + (size_t)y * s->AreaWidth, gray + (size_t)(y + s->AreaY) * width + s->AreaX, s->AreaWidth);
        offsetX = s->AreaX;
        offsetY = s->AreaY;
        width = s->AreaWidth;
        height = s->AreaHeight;
    }

    zbar_image_scanner_t *scanner = zbar_image_scanner_create();
    zbar_image_t *image = zbar_image_create();
    if (!scanner || !image) {
        if (scanner)
            zbar_image_scanner_destroy(scanner);
        if (image)
            zbar_image_destroy(image);
        return fail(b, STATUS_OUT_OF_MEMORY, "out of memory");
    }
    zbar_image_scanner_set_config(scanner, ZBAR_NONE, ZBAR_CFG_ENABLE, 0);
    for (size_t i = 0; i < sizeof symbologies / sizeof symbologies[0]; i++)
        if (s->BarcodeTypes == 0 || (s->BarcodeTypes & symbologies[i].bit))
            zbar_image_scanner_set_config(scanner, symbologies[i].symbol, ZBAR_CFG_ENABLE, 1);
    zbar_image_scanner_set_config(scanner, ZBAR_NONE, ZBAR_CFG_Y_DENSITY,
                                  s->Orientation == ORIENTATION_VERTICAL ? 0 : s->TraceDistance);
    zbar_image_scanner_set_config(scanner, ZBAR_NONE, ZBAR_CFG_X_DENSITY,
                                  s->Orientation == ORIENTATION_HORIZONTAL ? 0 : s->TraceDistance);
    zbar_image_set_format(image, zbar_fourcc('Y', '8', '0', '0'));
    zbar_image_set_size(image, width, height);
    zbar_image_set_data(image, gray, (unsigned long)width * height, NULL);
    zbar_scan_image(scanner, image);

    free_results(b);
    int status = STATUS_OK;
    for (const zbar_symbol_t *symbol = zbar_image_first_symbol(image); symbol; symbol = zbar_symbol_next(symbol)) {
        int64_t type = type_bit(symbol);
        if (s->BarcodeTypes != 0 && !(s->BarcodeTypes & type))
            continue;
        result_t *grown = realloc(b->results, (b->count + 1) * sizeof *grown);
        unsigned length = zbar_symbol_get_data_length(symbol);
        char *value = malloc(length + 1);
        if (grown)
            b->results = grown;
        if (!grown || !value) {
            free(value);
            status = fail(b, STATUS_OUT_OF_MEMORY, "out of memory");
            break;
        }
        result_t *r = memset(&b->results[b->count++], 0, sizeof *r);
        memcpy(value, zbar_symbol_get_data(symbol), length);
        value[length] = '\0';
        r->value = value;
        r->length = (int)length;
        fill_result(r, symbol, type, offsetX, offsetY);
    }
    zbar_image_destroy(image);
    zbar_image_scanner_destroy(scanner);
    if (status != STATUS_OK) {
        free_results(b);
        return status;
    }
    qsort(b->results, b->count, sizeof *b->results, compare_results);
    while (b->count > s->MaximumBarcodes)
        free(b->results[--b->count].value);
    *pCount = b->count;
    return STATUS_OK;
}

static int palette_gray(int entry)
{
    /* Both palette layouts the callers send (0xBBGGRRxx and 0xAARRGGBB) hold red and green
       in their middle two bytes. */
    return (((entry >> 16) & 0xFF) + ((entry >> 8) & 0xFF)) / 2;
}

/* Converts rows of 1, 8, 24 or 32 bits a pixel, the first at row0 and each stride bytes after
   the one before, to gray, then analyzes that. */
static int analyze_pixels(barcode_t *b, const unsigned char *row0, ptrdiff_t stride, int width, int height,
                          int bitsPerPixel, const int *palette, int colorsUsed, int color, int *pCount)
{
    if (bitsPerPixel != 1 && bitsPerPixel != 8 && bitsPerPixel != 24 && bitsPerPixel != 32)
        return fail(b, STATUS_INVALID_BITMAP, "expected 1, 8, 24 or 32 bits a pixel");
    if (width <= 0 || height <= 0 || (stride < 0 ? -stride : stride) < ((ptrdiff_t)width * bitsPerPixel + 7) / 8)
        return fail(b, STATUS_INVALID_PARAMETER, "invalid bitmap size");
    if (!palette)
        colorsUsed = 0;
    unsigned char *gray = malloc((size_t)width * height);
    if (!gray)
        return fail(b, STATUS_OUT_OF_MEMORY, "out of memory");
    for (int y = 0; y < height; y++) {
        const unsigned char *row = row0 + y * stride;
        unsigned char *out = gray + (size_t)y * width;
        for (int x = 0; x < width; x++) {
            if (bitsPerPixel >= 24) {
                const unsigned char *p = row + x * (bitsPerPixel / 8);
                out[x] = (unsigned char)((p[2] * 299 + p[1] * 587 + p[0] * 114) / 1000);
                continue;
            }
            int index = bitsPerPixel == 8 ? row[x] : (row[x >> 3] >> (7 - (x & 7))) & 1;
            if (colorsUsed > 0)
                out[x] = index < colorsUsed ? (unsigned char)palette_gray(palette[index]) : 0;
            else if (bitsPerPixel == 8)
                out[x] = (unsigned char)index;
            else
                out[x] = (index ^ (color != 0)) ? 255 : 0;
        }
    }
    int status = analyze_gray(b, gray, width, height, pCount);
    free(gray);
    return status;
}

EXPORT int WorkerAnalyzeBarcodeBitmap(barcode_t *b, int height, int width, int stride, int color, const void *pixels,
                                      int *pCount, int bitsPerPixel, const int *palette, int colorsUsed)
{
    if (!b || !pCount)
        return STATUS_INVALID_PARAMETER;
    *pCount = 0;
    if (!b->evaluation)
        return fail(b, STATUS_UNLICENSED, "no license");
    if (!pixels)
        return fail(b, STATUS_INVALID_PARAMETER, "no pixels");
    return analyze_pixels(b, pixels, stride, width, height, bitsPerPixel, palette, colorsUsed, color, pCount);
}

static int32_t read_int32(const unsigned char *p)
{
    return (int32_t)((uint32_t)p[0] | (uint32_t)p[1] << 8 | (uint32_t)p[2] << 16 | (uint32_t)p[3] << 24);
}

EXPORT int WorkerAnalyzeBarcode(barcode_t *b, const unsigned char *dib, int *pCount)
{
    if (!b || !pCount)
        return STATUS_INVALID_PARAMETER;
    *pCount = 0;
    if (!b->evaluation)
        return fail(b, STATUS_UNLICENSED, "no license");
    if (!dib)
        return fail(b, STATUS_INVALID_PARAMETER, "no DIB");
    /* BITMAPINFOHEADER */
    int32_t size = read_int32(dib), width = read_int32(dib + 4), height = read_int32(dib + 8);
    int bitsPerPixel = dib[14] | dib[15] << 8;
    int32_t compression = read_int32(dib + 16), colorsUsed = read_int32(dib + 32);
    if (size != 40 || compression != 0 || width <= 0 || height == 0 || height == INT32_MIN ||
        (bitsPerPixel != 1 && bitsPerPixel != 8 && bitsPerPixel != 24 && bitsPerPixel != 32) ||
        colorsUsed < 0 || (bitsPerPixel <= 8 && colorsUsed > (1 << bitsPerPixel)))
        return fail(b, STATUS_INVALID_BITMAP, "unsupported DIB header");
    int colors = bitsPerPixel > 8 ? 0 : colorsUsed ? colorsUsed : 1 << bitsPerPixel;
    int palette[256];
    for (int i = 0; i < colors; i++)
        palette[i] = read_int32(dib + 40 + 4 * i);
    const unsigned char *bits = dib + 40 + 4 * (bitsPerPixel > 8 ? colorsUsed : colors);
    ptrdiff_t stride = (((ptrdiff_t)width * bitsPerPixel + 31) / 32) * 4;
    int rows = height < 0 ? -height : height;
    if (height > 0) {
        bits += stride * (rows - 1);
        stride = -stride;
    }
    return analyze_pixels(b, bits, stride, width, rows, bitsPerPixel, palette, colors, 0, pCount);
}

/* ---- results ---- */

#define RESULT(b, index) \
    if (!b) \
        return STATUS_INVALID_PARAMETER; \
    if (index < 0 || index >= b->count) \
        return fail(b, STATUS_INVALID_INDEX, "result index out of range"); \
    const result_t *r = &b->results[index]; \
    (void)r

EXPORT int WorkerGetResultValue(barcode_t *b, int index, const char **value)
{
    RESULT(b, index);
    *value = r->value;
    return STATUS_OK;
}

EXPORT int WorkerGetResultLength(barcode_t *b, int index, int *length)
{
    RESULT(b, index);
    *length = r->length;
    return STATUS_OK;
}

EXPORT int WorkerGetResultData(barcode_t *b, int index, int charIndex, char *value)
{
    RESULT(b, index);
    if (charIndex < 0 || charIndex >= r->length)
        return fail(b, STATUS_INVALID_INDEX, "character index out of range");
    *value = r->value[charIndex];
    return STATUS_OK;
}

EXPORT int WorkerGetResultDataAsByte(barcode_t *b, int index, int charIndex, unsigned char *value)
{
    RESULT(b, index);
    if (charIndex < 0 || charIndex >= r->length)
        return fail(b, STATUS_INVALID_INDEX, "character index out of range");
    *value = (unsigned char)r->value[charIndex];
    return STATUS_OK;
}

EXPORT int WorkerGetResultName(barcode_t *b, int index, const char **name)
{
    RESULT(b, index);
    *name = r->name;
    return STATUS_OK;
}

EXPORT int WorkerGetResultType(barcode_t *b, int index, int64_t *type)
{
    RESULT(b, index);
    *type = r->type;
    return STATUS_OK;
}

EXPORT int WorkerGetResultArea(barcode_t *b, int index, int *x, int *y, int *width, int *height)
{
    RESULT(b, index);
    *x = r->x;
    *y = r->y;
    *width = r->width;
    *height = r->height;
    return STATUS_OK;
}

#define POINT(n) \
    EXPORT int WorkerGetResultPoint##n(barcode_t *b, int index, int *x, int *y) \
    { \
        RESULT(b, index); \
        *x = r->pointX[n - 1]; \
        *y = r->pointY[n - 1]; \
        return STATUS_OK; \
    }
POINT(1)
POINT(2)
POINT(3)
POINT(4)

#define RESULT_INT(name, expression) \
    EXPORT int WorkerGetResult##name(barcode_t *b, int index, int *value) \
    { \
        RESULT(b, index); \
        *value = expression; \
        return STATUS_OK; \
    }
RESULT_INT(Skew, r->skew)
RESULT_INT(Confidence, r->confidence)
RESULT_INT(ValidCheckSum, r->validCheckSum)
RESULT_INT(NumberCheckSumChars, r->checkSumChars)
/* zbar reports no mode transitions and no 2D symbol structure. */
RESULT_INT(ModeTransitionLength, 0)
RESULT_INT(2DRowsDetected, 0)
RESULT_INT(2DColumnsDetected, 0)
RESULT_INT(2DRows, 0)
RESULT_INT(2DColumns, 0)
RESULT_INT(2DErrorCorrectionLevel, 0)

EXPORT int WorkerGetResultModeTransition(barcode_t *b, int index, int transitionIndex, int *position, int *type)
{
    (void)transitionIndex;
    (void)position;
    (void)type;
    RESULT(b, index);
    return fail(b, STATUS_INVALID_INDEX, "mode transition index out of range");
}
