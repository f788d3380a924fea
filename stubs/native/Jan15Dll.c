/* Stand-in for the TSS FX3 board library Jan15Dll.dll (the entry points TSS_Readout.cs declares and the
   program calls). It simulates one sensor board behind an FX3 USB bridge, integrating frames continuously. */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <time.h>

/* FX3 bridge registers, reached through Fx3SglRegWrite/Fx3SglRegRead (TSS_Readout.writeout's sequence). */
#define FX3_SELECT 0x08           /* 1 while a transfer is being set up, 0 to release */
#define FX3_TARGET 0x10           /* board address to write */
#define FX3_COMMAND 0x14          /* FX3_WRITE_COMMAND arms a write */
#define FX3_DATA 0x24             /* value to write */
#define FX3_STROBE 0x2C           /* writing here carries out the armed write */
#define FX3_WRITE_COMMAND 0x12000000u
#define FX3_REGISTERS 64

/* Board registers, read through OnBnClickedButtonSglRead and written through the FX3 sequence. */
#define BOARD_STATUS 0x60800004u  /* upper 16 bits: board id (non-zero once up); 0x8 frame ready; 0x10 bank */
#define BOARD_CONTROL 0x60800008u /* 1 start, 2 load the integration time, 0 stop */
#define BOARD_INTEGRATION 0x6080000Cu /* integration time in microseconds */
#define BANK0_ADDRESS 0x60740004u
#define BANK1_ADDRESS 0x607C0004u
#define STATUS_READY 0x8u
#define STATUS_BANK1 0x10u
#define BOARD_ID 0x0B150000u
#define BOOT_S 0.15

/* A burst frame is FRAME_WORDS little-endian 32-bit words: HEADER_WORDS of header (frame number,
   integration time in microseconds, pixel count, then zeros) followed by one word per pixel. */
#define HEADER_WORDS 7
#define NUM_PIXELS 2060
#define FRAME_WORDS (HEADER_WORDS + NUM_PIXELS)
#define DEFAULT_INTEGRATION_US 50000u
#define MIN_INTEGRATION_US 1000u
#define ADC_OFFSET 800.0

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static uint32_t fx3[FX3_REGISTERS];
static int writeArmed;
static double powerOn = -1.0;
static uint32_t status, control, integrationRegister = DEFAULT_INTEGRATION_US;
static uint32_t integrationUs = DEFAULT_INTEGRATION_US;
static int running;
static double frameStart;
static uint32_t frameNumber;
static uint32_t banks[2][FRAME_WORDS];
static uint64_t rng = 0x2545F4914F6CDD1DULL;

static double now_s(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec * 1e-9;
}

/* Locks the board; the first call powers it on, and it answers BOOT_S seconds later. */
static void enter(void)
{
    pthread_mutex_lock(&lock);
    if (powerOn < 0.0)
    {
        powerOn = now_s();
        rng ^= (uint64_t)(powerOn * 1e9);
    }
    if (status == 0 && now_s() - powerOn >= BOOT_S)
        status = BOARD_ID;
}

static double uniform(void)
{
    rng ^= rng << 13;
    rng ^= rng >> 7;
    rng ^= rng << 17;
    return ((rng >> 11) + 0.5) / 9007199254740992.0;
}

static double gaussian(void)
{
    return sqrt(-2.0 * log(uniform())) * cos(6.283185307179586 * uniform());
}

/* Signal at a pixel in counts per millisecond of integration: lines over a sloping continuum. */
static double light(int pixel)
{
    static const double centre[] = { 188.0, 455.0, 702.0, 1031.0, 1377.0, 1644.0, 1902.0 };
    static const double height[] = { 140.0, 60.0, 310.0, 95.0, 220.0, 40.0, 120.0 };
    static const double width[] = { 4.0, 7.0, 3.0, 5.0, 3.5, 9.0, 4.5 };
    double x = (pixel - 1150.0) / 900.0;
    double rate = 9.0 * exp(-x * x) + 2.0;
    for (size_t i = 0; i < sizeof(centre) / sizeof(centre[0]); i++)
    {
        double d = (pixel - centre[i]) / width[i];
        rate += height[i] * exp(-0.5 * d * d);
    }
    return rate;
}

