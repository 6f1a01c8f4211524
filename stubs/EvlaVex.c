/*
 * EvlaVex.c: stand-in for the DVR maker's native SDK library EvlaVex, built into libEvlaVex.so.
 * It is not the real SDK. The recorder lives inside this file: 16 cameras, 16 sensors (camera
 * n's sensor is sensor n), 4 relays, 4 audio channels, NTSC, 30 frames a second. It has recorded
 * a frame of every camera each second from local midnight RECORD_DAYS days ago up to now; a
 * frame is a test pattern computed from the camera number and its second.
 * Left out: the network (no sockets), drawing (no window system), the maker's codecs (encoded
 * frames use the stand-ins' own format, dvrframe.h), and the int-typed callbacks and addresses
 * of 32-bit processes: 0 there means none, any other value is refused as InvalidParam. DVRStartLive
 * is the exception: its int and delegate overloads share one entry point, so there only 0 is safe.
 * Conventions of this stand-in, where the declarations leave a choice:
 *  - DVRGetLiveImage reads *size as the buffer's length and writes the image's size back.
 *  - DVRSearchGetStatusInDay writes 24 bytes, one per hour: 0x01 recorded, 0x02 an alarm event.
 *  - Log records: type 1 connection, 2 control (relays, screen, recording), 3 sensor, 4 setup.
 *  - DVRSetupCommand(handle, kind, cmd, 0): cmd 0 applies that kind's pending values, 1 reverts.
 *  - DVRPanTiltAbsoluteGet/Set dwSetFlag bits: 1 pan, 2 tilt, 4 zoom, 8 focus.
 *  - The device-setup text of DVRControlDevice holds at most 255 characters.
 *  - DVRTwowayAudioStart runs szExePath with the site's host and port as its two arguments.
 */
#include <errno.h>
#include <libgen.h>
#include <math.h>
#include <signal.h>
#include <spawn.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>
#include <jpeglib.h>
#include "dvrframe.h"

#define NCAM 16
#define NSENSOR 16
#define NRELAY 4
#define NAUDIO 4
#define RECORD_DAYS 30
#define MAXCONN 32
#define MAXSEARCH 32
#define MAXALARM 1024
#define MAXTID 256
#define MAXLOG 4096
#define NPRESET 64
#define SPEED_MIN 1
#define SPEED_MAX 10
#define AUDIO_RATE 8000
#define LIBRARY_VERSION 0x00010000u
#define NO_CB(p) ((uint32_t)(uintptr_t)(p) == 0)

enum {
    OK = 0, InvalidHandle = 1, InvalidParam = 3, UserError = 5, OperationFail = 7,
    ExistsConnection = 11, NoExistConnection = 12, SearchNoFile = 13, SearchSeekTime = 15,
    AlreadyInUse = 16, AlreadyOpen = 17, NotOpened = 18, NotStarted = 31, ModuleNotLoaded = 32
};

/* The C# structs, field for field, with the sizes Marshal.SizeOf gives on a 64-bit runtime. */
typedef struct { int16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds; } SYSTEMTIME;

#pragma pack(push, 1)
typedef struct {
    uint16_t wFormatTag, nChannels;
    uint32_t nSamplesPerSec, nAvgBytesPerSec;
    uint16_t nBlockAlign, wBitsPerSample, cbSize;
} WAVEFORMATEX;
typedef struct { uint32_t cbSize, dwDeviceType; char szModelName[40]; uint16_t wPort, wDummy, wVideoCount, wAudioCount, wSensorCount, wRelayCount; } DVRDeviceInfo;
typedef struct { uint32_t nTargetType; int32_t nTargetAudioNo, nTargetCameraNo; } DVRVoiceTarget;
typedef struct { uint32_t cbSize; DVRVoiceTarget target; uint32_t reserved[4]; } DVRVoiceTargetParam;
typedef struct {
    uint32_t cbSize;
    void (*callback)(void *handle, uint32_t event, void *data, void *custom);
    void *dwUserInstance;
    uint32_t dwOpenFlag;
    char szExternalModulePath[256];
    uint8_t Dummy1[32];
    int32_t nAudioChannelCount;
    uint32_t supportedAudioDeviceTypes, dwCaps2;
    WAVEFORMATEX TalkWaveFormat;
    uint8_t Dummy2[98];
} DVRVoiceChatOpenParam;
#pragma pack(pop)

typedef struct { int32_t Bias; int16_t StandardName[32]; SYSTEMTIME StandardDate; int32_t StandardBias; int16_t DaylightName[32]; SYSTEMTIME DaylightDate; int32_t DaylightBias; } TZI;
typedef struct { int32_t cbSize; char szHost[51]; int32_t nPort, nCameraCount, bIsPal; int16_t wMaxFrame; int32_t dwSiteVersion; TZI TimeZoneInfo; } DVRSiteInfo;
typedef struct { int32_t cbSize, bUseCamera, bUsePanTilt; char lpszPositionName[15]; int32_t dwSensorBit; } DVRCameraInfo;
typedef struct { int16_t nPreAlarmTime, nMotionPostAlarmTime, nSensorPostAlarmTime; uint8_t nFrameRate, nResolution, nQuality; } DVRCameraInfoStructure;
typedef struct { int32_t cbSize; int16_t wSiteID; DVRCameraInfoStructure DvrCameraInfo[64]; } DVRSiteInfoStructure;
typedef struct { int32_t cbSize, nCameraCount, nSensorCount, nRelayCount, nAudioCount; uint8_t Reserved[256]; } DVRHardwareInfo;
typedef struct { int32_t Left, Top, Right, Bottom; } RECT;
typedef struct { uint8_t CameraNum, SensorNum, AlarmType; SYSTEMTIME EventTime; uint32_t DumyOne[4]; int16_t DumyTwo[4]; uint8_t DumyThree; } DVRTransaction;
typedef struct { int32_t nCamera; SYSTEMTIME SearchTime; int32_t nSensorNo, nRecordType, dwImageSize; int16_t wWidth, wHeight; } DVRSearchResult;
typedef struct { uint32_t cbSize; SYSTEMTIME SearchTime; int32_t IsDST; uint32_t VideoFormat; } DVRSearchOption;
typedef struct {
    DVRSearchResult Result; int32_t IsDST, IsKeyFrame; void *EncFrameData; uint32_t EncFrameSize, DecFourCC;
    void *DecFrameData; uint32_t DecFrameSize; uint8_t Reserved[8];
} DVRSearchResultEx;
typedef struct {
    int32_t nIndexID, nFrameRate, nEventDwell, nEventType, nTotalFrames; SYSTEMTIME PreBegin, PreEnd;
    int32_t nEventNum; SYSTEMTIME PostBegin, PostEnd; int32_t nReserved;
} DVRIndexClipData;
typedef struct { int32_t Channel; uint32_t AudioResult; int32_t AudioSize; SYSTEMTIME StartTime, EndTime; WAVEFORMATEX Wfx; } DVRSearchAudioResult;
typedef struct { char SearchTID[128]; SYSTEMTIME SearchTime; } TIDSearch;
typedef struct { uint16_t cbSize, dwSetFlag; uint32_t dwPanPos, dwTiltPos, dwZoomPos, dwFocusPos, dwReserved; } DVRAbsolutePTZ;
typedef struct { int32_t cbSize, nCameraNo, dwSettingEffect; } SetupArg;
typedef struct { int32_t cbSize; char szPositionName[40]; } SetupValue_PositionName;
typedef struct { int32_t cbSize, nFPS, nSaveFPS, nResolution, nQuality, nSensitivity; } SetupValue_FrameInfo;
typedef struct { int32_t cbSize, LogType; SYSTEMTIME ExportDate; } LogOpen;
typedef struct { int32_t cbSize, LogRecCount, LogVersion; } LogOpenResult;
typedef struct { int32_t cbSize, RequestCount; } LogRead;
typedef struct { int32_t cbSize, LogRecNo; char *LogBuffer; int32_t LogSize; } LogReadResult;
typedef struct { uint32_t cbSize; SYSTEMTIME ServerTime, LocalTime; int32_t bDaylightSavingTime; DVRVoiceTarget CaptureTarget; void *lpAudioData; uint32_t dwAudioSize; WAVEFORMATEX CaptureWaveFormat; } DVRVoiceChatRecvData;
typedef struct { uint32_t cbSize; int32_t NotifyID, NotifyParam1, NotifyParam2; } DVRVoiceChatNotify;
typedef struct { uint32_t cbSize; DVRVoiceTarget TalkTarget; void *lpPCMData; uint32_t dwPCMSize, reserved[4]; } DVRVoiceTalkSendParam;

/* The recorder. */
typedef struct { char name[40]; int fps, savefps, res, quality, sensitivity; } CamSetup;
typedef struct {
    CamSetup set;
    int pre, mpost, spost;
    int pan, tilt, zoom, focus, iris, wiper, light, tour;
    int speed[6], preset_set[NPRESET], preset[NPRESET][4];
} Camera;
typedef struct { int id, camera, sensor, pre, post; time_t t; char host[51]; } Alarm;
typedef struct { char tid[128]; time_t t; } Tid;
typedef struct { time_t t; int type; char text[100]; } LogRec;

typedef struct {
    int handle, type, connected, live, imgfmt, cbflag, install[2], ptzcam, ptzasync, setup, port;
    char host[51], user[64];
    unsigned livemask[4], display;
    int trans[NCAM];
    CamSetup pending[NCAM];
    char *report;
    pid_t twoway;
    int voice, listening;
    unsigned capturing;
    void (*vcb)(void *, uint32_t, void *, void *);
    void *vinst;
    int logopen, logcount, logpos;
    LogRec *logsel;
    char *logtext;
} Conn;

