/* Stand-in for the native calling engine EasyVideoWinSdk.dll that src/SdkWrapper/SdkWrapper.cs
 * calls. It places no real calls: a person plays the far end by appending lines to
 * <config path>/EasyVideoWinSdk_far_end.txt (see far_end below and the README); until told
 * otherwise, the far end answers every outgoing call. It keeps the engine's state (registration,
 * the current call, call history, devices, flags, bandwidth, statistics, its log) and reports
 * events to the callbacks it is given, in order, from its own event thread. Build:
 * stubs/engine/build.sh <output folder>. */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>
#include <time.h>
#ifdef _WIN32
#include <winsock2.h>
#include <ws2tcpip.h>
#include <objbase.h>
#pragma comment(lib, "ws2_32")
#pragma comment(lib, "ole32")
#define API __declspec(dllexport)
#define CB __stdcall
#define mem_alloc CoTaskMemAlloc
#define mem_free CoTaskMemFree
#undef REG_NONE /* a registry value type in <winnt.h> */
/* MinGW has no <threads.h>: the few C11 thread calls used below, on Win32. */
typedef SRWLOCK mtx_t;
typedef CONDITION_VARIABLE cnd_t;
typedef INIT_ONCE once_flag;
typedef HANDLE thrd_t;
#define ONCE_FLAG_INIT INIT_ONCE_STATIC_INIT
#define mtx_init(m, type) InitializeSRWLock(m)
#define cnd_init InitializeConditionVariable
#define mtx_lock AcquireSRWLockExclusive
#define mtx_unlock ReleaseSRWLockExclusive
#define cnd_signal WakeConditionVariable
#define cnd_wait(c, m) SleepConditionVariableSRW(c, m, INFINITE, 0)
#define cnd_timedwait(c, m, ts) ((void)(ts), SleepConditionVariableSRW(c, m, 10, 0)) /* the caller checks the time again */
#define thrd_detach CloseHandle
static BOOL CALLBACK run_once(PINIT_ONCE o, PVOID f, PVOID *c) { (void)o, (void)c; ((void (*)(void))f)(); return TRUE; }
#define call_once(o, f) InitOnceExecuteOnce(o, run_once, (PVOID)(f), NULL)
static DWORD WINAPI run_thread(PVOID f) { return ((int (*)(void *))f)(NULL); }
#define thrd_create(t, f, arg) (*(t) = CreateThread(NULL, 0, run_thread, (PVOID)(f), 0, NULL))
#else
#include <threads.h>
#include <netdb.h>
#include <unistd.h>
#define API __attribute__((visibility("default")))
#define CB
#define mem_alloc malloc
#define mem_free free
#endif

/* Numbers of the enums in src/SharedTypes.cs. */
enum { GLOBAL_STARTUP = 1, GLOBAL_ON = 2 };
enum { REG_NONE, REG_PROGRESS, REG_OK, REG_CLEARED, REG_FAILED };
enum { CALL_INCOMING = 1, CALL_OUTGOING_INIT, CALL_RINGING = 4, CALL_CONNECTED = 6, CALL_STREAMS_RUNNING, CALL_ERROR = 12, CALL_END };
enum { REASON_NO_RESPONSE = 1, REASON_TEMPORARILY_UNAVAILABLE = 15 };
enum { STATUS_SUCCESS, STATUS_ABORTED, STATUS_MISSED };
enum { ANSWER_ON, ANSWER_OFF, ANSWER_UNAVAILABLE }; /* how the far end treats outgoing calls */
enum { STREAM_AUDIO, STREAM_VIDEO, STREAM_CONTENT = 3 };
enum { DEV_CAM, DEV_SPEAKER, DEV_MIC };

typedef struct {
    char farEndCallNumber[256];
    uint64_t startTime, directory, duration; /* startTime a Windows file time, duration in seconds */
    int32_t status, isVideoCall;
} CallLogItem;

typedef struct {
    char remoteAddress[256], message[256];
    int32_t cstate, reason, isContentActive, audioOnly, isContentSending, isBigConfMode, isRemoteMuted;
} CallParams;

/* The strings are UTF-16, read by SdkWrapper.getCallStats at byte offsets 0, 64, 128 and 160. */
typedef struct {
    uint16_t sendVideoSize[32], recvVideoSize[32], streamType[16], codec[16];
    uint64_t packet_recv, packet_send, packet_recv_loss, packet_sender_loss, packet_discard, packet_outtime, packet_bad;
    float sender_loss_rate, recv_loss_reate;
    int32_t upload_bw, download_bw, send_frame_rate, receive_frame_rate,
        setting_upload_call_rate, setting_download_call_rate, isEncrypted;
} StreamStats;

typedef void (CB *state_cb)(int state, const char *message);
typedef void (CB *call_cb)(const CallParams *params);
typedef void (CB *auth_cb)(const char *realm, const char *username, const char *domain);
typedef void (CB *reachable_cb)(int reachable);
typedef void (CB *void_cb)(void);

