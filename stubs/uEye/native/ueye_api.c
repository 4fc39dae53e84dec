/*
 * Stand-in for the uEye camera SDK's driver library (ueye_api / ueye_api_64, not on any
 * registry): one camera that is found, takes the settings and commands sent to it, and returns
 * blank frames of the size asked. Built into libueye_api_64.so and libueye_api.so, the names
 * under which Mono finds the driver that the scanner part's bindings import.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define IS_SUCCESS 0
#define IS_NO_SUCCESS -1
#define IS_INVALID_CAMERA_HANDLE 1
#define IS_GET_VALUE 0x8000

#define CAMERA_HANDLE 1
#define CAMERA_DEVICE_ID 1
#define CAMERA_SERIAL "4102000001"
#define SENSOR_WIDTH 2048
#define SENSOR_HEIGHT 1536
#define MAX_BUFFERS 64

typedef struct { int32_t x, y, width, height; } rect_t;

#pragma pack(push, 1)
typedef struct {
    uint16_t sensor_id;
    char sensor_name[32];
    char color_mode;
    uint32_t max_width;
    uint32_t max_height;
    int32_t master_gain, r_gain, g_gain, b_gain, glob_shutter;
    char reserved[16];
} sensor_info_t;
#pragma pack(pop)

typedef struct {
    uint32_t camera_id, device_id, sensor_id, in_use;
    char serial[16];
    char model[16];
    uint32_t status;
    uint32_t reserved[15];
} camera_info_t;

typedef struct { int id; char *memory; int width, height, bits; int allocated; } buffer_t;

static int open_handle;
static buffer_t buffers[MAX_BUFFERS];
static int next_id = 1;
static char *active_memory;
static int sequence[MAX_BUFFERS], sequence_length, last_sequence;
static rect_t aoi = { 0, 0, SENSOR_WIDTH, SENSOR_HEIGHT };
static uint32_t pixel_clock = 30, edge_enhancement;
static double exposure = 10.0, frame_rate = 25.0;
static int master_gain, red_gain, green_gain, blue_gain, gain_factor = 100;
static int color_mode = 1, display_mode = 1, binning, subsampling, trigger_mode, flash_mode, io, io_mask;
static int brightness, contrast, gamma_value = 100, saturation_u = 100, saturation_v = 100;
static unsigned char eeprom[0x10000];
static unsigned char gpio[256];

static int valid(int hCam) { return open_handle != 0 && hCam == open_handle; }

/* Set commands store the value; a command of 0x8000 or more asks for the value kept. */
static int setting(int hCam, int *kept, int value)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    if (value >= IS_GET_VALUE) return *kept;
    *kept = value;
    return IS_SUCCESS;
}

static buffer_t *find_buffer(int id)
{
    for (int i = 0; i < MAX_BUFFERS; i++)
        if (buffers[i].id == id && buffers[i].memory) return &buffers[i];
    return NULL;
}

static size_t buffer_size(const buffer_t *b) { return (size_t)b->width * b->height * ((b->bits + 7) / 8); }

int is_InitCamera(int32_t *phCam, void *hwnd)
{
    (void)hwnd;
    int requested = *phCam & ~0x8000;
    if (requested != 0 && requested != CAMERA_DEVICE_ID && requested != CAMERA_HANDLE) return IS_NO_SUCCESS;
    open_handle = CAMERA_HANDLE;
    *phCam = open_handle;
    return IS_SUCCESS;
}

int is_ExitCamera(int32_t hCam)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    for (int i = 0; i < MAX_BUFFERS; i++)
        if (buffers[i].memory && buffers[i].allocated) { free(buffers[i].memory); memset(&buffers[i], 0, sizeof(buffer_t)); }
    active_memory = NULL;
    sequence_length = 0;
    open_handle = 0;
    return IS_SUCCESS;
}

int is_GetCameraList(unsigned char *pucl)
{
    uint32_t room;
    memcpy(&room, pucl, sizeof room);
    uint32_t count = 1;
    memcpy(pucl, &count, sizeof count);
    if (room >= 1) {
        camera_info_t info;
        memset(&info, 0, sizeof info);
        info.camera_id = 1;
        info.device_id = CAMERA_DEVICE_ID;
        info.in_use = open_handle != 0;
        strcpy(info.serial, CAMERA_SERIAL);
        strcpy(info.model, "UI148xLE-C");
        memcpy(pucl + sizeof count, &info, sizeof info);
    }
    return IS_SUCCESS;
}

