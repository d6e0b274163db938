/* Stand-in for the Windows USB stack (setupapi.dll, winusb.dll and kernel32.dll) with one USB tower
 * light plugged in, for machines without Windows. Built into libsetupapi.so, libwinusb.so and
 * libkernel32.so: one library under three names, so one state. It has only the functions that
 * LansaNex and EZ_TLCom call. Win32 errors go through errno, which Mono reads for SetLastError.
 * The tower light is present unless the environment variable TOWERLIGHT_UNPLUGGED is set. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;
typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;
typedef struct { DWORD cbSize; GUID InterfaceClassGuid; DWORD Flags; uintptr_t Reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { DWORD cbSize; WCHAR DevicePath[1]; } SP_DEVICE_INTERFACE_DETAIL_DATA_W;
typedef struct { DWORD cbSize; GUID ClassGuid; DWORD DevInst; uintptr_t Reserved; } SP_DEVINFO_DATA;

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_GEN_FAILURE 31
#define ERROR_INVALID_PARAMETER 87
#define ERROR_SEM_TIMEOUT 121
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_MOD_NOT_FOUND 126
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INVALID_USER_BUFFER 1784
#define INVALID_HANDLE_VALUE ((void *)-1)
#define PIPE_OUT 0x02
#define PIPE_IN 0x82

static const GUID INTERFACE_GUID = {0x58D07210, 0x27C1, 0x11DD, {0xBD, 0x0B, 0x08, 0x00, 0x20, 0x0C, 0x9A, 0x66}};
static const char INSTANCE_ID[] = "USB\\VID_16DE&PID_000C\\TL000001";
static const char DEVICE_PATH[] = "\\\\?\\usb#vid_16de&pid_000c#tl000001#{58d07210-27c1-11dd-bd0b-0800200c9a66}";

/* Three layers of red, green, blue and pattern; the buzzer's tone, volume and pattern; the reply
 * that waits to be read. */
static uint8_t layers[3][4], buzzer[3], reply[16];
static size_t reply_length, reply_read;
static int device, winusb; /* their addresses are the file handle and the WinUSB handle */

static int present(void) { return getenv("TOWERLIGHT_UNPLUGGED") == NULL; }
static BOOL fail(int error) { errno = error; return 0; }

/* A device information set: the number of devices it lists, 0 or 1. */
void *SetupDiGetClassDevsW(const GUID *guid, const WCHAR *enumerator, void *parent, DWORD flags)
{
    int *set = malloc(sizeof *set);
    *set = present();
    return set;
}

BOOL SetupDiDestroyDeviceInfoList(void *set)
{
    free(set);
    return 1;
}

BOOL SetupDiEnumDeviceInfo(void *set, DWORD index, SP_DEVINFO_DATA *data)
{
    if (index >= *(int *)set) return fail(ERROR_NO_MORE_ITEMS);
    data->DevInst = index + 1;
    return 1;
}

BOOL SetupDiGetDeviceInstanceIdW(void *set, SP_DEVINFO_DATA *data, WCHAR *id, DWORD size, DWORD *required)
{
    if (required) *required = sizeof INSTANCE_ID;
    if (id == NULL || size < sizeof INSTANCE_ID) return fail(ERROR_INSUFFICIENT_BUFFER);
    for (size_t i = 0; i < sizeof INSTANCE_ID; i++) id[i] = (uint8_t)INSTANCE_ID[i];
    return 1;
}

BOOL SetupDiEnumDeviceInterfaces(void *set, void *info, const GUID *guid, DWORD index, SP_DEVICE_INTERFACE_DATA *data)
{
    if (index >= *(int *)set || memcmp(guid, &INTERFACE_GUID, sizeof *guid) != 0) return fail(ERROR_NO_MORE_ITEMS);
    data->InterfaceClassGuid = INTERFACE_GUID;
    data->Flags = 1; /* SPINT_ACTIVE */
    return 1;
}

BOOL SetupDiGetDeviceInterfaceDetailW(void *set, SP_DEVICE_INTERFACE_DATA *data, SP_DEVICE_INTERFACE_DETAIL_DATA_W *detail,
                                      DWORD size, DWORD *required, void *info)
{
    DWORD needed = sizeof(DWORD) + sizeof DEVICE_PATH * sizeof(WCHAR);
    if (required) *required = needed;
    if (detail == NULL || size < needed) return fail(ERROR_INSUFFICIENT_BUFFER);
    if (detail->cbSize != sizeof *detail) return fail(ERROR_INVALID_USER_BUFFER);
    for (size_t i = 0; i < sizeof DEVICE_PATH; i++) detail->DevicePath[i] = (uint8_t)DEVICE_PATH[i];
    return 1;
}

