/*
 * Device stand-in: NOT the real controller and NOT Windows.
 *
 * libselsatia_standin.so exports the Windows functions that BriteFen.DotNetDll calls (SetupAPI,
 * hid, raw input, file handles, performance counter; the called ones only) and simulates one touch
 * controller behind them, so that the library's own code runs unchanged under Mono. The dllmap in
 * BriteFen.DotNetDll.dll.config points the Windows DLL names at it.
 *
 * Settings: the file named by the environment variable SELSATIA_DEVICE, else ./selsatia_device.txt,
 * else the defaults below. One "key=value" a line, '#' starts a comment. It is read again at each
 * device enumeration (SetupDiGetClassDevs) and, for the touches, before each touch report.
 *   vid=0x0F0F pid=0x0001           USB IDs (the defaults are Parameters' defaults)
 *   firmware=0x25211234              firmware ID: its fifth hex digit gives the type (1 T, 2 S,
 *                                    3 U, else X), a top byte of 0x25 or 0x23 protocol 2, any
 *                                    other protocol 1 (0x13211234: T, protocol 1)
 *   serial=1234  hardware=0x0A01  board=3
 *   inlen=65                         touch input report length: 65 generic, 62 or 82
 *   geometry=2 49 1 32 48 32         first CS, last CS, first CD, last CD, frame width, height
 *   touch=ID X Y TIP                 one line a touch, X and Y in 0..0x7FFF, TIP 1 or 0
 *
 * Interfaces (one USB device, HID class GUID {4D1E55B2-F16F-11CF-88CB-001111000030}), paths
 * \\?\hid#vid_VVVV&pid_PPPP&mi_00&col01#... touch, ...&mi_00&col02#... params, ...&mi_01#... custom:
 *   touch   UsagePage 0x000D Usage 0x0004  In inlen  Out 0   Feature 65
 *   params  UsagePage 0xFF00 Usage 0x0002  In 0      Out 0   Feature 65
 *   custom  UsagePage 0xFF00 Usage 0x0001  In 65     Out 65  Feature 65
 *
 * Report layouts ([n] is a byte offset, byte 0 the report ID, multi-byte values little-endian
 * unless said otherwise):
 * Touch interface, feature reports:
 *   0x03 get  identification: [1..4] firmware ID, [5..8] serial, [9..12] hardware ID, [13] board
 *   0x04/0xF1 set  protocol-1 command (DspCmdStruct): [1] seqNum, [2] flag = command,
 *             [3..4] = cmd[0..1] = value
 *   0xC2 set  protocol-2 command: [1] 0x01, [2] command, [3] value high byte, [4] value low byte
 *   0xC3 get  buffer chunk: [1] n data bytes, [2] 1 while more chunks follow, [3..] data
 *   0xC4 set  parameter table: [1] op (1 select for reading, 2 write), [2..3] index, [4] length,
 *             [5..] text;  get: [1..2] selected index, [3] length, [4..] text ("" when unset)
 *   0xC5 set  flash: [1] op, [2..5] address, then op 1 erase [6..9] length; op 2 write [6] n,
 *             [7..] data; op 3 checksum [6..9] length; op 4 PFlash operation [2] code (0 erase
 *             program flash 0..0xBFF, 1 erase all 0..0xFFF, parameter flash too, 2 complete:
 *             flash mode off, restart); op 5 unlock (S): flash mode on; op 6 lock (S): off;
 *             get: [1] status of the last op (0 ok, else refused), [2..5] last checksum (byte
 *             sum). Erased flash reads 0xFF; erase, write and the erase codes need flash mode.
 *   0xC6 set  register: [1] op (1 select for reading, 2 write), [2] register, [3..6] value;
 *             get: [1] selected register, [2..5] value
 *   0xC7 set  vendor challenge [1..8];  get: [1..8] the device's answer
 * Commands (protocol-1 code / protocol-2 code), value 16 bits:
 *   0x00/0xA0 touch reports on, 0x01/0xA1 off, 0x02/0xA2 restart, 0x05/0xA5 debug interface
 *   (value 1 open, 0 close), 0x06/0xA6 flash mode (1 on, 0 off), 0x09/0xA9 soft reset (value
 *   0x15EA only), 0x10/0xAA image source, 0x9F (both) prepare buffer of type = value.
 * Buffers (read through 0xC3): 4 image: [0] 4, then width x height ushorts, row by row;
 *   5 physical: [0] 5, first CS, last CS, first CD, last CD, width, height (ushorts);
 *   6 status: [0] 6, [1] flash mode, [2] touch reports on, [3] debug open, [4..5] image source,
 *   [6] restarts, [7] last command (0x9F aside), [8..9] its value, [10] the interface it came
 *   on (0 touch, 1 params, 2 custom);  7 clusters, 8 regions, 9 waters: [0] type, [1] count,
 *   then for each ID, State, C0, R0, C1, R1 (ushorts), and Area (ushort) for regions.
 * Touch interface, input reports (while touch reports are on, one each 10 ms):
 *   inlen 65 (generic): [0] 0x01, 10 x 5 bytes (ID << 3 | tip, X low, X high & 0x7F, Y low,
 *     Y high & 0x7F; ID 0 empty), [51..52] time stamp, [53] contact count
 *   inlen 62, T: [0] 0x01, 10 x 6 bytes (tip, ID, X, Y), [61] contact count
 *   inlen 62, S: the same with the tip switch as 0x10
 *   inlen 82: [0] 0x01, 10 x 8 bytes (tip, ID, X, Y, time stamp), [81] contact count
 * Params interface, feature report 0xD0 random-access parameter: set [1] op (1 select for
 *   reading, 2 write), [2] up-to-date, [3] name length, [4..] name, then value length, value;
 *   get: [1] 1 when the selected name exists, [2] up-to-date, [3] value length, [4..] value.
 * Commands go on any interface. Custom interface: any other feature report it is sent is
 *   answered by an input report, the same bytes with [1] | 0x80; with the debug interface open on a protocol-1 device, input reports 0x03
 *   stream the image: [1..2] first cell, [3] n (at most 30), [4..] n ushorts.
 */
