/*
 * Device stand-in (NOT the real controller): touch input reports, images and palm buffers, all
 * computed from the touches of the settings (see standin.h for the layouts).
 * Frame cell of a touch: column X * width / 0x8000, row Y * height / 0x8000.
 * Image cell: 100 + image source + for each touch max(0, 400 - 100 * (|dcolumn| + |drow|)).
 * Clusters: one a touch, its cell +-1; regions: one a touch, its cell +-2, Area the cells of the
 * box; waters: one a touch whose tip switch is off, its cell +-1 (boxes cut at the frame's edges,
 * State 1, ID the touch's). Time stamp: a millisecond counter, 16 bits. The protocol-1 stream
 * (0x03) goes round the image 30 cells a report.
 */
#include <stdlib.h>
#include <time.h>
#include "standin.h"

static uint16_t millis(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint16_t)(ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

int touch_report(uint8_t *r, int len)
{
    int i, s = controller_type() == 'S';
    uint16_t t = millis();

    r[0] = 0x01;
    for (i = 0; i < dev.ntouches; i++)
    {
        touch_t *p = &dev.touches[i];
        if (len == 62 || len == 82)
        {
            uint8_t *q = r + 1 + i * (len == 62 ? 6 : 8);
            q[0] = p->tip ? (s ? 0x10 : 1) : 0;
            q[1] = p->id;
            put16(q + 2, p->x);
            put16(q + 4, p->y);
            if (len == 82)
                put16(q + 6, t);
        }
        else
        {
            uint8_t *q = r + 1 + i * 5;
            q[0] = p->id << 3 | (p->tip ? 1 : 0);
            put16(q + 1, p->x & 0x7FFF);
            put16(q + 3, p->y & 0x7FFF);
        }
    }
    if (len == 62 || len == 82)
        r[len - 1] = dev.ntouches;
    else
    {
        put16(r + 51, t);
        r[53] = dev.ntouches;
    }
    return len;
}

static uint16_t pixel(int cell)
{
    int i, v = 100 + dev.image_src, c = cell % dev.width, row = cell / dev.width;
    for (i = 0; i < dev.ntouches; i++)
    {
        int d = abs(c - dev.touches[i].x * dev.width / 0x8000) + abs(row - dev.touches[i].y * dev.height / 0x8000);
        v += d < 4 ? 400 - 100 * d : 0;
    }
    return v;
}

static int clip(int v, int max)
{
    return v < 0 ? 0 : v > max ? max : v;
}

int make_buffer(int type, uint8_t *out, int max)
{
    int i, n = 2, cells = dev.width * dev.height;

    if (type == 4)
    {
        if (1 + 2 * cells > max)
            return -1;
        out[0] = 4;
        for (i = 0; i < cells; i++)
            put16(out + 1 + 2 * i, pixel(i));
        return 1 + 2 * cells;
    }
    if (type < 7 || type > 9)
        return -1;
    out[0] = type;
    out[1] = 0;
    for (i = 0; i < dev.ntouches; i++)
    {
        touch_t *p = &dev.touches[i];
        int c = p->x * dev.width / 0x8000, row = p->y * dev.height / 0x8000, m = type == 8 ? 2 : 1;
        int c0 = clip(c - m, dev.width - 1), r0 = clip(row - m, dev.height - 1);
        int c1 = clip(c + m, dev.width - 1), r1 = clip(row + m, dev.height - 1);
        if ((type == 9 && p->tip) || n + 12 > max)
            continue;
        out[n] = p->id;
        out[n + 1] = 1;
        put16(out + n + 2, c0);
        put16(out + n + 4, r0);
        put16(out + n + 6, c1);
        put16(out + n + 8, r1);
        n += 10;
        if (type == 8)
        {
            put16(out + n, (c1 - c0 + 1) * (r1 - r0 + 1));
            n += 2;
        }
        out[1]++;
    }
    return n;
}

int image_chunk(uint8_t *r, int len)
{
    static int next;
    int i, cells = dev.width * dev.height, n;

    if (next >= cells)
        next = 0;
    n = cells - next < 30 ? cells - next : 30;
    r[0] = 0x03;
    put16(r + 1, next);
    r[3] = n;
    for (i = 0; i < n; i++)
        put16(r + 4 + 2 * i, pixel(next + i));
    next += n;
    return len;
}