int is_GetSensorInfo(int hCam, sensor_info_t *info)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    memset(info, 0, sizeof *info);
    info->sensor_id = 0x0C;
    strcpy(info->sensor_name, "UI148xLE-C");
    info->color_mode = 2;
    info->max_width = SENSOR_WIDTH;
    info->max_height = SENSOR_HEIGHT;
    info->master_gain = info->r_gain = info->g_gain = info->b_gain = 1;
    return IS_SUCCESS;
}

int is_AllocImageMem(int hCam, int width, int height, int bits, char **ppcImg, int *pid)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    for (int i = 0; i < MAX_BUFFERS; i++) {
        if (buffers[i].memory) continue;
        buffers[i] = (buffer_t){ next_id++, NULL, width, height, bits, 1 };
        buffers[i].memory = calloc(1, buffer_size(&buffers[i]));
        if (!buffers[i].memory) return IS_NO_SUCCESS;
        *ppcImg = buffers[i].memory;
        *pid = buffers[i].id;
        return IS_SUCCESS;
    }
    return IS_NO_SUCCESS;
}

int is_SetAllocatedImageMem(int32_t hCam, int32_t width, int32_t height, int32_t bpp, char *pImgMem, int32_t *id)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    for (int i = 0; i < MAX_BUFFERS; i++) {
        if (buffers[i].memory) continue;
        buffers[i] = (buffer_t){ next_id++, pImgMem, width, height, bpp, 0 };
        *id = buffers[i].id;
        return IS_SUCCESS;
    }
    return IS_NO_SUCCESS;
}

int is_FreeImageMem(int hCam, char *pImgMem, int id)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    buffer_t *b = find_buffer(id);
    if (!b || b->memory != pImgMem) return IS_NO_SUCCESS;
    if (active_memory == b->memory) active_memory = NULL;
    if (b->allocated) free(b->memory);
    memset(b, 0, sizeof *b);
    return IS_SUCCESS;
}

int is_SetImageMem(int hCam, char *pcImg, int id)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    buffer_t *b = find_buffer(id);
    if (!b || b->memory != pcImg) return IS_NO_SUCCESS;
    active_memory = pcImg;
    return IS_SUCCESS;
}

/* A frame is blank: the buffer it lands in is cleared to black. */
static int capture_frame(void)
{
    for (int i = 0; i < MAX_BUFFERS; i++) {
        if (buffers[i].memory && buffers[i].memory == active_memory) {
            memset(buffers[i].memory, 0, buffer_size(&buffers[i]));
            return IS_SUCCESS;
        }
    }
    if (sequence_length > 0) {
        last_sequence = last_sequence % sequence_length + 1;
        buffer_t *b = find_buffer(sequence[last_sequence - 1]);
        if (b) { memset(b->memory, 0, buffer_size(b)); return IS_SUCCESS; }
    }
    return IS_NO_SUCCESS;
}

int is_FreezeVideo(int32_t hCam, int32_t wait) { (void)wait; if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE; return capture_frame(); }
int is_CaptureVideo(int32_t hCam, int32_t wait) { (void)wait; if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE; return capture_frame(); }
int is_StopLiveVideo(int hCam, int mode) { (void)mode; return valid(hCam) ? IS_SUCCESS : IS_INVALID_CAMERA_HANDLE; }

int is_CopyImageMem(int hCam, char *pcSource, int nID, char *pcDest)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    buffer_t *b = find_buffer(nID);
    if (!b || b->memory != pcSource || !pcDest) return IS_NO_SUCCESS;
    memcpy(pcDest, pcSource, buffer_size(b));
    return IS_SUCCESS;
}

int is_AddToSequence(int hCam, char *pMem, int nId)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    buffer_t *b = find_buffer(nId);
    if (!b || b->memory != pMem || sequence_length == MAX_BUFFERS) return IS_NO_SUCCESS;
    sequence[sequence_length++] = nId;
    return IS_SUCCESS;
}

int is_ClearSequence(int32_t hCam) { if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE; sequence_length = 0; last_sequence = 0; return IS_SUCCESS; }

int is_GetActSeqBuf(int hCam, int *pnNum, char **ppcMem, char **ppcMemLast)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    *pnNum = last_sequence;
    buffer_t *b = last_sequence > 0 ? find_buffer(sequence[last_sequence - 1]) : NULL;
    *ppcMem = b ? b->memory : NULL;
    *ppcMemLast = b ? b->memory : NULL;
    return IS_SUCCESS;
}

