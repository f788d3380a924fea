/* Stand-in for the FLI camera library (libfli.dll): one FLI spectroscopy camera, "flipro0" on USB,
   with a 2048 x 255 sensor, for FliNativeMethods (ManagedLibFLI) and FLICamera's own DllImports. */

#include <errno.h>
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>

#define DOMAIN_USB 0x0002
#define DEVICE_CAMERA 0x0100
#define INTERFACE_MASK 0x00ff
#define DEVICE_MASK 0xff00

#define CAMERA_FILE "flipro0"
#define CAMERA_MODEL "FLI spectroscopy camera 2048x255"
#define LIB_VERSION "FLI library stand-in, version 1.0"

#define SENSOR_WIDTH 2048
#define SENSOR_HEIGHT 255
#define MAX_HANDLES 64

#define BIAS_COUNTS 600.0       /* offset added once per read */
#define READ_NOISE 6.0          /* counts rms */
#define DARK_RATE 0.002         /* counts per pixel per ms */
#define AMBIENT_C 25.0          /* sensor temperature with the cooler off */
#define MAX_COOLING_C 50.0      /* deepest cooling below ambient */
#define COOLING_TAU_S 30.0      /* time constant of the cooler */

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int open_handles[MAX_HANDLES]; /* handle h is open when open_handles[h - 1] is set */
static int list_valid;                /* a list was created and holds the camera */
static int list_next;                 /* next list index to return */
static int locked_by;                 /* handle holding the lock, 0 when unlocked */

static int exposure_ms;
static int frame_type;                /* 0 normal, 1 dark */
static int hbin = 1;
static int vbin = 1;
static int area_ul_x = 0, area_ul_y = 0, area_lr_x = SENSOR_WIDTH, area_lr_y = SENSOR_HEIGHT;
static int exposing;                  /* an exposure was started and not cancelled */
static double exposure_start;         /* seconds, monotonic */
static int exposure_length_ms;       /* exposure time in effect when the exposure began */
static int video_mode;                /* FLIStartVideoMode was called and not stopped since */

static double temp_target = AMBIENT_C;
static double temp_from = AMBIENT_C;  /* temperature when the target was last set */
static double temp_since;             /* time the target was last set */

static uint64_t rng_state;

static double now_seconds(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec * 1e-9;
}

static double uniform(void)
{
    if (rng_state == 0)
    {
        struct timespec ts;
        clock_gettime(CLOCK_REALTIME, &ts);
        rng_state = ((uint64_t)ts.tv_sec << 32) ^ (uint64_t)ts.tv_nsec ^ 0x9e3779b97f4a7c15ULL;
    }
    rng_state ^= rng_state << 13;
    rng_state ^= rng_state >> 7;
    rng_state ^= rng_state << 17;
    return ((rng_state >> 11) + 0.5) / 9007199254740992.0;
}

static double gaussian(void)
{
    return sqrt(-2.0 * log(uniform())) * cos(2.0 * M_PI * uniform());
}

/* Light reaching one sensor column, in counts per row per ms: a broad background with
   several emission lines on top. */
static double light_at(double column)
{
    static const double centre[] = { 212.0, 547.0, 803.0, 1096.0, 1318.0, 1644.0, 1877.0 };
    static const double height[] = { 0.45, 0.98, 0.30, 0.72, 0.55, 0.20, 0.62 };
    static const double width[] = { 4.0, 3.2, 6.0, 3.6, 5.0, 8.0, 4.4 };
    double x = column / SENSOR_WIDTH;
    double value = 0.04 + 0.06 * exp(-(x - 0.45) * (x - 0.45) / 0.08);
    size_t i;

    for (i = 0; i < sizeof(centre) / sizeof(centre[0]); i++)
    {
        double d = (column - centre[i]) / width[i];
        value += height[i] * exp(-0.5 * d * d);
    }
    return value;
}

static double sensor_temperature(void)
{
    double t = now_seconds() - temp_since;
    return temp_target + (temp_from - temp_target) * exp(-t / COOLING_TAU_S);
}

static int valid(int dev)
{
    return dev >= 1 && dev <= MAX_HANDLES && open_handles[dev - 1];
}