typedef struct {
    int handle, conn, have, cam, clipi, cliptype, ach, ahave;
    unsigned mask[4], vfmt;
    int trans[NCAM];
    time_t t, clipfrom, clipto, at;
    uint8_t *enc, *dec;
} Search;

static int loaded, next_handle = 1;
static Camera cams[NCAM];
static int cams_ready;
static unsigned relays, sensors;
static char devsetup[256];
static Alarm alarms[MAXALARM];
static int nalarm, next_alarm_id = 1;
static Tid tids[MAXTID];
static int ntid;
static LogRec logs[MAXLOG];
static int nlog;
static Conn conns[MAXCONN];
static Search searches[MAXSEARCH];
static int ptz_lock;
static int monitor_on;
static char monitor_save[256], monitor_db[256];

/* Time: SYSTEMTIME values are this machine's local time. */
static time_t from_st(const SYSTEMTIME *st)
{
    struct tm tm = { 0 };
    tm.tm_year = st->wYear - 1900;
    tm.tm_mon = st->wMonth - 1;
    tm.tm_mday = st->wDay;
    tm.tm_hour = st->wHour;
    tm.tm_min = st->wMinute;
    tm.tm_sec = st->wSecond;
    tm.tm_isdst = -1;
    return mktime(&tm);
}

static void to_st(time_t t, SYSTEMTIME *st)
{
    struct tm tm;
    localtime_r(&t, &tm);
    st->wYear = tm.tm_year + 1900;
    st->wMonth = tm.tm_mon + 1;
    st->wDayOfWeek = tm.tm_wday;
    st->wDay = tm.tm_mday;
    st->wHour = tm.tm_hour;
    st->wMinute = tm.tm_min;
    st->wSecond = tm.tm_sec;
    st->wMilliseconds = 0;
}

static time_t day_start(time_t t, int days_back)
{
    struct tm tm;
    localtime_r(&t, &tm);
    tm.tm_hour = tm.tm_min = tm.tm_sec = 0;
    tm.tm_mday -= days_back;
    tm.tm_isdst = -1;
    return mktime(&tm);
}

/* The first recorded second. */
static time_t rec_start(void)
{
    return day_start(time(NULL), RECORD_DAYS);
}

static int recorded(time_t t)
{
    return t >= rec_start() && t <= time(NULL);
}

static void format_time(time_t t, char *out, size_t n)
{
    struct tm tm;
    localtime_r(&t, &tm);
    strftime(out, n, "%Y-%m-%d %H:%M:%S", &tm);
}

/* Makes room in a full list of records by dropping its oldest. */
static void make_room(void *items, int *count, int max, size_t size)
{
    if (*count == max) {
        memmove(items, (char *)items + size, size * (max - 1));
        (*count)--;
    }
}

static void add_log(int type, const char *fmt, ...)
{
    va_list ap;
    make_room(logs, &nlog, MAXLOG, sizeof(LogRec));
    logs[nlog].t = time(NULL);
    logs[nlog].type = type;
    va_start(ap, fmt);
    vsnprintf(logs[nlog].text, sizeof logs[nlog].text, fmt, ap);
    va_end(ap);
    nlog++;
}

static void init_cameras(void)
{
    if (cams_ready)
        return;
    for (int i = 0; i < NCAM; i++) {
        Camera *c = &cams[i];
        snprintf(c->set.name, sizeof c->set.name, "Camera %02d", i + 1);
        c->set.fps = 30;
        c->set.savefps = 1;
        c->set.res = 0;
        c->set.quality = 2;
        c->set.sensitivity = 5;
        c->pre = 5;
        c->mpost = c->spost = 10;
        c->zoom = c->focus = c->iris = 50;
        for (int k = 0; k < 6; k++)
            c->speed[k] = SPEED_MIN;
    }
    cams_ready = 1;
}

/* Handles. */
static Conn *find_conn(int h)
{
    for (int i = 0; h > 0 && i < MAXCONN; i++)
        if (conns[i].handle == h)
            return &conns[i];
    return NULL;
}

static Search *find_search(int h)
{
    for (int i = 0; h > 0 && i < MAXSEARCH; i++)
        if (searches[i].handle == h)
            return &searches[i];
    return NULL;
}

/* The usual checks of a call on a connection: loaded, a handle opened, connected. */
static uint32_t site(int h, Conn **out)
{
    if (!loaded)
        return ModuleNotLoaded;
    if (!(*out = find_conn(h)))
        return InvalidHandle;
    return (*out)->connected ? OK : NoExistConnection;
}

static int bad_cam(int cam)
{
    return cam < 0 || cam >= NCAM;
}

static int bad_rect(const RECT *r)
{
    return !r || r->Right <= r->Left || r->Bottom <= r->Top;
}

static int mask_has(const unsigned *mask, int cam)
{
    return (mask[cam / 32] >> (cam % 32)) & 1;
}

static uint32_t set_mask(unsigned *mask, int index, int bits)
{
    if (index < 0 || index > 3)
        return InvalidParam;
    mask[index] = (unsigned)bits;
    return OK;
}

/* Images: a YUY2 test pattern, and from it BMP and JPEG files. */
static void res_size(int res, int *w, int *h)
{
    *w = res == 0 ? 352 : 704;
    *h = res == 2 ? 480 : 240;
}

static uint8_t *pattern(int cam, time_t t, int w, int h)
{
    uint8_t *p = malloc((size_t)w * h * 2);
    int sec = (int)(t % 86400);
    for (int y = 0; y < h; y++) {
        for (int x = 0; x < w; x += 2) {
            uint8_t *q = p + ((size_t)y * w + x) * 2;
            q[0] = 16 + ((x + y + sec * 4) & 0x7f) + cam * 4;
            q[1] = 64 + cam * 8;
            q[2] = q[0];
            q[3] = 192 - (sec % 60) * 2;
        }
    }
    return p;
}

static void put16(uint8_t *p, int v)
{
    p[0] = v & 0xff;
    p[1] = (v >> 8) & 0xff;
}

static void put32(uint8_t *p, uint32_t v)
{
    put16(p, v & 0xffff);
    put16(p + 2, v >> 16);
}

static uint8_t *make_bmp(const uint8_t *rgb, int w, int h, unsigned long *size)
{
    unsigned long pixels = (unsigned long)w * h * 3;
    uint8_t *b = calloc(1, 54 + pixels);
    b[0] = 'B';
    b[1] = 'M';
    put32(b + 2, 54 + pixels);
    put32(b + 10, 54);
    put32(b + 14, 40);
    put32(b + 18, w);
    put32(b + 22, h);
    put16(b + 26, 1);
    put16(b + 28, 24);
    put32(b + 34, pixels);
    memcpy(b + 54, rgb, pixels);
    *size = 54 + pixels;
    return b;
}

static uint8_t *make_jpeg(const uint8_t *bgr, int w, int h, int quality, unsigned long *size)
{
    struct jpeg_compress_struct ci;
    struct jpeg_error_mgr err;
    uint8_t *out = NULL;
    ci.err = jpeg_std_error(&err);
    jpeg_create_compress(&ci);
    jpeg_mem_dest(&ci, &out, size);
    ci.image_width = w;
    ci.image_height = h;
    ci.input_components = 3;
    ci.in_color_space = JCS_EXT_BGR;
    jpeg_set_defaults(&ci);
    jpeg_set_quality(&ci, 50 + quality * 10, TRUE);
    jpeg_start_compress(&ci, TRUE);
    while (ci.next_scanline < ci.image_height) {
        JSAMPROW row = (JSAMPROW)(bgr + (size_t)ci.next_scanline * w * 3);
        jpeg_write_scanlines(&ci, &row, 1);
    }
    jpeg_finish_compress(&ci);
    jpeg_destroy_compress(&ci);
    return out;
}

/* Camera cam's image of second t at resolution res: a BMP (fmt 1) or a JPEG (fmt 0). */
static uint8_t *make_image(int fmt, int cam, time_t t, int res, unsigned long *size)
{
    int w, h;
    res_size(res, &w, &h);
    uint8_t *yuv = pattern(cam, t, w, h), *rgb = malloc((size_t)w * h * 3), *img;
    dvr_yuy2_to_rgb(yuv, rgb, w, h, fmt == 1);
    img = fmt == 1 ? make_bmp(rgb, w, h, size) : make_jpeg(rgb, w, h, cams[cam].set.quality, size);
    free(yuv);
    free(rgb);
    return img;
}

static uint32_t copy_image(uint8_t *img, unsigned long size, uint8_t *buf, int cap)
{
    if (!buf || cap < (long)size) {
        free(img);
        return InvalidParam;
    }
    memcpy(buf, img, size);
    free(img);
    return OK;
}

/* SDK start and device detection. */
int DVRInitLibrary(int isWindowApp)
{
    (void)isWindowApp;
    init_cameras();
    loaded = 1;
    return 1;
}

/* Reaps the program if it has ended, so that only a running one is signalled. */
static int running(pid_t pid)
{
    return pid > 0 && waitpid(pid, NULL, WNOHANG) == 0;
}

static void stop_program(pid_t pid)
{
    if (running(pid)) {
        kill(pid, SIGTERM);
        waitpid(pid, NULL, 0);
    }
}