#define MAX_HISTORY 205
#define RING_MS 100
#define ANSWER_MS 300
#define REGISTER_MS 100
#define NO_ANSWER_MS 32000 /* an unanswered outgoing call then fails, as a SIP transaction times out */
#define FAR_END_POLL_MS 250
#define AUDIO_KBPS 64
#define PACKET_BYTES 1200

/* EV_STEP and EV_REGISTER are applied when they fall due; the others carry what they report. */
enum { EV_GLOBAL, EV_REG, EV_CALL, EV_STEP, EV_REGISTER, EV_AUTH, EV_REACHABLE, EV_MUTE_SPEAKING };
typedef struct Event {
    struct Event *next;
    long long due;
    int kind, state, gen;
    char text[256];
    CallParams call;
} Event;

static once_flag once = ONCE_FLAG_INIT;
static mtx_t mx;
static cnd_t cv;
static Event *queue;

typedef struct { state_cb global, reg; call_cb call; auth_cb auth; reachable_cb reachable; void_cb mute_speaking; } Callbacks;
static Callbacks cbs;
static char config_path[1024], cert_path[1024], user_agent[256], user_images[2][1024];
static struct { int has, registered, gen; char domain[256], display[256], user[256], passwd[256], protocol[16]; } reg;
static struct {
    int active, gen, state, incoming, video, content_sending, content_receiving, big_conf, remote_muted, encrypted;
    char remote[256];
    uint64_t started; /* file time: 100 ns units since 1601-01-01 UTC */
    long long connected_at, streams_at;
} call;
static CallLogItem history[MAX_HISTORY];
static int history_count, network_reachable = 1;
static const char *devices[3][2] = {
    { "Integrated Camera", "USB Camera" },
    { "Speakers", "Headphones" },
    { "Microphone", "Line In (test tone)" },
};
static const float mic_level[2] = { 0.0f, 0.3536f }; /* RMS of silence and of a sine of amplitude 0.5 */
static int current_device[3], mic_muted, video_muted, cam_open = 1, mic_meter, hd1080, bandwidth;
static float people_fps = 30;
static intptr_t video_window, preview_window, content_window, send_content_window;
static int send_content_mode;
static int answer_mode;
static long far_end_offset = -1; /* how much of the far end's file has been applied */

static long long now_ms(void) /* since 1970-01-01 UTC */
{
#ifdef _WIN32
    FILETIME ft;
    GetSystemTimeAsFileTime(&ft);
    return (long long)(((uint64_t)ft.dwHighDateTime << 32 | ft.dwLowDateTime) / 10000) - 11644473600000LL;
#else
    struct timespec ts;
    timespec_get(&ts, TIME_UTC);
    return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
#endif
}

static void copy(char *dst, size_t size, const char *src)
{
    snprintf(dst, size, "%s", src ? src : "");
}

static char *dup_for_caller(const char *s) /* the runtime frees strings it receives with CoTaskMemFree */
{
    char *d = mem_alloc(strlen(s) + 1);
    strcpy(d, s);
    return d;
}

static void put_slot(char **slot, const char *s)
{
    mem_free(*slot);
    *slot = dup_for_caller(s);
}

static void put16(uint16_t *dst, size_t cap, const char *s)
{
    size_t i = 0;
    for (; s[i] && i + 1 < cap; i++) dst[i] = (unsigned char)s[i];
    dst[i] = 0;
}

static int contains_nocase(const char *s, const char *part)
{
    char low[512];
    size_t i = 0;
    for (; s[i] && i + 1 < sizeof low; i++) low[i] = (char)tolower((unsigned char)s[i]);
    low[i] = 0;
    return strstr(low, part) != NULL;
}

static void log_line(const char *fmt, ...) /* mx held */
{
    char path[1100];
    FILE *f;
    va_list ap;
    time_t t = time(NULL);
    if (!config_path[0]) return;
    snprintf(path, sizeof path, "%s/EasyVideoWinSdk.log", config_path);
    if (!(f = fopen(path, "a"))) return;
    fprintf(f, "%lld ", (long long)t);
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    fclose(f);
}

/* ---- event thread ---- */

static void deliver(Event *e) /* mx held; released while the callback runs */
{
    Callbacks c = cbs;
    char user[256];
    copy(user, sizeof user, reg.user);
    mtx_unlock(&mx);
    switch (e->kind) {
    case EV_GLOBAL: if (c.global) c.global(e->state, e->text); break;
    case EV_REG: if (c.reg) c.reg(e->state, e->text); break;
    case EV_CALL: if (c.call) c.call(&e->call); break;
    case EV_AUTH: if (c.auth) c.auth(e->text, user, e->text); break;
    case EV_REACHABLE: if (c.reachable) c.reachable(e->state); break;
    case EV_MUTE_SPEAKING: if (c.mute_speaking) c.mute_speaking(); break;
    }
    mtx_lock(&mx);
}

