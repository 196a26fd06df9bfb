/* Device stand-in, flash memory: see standin.h. Placeholder until written. */
#include "standin.h"

int flash_set_feature(const uint8_t *r, int len) { return -1; }
int flash_get_feature(uint8_t *r, int len) { return -1; }