/* Ends what a connection holds: its two-way audio program and its buffers. */
static void release(Conn *c)
{
    stop_program(c->twoway);
    free(c->report);
    free(c->logsel);
    free(c->logtext);
    memset(c, 0, sizeof *c);
}

void DVRFreeLibrary(void)
{
    for (int i = 0; i < MAXCONN; i++)
        release(&conns[i]);
    for (int i = 0; i < MAXSEARCH; i++) {
        free(searches[i].enc);
        free(searches[i].dec);
    }
    memset(searches, 0, sizeof searches);
    ptz_lock = 0;
    monitor_on = 0;
    loaded = 0;
}

uint32_t DVRGetLibraryVersion(void)
{
    return loaded ? LIBRARY_VERSION : 0;
}

static const int device_types[] = {
    0x00000000, 0x00010001, 0x00010002, 0x00010003, 0x00020001, 0x00020002, 0x00020003,
    0x00030001, 0x00030002, 0x00040001, 0x00050001, 0x00050002, 0x00060002, 0x00070001,
    0x00070002, 0x00070003, 0x00070004, 0x00070005, 0x00080001, 0x00090001
};

int DVRCheckDevice(int type)
{
    if (!loaded)
        return 0;
    for (size_t i = 0; i < sizeof device_types / sizeof device_types[0]; i++)
        if (device_types[i] == type)
            return 1;
    return 0;
}

/* The stand-in recorder answers as a NORMALDVR; every known type gets its answers. */
static const int caps[][2] = {
    { 1000, 1 }, { 1100, 1 }, { 1200, 1 }, { 1210, 1 }, { 1211, 1 }, { 1300, 1 }, { 1400, 1 },
    { 1500, 1 }, { 1600, 1 }, { 1601, 1 }, { 1602, 1 }, { 1603, 1 }, { 1604, SPEED_MIN },
    { 1605, SPEED_MAX }, { 1700, 1 }, { 1800, 1 }, { 1900, 1 }, { 1901, 1 }, { 2000, 1 },
    { 2100, 1 }, { 3000, 1 }, { 3100, 1 }, { 5000, 1 }, { 10001, 0 }, { 10002, 0 },
    { 10100, 0 }, { 10101, 1 }, { 10102, 1 }, { 10200, 1 }, { 10300, 0 }, { 10400, 1 }
};

int DVRCheckDeviceCaps(int type, int capability)
{
    if (type != -1 && !DVRCheckDevice(type))
        return 0;
    for (size_t i = 0; loaded && i < sizeof caps / sizeof caps[0]; i++)
        if (caps[i][0] == capability)
            return caps[i][1];
    return 0;
}

uint32_t DVRDeviceAutoDetect(const char *ip, uint16_t port, DVRDeviceInfo *info)
{
    if (!loaded)
        return ModuleNotLoaded;
    if (!ip || !*ip || !info)
        return InvalidParam;
    memset(info, 0, sizeof *info);
    info->cbSize = sizeof *info;
    info->dwDeviceType = 0;
    strcpy(info->szModelName, "Stand-in DVR 16");
    info->wPort = port;
    info->wVideoCount = NCAM;
    info->wAudioCount = NAUDIO;
    info->wSensorCount = NSENSOR;
    info->wRelayCount = NRELAY;
    return OK;
}

/* Connection. */
int DVROpenConnection2(int type)
{
    if (!loaded || (type != -1 && !DVRCheckDevice(type)))
        return 0;
    for (int i = 0; i < MAXCONN; i++) {
        if (!conns[i].handle) {
            memset(&conns[i], 0, sizeof conns[i]);
            conns[i].handle = next_handle++;
            conns[i].type = type == -1 ? 0 : type;
            for (int c = 0; c < NCAM; c++)
                conns[i].trans[c] = -1;
            return conns[i].handle;
        }
    }
    return 0;
}

int DVROpenConnection(void)
{
    return DVROpenConnection2(-1);
}

int DVRCheckSiteCaps(int h, int capability)
{
    Conn *c = loaded ? find_conn(h) : NULL;
    return c ? DVRCheckDeviceCaps(c->type, capability) : 0;
}

uint32_t DVRConnectSite(int h, const char *ip, int port, const char *user, const char *pass, int timeout)
{
    Conn *c;
    uint32_t r = site(h, &c);
    (void)pass;
    (void)timeout;
    if (r != NoExistConnection)
        return r == OK ? ExistsConnection : r;
    if (!user || !*user)
        return UserError;
    if (!ip || !*ip || port <= 0 || port > 65535)
        return InvalidParam;
    snprintf(c->host, sizeof c->host, "%s", ip);
    snprintf(c->user, sizeof c->user, "%s", user);
    c->port = port;
    c->connected = 1;
    add_log(1, "connect %s@%s:%d", user, ip, port);
    return OK;
}

uint32_t DVRDisconnectSite(int h)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    add_log(1, "disconnect %s@%s:%d", c->user, c->host, c->port);
    c->connected = c->live = 0;
    return OK;
}

uint32_t DVRCloseConnection(int h)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r == OK)
        DVRDisconnectSite(h);
    else if (r != NoExistConnection)
        return r;
    for (int i = 0; i < MAXSEARCH; i++)
        if (searches[i].conn == h)
            searches[i].handle = 0;
    if (ptz_lock == h)
        ptz_lock = 0;
    release(c);
    return OK;
}

uint32_t DVRSetCallbackFlag(int h, int flag)
{
    Conn *c = find_conn(h);
    if (!loaded)
        return ModuleNotLoaded;
    if (!c)
        return InvalidHandle;
    c->cbflag = flag;
    return OK;
}

void DVRSetInstallCode(int h, int code, int sub)
{
    Conn *c = loaded ? find_conn(h) : NULL;
    if (c) {
        c->install[0] = code;
        c->install[1] = sub;
    }
}

/* Site and camera information. */
static void tz_name(int16_t *dst, const char *src)
{
    for (int i = 0; i < 31 && src && src[i]; i++)
        dst[i] = (unsigned char)src[i];
}

uint32_t DVRGetSiteInfo(int h, DVRSiteInfo *si)
{
    Conn *c;
    uint32_t r = site(h, &c);
    time_t now = time(NULL);
    struct tm tm;
    if (r != OK)
        return r;
    tzset();
    localtime_r(&now, &tm);
    memset(si, 0, sizeof *si);
    si->cbSize = sizeof *si;
    snprintf(si->szHost, sizeof si->szHost, "%s", c->host);
    si->nPort = c->port;
    si->nCameraCount = NCAM;
    si->bIsPal = 0;
    si->wMaxFrame = 30;
    si->dwSiteVersion = LIBRARY_VERSION;
    si->TimeZoneInfo.Bias = (int32_t)(-tm.tm_gmtoff / 60);
    tz_name(si->TimeZoneInfo.StandardName, tzname[0]);
    tz_name(si->TimeZoneInfo.DaylightName, tzname[1]);
    return OK;
}

uint32_t DVRGetCameraInfo(int h, int cam, DVRCameraInfo *ci)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (bad_cam(cam))
        return InvalidParam;
    memset(ci, 0, sizeof *ci);
    ci->cbSize = sizeof *ci;
    ci->bUseCamera = 1;
    ci->bUsePanTilt = 1;
    snprintf(ci->lpszPositionName, sizeof ci->lpszPositionName, "%s", cams[cam].set.name);
    ci->dwSensorBit = 1 << cam;
    return OK;
}

/* No camera of the stand-in loses its signal or sees motion, so a status is 0. */
uint32_t DVRGetCameraStatus(int h, int cam, uint32_t *status)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (bad_cam(cam))
        return InvalidParam;
    *status = 0;
    return OK;
}

static uint32_t get_bits(int h, unsigned bits, uint32_t *out)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r == OK)
        *out = bits;
    return r;
}

uint32_t DVRGetRelayStatus(int h, uint32_t *status)
{
    return get_bits(h, relays, status);
}

uint32_t DVRGetSensorStatus(int h, uint32_t *status)
{
    return get_bits(h, sensors, status);
}

uint32_t DVRGetSiteStatus(int h, uint32_t *status)
{
    Conn *c = find_conn(h);
    return get_bits(h, c && c->live ? 0x03 : 0x01, status);
}

uint32_t DVRGetSiteInfoStructure(int h, DVRSiteInfoStructure *s)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    memset(s, 0, sizeof *s);
    s->cbSize = sizeof *s;
    for (int i = 0; i < NCAM; i++) {
        DVRCameraInfoStructure *d = &s->DvrCameraInfo[i];
        d->nPreAlarmTime = cams[i].pre;
        d->nMotionPostAlarmTime = cams[i].mpost;
        d->nSensorPostAlarmTime = cams[i].spost;
        d->nFrameRate = cams[i].set.fps;
        d->nResolution = cams[i].set.res;
        d->nQuality = cams[i].set.quality;
    }
    return OK;
}

uint32_t DVRGetHydChannelMask(int h, int *count, uint32_t *mask)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    *count = NCAM;
    memset(mask, 0, 16);
    mask[0] = (1u << NCAM) - 1;
    return OK;
}

uint32_t DVRGetHardwareInfo(int h, DVRHardwareInfo *hw)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    memset(hw, 0, sizeof *hw);
    hw->cbSize = sizeof *hw;
    hw->nCameraCount = NCAM;
    hw->nSensorCount = NSENSOR;
    hw->nRelayCount = NRELAY;
    hw->nAudioCount = NAUDIO;
    return OK;
}

