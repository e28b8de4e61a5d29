/*
 * Stand-in for W55UHidDriver.dll, the driver of the USB bridge to the sound board's SPI flash.
 * There is no USB here: the device is emulated, and the flash chip is the file named by the
 * environment variable W55U_FLASH, whose length is the chip's size. No variable or no such
 * file means no device. Each open gets a handle of its own. Built into libW55UHidDriver.so,
 * which Mono loads for the DLL name.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define BLOCK_SIZE 0x10000
#define MAX_HANDLES 64

static FILE *g_handles[MAX_HANDLES]; /* the chip as each open handle sees it, or NULL */
static int g_openCount;
static unsigned char g_bp0[4];       /* the bridge's port register */
static unsigned int g_setSize;       /* size given by W55USetFlashInfo */

static FILE *chip(int handle)
{
    return handle >= 0 && handle < MAX_HANDLES ? g_handles[handle] : NULL;
}

static long chip_size(FILE *f)
{
    fseek(f, 0, SEEK_END);
    return ftell(f);
}

int W55UOpen(int device)
{
    const char *path = getenv("W55U_FLASH");
    int handle;

    if (device != 0 || path == NULL)
        return -1;
    for (handle = 0; handle < MAX_HANDLES && g_handles[handle] != NULL; handle++)
        ;
    if (handle == MAX_HANDLES || (g_handles[handle] = fopen(path, "r+b")) == NULL)
        return -1;
    if (g_openCount++ == 0)
        memset(g_bp0, 0, sizeof(g_bp0));
    return handle;
}

void W55UClose(int handle)
{
    if (chip(handle) == NULL)
        return;
    fclose(g_handles[handle]);
    g_handles[handle] = NULL;
    g_openCount--;
}

int W55UGetBP0(int handle, unsigned char *data, int len)
{
    if (chip(handle) == NULL || len < 0 || len > 4)
        return 0;
    memcpy(data, g_bp0, len);
    return 1;
}

int W55USetBP0(int handle, const unsigned char *data, int len)
{
    if (chip(handle) == NULL || len < 0 || len > 4)
        return 0;
    memcpy(g_bp0, data, len);
    return 1;
}

/* Manufacturer and memory type of our choice, then log2 of the size in bytes. */
int W55UReadFlashID(int handle, unsigned char *id, int len)
{
    unsigned char code = 0;
    FILE *f = chip(handle);

    if (f == NULL || len < 3)
        return 0;
    while (code < 31 && (1L << (code + 1)) <= chip_size(f))
        code++;
    id[0] = 0xEF;
    id[1] = 0x40;
    id[2] = code;
    return 1;
}

int W55USetFlashInfo(int handle, int flashType, unsigned int flashSize)
{
    FILE *f = chip(handle);

    if (f == NULL || flashType != 0 || flashSize > chip_size(f))
        return 0;
    g_setSize = flashSize;
    return 1;
}

int W55UEraseBlock(int handle, unsigned int startBlock, unsigned int blockCount)
{
    static unsigned char erased[BLOCK_SIZE];
    unsigned long long end = ((unsigned long long)startBlock + blockCount) * BLOCK_SIZE;
    unsigned int i;
    FILE *f = chip(handle);

    if (f == NULL || end > g_setSize)
        return 0;
    memset(erased, 0xFF, sizeof(erased));
    fseek(f, (long)startBlock * BLOCK_SIZE, SEEK_SET);
    for (i = 0; i < blockCount; i++)
        if (fwrite(erased, 1, BLOCK_SIZE, f) != BLOCK_SIZE)
            return 0;
    return fflush(f) == 0;
}

int W55UProgram(int handle, const unsigned char *data, unsigned int len, unsigned int offset,
                unsigned int *realLen)
{
    FILE *f = chip(handle);

    *realLen = 0;
    if (f == NULL || (unsigned long long)offset + len > g_setSize)
        return 0;
    fseek(f, offset, SEEK_SET);
    *realLen = (unsigned int)fwrite(data, 1, len, f);
    return fflush(f) == 0;
}
