/* Stand-in for the Mity camera library clcamiface3.dll (the entry points Mity.cs declares and the
   program calls). It simulates one cooled 2048 x 256 CCD spectrometer camera on a high-speed USB link. */
#include <math.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <string.h>
#include <time.h>

#define NUM_PIXELS 2048
#define NUM_ROWS 256
#define NUM_GAINS 2
#define BIN_CODES 127
#define NUM_BIN_TABLES 16
#define LIBRARY_VERSION 302
#define CAMERA_SERIAL 4021
#define VENDOR_ID 0x5A17
#define PRODUCT_ID 0x0C03
#define AMBIENT_C 22.0
#define COOLING_LIMIT_C 40.0   /* the cooler holds at most this far below ambient */
#define COOLING_TAU_S 20.0

#define CL_OK 0
#define CL_ERR_HANDLE -1
#define CL_ERR_ARGUMENT -2
#define CL_ERR_TIMEOUT -3
#define CL_ERR_ABORTED -4

/* The record CLLocateHSUSBCameras fills: 64 description bytes at 12, serial at 76, flag at 78, 84 bytes. */
typedef struct __attribute__((packed, aligned(4)))
{
    int32_t mnDeviceIndex;
    int32_t mnVendorID;
    int32_t mnProductID;
    char maDescription[64];
    uint16_t mnSerialNo;
    int32_t mbAvailable;
} tsUSBData;

_Static_assert(offsetof(tsUSBData, maDescription) == 12, "description offset");
_Static_assert(offsetof(tsUSBData, mnSerialNo) == 76, "serial offset");
_Static_assert(offsetof(tsUSBData, mbAvailable) == 78, "flag offset");
_Static_assert(sizeof(tsUSBData) == 84, "record size");

typedef struct
{
    int open;
    int64_t exposureMs;
    int gain;
    uint16_t offset;
    int cooling;
    double targetC;
    double ccdC;
    double lastUpdate;        /* seconds, monotonic clock */
    double readEnd;           /* when the exposure of the pending read ends */
    int readPending;
    int aborted;
    uint8_t binCodes[NUM_BIN_TABLES][BIN_CODES];
    uint64_t rng;
} camera_t;

static const double gains[NUM_GAINS] = { 1.0, 3.0 };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed;
static pthread_once_t once = PTHREAD_ONCE_INIT;
static camera_t cam;

static double now_s(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec * 1e-9;
}

static void init(void)
{
    pthread_condattr_t attr;
    pthread_condattr_init(&attr);
    pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
    pthread_cond_init(&changed, &attr);
    pthread_condattr_destroy(&attr);
    cam.exposureMs = 100;
    cam.offset = 400;
    cam.targetC = 0.0;
    cam.ccdC = AMBIENT_C;
    cam.lastUpdate = now_s();
    cam.rng = 0x9E3779B97F4A7C15ULL ^ (uint64_t)(cam.lastUpdate * 1e9);
}

/* Locks the camera state and advances the CCD temperature to the present. */
static void enter(void)
{
    pthread_once(&once, init);
    pthread_mutex_lock(&lock);
    double t = now_s();
    double goal = AMBIENT_C;
    if (cam.cooling)
        goal = cam.targetC > AMBIENT_C - COOLING_LIMIT_C ? cam.targetC : AMBIENT_C - COOLING_LIMIT_C;
    cam.ccdC += (goal - cam.ccdC) * (1.0 - exp(-(t - cam.lastUpdate) / COOLING_TAU_S));
    cam.lastUpdate = t;
}

static int leave(int result)
{
    pthread_mutex_unlock(&lock);
    return result;
}

static int valid(int32_t handle)
{
    return handle == 0 && cam.open;
}

static double uniform(void)
{
    cam.rng ^= cam.rng << 13;
    cam.rng ^= cam.rng >> 7;
    cam.rng ^= cam.rng << 17;
    return ((cam.rng >> 11) + 0.5) / 9007199254740992.0;
}

static double gaussian(void)
{
    return sqrt(-2.0 * log(uniform())) * cos(6.283185307179586 * uniform());
}

/* Photo-electron rate at a column in counts per millisecond at gain 1: lines over a broad continuum. */
static double light(int column)
{
    static const double centre[] = { 236.0, 571.0, 884.0, 1203.0, 1466.0, 1790.0 };
    static const double height[] = { 95.0, 240.0, 60.0, 180.0, 120.0, 45.0 };
    static const double width[] = { 3.0, 4.5, 2.5, 6.0, 3.5, 8.0 };
    double x = (column - 1000.0) / 750.0;
    double rate = 6.0 * exp(-x * x) + 1.5;
    for (size_t i = 0; i < sizeof(centre) / sizeof(centre[0]); i++)
    {
        double d = (column - centre[i]) / width[i];
        rate += height[i] * exp(-0.5 * d * d);
    }
    return rate;
}

