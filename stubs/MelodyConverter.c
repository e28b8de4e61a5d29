/*
 * Stand-in for MelodyConverter.dll, the audio converter. The sound chip's own encoding cannot
 * be had, so the .rbf it writes is plain unsigned 8-bit mono PCM at the rate asked; no .mdm is
 * written. Decoding is handed to Debian's ffmpeg, run as a child process without a shell.
 * Built into libMelodyConverter.so, which Mono loads for the DLL name.
 */
#include <stdio.h>
#include <string.h>
#include <spawn.h>
#include <sys/wait.h>

extern char **environ;

static unsigned int read_le(const unsigned char *p, int n)
{
    unsigned int v = 0;

    while (n-- > 0)
        v = (v << 8) | p[n];
    return v;
}

/* True only for a RIFF/WAVE file whose fmt chunk is PCM with 8- or 16-bit samples. */
int CheckSupportWavFile(const char *wavFile)
{
    unsigned char head[12], chunk[8], fmt[16];
    unsigned int size;
    int ok = 0;
    FILE *f = fopen(wavFile, "rb");

    if (f == NULL)
        return 0;
    if (fread(head, 1, 12, f) == 12 && memcmp(head, "RIFF", 4) == 0 && memcmp(head + 8, "WAVE", 4) == 0)
    {
        while (fread(chunk, 1, 8, f) == 8)
        {
            size = read_le(chunk + 4, 4);
            if (memcmp(chunk, "fmt ", 4) == 0)
            {
                if (size >= 16 && fread(fmt, 1, 16, f) == 16)
                {
                    unsigned int bits = read_le(fmt + 14, 2);
                    ok = read_le(fmt, 2) == 1 && (bits == 8 || bits == 16);
                }
                break;
            }
            if (fseek(f, size + (size & 1), SEEK_CUR) != 0)
                break;
        }
    }
    fclose(f);
    return ok;
}

/* Decodes any source ffmpeg reads, mixed to mono and resampled, into 8-bit PCM. */
static int convert(const char *source, const char *rbfFile, unsigned int sampleRate)
{
    char rate[16];
    char *argv[] = { "ffmpeg", "-nostdin", "-loglevel", "error", "-y", "-i", (char *)source,
                     "-ac", "1", "-ar", rate, "-f", "u8", "-acodec", "pcm_u8", (char *)rbfFile, NULL };
    int status;
    pid_t pid;

    snprintf(rate, sizeof(rate), "%u", sampleRate);
    if (posix_spawnp(&pid, "ffmpeg", NULL, NULL, argv, environ) != 0)
        return 0;
    if (waitpid(pid, &status, 0) != pid)
        return 0;
    return WIFEXITED(status) && WEXITSTATUS(status) == 0;
}

int ConvertWAVToMDMWithResample(const char *wavFile, const char *mdmFile, const char *rbfFile,
                                unsigned int sampleRate)
{
    return convert(wavFile, rbfFile, sampleRate);
}

int ConvertMP3ToMDMWithResample(const char *mp3File, const char *mdmFile, const char *rbfFile,
                                unsigned int sampleRate)
{
    return convert(mp3File, rbfFile, sampleRate);
}

int ConvertOGGToMDMWithResample(const char *oggFile, const char *mdmFile, const char *rbfFile,
                                unsigned int sampleRate)
{
    return convert(oggFile, rbfFile, sampleRate);
}

int ConvertWMAToMDMWithResample(const char *wmaFile, const char *mdmFile, const char *rbfFile,
                                unsigned int sampleRate)
{
    return convert(wmaFile, rbfFile, sampleRate);
}
