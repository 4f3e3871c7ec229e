/*
 * Stand-in for Windows' wininet.dll: the functions the add-in calls through P/Invoke (003 Wininet,
 * WininetRequest, WininetResponse; 004 WininetCookies), over plain HTTP/1.1 on sockets. One cookie
 * store serves the requests (Set-Cookie is kept, a Cookie header is sent) and the cookie calls.
 * Strings: the 'W' entry points take UTF-16 (CharSet.Unicode); the cookie calls and
 * InternetSetOption are declared CharSet.Auto, which Mono marshals as UTF-8 off Windows.
 * Errors are returned through errno, which Mono reads as the last Win32 error (SetLastError).
 * No https, no proxy, no cache, no redirects followed, no authentication.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <poll.h>
#include <netdb.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

typedef uint16_t WCHAR;
typedef int BOOL;
#define EXPORT __attribute__((visibility("default")))

#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INTERNET_TIMEOUT 12002
#define ERROR_INTERNET_NAME_NOT_RESOLVED 12007
#define ERROR_INTERNET_INVALID_OPTION 12009
#define ERROR_INTERNET_INCORRECT_HANDLE_TYPE 12018
#define ERROR_INTERNET_CANNOT_CONNECT 12029
#define ERROR_INTERNET_CONNECTION_RESET 12031
#define ERROR_HTTP_HEADER_NOT_FOUND 12150
#define ERROR_HTTP_INVALID_SERVER_RESPONSE 12152
#define ERROR_INTERNET_SECURITY_CHANNEL_ERROR 12157

#define INTERNET_OPTION_END_BROWSER_SESSION 42
#define INTERNET_FLAG_PRAGMA_NOCACHE 0x00000100u
#define INTERNET_FLAG_SECURE 0x00800000u
#define HTTP_QUERY_CONTENT_TYPE 1
#define HTTP_QUERY_STATUS_CODE 19
#define HTTP_QUERY_CONTENT_ENCODING 29

enum kind { SESSION = 1, CONNECT, REQUEST };

typedef struct handle {
    int kind;
    char *agent;              /* session */
    char *host;               /* connect, request */
    unsigned port;
    char *verb, *path;        /* request */
    unsigned flags;
    int status;               /* after the send */
    char *headers;            /* response header lines, "\r\n" separated */
    char *body;
    size_t body_len, read_pos;
} handle;

/* ---- strings ---- */