/* Counts of one readout: offset, signal and dark charge scaled by exposure and gain, noise, clipped. */
static double sample(double rate, double exposureMs, double gain, double darkPerMs)
{
    double signal = (rate + darkPerMs) * exposureMs * gain;
    double counts = cam.offset + signal + gaussian() * sqrt(16.0 + signal * gain);
    if (counts < 0.0) return 0.0;
    if (counts > 65535.0) return 65535.0;
    return floor(counts + 0.5);
}

/* Dark charge in counts per millisecond per column at the present CCD temperature. */
static double dark(void)
{
    return 0.02 * pow(2.0, (cam.ccdC - 20.0) / 6.0);
}

static void start_read(void)
{
    cam.readEnd = now_s() + cam.exposureMs / 1000.0;
    cam.readPending = 1;
    cam.aborted = 0;
}

int CLGetDllVersion(void)
{
    return LIBRARY_VERSION;
}

int CLLocateHSUSBCameras(tsUSBData *apData, int anNumBuffers)
{
    enter();
    if (apData != NULL && anNumBuffers > 0)
    {
        memset(&apData[0], 0, sizeof(tsUSBData));
        apData[0].mnDeviceIndex = 0;
        apData[0].mnVendorID = VENDOR_ID;
        apData[0].mnProductID = PRODUCT_ID;
        strncpy(apData[0].maDescription, "Mity CCD 2048x256 HS USB", sizeof(apData[0].maDescription) - 1);
        apData[0].mnSerialNo = CAMERA_SERIAL;
        apData[0].mbAvailable = 1;
    }
    return leave(1);
}

int CLOpenHSUSBCamera(int32_t deviceIndex)
{
    enter();
    if (deviceIndex != 0)
        return leave(CL_ERR_HANDLE);
    cam.open = 1;
    return leave(0);
}

int CLCloseCamera(int32_t cameraHandle)
{
    enter();
    if (!valid(cameraHandle))
        return leave(CL_ERR_HANDLE);
    cam.open = 0;
    if (cam.readPending)
    {
        cam.readPending = 0;
        cam.aborted = 1;
        pthread_cond_broadcast(&changed);
    }
    return leave(CL_OK);
}

int CLSetExposure(int32_t cameraHandle, int64_t milliseconds)
{
    enter();
    if (!valid(cameraHandle))
        return leave(CL_ERR_HANDLE);
    if (milliseconds < 0)
        return leave(CL_ERR_ARGUMENT);
    cam.exposureMs = milliseconds;
    return leave(CL_OK);
}

int CLClearCCD(int32_t cameraHandle, int32_t NTimes, int32_t binning)
{
    (void)binning;
    enter();
    if (!valid(cameraHandle))
        return leave(CL_ERR_HANDLE);
    if (NTimes < 0)
        return leave(CL_ERR_ARGUMENT);
    return leave(CL_OK);
}

/* Starts an exposure and fills the whole CCD (NUM_ROWS rows of NUM_PIXELS columns, row after row);
   the slit image lies across the middle rows. CLWaitCompletion returns once the exposure is over. */
int CLReadCCDArea(int32_t cameraHandle, uint16_t *lpData, uint16_t numImages, uint16_t numClears)
{
    (void)numImages;
    (void)numClears;
    enter();
    if (!valid(cameraHandle))
        return leave(CL_ERR_HANDLE);
    if (lpData == NULL)
        return leave(CL_ERR_ARGUMENT);
    start_read();
    double exposure = (double)cam.exposureMs, gain = gains[cam.gain], darkRate = dark();
    double profile[NUM_ROWS];
    for (int r = 0; r < NUM_ROWS; r++)
    {
        double d = (r - NUM_ROWS / 2.0) / 30.0;
        profile[r] = exp(-0.5 * d * d) / (30.0 * 2.5066282746310002);
    }
    for (int c = 0; c < NUM_PIXELS; c++)
    {
        double rate = light(c);
        for (int r = 0; r < NUM_ROWS; r++)
            lpData[(size_t)r * NUM_PIXELS + c] = (uint16_t)sample(rate * profile[r], exposure, gain, darkRate / NUM_ROWS);
    }
    return leave(CL_OK);
}

/* Starts an exposure and fills the vertically binned spectrum: MaxPixel values, all NUM_PIXELS when 0. */
int32_t CLReadCCDBinned(int32_t cameraHandle, int32_t *data, uint16_t MaxPixel, int32_t numImages, int32_t NumClears)
{
    (void)numImages;
    (void)NumClears;
    enter();
    if (!valid(cameraHandle))
        return leave(CL_ERR_HANDLE);
    if (data == NULL)
        return leave(CL_ERR_ARGUMENT);
    start_read();
    int count = (MaxPixel == 0 || MaxPixel > NUM_PIXELS) ? NUM_PIXELS : MaxPixel;
    double exposure = (double)cam.exposureMs, gain = gains[cam.gain], darkRate = dark();
    for (int c = 0; c < count; c++)
        data[c] = (int32_t)sample(light(c), exposure, gain, darkRate);
    return leave(CL_OK);
}

