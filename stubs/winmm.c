/*
 * winmm.c: stand-in for the Windows multimedia library winmm.dll, built into libwinmm.dll.so.
 * It is not Windows and plays or records no sound: it has one input device, one output device
 * and one mixer, all inside this file. The input device records a 1 kHz tone in the PCM format
 * opened; the output device takes each buffer at once. Callbacks run inside the call that causes
 * them, and only CALLBACK_FUNCTION calls back (no window system, no events). Queued input headers
 * are kept by address, as a driver keeps them. The mixer has a speakers destination (volume,
 * mute) and a wave-in destination with a microphone source (volume). sndPlaySoundA only checks
 * the RIFF/WAVE image it is given. Left out: MIDI, aux devices and formats other than PCM.
 */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define NOERROR 0
#define BADDEVICEID 2
#define ALLOCATED 4
#define INVALHANDLE 5
#define NOMEM 7
#define NOTSUPPORTED 8
#define BADERRNUM 9
#define INVALFLAG 10
#define INVALPARAM 11
#define WAVERR_BADFORMAT 32
#define WAVERR_STILLPLAYING 33
#define WAVERR_UNPREPARED 34
#define WAVE_MAPPER 0xFFFFFFFFu
#define CALLBACK_FUNCTION 0x30000u
#define WHDR_DONE 0x01u
#define WHDR_PREPARED 0x02u
#define WHDR_INQUEUE 0x10u
#define WIM_OPEN 0x3BE
#define WIM_CLOSE 0x3BF
#define WIM_DATA 0x3C0
#define WOM_OPEN 0x3BB
#define WOM_CLOSE 0x3BC
#define WOM_DONE 0x3BD
#define MAXQUEUE 64
#define NMIXERHANDLE 8

#pragma pack(push, 1)
typedef struct {
    uint16_t wFormatTag, nChannels;
    uint32_t nSamplesPerSec, nAvgBytesPerSec;
    uint16_t nBlockAlign, wBitsPerSample, cbSize;
} WAVEFORMATEX;
#pragma pack(pop)

typedef struct {
    char *lpData;
    uint32_t dwBufferLength, dwBytesRecorded;
    void *dwUser;
    uint32_t dwFlags, dwLoops;
    void *lpNext;
    uint32_t reserved;
} WAVEHDR;

typedef void (*WaveProc)(int h, int msg, void *inst, void *p1, void *p2);

typedef struct {
    int open, handle, started, nq, next;
    WAVEFORMATEX fmt;
    WaveProc cb;
    void *inst;
    WAVEHDR *queue[MAXQUEUE];
    long sample;
    uint32_t volume;
} Wave;

static Wave wavein = { .next = 0x1001 }, waveout = { .next = 0x2001 };

/* Waveform audio. */
static uint32_t check_format(const WAVEFORMATEX *f)
{
    if (!f)
        return INVALPARAM;
    if (f->wFormatTag != 1 || f->nChannels < 1 || f->nChannels > 2 || (f->wBitsPerSample != 8 && f->wBitsPerSample != 16)
        || !f->nSamplesPerSec || f->nBlockAlign != f->nChannels * f->wBitsPerSample / 8
        || f->nAvgBytesPerSec != f->nSamplesPerSec * f->nBlockAlign)
        return WAVERR_BADFORMAT;
    return NOERROR;
}

static void notify(Wave *w, int msg, void *p1)
{
    if (w->cb)
        w->cb(w->handle, msg, w->inst, p1, NULL);
}

static uint32_t open_wave(Wave *w, int *h, uint32_t dev, const WAVEFORMATEX *f, WaveProc cb, void *inst, uint32_t flags, int msg)
{
    uint32_t r = check_format(f);
    if (dev != 0 && dev != WAVE_MAPPER)
        return BADDEVICEID;
    if (w->open)
        return ALLOCATED;
    if (r != NOERROR)
        return r;
    if (!h || ((flags & 0x70000u) == CALLBACK_FUNCTION && !cb))
        return INVALPARAM;
    w->open = 1;
    w->started = w->nq = 0;
    w->fmt = *f;
    w->cb = (flags & 0x70000u) == CALLBACK_FUNCTION ? cb : NULL;
    w->inst = inst;
    w->volume = 0xFFFFFFFFu;
    *h = w->handle = w->next++;
    notify(w, msg, NULL);
    return NOERROR;
}

