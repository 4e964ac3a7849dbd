/* Stand-in for the two ini calls of the Windows Kernel32.dll that FenriLor declares (there is no
 * Windows API here). FenriLor.exe.config maps Kernel32.dll to this library; iniparser reads the file. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <iniparser/iniparser.h>

static int quiet(const char *format, ...) { return 0; }

/* The value of section:key, or NULL when the file, section or key is missing. */
static char *lookup(const char *section, const char *key, const char *fileName)
{
    char entry[1024];
    const char *value;
    char *copy;
    dictionary *ini;
    iniparser_set_error_callback(quiet);
    ini = iniparser_load(fileName);
    if (ini == NULL)
        return NULL;
    snprintf(entry, sizeof entry, "%s:%s", section, key);
    value = iniparser_getstring(ini, entry, NULL);
    copy = value != NULL ? strdup(value) : NULL;
    iniparser_freedict(ini);
    return copy;
}

/* Copies the value, or the default, cut to nSize - 1 characters; returns the length copied. */
int GetPrivateProfileString(const char *appName, const char *keyName, const char *defaultValue,
                            char *returned, int nSize, const char *fileName)
{
    char *value = lookup(appName, keyName, fileName);
    const char *source = value != NULL ? value : (defaultValue != NULL ? defaultValue : "");
    int length = (int)strlen(source);
    if (length > nSize - 1)
        length = nSize > 0 ? nSize - 1 : 0;
    if (nSize > 0)
    {
        memcpy(returned, source, length);
        returned[length] = '\0';
    }
    free(value);
    return length;
}

/* The value read as a decimal number, or the default when the key is missing. */
int GetPrivateProfileInt(const char *appName, const char *keyName, int defaultValue, const char *fileName)
{
    char *value = lookup(appName, keyName, fileName);
    int result = value != NULL ? (int)strtol(value, NULL, 10) : defaultValue;
    free(value);
    return result;
}
