/* Stand-in for Windows path rules, preloaded by stubs/winenv (LD_PRELOAD).
   Under Mono '\' is a plain character of a file name; this library turns '\' into '/'
   in the path arguments of the libc calls that Mono's runtime and libmono-native import,
   and its mkdir also makes the missing parent folders, as CreateDirectory does on Windows. */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <fcntl.h>
#include <limits.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statfs.h>
#include <sys/statvfs.h>
#include <sys/time.h>
#include <unistd.h>
#include <utime.h>

static const char *fix(const char *path, char *buf)
{
    size_t i;
    if (path == NULL || strchr(path, '\\') == NULL || strlen(path) >= PATH_MAX)
        return path;
    for (i = 0; path[i]; i++)
        buf[i] = path[i] == '\\' ? '/' : path[i];
    buf[i] = '\0';
    return buf;
}

#define FIX(p) char p##_buf[PATH_MAX]; p = fix(p, p##_buf)
#define REAL(name) static __typeof__(&name) real; if (!real) real = (__typeof__(&name))dlsym(RTLD_NEXT, #name)
#define WRAP(ret, name, params, args) ret name params { FIX(p); REAL(name); return real args; }
#define WRAP2(ret, name, params, args) ret name params { FIX(p); FIX(q); REAL(name); return real args; }

WRAP(int, stat, (const char *p, struct stat *s), (p, s))
WRAP(int, lstat, (const char *p, struct stat *s), (p, s))
WRAP(int, access, (const char *p, int m), (p, m))
WRAP(int, chdir, (const char *p), (p))
WRAP(int, chmod, (const char *p, mode_t m), (p, m))
WRAP(int, rmdir, (const char *p), (p))
WRAP(int, unlink, (const char *p), (p))
WRAP(DIR *, opendir, (const char *p), (p))
WRAP(char *, realpath, (const char *p, char *r), (p, r))
WRAP(ssize_t, readlink, (const char *p, char *b, size_t n), (p, b, n))
WRAP(int, utime, (const char *p, const struct utimbuf *t), (p, t))
WRAP(int, utimes, (const char *p, const struct timeval t[2]), (p, t))
WRAP(int, statfs, (const char *p, struct statfs *s), (p, s))
WRAP(int, statvfs, (const char *p, struct statvfs *s), (p, s))
WRAP(FILE *, fopen, (const char *p, const char *m), (p, m))
WRAP(int, execv, (const char *p, char *const a[]), (p, a))
WRAP(int, execvp, (const char *p, char *const a[]), (p, a))
WRAP(int, execve, (const char *p, char *const a[], char *const e[]), (p, a, e))
WRAP2(int, rename, (const char *p, const char *q), (p, q))
WRAP2(int, link, (const char *p, const char *q), (p, q))
WRAP2(int, symlink, (const char *p, const char *q), (p, q))

int open(const char *p, int flags, ...)
{
    mode_t mode = 0;
    va_list ap;
    va_start(ap, flags);
    if (flags & (O_CREAT | O_TMPFILE))
        mode = va_arg(ap, mode_t);
    va_end(ap);
    FIX(p);
    REAL(open);
    return real(p, flags, mode);
}

int mkdir(const char *p, mode_t m)
{
    char *s;
    FIX(p);
    REAL(mkdir);
    char parent[PATH_MAX];
    if (strlen(p) < PATH_MAX)
    {
        strcpy(parent, p);
        for (s = strchr(parent + 1, '/'); s; s = strchr(s + 1, '/'))
        {
            *s = '\0';
            real(parent, m);
            *s = '/';
        }
    }
    return real(p, m);
}
