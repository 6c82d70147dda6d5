/*
 * Stand-in for the display functions of Windows' user32.dll, so that DisplayAlign's
 * NativeDisplayService runs unchanged on Linux. It is not Windows: its device is the table below,
 * three monitors attached to the desktop and one adapter that is not, kept in memory for the life
 * of the process. The test project builds it into user32.dll.so, the file .NET loads for
 * [DllImport("user32.dll")] on Linux; the entry points carry the exact names that the service
 * imports. Strings are UTF-16, and the structures have the sizes that the service marshals.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef uint16_t WCHAR;

#define ENUM_CURRENT_SETTINGS 0xffffffffu
#define DISPLAY_DEVICE_ATTACHED_TO_DESKTOP 0x1
#define DISPLAY_DEVICE_MULTI_DRIVER 0x2
#define DISPLAY_DEVICE_PRIMARY_DEVICE 0x4
#define DM_POSITION 0x20
#define DM_BITSPERPEL 0x40000
#define DM_PELSWIDTH 0x80000
#define DM_PELSHEIGHT 0x100000
#define DM_DISPLAYFREQUENCY 0x400000
#define CDS_UPDATEREGISTRY 0x1
#define CDS_TEST 0x2
#define CDS_SET_PRIMARY 0x10
#define CDS_NORESET 0x10000000
#define DISP_CHANGE_SUCCESSFUL 0
#define DISP_CHANGE_BADFLAGS (-4)
#define DISP_CHANGE_BADPARAM (-5)
#define ERROR_SUCCESS 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME 1
#define DISPLAYCONFIG_PATH_MODE_IDX_INVALID 0xffffffffu
#define DISPLAYCONFIG_PATH_ACTIVE 0x1
#define ADAPTER_LUID 0x1234

typedef struct {
    uint32_t cb;
    WCHAR DeviceName[32];
    WCHAR DeviceString[128];
    uint32_t StateFlags;
    WCHAR DeviceID[128];
    WCHAR DeviceKey[128];
} DISPLAY_DEVICEW;

typedef struct {
    WCHAR dmDeviceName[32];
    uint16_t dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    uint32_t dmFields;
    int32_t dmPositionX, dmPositionY;
    uint32_t dmDisplayOrientation, dmDisplayFixedOutput;
    int16_t dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    WCHAR dmFormName[32];
    uint16_t dmLogPixels;
    uint32_t dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
    uint32_t dmICMMethod, dmICMIntent, dmMediaType, dmDitherType;
    uint32_t dmReserved1, dmReserved2, dmPanningWidth, dmPanningHeight;
} DEVMODEW;

typedef struct {
    uint32_t LowPart;
    int32_t HighPart;
} LUID;

typedef struct {
    LUID sourceAdapterId;
    uint32_t sourceId, sourceModeInfoIdx, sourceStatusFlags;
    LUID targetAdapterId;
    uint32_t targetId, targetModeInfoIdx, outputTechnology, rotation, scaling;
    uint32_t refreshNumerator, refreshDenominator, scanLineOrdering, targetAvailable, targetStatusFlags;
    uint32_t flags;
} DISPLAYCONFIG_PATH_INFO;

typedef struct {
    uint32_t type, size;
    LUID adapterId;
    uint32_t id;
} DISPLAYCONFIG_DEVICE_INFO_HEADER;

typedef struct {
    DISPLAYCONFIG_DEVICE_INFO_HEADER header;
    WCHAR viewGdiDeviceName[32];
} DISPLAYCONFIG_SOURCE_DEVICE_NAME;

_Static_assert(sizeof(DISPLAY_DEVICEW) == 840, "DISPLAY_DEVICE");
_Static_assert(sizeof(DEVMODEW) == 220, "DEVMODE");
_Static_assert(sizeof(DISPLAYCONFIG_PATH_INFO) == 72, "DISPLAYCONFIG_PATH_INFO");
_Static_assert(sizeof(DISPLAYCONFIG_SOURCE_DEVICE_NAME) == 84, "DISPLAYCONFIG_SOURCE_DEVICE_NAME");

/* One adapter; its index in the table is its display-config source id. */
typedef struct {
    const char *name;
    const char *adapter;
    const char *monitor;   /* NULL when no monitor is attached */
    const char *monitorId;
    int attached;
    int primary;
    int32_t x, y;
    uint32_t width, height;
    int staged;            /* a position waits for the commit */
    int32_t stagedX, stagedY;
} Device;

