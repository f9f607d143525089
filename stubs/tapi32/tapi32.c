/*
 * STAND-IN for tapi32.dll, the Windows TAPI 2 line API, with the telephony device behind it.
 * Neither exists here. Only the functions that ALVORIA.TI.Tapi2Wrapper calls, with TAPI's own
 * names, structures and messages; handles are 32-bit values as in TAPI.
 *
 * Setting: TAPI32_LINES names the lines, separated by commas ("ISDN 1,Analog 2"); unset, there
 * are none. A dialled call goes through DIALTONE, DIALING, PROCEEDING, RINGBACK and CONNECTED,
 * and its call info holds the dialled number. tapi32OfferCall(deviceID, number, name) offers an
 * incoming call on an open line (LINE_APPNEWCALL, then OFFERING), for tests and tries.
 * Built by the README's build command into libtapi32.so, which Mono loads for "tapi32.dll".
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <errno.h>

typedef uint32_t DWORD;
typedef uintptr_t DWORD_PTR;
typedef int32_t LONG;

#define LINEERR_BADDEVICEID             0x80000002
#define LINEERR_INVALADDRESS            0x80000007
#define LINEERR_INCOMPATIBLEAPIVERSION  0x8000000C
#define LINEERR_INVALAPPHANDLE          0x80000015
#define LINEERR_INVALCALLHANDLE         0x80000018
#define LINEERR_INVALLINEHANDLE         0x8000002B
#define LINEERR_INVALPOINTER            0x80000035
#define LINEERR_OPERATIONFAILED         0x80000048
#define LINEERR_STRUCTURETOOSMALL       0x8000004D
#define LINEERR_UNINITIALIZED           0x80000049

#define LINE_CALLSTATE 2
#define LINE_REPLY 12
#define LINE_APPNEWCALL 23
#define LINECALLSTATE_OFFERING 0x2
#define LINECALLSTATE_DIALTONE 0x8
#define LINECALLSTATE_DIALING 0x10
#define LINECALLSTATE_RINGBACK 0x20
#define LINECALLSTATE_CONNECTED 0x100
#define LINECALLSTATE_PROCEEDING 0x200
#define LINECALLPRIVILEGE_OWNER 0x4
#define LINEINITIALIZEEXOPTION_USEEVENT 2
#define STRINGFORMAT_ASCII 1
#define LINEMEDIAMODE_INTERACTIVEVOICE 0x4
#define LINEBEARERMODE_VOICE 0x1
#define API_LOW 0x00010004
#define API_HIGH 0x00020002

typedef struct { DWORD hDevice, dwMessageID; DWORD_PTR dwCallbackInstance, dwParam1, dwParam2, dwParam3; } LINEMESSAGE;
typedef struct { DWORD dwTotalSize, dwNeededSize, dwUsedSize, dwOptions; void *hEvent; DWORD dwCompletionKey; } LINEINITIALIZEEXPARAMS;
typedef struct { DWORD dwExtensionID0, dwExtensionID1, dwExtensionID2, dwExtensionID3; } LINEEXTENSIONID;

#define MAX_LINES 16
#define MAX_CALLS 64
#define QUEUE 256
#define APP_HANDLE 0x10
#define LINE_BASE 0x100
#define CALL_BASE 0x1000

typedef struct { char name[64]; int open; DWORD privileges; DWORD_PTR instance; } line_t;
typedef struct { int used, line; char caller[64], callerName[64], called[64], connected[64]; DWORD state; } call_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t posted = PTHREAD_COND_INITIALIZER;
static int initialized, nlines, head, count;
static DWORD nextRequest = 1;
static line_t lines[MAX_LINES];
static call_t calls[MAX_CALLS];
static LINEMESSAGE queue[QUEUE];

static void post(DWORD device, DWORD msg, DWORD_PTR instance, DWORD_PTR p1, DWORD_PTR p2, DWORD_PTR p3)
{
    if (count == QUEUE) return;
    LINEMESSAGE *m = &queue[(head + count++) % QUEUE];
    m->hDevice = device; m->dwMessageID = msg; m->dwCallbackInstance = instance;
    m->dwParam1 = p1; m->dwParam2 = p2; m->dwParam3 = p3;
    pthread_cond_broadcast(&posted);
}

static void set_state(int c, DWORD state)
{
    calls[c].state = state;
    post(CALL_BASE + c, LINE_CALLSTATE, lines[calls[c].line].instance, state, 0, LINECALLPRIVILEGE_OWNER);
}

static int new_call(int line)
{
    for (int c = 0; c < MAX_CALLS; c++)
        if (!calls[c].used) { memset(&calls[c], 0, sizeof calls[c]); calls[c].used = 1; calls[c].line = line; return c; }
    return -1;
}

static int line_of(DWORD hLine)
{
    int l = (int)hLine - LINE_BASE;
    return (l >= 0 && l < nlines && lines[l].open) ? l : -1;
}

static int call_of(DWORD hCall)
{
    int c = (int)hCall - CALL_BASE;
    return (c >= 0 && c < MAX_CALLS && calls[c].used) ? c : -1;
}

LONG lineInitializeExA(DWORD *lphLineApp, void *hInstance, void *callback, const char *appName,
                       DWORD *lpdwNumDevs, DWORD *lpdwAPIVersion, LINEINITIALIZEEXPARAMS *params)
{
    if (!lphLineApp || !lpdwNumDevs || !lpdwAPIVersion || !params) return LINEERR_INVALPOINTER;
    if (params->dwTotalSize < sizeof *params) return LINEERR_STRUCTURETOOSMALL;
    pthread_mutex_lock(&lock);
    nlines = 0; head = count = 0;
    memset(lines, 0, sizeof lines); memset(calls, 0, sizeof calls);
    const char *names = getenv("TAPI32_LINES");
    while (names && *names && nlines < MAX_LINES) {
        size_t n = strcspn(names, ",");
        size_t k = n < sizeof lines[0].name - 1 ? n : sizeof lines[0].name - 1;
        memcpy(lines[nlines].name, names, k);
        lines[nlines++].name[k] = 0;
        names += n + (names[n] == ',');
    }
    initialized = 1;
    pthread_mutex_unlock(&lock);
    *lphLineApp = APP_HANDLE;
    *lpdwNumDevs = nlines;
    *lpdwAPIVersion = API_HIGH;
    params->dwUsedSize = sizeof *params;
    params->hEvent = (void *)1;
    return 0;
}

LONG lineShutdown(DWORD hLineApp)
{
    if (hLineApp != APP_HANDLE || !initialized) return LINEERR_INVALAPPHANDLE;
    pthread_mutex_lock(&lock);
    initialized = 0; nlines = 0; count = 0;
    pthread_cond_broadcast(&posted);
    pthread_mutex_unlock(&lock);
    return 0;
}

LONG lineNegotiateAPIVersion(DWORD hLineApp, DWORD dwDeviceID, DWORD low, DWORD high,
                             DWORD *lpdwAPIVersion, LINEEXTENSIONID *ext)
{
    if (hLineApp != APP_HANDLE || !initialized) return LINEERR_INVALAPPHANDLE;
    if (dwDeviceID >= (DWORD)nlines) return LINEERR_BADDEVICEID;
    if (high < API_LOW || low > API_HIGH) return LINEERR_INCOMPATIBLEAPIVERSION;
    *lpdwAPIVersion = high < API_HIGH ? high : API_HIGH;
    if (ext) memset(ext, 0, sizeof *ext);
    return 0;
}

/* Copies s behind the fixed part of a variable-size structure and sets its size and offset. */
static void put_string(unsigned char *base, DWORD total, DWORD *used, DWORD *needed, DWORD *size, DWORD *offset, const char *s)
{
    DWORD n = (DWORD)strlen(s) + 1;
    *needed += n;
    if (*used + n > total) { *size = 0; *offset = 0; return; }
    memcpy(base + *used, s, n);
    *size = n; *offset = *used; *used += n;
}

