/*
 * Stand-in for Windows CE's Bluetooth stack as the program reaches it: Winsock's WS2.dll
 * (WSAStartup/WSACleanup/WSAGetLastError, WSALookupServiceBegin/Next/End in the Bluetooth name
 * space, socket/setsockopt/getsockopt/connect/send/recv/closesocket on AF_BTH RFCOMM sockets) and
 * bthutil.dll (BthGetMode/BthSetMode). Built by stubs/Stubs.csproj into libws2.so; Mono finds it
 * through the <dllmap> lines for WS2.dll and bthutil.dll in 001_PDAClient/App.config.
 *
 * - The devices in range are the lines of the file $BTH_DEVICES (default
 *   ${TMPDIR:-/tmp}/bth-devices), read when a lookup begins and when a socket connects:
 *       ADDRESS PORT NAME
 *   ADDRESS is the 48-bit Bluetooth address in hex (colons allowed), PORT the TCP port on
 *   127.0.0.1 where that device's stand-in listens (the printer stand-in,
 *   `StubServers.exe printer PORT FILE`, keeps every byte it receives in FILE), NAME the rest of
 *   the line (the device's Bluetooth name). Every listed device answers as a printer (class of
 *   device 0x040680: rendering service, imaging, printer); '#' starts a comment line.
 * - Discovery (WSALookupServiceNext) gives each device in turn: its name (UTF-16), a CSADDR_INFO
 *   whose remote address is its SOCKADDR_BTH, and the inquiry blob. The blob is laid out as the
 *   handheld (32-bit CE) hands it over and as the program reads it: the 8-byte BLOB header
 *   (cbSize, then a 32-bit pointer slot the program never follows) and the BthInquiryResult
 *   (address, class of device) right behind it.
 * - An RFCOMM socket is a TCP socket; connect() to a SOCKADDR_BTH (address family 32, the address
 *   at offset 8, as the program lays it out) connects to the port listed for that address; an
 *   address not in range fails with WSAETIMEDOUT, a listed device whose stand-in is not running
 *   with WSAECONNREFUSED. The security options (PIN, authentication, encryption) are kept per
 *   socket and accepted, as an unpaired printer that asks for no PIN does.
 * - The radio starts connectable (BTH_CONNECTABLE); BthSetMode(0) switches it off, and a lookup
 *   then fails with WSA_INVALID_PARAMETER as the handheld's does with the radio off.
 * The last error is kept per thread (WSAGetLastError is called directly).
 */
#define _GNU_SOURCE
/* The host's declarations of the names Winsock takes are moved aside while the headers are read. */
#define socket host_socket
#define connect host_connect
#define send host_send
#define recv host_recv
#define setsockopt host_setsockopt
#define getsockopt host_getsockopt
#include <arpa/inet.h>
#include <ctype.h>
#include <errno.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/syscall.h>
#include <unistd.h>
#undef socket
#undef connect
#undef send
#undef recv
#undef setsockopt
#undef getsockopt

#define AF_BTH 32
#define NS_BTH 16
#define SOL_RFCOMM 3
#define SO_BTH_SET_PIN 3
#define LUP_RETURN_NAME 0x0010
#define LUP_RETURN_ADDR 0x0100
#define LUP_RETURN_BLOB 0x0200
#define BTHNS_LUP_NO_ADVANCE 0x00020000
#define COD_PRINTER 0x040680

#define WSA_INVALID_HANDLE 6
#define WSA_NOT_ENOUGH_MEMORY 8
#define WSA_INVALID_PARAMETER 87
#define WSAEINTR 10004
#define WSAEBADF 10009
#define WSAEFAULT 10014
#define WSAEINVAL 10022
#define WSAEMFILE 10024
#define WSAENOTSOCK 10038
#define WSAENOPROTOOPT 10042
#define WSAEAFNOSUPPORT 10047
#define WSAENETDOWN 10050
#define WSAECONNABORTED 10053
#define WSAECONNRESET 10054
#define WSAENOTCONN 10057
#define WSAETIMEDOUT 10060
#define WSAECONNREFUSED 10061
#define WSAEHOSTUNREACH 10065
#define WSANOTINITIALISED 10093
#define WSA_E_NO_MORE 10110

