/*
 * Stand-in for the KERNEL32.dll functions the program calls to reach the device (CreateFileW of a
 * named pipe, ReadFile, WriteFile, CloseHandle), for Mono on Linux, which has no named
 * pipes: the pipe \\.\pipe\NAME is the Unix socket /tmp/NAME, served by stubs/device.py.
 * Windows_C_Form.csproj builds it with gcc into the program's folder as libKERNEL32.so, which
 * the program's App.config maps KERNEL32.dll to; no Windows build uses it.
 */
#include <stdint.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)

void *CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *security,
                  uint32_t disposition, uint32_t flags, void *template_file)
{
    static const char prefix[] = "\\\\.\\pipe\\";
    struct sockaddr_un address = { .sun_family = AF_UNIX };
    size_t length = strlen("/tmp/");
    size_t i;

    for (i = 0; prefix[i] != 0; i++)
        if (name[i] != (uint16_t)prefix[i])
            return INVALID_HANDLE_VALUE;
    memcpy(address.sun_path, "/tmp/", length);
    for (; name[i] != 0; i++) {
        if (name[i] > 127 || name[i] == '/' || length + 1 >= sizeof(address.sun_path))
            return INVALID_HANDLE_VALUE;
        address.sun_path[length++] = (char)name[i];
    }

    int fd = socket(AF_UNIX, SOCK_STREAM, 0);
    if (fd < 0)
        return INVALID_HANDLE_VALUE;
    if (connect(fd, (struct sockaddr *)&address, sizeof(address)) != 0) {
        close(fd);
        return INVALID_HANDLE_VALUE;
    }
    return (void *)(intptr_t)fd;
}

int ReadFile(void *handle, void *buffer, uint32_t size, uint32_t *read_bytes, void *overlapped)
{
    ssize_t n = read((int)(intptr_t)handle, buffer, size);
    if (read_bytes)
        *read_bytes = n > 0 ? (uint32_t)n : 0;
    return n >= 0;
}

int WriteFile(void *handle, const void *buffer, uint32_t size, uint32_t *written, void *overlapped)
{
    uint32_t done = 0;
    while (done < size) {
        ssize_t n = write((int)(intptr_t)handle, (const char *)buffer + done, size - done);
        if (n <= 0)
            break;
        done += (uint32_t)n;
    }
    if (written)
        *written = done;
    return done == size;
}

int CloseHandle(void *handle)
{
    return close((int)(intptr_t)handle) == 0;
}
