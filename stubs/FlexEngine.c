/* Stand-in for FlexEngine, another program of the product that cannot be had here. Process()
   reads -i (the Flex config file), -s (the archive) and -f (the log) from its command line,
   appends a line to the log, fails when the -i file cannot be read, and otherwise writes an
   empty ZIP archive at the -s path. The callback is not used. */
#include <stdio.h>
#include <string.h>
#include "utf16.h"

int Process(const uint16_t *cmdLine, void *callback)
{
    char *line = utf16_to_utf8(cmdLine), *tokens[64], *p = line;
    const char *config = NULL, *archive = NULL, *log = NULL;
    int count = 0, result = 0;
    (void)callback;

    /* Split on spaces; double quotes group a token and are dropped. */
    while (*p && count < 64)
    {
        while (*p == ' ')
            p++;
        if (!*p)
            break;
        char end = *p == '"' ? *p++ : ' ';
        tokens[count++] = p;
        while (*p && *p != end)
            p++;
        if (*p)
            *p++ = 0;
    }
    for (int i = 0; i + 1 < count; i++)
    {
        if (strcmp(tokens[i], "-i") == 0)
            config = tokens[i + 1];
        else if (strcmp(tokens[i], "-s") == 0)
            archive = tokens[i + 1];
        else if (strcmp(tokens[i], "-f") == 0)
            log = tokens[i + 1];
    }

    FILE *input = config ? fopen(config, "rb") : NULL;
    FILE *logFile = log ? fopen(log, "a") : NULL;
    if (logFile)
    {
        fprintf(logFile, "FlexEngine stand-in: config '%s', archive '%s'%s\n", config ? config : "",
                archive ? archive : "", input ? "" : ": cannot read the config file");
        fclose(logFile);
    }
    if (!input)
        result = 1;
    else
    {
        /* An empty ZIP archive is its end-of-central-directory record alone. */
        static const unsigned char emptyZip[22] = { 'P', 'K', 5, 6 };
        FILE *zip = archive ? fopen(archive, "wb") : NULL;
        if (!zip || fwrite(emptyZip, 1, sizeof emptyZip, zip) != sizeof emptyZip)
            result = 2;
        if (zip && fclose(zip) != 0)
            result = 2;
        fclose(input);
    }
    free(line);
    return result;
}