/* Blocks until the pending exposure is over; an abort or close ends the wait with an error. */
int CLWaitCompletion(int32_t cameraHandle, int32_t timeoutTime_Ms)
{
    enter();
    if (!valid(cameraHandle))
        return leave(CL_ERR_HANDLE);
    double deadline = now_s() + (timeoutTime_Ms > 0 ? timeoutTime_Ms : 0) / 1000.0;
    while (cam.readPending && !cam.aborted)
    {
        double t = now_s();
        double until = cam.readEnd < deadline ? cam.readEnd : deadline;
        if (t >= cam.readEnd)
        {
            cam.readPending = 0;
            return leave(CL_OK);
        }
        if (t >= deadline)
            return leave(CL_ERR_TIMEOUT);
        struct timespec ts;
        ts.tv_sec = (time_t)until;
        ts.tv_nsec = (long)((until - (double)ts.tv_sec) * 1e9);
        pthread_cond_timedwait(&changed, &lock, &ts);
    }
    if (cam.aborted)
    {
        cam.aborted = 0;
        return leave(CL_ERR_ABORTED);
    }
    return leave(CL_OK);
}

/* 1 when no exposure is in progress, 0 while one is. */
int32_t CLisCameraReady(int32_t cameraHandle)
{
    enter();
    if (!valid(cameraHandle))
        return leave(CL_ERR_HANDLE);
    return leave(!(cam.readPending && now_s() < cam.readEnd));
}

int32_t CLAbortRead(int32_t cameraHandle)
{
    enter();
    if (!valid(cameraHandle))
        return leave(CL_ERR_HANDLE);
    if (cam.readPending)
    {
        cam.readPending = 0;
        cam.aborted = 1;
        pthread_cond_broadcast(&changed);
    }
    return leave(CL_OK);
}

/* Cooling and its target stay in effect after the camera is closed. */
int32_t CLSetCooling(int32_t cameraHandle, int32_t coolingEnabled)
{
    enter();
    if (!valid(cameraHandle))
        return leave(CL_ERR_HANDLE);
    cam.cooling = coolingEnabled != 0;
    return leave(CL_OK);
}

int32_t CLSetCCDTargetTemp(int32_t cameraHandle, float anSetPointDegC)
{
    enter();
    if (!valid(cameraHandle))
        return leave(CL_ERR_HANDLE);
    cam.targetC = anSetPointDegC;
    return leave(CL_OK);
}

/* Temperatures are written to temp[0] in tenths of a degree Celsius. */
int32_t CLGetCCDTemp(int32_t cameraHandle, int16_t *temp)
{
    enter();
    if (!valid(cameraHandle))
        return leave(CL_ERR_HANDLE);
    if (temp == NULL)
        return leave(CL_ERR_ARGUMENT);
    temp[0] = (int16_t)lround(cam.ccdC * 10.0);
    return leave(CL_OK);
}

/* The board warms with the heat the cooler pumps out of the CCD. */
int32_t CLGetBoardTemp(int32_t cameraHandle, int16_t *temp)
{
    enter();
    if (!valid(cameraHandle))
        return leave(CL_ERR_HANDLE);
    if (temp == NULL)
        return leave(CL_ERR_ARGUMENT);
    temp[0] = (int16_t)lround((AMBIENT_C + 6.0 + 0.15 * (AMBIENT_C - cam.ccdC)) * 10.0);
    return leave(CL_OK);
}

/* Sets the level, in counts, that a dark pixel reads at. */
int32_t CLSetCCDOffset(int32_t cameraHandle, uint16_t target, int32_t ApplyZeroMean)
{
    enter();
    if (!valid(cameraHandle))
        return leave(CL_ERR_HANDLE);
    (void)ApplyZeroMean;
    cam.offset = target;
    return leave(CL_OK);
}

/* Stores one table of BIN_CODES row codes under binNumber. */
int32_t CLSetBinParam(int32_t cameraHandle, const uint8_t *binCodes, int32_t binNumber)
{
    enter();
    if (!valid(cameraHandle))
        return leave(CL_ERR_HANDLE);
    if (binCodes == NULL || binNumber < 0 || binNumber >= NUM_BIN_TABLES)
        return leave(CL_ERR_ARGUMENT);
    memcpy(cam.binCodes[binNumber], binCodes, BIN_CODES);
    return leave(CL_OK);
}

/* Setting is an index into the gain table: 0 is 1x, 1 is 3x. */
int32_t CLSetGain(int32_t cameraHandle, int32_t Setting)
{
    enter();
    if (!valid(cameraHandle))
        return leave(CL_ERR_HANDLE);
    if (Setting < 0 || Setting >= NUM_GAINS)
        return leave(CL_ERR_ARGUMENT);
    cam.gain = Setting;
    return leave(CL_OK);
}