/* Live video. */
static int live_res(Conn *c, int cam)
{
    return c->trans[cam] >= 0 ? c->trans[cam] : cams[cam].set.res;
}

uint32_t DVRSetLiveMask(int h, int mask)
{
    Conn *c;
    uint32_t r = site(h, &c);
    return r != OK ? r : set_mask(c->livemask, 0, mask);
}

uint32_t DVRSetLiveMaskEx(int h, int index, int mask)
{
    Conn *c;
    uint32_t r = site(h, &c);
    return r != OK ? r : set_mask(c->livemask, index, mask);
}

uint32_t DVRSetImageFormat(int h, int fmt)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (fmt != 0 && fmt != 1)
        return InvalidParam;
    c->imgfmt = fmt;
    return OK;
}

uint32_t DVRGetImageFormat(int h, int *fmt)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r == OK)
        *fmt = c->imgfmt;
    return r;
}

uint32_t DVRStartLive(int h, int window, void (*cb)(int, uint32_t, uint32_t, uint32_t), int inst)
{
    Conn *c;
    uint32_t r = site(h, &c);
    (void)window;
    if (r != OK)
        return r;
    if (c->live)
        return AlreadyInUse;
    c->live = 1;
    for (int cam = 0; !NO_CB(cb) && cam < NCAM; cam++) {
        if (mask_has(c->livemask, cam)) {
            unsigned long size;
            free(make_image(c->imgfmt, cam, time(NULL), live_res(c, cam), &size));
            cb(h, cam, (uint32_t)size, (uint32_t)inst);
        }
    }
    return OK;
}

uint32_t DVRStartLiveEx(int h, int cb, int inst, uint32_t type)
{
    Conn *c;
    uint32_t r = site(h, &c);
    (void)inst;
    if (r != OK)
        return r;
    if (cb != 0 || type > 1)
        return InvalidParam;
    return DVRStartLive(h, 0, NULL, 0);
}

uint32_t DVRStopLive(int h)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (!c->live)
        return NotStarted;
    c->live = 0;
    return OK;
}

uint32_t DVRGetLiveImage(int h, int cam, uint8_t *buf, int *size)
{
    Conn *c;
    uint32_t r = site(h, &c);
    unsigned long n;
    uint8_t *img;
    if (r != OK)
        return r;
    if (bad_cam(cam))
        return InvalidParam;
    img = make_image(c->imgfmt, cam, time(NULL), live_res(c, cam), &n);
    r = copy_image(img, n, buf, *size);
    *size = (int)n;
    return r;
}

uint32_t DVRDrawLiveImage(int h, int cam, int dc, const RECT *rect)
{
    Conn *c;
    uint32_t r = site(h, &c);
    (void)dc;
    if (r != OK)
        return r;
    return bad_cam(cam) || bad_rect(rect) ? InvalidParam : OK;
}

uint32_t DVRStartLiveDisplay(int h, int16_t *cam, const RECT *rect, int h2, int size, uint8_t opt)
{
    Conn *c;
    uint32_t r = site(h, &c);
    (void)h2;
    (void)size;
    (void)opt;
    if (r != OK)
        return r;
    if (!cam || bad_cam(*cam) || bad_rect(rect))
        return InvalidParam;
    if (c->display & (1u << *cam))
        return AlreadyInUse;
    c->display |= 1u << *cam;
    return OK;
}

/* A display's ID is its camera number. */
uint32_t DVRStopLiveDisplay(int h, int id)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (bad_cam(id))
        return InvalidParam;
    if (!(c->display & (1u << id)))
        return NotStarted;
    c->display &= ~(1u << id);
    return OK;
}

uint32_t DVRGetLiveTransResolution(int h, int cam, int *res)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (bad_cam(cam))
        return InvalidParam;
    *res = live_res(c, cam);
    return OK;
}

uint32_t DVRSetLiveTransResolution(int h, int cam, int res)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (bad_cam(cam) || res < 0 || res > 2)
        return InvalidParam;
    c->trans[cam] = res;
    return OK;
}

/* Remote control. */
static uint32_t log_control(int h, int bad, int type, const char *what, int value)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (bad)
        return InvalidParam;
    add_log(type, "%s %d by %s", what, value, c->user);
    return OK;
}

uint32_t DVRForceFullScreen(int h, int cam)
{
    return log_control(h, bad_cam(cam), 2, "full screen camera", cam);
}

uint32_t DVRForceScreenDivision(int h, int div, int board)
{
    return log_control(h, div < 0xff || div > 0x108 || board < 0, 2, "screen division", div);
}

uint32_t DVRForceIntensive(int h, int cam)
{
    return log_control(h, bad_cam(cam), 2, "intensive camera", cam);
}

static void set_bit(unsigned *bits, int n, int on)
{
    *bits = on ? *bits | (1u << n) : *bits & ~(1u << n);
}

uint32_t DVRSetInstantRecordStatus(int h, int cam, int on)
{
    return log_control(h, bad_cam(cam), 2, on ? "instant recording on, camera" : "instant recording off, camera", cam);
}

uint32_t DVRSetRelay(int h, int relay, int on)
{
    uint32_t r = log_control(h, relay < 0 || relay >= NRELAY, 2, on ? "relay on" : "relay off", relay);
    if (r == OK)
        set_bit(&relays, relay, on);
    return r;
}

/* An alarm saved by the monitor: a JPEG under its SavePath, a line in its DBPath file. */
static void save_alarm(const Alarm *a)
{
    char when[32], file[512];
    struct tm tm;
    unsigned long size;
    uint8_t *img = make_image(0, a->camera, a->t, cams[a->camera].set.res, &size);
    FILE *f;
    localtime_r(&a->t, &tm);
    strftime(when, sizeof when, "%Y%m%d_%H%M%S", &tm);
    snprintf(file, sizeof file, "%s/alarm%d_cam%02d_%s.jpg", monitor_save, a->id, a->camera + 1, when);
    if ((f = fopen(file, "wb"))) {
        fwrite(img, 1, size, f);
        fclose(f);
    }
    free(img);
    format_time(a->t, when, sizeof when);
    if ((f = fopen(monitor_db, "a"))) {
        fprintf(f, "%d,%s,%s,%d,%d,%d,%s\n", a->id, when, a->host, a->camera, a->sensor, 3, file);
        fclose(f);
    }
}

static void raise_alarm(Conn *c, int sensor)
{
    Alarm *a;
    make_room(alarms, &nalarm, MAXALARM, sizeof(Alarm));
    a = &alarms[nalarm++];
    a->id = next_alarm_id++;
    a->camera = a->sensor = sensor;
    a->t = time(NULL);
    a->pre = cams[sensor].pre;
    a->post = cams[sensor].spost;
    snprintf(a->host, sizeof a->host, "%s", c->host);
    if (monitor_on)
        save_alarm(a);
}

uint32_t DVRSensorFire(int h, int sensor, int on)
{
    uint32_t r = log_control(h, sensor < 0 || sensor >= NSENSOR, 3, on ? "sensor on" : "sensor off", sensor);
    if (r != OK)
        return r;
    set_bit(&sensors, sensor, on);
    if (on)
        raise_alarm(find_conn(h), sensor);
    return OK;
}

uint32_t DVRControlDevice(int h, int cmd, char *data)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (!data || (cmd != 100 && cmd != 101))
        return InvalidParam;
    if (cmd == 100) {
        strcpy(data, devsetup);
        return OK;
    }
    snprintf(devsetup, sizeof devsetup, "%s", data);
    add_log(2, "device setup by %s", c->user);
    return OK;
}

uint32_t DVRQueryDevice(int h, int cmd, int size, char *data)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (cmd != 100 || !data || size < (int)strlen(devsetup) + 1)
        return InvalidParam;
    strcpy(data, devsetup);
    return OK;
}

/* Alarms. */
uint32_t DVRGetAlarmInfo(int h, DVRTransaction *t)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (!nalarm)
        return OperationFail;
    memset(t, 0, sizeof *t);
    t->CameraNum = alarms[nalarm - 1].camera;
    t->SensorNum = alarms[nalarm - 1].sensor;
    t->AlarmType = 3;
    to_st(alarms[nalarm - 1].t, &t->EventTime);
    return OK;
}

uint32_t DVRSetTransactionID(int h, const char *tid, DVRTransaction *t)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (!tid || !*tid || strlen(tid) >= sizeof tids[0].tid)
        return InvalidParam;
    make_room(tids, &ntid, MAXTID, sizeof(Tid));
    strcpy(tids[ntid].tid, tid);
    tids[ntid].t = time(NULL);
    if (t) {
        memset(t, 0, sizeof *t);
        to_st(tids[ntid].t, &t->EventTime);
    }
    ntid++;
    return OK;
}

uint32_t DVRAlarmMonitorStart(int port, const char *save, const char *db, int cb, int inst)
{
    struct stat st;
    char dir[sizeof monitor_db];
    (void)inst;
    if (!loaded)
        return ModuleNotLoaded;
    if (monitor_on)
        return AlreadyInUse;
    if (port <= 0 || port > 65535 || cb != 0 || !save || stat(save, &st) || !S_ISDIR(st.st_mode) || !db || !*db
        || strlen(save) >= sizeof monitor_save || strlen(db) >= sizeof monitor_db
        || stat(dirname(strcpy(dir, db)), &st) || !S_ISDIR(st.st_mode))
        return InvalidParam;
    strcpy(monitor_save, save);
    strcpy(monitor_db, db);
    monitor_on = 1;
    return OK;
}