/* LINEDEVCAPS: the DWORDs from dwTotalSize to dwMediaModes, at TAPI's offsets. */
LONG lineGetDevCapsA(DWORD hLineApp, DWORD dwDeviceID, DWORD apiVersion, DWORD extVersion, DWORD *caps)
{
    if (hLineApp != APP_HANDLE || !initialized) return LINEERR_INVALAPPHANDLE;
    if (dwDeviceID >= (DWORD)nlines) return LINEERR_BADDEVICEID;
    if (!caps) return LINEERR_INVALPOINTER;
    DWORD total = caps[0], fixed = 16 * sizeof(DWORD);
    if (total < fixed) return LINEERR_STRUCTURETOOSMALL;
    memset((unsigned char *)caps + sizeof(DWORD), 0, fixed - sizeof(DWORD));
    DWORD used = fixed, needed = fixed;
    put_string((unsigned char *)caps, total, &used, &needed, &caps[3], &caps[4], "TAPI32 stand-in");
    put_string((unsigned char *)caps, total, &used, &needed, &caps[5], &caps[6], "no switch");
    caps[7] = 1000 + dwDeviceID;                         /* dwPermanentLineID */
    put_string((unsigned char *)caps, total, &used, &needed, &caps[8], &caps[9], lines[dwDeviceID].name);
    caps[10] = STRINGFORMAT_ASCII;
    caps[12] = 1;                                        /* dwNumAddresses */
    caps[13] = LINEBEARERMODE_VOICE;
    caps[15] = LINEMEDIAMODE_INTERACTIVEVOICE;
    caps[1] = needed; caps[2] = used;
    return 0;
}

LONG lineOpenA(DWORD hLineApp, DWORD dwDeviceID, DWORD *lphLine, DWORD apiVersion, DWORD extVersion,
               DWORD_PTR instance, DWORD privileges, DWORD mediaModes, void *callParams)
{
    if (hLineApp != APP_HANDLE || !initialized) return LINEERR_INVALAPPHANDLE;
    if (dwDeviceID >= (DWORD)nlines) return LINEERR_BADDEVICEID;
    if (!lphLine) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&lock);
    lines[dwDeviceID].open = 1;
    lines[dwDeviceID].privileges = privileges;
    lines[dwDeviceID].instance = instance;
    pthread_mutex_unlock(&lock);
    *lphLine = LINE_BASE + dwDeviceID;
    return 0;
}

