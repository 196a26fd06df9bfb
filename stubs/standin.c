/*
 * Device stand-in, Windows plumbing: NOT Windows and NOT the real controller (see standin.h).
 * Exports the SetupAPI, hid, raw-input, file-handle and performance-counter functions that
 * BriteFen.DotNetDll calls, over one simulated controller: its settings, identification, commands,
 * 0x9F buffers, status, physical parameters, registers, vendor challenge and the custom-interface
 * answer. Touch/image/palm reports are in reports.c, parameters in params.c, flash in flash.c.
 */
#include "standin.h"

#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>

typedef uint8_t BOOLEAN;
typedef int BOOL;

device_t dev;
pthread_mutex_t dev_lock = PTHREAD_MUTEX_INITIALIZER;

static const char *if_suffix[IF_COUNT] = { "&mi_00&col01", "&mi_00&col02", "&mi_01" };
static const uint16_t if_usage_page[IF_COUNT] = { 0x000D, 0xFF00, 0xFF00 };
static const uint16_t if_usage[IF_COUNT] = { 0x0004, 0x0002, 0x0001 };

static uint8_t buffer[8192];
static int buffer_len, buffer_pos;
static uint32_t regs[32];
static int reg_selected;
static uint8_t answer[8];
static uint8_t pending[8][FEATURE_LEN];
static int npending;
static int last_cmd = -1, last_val, last_if;
static int raw_if = -1;
static int loaded;

uint16_t get16(const uint8_t *p) { return (uint16_t)(p[0] | p[1] << 8); }
uint32_t get32(const uint8_t *p) { return (uint32_t)p[0] | (uint32_t)p[1] << 8 | (uint32_t)p[2] << 16 | (uint32_t)p[3] << 24; }
void put16(uint8_t *p, uint16_t v) { p[0] = (uint8_t)v; p[1] = (uint8_t)(v >> 8); }
void put32(uint8_t *p, uint32_t v) { put16(p, (uint16_t)v); put16(p + 2, (uint16_t)(v >> 16)); }

int protocol2(void)
{
    int algo = dev.firmware >> 24;
    return algo == 0x25 || algo == 0x23;
}

char controller_type(void)
{
    char hex[9];
    snprintf(hex, sizeof hex, "%08X", dev.firmware);
    return hex[4] == '1' ? 'T' : hex[4] == '2' ? 'S' : hex[4] == '3' ? 'U' : 'X';
}

void device_restart(void)
{
    int i;
    dev.restarts++;
    dev.touch_on = 1;
    dev.debug_open = 0;
    dev.flash_mode = 0;
    dev.unlocked = 0;
    dev.image_src = 0;
    buffer_len = buffer_pos = 0;
    npending = 0;
    for (i = 0; i < 32; i++)
    {
        regs[i] = 0x0100u + (uint32_t)i;
    }
}