static void copy_text(char *dest, int len, const char *text)
{
    if (dest == NULL || len <= 0)
    {
        return;
    }
    strncpy(dest, text, (size_t)len - 1);
    dest[len - 1] = '\0';
}

static int matches_domain(int domain)
{
    int iface = domain & INTERFACE_MASK;
    int type = domain & DEVICE_MASK;
    return (iface == 0 || iface == DOMAIN_USB) && (type == 0 || type == DEVICE_CAMERA);
}

int FLIOpen(int *dev, const char *name, int domain)
{
    int h;

    if (dev == NULL || name == NULL)
    {
        return -EINVAL;
    }
    if (strcmp(name, CAMERA_FILE) != 0 || (domain & INTERFACE_MASK) != DOMAIN_USB
        || (domain & DEVICE_MASK) != DEVICE_CAMERA)
    {
        return -ENODEV;
    }
    pthread_mutex_lock(&lock);
    for (h = 1; h <= MAX_HANDLES; h++)
    {
        if (!open_handles[h - 1])
        {
            open_handles[h - 1] = 1;
            *dev = h;
            pthread_mutex_unlock(&lock);
            return 0;
        }
    }
    pthread_mutex_unlock(&lock);
    return -EMFILE;
}

int FLIClose(int dev)
{
    pthread_mutex_lock(&lock);
    if (!valid(dev))
    {
        pthread_mutex_unlock(&lock);
        return -EBADF;
    }
    open_handles[dev - 1] = 0;
    if (locked_by == dev)
    {
        locked_by = 0;
    }
    pthread_mutex_unlock(&lock);
    return 0;
}

