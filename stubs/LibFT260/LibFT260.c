/*
 * Stand-in for the FT260 bridge's native library (LibFT260.dll) and the two VCNL36829UM sensors
 * on its I2C bus, for running the project's code where neither the library nor the bridge is.
 * It exports the calls that FT260_Library makes, with its signatures and status codes.
 *
 * - Bridges found: the number in LIBFT260_DEVICES (one when unset; zero means none found).
 * - Sensors answer at 0x60 and 0x51, each a file of 256 16-bit registers held low byte first.
 *   A write's first byte selects a register and the bytes after it fill that register; a read
 *   returns the selected register's bytes. Any other address fails with an error status.
 *   PS_DATA and INT_FLAG are ordinary registers: a test fills them by writing over the bus.
 *
 * Built by the test project: gcc -shared -fPIC -o LibFT260.dll.so LibFT260.c
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum {
    FT260_OK = 0, FT260_INVALID_HANDLE = 1, FT260_DEVICE_NOT_FOUND = 2, FT260_DEVICE_NOT_OPENED = 3,
    FT260_IO_ERROR = 9, FT260_INVALID_PARAMETER = 10, FT260_NULL_BUFFER_POINTER = 11,
    FT260_I2C_READ_FAIL = 19
};

typedef struct {
    uint8_t address;
    uint8_t selected;
    uint8_t registers[256 * 2];
} sensor_t;

static sensor_t sensors[] = { { .address = 0x60 }, { .address = 0x51 } };
static int bridge;      /* what a handle points at */
static int opened;
static uint8_t gpio_values[16];

static unsigned devices_present(void)
{
    const char *count = getenv("LIBFT260_DEVICES");
    return count ? (unsigned)strtoul(count, NULL, 10) : 1u;
}

static sensor_t *sensor_at(uint32_t address)
{
    for (size_t i = 0; i < sizeof sensors / sizeof sensors[0]; i++)
        if (sensors[i].address == address)
            return &sensors[i];
    return NULL;
}

static int check_handle(void *handle)
{
    if (handle != &bridge) return FT260_INVALID_HANDLE;
    return opened ? FT260_OK : FT260_DEVICE_NOT_OPENED;
}

static int pin_index(int pin)
{
    for (int i = 0; i < 16; i++)
        if (pin == (1 << i)) return i;
    return -1;
}

int FT260_CreateDeviceList(uint32_t *count)
{
    if (!count) return FT260_NULL_BUFFER_POINTER;
    *count = devices_present();
    return FT260_OK;
}

int FT260_OpenByVidPid(uint16_t vid, uint16_t pid, uint32_t index, void **handle)
{
    if (!handle) return FT260_NULL_BUFFER_POINTER;
    if (vid != 0x0403 || pid != 0x6030 || index >= devices_present()) return FT260_DEVICE_NOT_FOUND;
    opened = 1;
    *handle = &bridge;
    return FT260_OK;
}

int FT260_I2CMaster_Init(void *handle, uint32_t kbps)
{
    (void)kbps;
    return check_handle(handle);
}

int FT260_I2CMaster_Write(void *handle, uint32_t address, int flag, const uint8_t *buffer,
                          uint32_t length, uint32_t *written)
{
    (void)flag;
    int status = check_handle(handle);
    if (status != FT260_OK) return status;
    if (!buffer || !written) return FT260_NULL_BUFFER_POINTER;
    sensor_t *sensor = sensor_at(address);
    if (!sensor) return FT260_IO_ERROR;
    if (length == 0) return FT260_INVALID_PARAMETER;
    sensor->selected = buffer[0];
    for (uint32_t i = 1; i < length && i <= 2; i++)
        sensor->registers[sensor->selected * 2 + (i - 1)] = buffer[i];
    *written = length;
    return FT260_OK;
}

int FT260_I2CMaster_Read(void *handle, uint32_t address, int flag, uint8_t *buffer,
                         uint32_t length, uint32_t *returned, uint32_t timeout)
{
    (void)flag; (void)timeout;
    int status = check_handle(handle);
    if (status != FT260_OK) return status;
    if (!buffer || !returned) return FT260_NULL_BUFFER_POINTER;
    sensor_t *sensor = sensor_at(address);
    if (!sensor) return FT260_I2C_READ_FAIL;
    for (uint32_t i = 0; i < length; i++)
        buffer[i] = i < 2 ? sensor->registers[sensor->selected * 2 + i] : 0;
    *returned = length;
    return FT260_OK;
}

int FT260_I2CMaster_GetStatus(void *handle, uint8_t *status)
{
    if (!status) return FT260_NULL_BUFFER_POINTER;
    *status = 0;
    return check_handle(handle);
}

int FT260_GPIO_SetDir(void *handle, int pin, uint8_t dir)
{
    (void)dir;
    int status = check_handle(handle);
    return status != FT260_OK ? status : pin_index(pin) < 0 ? FT260_INVALID_PARAMETER : FT260_OK;
}

int FT260_GPIO_Write(void *handle, int pin, uint8_t value)
{
    int status = FT260_GPIO_SetDir(handle, pin, 1);
    if (status == FT260_OK) gpio_values[pin_index(pin)] = value ? 1 : 0;
    return status;
}

int FT260_GPIO_Read(void *handle, int pin, uint8_t *value)
{
    if (!value) return FT260_NULL_BUFFER_POINTER;
    int status = FT260_GPIO_SetDir(handle, pin, 0);
    if (status == FT260_OK) *value = gpio_values[pin_index(pin)];
    return status;
}

int FT260_SelectGpioAFunction(void *handle, int function)
{
    (void)function;
    return check_handle(handle);
}

int FT260_SelectGpio2Function(void *handle, int function)
{
    (void)function;
    return check_handle(handle);
}

int FT260_Close(void *handle)
{
    int status = check_handle(handle);
    if (status == FT260_OK) opened = 0;
    return status;
}