static Device devices[] = {
    { "\\\\.\\DISPLAY1", "Stub Display Adapter", "Contoso C24",
      "MONITOR\\CSO0024\\{4d36e96e-e325-11ce-bfc1-08002be10318}\\0001", 1, 0, -1920, 0, 1920, 1080 },
    { "\\\\.\\DISPLAY2", "Stub Display Adapter", "Fabrikam F27Q",
      "MONITOR\\FAB0027\\{4d36e96e-e325-11ce-bfc1-08002be10318}\\0002", 1, 1, 0, 0, 2560, 1440 },
    { "\\\\.\\DISPLAY3", "Stub Display Adapter", NULL, NULL, 0, 0, 0, 0, 0, 0 },
    { "\\\\.\\DISPLAY4", "Stub Display Adapter", "Northwind N24",
      "MONITOR\\NWD0024\\{4d36e96e-e325-11ce-bfc1-08002be10318}\\0003", 1, 0, 2560, 0, 1920, 1080 },
};
#define DEVICE_COUNT ((int)(sizeof devices / sizeof devices[0]))

/* Windows orders its active paths its own way: DISPLAY2 is path 1, DISPLAY4 path 2, DISPLAY1 path 3. */
static const uint32_t pathSources[] = { 1, 3, 0 };
#define PATH_COUNT ((uint32_t)(sizeof pathSources / sizeof pathSources[0]))

static int stagedPrimary = -1;

static void put(WCHAR *target, const char *text, size_t capacity)
{
    size_t i = 0;
    for (; text != NULL && text[i] != '\0' && i + 1 < capacity; i++) {
        target[i] = (WCHAR)(unsigned char)text[i];
    }
    target[i] = 0;
}

/* Device names compare without regard to case, as in Windows; returns -1 for an unknown name. */
static int find(const WCHAR *name)
{
    for (int index = 0; name != NULL && index < DEVICE_COUNT; index++) {
        const char *known = devices[index].name;
        size_t i = 0;
        while (known[i] != '\0' && name[i] < 128 && tolower(name[i]) == tolower((unsigned char)known[i])) {
            i++;
        }
        if (known[i] == '\0' && name[i] == 0) {
            return index;
        }
    }
    return -1;
}

/* A null device lists the adapters; an adapter's name lists the monitors behind it. */
int32_t EnumDisplayDevices(const WCHAR *device, uint32_t index, DISPLAY_DEVICEW *out, uint32_t flags)
{
    uint32_t cb = out->cb;
    (void)flags;
    if (device == NULL) {
        if (index >= (uint32_t)DEVICE_COUNT) {
            return 0;
        }
        const Device *adapter = &devices[index];
        memset(out, 0, sizeof *out);
        out->cb = cb;
        put(out->DeviceName, adapter->name, 32);
        put(out->DeviceString, adapter->adapter, 128);
        out->StateFlags = (adapter->attached ? DISPLAY_DEVICE_ATTACHED_TO_DESKTOP : 0)
            | (adapter->primary ? DISPLAY_DEVICE_PRIMARY_DEVICE : 0);
        return 1;
    }

    int owner = find(device);
    if (owner < 0 || index > 0 || devices[owner].monitor == NULL) {
        return 0;
    }
    char monitorName[48];
    snprintf(monitorName, sizeof monitorName, "%s\\Monitor0", devices[owner].name);
    memset(out, 0, sizeof *out);
    out->cb = cb;
    put(out->DeviceName, monitorName, 32);
    put(out->DeviceString, devices[owner].monitor, 128);
    put(out->DeviceID, devices[owner].monitorId, 128);
    out->StateFlags = DISPLAY_DEVICE_ATTACHED_TO_DESKTOP | DISPLAY_DEVICE_MULTI_DRIVER;
    return 1;
}

/* Only the current mode of an attached device is known. */
int32_t EnumDisplaySettingsEx(const WCHAR *device, uint32_t modeNumber, DEVMODEW *mode, uint32_t flags)
{
    int index = find(device);
    (void)flags;
    if (index < 0 || modeNumber != ENUM_CURRENT_SETTINGS || !devices[index].attached) {
        return 0;
    }
    memset(mode, 0, sizeof *mode);
    mode->dmSize = sizeof *mode;
    mode->dmFields = DM_POSITION | DM_BITSPERPEL | DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYFREQUENCY;
    mode->dmPositionX = devices[index].x;
    mode->dmPositionY = devices[index].y;
    mode->dmBitsPerPel = 32;
    mode->dmPelsWidth = devices[index].width;
    mode->dmPelsHeight = devices[index].height;
    mode->dmDisplayFrequency = 60;
    return 1;
}