#define BTH_CONNECTABLE 1

static __thread int last_error;
static int started;            /* WSAStartup calls not yet matched by WSACleanup */
static int radio_mode = BTH_CONNECTABLE;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int fail(int code)
{
    last_error = code;
    return -1;
}

int WSAGetLastError(void)
{
    return last_error;
}

/* --- Winsock start-up --------------------------------------------------------------------- */

typedef struct {
    uint16_t wVersion;
    uint16_t wHighVersion;
    char szDescription[257];
    char szSystemStatus[129];
    uint16_t iMaxSockets;
    uint16_t iMaxUdpDg;
    char *lpVendorInfo;
} WSADATA;

int WSAStartup(uint16_t versionRequested, WSADATA *data)
{
    if (data == NULL)
        return WSAEFAULT;
    memset(data, 0, sizeof *data);
    /* 2.2 is the highest this stack knows; a lower request gets what it asked for */
    uint16_t high = 0x0202;
    int reqMajor = versionRequested & 0xFF, reqMinor = versionRequested >> 8;
    data->wVersion = (reqMajor > 2 || (reqMajor == 2 && reqMinor >= 2)) ? high : versionRequested;
    data->wHighVersion = high;
    snprintf(data->szDescription, sizeof data->szDescription, "WinSock 2.2 (Bluetooth stand-in)");
    snprintf(data->szSystemStatus, sizeof data->szSystemStatus, "Running");
    data->iMaxSockets = 64;
    pthread_mutex_lock(&lock);
    started++;
    pthread_mutex_unlock(&lock);
    last_error = 0;
    return 0;
}

int WSACleanup(void)
{
    int ok;
    pthread_mutex_lock(&lock);
    ok = started > 0;
    if (ok)
        started--;
    pthread_mutex_unlock(&lock);
    return ok ? 0 : fail(WSANOTINITIALISED);
}

static int is_started(void)
{
    int s;
    pthread_mutex_lock(&lock);
    s = started;
    pthread_mutex_unlock(&lock);
    return s > 0;
}

/* --- devices in range ---------------------------------------------------------------------- */

typedef struct {
    uint64_t address;
    int port;
    char name[248];    /* a Bluetooth name is at most 248 bytes */
} device;

static void devices_path(char *out, size_t size)
{
    const char *path = getenv("BTH_DEVICES");
    if (path && *path) {
        snprintf(out, size, "%s", path);
    } else {
        const char *tmp = getenv("TMPDIR");
        snprintf(out, size, "%s/bth-devices", tmp && *tmp ? tmp : "/tmp");
    }
}

static int parse_address(const char *text, uint64_t *address)
{
    uint64_t a = 0;
    int digits = 0;
    for (; *text; text++) {
        if (*text == ':')
            continue;
        if (!isxdigit((unsigned char)*text))
            return 0;
        a = (a << 4) | (uint64_t)(isdigit((unsigned char)*text) ? *text - '0' : (tolower((unsigned char)*text) - 'a' + 10));
        digits++;
    }
    if (digits == 0 || digits > 12)
        return 0;
    *address = a;
    return 1;
}

/* Reads the devices file; returns the number read (at most max), 0 when there is none. */
static int read_devices(device *list, int max)
{
    char path[4096], line[512];
    devices_path(path, sizeof path);
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    int n = 0;
    while (n < max && fgets(line, sizeof line, f)) {
        char addr[64];
        int port, used = 0;
        line[strcspn(line, "\r\n")] = '\0';
        if (line[0] == '#' || sscanf(line, "%63s %d %n", addr, &port, &used) < 2 || used == 0)
            continue;
        if (!parse_address(addr, &list[n].address) || port <= 0 || port > 65535)
            continue;
        list[n].port = port;
        snprintf(list[n].name, sizeof list[n].name, "%s", line + used);
        n++;
    }
    fclose(f);
    return n;
}