/* Reads the settings file; with touches_only, only its touch lines. */
static void read_settings(int touches_only)
{
    const char *path = getenv("SELSATIA_DEVICE");
    char line[256];
    FILE *f = fopen(path && *path ? path : "selsatia_device.txt", "r");
    if (!touches_only)
    {
        dev.vid = 0x0F0F;
        dev.pid = 0x0001;
        dev.firmware = 0x25211234;
        dev.serial = 1;
        dev.hardware = 0x0A01;
        dev.board = 1;
        dev.inlen = 65;
        dev.first_cs = 2, dev.last_cs = 49, dev.first_cd = 1, dev.last_cd = 32;
        dev.width = 48, dev.height = 32;
    }
    dev.ntouches = 0;
    while (f && fgets(line, sizeof line, f))
    {
        char *value = strchr(line, '=');
        unsigned a[6] = { 0, 0, 0, 0, 0, 0 };
        if (line[0] == '#' || !value)
        {
            continue;
        }
        *value++ = 0;
        if (strcmp(line, "touch") == 0)
        {
            int n = sscanf(value, "%u %u %u %u", &a[0], &a[1], &a[2], &a[3]);
            if (n >= 3 && dev.ntouches < MAX_TOUCHES)
            {
                touch_t t = { (int)a[0], (int)a[1], (int)a[2], n < 4 || a[3] != 0 };
                dev.touches[dev.ntouches++] = t;
            }
            continue;
        }
        if (touches_only)
        {
            continue;
        }
        if (strcmp(line, "geometry") == 0)
        {
            sscanf(value, "%u %u %u %u %u %u", &a[0], &a[1], &a[2], &a[3], &a[4], &a[5]);
            dev.first_cs = a[0], dev.last_cs = a[1], dev.first_cd = a[2], dev.last_cd = a[3];
            dev.width = a[4], dev.height = a[5];
            continue;
        }
        a[0] = (unsigned)strtoul(value, NULL, 0);
        if (strcmp(line, "vid") == 0) dev.vid = a[0];
        else if (strcmp(line, "pid") == 0) dev.pid = a[0];
        else if (strcmp(line, "firmware") == 0) dev.firmware = a[0];
        else if (strcmp(line, "serial") == 0) dev.serial = a[0];
        else if (strcmp(line, "hardware") == 0) dev.hardware = a[0];
        else if (strcmp(line, "board") == 0) dev.board = a[0];
        else if (strcmp(line, "inlen") == 0) dev.inlen = a[0];
    }
    if (f)
    {
        fclose(f);
    }
}

void read_touch_settings(void)
{
    read_settings(1);
}