#ifndef STANDIN_H
#define STANDIN_H

#include <stdint.h>
#include <pthread.h>

enum { IF_TOUCH = 0, IF_PARAMS = 1, IF_CUSTOM = 2, IF_COUNT = 3 };

#define MAX_TOUCHES 10
#define FEATURE_LEN 65

typedef struct
{
    int id, x, y, tip;
} touch_t;

typedef struct
{
    /* settings */
    uint16_t vid, pid;
    uint32_t firmware, serial, hardware;
    int board, inlen;
    uint16_t first_cs, last_cs, first_cd, last_cd, width, height;
    touch_t touches[MAX_TOUCHES];
    int ntouches;
    /* state */
    int touch_on, debug_open, flash_mode, image_src, restarts, unlocked;
} device_t;

extern device_t dev;
extern pthread_mutex_t dev_lock; /* held by the plumbing around every call into the handlers */

/* standin.c: settings, Windows plumbing, identification, commands, buffers, registers. */
void read_touch_settings(void);
int protocol2(void);
char controller_type(void);
void device_restart(void);
uint16_t get16(const uint8_t *p);
uint32_t get32(const uint8_t *p);
void put16(uint8_t *p, uint16_t v);
void put32(uint8_t *p, uint32_t v);

/* reports.c: touch input reports, images, palm buffers, the protocol-1 image stream. */
int touch_report(uint8_t *r, int len);            /* fills one touch input report */
int make_buffer(int type, uint8_t *out, int max); /* buffers 4, 7, 8, 9; returns length, -1 unknown */
int image_chunk(uint8_t *r, int len);             /* one 0x03 custom input report */

/* params.c: 0xC4 on the touch interface, 0xD0 on the params interface. */
int params_set_feature(int iface, const uint8_t *r, int len); /* -1: not its report */
int params_get_feature(int iface, uint8_t *r, int len);

/* flash.c: 0xC5. */
int flash_set_feature(const uint8_t *r, int len);  /* -1: not its report */
int flash_get_feature(uint8_t *r, int len);

#endif