static uint32_t check_header(Wave *w, int h, WAVEHDR *hdr, uint32_t size)
{
    if (!w->open || w->handle != h)
        return INVALHANDLE;
    return !hdr || size != sizeof(WAVEHDR) || !hdr->lpData ? INVALPARAM : NOERROR;
}

static uint32_t prepare(Wave *w, int h, WAVEHDR *hdr, uint32_t size)
{
    uint32_t r = check_header(w, h, hdr, size);
    if (r == NOERROR)
        hdr->dwFlags = (hdr->dwFlags | WHDR_PREPARED) & ~WHDR_DONE;
    return r;
}

static uint32_t unprepare(Wave *w, int h, WAVEHDR *hdr, uint32_t size)
{
    uint32_t r = check_header(w, h, hdr, size);
    if (r != NOERROR)
        return r;
    if (hdr->dwFlags & WHDR_INQUEUE)
        return WAVERR_STILLPLAYING;
    hdr->dwFlags &= ~WHDR_PREPARED;
    return NOERROR;
}

static uint32_t close_wave(Wave *w, int h, int msg)
{
    if (!w->open || w->handle != h)
        return INVALHANDLE;
    if (w->nq)
        return WAVERR_STILLPLAYING;
    notify(w, msg, NULL);
    w->open = 0;
    return NOERROR;
}

