/*
 * Stand-in for the native Jalmetix QRC client, built as libJalmetixQRC.so for Mono on Linux.
 * pqr_GetAccountInfo finds the user in an accounts file named by the environment variable
 * JALMETIX_QRC_ACCOUNTS: an INI file with one section per user name and the keys AccountType,
 * Language, LastPasswordDate, LastPasswordTime, Distribution, AccountAccess, VirtualLink,
 * FullName, ReadingGroup, VirtualAccountID, NPI and LinkedOwners.
 * pqr_PackDcmForCloud would pack with the maker's own codec, which can't be had: this one
 * leaves the file as it is.
 */
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *buffer, int size, const char *file);
int GetPrivateProfileSection(const char *section, char *buffer, int size, const char *file);

typedef struct
{
    int iAccountType;
    int iLanguage;
    int iLastPasswordDate;
    int iLastPasswordTime;
    int iDistribution;
    unsigned int dwAccountAccess;
    int iVirtualLink;
    char szFullname[128];
    char szReadingGroup[64];
    char szVirtualAccountID[64];
    char szNPI[32];
    char szLinkedOwners[256];
} AccountInfo;

static long number(const char *user, const char *key, const char *file)
{
    char value[32];
    GetPrivateProfileString(user, key, "0", value, sizeof value, file);
    return strtol(value, NULL, 10);
}

#define TEXT(field, key) GetPrivateProfileString(username, key, "", info->field, sizeof info->field, file)

int pqr_GetAccountInfo(void *handle, const char *username, AccountInfo *info)
{
    const char *file = getenv("JALMETIX_QRC_ACCOUNTS");
    char entries[4096];
    if (!file || !username)
        return -1;
    if (GetPrivateProfileSection(username, entries, sizeof entries, file) == 0)
        return 0;
    memset(info, 0, sizeof *info);
    info->iAccountType = (int)number(username, "AccountType", file);
    info->iLanguage = (int)number(username, "Language", file);
    info->iLastPasswordDate = (int)number(username, "LastPasswordDate", file);
    info->iLastPasswordTime = (int)number(username, "LastPasswordTime", file);
    info->iDistribution = (int)number(username, "Distribution", file);
    info->dwAccountAccess = (unsigned int)number(username, "AccountAccess", file);
    info->iVirtualLink = (int)number(username, "VirtualLink", file);
    TEXT(szFullname, "FullName");
    TEXT(szReadingGroup, "ReadingGroup");
    TEXT(szVirtualAccountID, "VirtualAccountID");
    TEXT(szNPI, "NPI");
    TEXT(szLinkedOwners, "LinkedOwners");
    return 1;
}

int pqr_PackDcmForCloud(const char *source, const char *destination)
{
    char *path = strdup(source);
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    int exists = access(path, F_OK) == 0;
    free(path);
    return exists ? 1 : -2;
}