/* --- discovery (WSALookupService*) --------------------------------------------------------- */

#define MAX_DEVICES 32

typedef struct {
    int count, next;
    device devices[MAX_DEVICES];
} lookup;

typedef struct {
    int32_t dwSize;
    uint16_t *lpszServiceInstanceName;
    void *lpServiceClassId;
    void *lpVersion;
    uint16_t *lpszComment;
    int32_t dwNameSpace;
    void *lpNSProviderId;
    uint16_t *lpszContext;
    int32_t dwNumberOfProtocols;
    void *lpafpProtocols;
    uint16_t *lpszQueryString;
    int32_t dwNumberOfCsAddrs;
    void *lpcsaBuffer;
    int32_t dwOutputFlags;
    void *lpBlob;
} WSAQUERYSETW;

typedef struct {
    void *lpSockaddr;
    int32_t iSockaddrLength;
} SOCKET_ADDRESS;

typedef struct {
    SOCKET_ADDRESS LocalAddr;
    SOCKET_ADDRESS RemoteAddr;
    int32_t iSocketType;
    int32_t iProtocol;
} CSADDR_INFO;

/* as the program lays it out: the address at offset 8, the service class GUID at 16 */
typedef struct {
    uint16_t addressFamily;
    uint64_t btAddr;
    uint8_t serviceClassId[16];
    uint32_t port;
} SOCKADDR_BTH;

/* the handheld's blob: BLOB { ULONG cbSize; BYTE *pBlobData (32 bits) } then BthInquiryResult */
typedef struct {
    uint32_t cbSize;
    uint32_t pBlobData;
    uint64_t ba;
    uint32_t cod;
    uint16_t clock_offset;
    uint8_t page_scan_info[3];
} INQUIRY_BLOB;

#define ALIGN8(n) (((n) + 7) & ~(size_t)7)

int WSALookupServiceBegin(WSAQUERYSETW *restrictions, int controlFlags, lookup **handle)
{
    (void)controlFlags;
    if (handle == NULL || restrictions == NULL)
        return fail(WSAEFAULT);
    *handle = NULL;
    if (!is_started())
        return fail(WSANOTINITIALISED);
    if (restrictions->dwNameSpace != NS_BTH)
        return fail(WSAEINVAL);
    if (radio_mode == 0)
        return fail(WSA_INVALID_PARAMETER);
    lookup *l = calloc(1, sizeof *l);
    if (!l)
        return fail(WSA_NOT_ENOUGH_MEMORY);
    l->count = read_devices(l->devices, MAX_DEVICES);
    *handle = l;
    last_error = 0;
    return 0;
}