/* Hands back the first queued input buffer, filled with bytes of the tone. */
static void give_back(Wave *w, uint32_t bytes)
{
    WAVEHDR *hdr = w->queue[0];
    memmove(w->queue, w->queue + 1, sizeof(WAVEHDR *) * --w->nq);
    hdr->dwBytesRecorded = bytes;
    hdr->dwFlags = (hdr->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
    notify(w, WIM_DATA, hdr);
}

static void record(Wave *w)
{
    while (w->started && w->nq) {
        WAVEHDR *hdr = w->queue[0];
        uint32_t frames = hdr->dwBufferLength / w->fmt.nBlockAlign;
        char *p = hdr->lpData;
        for (uint32_t i = 0; i < frames; i++, w->sample++) {
            double s = sin(2 * M_PI * 1000.0 * w->sample / w->fmt.nSamplesPerSec);
            for (int c = 0; c < w->fmt.nChannels; c++) {
                if (w->fmt.wBitsPerSample == 8) {
                    *p++ = (char)(uint8_t)(128 + 100 * s);
                } else {
                    int16_t v = (int16_t)(10000 * s);
                    memcpy(p, &v, 2);
                    p += 2;
                }
            }
        }
        give_back(w, frames * w->fmt.nBlockAlign);
    }
}

uint32_t waveInOpen(int *h, uint32_t dev, const WAVEFORMATEX *f, WaveProc cb, void *inst, uint32_t flags)
{
    return open_wave(&wavein, h, dev, f, cb, inst, flags, WIM_OPEN);
}

uint32_t waveInPrepareHeader(int h, WAVEHDR *hdr, uint32_t size)
{
    return prepare(&wavein, h, hdr, size);
}

uint32_t waveInUnprepareHeader(int h, WAVEHDR *hdr, uint32_t size)
{
    return unprepare(&wavein, h, hdr, size);
}

uint32_t waveInAddBuffer(int h, WAVEHDR *hdr, uint32_t size)
{
    uint32_t r = check_header(&wavein, h, hdr, size);
    if (r != NOERROR)
        return r;
    if (!(hdr->dwFlags & WHDR_PREPARED))
        return WAVERR_UNPREPARED;
    if (hdr->dwFlags & WHDR_INQUEUE)
        return WAVERR_STILLPLAYING;
    if (wavein.nq == MAXQUEUE)
        return NOMEM;
    hdr->dwFlags = (hdr->dwFlags | WHDR_INQUEUE) & ~WHDR_DONE;
    hdr->dwBytesRecorded = 0;
    wavein.queue[wavein.nq++] = hdr;
    record(&wavein);
    return NOERROR;
}

static uint32_t set_started(int h, int started)
{
    if (!wavein.open || wavein.handle != h)
        return INVALHANDLE;
    wavein.started = started;
    record(&wavein);
    return NOERROR;
}

uint32_t waveInStart(int h)
{
    return set_started(h, 1);
}

uint32_t waveInStop(int h)
{
    return set_started(h, 0);
}

uint32_t waveInReset(int h)
{
    uint32_t r = set_started(h, 0);
    while (r == NOERROR && wavein.nq)
        give_back(&wavein, 0);
    return r;
}

uint32_t waveInClose(int h)
{
    return close_wave(&wavein, h, WIM_CLOSE);
}

uint32_t waveOutOpen(int *h, uint32_t dev, const WAVEFORMATEX *f, WaveProc cb, void *inst, uint32_t flags)
{
    return open_wave(&waveout, h, dev, f, cb, inst, flags, WOM_OPEN);
}

uint32_t waveOutPrepareHeader(int h, WAVEHDR *hdr, uint32_t size)
{
    return prepare(&waveout, h, hdr, size);
}

uint32_t waveOutUnprepareHeader(int h, WAVEHDR *hdr, uint32_t size)
{
    return unprepare(&waveout, h, hdr, size);
}

uint32_t waveOutWrite(int h, WAVEHDR *hdr, uint32_t size)
{
    uint32_t r = check_header(&waveout, h, hdr, size);
    if (r != NOERROR)
        return r;
    if (!(hdr->dwFlags & WHDR_PREPARED))
        return WAVERR_UNPREPARED;
    hdr->dwFlags = (hdr->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
    notify(&waveout, WOM_DONE, hdr);
    return NOERROR;
}

uint32_t waveOutReset(int h)
{
    return waveout.open && waveout.handle == h ? NOERROR : INVALHANDLE;
}

uint32_t waveOutSetVolume(int h, uint32_t volume)
{
    if (!waveout.open || waveout.handle != h)
        return INVALHANDLE;
    waveout.volume = volume;
    return NOERROR;
}

uint32_t waveOutGetVolume(int h, uint32_t *volume)
{
    if (!waveout.open || waveout.handle != h)
        return INVALHANDLE;
    if (!volume)
        return INVALPARAM;
    *volume = waveout.volume;
    return NOERROR;
}

uint32_t waveOutClose(int h)
{
    return close_wave(&waveout, h, WOM_CLOSE);
}

/* Error text. */
static const char *const errors[] = {
    "The specified command was carried out.", "Undefined external error.",
    "A device ID has been used that is out of range for your system.", "The driver was not enabled.",
    "The specified device is already in use.", "The device handle is invalid.",
    "There is no driver installed on your system.", "There is not enough memory available for this task.",
    "This function is not supported.", "An error number was specified that is not defined in the system.",
    "An invalid flag was passed to a system function.", "An invalid parameter was passed to a system function.",
    "The handle is being used simultaneously on another thread.", "The specified alias was not found.",
    "The registry database is corrupt.", "The specified registry key was not found.",
    "The registry could not be opened or could not be read.", "The registry could not be written to.",
    "The registry could not be deleted from.", "The specified registry key value was not found.",
    "The driver did not generate a valid callback."
};
static const char *const wave_errors[] = {
    "The specified format is not supported or cannot be translated.",
    "Cannot perform this operation while media data is still playing.",
    "The wave header was not prepared."
};

uint32_t waveOutGetErrorText(uint32_t code, char *text, uint32_t cch)
{
    const char *msg = code <= 20 ? errors[code] : code >= 32 && code <= 34 ? wave_errors[code - 32] : NULL;
    if (!msg)
        return BADERRNUM;
    if (!text || !cch)
        return INVALPARAM;
    snprintf(text, cch, "%s", msg);
    return NOERROR;
}

/* sndPlaySoundA: checks a RIFF/WAVE image of PCM with a data chunk. */
static uint32_t le32(const uint8_t *p)
{
    return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24;
}

static int valid_wave(const uint8_t *p, size_t len)
{
    int fmt = 0, data = 0;
    size_t end, at = 12;
    if (len < 12 || memcmp(p, "RIFF", 4) || memcmp(p + 8, "WAVE", 4) || (end = le32(p + 4) + 8) > len)
        return 0;
    while (at + 8 <= end) {
        uint32_t size = le32(p + at + 4);
        if (at + 8 + size > end)
            return 0;
        if (!memcmp(p + at, "fmt ", 4) && size >= 16) {
            WAVEFORMATEX f;
            memcpy(&f, p + at + 8, 16);
            f.cbSize = 0;
            fmt = check_format(&f) == NOERROR;
        }
        data |= !memcmp(p + at, "data", 4);
        at += 8 + size + (size & 1);
    }
    return fmt && data;
}

static int valid_file(const char *name)
{
    FILE *f = fopen(name, "rb");
    uint8_t *p;
    long len;
    int ok;
    if (!f)
        return 0;
    fseek(f, 0, SEEK_END);
    len = ftell(f);
    rewind(f);
    p = malloc(len > 0 ? len : 1);
    ok = len > 0 && fread(p, 1, len, f) == (size_t)len && valid_wave(p, len);
    free(p);
    fclose(f);
    return ok;
}

int sndPlaySoundA(const char *sound, int flags)
{
    if (!sound)
        return 1;
    if (flags & 0x0004)
        return memcmp(sound, "RIFF", 4) ? 0 : valid_wave((const uint8_t *)sound, le32((const uint8_t *)sound + 4) + 8);
    return valid_file(sound);
}

/* The mixer. */
#pragma pack(push, 4)
typedef struct { uint16_t wMid, wPid; int32_t vDriverVersion; char szPname[32]; uint32_t fdwSupport, cDestinations; } MIXERCAPS;
#pragma pack(push, 2)
typedef struct { uint32_t dwType, dwDeviceID; uint16_t wMid, wPid; uint32_t vDriverVersion; char szPname[32]; } MIXERLINETARGET;
#pragma pack(pop)
typedef struct {
    uint32_t cbStruct, dwDestination, dwSource, dwLineID, fdwLine;
    void *dwUser;
    uint32_t dwComponentType, cChannels, cConnections, cControls;
    char szShortName[16], szName[64];
    MIXERLINETARGET Target;
} MIXERLINE;
typedef struct {
    uint32_t cbStruct, dwControlID, dwControlType, fdwControl, cMultipleItems;
    char szShortName[16], szName[64];
    int32_t lMinimum, lMaximum;
    uint32_t reservedBounds[4], cSteps, reservedMetrics[5];
} MIXERCONTROL;
typedef struct { uint32_t cbStruct, dwLineID, dwControl, cControls, cbmxctrl; MIXERCONTROL *pamxctrl; } MIXERLINECONTROLS;
typedef struct { uint32_t cbStruct, dwControlID, cChannels; void *hwndOwner; uint32_t cbDetails; uint32_t *paDetails; } MIXERCONTROLDETAILS;
#pragma pack(pop)

#define LINE_SOURCE 0x80000000u
#define LINE_ACTIVE 0x00000001u
#define CT_VOLUME 0x50030001u
#define CT_MUTE 0x20010002u

typedef struct { uint32_t dest, src, id, flags, type, channels, connections, controls, target; const char *shortname, *name; } Line;
typedef struct { uint32_t id, line, type; const char *shortname, *name; int32_t max; } Control;

static const Line lines[] = {
    { 0, 0, 0x00000000, LINE_ACTIVE, 4, 2, 0, 2, 1, "Speakers", "Speakers" },
    { 1, 0, 0x00000001, LINE_ACTIVE, 7, 1, 1, 0, 2, "Recording", "Recording Control" },
    { 1, 0, 0x00010001, LINE_SOURCE | LINE_ACTIVE, 0x1003, 1, 0, 1, 2, "Mic", "Microphone" }
};
static const Control controls[] = {
    { 1, 0x00000000, CT_VOLUME, "Volume", "Speakers Volume", 0xFFFF },
    { 2, 0x00000000, CT_MUTE, "Mute", "Speakers Mute", 1 },
    { 3, 0x00010001, CT_VOLUME, "Volume", "Microphone Volume", 0xFFFF }
};
static uint32_t values[] = { 0xC000, 0, 0x8000 };
static int mixers[NMIXERHANDLE], next_mixer = 0x3001;

static int mixer_open(int h)
{
    for (int i = 0; h && i < NMIXERHANDLE; i++)
        if (mixers[i] == h)
            return 1;
    return 0;
}

/* Checks the object that a MIXER_OBJECTF value in the top four bits of flags says h is. */
static uint32_t mixer_object(int h, uint32_t flags)
{
    switch (flags & 0xF0000000u) {
    case 0x00000000u: case 0x10000000u: case 0x20000000u:
        return h == 0 ? NOERROR : BADDEVICEID;
    case 0x80000000u:
        return mixer_open(h) ? NOERROR : INVALHANDLE;
    case 0x90000000u:
        return waveout.open && waveout.handle == h ? NOERROR : INVALHANDLE;
    case 0xA0000000u:
        return wavein.open && wavein.handle == h ? NOERROR : INVALHANDLE;
    default:
        return INVALFLAG;
    }
}

uint32_t mixerGetNumDevs(void)
{
    return 1;
}

uint32_t mixerGetDevCaps(int id, MIXERCAPS *caps, uint32_t size)
{
    if (id != 0 && !mixer_open(id))
        return BADDEVICEID;
    if (!caps || size != sizeof *caps)
        return INVALPARAM;
    memset(caps, 0, sizeof *caps);
    caps->wMid = caps->wPid = 1;
    caps->vDriverVersion = 0x0100;
    strcpy(caps->szPname, "Stand-in Mixer");
    caps->cDestinations = 2;
    return NOERROR;
}

uint32_t mixerOpen(int *h, uint32_t id, void *cb, void *inst, uint32_t flags)
{
    uint32_t r = mixer_object((int)id, flags);
    (void)cb;
    (void)inst;
    if (r != NOERROR)
        return r;
    if (!h)
        return INVALPARAM;
    for (int i = 0; i < NMIXERHANDLE; i++) {
        if (!mixers[i]) {
            *h = mixers[i] = next_mixer++;
            return NOERROR;
        }
    }
    return NOMEM;
}

uint32_t mixerClose(int h)
{
    for (int i = 0; h && i < NMIXERHANDLE; i++) {
        if (mixers[i] == h) {
            mixers[i] = 0;
            return NOERROR;
        }
    }
    return INVALHANDLE;
}

static const Line *find_line(const MIXERLINE *ml, uint32_t query)
{
    for (size_t i = 0; i < sizeof lines / sizeof lines[0]; i++) {
        const Line *l = &lines[i];
        int source = (l->flags & LINE_SOURCE) != 0;
        if ((query == 0 && !source && l->dest == ml->dwDestination)
            || (query == 1 && source && l->dest == ml->dwDestination && l->src == ml->dwSource)
            || (query == 2 && l->id == ml->dwLineID) || (query == 3 && l->type == ml->dwComponentType)
            || (query == 4 && l->target == ml->Target.dwType))
            return l;
    }
    return NULL;
}

uint32_t mixerGetLineInfo(int h, MIXERLINE *ml, uint32_t flags)
{
    uint32_t r = mixer_object(h, flags), query = flags & 0x0F;
    const Line *l;
    if (r != NOERROR)
        return r;
    if (query > 4)
        return INVALFLAG;
    if (!ml || ml->cbStruct != sizeof *ml || !(l = find_line(ml, query)))
        return INVALPARAM;
    memset((char *)ml + sizeof ml->cbStruct, 0, sizeof *ml - sizeof ml->cbStruct);
    ml->dwDestination = l->dest;
    ml->dwSource = l->src;
    ml->dwLineID = l->id;
    ml->fdwLine = l->flags;
    ml->dwComponentType = l->type;
    ml->cChannels = l->channels;
    ml->cConnections = l->connections;
    ml->cControls = l->controls;
    strcpy(ml->szShortName, l->shortname);
    strcpy(ml->szName, l->name);
    ml->Target.dwType = l->target;
    ml->Target.wMid = ml->Target.wPid = 1;
    ml->Target.vDriverVersion = 0x0100;
    strcpy(ml->Target.szPname, l->target == 1 ? "Stand-in Output" : "Stand-in Input");
    return NOERROR;
}

static void fill_control(const Control *c, MIXERCONTROL *mc)
{
    memset(mc, 0, sizeof *mc);
    mc->cbStruct = sizeof *mc;
    mc->dwControlID = c->id;
    mc->dwControlType = c->type;
    mc->fdwControl = 1;
    strcpy(mc->szShortName, c->shortname);
    strcpy(mc->szName, c->name);
    mc->lMaximum = c->max;
    mc->cSteps = c->type == CT_VOLUME ? 0xFFFF : 0;
}

/* Query 0 lists all of a line's controls, 1 finds one by ID, 2 one of the line's by type. */
uint32_t mixerGetLineControls(int h, MIXERLINECONTROLS *mlc, uint32_t flags)
{
    uint32_t r = mixer_object(h, flags), query = flags & 0x0F, n = 0;
    if (r != NOERROR)
        return r;
    if (query > 2)
        return INVALFLAG;
    if (!mlc || mlc->cbStruct != sizeof *mlc || mlc->cbmxctrl != sizeof(MIXERCONTROL) || !mlc->pamxctrl
        || (query != 0 && mlc->cControls != 1))
        return INVALPARAM;
    for (size_t i = 0; i < sizeof controls / sizeof controls[0]; i++) {
        const Control *c = &controls[i];
        if ((query == 0 && c->line == mlc->dwLineID) || (query == 1 && c->id == mlc->dwControl)
            || (query == 2 && c->line == mlc->dwLineID && c->type == mlc->dwControl)) {
            if (n == mlc->cControls)
                return INVALPARAM;
            fill_control(c, &mlc->pamxctrl[n++]);
            if (query == 1)
                mlc->dwLineID = c->line;
            if (query != 0)
                break;
        }
    }
    return n && n == mlc->cControls ? NOERROR : INVALPARAM;
}

/* The control that details name, or -1 where the details are not a value query it can take. */
static int detail_control(int h, const MIXERCONTROLDETAILS *d, uint32_t flags, uint32_t *err)
{
    if ((*err = mixer_object(h, flags)) != NOERROR)
        return -1;
    *err = (flags & 0x0F) == 0 ? INVALPARAM : (flags & 0x0F) == 1 ? NOTSUPPORTED : INVALFLAG;
    if ((flags & 0x0F) != 0 || !d || d->cbStruct != sizeof *d || d->cbDetails != 4 || !d->paDetails || !d->cChannels)
        return -1;
    for (int i = 0; i < (int)(sizeof controls / sizeof controls[0]); i++)
        if (controls[i].id == d->dwControlID)
            return d->cChannels <= (controls[i].line == 0 ? 2u : 1u) ? i : -1;
    return -1;
}

uint32_t mixerGetControlDetails(int h, MIXERCONTROLDETAILS *d, uint32_t flags)
{
    uint32_t r;
    int i = detail_control(h, d, flags, &r);
    if (i < 0)
        return r;
    for (uint32_t c = 0; c < d->cChannels; c++)
        d->paDetails[c] = values[i];
    return NOERROR;
}

uint32_t mixerSetControlDetails(int h, MIXERCONTROLDETAILS *d, uint32_t flags)
{
    uint32_t r;
    int i = detail_control(h, d, flags, &r);
    if (i < 0)
        return r;
    if (d->paDetails[0] > (uint32_t)controls[i].max)
        return INVALPARAM;
    values[i] = d->paDetails[0];
    return NOERROR;
}
