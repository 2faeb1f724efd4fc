/* Stand-in for the two calls into Windows' kernel32 that DotNetPrerequisite.Install makes, built into
   libkernel32.so beside the assemblies so that Mono finds them. A section backed by the page file
   becomes an in-memory file of the same name; its handle is that file's descriptor plus one, since 0
   means failure. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stddef.h>
#include <sys/mman.h>
#include <unistd.h>

void *CreateFileMapping(intptr_t file, void *attributes, uint32_t protect, uint32_t sizeHigh, uint32_t sizeLow, const uint16_t *name)
{
    char ascii[64] = "section";
    for (size_t i = 0; name != NULL && name[i] != 0 && i < sizeof ascii - 1; i++)
        ascii[i] = (char)name[i], ascii[i + 1] = 0;
    int fd = memfd_create(ascii, 0);
    if (fd < 0 || ftruncate(fd, ((off_t)sizeHigh << 32) | sizeLow) != 0)
        return NULL;
    return (void *)(intptr_t)(fd + 1);
}

void *MapViewOfFile(void *mapping, uint32_t access, uint32_t offsetHigh, uint32_t offsetLow, uint32_t bytes)
{
    void *view = mmap(NULL, bytes, PROT_READ | PROT_WRITE, MAP_SHARED, (int)(intptr_t)mapping - 1, ((off_t)offsetHigh << 32) | offsetLow);
    return view == MAP_FAILED ? NULL : view;
}