static void fill_call(CallParams *p, int state, const char *message) /* mx held */
{
    memset(p, 0, sizeof *p);
    copy(p->remoteAddress, sizeof p->remoteAddress, call.remote);
    copy(p->message, sizeof p->message, message);
    p->cstate = state;
    p->audioOnly = !call.video;
    p->isContentActive = call.content_sending || call.content_receiving;
    p->isContentSending = call.content_sending;
    p->isBigConfMode = call.big_conf;
    p->isRemoteMuted = call.remote_muted;
}

static const char *state_message(int state)
{
    switch (state) {
    case CALL_INCOMING: return "Incoming call";
    case CALL_OUTGOING_INIT: return "Starting outgoing call";
    case CALL_RINGING: return "Remote ringing";
    case CALL_CONNECTED: return "Connected";
    case CALL_STREAMS_RUNNING: return "Streams running";
    case CALL_ERROR: return "Call failed";
    default: return "Call terminated";
    }
}

static Event *enqueue(int kind, int state, int gen, const char *text, int delay_ms) /* mx held */
{
    Event *e = calloc(1, sizeof *e), **at = &queue;
    e->kind = kind;
    e->state = state;
    e->gen = gen;
    e->due = now_ms() + delay_ms;
    copy(e->text, sizeof e->text, text);
    if (kind == EV_CALL) fill_call(&e->call, state, state_message(state));
    while (*at && (*at)->due <= e->due) at = &(*at)->next;
    e->next = *at;
    *at = e;
    cnd_signal(&cv);
    return e;
}

static int resolvable(const char *domain)
{
    char host[256];
    struct addrinfo *ai = NULL;
    int ok;
    copy(host, sizeof host, domain);
    if (strchr(host, ':') == strrchr(host, ':') && strchr(host, ':')) *strchr(host, ':') = 0;
    ok = getaddrinfo(host, NULL, NULL, &ai) == 0;
    if (ai) freeaddrinfo(ai);
    return ok;
}

static void finish_register(int gen) /* mx held */
{
    char domain[256];
    int state = REG_OK, found = 1;
    const char *why = "Registration successful";
    copy(domain, sizeof domain, reg.domain);
    if (domain[0] && reg.user[0] && reg.passwd[0] && network_reachable) {
        mtx_unlock(&mx);
        found = resolvable(domain);
        mtx_lock(&mx);
        if (gen != reg.gen) return;
    }
    if (!network_reachable) state = REG_FAILED, why = "Network unreachable";
    else if (!reg.user[0]) state = REG_FAILED, why = "Missing user name";
    else if (domain[0] && !reg.passwd[0]) {
        state = REG_FAILED, why = "Authentication required";
        enqueue(EV_AUTH, 0, 0, domain, 0);
    } else if (!found) state = REG_FAILED, why = "Server not found";
    reg.registered = state == REG_OK;
    log_line("register %s@%s: %s", reg.user, domain, why);
    enqueue(EV_REG, state, 0, why, 0);
}

static void end_call(int state, int reason);
static void poll_far_end(void);

static int run_events(void *arg)
{
    long long next_poll = 0;
    (void)arg;
    mtx_lock(&mx);
    for (;;) {
        Event *e = queue;
        long long now = now_ms(), wake = e && e->due < next_poll ? e->due : next_poll;
        if (now >= next_poll) {
            poll_far_end();
            next_poll = now + FAR_END_POLL_MS;
            continue;
        }
        if (wake > now) {
            struct timespec ts = { (time_t)(wake / 1000), (long)(wake % 1000) * 1000000 };
            cnd_timedwait(&cv, &mx, &ts);
            continue;
        }
        queue = e->next;
        if (e->kind == EV_REGISTER) {
            if (e->gen == reg.gen) finish_register(e->gen);
        } else if (e->kind == EV_STEP && e->state == CALL_ERROR) {
            if (call.active && e->gen == call.gen && !call.connected_at) end_call(CALL_ERROR, e->call.reason);
        } else if (e->kind == EV_STEP) {
            if (call.active && e->gen == call.gen) {
                call.state = e->state;
                if (e->state == CALL_CONNECTED) call.connected_at = now_ms();
                if (e->state == CALL_STREAMS_RUNNING) call.streams_at = now_ms();
                e->kind = EV_CALL;
                fill_call(&e->call, e->state, state_message(e->state));
                deliver(e);
            }
        } else {
            deliver(e);
        }
        free(e);
    }
    return 0;
}

static void start(void)
{
    thrd_t t;
    mtx_init(&mx, mtx_plain);
    cnd_init(&cv);
    thrd_create(&t, run_events, NULL);
    thrd_detach(t);
}