static void fill_frame(uint32_t *frame)
{
    double ms = integrationUs / 1000.0;
    memset(frame, 0, HEADER_WORDS * sizeof(uint32_t));
    frame[0] = frameNumber;
    frame[1] = integrationUs;
    frame[2] = NUM_PIXELS;
    for (int p = 0; p < NUM_PIXELS; p++)
    {
        double signal = light(p) * ms;
        double counts = ADC_OFFSET + signal + gaussian() * sqrt(25.0 + signal);
        if (counts < 0.0) counts = 0.0;
        if (counts > 65535.0) counts = 65535.0;
        frame[HEADER_WORDS + p] = (uint32_t)(counts + 0.5);
    }
}

/* Completes the frame whose integration has ended, into the bank after the last one. Frames the
   host was too slow to take are lost, as on the board. */
static void advance(void)
{
    if (!running)
        return;
    double t = now_s(), period = integrationUs / 1e6;
    if (t < frameStart + period)
        return;
    frameStart += floor((t - frameStart) / period) * period;
    int bank = frameNumber & 1;
    fill_frame(banks[bank]);
    frameNumber++;
    status = (status & ~STATUS_BANK1) | STATUS_READY | (bank ? STATUS_BANK1 : 0);
}

static void load_integration(void)
{
    integrationUs = integrationRegister < MIN_INTEGRATION_US ? MIN_INTEGRATION_US : integrationRegister;
    frameStart = now_s();
}

static void board_write(uint32_t address, uint32_t value)
{
    switch (address)
    {
    case BOARD_STATUS:
        /* The upper half takes the value written; a flag stays set only where a 1 is written. */
        if (status != 0)
            status = (value & 0xFFFF0000u) | (status & value & 0xFFFFu);
        break;
    case BOARD_CONTROL:
        control = value;
        if (value == 1)
        {
            load_integration();
            running = 1;
        }
        else if (value == 2)
            load_integration();
        else if (value == 0)
            running = 0;
        break;
    case BOARD_INTEGRATION:
        integrationRegister = value;
        break;
    }
}

static uint32_t board_read(uint32_t address)
{
    switch (address)
    {
    case BOARD_STATUS:
        advance();
        return status;
    case BOARD_CONTROL:
        return control;
    case BOARD_INTEGRATION:
        return integrationRegister;
    }
    return 0;
}

int32_t getNumDevice(void)
{
    return 1;
}

/* Opens the board and returns its device index. */
int32_t GetFx3Device(void)
{
    enter();
    pthread_mutex_unlock(&lock);
    return 0;
}

int32_t Fx3SglRegWrite(uint32_t addr, uint32_t data)
{
    if ((addr & 3) != 0 || addr / 4 >= FX3_REGISTERS)
        return -1;
    enter();
    fx3[addr / 4] = data;
    if (addr == FX3_COMMAND && data == FX3_WRITE_COMMAND && fx3[FX3_SELECT / 4] == 1)
        writeArmed = 1;
    else if (addr == FX3_STROBE && writeArmed)
    {
        board_write(fx3[FX3_TARGET / 4], fx3[FX3_DATA / 4]);
        writeArmed = 0;
    }
    else if (addr == FX3_SELECT && data == 0)
        writeArmed = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Writes the register's 4 bytes, least significant first, to databuf. */
int32_t Fx3SglRegRead(uint32_t addr, uint8_t *databuf)
{
    if ((addr & 3) != 0 || addr / 4 >= FX3_REGISTERS || databuf == NULL)
        return -1;
    enter();
    uint32_t value = fx3[addr / 4];
    pthread_mutex_unlock(&lock);
    for (int i = 0; i < 4; i++)
        databuf[i] = (uint8_t)(value >> (8 * i));
    return 0;
}

uint32_t OnBnClickedButtonSglRead(uint32_t addr, uint32_t data)
{
    (void)data;
    enter();
    uint32_t value = board_read(addr);
    pthread_mutex_unlock(&lock);
    return value;
}

/* Returns the frame held in the bank at address (the library keeps the memory) and sets *result to
   its length in bytes; an address that is not a bank gives NULL and 0. */
void *BurstRead(uint32_t address, int32_t *result)
{
    void *frame = NULL;
    enter();
    if (address == BANK0_ADDRESS)
        frame = banks[0];
    else if (address == BANK1_ADDRESS)
        frame = banks[1];
    pthread_mutex_unlock(&lock);
    if (result != NULL)
        *result = frame != NULL ? (int32_t)sizeof(banks[0]) : 0;
    return frame;
}
