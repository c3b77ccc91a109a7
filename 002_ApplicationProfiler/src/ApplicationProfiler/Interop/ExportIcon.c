/* ApplicationProfiler.Interop: ExportIcon reads an executable's PE resources and writes the 16x16
   image of its first icon group as a one-image .ico file. */
#include <stdio.h>
#include <string.h>
#include "utf16.h"

enum { EXPORT_OK, EXPORT_NO_FILE, EXPORT_NO_PE, EXPORT_NO_ICON, EXPORT_CANNOT_WRITE };

enum { RT_ICON = 3, RT_GROUP_ICON = 14, FIRST_ENTRY = -1 };

typedef struct
{
    unsigned char *data;
    long size;
    int broken;
} Image;

/* Reads a little-endian number; a read past the end marks the image broken and gives 0. */
static uint32_t read_le(Image *image, uint32_t offset, int bytes)
{
    uint32_t value = 0;
    if (offset + (long)bytes > image->size)
    {
        image->broken = 1;
        return 0;
    }
    while (bytes--)
        value = value << 8 | image->data[offset + bytes];
    return value;
}

static uint32_t rva_to_offset(Image *image, uint32_t rva)
{
    uint32_t pe = read_le(image, 0x3C, 4);
    uint32_t sections = pe + 24 + read_le(image, pe + 20, 2);
    for (uint32_t i = 0; i < read_le(image, pe + 6, 2); i++)
    {
        uint32_t section = sections + 40 * i;
        uint32_t address = read_le(image, section + 12, 4);
        if (rva >= address && rva < address + read_le(image, section + 16, 4))
            return read_le(image, section + 20, 4) + rva - address;
    }
    image->broken = 1;
    return 0;
}

/* The OffsetToData of the entry with the given id in a resource directory (or of its first
   entry), without the subdirectory flag; 0 when there is none. */
static uint32_t resource_child(Image *image, uint32_t resources, uint32_t directory, int id)
{
    uint32_t entries = read_le(image, resources + directory + 12, 2) + read_le(image, resources + directory + 14, 2);
    for (uint32_t i = 0; i < entries; i++)
    {
        uint32_t entry = resources + directory + 16 + 8 * i;
        if (id == FIRST_ENTRY || read_le(image, entry, 4) == (uint32_t)id)
            return read_le(image, entry + 4, 4) & 0x7FFFFFFF;
    }
    return 0;
}

/* Follows type, name and language to the data entry; returns the data's file offset or 0. */
static uint32_t resource_data(Image *image, uint32_t resources, int type, int name, uint32_t *size)
{
    uint32_t directory = resource_child(image, resources, 0, type);
    if (directory)
        directory = resource_child(image, resources, directory, name);
    if (directory)
        directory = resource_child(image, resources, directory, FIRST_ENTRY);
    if (!directory)
        return 0;
    *size = read_le(image, resources + directory + 4, 4);
    return rva_to_offset(image, read_le(image, resources + directory, 4));
}

static int export_icon(Image *image, const char *icoFileName)
{
    if (image->size < 0x40 || memcmp(image->data, "MZ", 2) != 0)
        return EXPORT_NO_PE;
    uint32_t pe = read_le(image, 0x3C, 4);
    if (read_le(image, pe, 4) != 0x4550)
        return EXPORT_NO_PE;
    uint32_t directories = pe + 24 + (read_le(image, pe + 24, 2) == 0x20B ? 112 : 96);
    uint32_t resourceRva = read_le(image, directories + 2 * 8, 4);
    if (image->broken)
        return EXPORT_NO_PE;
    if (resourceRva == 0)
        return EXPORT_NO_ICON;
    uint32_t resources = rva_to_offset(image, resourceRva), groupSize = 0, iconSize = 0;
    uint32_t group = resource_data(image, resources, RT_GROUP_ICON, FIRST_ENTRY, &groupSize);
    if (!group || image->broken)
        return EXPORT_NO_ICON;

    /* GRPICONDIR: reserved, type, count, then 14-byte entries ending in the RT_ICON id. */
    for (uint32_t i = 0; i < read_le(image, group + 4, 2); i++)
    {
        uint32_t entry = group + 6 + 14 * i;
        if (read_le(image, entry, 1) != 16 || read_le(image, entry + 1, 1) != 16)
            continue;
        uint32_t icon = resource_data(image, resources, RT_ICON, read_le(image, entry + 12, 2), &iconSize);
        if (!icon || image->broken || icon + (long)iconSize > image->size)
            return EXPORT_NO_ICON;

        FILE *ico = fopen(icoFileName, "wb");
        if (!ico)
            return EXPORT_CANNOT_WRITE;
        unsigned char header[22] = { 0, 0, 1, 0, 1, 0 };
        memcpy(header + 6, image->data + entry, 8);
        for (int b = 0; b < 4; b++)
        {
            header[14 + b] = iconSize >> 8 * b;
            header[18 + b] = 22 >> 8 * b;
        }
        int written = fwrite(header, 1, 22, ico) == 22 && fwrite(image->data + icon, 1, iconSize, ico) == iconSize;
        return fclose(ico) == 0 && written ? EXPORT_OK : EXPORT_CANNOT_WRITE;
    }
    return EXPORT_NO_ICON;
}

int ExportIcon(const uint16_t *exeFileName, const uint16_t *icoFileName)
{
    char *exe = utf16_to_utf8(exeFileName), *ico = utf16_to_utf8(icoFileName);
    Image image = { NULL, 0, 0 };
    int result = EXPORT_NO_FILE;
    FILE *file = fopen(exe, "rb");
    if (file && fseek(file, 0, SEEK_END) == 0 && (image.size = ftell(file)) >= 0)
    {
        image.data = malloc(image.size + 1);
        rewind(file);
        if (fread(image.data, 1, image.size, file) == (size_t)image.size)
            result = export_icon(&image, ico);
    }
    if (file)
        fclose(file);
    free(image.data);
    free(exe);
    free(ico);
    return result;
}