static void lock(void)
{
    call_once(&once, start);
    mtx_lock(&mx);
}

#define UNLOCKED(x) do { int r_ = (x); mtx_unlock(&mx); return r_; } while (0)

/* ---- call history, kept in <config path>/EasyVideoWinSdk_history.txt ---- */

static int history_file(char *path, size_t size, const char *mode, FILE **f)
{
    if (!config_path[0]) return 0;
    snprintf(path, size, "%s/EasyVideoWinSdk_history.txt", config_path);
    return (*f = fopen(path, mode)) != NULL;
}

static void save_history(void)
{
    char path[1100];
    FILE *f;
    if (!history_file(path, sizeof path, "w", &f)) return;
    for (int i = 0; i < history_count; i++) {
        CallLogItem *h = &history[i];
        fprintf(f, "%llu %llu %llu %d %d %s\n", (unsigned long long)h->startTime, (unsigned long long)h->directory,
                (unsigned long long)h->duration, h->status, h->isVideoCall, h->farEndCallNumber);
    }
    fclose(f);
}

static void add_history(const CallLogItem *item)
{
    if (history_count == MAX_HISTORY) memmove(history, history + 1, --history_count * sizeof *history);
    history[history_count++] = *item;
}

static void load_history(void)
{
    char path[1100], line[400];
    unsigned long long start, dir, dur;
    CallLogItem h;
    FILE *f;
    history_count = 0;
    if (!history_file(path, sizeof path, "r", &f)) return;
    while (fgets(line, sizeof line, f)) {
        memset(&h, 0, sizeof h);
        if (sscanf(line, "%llu %llu %llu %d %d %255[^\r\n]", &start, &dir, &dur, &h.status, &h.isVideoCall,
                   h.farEndCallNumber) != 6) continue;
        h.startTime = start, h.directory = dir, h.duration = dur;
        add_history(&h);
    }
    fclose(f);
}

/* ---- gzip with stored deflate blocks (RFC 1951 3.2.4, RFC 1952) ---- */

static uint32_t crc32_update(uint32_t crc, const unsigned char *p, size_t n)
{
    crc = ~crc;
    while (n--) {
        crc ^= *p++;
        for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1)));
    }
    return ~crc;
}

static void put32(FILE *f, uint32_t v)
{
    unsigned char b[4] = { v & 255, (v >> 8) & 255, (v >> 16) & 255, v >> 24 };
    fwrite(b, 1, 4, f);
}

static int gzip_file(const char *src, const char *dst)
{
    static const unsigned char header[10] = { 0x1f, 0x8b, 8, 0, 0, 0, 0, 0, 0, 255 };
    static unsigned char buf[65535];
    FILE *in = fopen(src, "rb"), *out;
    uint32_t crc = 0, total = 0;
    size_t n;
    if (!in) return -1;
    if (!(out = fopen(dst, "wb"))) { fclose(in); return -1; }
    fwrite(header, 1, sizeof header, out);
    do {
        n = fread(buf, 1, sizeof buf, in);
        unsigned char block[5] = { n < sizeof buf, n & 255, n >> 8, ~n & 255, (~n >> 8) & 255 };
        fwrite(block, 1, sizeof block, out);
        fwrite(buf, 1, n, out);
        crc = crc32_update(crc, buf, n);
        total += (uint32_t)n;
    } while (n == sizeof buf);
    put32(out, crc);
    put32(out, total);
    fclose(in);
    return fclose(out) == 0 ? 0 : -1;
}

/* ---- media model: the machine carries at most the rate its CPU level suggests; video and
 * content sent above it are lost ---- */

static int rate_by_cpu(void)
{
#ifdef _WIN32
    SYSTEM_INFO si;
    GetSystemInfo(&si);
    long cpus = si.dwNumberOfProcessors;
#else
    long cpus = sysconf(_SC_NPROCESSORS_ONLN);
#endif
    return cpus >= 8 ? 2048 : cpus >= 4 ? 1536 : cpus >= 2 ? 1024 : 512;
}

static float loss_rate(void)
{
    int capacity = rate_by_cpu();
    return bandwidth > capacity ? (float)(bandwidth - capacity) * 100 / bandwidth : 0;
}

static int streaming(void)
{
    return call.active && call.state == CALL_STREAMS_RUNNING;
}

/* ---- entry points ---- */

API int EASY_VIDEO_SDK_API_initialize(const char *path, const char *cert)
{
#ifdef _WIN32
    WSADATA wsa;
    WSAStartup(MAKEWORD(2, 2), &wsa);
#endif
    lock();
    copy(config_path, sizeof config_path, path);
    copy(cert_path, sizeof cert_path, cert);
    if (!bandwidth) bandwidth = rate_by_cpu();
    load_history();
    log_line("initialize config=%s cert=%s", config_path, cert_path);
    enqueue(EV_GLOBAL, GLOBAL_STARTUP, 0, "Starting up", 0);
    enqueue(EV_GLOBAL, GLOBAL_ON, 0, "Ready", 0);
    UNLOCKED(0);
}