static int64_t now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (int64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

/* ---------------------------------------------------------------- commands and buffers */

static void prepare_buffer(int type)
{
    uint8_t *b = buffer;
    buffer_pos = 0;
    if (type == 5)
    {
        b[0] = 5;
        put16(b + 1, dev.first_cs), put16(b + 3, dev.last_cs);
        put16(b + 5, dev.first_cd), put16(b + 7, dev.last_cd);
        put16(b + 9, dev.width), put16(b + 11, dev.height);
        buffer_len = 13;
    }
    else if (type == 6)
    {
        b[0] = 6;
        b[1] = (uint8_t)dev.flash_mode;
        b[2] = (uint8_t)dev.touch_on;
        b[3] = (uint8_t)dev.debug_open;
        put16(b + 4, (uint16_t)dev.image_src);
        b[6] = (uint8_t)dev.restarts;
        b[7] = (uint8_t)last_cmd;
        put16(b + 8, (uint16_t)last_val);
        b[10] = (uint8_t)last_if;
        buffer_len = 11;
    }
    else
    {
        buffer_len = make_buffer(type, buffer, sizeof buffer);
        if (buffer_len < 0)
        {
            buffer_len = 0;
        }
    }
}

static void command(int iface, int cmd, int value)
{
    if (cmd != 0x9F)
    {
        last_cmd = cmd, last_val = value, last_if = iface;
    }
    switch (cmd)
    {
    case 0x00: case 0xA0: dev.touch_on = 1; break;
    case 0x01: case 0xA1: dev.touch_on = 0; break;
    case 0x02: case 0xA2: device_restart(); break;
    case 0x05: case 0xA5: dev.debug_open = value != 0; break;
    case 0x06: case 0xA6: dev.flash_mode = value != 0; break;
    case 0x09: case 0xA9: if (value == 0x15EA) device_restart(); break;
    case 0x10: case 0xAA: dev.image_src = value; break;
    case 0x9F: prepare_buffer(value); break;
    }
}

static int set_feature(int iface, const uint8_t *r, int len)
{
    int done;
    if (len < FEATURE_LEN)
    {
        return 0;
    }
    if (r[0] == 0x04 || r[0] == 0xF1)
    {
        command(iface, r[2], get16(r + 3));
        return 1;
    }
    if (r[0] == 0xC2 && r[1] == 0x01)
    {
        command(iface, r[2], r[3] << 8 | r[4]);
        return 1;
    }
    if (iface == IF_TOUCH && r[0] == 0xC6)
    {
        reg_selected = r[2] & 31;
        if (r[1] == 2)
        {
            regs[reg_selected] = get32(r + 3);
        }
        return 1;
    }
    if (iface == IF_CUSTOM && npending < 8)
    {
        /* Any other report on the custom interface is answered by an input report. */
        memcpy(pending[npending], r, FEATURE_LEN);
        pending[npending++][1] |= 0x80;
        return 1;
    }
    if (iface == IF_TOUCH && r[0] == 0xC7)
    {
        /* The device's own answer to the challenge: a mix of it with a secret the host never has. */
        uint32_t h = 2166136261u ^ dev.hardware;
        int i;
        for (i = 0; i < 8; i++)
        {
            h = (h ^ r[1 + i]) * 16777619u;
            answer[i] = (uint8_t)(h >> 13);
        }
        return 1;
    }
    done = params_set_feature(iface, r, len);
    if (done < 0 && iface == IF_TOUCH)
    {
        done = flash_set_feature(r, len);
    }
    return done > 0;
}

static int get_feature(int iface, uint8_t *r, int len)
{
    int done;
    if (len < FEATURE_LEN)
    {
        return 0;
    }
    memset(r + 1, 0, len - 1);
    if (iface == IF_TOUCH && r[0] == 0x03)
    {
        put32(r + 1, dev.firmware);
        put32(r + 5, dev.serial);
        put32(r + 9, dev.hardware);
        r[13] = (uint8_t)dev.board;
        return 1;
    }
    if (iface == IF_TOUCH && r[0] == 0xC3)
    {
        int n = buffer_len - buffer_pos;
        if (n > len - 3)
        {
            n = len - 3;
        }
        r[1] = (uint8_t)n;
        memcpy(r + 3, buffer + buffer_pos, n);
        buffer_pos += n;
        r[2] = buffer_pos < buffer_len;
        return 1;
    }
    if (iface == IF_TOUCH && r[0] == 0xC6)
    {
        r[1] = (uint8_t)reg_selected;
        put32(r + 2, regs[reg_selected]);
        return 1;
    }
    if (iface == IF_TOUCH && r[0] == 0xC7)
    {
        memcpy(r + 1, answer, 8);
        return 1;
    }
    done = params_get_feature(iface, r, len);
    if (done < 0 && iface == IF_TOUCH)
    {
        done = flash_get_feature(r, len);
    }
    return done > 0;
}

/* One input report of the interface, or 0 when it has none to give now. */
static int64_t next_touch;

static int input_report(int iface, uint8_t *r, int len, int wait_for_period)
{
    if (iface == IF_TOUCH && dev.touch_on && len >= dev.inlen)
    {
        if (wait_for_period && now_ms() < next_touch)
        {
            return 0;
        }
        next_touch = now_ms() + 10;
        read_touch_settings();
        memset(r, 0, dev.inlen);
        return touch_report(r, dev.inlen);
    }
    if (iface == IF_CUSTOM && len >= FEATURE_LEN)
    {
        memset(r, 0, FEATURE_LEN);
        if (npending > 0)
        {
            memcpy(r, pending[0], FEATURE_LEN);
            memmove(pending[0], pending[1], sizeof pending[0] * --npending);
            return 1;
        }
        if (dev.debug_open && !protocol2())
        {
            return image_chunk(r, FEATURE_LEN);
        }
    }
    return 0;
}

/* ---------------------------------------------------------------- SetupAPI */

typedef struct
{
    uint32_t cbSize;
    uint8_t guid[16];
    uint32_t Flags;
    uintptr_t Reserved;
} SP_DEVICE_INTERFACE_DATA;

static void device_path(int iface, char *out, size_t size)
{
    snprintf(out, size, "\\\\?\\hid#vid_%04x&pid_%04x%s#7&standin&0&000%d#{4d1e55b2-f16f-11cf-88cb-001111000030}",
             dev.vid, dev.pid, if_suffix[iface], iface);
}

void *SetupDiGetClassDevsW(const void *guid, const uint16_t *enumerator, void *parent, uint32_t flags)
{
    pthread_mutex_lock(&dev_lock);
    read_settings(0);
    if (!loaded)
    {
        loaded = 1;
        device_restart();
        dev.restarts = 0;
    }
    pthread_mutex_unlock(&dev_lock);
    return &dev;
}

BOOL SetupDiEnumDeviceInterfaces(void *set, void *info, const void *guid, uint32_t index, SP_DEVICE_INTERFACE_DATA *data)
{
    if (set != &dev || index >= IF_COUNT)
    {
        return 0;
    }
    memcpy(data->guid, guid, 16);
    data->Flags = 1;
    data->Reserved = index;
    return 1;
}

BOOL SetupDiGetDeviceInterfaceDetailW(void *set, SP_DEVICE_INTERFACE_DATA *data, uint8_t *detail, uint32_t size, uint32_t *required, void *info)
{
    char path[160];
    uint32_t need, i;
    device_path((int)data->Reserved, path, sizeof path);
    need = 4 + (uint32_t)(strlen(path) + 1) * 2;
    if (required)
    {
        *required = need;
    }
    if (!detail || size < need)
    {
        return 0;
    }
    for (i = 0; i <= strlen(path); i++)
    {
        put16(detail + 4 + 2 * i, (uint8_t)path[i]);
    }
    return 1;
}

BOOL SetupDiDestroyDeviceInfoList(void *set)
{
    return set == &dev;
}

/* ---------------------------------------------------------------- file handles */

#define HANDLE_BASE 0x5E1500
static int handle_if(void *h)
{
    intptr_t i = (intptr_t)h - HANDLE_BASE;
    return i >= 0 && i < IF_COUNT ? (int)i : -1;
}

void *CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *tmpl)
{
    char wanted[160], path[160];
    int i, iface = -1;
    for (i = 0; name[i] && i < 159; i++)
    {
        path[i] = (char)name[i];
    }
    path[i] = 0;
    pthread_mutex_lock(&dev_lock);
    for (i = 0; i < IF_COUNT; i++)
    {
        device_path(i, wanted, sizeof wanted);
        if (strcasecmp(wanted, path) == 0)
        {
            iface = i;
        }
    }
    pthread_mutex_unlock(&dev_lock);
    return iface < 0 ? (void *)-1 : (void *)(intptr_t)(HANDLE_BASE + iface);
}

