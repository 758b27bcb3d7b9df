/*
 * Stand-in for the two Windows API calls Custom.Utils.WinApi declares (kernel32's
 * GetPrivateProfileString and wininet's InternetGetConnectedState), built by the build with
 * gcc and mapped to by Custom.Utils.dll.config under Mono. Strings arrive as UTF-8.
 */
#include <ctype.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

static unsigned copy_out(char *buffer, unsigned size, const char *value)
{
    size_t len = strlen(value);
    if (size == 0)
        return 0;
    if (len >= size)
        len = size - 1;
    memcpy(buffer, value, len);
    buffer[len] = '\0';
    return (unsigned)len;
}

/* Reads key of [section] from an INI file; the default when the file, section or key is missing. */
unsigned GetPrivateProfileString(const char *section, const char *key, const char *def,
                                 char *buffer, unsigned size, const char *path)
{
    char line[4096];
    int inSection = 0;
    FILE *f = fopen(path, "r");
    if (f != NULL)
    {
        while (fgets(line, sizeof line, f) != NULL)
        {
            char *s = trim(line);
            char *eq;
            if (*s == '[')
            {
                char *close = strchr(s, ']');
                if (close != NULL)
                    *close = '\0';
                inSection = strcasecmp(trim(s + 1), section) == 0;
            }
            else if (inSection && *s != ';' && *s != '#' && (eq = strchr(s, '=')) != NULL)
            {
                *eq = '\0';
                if (strcasecmp(trim(s), key) == 0)
                {
                    fclose(f);
                    return copy_out(buffer, size, trim(eq + 1));
                }
            }
        }
        fclose(f);
    }
    return copy_out(buffer, size, def != NULL ? def : "");
}

/* Connected when a network interface other than loopback is up (INTERNET_CONNECTION_LAN). */
int InternetGetConnectedState(int *flags, int reserved)
{
    struct ifaddrs *list, *it;
    int connected = 0;
    (void)reserved;
    if (getifaddrs(&list) == 0)
    {
        for (it = list; it != NULL; it = it->ifa_next)
        {
            if ((it->ifa_flags & IFF_UP) && (it->ifa_flags & IFF_RUNNING) && !(it->ifa_flags & IFF_LOOPBACK))
                connected = 1;
        }
        freeifaddrs(list);
    }
    if (flags != NULL)
        *flags = connected ? 0x02 : 0x20;
    return connected;
}