#define SETTER(name, field, type) \
    API int EASY_VIDEO_SDK_API_set_##name##_callback(type f) { lock(); cbs.field = f; UNLOCKED(0); }
SETTER(globalStateChanged, global, state_cb)
SETTER(registrationStateChanged, reg, state_cb)
SETTER(callStateChanged, call, call_cb)
SETTER(authInfoRequested, auth, auth_cb)
SETTER(networkReachable, reachable, reachable_cb)
SETTER(muteSpeakingDetected, mute_speaking, void_cb)

API int EASY_VIDEO_SDK_API_sip_register(const char *domain, const char *display, const char *user,
                                        const char *passwd, const char *protocol)
{
    lock();
    copy(reg.domain, sizeof reg.domain, domain);
    copy(reg.display, sizeof reg.display, display);
    copy(reg.user, sizeof reg.user, user);
    copy(reg.passwd, sizeof reg.passwd, passwd);
    copy(reg.protocol, sizeof reg.protocol, protocol);
    reg.has = 1;
    reg.registered = 0;
    enqueue(EV_REG, REG_PROGRESS, 0, "Registration in progress", 0);
    enqueue(EV_REGISTER, 0, ++reg.gen, "", REGISTER_MS);
    UNLOCKED(0);
}

API int EASY_VIDEO_SDK_API_set_sip_unregister(void)
{
    lock();
    if (!reg.has) UNLOCKED(-1);
    reg.has = reg.registered = 0;
    reg.gen++;
    log_line("unregister %s", reg.user);
    enqueue(EV_REG, REG_CLEARED, 0, "Unregistered", 0);
    UNLOCKED(0);
}

API int EASY_VIDEO_SDK_API_set_sip_network_reachable(int reachable)
{
    lock();
    network_reachable = reachable != 0;
    enqueue(EV_REACHABLE, network_reachable, 0, "", 0);
    if (!network_reachable && reg.registered) {
        reg.registered = 0;
        enqueue(EV_REG, REG_NONE, 0, "Network unreachable", 0);
    } else if (network_reachable && reg.has && !reg.registered) {
        enqueue(EV_REG, REG_PROGRESS, 0, "Registration in progress", 0);
        enqueue(EV_REGISTER, 0, ++reg.gen, "", REGISTER_MS);
    }
    UNLOCKED(0);
}

static void new_call(const char *address, int video, int incoming)
{
    call.active = 1;
    call.gen++;
    call.incoming = incoming;
    call.video = video != 0;
    call.content_sending = call.content_receiving = call.big_conf = call.remote_muted = 0;
    call.connected_at = call.streams_at = 0;
    cam_open = 1; /* a call opens the camera, whatever a closed preview left */
    call.started = (uint64_t)(now_ms() + 11644473600000LL) * 10000;
    copy(call.remote, sizeof call.remote, address);
    call.encrypted = contains_nocase(address, "transport=tls") || (reg.registered && contains_nocase(reg.protocol, "tls"));
    log_line("%s call %s video=%d", incoming ? "incoming" : "dial", address, call.video);
}

/* mx held: the current call goes into the history; an incoming call never answered is missed */
static void end_call(int state, int reason)
{
    CallLogItem h = { 0 };
    const char *number = call.remote;
    /* the far end's number[@host], without the scheme and parameters of a dialled URI */
    if (strncmp(number, "sip:", 4) == 0) number += 4;
    snprintf(h.farEndCallNumber, sizeof h.farEndCallNumber, "%.*s", (int)strcspn(number, ";"), number);
    h.startTime = call.started;
    h.directory = call.incoming;
    h.duration = call.connected_at ? (uint64_t)(now_ms() - call.connected_at) / 1000 : 0;
    h.status = call.connected_at ? STATUS_SUCCESS : call.incoming ? STATUS_MISSED : STATUS_ABORTED;
    h.isVideoCall = call.video;
    add_history(&h);
    save_history();
    call.active = call.content_sending = call.content_receiving = 0;
    log_line("call %s ended (state %d, reason %d) after %llu s", call.remote, state, reason, (unsigned long long)h.duration);
    enqueue(EV_CALL, state, 0, "", 0)->call.reason = reason;
}

/* ---- the far end, played by a person: each line appended to <config path>/EasyVideoWinSdk_far_end.txt
 * is applied once, in order (README):
 *   call ADDRESS [audio]          ADDRESS calls this client (accept_call answers, terminate_call declines)
 *   answer on|off|unavailable     this client's later outgoing calls are answered, left ringing
 *                                 unanswered, or fail at once
 *   content on|off                the far end starts or stops presenting content in the current call
 *   mute on|off                   a large conference mutes this side or lets it speak again
 *   hangup                        the far end ends the current call
 * "board ..." lines are the whiteboard page's (stubs/CefSharp). ---- */