BOOL CloseHandle(void *h)
{
    return handle_if(h) >= 0;
}

BOOL ReadFile(void *h, uint8_t *buf, uint32_t n, uint32_t *done, void *overlapped)
{
    int iface = handle_if(h), got = 0, tries;
    if (iface < 0)
    {
        return 0;
    }
    /* A real read waits for the next report; this one gives up after 50 ms without one. */
    for (tries = 0; tries < 50 && !got; tries++)
    {
        pthread_mutex_lock(&dev_lock);
        got = input_report(iface, buf, (int)n, 1);
        pthread_mutex_unlock(&dev_lock);
        if (!got)
        {
            usleep(1000);
        }
    }
    if (done)
    {
        *done = got ? (iface == IF_TOUCH ? dev.inlen : FEATURE_LEN) : 0;
    }
    return got;
}

/* ---------------------------------------------------------------- hid */

typedef struct
{
    uint16_t Usage, UsagePage, InputReportByteLength, OutputReportByteLength, FeatureReportByteLength;
    uint16_t Reserved[17];
    uint16_t counts[10];
} HIDP_CAPS;

BOOL HidD_GetPreparsedData(void *h, void **preparsed)
{
    int iface = handle_if(h);
    if (iface < 0)
    {
        return 0;
    }
    *preparsed = (void *)(intptr_t)(HANDLE_BASE + iface);
    return 1;
}

BOOLEAN HidD_FreePreparsedData(void *preparsed)
{
    return handle_if(preparsed) >= 0;
}

