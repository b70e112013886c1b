/*
 * Stand-in for the instrument's PAL secure storage (PalSStorage.dll), built off Windows as
 * PalSStorage.dll.so. The device's storage is the folder "pal" in the current directory:
 * pal/ModelNumber and pal/SerialNumber hold one line of text each, pal/LegacyData and
 * pal/LegacyData.mirror the active and mirror copies of the instrument-specific data.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>

typedef int BOOL;
#define TRUE 1
#define FALSE 0

/* Decodes UTF-8 text into UTF-16 code units (out may be NULL) and returns how many there are. */
static uint32_t Utf8ToUtf16(const unsigned char *text, uint16_t *out)
{
    uint32_t count = 0;
    while (*text)
    {
        uint32_t c = *text++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more ? 0x3F >> more : 0x7F;
        for (; more > 0 && (*text & 0xC0) == 0x80; more--)
        {
            c = (c << 6) | (*text++ & 0x3F);
        }

        if (c >= 0x10000)
        {
            if (out)
            {
                out[count] = (uint16_t)(0xD800 | ((c - 0x10000) >> 10));
                out[count + 1] = (uint16_t)(0xDC00 | (c & 0x3FF));
            }
            count += 2;
        }
        else
        {
            if (out)
            {
                out[count] = (uint16_t)c;
            }
            count++;
        }
    }
    return count;
}

/* Copies the first line of a file into a UTF-16 buffer of cchMax characters. */
static BOOL GetLine(const char *path, uint16_t *pswzBuffer, uint32_t *cchMax)
{
    char line[256] = "";
    FILE *file = fopen(path, "r");
    if (file == NULL)
    {
        return FALSE;
    }
    if (fgets(line, sizeof line, file) == NULL)
    {
        line[0] = '\0';
    }
    fclose(file);
    line[strcspn(line, "\r\n")] = '\0';

    uint32_t length = Utf8ToUtf16((const unsigned char *)line, NULL);
    if (pswzBuffer == NULL || length + 1 > *cchMax)
    {
        *cchMax = length + 1;
        return FALSE;
    }
    Utf8ToUtf16((const unsigned char *)line, pswzBuffer);
    pswzBuffer[length] = 0;
    *cchMax = length;
    return TRUE;
}

BOOL GetModelNumber(uint16_t *pswzBuffer, uint32_t *cchMax)
{
    return GetLine("pal/ModelNumber", pswzBuffer, cchMax);
}

BOOL GetSerialNumber(uint16_t *pswzBuffer, uint32_t *cchMax)
{
    return GetLine("pal/SerialNumber", pswzBuffer, cchMax);
}

/* With a NULL buffer gives the size of the copy; with a buffer copies it. */
BOOL GetLegacyData(BOOL fromMirror, uint8_t *data, uint32_t *size)
{
    FILE *file = fopen(fromMirror ? "pal/LegacyData.mirror" : "pal/LegacyData", "rb");
    if (file == NULL)
    {
        return FALSE;
    }
    fseek(file, 0, SEEK_END);
    uint32_t length = (uint32_t)ftell(file);
    rewind(file);

    BOOL ok = TRUE;
    if (data != NULL)
    {
        ok = *size >= length && fread(data, 1, length, file) == length;
    }
    *size = length;
    fclose(file);
    return ok;
}

BOOL SetLegacyData(BOOL useMirror, const uint8_t *data, uint32_t size)
{
    mkdir("pal", 0777);
    FILE *file = fopen(useMirror ? "pal/LegacyData.mirror" : "pal/LegacyData", "wb");
    if (file == NULL)
    {
        return FALSE;
    }
    BOOL ok = fwrite(data, 1, size, file) == size;
    return fclose(file) == 0 && ok;
}
