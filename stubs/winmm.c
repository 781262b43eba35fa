/*
 * Stand-in for Windows' winmm.dll MIDI API, for running Purentro's player code off Windows.
 * It is a device, not a synthesizer: one MIDI output and one MIDI input device.
 * The output records what is sent to it (short messages, volume changes and long messages, in the
 * order sent); the input keeps the callback given on open. Two calls are for tests only:
 * winmm_stub_take() hands over (and forgets) what has been sent, and winmm_stub_receive() delivers a
 * message to the open input's callback as MM_MIM_DATA.
 * Built as libwinmm.so by the test project; the signatures are those of PrilaLor's Win32MIDI.
 */
#include <pthread.h>
#include <stdint.h>
#include <string.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_INVALHANDLE 5
#define MIDICAPS_VOLUME 0x0001
#define MHDR_DONE 0x00000001
#define MM_MIM_DATA 0x3C3

enum { SENT_SHORT = 1, SENT_VOLUME = 2, SENT_LONG = 3, SENT_BYTE = 4 };

typedef struct {
    char *lpData;
    uint32_t dwBufferLength;
    uint32_t dwBytesRecorded;
    void *dwUser;
    uint32_t dwFlags;
    void *lpNext;
    void *reserved;
    uint32_t dwOffset;
    void *dwReserved;
} MIDIHDR;

typedef struct {
    uint16_t wMid;
    uint16_t wPid;
    uint32_t vDriverVersion;
    uint16_t szPname[32];
    uint32_t dwSupport;
} MIDIINCAPS;

typedef struct {
    uint16_t wMid;
    uint16_t wPid;
    uint32_t vDriverVersion;
    uint16_t szPname[32];
    uint16_t wTechnology;
    uint16_t wVoices;
    int16_t wNotes;
    uint16_t wChannelMask;
    uint32_t dwSupport;
} MIDIOUTCAPS;

typedef void (*MidiInProc)(void *handle, uint32_t msg, uint32_t instance, uint32_t param1, uint32_t param2);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static uint32_t sent[65536][2];
static int sent_count;
static int out_open;
static int in_open;
static int in_started;
static MidiInProc in_callback;
static void *in_instance;

/* the handles are the addresses of these two */
static int out_device;
static int in_device;

static void record(uint32_t kind, uint32_t value)
{
    if (sent_count < (int)(sizeof(sent) / sizeof(sent[0]))) {
        sent[sent_count][0] = kind;
        sent[sent_count][1] = value;
        sent_count++;
    }
}

static void name(uint16_t *to, const char *from)
{
    int i;
    for (i = 0; from[i] != '\0' && i < 31; i++)
        to[i] = (uint16_t)from[i];
    to[i] = 0;
}

uint32_t midiOutGetNumDevs(void) { return 1; }

uint32_t midiInGetNumDevs(void) { return 1; }

uint32_t midiOutGetDevCapsW(uint32_t id, MIDIOUTCAPS *caps, uint32_t size)
{
    if (id != 0)
        return MMSYSERR_BADDEVICEID;
    memset(caps, 0, size < sizeof(*caps) ? size : sizeof(*caps));
    name(caps->szPname, "Stand-in MIDI Out");
    caps->dwSupport = MIDICAPS_VOLUME;
    return MMSYSERR_NOERROR;
}

uint32_t midiInGetDevCapsW(uint32_t id, MIDIINCAPS *caps, uint32_t size)
{
    if (id != 0)
        return MMSYSERR_BADDEVICEID;
    memset(caps, 0, size < sizeof(*caps) ? size : sizeof(*caps));
    name(caps->szPname, "Stand-in MIDI In");
    return MMSYSERR_NOERROR;
}

uint32_t midiOutOpen(void **handle, uint32_t id, void *callback, void *instance, uint32_t flags)
{
    (void)callback; (void)instance; (void)flags;
    if (id != 0)
        return MMSYSERR_BADDEVICEID;
    pthread_mutex_lock(&lock);
    out_open = 1;
    pthread_mutex_unlock(&lock);
    *handle = &out_device;
    return MMSYSERR_NOERROR;
}

