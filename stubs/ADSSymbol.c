/* Stand-in for the native symbol library (ADSSymbol.dll) that ADSConfig's symbol form loads:
 * ParseAddressFile reads a binary symbol file (.adr) and keeps one info line per symbol;
 * GetSymbolInfo hands a line back. A line has 12 tab-separated fields: index group, index
 * offset, size, data type, flags, name length, type length, name, type, comment, Citect address
 * and Citect data type. A type with no Citect counterpart comes back in parentheses. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static char **lines;
static int line_count;

static uint32_t get32(const uint8_t *at) { return at[0] | at[1] << 8 | at[2] << 16 | (uint32_t)at[3] << 24; }
static uint16_t get16(const uint8_t *at) { return at[0] | at[1] << 8; }

static const char *citect_type(const char *type)
{
    static const char *const map[][2] = {
        {"BOOL", "DIGITAL"}, {"BYTE", "BYTE"}, {"USINT", "BYTE"}, {"SINT", "BYTE"}, {"INT", "INT"},
        {"WORD", "UINT"}, {"UINT", "UINT"}, {"DINT", "LONG"}, {"DWORD", "ULONG"}, {"UDINT", "ULONG"},
        {"REAL", "REAL"}};
    for (size_t i = 0; i < sizeof map / sizeof map[0]; i++)
        if (strcmp(type, map[i][0]) == 0)
            return map[i][1];
    if (strncmp(type, "STRING", 6) == 0 && (type[6] == '\0' || type[6] == '('))
        return "STRING";
    return NULL;
}

/* Fills the Citect address and data type of one symbol. */
static void citect(const char *name, const char *type, int arrays, char *address, char *data_type)
{
    int first, last, used = 0;
    snprintf(address, 512, "%s", name);
    if (arrays && sscanf(type, "ARRAY [%d..%d] OF %n", &first, &last, &used) == 2 && used > 0) {
        snprintf(address, 512, "%s[%d]", name, last - first + 1);
        type += used;
    }
    if (citect_type(type))
        snprintf(data_type, 512, "%s", citect_type(type));
    else
        snprintf(data_type, 512, "(%s)", type);
}

static void forget_lines(void)
{
    for (int i = 0; i < line_count; i++)
        free(lines[i]);
    free(lines);
    lines = NULL;
    line_count = 0;
}

int ParseAddressFile(const char *file_name, int create_citect_arrays)
{
    FILE *file = fopen(file_name, "rb");
    if (!file)
        return -1;
    fseek(file, 0, SEEK_END);
    long size = ftell(file);
    fseek(file, 0, SEEK_SET);
    uint8_t *data = malloc(size > 0 ? size : 1);
    int read_all = size >= 29 && fread(data, 1, size, file) == (size_t)size;
    fclose(file);
    forget_lines();

    /* u32 format version 1, symbol version byte, upload info (symbol count, symbol bytes, data
     * type count, data type bytes, ...), the symbol table, the data type table. */
    uint32_t count = read_all ? get32(data + 5) : 0, table_size = read_all ? get32(data + 9) : 0;
    if (!read_all || get32(data) != 1 || table_size > (uint64_t)size - 29) {
        free(data);
        return -1;
    }
    const uint8_t *table = data + 29, *end = table + table_size;
    lines = calloc(count ? count : 1, sizeof *lines);
    for (const uint8_t *entry = table; line_count < (int)count; entry += get32(entry)) {
        if (end - entry < 30 || get32(entry) < 30 || get32(entry) > (uint32_t)(end - entry)) {
            forget_lines();
            free(data);
            return -1;
        }
        uint16_t name_length = get16(entry + 24), type_length = get16(entry + 26), comment_length = get16(entry + 28);
        if (30u + name_length + type_length + comment_length + 3 > get32(entry)) {
            forget_lines();
            free(data);
            return -1;
        }
        char *name = strndup((const char *)entry + 30, name_length);
        char *type = strndup((const char *)entry + 31 + name_length, type_length);
        const char *comment = (const char *)entry + 32 + name_length + type_length;
        char address[512], data_type[512];
        citect(name, type, create_citect_arrays, address, data_type);
        size_t length = 128 + name_length + type_length + comment_length + strlen(address) + strlen(data_type);
        lines[line_count] = malloc(length);
        snprintf(lines[line_count++], length, "%u\t%u\t%u\t%u\t%u\t%u\t%u\t%s\t%s\t%.*s\t%s\t%s",
                 get32(entry + 4), get32(entry + 8), get32(entry + 12), get32(entry + 16), get32(entry + 20),
                 name_length, type_length, name, type, comment_length, comment, address, data_type);
        free(name);
        free(type);
    }
    free(data);
    return line_count;
}

int GetSymbolInfo(int index, char *info, int *length)
{
    if (index < 0 || index >= line_count)
        return 0;
    int size = (int)strlen(lines[index]);
    if (size > *length)
        size = *length;
    memcpy(info, lines[index], size);
    *length = size;
    return 1;
}