uint32_t DVRAlarmMonitorStop(void)
{
    if (!loaded)
        return ModuleNotLoaded;
    if (!monitor_on)
        return NotStarted;
    monitor_on = 0;
    return OK;
}

/* Remote setup, on a copy of the settings that Apply puts in force. */
static uint32_t setup_session(int h, Conn **c)
{
    uint32_t r = site(h, c);
    return r != OK ? r : (*c)->setup ? OK : NotStarted;
}

uint32_t DVRSetupStart(int h)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (c->setup)
        return AlreadyInUse;
    for (int i = 0; i < NCAM; i++)
        c->pending[i] = cams[i].set;
    c->setup = 1;
    return OK;
}

uint32_t DVRSetupEnd(int h)
{
    Conn *c;
    uint32_t r = setup_session(h, &c);
    if (r == OK)
        c->setup = 0;
    return r;
}

/* kind 10 is the position name, 20 the frame information; to_force 0 reverts instead. */
static void move_kind(Conn *c, int kind, int to_force)
{
    for (int i = 0; i < NCAM; i++) {
        CamSetup *from = to_force ? &c->pending[i] : &cams[i].set, *to = to_force ? &cams[i].set : &c->pending[i];
        if (kind == 10) {
            strcpy(to->name, from->name);
        } else {
            char name[40];
            strcpy(name, to->name);
            *to = *from;
            strcpy(to->name, name);
        }
    }
    if (to_force)
        add_log(4, "setup applied (%s) by %s", kind == 10 ? "position names" : "frame information", c->user);
}

uint32_t DVRSetupApply(int h)
{
    Conn *c;
    uint32_t r = setup_session(h, &c);
    if (r == OK) {
        move_kind(c, 10, 1);
        move_kind(c, 20, 1);
    }
    return r;
}

static uint32_t setup_target(int h, int kind, const SetupArg *arg, void *value, CamSetup **cs)
{
    Conn *c;
    uint32_t r = setup_session(h, &c);
    if (r != OK)
        return r;
    if ((kind != 10 && kind != 20) || !arg || !value || bad_cam(arg->nCameraNo))
        return InvalidParam;
    *cs = &c->pending[arg->nCameraNo];
    return OK;
}

uint32_t DVRSetupGet(int h, int kind, const SetupArg *arg, void *value)
{
    CamSetup *cs;
    uint32_t r = setup_target(h, kind, arg, value, &cs);
    if (r != OK)
        return r;
    if (kind == 10) {
        SetupValue_PositionName *v = value;
        v->cbSize = sizeof *v;
        strcpy(v->szPositionName, cs->name);
    } else {
        SetupValue_FrameInfo *v = value;
        v->cbSize = sizeof *v;
        v->nFPS = cs->fps;
        v->nSaveFPS = cs->savefps;
        v->nResolution = cs->res;
        v->nQuality = cs->quality;
        v->nSensitivity = cs->sensitivity;
    }
    return OK;
}

uint32_t DVRSetupSet(int h, int kind, const SetupArg *arg, const void *value)
{
    CamSetup *cs;
    uint32_t r = setup_target(h, kind, arg, (void *)value, &cs);
    const SetupValue_FrameInfo *v = value;
    if (r != OK)
        return r;
    if (kind == 10) {
        snprintf(cs->name, sizeof cs->name, "%.39s", ((const SetupValue_PositionName *)value)->szPositionName);
        return OK;
    }
    if (v->nFPS < 1 || v->nFPS > 30 || v->nSaveFPS < 1 || v->nSaveFPS > v->nFPS || v->nResolution < 0
        || v->nResolution > 2 || v->nQuality < 0 || v->nQuality > 4 || v->nSensitivity < 0 || v->nSensitivity > 10)
        return InvalidParam;
    cs->fps = v->nFPS;
    cs->savefps = v->nSaveFPS;
    cs->res = v->nResolution;
    cs->quality = v->nQuality;
    cs->sensitivity = v->nSensitivity;
    return OK;
}

uint32_t DVRSetupCommand(int h, int kind, int cmd, int addr)
{
    Conn *c;
    uint32_t r = setup_session(h, &c);
    if (r != OK)
        return r;
    if ((kind != 10 && kind != 20) || (cmd != 0 && cmd != 1) || addr != 0)
        return InvalidParam;
    move_kind(c, kind, cmd == 0);
    return OK;
}

/* Log export. */
static uint32_t log_open(Conn *c, const LogOpen *p, LogOpenResult *res)
{
    time_t from, to;
    if (c->logopen)
        return AlreadyOpen;
    if (!p || !res)
        return InvalidParam;
    from = day_start(from_st(&p->ExportDate), 0);
    to = day_start(from, -1);
    c->logsel = malloc(sizeof(LogRec) * (nlog + 1));
    c->logcount = c->logpos = 0;
    for (int i = 0; i < nlog; i++)
        if (logs[i].t >= from && logs[i].t < to && (p->LogType == 0 || p->LogType == logs[i].type))
            c->logsel[c->logcount++] = logs[i];
    c->logopen = 1;
    res->cbSize = sizeof *res;
    res->LogRecCount = c->logcount;
    res->LogVersion = 1;
    return OK;
}

static uint32_t log_read(Conn *c, const LogRead *p, LogReadResult *res)
{
    int n, len = 0;
    if (!c->logopen)
        return NotOpened;
    if (!p || !res || p->RequestCount <= 0)
        return InvalidParam;
    n = c->logcount - c->logpos < p->RequestCount ? c->logcount - c->logpos : p->RequestCount;
    free(c->logtext);
    c->logtext = malloc((size_t)n * 140 + 1);
    c->logtext[0] = 0;
    for (int i = 0; i < n; i++) {
        LogRec *l = &c->logsel[c->logpos++];
        char when[32];
        format_time(l->t, when, sizeof when);
        len += sprintf(c->logtext + len, "%s\t%d\t%s\n", when, l->type, l->text);
    }
    res->cbSize = sizeof *res;
    res->LogRecNo = n;
    res->LogBuffer = c->logtext;
    res->LogSize = len;
    return OK;
}

uint32_t DVRLogExport(int h, int cmd, void *param, void *result)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (cmd == 0)
        return log_open(c, param, result);
    if (cmd == 1)
        return log_read(c, param, result);
    if (cmd != 2)
        return InvalidParam;
    if (!c->logopen)
        return NotOpened;
    free(c->logsel);
    c->logsel = NULL;
    c->logopen = 0;
    return OK;
}

/* Recorded image search. */
#define FOURCC_YUY2 DVR_FOURCC('Y', 'U', 'Y', '2')
#define FOURCC_RGB24 DVR_FOURCC('R', 'G', 'B', '2')
#define FOURCC_JPEG DVR_FOURCC('J', 'P', 'E', 'G')

uint32_t DVRSearchOpen(int h, int *sh)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    for (int i = 0; i < MAXSEARCH; i++) {
        if (!searches[i].handle) {
            Search *s = &searches[i];
            free(s->enc);
            free(s->dec);
            memset(s, 0, sizeof *s);
            s->handle = *sh = next_handle++;
            s->conn = h;
            for (int cam = 0; cam < NCAM; cam++)
                s->trans[cam] = -1;
            return OK;
        }
    }
    return OperationFail;
}

static uint32_t search_of(int sh, Search **s)
{
    Conn *c;
    if (!loaded)
        return ModuleNotLoaded;
    if (!(*s = find_search(sh)))
        return InvalidHandle;
    return site((*s)->conn, &c);
}

uint32_t DVRSearchClose(int sh)
{
    Search *s;
    uint32_t r = search_of(sh, &s);
    if (r == ModuleNotLoaded || r == InvalidHandle)
        return r;
    s->handle = 0;
    return OK;
}

uint32_t DVRSearchSetCamera(int sh, int mask)
{
    Search *s;
    uint32_t r = search_of(sh, &s);
    return r != OK ? r : set_mask(s->mask, 0, mask);
}

uint32_t DVRSearchSetCameraEx(int sh, int index, int mask)
{
    Search *s;
    uint32_t r = search_of(sh, &s);
    return r != OK ? r : set_mask(s->mask, index, mask);
}

static int search_res(Search *s, int cam)
{
    return s->trans[cam] >= 0 ? s->trans[cam] : cams[cam].set.res;
}

/* The latest alarm of camera cam whose event (pre-alarm to post-alarm) holds second t. */
static Alarm *find_event(int cam, time_t t)
{
    for (int i = nalarm - 1; i >= 0; i--)
        if (alarms[i].camera == cam && t >= alarms[i].t - alarms[i].pre && t <= alarms[i].t + alarms[i].post)
            return &alarms[i];
    return NULL;
}

/* Makes second t of the search's camera its current frame and describes it. */
static uint32_t seek(Search *s, time_t t, DVRSearchResult *r)
{
    Alarm *a = find_event(s->cam, t);
    unsigned long size;
    int w, h;
    s->t = t;
    s->have = 1;
    res_size(search_res(s, s->cam), &w, &h);
    free(make_image(find_conn(s->conn)->imgfmt, s->cam, t, search_res(s, s->cam), &size));
    memset(r, 0, sizeof *r);
    r->nCamera = s->cam;
    to_st(t, &r->SearchTime);
    r->nSensorNo = a ? a->sensor : -1;
    r->nRecordType = !a ? 0 : t < a->t ? 2 : t == a->t ? 1 : 10;
    r->dwImageSize = (int32_t)size;
    r->wWidth = w;
    r->wHeight = h;
    return OK;
}