uint32_t midiOutClose(void *handle)
{
    if (handle != &out_device)
        return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&lock);
    out_open = 0;
    pthread_mutex_unlock(&lock);
    return MMSYSERR_NOERROR;
}

uint32_t midiOutReset(void *handle)
{
    return handle == &out_device ? MMSYSERR_NOERROR : MMSYSERR_INVALHANDLE;
}

uint32_t midiOutShortMsg(void *handle, uint32_t msg)
{
    if (handle != &out_device || !out_open)
        return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&lock);
    record(SENT_SHORT, msg);
    pthread_mutex_unlock(&lock);
    return MMSYSERR_NOERROR;
}

uint32_t midiOutSetVolume(void *handle, uint32_t volume)
{
    if (handle != &out_device || !out_open)
        return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&lock);
    record(SENT_VOLUME, volume);
    pthread_mutex_unlock(&lock);
    return MMSYSERR_NOERROR;
}

uint32_t midiOutPrepareHeader(void *handle, MIDIHDR *header, uint32_t size)
{
    (void)header; (void)size;
    return handle == &out_device ? MMSYSERR_NOERROR : MMSYSERR_INVALHANDLE;
}

uint32_t midiOutUnprepareHeader(void *handle, MIDIHDR *header, uint32_t size)
{
    (void)header; (void)size;
    return handle == &out_device ? MMSYSERR_NOERROR : MMSYSERR_INVALHANDLE;
}

uint32_t midiOutLongMsg(void *handle, MIDIHDR *header, uint32_t size)
{
    uint32_t i;
    (void)size;
    if (handle != &out_device || !out_open)
        return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&lock);
    record(SENT_LONG, header->dwBufferLength);
    for (i = 0; i < header->dwBufferLength; i++)
        record(SENT_BYTE, (unsigned char)header->lpData[i]);
    pthread_mutex_unlock(&lock);
    header->dwFlags |= MHDR_DONE;
    return MMSYSERR_NOERROR;
}

uint32_t midiInOpen(void **handle, uint32_t id, void *callback, void *instance, uint32_t flags)
{
    (void)flags;
    if (id != 0)
        return MMSYSERR_BADDEVICEID;
    pthread_mutex_lock(&lock);
    in_open = 1;
    in_started = 0;
    in_callback = (MidiInProc)callback;
    in_instance = instance;
    pthread_mutex_unlock(&lock);
    *handle = &in_device;
    return MMSYSERR_NOERROR;
}

uint32_t midiInStart(void *handle)
{
    if (handle != &in_device || !in_open)
        return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&lock);
    in_started = 1;
    pthread_mutex_unlock(&lock);
    return MMSYSERR_NOERROR;
}

uint32_t midiInStop(void *handle)
{
    if (handle != &in_device)
        return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&lock);
    in_started = 0;
    pthread_mutex_unlock(&lock);
    return MMSYSERR_NOERROR;
}

uint32_t midiInReset(void *handle)
{
    return midiInStop(handle);
}

uint32_t midiInClose(void *handle)
{
    if (handle != &in_device)
        return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&lock);
    in_open = 0;
    in_started = 0;
    in_callback = 0;
    pthread_mutex_unlock(&lock);
    return MMSYSERR_NOERROR;
}

/* Tests only: copies up to max records (kind, value) of what has been sent, and forgets them. */
int winmm_stub_take(uint32_t *records, int max)
{
    int count;
    pthread_mutex_lock(&lock);
    count = sent_count < max ? sent_count : max;
    memcpy(records, sent, sizeof(uint32_t) * 2 * count);
    memmove(sent, sent[count], sizeof(uint32_t) * 2 * (sent_count - count));
    sent_count -= count;
    pthread_mutex_unlock(&lock);
    return count;
}

/* Tests only: delivers a short message to the open, started input; 0 when no input listens. */
int winmm_stub_receive(uint32_t msg)
{
    MidiInProc callback;
    void *instance;
    pthread_mutex_lock(&lock);
    callback = (in_open && in_started) ? in_callback : 0;
    instance = in_instance;
    pthread_mutex_unlock(&lock);
    if (callback == 0)
        return 0;
    callback(&in_device, MM_MIM_DATA, (uint32_t)(uintptr_t)instance, msg, 0);
    return 1;
}