static void far_end(char *line) /* mx held */
{
    char word[16] = "", arg[256] = "", extra[16] = "";
    int on;
    line[strcspn(line, "\r\n")] = 0;
    if (sscanf(line, "%15s %255s %15s", word, arg, extra) < 1 || strcmp(word, "board") == 0) return;
    log_line("far end: %s", line);
    on = strcmp(arg, "on") == 0;
    if (strcmp(word, "call") == 0 && arg[0]) {
        if (call.active) { log_line("far end: busy, the call is not offered"); return; }
        new_call(arg, strcmp(extra, "audio") != 0, 1);
        call.state = CALL_INCOMING;
        enqueue(EV_CALL, CALL_INCOMING, 0, "", 0);
    } else if (strcmp(word, "answer") == 0 && (on || strcmp(arg, "off") == 0 || strcmp(arg, "unavailable") == 0)) {
        answer_mode = on ? ANSWER_ON : strcmp(arg, "off") == 0 ? ANSWER_OFF : ANSWER_UNAVAILABLE;
    } else if (strcmp(word, "hangup") == 0) {
        if (call.active) end_call(CALL_END, 0);
    } else if (!streaming()) {
        log_line("far end: no call is streaming");
    } else if (strcmp(word, "content") == 0) {
        call.content_receiving = on;
        if (on) call.content_sending = 0; /* one side presents at a time */
        enqueue(EV_CALL, CALL_STREAMS_RUNNING, 0, "", 0);
    } else if (strcmp(word, "mute") == 0) {
        call.big_conf = 1;
        call.remote_muted = on;
        enqueue(EV_CALL, CALL_STREAMS_RUNNING, 0, "", 0);
    } else {
        log_line("far end: not understood");
    }
}

static void poll_far_end(void) /* mx held; lines already in the file when the engine starts are not applied */
{
    char path[1100], line[300];
    long size;
    FILE *f;
    if (!config_path[0]) return;
    snprintf(path, sizeof path, "%s/EasyVideoWinSdk_far_end.txt", config_path);
    if (!(f = fopen(path, "r"))) {
        if (far_end_offset < 0) far_end_offset = 0;
        return;
    }
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    if (far_end_offset < 0) far_end_offset = size;
    if (size < far_end_offset) far_end_offset = 0; /* the file was emptied */
    fseek(f, far_end_offset, SEEK_SET);
    while (fgets(line, sizeof line, f) && strchr(line, '\n')) { /* whole lines only */
        far_end_offset = ftell(f);
        far_end(line);
    }
    fclose(f);
}

API int EASY_VIDEO_SDK_API_dial_out(const char *address, int video, int retry)
{
    lock();
    if (call.active || !address || !address[0]) UNLOCKED(-1);
    new_call(address, video, 0);
    if (retry) log_line("redial");
    call.state = CALL_OUTGOING_INIT;
    enqueue(EV_CALL, CALL_OUTGOING_INIT, 0, "", 0);
    if (answer_mode == ANSWER_UNAVAILABLE) {
        enqueue(EV_STEP, CALL_ERROR, call.gen, "", RING_MS)->call.reason = REASON_TEMPORARILY_UNAVAILABLE;
    } else if (answer_mode == ANSWER_OFF) {
        enqueue(EV_STEP, CALL_ERROR, call.gen, "", NO_ANSWER_MS)->call.reason = REASON_NO_RESPONSE;
    } else {
        enqueue(EV_STEP, CALL_RINGING, call.gen, "", RING_MS);
        enqueue(EV_STEP, CALL_CONNECTED, call.gen, "", ANSWER_MS);
        enqueue(EV_STEP, CALL_STREAMS_RUNNING, call.gen, "", ANSWER_MS);
    }
    UNLOCKED(0);
}

/* Answers the far end's pending call; audio only when asked so or when the far end called so. */
API int EASY_VIDEO_SDK_API_accept_call(const char *address, int video)
{
    lock();
    if (!call.active || call.state != CALL_INCOMING) UNLOCKED(-1);
    call.video = call.video && video;
    log_line("accept call %s (asked for %s) video=%d", call.remote, address ? address : "", call.video);
    call.state = CALL_STREAMS_RUNNING;
    call.connected_at = call.streams_at = now_ms();
    enqueue(EV_CALL, CALL_CONNECTED, 0, "", 0);
    enqueue(EV_CALL, CALL_STREAMS_RUNNING, 0, "", 0);
    UNLOCKED(0);
}

