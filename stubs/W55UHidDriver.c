/*
 * Stand-in for W55UHidDriver.dll, the driver of the USB bridge to the sound board's SPI flash.
 * There is no USB here: the device is emulated, and the flash chip is the file named by the
 * environment variable W55U_FLASH, whose length is the chip's size. No variable or no such
 * file means no device. Built into libW55UHidDriver.so, which Mono loads for the DLL name.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define BLOCK_SIZE 0x10000

static FILE *g_flash;            /* the open chip, or NULL */
static long g_chipSize;
static unsigned int g_setSize;   /* size given by W55USetFlashInfo */
static unsigned char g_bp0[4];   /* the bridge's port register */

static int is_open(int handle)
{
    return handle == 0 && g_flash != NULL;
}

int W55UOpen(int device)
{
    const char *path = getenv("W55U_FLASH");

    if (device != 0 || g_flash != NULL || path == NULL)
        return -1;
    g_flash = fopen(path, "r+b");
    if (g_flash == NULL)
        return -1;
    fseek(g_flash, 0, SEEK_END);
    g_chipSize = ftell(g_flash);
    g_setSize = 0;
    memset(g_bp0, 0, sizeof(g_bp0));
    return 0;
}

void W55UClose(int handle)
{
    if (!is_open(handle))
        return;
    fclose(g_flash);
    g_flash = NULL;
}

void W55UGetBP0(int handle, unsigned char *data, int len)
{
    if (is_open(handle) && len >= 0 && len <= 4)
        memcpy(data, g_bp0, len);
}

void W55USetBP0(int handle, const unsigned char *data, int len)
{
    if (is_open(handle) && len >= 0 && len <= 4)
        memcpy(g_bp0, data, len);
}

/* Manufacturer and memory type of our choice, then log2 of the size in bytes. */
int W55UReadFlashID(int handle, unsigned char *id, int len)
{
    unsigned char code = 0;

    if (!is_open(handle) || len < 3)
        return 0;
    while (code < 31 && (1L << (code + 1)) <= g_chipSize)
        code++;
    id[0] = 0xEF;
    id[1] = 0x40;
    id[2] = code;
    return 1;
}

int W55USetFlashInfo(int handle, int flashType, unsigned int flashSize)
{
    if (!is_open(handle) || flashType != 0 || flashSize > g_chipSize)
        return 0;
    g_setSize = flashSize;
    return 1;
}

int W55UEraseBlock(int handle, unsigned int startBlock, unsigned int blockCount)
{
    static unsigned char erased[BLOCK_SIZE];
    unsigned long long end = ((unsigned long long)startBlock + blockCount) * BLOCK_SIZE;
    unsigned int i;

    if (!is_open(handle) || end > g_setSize)
        return 0;
    memset(erased, 0xFF, sizeof(erased));
    fseek(g_flash, (long)startBlock * BLOCK_SIZE, SEEK_SET);
    for (i = 0; i < blockCount; i++)
        if (fwrite(erased, 1, BLOCK_SIZE, g_flash) != BLOCK_SIZE)
            return 0;
    return fflush(g_flash) == 0;
}

int W55UProgram(int handle, const unsigned char *data, unsigned int len, unsigned int offset,
                unsigned int *realLen)
{
    *realLen = 0;
    if (!is_open(handle) || (unsigned long long)offset + len > g_setSize)
        return 0;
    fseek(g_flash, offset, SEEK_SET);
    *realLen = (unsigned int)fwrite(data, 1, len, g_flash);
    return fflush(g_flash) == 0;
}