int FLICreateList(int domain)
{
    pthread_mutex_lock(&lock);
    list_valid = matches_domain(domain);
    list_next = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

int FLIDeleteList(void)
{
    pthread_mutex_lock(&lock);
    list_valid = 0;
    list_next = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

static int list_entry(int *domain, char *filename, int fnlen, char *name, int namelen)
{
    if (!list_valid || list_next > 0)
    {
        return -ENODEV;
    }
    list_next++;
    if (domain != NULL)
    {
        *domain = DOMAIN_USB | DEVICE_CAMERA;
    }
    copy_text(filename, fnlen, CAMERA_FILE);
    copy_text(name, namelen, CAMERA_MODEL);
    return 0;
}

int FLIListFirst(int *domain, char *filename, int fnlen, char *name, int namelen)
{
    int result;

    pthread_mutex_lock(&lock);
    list_next = 0;
    result = list_entry(domain, filename, fnlen, name, namelen);
    pthread_mutex_unlock(&lock);
    return result;
}

int FLIListNext(int *domain, char *filename, int fnlen, char *name, int namelen)
{
    int result;

    pthread_mutex_lock(&lock);
    result = list_entry(domain, filename, fnlen, name, namelen);
    pthread_mutex_unlock(&lock);
    return result;
}

int FLIGetLibVersion(char *ver, int len)
{
    if (ver == NULL || len <= 0)
    {
        return -EINVAL;
    }
    copy_text(ver, len, LIB_VERSION);
    return 0;
}

int FLIGetModel(int dev, char *model, int len)
{
    pthread_mutex_lock(&lock);
    if (!valid(dev))
    {
        pthread_mutex_unlock(&lock);
        return -EBADF;
    }
    pthread_mutex_unlock(&lock);
    if (model == NULL || len <= 0)
    {
        return -EINVAL;
    }
    copy_text(model, len, CAMERA_MODEL);
    return 0;
}

int FLILockDevice(int dev)
{
    int result = 0;

    pthread_mutex_lock(&lock);
    if (!valid(dev))
    {
        result = -EBADF;
    }
    else if (locked_by != 0 && locked_by != dev)
    {
        result = -EBUSY;
    }
    else
    {
        locked_by = dev;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

int FLIUnlockDevice(int dev)
{
    int result = 0;

    pthread_mutex_lock(&lock);
    if (!valid(dev))
    {
        result = -EBADF;
    }
    else if (locked_by != 0 && locked_by != dev)
    {
        result = -EPERM;
    }
    else
    {
        locked_by = 0;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

/* Sets one camera setting after checking the handle and the value's range. */
static int set_value(int dev, int value, int min, int max, int *target)
{
    int result = 0;

    pthread_mutex_lock(&lock);
    if (!valid(dev))
    {
        result = -EBADF;
    }
    else if (value < min || value > max)
    {
        result = -EINVAL;
    }
    else
    {
        *target = value;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

int FLISetExposureTime(int dev, int exptime)
{
    return set_value(dev, exptime, 0, 3600 * 1000, &exposure_ms);
}

int FLISetFrameType(int dev, int frametype)
{
    return set_value(dev, frametype, 0, 1, &frame_type);
}

int FLISetHBin(int dev, int bin)
{
    return set_value(dev, bin, 1, 16, &hbin);
}

int FLISetVBin(int dev, int bin)
{
    return set_value(dev, bin, 1, 255, &vbin);
}

int FLISetImageArea(int dev, int ul_x, int ul_y, int lr_x, int lr_y)
{
    int result = 0;

    pthread_mutex_lock(&lock);
    if (!valid(dev))
    {
        result = -EBADF;
    }
    else if (ul_x < 0 || ul_y < 0 || lr_x <= ul_x || lr_y <= ul_y
             || lr_x > SENSOR_WIDTH || lr_y > SENSOR_HEIGHT)
    {
        result = -EINVAL;
    }
    else
    {
        area_ul_x = ul_x;
        area_ul_y = ul_y;
        area_lr_x = lr_x;
        area_lr_y = lr_y;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

int FLIExposeFrame(int dev)
{
    pthread_mutex_lock(&lock);
    if (!valid(dev))
    {
        pthread_mutex_unlock(&lock);
        return -EBADF;
    }
    exposing = 1;
    exposure_start = now_seconds();
    exposure_length_ms = exposure_ms;
    pthread_mutex_unlock(&lock);
    return 0;
}

int FLICancelExposure(int dev)
{
    pthread_mutex_lock(&lock);
    if (!valid(dev))
    {
        pthread_mutex_unlock(&lock);
        return -EBADF;
    }
    exposing = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Remaining exposure time in ms; 0 once the frame is ready to be read. */
int FLIGetExposureStatus(int dev, long *timeleft)
{
    long left = 0;

    if (timeleft == NULL)
    {
        return -EINVAL;
    }
    pthread_mutex_lock(&lock);
    if (!valid(dev))
    {
        pthread_mutex_unlock(&lock);
        return -EBADF;
    }
    if (exposing)
    {
        double remaining = exposure_length_ms - (now_seconds() - exposure_start) * 1000.0;
        left = remaining > 0.0 ? (long)ceil(remaining) : 0;
    }
    pthread_mutex_unlock(&lock);
    *timeleft = left;
    return 0;
}

/* Fills width 16-bit pixels (little-endian) of one row read from the sensor after length_ms of
   exposure with the current frame settings. The caller holds the lock. */
static void fill_row(uint16_t *pixels, unsigned int width, double length_ms)
{
    double rows = vbin < area_lr_y - area_ul_y ? vbin : area_lr_y - area_ul_y;
    double light_scale = frame_type == 1 ? 0.0 : 1.0;   /* dark frame: shutter stays closed */
    unsigned int i;

    for (i = 0; i < width; i++)
    {
        double charge = 0.0;
        double counts;
        int b;

        for (b = 0; b < hbin; b++)
        {
            int column = area_ul_x + (int)i * hbin + b;
            if (column < area_lr_x)
            {
                charge += rows * length_ms * (light_scale * light_at(column) + DARK_RATE);
            }
        }
        counts = BIAS_COUNTS + charge + sqrt(charge) * gaussian() + READ_NOISE * gaussian();
        if (counts < 0.0)
        {
            counts = 0.0;
        }
        if (counts > 65535.0)
        {
            counts = 65535.0;
        }
        pixels[i] = (uint16_t)(counts + 0.5);
    }
}

/* Reads one row of width 16-bit pixels of the exposed frame. Waits for the exposure to end
   first; fails if no exposure was started or it is cancelled meanwhile. */
int FLIGrabRow(int dev, void *buff, unsigned int width)
{
    if (buff == NULL)
    {
        return -EINVAL;
    }
    for (;;)
    {
        double remaining;
        struct timespec pause = { 0, 10 * 1000 * 1000 };

        pthread_mutex_lock(&lock);
        if (!valid(dev))
        {
            pthread_mutex_unlock(&lock);
            return -EBADF;
        }
        if (!exposing)
        {
            pthread_mutex_unlock(&lock);
            return -ENODATA;
        }
        remaining = exposure_length_ms - (now_seconds() - exposure_start) * 1000.0;
        if (remaining <= 0.0)
        {
            break;
        }
        pthread_mutex_unlock(&lock);
        if (remaining < 10.0)
        {
            pause.tv_nsec = (long)(remaining * 1e6) + 1;
        }
        nanosleep(&pause, NULL);
    }

    /* Still holding the lock: the frame's settings cannot change while the row is made. */
    fill_row(buff, width, (double)exposure_length_ms);
    pthread_mutex_unlock(&lock);
    return 0;
}

int FLISetTemperature(int dev, double temperature)
{
    pthread_mutex_lock(&lock);
    if (!valid(dev))
    {
        pthread_mutex_unlock(&lock);
        return -EBADF;
    }
    if (temperature > AMBIENT_C)
    {
        temperature = AMBIENT_C;
    }
    if (temperature < AMBIENT_C - MAX_COOLING_C)
    {
        temperature = AMBIENT_C - MAX_COOLING_C;
    }
    temp_from = sensor_temperature();
    temp_since = now_seconds();
    temp_target = temperature;
    pthread_mutex_unlock(&lock);
    return 0;
}

int FLIGetTemperature(int dev, double *temperature)
{
    if (temperature == NULL)
    {
        return -EINVAL;
    }
    pthread_mutex_lock(&lock);
    if (!valid(dev))
    {
        pthread_mutex_unlock(&lock);
        return -EBADF;
    }
    *temperature = sensor_temperature();
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Reads one video frame; video mode must have been started. */
int FLIGrabVideoFrame(int dev, void *buff, unsigned int size)
{
    pthread_mutex_lock(&lock);
    if (!valid(dev))
    {
        pthread_mutex_unlock(&lock);
        return -EBADF;
    }
    if (!video_mode)
    {
        pthread_mutex_unlock(&lock);
        return -ENODATA;
    }
    if (buff == NULL)
    {
        pthread_mutex_unlock(&lock);
        return -EINVAL;
    }
    /* One frame of the video stream: as many pixels as size holds, at the current exposure. */
    fill_row(buff, size / 2, (double)exposure_ms);
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Calls that only need an open handle. */
static int check_handle(int dev)
{
    int ok;

    pthread_mutex_lock(&lock);
    ok = valid(dev);
    pthread_mutex_unlock(&lock);
    return ok ? 0 : -EBADF;
}

int FLISetNFlushes(int dev, int nflushes) { (void)nflushes; return check_handle(dev); }
int FLIFlushRow(int dev, int rows, int repeat) { (void)rows; (void)repeat; return check_handle(dev); }
int FLIWriteIOPort(int dev, int ioportset) { (void)ioportset; return check_handle(dev); }
int FLIConfigureIOPort(int dev, int ioportset) { (void)ioportset; return check_handle(dev); }
int FLIControlShutter(int dev, int shutter) { (void)shutter; return check_handle(dev); }
int FLIControlBackgroundFlush(int dev, int bgflush) { (void)bgflush; return check_handle(dev); }
int FLISetDAC(int dev, unsigned int dacset) { (void)dacset; return check_handle(dev); }
int FLISetFilterPos(int dev, int filter) { (void)filter; return check_handle(dev); }
int FLIStepMotor(int dev, int steps) { (void)steps; return check_handle(dev); }
int FLIStepMotorAsync(int dev, int steps) { (void)steps; return check_handle(dev); }
int FLIHomeFocuser(int dev) { return check_handle(dev); }
int FLIHomeDevice(int dev) { return check_handle(dev); }
int FLISetCameraMode(int dev, int mode_index) { (void)mode_index; return check_handle(dev); }
int FLISetTDI(int dev, int tdi_rate, int flags) { (void)tdi_rate; (void)flags; return check_handle(dev); }
int FLIStartVideoMode(int dev) { return set_value(dev, 1, 0, 1, &video_mode); }
int FLIStopVideoMode(int dev) { return set_value(dev, 0, 0, 1, &video_mode); }