/* Applies what was staged, unless the primary would leave (0, 0), which Windows refuses too. */
static int32_t Commit(void)
{
    int primary = stagedPrimary;
    for (int index = 0; primary < 0 && index < DEVICE_COUNT; index++) {
        if (devices[index].primary) {
            primary = index;
        }
    }
    const Device *next = &devices[primary];
    int32_t result = (next->staged ? next->stagedX : next->x) == 0 && (next->staged ? next->stagedY : next->y) == 0
        ? DISP_CHANGE_SUCCESSFUL
        : DISP_CHANGE_BADPARAM;

    for (int index = 0; index < DEVICE_COUNT; index++) {
        Device *device = &devices[index];
        if (result == DISP_CHANGE_SUCCESSFUL) {
            device->primary = index == primary;
            if (device->staged) {
                device->x = device->stagedX;
                device->y = device->stagedY;
            }
        }
        device->staged = 0;
    }
    stagedPrimary = -1;
    return result;
}

/*
 * One export serves both of the service's overloads. CDS_TEST checks a request without changing
 * anything; CDS_UPDATEREGISTRY with CDS_NORESET stages it; a null device with a null mode commits.
 */
int32_t ChangeDisplaySettingsEx(const WCHAR *device, DEVMODEW *mode, void *window, uint32_t flags, void *parameter)
{
    (void)window;
    (void)parameter;
    if (device == NULL && mode == NULL) {
        return Commit();
    }

    int index = find(device);
    if (index < 0 || mode == NULL) {
        return DISP_CHANGE_BADPARAM;
    }
    if (flags & CDS_TEST) {
        return DISP_CHANGE_SUCCESSFUL;
    }
    if ((flags & (CDS_UPDATEREGISTRY | CDS_NORESET)) != (CDS_UPDATEREGISTRY | CDS_NORESET)) {
        return DISP_CHANGE_BADFLAGS;
    }
    if (mode->dmFields & DM_POSITION) {
        devices[index].staged = 1;
        devices[index].stagedX = mode->dmPositionX;
        devices[index].stagedY = mode->dmPositionY;
    }
    if (flags & CDS_SET_PRIMARY) {
        stagedPrimary = index;
    }
    return DISP_CHANGE_SUCCESSFUL;
}

/* Mode records are not kept, so every path's mode indices are invalid and no modes are counted. */
int32_t GetDisplayConfigBufferSizes(uint32_t flags, uint32_t *pathCount, uint32_t *modeCount)
{
    (void)flags;
    *pathCount = PATH_COUNT;
    *modeCount = 0;
    return ERROR_SUCCESS;
}

int32_t QueryDisplayConfig(uint32_t flags, uint32_t *pathCount, DISPLAYCONFIG_PATH_INFO *paths,
    uint32_t *modeCount, void *modes, void *topologyId)
{
    (void)flags;
    (void)modes;
    (void)topologyId;
    if (*pathCount < PATH_COUNT) {
        return ERROR_INSUFFICIENT_BUFFER;
    }
    for (uint32_t index = 0; index < PATH_COUNT; index++) {
        DISPLAYCONFIG_PATH_INFO *path = &paths[index];
        memset(path, 0, sizeof *path);
        path->sourceAdapterId.LowPart = ADAPTER_LUID;
        path->sourceId = pathSources[index];
        path->sourceModeInfoIdx = DISPLAYCONFIG_PATH_MODE_IDX_INVALID;
        path->targetAdapterId.LowPart = ADAPTER_LUID;
        path->targetId = 0x100 + pathSources[index];
        path->targetModeInfoIdx = DISPLAYCONFIG_PATH_MODE_IDX_INVALID;
        path->targetAvailable = 1;
        path->flags = DISPLAYCONFIG_PATH_ACTIVE;
    }
    *pathCount = PATH_COUNT;
    *modeCount = 0;
    return ERROR_SUCCESS;
}

/* Answers only the source-name request: the GDI name of the source the header names. */
int32_t DisplayConfigGetDeviceInfo(DISPLAYCONFIG_DEVICE_INFO_HEADER *header)
{
    if (header->type != DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME
        || header->size < sizeof(DISPLAYCONFIG_SOURCE_DEVICE_NAME)
        || header->adapterId.LowPart != ADAPTER_LUID
        || header->adapterId.HighPart != 0
        || header->id >= (uint32_t)DEVICE_COUNT) {
        return ERROR_INVALID_PARAMETER;
    }
    put(((DISPLAYCONFIG_SOURCE_DEVICE_NAME *)header)->viewGdiDeviceName, devices[header->id].name, 32);
    return ERROR_SUCCESS;
}
