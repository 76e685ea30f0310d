/* STAND-IN: a small replacement for the vendor's XLDownload.dll download engine, which no registry
 * serves. Only the calls PelsaVia makes, with its return codes and task statuses. Each task runs an
 * HTTP/1.0 GET (plain sockets, http:// only) on its own thread into <file>.td, keeps its url in
 * <file>.td.cfg, and renames the .td to <file> once whole; a .td is resumed with a Range request.
 * Strings arrive as UTF-8 (Mono marshals CharSet.Auto as char* off Windows); '\' counts as '/'.
 * Build: gcc -shared -fPIC -O2 -pthread -o <outdir>/XLDownload.dll XLDownload.c
 */
#include <errno.h>
#include <netdb.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <unistd.h>

#define XL_SUCCESS 0
#define XL_ERROR_FAIL 0x10000000
#define XL_ERROR_UNINITAILIZE (XL_ERROR_FAIL + 1)
#define XL_ERROR_UNSPORTED_PROTOCOL (XL_ERROR_FAIL + 2)
#define XL_ERROR_POINTER_IS_NULL (XL_ERROR_FAIL + 5)
#define XL_ERROR_STRING_IS_EMPTY (XL_ERROR_FAIL + 6)
#define XL_ERROR_TASK_DONT_EXIST (XL_ERROR_FAIL + 11)
#define XL_ERROR_FILE_ALREADY_EXIST (XL_ERROR_FAIL + 16)
#define XL_ERROR_FILE_DONT_EXIST (XL_ERROR_FAIL + 17)
#define XL_ERROR_READ_CFG_FILE_FAIL (XL_ERROR_FAIL + 18)
#define XL_ERROR_WRITE_CFG_FILE_FAIL (XL_ERROR_FAIL + 19)
#define XL_ERROR_CANNOT_CONTINUE_TASK (XL_ERROR_FAIL + 20)
#define XL_ERROR_CANNOT_PAUSE_TASK (XL_ERROR_FAIL + 21)

enum { ST_CONNECT = 0, ST_DOWNLOAD = 2, ST_PAUSE = 10, ST_SUCCESS = 11, ST_FAIL = 12 };

static const char *messages[] = {
    "通用失败", "未初始化", "不支持此种协议", "初始化下载托盘图标失败", "在下载托盘图标上添加下载任务失败",
    "指针为空", "字符串为空", "不包含文件名", "创建文件夹失败", "内存分配失败", "参数无效", "任务不存在",
    "文件名无效", "没有实现", "下载任务数量已经达到最大值", "无效的任务类型", "下载文件已经存在",
    "下载文件不存在", "读取配置文件失败", "写配置文件失败", "无法恢复该任务", "无法暂停该任务",
    "缓冲区太小", "初始化线程提前退出"};

typedef struct Task {
    int id, status, stop, sock, running;
    unsigned long long fileSize, recvSize;
    char file[4096], url[2048];
    pthread_t thread;
    struct Task *next;
} Task;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Task *tasks;
static int lastId, inited;

static Task *find(int id)
{
    Task *t = tasks;
    while (t && t->id != id) t = t->next;
    return t;
}

/* Closes the task's socket, after which XLStopTask no longer touches it. */
static void drop(Task *t, int fd)
{
    pthread_mutex_lock(&lock);
    t->sock = -1;
    pthread_mutex_unlock(&lock);
    close(fd);
}

