/*
 * Stand-in for two Windows functions that Burn's managed core (BootstrapperCore.dll, Command.GetCommandLineArgs)
 * calls and that Linux does not have: shell32's CommandLineToArgvW, which splits a command line with the Windows
 * rules (blanks separate arguments, double quotes group them, 2n backslashes before a quote give n backslashes, 2n+1
 * give n and a literal quote), and kernel32's LocalFree, which frees what it returned. The Burn engine stand-in maps
 * both names to this library when it runs under Mono.
 */
#include <stdint.h>
#include <stdlib.h>

typedef uint16_t wchar16;

wchar16 **CommandLineToArgvW(const wchar16 *cmdLine, int *numArgs)
{
    size_t length = 0;
    while (cmdLine[length])
        length++;

    /* One block: the pointer array, then the argument texts (never longer than the line itself). */
    wchar16 **argv = malloc((length + 1) * sizeof(wchar16 *) + (2 * length + 1) * sizeof(wchar16));
    if (!argv)
        return NULL;
    wchar16 *out = (wchar16 *)(argv + length + 1);
    const wchar16 *p = cmdLine;
    int count = 0;

    for (;;)
    {
        while (*p == ' ' || *p == '\t')
            p++;
        if (!*p)
            break;
        argv[count++] = out;
        int quoted = 0;
        while (*p && (quoted || (*p != ' ' && *p != '\t')))
        {
            size_t backslashes = 0;
            while (*p == '\\')
            {
                backslashes++;
                p++;
            }
            if (*p == '"')
            {
                for (size_t i = 0; i < backslashes / 2; i++)
                    *out++ = '\\';
                if (backslashes % 2)
                    *out++ = '"';
                else
                    quoted = !quoted;
                p++;
            }
            else
            {
                for (size_t i = 0; i < backslashes; i++)
                    *out++ = '\\';
                if (*p && (quoted || (*p != ' ' && *p != '\t')))
                    *out++ = *p++;
            }
        }
        *out++ = 0;
    }
    *numArgs = count;
    return argv;
}

void *LocalFree(void *mem)
{
    free(mem);
    return NULL;
}
