/*
 * Stand-in for the Windows HID stack (setupapi.dll, hid.dll, kernel32.dll) and the HID devices that
 * src/HID.cs talks to, so that it runs on Linux. Not Windows: it holds just the calls that API
 * declares, with the structure sizes of the 32-bit process HID.cs was written for. The present
 * devices are the lines of hid-devices.txt in the current directory, one device path a line.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;

typedef struct
{
    int32_t cbSize;
    GUID InterfaceClassGuid;
    int32_t Flags;
    uintptr_t Reserved;
} SP_DEVICE_INTERFACE_DATA;

typedef struct { int32_t Size; uint16_t VendorID, ProductID, VersionNumber; } HIDD_ATTRIBUTES;

typedef struct { int count; char **paths; } DEVICE_SET;

#define MAX_HANDLES 64
static char *open_handles[MAX_HANDLES];   /* device path of each open handle, by handle - 1 */

/* The present devices, read from hid-devices.txt now */
static DEVICE_SET *read_devices(void)
{
    DEVICE_SET *set = calloc(1, sizeof(DEVICE_SET));
    FILE *f = fopen("hid-devices.txt", "r");
    char line[1024];
    while (f && fgets(line, sizeof line, f))
    {
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] == 0)
            continue;
        set->paths = realloc(set->paths, (set->count + 1) * sizeof(char *));
        set->paths[set->count++] = strdup(line);
    }
    if (f)
        fclose(f);
    return set;
}

int SetupDiDestroyDeviceInfoList(DEVICE_SET *set)
{
    if (!set)
        return 0;
    for (int i = 0; i < set->count; i++)
        free(set->paths[i]);
    free(set->paths);
    free(set);
    return 1;
}

void HidD_GetHidGuid(GUID *HidGuid)
{
    GUID hid = { 0x4D1E55B2, 0xF16F, 0x11CF, { 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };
    *HidGuid = hid;
}

DEVICE_SET *SetupDiGetClassDevs(const GUID *ClassGuid, const char *Enumerator, int hwndParent, int Flags)
{
    return read_devices();
}

int SetupDiEnumDeviceInterfaces(DEVICE_SET *set, int DeviceInfoData, const GUID *InterfaceClassGuid,
                                int MemberIndex, SP_DEVICE_INTERFACE_DATA *DeviceInterfaceData)
{
    /* 28 is the size of the structure in a 32-bit process */
    if (!set || DeviceInterfaceData->cbSize != 28 || MemberIndex < 0 || MemberIndex >= set->count)
        return 0;
    DeviceInterfaceData->InterfaceClassGuid = *InterfaceClassGuid;
    DeviceInterfaceData->Flags = 1;   /* SPINT_ACTIVE */
    DeviceInterfaceData->Reserved = MemberIndex;
    return 1;
}

int SetupDiGetDeviceInterfaceDetail(DEVICE_SET *set, SP_DEVICE_INTERFACE_DATA *DeviceInterfaceData,
                                    char *DeviceInterfaceDetailData, int DeviceInterfaceDetailDataSize,
                                    int *RequiredSize, void *DeviceInfoData)
{
    if (!set || DeviceInterfaceData->Reserved >= (uintptr_t)set->count)
        return 0;
    const char *path = set->paths[DeviceInterfaceData->Reserved];
    int size = 4 + (int)strlen(path) + 1;
    if (RequiredSize)
        *RequiredSize = size;
    if (!DeviceInterfaceDetailData || DeviceInterfaceDetailDataSize < size)
        return 0;
    /* the path follows the 4-byte cbSize, as 8-bit text */
    strcpy(DeviceInterfaceDetailData + 4, path);
    return 1;
}

int CreateFile(const char *lpFileName, int dwDesiredAccess, int dwShareMode, void *lpSecurityAttributes,
               int dwCreationDisposition, int dwFlagsAndAttributes, int hTemplateFile)
{
    DEVICE_SET *set = read_devices();
    int present = 0;
    for (int i = 0; i < set->count; i++)
        present |= strcmp(set->paths[i], lpFileName) == 0;
    SetupDiDestroyDeviceInfoList(set);
    for (int h = 0; present && h < MAX_HANDLES; h++)
    {
        if (!open_handles[h])
        {
            open_handles[h] = strdup(lpFileName);
            return h + 1;
        }
    }
    return -1;   /* INVALID_HANDLE_VALUE */
}

static const char *handle_path(int hObject)
{
    return hObject >= 1 && hObject <= MAX_HANDLES ? open_handles[hObject - 1] : NULL;
}

int CloseHandle(int hObject)
{
    if (!handle_path(hObject))
        return 0;
    free(open_handles[hObject - 1]);
    open_handles[hObject - 1] = NULL;
    return 1;
}

/* VendorID and ProductID are the hex digits after vid_ and pid_ in the device's path */
unsigned char HidD_GetAttributes(int HidDeviceObject, HIDD_ATTRIBUTES *Attributes)
{
    const char *path = handle_path(HidDeviceObject);
    if (!path)
        return 0;
    const char *vid = strcasestr(path, "vid_");
    const char *pid = strcasestr(path, "pid_");
    Attributes->VendorID = vid ? (uint16_t)strtoul(vid + 4, NULL, 16) : 0;
    Attributes->ProductID = pid ? (uint16_t)strtoul(pid + 4, NULL, 16) : 0;
    Attributes->VersionNumber = 0;
    return 1;
}

unsigned char HidD_GetPreparsedData(int HidDeviceObject, void **PreparsedData)
{
    return 1;
}

int HidP_GetCaps(void *PreparsedData, void *Capabilities)
{
    return 0x00110000;   /* HIDP_STATUS_SUCCESS */
}

unsigned char HidD_FreePreparsedData(void **PreparsedData)
{
    return 1;
}
