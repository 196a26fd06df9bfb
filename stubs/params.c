/* Device stand-in, parameter table and random-access parameters: see standin.h. Placeholder. */
#include "standin.h"

int params_set_feature(int iface, const uint8_t *r, int len) { return -1; }
int params_get_feature(int iface, uint8_t *r, int len) { return -1; }