static int first_cam(Search *s)
{
    for (int cam = 0; cam < NCAM; cam++)
        if (mask_has(s->mask, cam))
            return cam;
    return -1;
}

uint32_t DVRSearchFirst(int sh, const SYSTEMTIME *st, int back, DVRSearchResult *r)
{
    Search *s;
    uint32_t e = search_of(sh, &s);
    time_t t;
    if (e != OK)
        return e;
    if (!st || !r || (s->cam = first_cam(s)) < 0)
        return InvalidParam;
    t = from_st(st);
    if (t > time(NULL) || (back && t < rec_start()))
        return SearchNoFile;
    return seek(s, t < rec_start() ? rec_start() : t, r);
}

uint32_t DVRSearchNext(int sh, int back, int skip, DVRSearchResult *r)
{
    Search *s;
    uint32_t e = search_of(sh, &s);
    time_t t;
    if (e != OK)
        return e;
    if (!s->have)
        return NotStarted;
    if (skip <= 0 || !r)
        return InvalidParam;
    t = back ? s->t - skip : s->t + skip;
    return recorded(t) ? seek(s, t, r) : SearchSeekTime;
}

static void fill_ex(Search *s, DVRSearchResultEx *x)
{
    int w = x->Result.wWidth, h = x->Result.wHeight;
    size_t pixels = (size_t)w * h * 2;
    uint8_t *yuv = pattern(s->cam, s->t, w, h);
    DVRFrameHeader head = { DVRFRAME_MAGIC, w, h, 0, pixels };
    struct tm tm;
    unsigned long size = 0;
    localtime_r(&s->t, &tm);
    free(s->enc);
    free(s->dec);
    s->enc = malloc(sizeof head + pixels);
    memcpy(s->enc, &head, sizeof head);
    memcpy(s->enc + sizeof head, yuv, pixels);
    s->dec = NULL;
    x->IsDST = tm.tm_isdst > 0;
    x->IsKeyFrame = 1;
    x->EncFrameData = s->enc;
    x->EncFrameSize = sizeof head + pixels;
    x->DecFourCC = 0;
    if (s->vfmt == 3 || s->vfmt == 0xF2) {
        s->dec = yuv;
        yuv = NULL;
        size = pixels;
        x->DecFourCC = FOURCC_YUY2;
    } else if (s->vfmt == 0xF1) {
        s->dec = malloc(size = (size_t)w * h * 3);
        dvr_yuy2_to_rgb(yuv, s->dec, w, h, 0);
        x->DecFourCC = FOURCC_RGB24;
    } else if (s->vfmt == 0x80) {
        s->dec = make_image(0, s->cam, s->t, search_res(s, s->cam), &size);
        x->DecFourCC = FOURCC_JPEG;
    }
    x->DecFrameData = s->dec;
    x->DecFrameSize = (uint32_t)size;
    free(yuv);
}

uint32_t DVRSearchFirstEx(int sh, const DVRSearchOption *opt, int back, DVRSearchResultEx *x)
{
    Search *s;
    uint32_t r = search_of(sh, &s);
    if (r != OK)
        return r;
    if (!opt || !x || !((opt->VideoFormat >= 1 && opt->VideoFormat <= 3) || opt->VideoFormat == 0x80
            || opt->VideoFormat == 0xF1 || opt->VideoFormat == 0xF2))
        return InvalidParam;
    s->vfmt = opt->VideoFormat;
    r = DVRSearchFirst(sh, &opt->SearchTime, back, &x->Result);
    if (r == OK)
        fill_ex(s, x);
    return r;
}

uint32_t DVRSearchNextEx(int sh, int back, int skip, DVRSearchResultEx *x)
{
    Search *s;
    uint32_t r = search_of(sh, &s);
    if (r != OK)
        return r;
    if (!s->vfmt)
        return NotStarted;
    if (!x)
        return InvalidParam;
    r = DVRSearchNext(sh, back, skip, &x->Result);
    if (r == OK)
        fill_ex(s, x);
    return r;
}

static uint32_t search_cam(int sh, int cam, Search **s)
{
    uint32_t r = search_of(sh, s);
    if (r != OK)
        return r;
    if (!(*s)->have)
        return NotStarted;
    return bad_cam(cam) || !mask_has((*s)->mask, cam) ? InvalidParam : OK;
}

uint32_t DVRSearchGetImage(int sh, int cam, uint8_t *buf, int size)
{
    Search *s;
    uint32_t r = search_cam(sh, cam, &s);
    unsigned long n;
    if (r != OK)
        return r;
    return copy_image(make_image(find_conn(s->conn)->imgfmt, cam, s->t, search_res(s, cam), &n), n, buf, size);
}

uint32_t DVRSearchDrawImage(int sh, int cam, int dc, const RECT *rect)
{
    Search *s;
    uint32_t r = search_cam(sh, cam, &s);
    (void)dc;
    return r != OK ? r : bad_rect(rect) ? InvalidParam : OK;
}

static uint32_t event_bound(int sh, DVRSearchResult *r, int end)
{
    Search *s;
    uint32_t e = search_of(sh, &s);
    Alarm *a;
    time_t t;
    if (e != OK)
        return e;
    if (!s->have)
        return NotStarted;
    if (!(a = find_event(s->cam, s->t)))
        return SearchNoFile;
    t = end ? a->t + a->post : a->t - a->pre;
    if (t > time(NULL))
        t = time(NULL);
    if (t < rec_start())
        t = rec_start();
    return seek(s, t, r);
}

uint32_t DVRSearchStartOfEvent(int sh, DVRSearchResult *r)
{
    return event_bound(sh, r, 0);
}

uint32_t DVRSearchEndOfEvent(int sh, DVRSearchResult *r)
{
    return event_bound(sh, r, 1);
}

/* Local midnight of a date, or -1 where the date does not exist. */
static time_t date_of(int y, int m, int d)
{
    struct tm tm = { 0 };
    time_t t;
    if (y < 1970 || m < 1 || m > 12 || d < 1)
        return -1;
    tm.tm_year = y - 1900;
    tm.tm_mon = m - 1;
    tm.tm_mday = d;
    tm.tm_isdst = -1;
    t = mktime(&tm);
    return tm.tm_mon == m - 1 ? t : -1;
}

/* Whether any second of [from, to) was recorded. */
static int recorded_span(time_t from, time_t to)
{
    return from <= time(NULL) && to > rec_start();
}

uint32_t DVRSearchGetStatusInMonth(int sh, int y, int m, int *bits)
{
    Search *s;
    uint32_t r = search_of(sh, &s);
    time_t day;
    if (r != OK)
        return r;
    if (!bits || date_of(y, m, 1) < 0)
        return InvalidParam;
    *bits = 0;
    for (int d = 1; (day = date_of(y, m, d)) >= 0; d++)
        if (recorded_span(day, day_start(day, -1)))
            *bits |= 1 << (d - 1);
    return OK;
}

uint32_t DVRSearchGetStatusInDay(int sh, int y, int m, int d, uint8_t *hours)
{
    Search *s;
    uint32_t r = search_of(sh, &s);
    time_t day = date_of(y, m, d);
    if (r != OK)
        return r;
    if (!hours || day < 0)
        return InvalidParam;
    for (int hr = 0; hr < 24; hr++) {
        time_t from = day + hr * 3600, to = from + 3600;
        hours[hr] = recorded_span(from, to) ? 0x01 : 0;
        for (int i = 0; i < nalarm; i++)
            if (alarms[i].t - alarms[i].pre < to && alarms[i].t + alarms[i].post >= from)
                hours[hr] |= 0x02;
    }
    return OK;
}

uint32_t DVRSearchGetTransResolution(int sh, int cam, int *res)
{
    Search *s;
    uint32_t r = search_of(sh, &s);
    if (r != OK)
        return r;
    if (bad_cam(cam) || !res)
        return InvalidParam;
    *res = search_res(s, cam);
    return OK;
}

uint32_t DVRSearchSetTransResolution(int sh, int cam, int res)
{
    Search *s;
    uint32_t r = search_of(sh, &s);
    if (r != OK)
        return r;
    if (bad_cam(cam) || res < 0 || res > 2)
        return InvalidParam;
    s->trans[cam] = res;
    return OK;
}

uint32_t DVRSearchTransactionID(int sh, TIDSearch tid, DVRSearchResult *r)
{
    Search *s;
    uint32_t e = search_of(sh, &s);
    if (e != OK)
        return e;
    if (!r || (s->cam = first_cam(s)) < 0)
        return InvalidParam;
    for (int i = ntid - 1; i >= 0; i--)
        if (!strncmp(tids[i].tid, tid.SearchTID, sizeof tid.SearchTID))
            return recorded(tids[i].t) ? seek(s, tids[i].t, r) : SearchNoFile;
    return SearchNoFile;
}

/* Event clip search over the alarms. */
static int clip_type_ok(int type)
{
    return type == 1 || type == 2 || type == 3 || type == 4 || type == 5 || type == 6 || type == 10 || type == 11;
}