int is_LockSeqBuf(int hCam, int nNum, char *pcMem) { (void)nNum; (void)pcMem; return valid(hCam) ? IS_SUCCESS : IS_INVALID_CAMERA_HANDLE; }
int is_UnlockSeqBuf(int hCam, int nNum, char *pcMem) { (void)nNum; (void)pcMem; return valid(hCam) ? IS_SUCCESS : IS_INVALID_CAMERA_HANDLE; }

int is_AOI(int32_t hCam, uint32_t command, rect_t *rect, uint32_t size)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    if (size < sizeof(rect_t)) return IS_NO_SUCCESS;
    if (command == 0x0001) {
        if (rect->x < 0 || rect->y < 0 || rect->width <= 0 || rect->height <= 0
            || rect->x + rect->width > SENSOR_WIDTH || rect->y + rect->height > SENSOR_HEIGHT) return IS_NO_SUCCESS;
        aoi = *rect;
    } else {
        *rect = aoi;
    }
    return IS_SUCCESS;
}

int is_PixelClock(int32_t hCam, uint32_t command, uint32_t *param, uint32_t size)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    switch (command) {
    case 3: if (size < 12) return IS_NO_SUCCESS; param[0] = 5; param[1] = 43; param[2] = 1; return IS_SUCCESS;
    case 4: *param = 30; return IS_SUCCESS;
    case 5: *param = pixel_clock; return IS_SUCCESS;
    case 6: if (*param < 5 || *param > 43) return IS_NO_SUCCESS; pixel_clock = *param; return IS_SUCCESS;
    default: return IS_NO_SUCCESS;
    }
}

int is_Exposure(int32_t hCam, uint32_t command, double *param, uint32_t size)
{
    (void)size;
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    if (command == 12) { exposure = *param; return IS_SUCCESS; }
    *param = exposure;
    return IS_SUCCESS;
}

int is_EdgeEnhancement(int32_t hCam, uint32_t command, uint32_t *param, uint32_t size)
{
    (void)size;
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    if (command == 4) { edge_enhancement = *param; return IS_SUCCESS; }
    *param = edge_enhancement;
    return IS_SUCCESS;
}

int is_SetFrameRate(int32_t hCam, double fps, double *newFps)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    if (fps < IS_GET_VALUE) frame_rate = fps;
    *newFps = frame_rate;
    return IS_SUCCESS;
}

int is_SetHardwareGain(int32_t hCam, int32_t master, int32_t red, int32_t green, int32_t blue)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    switch (master) {
    case 0x8000: return master_gain;
    case 0x8001: return red_gain;
    case 0x8002: return green_gain;
    case 0x8003: return blue_gain;
    }
    master_gain = master;
    if (red >= 0) red_gain = red;
    if (green >= 0) green_gain = green;
    if (blue >= 0) blue_gain = blue;
    return IS_SUCCESS;
}

int is_SetHWGainFactor(int32_t hCam, int mode, int factor)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    switch (mode) {
    case 0x8000: case 0x8001: case 0x8002: case 0x8003: return gain_factor;
    case 0x8004: gain_factor = factor; return gain_factor;
    default: return factor < 100 ? 100 : factor;
    }
}

int is_SetAutoParameter(int32_t hCam, int32_t param, double *pval1, double *pval2)
{
    (void)param; (void)pval1;
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    if (pval2) *pval2 = 0;
    return IS_SUCCESS;
}

int is_SetColorMode(int32_t hCam, int32_t mode) { return setting(hCam, &color_mode, mode); }
int is_SetDisplayMode(int32_t hCam, int32_t mode) { return setting(hCam, &display_mode, mode); }
int is_SetBinning(int hCam, int mode) { return setting(hCam, &binning, mode); }
int is_SetSubSampling(int32_t hCam, int32_t mode) { return setting(hCam, &subsampling, mode); }
int is_SetExternalTrigger(int32_t hCam, int32_t mode) { return setting(hCam, &trigger_mode, mode); }
int is_SetFlashStrobe(int hCam, int mode, int field) { (void)field; return setting(hCam, &flash_mode, mode); }
int is_SetIO(int hCam, int value) { return setting(hCam, &io, value); }
int is_SetIOMask(int hCam, int mask) { return setting(hCam, &io_mask, mask); }
int is_SetBrightness(int32_t hCam, int32_t value) { return setting(hCam, &brightness, value); }
int is_SetContrast(int32_t hCam, int32_t value) { return setting(hCam, &contrast, value); }
int is_SetGamma(int32_t hCam, int32_t value) { return setting(hCam, &gamma_value, value); }