/* Ends the current call; a pending incoming call is declined. */
API int EASY_VIDEO_SDK_API_terminate_call(const char *address)
{
    lock();
    if (!call.active) UNLOCKED(-1);
    log_line("terminate call (asked for %s)", address ? address : "");
    end_call(CALL_END, 0);
    UNLOCKED(0);
}

API int EASY_VIDEO_SDK_API_update_call(void)
{
    lock();
    if (!streaming()) UNLOCKED(-1);
    enqueue(EV_CALL, CALL_STREAMS_RUNNING, 0, "", 0);
    UNLOCKED(0);
}

static int send_content(int on)
{
    lock();
    if (!streaming() || call.content_sending == on) UNLOCKED(-1);
    call.content_sending = on;
    if (on) call.content_receiving = 0; /* one side presents at a time */
    log_line("content sending %d", on);
    enqueue(EV_CALL, CALL_STREAMS_RUNNING, 0, "", 0);
    UNLOCKED(0);
}

API int EASY_VIDEO_SDK_API_start_send_content(void) { return send_content(1); }
API int EASY_VIDEO_SDK_API_stop_send_content(void) { return send_content(0); }

API int EASY_VIDEO_SDK_API_request_speak(void)
{
    lock();
    if (!streaming()) UNLOCKED(-1);
    log_line("request to speak in call %s", call.remote);
    UNLOCKED(0);
}

#define WINDOW(name, var) \
    API int EASY_VIDEO_SDK_API_set_##name##_window_id(intptr_t id) { lock(); var = id; UNLOCKED(0); }
WINDOW(video, video_window)
WINDOW(preview, preview_window)
WINDOW(content, content_window)

API int EASY_VIDEO_SDK_API_set_send_content_window_id(int mode, intptr_t id)
{
    lock();
    send_content_mode = mode;
    send_content_window = id;
    UNLOCKED(0);
}

API void EASY_VIDEO_SDK_API_mute_mic(int mute)
{
    lock();
    mic_muted = mute != 0;
    if (mic_muted && streaming() && mic_level[current_device[DEV_MIC]] > 0)
        enqueue(EV_MUTE_SPEAKING, 0, 0, "", 0);
    mtx_unlock(&mx);
}

API int EASY_VIDEO_SDK_API_mic_is_muted(void) { lock(); UNLOCKED(mic_muted); }

API void EASY_VIDEO_SDK_API_mute_local_video(int mute)
{
    lock();
    video_muted = mute != 0;
    mtx_unlock(&mx);
}

API int EASY_VIDEO_SDK_API_is_local_video_muted(void) { lock(); UNLOCKED(video_muted); }

API int EASY_VIDEO_SDK_API_control_cam(int open)
{
    lock();
    cam_open = open != 0;
    log_line("camera %s", cam_open ? "opened" : "closed");
    UNLOCKED(0);
}

API int EASY_VIDEO_SDK_API_update_user_image(const char *background, const char *front)
{
    lock();
    copy(user_images[0], sizeof user_images[0], background);
    copy(user_images[1], sizeof user_images[1], front);
    UNLOCKED(0);
}

API int EASY_VIDEO_SDK_API_get_stream_stats(int type, StreamStats *s)
{
    int video = type != STREAM_AUDIO, rate;
    float loss;
    double seconds, per_second;
    lock();
    if (!streaming() || (type != STREAM_AUDIO && type != STREAM_VIDEO && type != STREAM_CONTENT)
        || (type == STREAM_VIDEO && !call.video) || (type == STREAM_CONTENT && !call.content_sending && !call.content_receiving))
        UNLOCKED(-1);
    memset(s, 0, sizeof *s);
    rate = video ? bandwidth : AUDIO_KBPS;
    loss = video ? loss_rate() : 0;
    seconds = (now_ms() - call.streams_at) / 1000.0;
    per_second = video ? rate * 1000.0 / 8 / PACKET_BYTES : 50;
    s->packet_send = s->packet_recv = (uint64_t)(seconds * per_second);
    s->packet_sender_loss = s->packet_recv_loss = (uint64_t)(s->packet_send * loss / 100);
    s->sender_loss_rate = s->recv_loss_reate = loss;
    s->upload_bw = s->download_bw = (int32_t)(rate * (100 - loss) / 100);
    s->setting_upload_call_rate = s->setting_download_call_rate = bandwidth;
    s->isEncrypted = call.encrypted;
    put16(s->streamType, 16, type == STREAM_AUDIO ? "audio" : type == STREAM_VIDEO ? "video" : "content");
    put16(s->codec, 16, video ? "H264" : "opus");
    if (type == STREAM_VIDEO) {
        const char *size = bandwidth >= 1536 && hd1080 ? "1920x1080" : bandwidth >= 768 ? "1280x720"
                         : bandwidth >= 384 ? "640x360" : "320x180";
        put16(s->sendVideoSize, 32, cam_open && !video_muted ? size : "");
        put16(s->recvVideoSize, 32, size);
        s->send_frame_rate = cam_open && !video_muted ? (int32_t)people_fps : 0;
        s->receive_frame_rate = (int32_t)people_fps;
    } else if (type == STREAM_CONTENT && call.content_sending) {
        put16(s->sendVideoSize, 32, "1920x1080");
        s->send_frame_rate = 5;
    } else if (type == STREAM_CONTENT) {
        put16(s->recvVideoSize, 32, "1920x1080");
        s->receive_frame_rate = 5;
    }
    UNLOCKED(0);
}