int WSALookupServiceNext(lookup *l, int controlFlags, int32_t *bufferLength, WSAQUERYSETW *results)
{
    if (l == NULL)
        return fail(WSA_INVALID_HANDLE);
    if (bufferLength == NULL)
        return fail(WSAEFAULT);
    if (l->next >= l->count)
        return fail(WSA_E_NO_MORE);
    const device *d = &l->devices[l->next];
    size_t nameLen = strlen(d->name);
    size_t offName = ALIGN8(sizeof(WSAQUERYSETW));
    size_t offCsa = ALIGN8(offName + 2 * (nameLen + 1));
    size_t offAddr = ALIGN8(offCsa + sizeof(CSADDR_INFO));
    size_t offBlob = ALIGN8(offAddr + sizeof(SOCKADDR_BTH));
    size_t needed = offBlob + sizeof(INQUIRY_BLOB);
    if (results == NULL || *bufferLength < (int32_t)needed) {
        *bufferLength = (int32_t)needed;
        return fail(WSAEFAULT);
    }
    char *base = (char *)results;
    memset(base, 0, needed);
    results->dwSize = sizeof(WSAQUERYSETW);
    results->dwNameSpace = NS_BTH;
    if (controlFlags & LUP_RETURN_NAME) {
        uint16_t *name = (uint16_t *)(base + offName);
        for (size_t i = 0; i < nameLen; i++)
            name[i] = (unsigned char)d->name[i];
        results->lpszServiceInstanceName = name;
    }
    if (controlFlags & LUP_RETURN_ADDR) {
        SOCKADDR_BTH *remote = (SOCKADDR_BTH *)(base + offAddr);
        remote->addressFamily = AF_BTH;
        remote->btAddr = d->address;
        CSADDR_INFO *csa = (CSADDR_INFO *)(base + offCsa);
        csa->RemoteAddr.lpSockaddr = remote;
        csa->RemoteAddr.iSockaddrLength = sizeof(SOCKADDR_BTH);
        csa->iSocketType = SOCK_STREAM;
        csa->iProtocol = 3;    /* BTHPROTO_RFCOMM */
        results->dwNumberOfCsAddrs = 1;
        results->lpcsaBuffer = csa;
    }
    if (controlFlags & LUP_RETURN_BLOB) {
        INQUIRY_BLOB *blob = (INQUIRY_BLOB *)(base + offBlob);
        blob->cbSize = sizeof(INQUIRY_BLOB) - 8;
        blob->ba = d->address;
        blob->cod = COD_PRINTER;
        results->lpBlob = blob;
    }
    if (!(controlFlags & BTHNS_LUP_NO_ADVANCE))
        l->next++;
    last_error = 0;
    return 0;
}

int WSALookupServiceEnd(lookup *l)
{
    if (l == NULL)
        return fail(WSA_INVALID_HANDLE);
    free(l);
    last_error = 0;
    return 0;
}

/* --- RFCOMM sockets over TCP ---------------------------------------------------------------- */

#define MAX_SOCKETS 64
#define SOCKET_BASE 0x4000    /* apart from coredll's handles, which CloseHandle is also given */

static struct {
    int used;
    int fd;
    int pinLength;
    uint8_t pin[16];
} sockets[MAX_SOCKETS];

static int socket_index(int s)
{
    int i = s - SOCKET_BASE;
    return (i >= 0 && i < MAX_SOCKETS && sockets[i].used) ? i : -1;
}

static int wsa_error(int err)
{
    switch (err) {
    case EINTR: return WSAEINTR;
    case EBADF: return WSAEBADF;
    case EFAULT: return WSAEFAULT;
    case EINVAL: return WSAEINVAL;
    case EMFILE: case ENFILE: return WSAEMFILE;
    case ECONNREFUSED: return WSAECONNREFUSED;
    case ETIMEDOUT: return WSAETIMEDOUT;
    case ECONNRESET: case EPIPE: return WSAECONNRESET;
    case ECONNABORTED: return WSAECONNABORTED;
    case ENOTCONN: return WSAENOTCONN;
    case EHOSTUNREACH: case ENETUNREACH: return WSAEHOSTUNREACH;
    default: return WSAENETDOWN;
    }
}

/* This library's socket/connect/send/recv are Winsock's; the host's are reached by the system
 * call (socket, connect) and by names Winsock's don't take (sendto, recvfrom). */
int socket(int af, int type, int protocol)
{
    (void)protocol;
    if (!is_started())
        return fail(WSANOTINITIALISED);
    if (af != AF_BTH)
        return fail(WSAEAFNOSUPPORT);
    if (type != SOCK_STREAM)
        return fail(WSAEINVAL);
    int fd = (int)syscall(SYS_socket, AF_INET, SOCK_STREAM | SOCK_CLOEXEC, 0);
    if (fd < 0)
        return fail(wsa_error(errno));
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_SOCKETS; i++) {
        if (!sockets[i].used) {
            memset(&sockets[i], 0, sizeof sockets[i]);
            sockets[i].used = 1;
            sockets[i].fd = fd;
            pthread_mutex_unlock(&lock);
            last_error = 0;
            return SOCKET_BASE + i;
        }
    }
    pthread_mutex_unlock(&lock);
    close(fd);
    return fail(WSAEMFILE);
}

