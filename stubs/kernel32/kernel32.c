/*
 * Stand-in for the two kernel32.dll functions the Launcher declares (CreateMutexA, GetLastError), for
 * machines without Windows. A named mutex is a lock file held with flock in $TMPDIR (or /tmp): the
 * handle is never closed, so the lock stays held until the process exits, as the Launcher expects.
 * A second holder of the same name gets ERROR_ALREADY_EXISTS (183) from GetLastError, and in errno,
 * which .NET keeps as the last error of a SetLastError call.
 * Built by 001_ExitCodeTracking/Launcher.csproj as libkernel32.dll.so beside the Launcher.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <unistd.h>

#define ERROR_ALREADY_EXISTS 183

static __thread int last_error = 0;

int GetLastError(void)
{
    return last_error;
}

int CreateMutexA(int attributes, int initial_owner, const char *name)
{
    char path[4096];
    const char *dir = getenv("TMPDIR");
    size_t length;
    int fd;

    (void)attributes;
    (void)initial_owner;
    snprintf(path, sizeof path, "%s/%s.mutex", dir && *dir ? dir : "/tmp", name ? name : "");
    length = strlen(dir && *dir ? dir : "/tmp") + 1;
    for (char *c = path + length; *c; c++)
        if (*c == '/' || *c == '\\')
            *c = '_';

    fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
    if (fd < 0)
    {
        last_error = errno;
        return 0;
    }
    if (flock(fd, LOCK_EX | LOCK_NB) != 0)
    {
        last_error = errno == EWOULDBLOCK ? ERROR_ALREADY_EXISTS : errno;
        errno = last_error;
        return fd;
    }
    last_error = errno = 0;
    return fd;
}