/* Opens a connection to the url's host, or returns -1. */
static int connect_url(Task *t, const char *url, char *host, size_t hostlen, const char **path)
{
    const char *h = url + 7, *end = h + strcspn(h, "/"), *colon = memchr(h, ':', end - h);
    const char *port = "80";
    char portbuf[16];
    struct addrinfo hints = {0}, *ai, *a;
    int fd = -1;
    size_t n = (colon ? colon : end) - h;
    if (n == 0 || n >= hostlen) return -1;
    memcpy(host, h, n);
    host[n] = 0;
    if (colon) {
        snprintf(portbuf, sizeof portbuf, "%.*s", (int)(end - colon - 1), colon + 1);
        port = portbuf;
    }
    *path = *end ? end : "/";
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(host, port, &hints, &ai) != 0) return -1;
    for (a = ai; a && fd < 0; a = a->ai_next) {
        struct timeval tv = {30, 0};
        fd = socket(a->ai_family, a->ai_socktype, a->ai_protocol);
        if (fd < 0) continue;
        setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
        setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
        pthread_mutex_lock(&lock);
        int stop = t->stop;
        t->sock = fd; /* XLStopTask shuts this socket down to end a blocked recv */
        pthread_mutex_unlock(&lock);
        if (stop || connect(fd, a->ai_addr, a->ai_addrlen) != 0) {
            drop(t, fd);
            fd = -1;
        }
    }
    freeaddrinfo(ai);
    if (colon) snprintf(host + n, hostlen - n, ":%s", port);
    return fd;
}

/* Returns the value of a header line in head, or NULL. */
static const char *header(const char *head, const char *name)
{
    size_t n = strlen(name);
    for (const char *p = strstr(head, "\r\n"); p; p = strstr(p + 2, "\r\n"))
        if (strncasecmp(p + 2, name, n) == 0 && p[2 + n] == ':') return p + 3 + n + strspn(p + 3 + n, " ");
    return NULL;
}

static void *run(void *arg)
{
    Task *t = arg;
    char url[2048], td[4100], cfg[4104], host[300], buf[65536];
    int redirects = 0;
    snprintf(url, sizeof url, "%s", t->url);
    snprintf(td, sizeof td, "%s.td", t->file);
    snprintf(cfg, sizeof cfg, "%s.td.cfg", t->file);
    for (;;) {
        struct stat st;
        unsigned long long from = stat(td, &st) == 0 ? (unsigned long long)st.st_size : 0, length = 0;
        const char *path, *v;
        size_t got = 0;
        char *body = NULL;
        int code = 0, fd = connect_url(t, url, host, sizeof host, &path);
        if (fd < 0) break;
        int len = snprintf(buf, sizeof buf, "GET %s HTTP/1.0\r\nHost: %s\r\nAccept: */*\r\n", path, host);
        if (from) len += snprintf(buf + len, sizeof buf - len, "Range: bytes=%llu-\r\n", from);
        len += snprintf(buf + len, sizeof buf - len, "\r\n");
        if (send(fd, buf, len, MSG_NOSIGNAL) != len) { drop(t, fd); break; }
        while (!body && got < sizeof buf - 1) { /* read the reply head */
            ssize_t r = recv(fd, buf + got, sizeof buf - 1 - got, 0);
            if (r <= 0) break;
            got += r;
            buf[got] = 0;
            body = strstr(buf, "\r\n\r\n");
        }
        if (!body || sscanf(buf, "HTTP/%*s %d", &code) != 1) { drop(t, fd); break; }
        body[2] = 0;
        body += 4;
        if (code >= 300 && code < 400 && (v = header(buf, "Location")) && redirects++ < 5 &&
            strncasecmp(v, "http://", 7) == 0) {
            snprintf(url, sizeof url, "%.*s", (int)strcspn(v, "\r"), v);
            drop(t, fd);
            continue;
        }
        if (code != 200 && code != 206) { drop(t, fd); break; }
        if (code == 200) from = 0; /* the server ignored the Range: start over */
        if ((v = header(buf, "Content-Length"))) length = from + strtoull(v, NULL, 10);
        if (code == 206 && (v = header(buf, "Content-Range")) && (v = strchr(v, '/')) && v[1] != '*')
            length = strtoull(v + 1, NULL, 10);
        FILE *out = fopen(td, from ? "ab" : "wb");
        if (!out) { drop(t, fd); break; }
        pthread_mutex_lock(&lock);
        t->status = ST_DOWNLOAD;
        t->fileSize = length;
        t->recvSize = from;
        pthread_mutex_unlock(&lock);
        size_t n = got - (body - buf);
        memmove(buf, body, n);
        ssize_t r = 1;
        while (r > 0 && fwrite(buf, 1, n, out) == n) {
            pthread_mutex_lock(&lock);
            t->recvSize += n;
            pthread_mutex_unlock(&lock);
            n = r = recv(fd, buf, sizeof buf, 0);
        }
        drop(t, fd);
        if (fclose(out) != 0 || r < 0 || (length && t->recvSize != length) || t->stop) break;
        if (rename(td, t->file) != 0) break;
        unlink(cfg);
        pthread_mutex_lock(&lock);
        t->fileSize = t->recvSize;
        t->status = ST_SUCCESS;
        pthread_mutex_unlock(&lock);
        return NULL;
    }
    pthread_mutex_lock(&lock);
    t->status = ST_FAIL; /* the .td and .td.cfg stay for a later XLContinueTaskFromTdFile */
    pthread_mutex_unlock(&lock);
    return NULL;
}