void *CreateFileW(const WCHAR *name, DWORD access, DWORD share, void *security, DWORD disposition, DWORD flags, void *template)
{
    size_t i = 0;
    while (i < sizeof DEVICE_PATH && name[i] < 128 && (name[i] | 0x20) == (DEVICE_PATH[i] | 0x20)) i++;
    if (!present() || i < sizeof DEVICE_PATH) {
        errno = ERROR_FILE_NOT_FOUND;
        return INVALID_HANDLE_VALUE;
    }
    return &device;
}

BOOL CloseHandle(void *handle) { return handle == &device ? 1 : fail(ERROR_INVALID_HANDLE); }

BOOL WinUsb_Initialize(void *handle, void **interface)
{
    if (handle != &device) return fail(ERROR_INVALID_HANDLE);
    *interface = &winusb;
    return 1;
}

BOOL WinUsb_Free(void *interface) { return interface == &winusb ? 1 : fail(ERROR_INVALID_HANDLE); }

BOOL WinUsb_SetPipePolicy(void *interface, uint8_t pipe, DWORD policy, DWORD length, void *value)
{
    if (interface != &winusb) return fail(ERROR_INVALID_HANDLE);
    return pipe == PIPE_OUT || pipe == PIPE_IN ? 1 : fail(ERROR_INVALID_PARAMETER);
}

/* Queues the reply frame: ESC, command, data length (high byte first), data, checksum, CR. */
static void answer(uint8_t command, const uint8_t *data, size_t length)
{
    uint8_t sum = 0;
    reply[0] = 0x1B;
    reply[1] = command;
    reply[2] = (uint8_t)(length >> 8);
    reply[3] = (uint8_t)length;
    memcpy(reply + 4, data, length);
    for (size_t i = 1; i < 4 + length; i++) sum += reply[i];
    reply[4 + length] = sum;
    reply[5 + length] = 0x0D;
    reply_length = 6 + length;
    reply_read = 0;
}

/* Carries out one frame written to the tower light and queues its reply. */
static void execute(const uint8_t *frame, size_t length)
{
    uint8_t sum = 0, data[6] = {0x06}, nak = 0x15;
    const uint8_t *in = frame + 4;
    size_t size = length >= 6 ? (size_t)(frame[2] << 8 | frame[3]) : 0;
    for (size_t i = 1; i + 2 < length; i++) sum += frame[i];
    if (length < 6 || frame[0] != 0x1B || length != size + 6 || frame[length - 2] != sum || frame[length - 1] != 0x0D) {
        answer(length > 1 ? frame[1] : 0, &nak, 1);
    } else if (frame[1] == 0x01 && size == 5 && in[0] < 3) {
        memcpy(layers[in[0]], in + 1, 4);
        answer(frame[1], data, 1);
    } else if (frame[1] == 0x02 && size == 3) {
        memcpy(buzzer, in, 3);
        answer(frame[1], data, 1);
    } else if (frame[1] == 0x03 && size == 1 && in[0] < 3) {
        data[1] = in[0];
        memcpy(data + 2, layers[in[0]], 4);
        answer(frame[1], data, 6);
    } else if (frame[1] == 0x03 && size == 1 && in[0] == 3) {
        memcpy(data + 1, buzzer, 3);
        answer(frame[1], data, 4);
    } else {
        answer(frame[1], &nak, 1);
    }
}

BOOL WinUsb_WritePipe(void *interface, uint8_t pipe, const uint8_t *buffer, DWORD length, DWORD *written, void *overlapped)
{
    if (interface != &winusb) return fail(ERROR_INVALID_HANDLE);
    if (pipe != PIPE_OUT) return fail(ERROR_INVALID_PARAMETER);
    if (!present()) return fail(ERROR_GEN_FAILURE);
    execute(buffer, length);
    *written = length;
    return 1;
}

BOOL WinUsb_ReadPipe(void *interface, uint8_t pipe, uint8_t *buffer, DWORD length, DWORD *read, void *overlapped)
{
    size_t count = reply_length - reply_read;
    if (interface != &winusb) return fail(ERROR_INVALID_HANDLE);
    if (pipe != PIPE_IN) return fail(ERROR_INVALID_PARAMETER);
    if (!present()) return fail(ERROR_GEN_FAILURE);
    if (count == 0) return fail(ERROR_SEM_TIMEOUT);
    if (count > length) count = length;
    memcpy(buffer, reply + reply_read, count);
    reply_read += count;
    *read = (DWORD)count;
    return 1;
}

/* Drops one reference to the shared object loaded at that base address. */
BOOL FreeLibrary(void *module)
{
    Dl_info info;
    void *handle;
    if (!dladdr(module, &info) || info.dli_fbase != module || !(handle = dlopen(info.dli_fname, RTLD_LAZY | RTLD_NOLOAD)))
        return fail(ERROR_MOD_NOT_FOUND);
    dlclose(handle);
    dlclose(handle);
    return 1;
}