int HidP_GetCaps(void *preparsed, HIDP_CAPS *caps)
{
    int iface = handle_if(preparsed);
    if (iface < 0)
    {
        return (int)0xC0110001; /* HIDP_STATUS_INVALID_PREPARSED_DATA */
    }
    memset(caps, 0, sizeof *caps);
    caps->UsagePage = if_usage_page[iface];
    caps->Usage = if_usage[iface];
    caps->InputReportByteLength = iface == IF_TOUCH ? dev.inlen : iface == IF_CUSTOM ? FEATURE_LEN : 0;
    caps->OutputReportByteLength = iface == IF_CUSTOM ? FEATURE_LEN : 0;
    caps->FeatureReportByteLength = FEATURE_LEN;
    return 0x00110000; /* HIDP_STATUS_SUCCESS */
}

BOOLEAN HidD_SetFeature(void *h, const uint8_t *report, uint32_t len)
{
    int iface = handle_if(h), ok;
    if (iface < 0)
    {
        return 0;
    }
    pthread_mutex_lock(&dev_lock);
    ok = set_feature(iface, report, (int)len);
    pthread_mutex_unlock(&dev_lock);
    return (BOOLEAN)ok;
}

BOOLEAN HidD_GetFeature(void *h, uint8_t *report, uint32_t len)
{
    int iface = handle_if(h), ok;
    if (iface < 0)
    {
        return 0;
    }
    pthread_mutex_lock(&dev_lock);
    ok = get_feature(iface, report, (int)len);
    pthread_mutex_unlock(&dev_lock);
    return (BOOLEAN)ok;
}

/* ---------------------------------------------------------------- raw input */

typedef struct
{
    uint16_t usUsagePage, usUsage;
    uint32_t dwFlags;
    void *hwndTarget;
} RAWINPUTDEVICE;

BOOL RegisterRawInputDevices(const RAWINPUTDEVICE *devices, uint32_t count, uint32_t size)
{
    uint32_t i;
    int iface;
    pthread_mutex_lock(&dev_lock);
    for (i = 0; i < count; i++)
    {
        for (iface = 0; iface < IF_COUNT; iface++)
        {
            if (devices[i].usUsagePage == if_usage_page[iface] && devices[i].usUsage == if_usage[iface])
            {
                raw_if = iface;
            }
        }
    }
    pthread_mutex_unlock(&dev_lock);
    return raw_if >= 0;
}

/* RID_INPUT: the RAWINPUTHEADER (type, size, device, wParam), then RAWHID (size, count, report). */
uint32_t GetRawInputData(void *raw, uint32_t command, uint8_t *data, uint32_t *size, uint32_t header_size)
{
    uint32_t report_len, need;
    int got;
    if (command != 0x10000003 || raw_if < 0 || header_size != 8 + 2 * sizeof(void *))
    {
        return (uint32_t)-1;
    }
    report_len = raw_if == IF_TOUCH ? (uint32_t)dev.inlen : FEATURE_LEN;
    need = header_size + 8 + report_len;
    if (!data)
    {
        *size = need;
        return 0;
    }
    if (*size < need)
    {
        return (uint32_t)-1;
    }
    pthread_mutex_lock(&dev_lock);
    got = input_report(raw_if, data + header_size + 8, (int)report_len, 0);
    pthread_mutex_unlock(&dev_lock);
    if (!got)
    {
        return (uint32_t)-1;
    }
    put32(data, 2); /* RIM_TYPEHID */
    put32(data + 4, need);
    *(void **)(data + 8) = (void *)(intptr_t)(HANDLE_BASE + raw_if);
    memset(data + 8 + sizeof(void *), 0, sizeof(void *));
    put32(data + header_size, report_len);
    put32(data + header_size + 4, 1);
    return need;
}

/* ---------------------------------------------------------------- performance counter */

BOOL QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 10000000;
    return 1;
}

BOOL QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    *count = (int64_t)ts.tv_sec * 10000000 + ts.tv_nsec / 100;
    return 1;
}