static int start(Task *t)
{
    t->status = ST_CONNECT;
    t->stop = 0;
    t->sock = -1;
    t->running = pthread_create(&t->thread, NULL, run, t) == 0;
    return t->running ? XL_SUCCESS : XL_ERROR_FAIL;
}

/* Ends a task's thread, keeping its files. */
static void halt(Task *t)
{
    pthread_mutex_lock(&lock);
    t->stop = 1;
    if (t->sock >= 0) shutdown(t->sock, SHUT_RDWR);
    pthread_mutex_unlock(&lock);
    if (t->running) pthread_join(t->thread, NULL);
    t->running = 0;
}

/* Adds a task for file and url and starts it; file has '\' turned into '/'. */
static unsigned add(const char *file, const char *url, int *taskId)
{
    Task *t = calloc(1, sizeof *t);
    if (!t) return XL_ERROR_FAIL;
    snprintf(t->file, sizeof t->file, "%s", file);
    snprintf(t->url, sizeof t->url, "%s", url);
    for (char *p = t->file; *p; p++) if (*p == '\\') *p = '/';
    pthread_mutex_lock(&lock);
    t->id = *taskId = ++lastId;
    t->next = tasks;
    tasks = t;
    pthread_mutex_unlock(&lock);
    return start(t);
}

int XLInitDownloadEngine(void)
{
    inited = 1;
    return 1;
}

unsigned XLURLDownloadToFile(const char *fileName, const char *url, const char *refUrl, int *taskId)
{
    char file[4096], path[4104];
    (void)refUrl;
    if (!inited) return XL_ERROR_UNINITAILIZE;
    if (!fileName || !url || !taskId) return XL_ERROR_POINTER_IS_NULL;
    if (!*fileName || !*url) return XL_ERROR_STRING_IS_EMPTY;
    if (strncasecmp(url, "http://", 7) != 0) return XL_ERROR_UNSPORTED_PROTOCOL;
    snprintf(file, sizeof file, "%s", fileName);
    for (char *p = file; *p; p++) if (*p == '\\') *p = '/';
    if (access(file, F_OK) == 0) return XL_ERROR_FILE_ALREADY_EXIST;
    snprintf(path, sizeof path, "%s.td", file);
    unlink(path); /* a fresh task starts from the first byte */
    snprintf(path, sizeof path, "%s.td.cfg", file);
    FILE *cfg = fopen(path, "w");
    if (!cfg) return XL_ERROR_WRITE_CFG_FILE_FAIL;
    int ok = fputs(url, cfg) >= 0;
    if (fclose(cfg) != 0 || !ok) return XL_ERROR_WRITE_CFG_FILE_FAIL;
    return add(file, url, taskId);
}