int setsockopt(int s, int level, int optname, const void *optval, int optlen)
{
    int i = socket_index(s);
    if (i < 0)
        return fail(WSAENOTSOCK);
    if (level != SOL_RFCOMM)
        return fail(WSAENOPROTOOPT);
    if (optval == NULL && optlen > 0)
        return fail(WSAEFAULT);
    if (optname == SO_BTH_SET_PIN) {
        /* BTH_SOCKOPT_SECURITY as the program lays it out: iLength, the address at 8, the PIN at 16 */
        if (optlen < 32)
            return fail(WSAEFAULT);
        int len = *(const int32_t *)optval;
        if (len < 0 || len > 16)
            return fail(WSAEINVAL);
        sockets[i].pinLength = len;
        memcpy(sockets[i].pin, (const char *)optval + 16, 16);
    }
    last_error = 0;
    return 0;
}

int getsockopt(int s, int level, int optname, void *optval, int *optlen)
{
    (void)optname;
    if (socket_index(s) < 0)
        return fail(WSAENOTSOCK);
    if (optval == NULL || optlen == NULL)
        return fail(WSAEFAULT);
    (void)level;
    return fail(WSAENOPROTOOPT);
}

int connect(int s, const SOCKADDR_BTH *name, int namelen)
{
    int i = socket_index(s);
    if (i < 0)
        return fail(WSAENOTSOCK);
    if (name == NULL || namelen < 16)
        return fail(WSAEFAULT);
    if (name->addressFamily != AF_BTH)
        return fail(WSAEAFNOSUPPORT);
    device list[MAX_DEVICES];
    int n = read_devices(list, MAX_DEVICES), port = 0;
    for (int k = 0; k < n && !port; k++)
        if (list[k].address == name->btAddr)
            port = list[k].port;
    if (radio_mode == 0 || !port)
        return fail(WSAETIMEDOUT);
    struct sockaddr_in to;
    memset(&to, 0, sizeof to);
    to.sin_family = AF_INET;
    to.sin_port = htons((uint16_t)port);
    to.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (syscall(SYS_connect, sockets[i].fd, (struct sockaddr *)&to, sizeof to) != 0)
        return fail(wsa_error(errno));
    last_error = 0;
    return 0;
}

int send(int s, const char *buffer, int length, int flags)
{
    (void)flags;
    int i = socket_index(s);
    if (i < 0)
        return fail(WSAENOTSOCK);
    int sent = 0;
    while (sent < length) {
        ssize_t r = sendto(sockets[i].fd, buffer + sent, (size_t)(length - sent), MSG_NOSIGNAL, NULL, 0);
        if (r < 0) {
            if (errno == EINTR)
                continue;
            return fail(wsa_error(errno));
        }
        sent += (int)r;
    }
    last_error = 0;
    return sent;
}

int recv(int s, char *buffer, int length, int flags)
{
    (void)flags;
    int i = socket_index(s);
    if (i < 0)
        return fail(WSAENOTSOCK);
    ssize_t r;
    do
        r = recvfrom(sockets[i].fd, buffer, (size_t)length, 0, NULL, NULL);
    while (r < 0 && errno == EINTR);
    if (r < 0)
        return fail(wsa_error(errno));
    last_error = 0;
    return (int)r;
}

int closesocket(int s)
{
    int i = socket_index(s);
    if (i < 0)
        return fail(WSAENOTSOCK);
    pthread_mutex_lock(&lock);
    close(sockets[i].fd);
    sockets[i].used = 0;
    pthread_mutex_unlock(&lock);
    last_error = 0;
    return 0;
}

/* --- bthutil.dll: the radio ---------------------------------------------------------------- */

int BthGetMode(int *mode)
{
    if (mode == NULL)
        return WSA_INVALID_PARAMETER;
    *mode = radio_mode;
    return 0;
}

int BthSetMode(int mode)
{
    if (mode < 0 || mode > 2)
        return WSA_INVALID_PARAMETER;
    radio_mode = mode;
    return 0;
}
