/*
 * Device stand-in (NOT the real controller): its parameter table (0xC4 on the touch interface) and
 * its random-access parameters (0xD0 on the params interface), as laid out in standin.h. Both keep
 * what was written for the life of the process. The table has 256 text entries, empty until
 * written; the random-access set starts with "Serial Number" (from the serial setting),
 * "Asset Tag" and "Location", and a name written that it lacks is added.
 */
#include <stdio.h>
#include <string.h>
#include "standin.h"

#define TEXT_MAX 64
#define MAX_NAMES 16

static char table[256][TEXT_MAX];
static int selected;

typedef struct
{
    char name[TEXT_MAX], value[TEXT_MAX];
    int up_to_date;
} named_t;

static named_t names[MAX_NAMES];
static int nnames, name_selected = -1;

/* The named parameter, added when create is set and it is missing; -1 when none. */
static int find_name(const uint8_t *name, int n, int create)
{
    int i;
    if (nnames == 0)
    {
        snprintf(names[0].value, TEXT_MAX, "%u", dev.serial);
        strcpy(names[0].name, "Serial Number");
        strcpy(names[1].name, "Asset Tag");
        strcpy(names[2].name, "Location");
        names[0].up_to_date = 1;
        nnames = 3;
    }
    for (i = 0; i < nnames; i++)
    {
        if ((int)strlen(names[i].name) == n && memcmp(names[i].name, name, n) == 0)
        {
            return i;
        }
    }
    if (!create || nnames == MAX_NAMES)
    {
        return -1;
    }
    memcpy(names[nnames].name, name, n);
    names[nnames].name[n] = 0;
    return nnames++;
}

int params_set_feature(int iface, const uint8_t *r, int len)
{
    int n, v, i;
    if (iface == IF_TOUCH && r[0] == 0xC4)
    {
        i = get16(r + 2);
        n = r[4];
        if (i > 255 || 5 + n > len || (r[1] != 1 && r[1] != 2))
        {
            return 0;
        }
        if (r[1] == 1)
        {
            selected = i;
        }
        else
        {
            memcpy(table[i], r + 5, n);
            table[i][n] = 0;
        }
        return 1;
    }
    if (iface == IF_PARAMS && r[0] == 0xD0)
    {
        n = r[3];
        if (5 + n > len || 5 + n + r[4 + n] > len || (r[1] != 1 && r[1] != 2))
        {
            return 0;
        }
        v = r[4 + n];
        i = find_name(r + 4, n, r[1] == 2);
        if (r[1] == 1)
        {
            name_selected = i;
            return 1;
        }
        if (i < 0)
        {
            return 0;
        }
        memcpy(names[i].value, r + 5 + n, v);
        names[i].value[v] = 0;
        names[i].up_to_date = r[2] != 0;
        return 1;
    }
    return -1;
}

int params_get_feature(int iface, uint8_t *r, int len)
{
    const char *text;
    if (iface == IF_TOUCH && r[0] == 0xC4)
    {
        text = table[selected];
        put16(r + 1, (uint16_t)selected);
    }
    else if (iface == IF_PARAMS && r[0] == 0xD0)
    {
        text = name_selected < 0 ? "" : names[name_selected].value;
        r[1] = name_selected >= 0;
        r[2] = name_selected >= 0 && names[name_selected].up_to_date;
    }
    else
    {
        return -1;
    }
    r[3] = (uint8_t)strlen(text);
    memcpy(r + 4, text, r[3]);
    return 1;
}