unsigned XLContinueTaskFromTdFile(const char *tdFile, int *taskId)
{
    char file[4096], path[4104], url[2048] = "";
    if (!inited) return XL_ERROR_UNINITAILIZE;
    if (!tdFile || !taskId) return XL_ERROR_POINTER_IS_NULL;
    size_t n = strlen(tdFile);
    if (n < 4 || n >= sizeof file || strcmp(tdFile + n - 3, ".td") != 0) return XL_ERROR_CANNOT_CONTINUE_TASK;
    memcpy(file, tdFile, n - 3);
    file[n - 3] = 0;
    for (char *p = file; *p; p++) if (*p == '\\') *p = '/';
    snprintf(path, sizeof path, "%s.td", file);
    if (access(path, F_OK) != 0) return XL_ERROR_FILE_DONT_EXIST;
    snprintf(path, sizeof path, "%s.td.cfg", file);
    FILE *cfg = fopen(path, "r");
    if (!cfg) return XL_ERROR_READ_CFG_FILE_FAIL;
    int ok = fgets(url, sizeof url, cfg) != NULL;
    fclose(cfg);
    url[strcspn(url, "\r\n")] = 0;
    if (!ok || strncasecmp(url, "http://", 7) != 0) return XL_ERROR_READ_CFG_FILE_FAIL;
    return add(file, url, taskId);
}

unsigned XLQueryTaskInfo(int taskId, int *status, unsigned long long *fileSize, unsigned long long *recvSize)
{
    unsigned ret = XL_ERROR_TASK_DONT_EXIST;
    if (!status || !fileSize || !recvSize) return XL_ERROR_POINTER_IS_NULL;
    pthread_mutex_lock(&lock);
    Task *t = find(taskId);
    if (t) {
        *status = t->status;
        *fileSize = t->fileSize;
        *recvSize = t->recvSize;
        ret = XL_SUCCESS;
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

/* Pausing ends the task's thread; the task lives on, paused, under a new id. */
unsigned XLPauseTask(int taskId, int *newTaskId)
{
    pthread_mutex_lock(&lock);
    Task *t = find(taskId);
    pthread_mutex_unlock(&lock);
    if (!t) return XL_ERROR_TASK_DONT_EXIST;
    if (!newTaskId) return XL_ERROR_POINTER_IS_NULL;
    if (t->status == ST_SUCCESS) return XL_ERROR_CANNOT_PAUSE_TASK;
    halt(t);
    pthread_mutex_lock(&lock);
    t->status = ST_PAUSE;
    t->id = *newTaskId = ++lastId;
    pthread_mutex_unlock(&lock);
    return XL_SUCCESS;
}

unsigned XLContinueTask(int taskId)
{
    pthread_mutex_lock(&lock);
    Task *t = find(taskId);
    pthread_mutex_unlock(&lock);
    if (!t) return XL_ERROR_TASK_DONT_EXIST;
    if (t->status != ST_PAUSE) return XL_ERROR_CANNOT_CONTINUE_TASK;
    return start(t);
}

/* Stopping ends the task and forgets its id; an unfinished .td stays for a later continue. */
void XLStopTask(int taskId)
{
    pthread_mutex_lock(&lock);
    Task **p = &tasks;
    while (*p && (*p)->id != taskId) p = &(*p)->next;
    Task *t = *p;
    if (t) *p = t->next;
    pthread_mutex_unlock(&lock);
    if (!t) return;
    halt(t);
    free(t);
}

int XLUninitDownloadEngine(void)
{
    while (tasks) XLStopTask(tasks->id);
    inited = 0;
    return 1;
}

int XLGetErrorMsg(unsigned code, char *buffer, int *size)
{
    const char *msg = code == XL_SUCCESS ? "一切正常"
        : code - XL_ERROR_FAIL < sizeof messages / sizeof *messages ? messages[code - XL_ERROR_FAIL] : "未知错误";
    int need = (int)strlen(msg) + 1;
    if (!buffer || !size) return 0;
    if (*size < need) {
        *size = need;
        return 0;
    }
    memcpy(buffer, msg, need);
    *size = need;
    return 1;
}