int is_SetSaturation(int32_t hCam, int32_t u, int32_t v)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    if (u >= IS_GET_VALUE) return saturation_u;
    saturation_u = u;
    saturation_v = v;
    return IS_SUCCESS;
}

int is_SetColorConverter(int32_t hCam, int colorMode, int convertMode) { (void)colorMode; (void)convertMode; return valid(hCam) ? IS_SUCCESS : IS_INVALID_CAMERA_HANDLE; }

int is_GetColorConverter(int32_t hCam, int colorMode, int *current, int *defaultMode, int *supported)
{
    (void)colorMode;
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    *current = *defaultMode = 2;
    *supported = 2;
    return IS_SUCCESS;
}

int is_SetColorCorrection(int32_t hCam, int32_t enable, double **factors) { (void)enable; (void)factors; return valid(hCam) ? IS_SUCCESS : IS_INVALID_CAMERA_HANDLE; }
int is_SetBlCompensation(int32_t hCam, int32_t enable, int32_t offset, int32_t reserved) { (void)enable; (void)offset; (void)reserved; return valid(hCam) ? IS_SUCCESS : IS_INVALID_CAMERA_HANDLE; }
int is_HotPixel(int32_t hCam, uint32_t command, void *param, uint32_t size) { (void)command; (void)param; (void)size; return valid(hCam) ? IS_SUCCESS : IS_INVALID_CAMERA_HANDLE; }
int is_EnableMessage(int32_t hCam, int32_t which, void *hWnd) { (void)which; (void)hWnd; return valid(hCam) ? IS_SUCCESS : IS_INVALID_CAMERA_HANDLE; }
int is_DirectRenderer(int32_t hCam, uint32_t mode, unsigned char *param, uint32_t size) { (void)mode; (void)param; (void)size; return valid(hCam) ? IS_SUCCESS : IS_INVALID_CAMERA_HANDLE; }
int is_RenderBitmap(int hCam, int memId, int hWnd, int mode) { (void)memId; (void)hWnd; (void)mode; return valid(hCam) ? IS_SUCCESS : IS_INVALID_CAMERA_HANDLE; }
int is_SetImageSize(int hCam, int x, int y) { (void)x; (void)y; return valid(hCam) ? IS_SUCCESS : IS_INVALID_CAMERA_HANDLE; }
int is_SaveParameters(int32_t hCam, unsigned char *file) { (void)file; return valid(hCam) ? IS_SUCCESS : IS_INVALID_CAMERA_HANDLE; }
int is_SaveImageMemEx(int32_t hCam, const char *file, char *mem, int32_t id, int32_t format, int32_t param) { (void)hCam; (void)file; (void)mem; (void)id; (void)format; (void)param; return IS_NO_SUCCESS; }

/* The camera's memory and GPIO expander over I2C keep what is written and give it back. */
int is_WriteI2C(int32_t hCam, int device, int reg, unsigned char *data, int length)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    unsigned char *target = device == 0x40 ? gpio : eeprom;
    size_t limit = device == 0x40 ? sizeof gpio : sizeof eeprom;
    size_t start = (size_t)(reg & 0xffff);
    if (start + (size_t)length > limit) return IS_NO_SUCCESS;
    memcpy(target + start, data, (size_t)length);
    return IS_SUCCESS;
}

int is_ReadI2C(int32_t hCam, int device, int reg, unsigned char *data, int length)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    unsigned char *source = device == 0x40 ? gpio : eeprom;
    size_t limit = device == 0x40 ? sizeof gpio : sizeof eeprom;
    size_t start = (size_t)(reg & 0xffff);
    if (start + (size_t)length > limit) return IS_NO_SUCCESS;
    memcpy(data, source + start, (size_t)length);
    return IS_SUCCESS;
}

static const char no_error[] = "No error";

int is_GetError(int32_t hCam, int32_t *err, const char **message) { (void)hCam; *err = 0; *message = no_error; return IS_SUCCESS; }

int is_GetCaptureErrorInfo(int32_t hCam, void *info, int32_t size)
{
    if (!valid(hCam)) return IS_INVALID_CAMERA_HANDLE;
    memset(info, 0, (size_t)size);
    return IS_SUCCESS;
}

int is_ResetCaptureErrorInfo(int32_t hCam) { return valid(hCam) ? IS_SUCCESS : IS_INVALID_CAMERA_HANDLE; }

uint32_t is_GetDLLVersion(void) { return (4u << 24) | (0u << 16) | 1u; }