API float EASY_VIDEO_SDK_API_get_call_quality(void)
{
    float quality;
    lock();
    quality = streaming() ? 5 * (100 - (call.video || call.content_sending ? loss_rate() : 0)) / 100 : -1;
    mtx_unlock(&mx);
    return quality;
}

API int EASY_VIDEO_SDK_API_get_device_list(int type, char **list)
{
    if (type < DEV_CAM || type > DEV_MIC) return -1;
    for (int i = 0; i < 2; i++) put_slot(&list[i], devices[type][i]);
    return 0;
}

API int EASY_VIDEO_SDK_API_set_device(int type, const char *name)
{
    if (type < DEV_CAM || type > DEV_MIC) return -1;
    lock();
    for (int i = 0; i < 2; i++)
        if (strcmp(devices[type][i], name) == 0) {
            current_device[type] = i;
            log_line("device %d set to %s", type, name);
            UNLOCKED(0);
        }
    UNLOCKED(-1);
}

API char *EASY_VIDEO_SDK_API_get_current_device(int type, char **list)
{
    const char *name;
    if (type < DEV_CAM || type > DEV_MIC) return NULL;
    lock();
    name = devices[type][current_device[type]];
    mtx_unlock(&mx);
    put_slot(&list[0], name);
    return dup_for_caller(name);
}

API int EASY_VIDEO_SDK_API_set_bandwidth(int32_t kbps)
{
    lock();
    bandwidth = kbps;
    log_line("bandwidth %d", kbps);
    UNLOCKED(0);
}

API int32_t EASY_VIDEO_SDK_API_get_current_bandwidth(void) { lock(); UNLOCKED(bandwidth); }

API int EASY_VIDEO_SDK_API_get_call_rate_by_cpu_level(void) { return rate_by_cpu(); }

API int EASY_VIDEO_SDK_API_set_prefer_people_fps(float fps)
{
    lock();
    people_fps = fps;
    UNLOCKED(0);
}

API int EASY_VIDEO_SDK_API_enable_1080p(int enable)
{
    lock();
    hd1080 = enable != 0;
    UNLOCKED(0);
}

API int EASY_VIDEO_SDK_API_start_mic_meter(void) { lock(); mic_meter = 1; UNLOCKED(0); }
API int EASY_VIDEO_SDK_API_stop_mic_meter(void) { lock(); mic_meter = 0; UNLOCKED(0); }

API float EASY_VIDEO_SDK_API_get_mic_volume(void)
{
    float level;
    lock();
    level = mic_meter ? mic_level[current_device[DEV_MIC]] : 0;
    mtx_unlock(&mx);
    return level;
}

API int EASY_VIDEO_SDK_API_get_call_history(CallLogItem **items)
{
    lock();
    *items = history_count ? mem_alloc(history_count * sizeof **items) : NULL;
    if (history_count) memcpy(*items, history, history_count * sizeof **items);
    UNLOCKED(history_count);
}

/* Removes the entries of this number, with or without a host after '@'. */
API int EASY_VIDEO_SDK_API_remove_call_history(const char *address)
{
    int kept = 0, removed;
    size_t n = strlen(address);
    lock();
    for (int i = 0; i < history_count; i++) {
        const char *number = history[i].farEndCallNumber;
        if (!(strncmp(number, address, n) == 0 && (number[n] == 0 || number[n] == '@'))) history[kept++] = history[i];
    }
    removed = history_count - kept;
    history_count = kept;
    save_history();
    UNLOCKED(removed);
}

API int EASY_VIDEO_SDK_API_set_user_agent(const char *name, const char *version)
{
    lock();
    snprintf(user_agent, sizeof user_agent, "%s/%s", name ? name : "", version ? version : "");
    log_line("user agent %s", user_agent);
    UNLOCKED(0);
}

API char *EASY_VIDEO_SDK_API_compress_log(void)
{
    char src[1100], dst[1100];
    char *result = NULL;
    lock();
    if (config_path[0]) {
        log_line("compress log");
        snprintf(src, sizeof src, "%s/EasyVideoWinSdk.log", config_path);
        snprintf(dst, sizeof dst, "%s/EasyVideoWinSdk.log.gz", config_path);
        if (gzip_file(src, dst) == 0) result = dup_for_caller(dst);
    }
    mtx_unlock(&mx);
    return result;
}