LONG lineMakeCallA(DWORD hLine, DWORD *lphCall, const char *destAddress, DWORD countryCode, void *callParams)
{
    if (!lphCall) return LINEERR_INVALPOINTER;
    if (!destAddress || !*destAddress || strspn(destAddress, "0123456789*#+ ,") != strlen(destAddress))
        return LINEERR_INVALADDRESS;
    pthread_mutex_lock(&lock);
    int l = line_of(hLine);
    int c = l < 0 ? -1 : new_call(l);
    if (c < 0) { pthread_mutex_unlock(&lock); return l < 0 ? LINEERR_INVALLINEHANDLE : LINEERR_OPERATIONFAILED; }
    strncpy(calls[c].called, destAddress, sizeof calls[c].called - 1);
    strncpy(calls[c].connected, destAddress, sizeof calls[c].connected - 1);
    *lphCall = CALL_BASE + c;
    DWORD request = nextRequest++;
    post(hLine, LINE_REPLY, lines[l].instance, request, 0, 0);
    DWORD states[] = { LINECALLSTATE_DIALTONE, LINECALLSTATE_DIALING, LINECALLSTATE_PROCEEDING,
                       LINECALLSTATE_RINGBACK, LINECALLSTATE_CONNECTED };
    for (size_t i = 0; i < sizeof states / sizeof states[0]; i++) set_state(c, states[i]);
    pthread_mutex_unlock(&lock);
    return (LONG)request;
}

/* LINECALLINFO: TAPI's offsets up to dwConnectedIDNameOffset (DWORD 41); strings follow. */
LONG lineGetCallInfoA(DWORD hCall, DWORD *info)
{
    if (!info) return LINEERR_INVALPOINTER;
    DWORD total = info[0], fixed = 42 * sizeof(DWORD);
    if (total < fixed) return LINEERR_STRUCTURETOOSMALL;
    pthread_mutex_lock(&lock);
    int c = call_of(hCall);
    if (c < 0) { pthread_mutex_unlock(&lock); return LINEERR_INVALCALLHANDLE; }
    memset((unsigned char *)info + sizeof(DWORD), 0, fixed - sizeof(DWORD));
    DWORD used = fixed, needed = fixed;
    info[3] = LINE_BASE + calls[c].line;               /* hLine */
    info[4] = calls[c].line;                           /* dwLineDeviceID */
    info[8] = LINEMEDIAMODE_INTERACTIVEVOICE;          /* dwMediaMode */
    info[10] = c;                                      /* dwCallID */
    unsigned char *b = (unsigned char *)info;
    put_string(b, total, &used, &needed, &info[28], &info[29], calls[c].caller);
    put_string(b, total, &used, &needed, &info[30], &info[31], calls[c].callerName);
    put_string(b, total, &used, &needed, &info[33], &info[34], calls[c].called);
    put_string(b, total, &used, &needed, &info[38], &info[39], calls[c].connected);
    info[1] = needed; info[2] = used;
    pthread_mutex_unlock(&lock);
    return 0;
}

LONG lineGetMessage(DWORD hLineApp, LINEMESSAGE *msg, DWORD timeout)
{
    if (hLineApp != APP_HANDLE) return LINEERR_INVALAPPHANDLE;
    if (!msg) return LINEERR_INVALPOINTER;
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += timeout / 1000;
    until.tv_nsec += (long)(timeout % 1000) * 1000000L;
    if (until.tv_nsec >= 1000000000L) { until.tv_sec++; until.tv_nsec -= 1000000000L; }
    pthread_mutex_lock(&lock);
    while (initialized && count == 0)
        if (pthread_cond_timedwait(&posted, &lock, &until) == ETIMEDOUT) break;
    LONG result = LINEERR_OPERATIONFAILED;
    if (!initialized) result = LINEERR_UNINITIALIZED;
    else if (count > 0) { *msg = queue[head]; head = (head + 1) % QUEUE; count--; result = 0; }
    pthread_mutex_unlock(&lock);
    return result;
}

/* For tests and tries: an incoming call with the caller's number and name on an open line. */
DWORD tapi32OfferCall(DWORD dwDeviceID, const char *number, const char *name)
{
    pthread_mutex_lock(&lock);
    int c = (dwDeviceID < (DWORD)nlines && lines[dwDeviceID].open) ? new_call(dwDeviceID) : -1;
    if (c < 0) { pthread_mutex_unlock(&lock); return 0; }
    strncpy(calls[c].caller, number ? number : "", sizeof calls[c].caller - 1);
    strncpy(calls[c].callerName, name ? name : "", sizeof calls[c].callerName - 1);
    post(LINE_BASE + dwDeviceID, LINE_APPNEWCALL, lines[dwDeviceID].instance, 0, CALL_BASE + c, LINECALLPRIVILEGE_OWNER);
    set_state(c, LINECALLSTATE_OFFERING);
    pthread_mutex_unlock(&lock);
    return CALL_BASE + c;
}