/* Every alarm is a sensor event, so only All and the sensor types find clips. */
static uint32_t clip_next(Search *s, DVRIndexClipData *d, int *status)
{
    int sensor_kind = s->cliptype == 1 || s->cliptype == 2 || s->cliptype == 10 || s->cliptype == 6;
    for (int i = 0; sensor_kind && i < nalarm; i++) {
        Alarm *a = &alarms[i];
        if (a->id <= s->clipi || a->t < s->clipfrom || a->t > s->clipto)
            continue;
        memset(d, 0, sizeof *d);
        d->nIndexID = a->id;
        d->nFrameRate = 1;
        d->nEventDwell = a->post;
        d->nEventType = 1;
        d->nTotalFrames = a->pre + a->post + 1;
        to_st(a->t - a->pre, &d->PreBegin);
        to_st(a->t - 1, &d->PreEnd);
        d->nEventNum = a->sensor;
        to_st(a->t, &d->PostBegin);
        to_st(a->t + a->post, &d->PostEnd);
        d->nReserved = a->camera;
        s->clipi = a->id;
        *status = 2;
        return OK;
    }
    *status = 1;
    return OK;
}

uint32_t DVRSearchClipFirst(int sh, const SYSTEMTIME *from, const SYSTEMTIME *to, int type, DVRIndexClipData *d, int *status)
{
    Search *s;
    uint32_t r = search_of(sh, &s);
    if (r != OK)
        return r;
    if (!from || !to || !d || !status || !clip_type_ok(type) || from_st(from) > from_st(to))
        return InvalidParam;
    s->clipfrom = from_st(from);
    s->clipto = from_st(to);
    s->cliptype = type;
    s->clipi = 0;
    return clip_next(s, d, status);
}

uint32_t DVRSearchClipNext(int sh, DVRIndexClipData *d, int *status)
{
    Search *s;
    uint32_t r = search_of(sh, &s);
    if (r != OK)
        return r;
    if (!s->cliptype)
        return NotStarted;
    return !d || !status ? InvalidParam : clip_next(s, d, status);
}

uint32_t DVRSearchClipData(int sh, int clip, int index, DVRSearchResult *r)
{
    Search *s;
    uint32_t e = search_of(sh, &s);
    if (e != OK)
        return e;
    for (int i = 0; r && i < nalarm; i++) {
        Alarm *a = &alarms[i];
        time_t t = a->t - a->pre + index;
        if (a->id != clip)
            continue;
        if (index < 0 || index > a->pre + a->post)
            return InvalidParam;
        if (!recorded(t))
            return SearchNoFile;
        s->cam = a->camera;
        set_mask(s->mask, a->camera / 32, s->mask[a->camera / 32] | 1u << (a->camera % 32));
        return seek(s, t, r);
    }
    return InvalidParam;
}

/* Recorded audio, one-second blocks of 8 kHz mono 16-bit PCM a channel. */
static void tone(int ch, time_t t, int16_t *out, int samples)
{
    double amp = 2000 + (t % 10) * 1000, f = 440 + 110 * ch;
    for (int i = 0; i < samples; i++)
        out[i] = (int16_t)(amp * sin(2 * M_PI * f * i / AUDIO_RATE));
}

static void pcm_format(WAVEFORMATEX *w)
{
    memset(w, 0, sizeof *w);
    w->wFormatTag = 1;
    w->nChannels = 1;
    w->nSamplesPerSec = AUDIO_RATE;
    w->nAvgBytesPerSec = AUDIO_RATE * 2;
    w->nBlockAlign = 2;
    w->wBitsPerSample = 16;
}

static uint32_t audio_at(Search *s, time_t t, DVRSearchAudioResult *r)
{
    uint32_t e = recorded(t) ? OK : SearchNoFile;
    if (e == OK) {
        s->at = t;
        s->ahave = 1;
    }
    memset(r, 0, sizeof *r);
    r->Channel = s->ach;
    r->AudioResult = e;
    r->AudioSize = e == OK ? AUDIO_RATE * 2 : 0;
    to_st(t, &r->StartTime);
    to_st(t + 1, &r->EndTime);
    pcm_format(&r->Wfx);
    return e;
}

uint32_t DVRSearchFirstAudio(int sh, int ch, const SYSTEMTIME *st, DVRSearchAudioResult *r)
{
    Search *s;
    uint32_t e = search_of(sh, &s);
    if (e != OK)
        return e;
    if (ch < 0 || ch >= NAUDIO || !st || !r)
        return InvalidParam;
    s->ach = ch;
    s->ahave = 0;
    return audio_at(s, from_st(st), r);
}

uint32_t DVRSearchNextAudio(int sh, DVRSearchAudioResult *r)
{
    Search *s;
    uint32_t e = search_of(sh, &s);
    if (e != OK)
        return e;
    if (!s->ahave)
        return NotStarted;
    return r ? audio_at(s, s->at + 1, r) : InvalidParam;
}

uint32_t DVRSearchGetAudioData(int sh, int16_t *buf)
{
    Search *s;
    uint32_t e = search_of(sh, &s);
    if (e != OK)
        return e;
    if (!s->ahave)
        return NotStarted;
    if (!buf)
        return InvalidParam;
    tone(s->ach, s->at, buf, AUDIO_RATE);
    return OK;
}

/* PTZ, on the camera that DVRPanTiltCameraSelect chose; pan in degrees 0..359, tilt
 * 0..90, zoom, focus and iris 0..100. A lock keeps other handles' PTZ calls out. */
static uint32_t ptz(int h, Camera **cam)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (ptz_lock && ptz_lock != h)
        return AlreadyInUse;
    *cam = &cams[c->ptzcam];
    return OK;
}

static int clamp(int v, int lo, int hi)
{
    return v < lo ? lo : v > hi ? hi : v;
}

uint32_t DVRPanTiltLock(int h)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (ptz_lock)
        return AlreadyInUse;
    ptz_lock = h;
    return OK;
}

uint32_t DVRPanTiltUnLock(int h)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (ptz_lock != h)
        return NotStarted;
    ptz_lock = 0;
    return OK;
}

uint32_t DVRPanTiltEnableAsyncControl(int h, int enable, uint32_t interval)
{
    Conn *c;
    uint32_t r = site(h, &c);
    (void)interval;
    if (r == OK)
        c->ptzasync = enable != 0;
    return r;
}

uint32_t DVRPanTiltCameraSelect(int h, int cam)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (bad_cam(cam))
        return InvalidParam;
    c->ptzcam = cam;
    return OK;
}

uint32_t DVRPanTiltMove(int h, int dir, int speed)
{
    static const int dx[] = { 0, 0, 0, -1, 1, 1, -1, 1, -1 }, dy[] = { 0, 1, -1, 0, 0, 1, 1, -1, -1 };
    Camera *cam;
    uint32_t r = ptz(h, &cam);
    if (r != OK)
        return r;
    if (dir < 0 || dir > 8 || (dir != 0 && (speed < SPEED_MIN || speed > SPEED_MAX)))
        return InvalidParam;
    cam->pan = (cam->pan + dx[dir] * speed + 360) % 360;
    cam->tilt = clamp(cam->tilt + dy[dir] * speed, 0, 90);
    return OK;
}

static uint32_t preset(int h, int n, int op)
{
    Camera *cam;
    uint32_t r = ptz(h, &cam);
    int *p;
    if (r != OK)
        return r;
    if (n < 1 || n > NPRESET || (op != 0 && !cam->preset_set[n - 1]))
        return InvalidParam;
    p = cam->preset[n - 1];
    if (op == 0) {
        p[0] = cam->pan;
        p[1] = cam->tilt;
        p[2] = cam->zoom;
        p[3] = cam->focus;
    } else if (op == 1) {
        cam->pan = p[0];
        cam->tilt = p[1];
        cam->zoom = p[2];
        cam->focus = p[3];
    }
    cam->preset_set[n - 1] = op != 2;
    return OK;
}

uint32_t DVRPanTiltSetPreset(int h, int n)
{
    return preset(h, n, 0);
}

uint32_t DVRPanTiltMovePreset(int h, int n)
{
    return preset(h, n, 1);
}

uint32_t DVRPanTiltClearPreset(int h, int n)
{
    return preset(h, n, 2);
}

/* Steps zoom (what 0), focus (1) or iris (2) up or down by its speed. */
static uint32_t step(int h, int what, int up)
{
    Camera *cam;
    uint32_t r = ptz(h, &cam);
    int *v;
    if (r != OK)
        return r;
    v = what == 0 ? &cam->zoom : what == 1 ? &cam->focus : &cam->iris;
    *v = clamp(*v + (up ? 1 : -1) * (what == 2 ? 1 : cam->speed[2 + what * 2 + !up]), 0, 100);
    return OK;
}

uint32_t DVRPanTiltZoomIn(int h)
{
    return step(h, 0, 1);
}

uint32_t DVRPanTiltZoomOut(int h)
{
    return step(h, 0, 0);
}

uint32_t DVRPanTiltFocusIn(int h)
{
    return step(h, 1, 1);
}

uint32_t DVRPanTiltFocusOut(int h)
{
    return step(h, 1, 0);
}

uint32_t DVRPanTiltIrisOpen(int h)
{
    return step(h, 2, 1);
}

uint32_t DVRPanTiltIrisClose(int h)
{
    return step(h, 2, 0);
}

uint32_t DVRPanTiltSetSpeed(int h, int bits, int camera, int speed)
{
    Camera *cam;
    uint32_t r = ptz(h, &cam);
    if (r != OK)
        return r;
    if (bad_cam(camera) || bits <= 0 || bits > 0xff || speed < SPEED_MIN || speed > SPEED_MAX)
        return InvalidParam;
    for (int k = 0; k < 6; k++)
        if (bits & (1 << k))
            cams[camera].speed[k] = speed;
    return OK;
}