static char *utf16_to_utf8(const WCHAR *s, int len)
{
    if (s == NULL)
        return NULL;
    if (len < 0)
        for (len = 0; s[len]; len++)
            ;
    char *out = malloc((size_t)len * 3 + 1), *p = out;
    for (int i = 0; i < len; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < len && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = (char)(0xC0 | c >> 6); *p++ = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { *p++ = (char)(0xE0 | c >> 12); *p++ = (char)(0x80 | (c >> 6 & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
        else { *p++ = (char)(0xF0 | c >> 18); *p++ = (char)(0x80 | (c >> 12 & 0x3F)); *p++ = (char)(0x80 | (c >> 6 & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
    }
    *p = 0;
    return out;
}

/* Header values are ASCII/Latin-1; each byte becomes one UTF-16 unit. */
static size_t latin1_to_utf16(const char *s, WCHAR *out)
{
    size_t n = 0;
    for (; s[n]; n++)
        if (out) out[n] = (unsigned char)s[n];
    if (out) out[n] = 0;
    return n;
}

typedef struct { char *p; size_t len, cap; } buf;

static void buf_add(buf *b, const char *s, size_t n)
{
    if (b->len + n + 1 > b->cap) {
        b->cap = (b->len + n + 1) * 2;
        b->p = realloc(b->p, b->cap);
    }
    memcpy(b->p + b->len, s, n);
    b->len += n;
    b->p[b->len] = 0;
}

static void buf_str(buf *b, const char *s) { buf_add(b, s, strlen(s)); }

static char *trim(char *s)
{
    while (*s == ' ' || *s == '\t') s++;
    char *e = s + strlen(s);
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n')) *--e = 0;
    return s;
}

/* ---- the cookie store ---- */

typedef struct cookie {
    char *domain, *path, *name, *value;
    int host_only, persistent;
    struct cookie *next;
} cookie;

static cookie *cookies;
static pthread_mutex_t cookie_lock = PTHREAD_MUTEX_INITIALIZER;

static void cookie_free(cookie *c)
{
    free(c->domain); free(c->path); free(c->name); free(c->value); free(c);
}

/* Splits "http://host:port/path?q" into host and path (lower-case host, path without query). */
static int parse_url(const char *url, char **host, char **path)
{
    const char *p = strstr(url, "://");
    if (p == NULL)
        return 0;
    p += 3;
    size_t n = strcspn(p, ":/?#");
    *host = strndup(p, n);
    for (char *h = *host; *h; h++) *h = (char)tolower((unsigned char)*h);
    p += n;
    p += strcspn(p, "/?#");
    *path = *p == '/' ? strndup(p, strcspn(p, "?#")) : strdup("/");
    return 1;
}

static int domain_match(const cookie *c, const char *host)
{
    if (strcasecmp(c->domain, host) == 0)
        return 1;
    if (c->host_only)
        return 0;
    size_t hl = strlen(host), dl = strlen(c->domain);
    return hl > dl && strcasecmp(host + hl - dl, c->domain) == 0 && host[hl - dl - 1] == '.';
}

static int path_match(const cookie *c, const char *path)
{
    size_t n = strlen(c->path);
    return strncmp(c->path, path, n) == 0 && (path[n] == 0 || path[n] == '/' || c->path[n - 1] == '/');
}

/* Keeps one "name=value; attr=..." cookie for host/path: replaces or removes a cookie of the
   same name, domain and path; an expired one only removes. */
static void cookie_store(const char *host, const char *req_path, const char *line)
{
    char *copy = strdup(line), *save = NULL;
    char *nv = strtok_r(copy, ";", &save);
    char *eq = nv ? strchr(nv, '=') : NULL;
    if (eq == NULL) { free(copy); return; }
    *eq = 0;
    char *name = trim(nv), *value = trim(eq + 1);
    char *domain = NULL, *path = NULL;
    int persistent = 0, expired = 0;
    for (char *a; (a = strtok_r(NULL, ";", &save)) != NULL;) {
        char *v = strchr(a, '=');
        if (v) *v++ = 0;
        a = trim(a);
        v = v ? trim(v) : "";
        if (strcasecmp(a, "domain") == 0 && *v) domain = v[0] == '.' ? v + 1 : v;
        else if (strcasecmp(a, "path") == 0 && v[0] == '/') path = v;
        else if (strcasecmp(a, "max-age") == 0) { persistent = 1; expired = atol(v) <= 0; }
        else if (strcasecmp(a, "expires") == 0 && !expired) {
            struct tm tm;
            memset(&tm, 0, sizeof tm);
            persistent = 1;
            if (strptime(v, "%a, %d %b %Y %H:%M:%S", &tm) || strptime(v, "%a, %d-%b-%Y %H:%M:%S", &tm))
                expired = timegm(&tm) <= time(NULL);
        }
    }
    char *def_path = NULL;
    if (path == NULL) {
        const char *slash = strrchr(req_path, '/');
        def_path = slash == NULL || slash == req_path ? strdup("/") : strndup(req_path, (size_t)(slash - req_path));
        path = def_path;
    }
    pthread_mutex_lock(&cookie_lock);
    for (cookie **pc = &cookies; *pc;) {
        cookie *c = *pc;
        if (strcmp(c->name, name) == 0 && strcasecmp(c->domain, domain ? domain : host) == 0 && strcmp(c->path, path) == 0) {
            *pc = c->next;
            cookie_free(c);
        } else
            pc = &c->next;
    }
    if (!expired) {
        cookie *c = calloc(1, sizeof *c);
        c->domain = strdup(domain ? domain : host);
        c->host_only = domain == NULL;
        c->path = strdup(path);
        c->name = strdup(name);
        c->value = strdup(value);
        c->persistent = persistent;
        c->next = cookies;
        cookies = c;
    }
    pthread_mutex_unlock(&cookie_lock);
    free(def_path);
    free(copy);
}

/* "n1=v1; n2=v2" of the cookies for host/path (only the named one when name is given); NULL if none. */
static char *cookie_header(const char *host, const char *path, const char *name)
{
    buf b = {0};
    pthread_mutex_lock(&cookie_lock);
    for (cookie *c = cookies; c; c = c->next) {
        if (!domain_match(c, host) || !path_match(c, path) || (name && strcmp(c->name, name) != 0))
            continue;
        if (b.len) buf_str(&b, "; ");
        buf_str(&b, c->name);
        buf_str(&b, "=");
        buf_str(&b, c->value);
    }
    pthread_mutex_unlock(&cookie_lock);
    return b.p;
}

static void end_browser_session(void)
{
    pthread_mutex_lock(&cookie_lock);
    for (cookie **pc = &cookies; *pc;) {
        cookie *c = *pc;
        if (!c->persistent) { *pc = c->next; cookie_free(c); }
        else pc = &c->next;
    }
    pthread_mutex_unlock(&cookie_lock);
}

/* ---- handles ---- */

EXPORT void *InternetOpenW(const WCHAR *agent, int accessType, const WCHAR *proxy, const WCHAR *proxyBypass, int flags)
{
    (void)accessType; (void)proxy; (void)proxyBypass; (void)flags;
    handle *h = calloc(1, sizeof *h);
    h->kind = SESSION;
    h->agent = agent ? utf16_to_utf8(agent, -1) : strdup("WinINet");
    return h;
}

EXPORT void *InternetConnectW(handle *session, const WCHAR *server, uint16_t port, const WCHAR *user,
                              const WCHAR *password, int service, int flags, void *context)
{
    (void)user; (void)password; (void)service; (void)flags; (void)context;
    if (session == NULL || session->kind != SESSION) { errno = ERROR_INTERNET_INCORRECT_HANDLE_TYPE; return NULL; }
    if (server == NULL) { errno = ERROR_INVALID_PARAMETER; return NULL; }
    handle *h = calloc(1, sizeof *h);
    h->kind = CONNECT;
    h->agent = strdup(session->agent);
    h->host = utf16_to_utf8(server, -1);
    for (char *p = h->host; *p; p++) *p = (char)tolower((unsigned char)*p);
    h->port = port ? port : 80;
    return h;
}

EXPORT void *HttpOpenRequestW(handle *connect, const WCHAR *verb, const WCHAR *object, const WCHAR *version,
                              const WCHAR *referrer, void *acceptTypes, unsigned flags, void *context)
{
    (void)version; (void)referrer; (void)acceptTypes; (void)context;
    if (connect == NULL || connect->kind != CONNECT) { errno = ERROR_INTERNET_INCORRECT_HANDLE_TYPE; return NULL; }
    handle *h = calloc(1, sizeof *h);
    h->kind = REQUEST;
    h->agent = strdup(connect->agent);
    h->host = strdup(connect->host);
    h->port = connect->port;
    h->verb = verb ? utf16_to_utf8(verb, -1) : strdup("GET");
    h->path = object && object[0] ? utf16_to_utf8(object, -1) : strdup("/");
    h->flags = flags;
    return h;
}

EXPORT BOOL InternetCloseHandle(handle *h)
{
    if (h == NULL) { errno = ERROR_INVALID_PARAMETER; return 0; }
    free(h->agent); free(h->host); free(h->verb); free(h->path); free(h->headers); free(h->body);
    h->kind = 0;
    free(h);
    return 1;
}

/* ---- one exchange ---- */

/* Mono interrupts threads with signals (garbage collection): an interrupted connect goes on in
   the background, and an interrupted send or recv is simply tried again. */
static int connect_finished(int fd)
{
    if (errno != EINTR) return 0;
    struct pollfd p = { fd, POLLOUT, 0 };
    int n, soerr = 0;
    socklen_t len = sizeof soerr;
    do { n = poll(&p, 1, 120000); } while (n < 0 && errno == EINTR);
    return n == 1 && getsockopt(fd, SOL_SOCKET, SO_ERROR, &soerr, &len) == 0 && soerr == 0;
}

static int connect_to(const char *host, unsigned port, int *err)
{
    struct addrinfo hints, *res, *ai;
    char service[16];
    memset(&hints, 0, sizeof hints);
    hints.ai_family = AF_UNSPEC;
    hints.ai_socktype = SOCK_STREAM;
    snprintf(service, sizeof service, "%u", port);
    if (getaddrinfo(host, service, &hints, &res) != 0) { *err = ERROR_INTERNET_NAME_NOT_RESOLVED; return -1; }
    int fd = -1;
    for (ai = res; ai && fd < 0; ai = ai->ai_next) {
        fd = socket(ai->ai_family, ai->ai_socktype, ai->ai_protocol);
        if (fd >= 0 && connect(fd, ai->ai_addr, ai->ai_addrlen) != 0 && !connect_finished(fd)) { close(fd); fd = -1; }
    }
    freeaddrinfo(res);
    if (fd < 0) { *err = ERROR_INTERNET_CANNOT_CONNECT; return -1; }
    struct timeval tv = { 120, 0 };
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
    setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
    return fd;
}

static const char *find_header(const char *headers, const char *name)
{
    size_t n = strlen(name);
    for (const char *p = headers; p && *p; p = strstr(p, "\r\n") ? strstr(p, "\r\n") + 2 : NULL)
        if (strncasecmp(p, name, n) == 0 && p[n] == ':')
            return p + n + 1;
    return NULL;
}

static char *header_value(const char *headers, const char *name)
{
    const char *v = find_header(headers, name);
    if (v == NULL) return NULL;
    char *s = strndup(v, strcspn(v, "\r\n"));
    char *t = strdup(trim(s));
    free(s);
    return t;
}

/* Decodes a chunked body in place; returns its length, or -1 when malformed. */
static long dechunk(char *data, size_t len)
{
    size_t in = 0, out = 0;
    for (;;) {
        char *end;
        unsigned long size = strtoul(data + in, &end, 16);
        char *eol = memmem(data + in, len - in, "\r\n", 2);
        if (end == data + in || eol == NULL) return -1;
        in = (size_t)(eol - data) + 2;
        if (size == 0) return (long)out;
        if (in + size > len) return -1;
        memmove(data + out, data + in, size);
        out += size;
        in += size + 2;
        if (in > len) return -1;
    }
}

EXPORT BOOL HttpSendRequestW(handle *h, const WCHAR *headers, int headersLength, const char *optional, int optionalLength)
{
    if (h == NULL || h->kind != REQUEST) { errno = ERROR_INTERNET_INCORRECT_HANDLE_TYPE; return 0; }
    if (h->flags & INTERNET_FLAG_SECURE) { errno = ERROR_INTERNET_SECURITY_CHANNEL_ERROR; return 0; }
    char *path_only = strndup(h->path, strcspn(h->path, "?#"));
    char *stored = cookie_header(h->host, path_only, NULL);
    free(path_only);

    buf req = {0};
    char line[512];
    snprintf(line, sizeof line, "%s %s HTTP/1.1\r\nHost: %s:%u\r\nUser-Agent: %s\r\nConnection: close\r\n",
             h->verb, h->path, h->host, h->port, h->agent);
    buf_str(&req, line);
    int cookie_sent = 0;
    char *extra = headers && headersLength != 0 ? utf16_to_utf8(headers, headersLength) : NULL;
    char *save = NULL;
    for (char *l = extra ? strtok_r(extra, "\r\n", &save) : NULL; l; l = strtok_r(NULL, "\r\n", &save)) {
        if (*trim(l) == 0) continue;
        buf_str(&req, l);
        if (strncasecmp(l, "Cookie:", 7) == 0 && stored) {
            buf_str(&req, "; ");
            buf_str(&req, stored);
            cookie_sent = 1;
        }
        buf_str(&req, "\r\n");
    }
    free(extra);
    if (stored && !cookie_sent) {
        buf_str(&req, "Cookie: ");
        buf_str(&req, stored);
        buf_str(&req, "\r\n");
    }
    free(stored);
    if (h->flags & INTERNET_FLAG_PRAGMA_NOCACHE) buf_str(&req, "Pragma: no-cache\r\n");
    if (optionalLength > 0 || strcmp(h->verb, "GET") != 0) {
        snprintf(line, sizeof line, "Content-Length: %d\r\n", optionalLength > 0 ? optionalLength : 0);
        buf_str(&req, line);
    }
    buf_str(&req, "\r\n");
    if (optional && optionalLength > 0) buf_add(&req, optional, (size_t)optionalLength);

    int err = 0;
    int fd = connect_to(h->host, h->port, &err);
    if (fd < 0) { free(req.p); errno = err; return 0; }
    for (size_t sent = 0; sent < req.len;) {
        ssize_t n = send(fd, req.p + sent, req.len - sent, MSG_NOSIGNAL);
        if (n < 0 && errno == EINTR) continue;
        if (n <= 0) { close(fd); free(req.p); errno = ERROR_INTERNET_CONNECTION_RESET; return 0; }
        sent += (size_t)n;
    }
    free(req.p);

    buf resp = {0};
    char chunk[8192];
    for (;;) {
        ssize_t n = recv(fd, chunk, sizeof chunk, 0);
        if (n < 0 && errno == EINTR) continue;
        if (n == 0) break;
        if (n < 0) {
            int timeout = errno == EAGAIN || errno == EWOULDBLOCK;
            close(fd); free(resp.p);
            errno = timeout ? ERROR_INTERNET_TIMEOUT : ERROR_INTERNET_CONNECTION_RESET;
            return 0;
        }
        buf_add(&resp, chunk, (size_t)n);
    }
    close(fd);

    /* status line and headers; an interim 1xx response is skipped */
    char *start = resp.p, *end = NULL;
    int status = 0;
    while (start && (end = memmem(start, resp.len - (size_t)(start - resp.p), "\r\n\r\n", 4)) != NULL) {
        if (sscanf(start, "HTTP/%*d.%*d %d", &status) != 1) { status = 0; break; }
        if (status >= 200 || status < 100) break;
        start = end + 4;
    }
    if (status == 0 || end == NULL) { free(resp.p); errno = ERROR_HTTP_INVALID_SERVER_RESPONSE; return 0; }
    char *first_eol = strstr(start, "\r\n");
    free(h->headers); free(h->body);
    h->headers = strndup(first_eol + 2, (size_t)(end - first_eol));
    h->status = status;
    size_t body_len = resp.len - (size_t)(end + 4 - resp.p);
    h->body = malloc(body_len + 1);
    memcpy(h->body, end + 4, body_len);
    free(resp.p);

    char *te = header_value(h->headers, "Transfer-Encoding");
    char *cl = header_value(h->headers, "Content-Length");
    if (te && strcasestr(te, "chunked")) {
        long n = dechunk(h->body, body_len);
        if (n < 0) { free(te); free(cl); errno = ERROR_HTTP_INVALID_SERVER_RESPONSE; return 0; }
        body_len = (size_t)n;
    } else if (cl && (size_t)atol(cl) < body_len)
        body_len = (size_t)atol(cl);
    free(te); free(cl);
    h->body_len = body_len;
    h->read_pos = 0;

    /* keep the cookies the response sets */
    char *req_path = strndup(h->path, strcspn(h->path, "?#"));
    for (const char *p = h->headers; (p = find_header(p, "Set-Cookie")) != NULL;) {
        char *v = strndup(p, strcspn(p, "\r\n"));
        cookie_store(h->host, req_path, trim(v));
        free(v);
    }
    free(req_path);
    return 1;
}

EXPORT BOOL HttpQueryInfoW(handle *h, int infoLevel, WCHAR *buffer, int *bufferLength, void *index)
{
    (void)index;
    if (h == NULL || h->kind != REQUEST || h->headers == NULL) { errno = ERROR_INTERNET_INCORRECT_HANDLE_TYPE; return 0; }
    char *value = NULL;
    char status[16];
    switch (infoLevel & 0xFFFF) {
    case HTTP_QUERY_STATUS_CODE:
        snprintf(status, sizeof status, "%d", h->status);
        value = strdup(status);
        break;
    case HTTP_QUERY_CONTENT_TYPE: value = header_value(h->headers, "Content-Type"); break;
    case HTTP_QUERY_CONTENT_ENCODING: value = header_value(h->headers, "Content-Encoding"); break;
    default: errno = ERROR_INVALID_PARAMETER; return 0;
    }
    if (value == NULL) { errno = ERROR_HTTP_HEADER_NOT_FOUND; return 0; }
    size_t chars = latin1_to_utf16(value, NULL);
    if (buffer == NULL || (size_t)*bufferLength < (chars + 1) * sizeof(WCHAR)) {
        *bufferLength = (int)((chars + 1) * sizeof(WCHAR));
        free(value);
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    latin1_to_utf16(value, buffer);
    *bufferLength = (int)(chars * sizeof(WCHAR));
    free(value);
    return 1;
}

EXPORT BOOL InternetReadFile(handle *h, char *buffer, int toRead, int *read)
{
    if (h == NULL || h->kind != REQUEST || h->body == NULL) { errno = ERROR_INTERNET_INCORRECT_HANDLE_TYPE; return 0; }
    size_t n = h->body_len - h->read_pos;
    if (toRead >= 0 && n > (size_t)toRead) n = (size_t)toRead;
    memcpy(buffer, h->body + h->read_pos, n);
    h->read_pos += n;
    *read = (int)n;
    return 1;
}

static BOOL set_option(void *h, int option)
{
    (void)h;
    if (option != INTERNET_OPTION_END_BROWSER_SESSION) { errno = ERROR_INTERNET_INVALID_OPTION; return 0; }
    end_browser_session();
    return 1;
}

EXPORT BOOL InternetSetOptionW(void *h, int option, void *buffer, int length)
{
    (void)buffer; (void)length;
    return set_option(h, option);
}

EXPORT BOOL InternetSetOption(void *h, int option, void *buffer, int length)
{
    (void)buffer; (void)length;
    return set_option(h, option);
}

/* ---- cookie calls (UTF-8) ---- */

EXPORT BOOL InternetGetCookie(const char *url, const char *name, char *data, int *size)
{
    char *host, *path;
    if (url == NULL || size == NULL || !parse_url(url, &host, &path)) { errno = ERROR_INVALID_PARAMETER; return 0; }
    char *value = cookie_header(host, path, name);
    free(host); free(path);
    if (value == NULL) { errno = ERROR_NO_MORE_ITEMS; return 0; }
    size_t n = strlen(value);
    if (data == NULL || (size_t)*size < n + 1) {
        *size = (int)n + 1;
        free(value);
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memcpy(data, value, n + 1);
    *size = (int)n;
    free(value);
    return 1;
}

EXPORT BOOL InternetSetCookie(const char *url, const char *name, const char *data)
{
    char *host, *path;
    if (url == NULL || data == NULL || !parse_url(url, &host, &path)) { errno = ERROR_INVALID_PARAMETER; return 0; }
    buf line = {0};
    if (name) { buf_str(&line, name); buf_str(&line, "="); }
    buf_str(&line, data);
    if (strchr(line.p, '=') == NULL) { free(line.p); free(host); free(path); errno = ERROR_INVALID_PARAMETER; return 0; }
    cookie_store(host, path, line.p);
    free(line.p); free(host); free(path);
    return 1;
}
