/*
 * Device stand-in (NOT the real controller), flash memory: feature report 0xC5, see standin.h.
 * FLASH_SIZE bytes, erased bytes read 0xFF; program flash (the CP03 sections) below PFLASH_START,
 * parameter flash (PFlash) from PFLASH_START on. Erase, write and the PFlash erases are refused
 * (status 1) outside flash mode, a range beyond the memory or an unknown op gives status 2.
 * PFlash operation codes: 0 ERASE_ALL_CP03 erases the program flash, 1 ERASE_COMPLETE erases all
 * of it, parameter flash too, 2 COMPLETE ends the flash work: flash mode off, locked, restart.
 */
#include <string.h>
#include "standin.h"

#define FLASH_SIZE 0x1000
#define PFLASH_START 0x0C00

static uint8_t flash[FLASH_SIZE];
static int ready, status;
static uint32_t checksum;

static int erase(uint32_t a, uint32_t n)
{
    if (!dev.flash_mode)
        return 1;
    memset(flash + a, 0xFF, n);
    return 0;
}

int flash_set_feature(const uint8_t *r, int len)
{
    uint32_t a, n, i;

    if (r[0] != 0xC5)
        return -1;
    a = get32(r + 2);
    n = r[1] == 2 ? r[6] : get32(r + 6);
    if (!ready)
        memset(flash, 0xFF, sizeof flash), ready = 1;
    if ((r[1] >= 1 && r[1] <= 3) && (a > FLASH_SIZE || n > FLASH_SIZE - a || (r[1] == 2 && n > 58)))
    {
        status = 2;
        return 1;
    }
    switch (r[1])
    {
    case 1:
        status = erase(a, n);
        break;
    case 2:
        status = dev.flash_mode ? 0 : 1;
        if (!status)
            memcpy(flash + a, r + 7, n);
        break;
    case 3:
        for (checksum = 0, i = 0; i < n; i++)
            checksum += flash[a + i];
        status = 0;
        break;
    case 4:
        if (r[2] == 0)
            status = erase(0, PFLASH_START);
        else if (r[2] == 1)
            status = erase(0, FLASH_SIZE);
        else if (r[2] == 2)
        {
            device_restart(); /* leaves flash mode, locks */
            status = 0;
        }
        else
            status = 2;
        break;
    case 5:
    case 6:
        dev.flash_mode = dev.unlocked = r[1] == 5;
        status = 0;
        break;
    default:
        status = 2;
    }
    return 1;
}

int flash_get_feature(uint8_t *r, int len)
{
    if (r[0] != 0xC5)
        return -1;
    memset(r + 1, 0, len - 1);
    r[1] = status;
    put32(r + 2, checksum);
    return len;
}