static uint32_t toggle(int h, int camera, int which)
{
    Camera *cam;
    uint32_t r = ptz(h, &cam);
    if (r != OK)
        return r;
    if (bad_cam(camera))
        return InvalidParam;
    cam = &cams[camera];
    if (which == 0)
        cam->wiper = !cam->wiper;
    else if (which == 1)
        cam->light = !cam->light;
    else
        cam->tour = !cam->tour;
    return OK;
}

uint32_t DVRPanTiltControlWiper(int h, int camera)
{
    return toggle(h, camera, 0);
}

uint32_t DVRPanTiltControlLight(int h, int camera)
{
    return toggle(h, camera, 1);
}

uint32_t DVRPanTiltControlTour(int h, int camera)
{
    return toggle(h, camera, 2);
}

uint32_t DVRPanTiltAbsoluteGet(int h, DVRAbsolutePTZ *a)
{
    Camera *cam;
    uint32_t r = ptz(h, &cam);
    if (r != OK)
        return r;
    memset(a, 0, sizeof *a);
    a->cbSize = sizeof *a;
    a->dwSetFlag = 0x0f;
    a->dwPanPos = cam->pan;
    a->dwTiltPos = cam->tilt;
    a->dwZoomPos = cam->zoom;
    a->dwFocusPos = cam->focus;
    return OK;
}

uint32_t DVRPanTiltAbsoluteSet(int h, const DVRAbsolutePTZ *a)
{
    Camera *cam;
    uint32_t r = ptz(h, &cam);
    if (r != OK)
        return r;
    if (!a || (a->dwSetFlag & ~0x0f) || (a->dwSetFlag & 1 && a->dwPanPos >= 360) || (a->dwSetFlag & 2 && a->dwTiltPos > 90)
        || (a->dwSetFlag & 4 && a->dwZoomPos > 100) || (a->dwSetFlag & 8 && a->dwFocusPos > 100))
        return InvalidParam;
    if (a->dwSetFlag & 1)
        cam->pan = a->dwPanPos;
    if (a->dwSetFlag & 2)
        cam->tilt = a->dwTiltPos;
    if (a->dwSetFlag & 4)
        cam->zoom = a->dwZoomPos;
    if (a->dwSetFlag & 8)
        cam->focus = a->dwFocusPos;
    return OK;
}

/* Voice chat. Capturing a target hands over one second of its channel's audio. */
static uint32_t voice(int h, Conn **c, const DVRVoiceTarget *t)
{
    uint32_t r = site(h, c);
    if (r != OK)
        return r;
    if (!(*c)->voice)
        return NotOpened;
    if (t && (t->nTargetType < 1 || t->nTargetType > 3 || t->nTargetAudioNo < 0 || t->nTargetAudioNo >= NAUDIO
            || (t->nTargetType == 3 && bad_cam(t->nTargetCameraNo))))
        return InvalidParam;
    return OK;
}

uint32_t DVRVoiceChatOpen(int h, DVRVoiceChatOpenParam *p)
{
    Conn *c;
    uint32_t r = voice(h, &c, NULL);
    if (r != NotOpened)
        return r == OK ? AlreadyOpen : r;
    if (!p)
        return InvalidParam;
    c->vcb = p->callback;
    c->vinst = p->dwUserInstance;
    p->nAudioChannelCount = NAUDIO;
    p->supportedAudioDeviceTypes = 0x17777;
    p->dwCaps2 = 0;
    pcm_format(&p->TalkWaveFormat);
    c->voice = 1;
    return OK;
}

uint32_t DVRVoiceChatClose(int h)
{
    Conn *c;
    uint32_t r = voice(h, &c, NULL);
    DVRVoiceChatNotify n = { sizeof n, 1, 0, 0 };
    if (r != OK)
        return r;
    c->voice = c->listening = 0;
    c->capturing = 0;
    if (c->vcb)
        c->vcb((void *)(intptr_t)h, 2, &n, c->vinst);
    return OK;
}

uint32_t DVRVoiceCaptureStart(int h, const DVRVoiceTargetParam *p)
{
    Conn *c;
    uint32_t r = voice(h, &c, p ? &p->target : NULL);
    DVRVoiceChatRecvData d;
    int16_t pcm[AUDIO_RATE];
    time_t now = time(NULL);
    struct tm tm;
    if (r != OK || !p)
        return r != OK ? r : InvalidParam;
    if (c->capturing & (1u << p->target.nTargetAudioNo))
        return AlreadyInUse;
    c->capturing |= 1u << p->target.nTargetAudioNo;
    tone(p->target.nTargetAudioNo, now, pcm, AUDIO_RATE);
    localtime_r(&now, &tm);
    memset(&d, 0, sizeof d);
    d.cbSize = sizeof d;
    to_st(now, &d.ServerTime);
    d.LocalTime = d.ServerTime;
    d.bDaylightSavingTime = tm.tm_isdst > 0;
    d.CaptureTarget = p->target;
    d.lpAudioData = pcm;
    d.dwAudioSize = sizeof pcm;
    pcm_format(&d.CaptureWaveFormat);
    if (c->vcb)
        c->vcb((void *)(intptr_t)h, 1, &d, c->vinst);
    return OK;
}

uint32_t DVRVoiceCaptureStop(int h, const DVRVoiceTargetParam *p)
{
    Conn *c;
    uint32_t r = voice(h, &c, p ? &p->target : NULL);
    if (r != OK || !p)
        return r != OK ? r : InvalidParam;
    if (!(c->capturing & (1u << p->target.nTargetAudioNo)))
        return NotStarted;
    c->capturing &= ~(1u << p->target.nTargetAudioNo);
    return OK;
}

uint32_t DVRVoiceListenStart(int h, const DVRVoiceTargetParam *p)
{
    Conn *c;
    uint32_t r = voice(h, &c, p ? &p->target : NULL);
    if (r != OK || !p)
        return r != OK ? r : InvalidParam;
    if (c->listening)
        return AlreadyInUse;
    c->listening = 1;
    return OK;
}

uint32_t DVRVoiceListenStop(int h, const void *p)
{
    Conn *c;
    uint32_t r = voice(h, &c, NULL);
    if (r != OK || !p)
        return r != OK ? r : InvalidParam;
    if (!c->listening)
        return NotStarted;
    c->listening = 0;
    return OK;
}

uint32_t DVRVoiceTalkSend(int h, const DVRVoiceTalkSendParam *p)
{
    Conn *c;
    uint32_t r = voice(h, &c, p ? &p->TalkTarget : NULL);
    if (r != OK || !p)
        return r != OK ? r : InvalidParam;
    return !p->lpPCMData || !p->dwPCMSize || p->dwPCMSize % 2 ? InvalidParam : OK;
}

/* Two-way audio runs a program of the caller's. */
extern char **environ;

uint32_t DVRTwowayAudioStart(int h, const char *path, int app)
{
    Conn *c;
    uint32_t r = site(h, &c);
    struct stat st;
    char port[16];
    char *argv[4];
    pid_t pid;
    (void)app;
    if (r != OK)
        return r;
    if (running(c->twoway))
        return AlreadyInUse;
    if (!path || stat(path, &st) || !S_ISREG(st.st_mode) || access(path, X_OK))
        return InvalidParam;
    snprintf(port, sizeof port, "%d", c->port);
    argv[0] = (char *)path;
    argv[1] = c->host;
    argv[2] = port;
    argv[3] = NULL;
    if (posix_spawn(&pid, path, NULL, NULL, argv, environ))
        return OperationFail;
    c->twoway = pid;
    return OK;
}

uint32_t DVRTwowayAudioStop(int h)
{
    Conn *c;
    uint32_t r = site(h, &c);
    if (r != OK)
        return r;
    if (c->twoway <= 0)
        return NotStarted;
    stop_program(c->twoway);
    c->twoway = 0;
    return OK;
}

/* Health check of the site named, from pCheckFrom or from the first frame. */
uint32_t DVRHealthCheckRun(int h, const char *ip, int port, const char *user, const char *pass, const SYSTEMTIME *from, uint32_t *size)
{
    Conn *c = find_conn(h);
    time_t now = time(NULL), t0 = from ? from_st(from) : rec_start();
    char a[32], b[32];
    size_t len;
    (void)pass;
    if (!loaded)
        return ModuleNotLoaded;
    if (!c)
        return InvalidHandle;
    if (!user || !*user)
        return UserError;
    if (!ip || !*ip || port <= 0 || port > 65535 || !size)
        return InvalidParam;
    if (t0 < rec_start())
        t0 = rec_start();
    format_time(t0, a, sizeof a);
    format_time(now, b, sizeof b);
    free(c->report);
    c->report = malloc(strlen(ip) + strlen(user) + 128 + NCAM * 128);
    len = sprintf(c->report, "Health check of %s:%d for %s\nFrom %s to %s\n", ip, port, user, a, b);
    for (int i = 0; i < NCAM; i++)
        len += sprintf(c->report + len, "Camera %02d (%s): signal OK, recorded %ld seconds\n", i + 1, cams[i].set.name,
            now >= t0 ? (long)(now - t0 + 1) : 0L);
    *size = (uint32_t)len + 1;
    return OK;
}

uint32_t DVRHealthCheckGetResult(int h, char *buf, uint32_t size)
{
    Conn *c = find_conn(h);
    if (!loaded)
        return ModuleNotLoaded;
    if (!c)
        return InvalidHandle;
    if (!c->report)
        return NotStarted;
    if (!buf || size < strlen(c->report) + 1)
        return InvalidParam;
    strcpy(buf, c->report);
    return OK;
}
