/* Device stand-in, touch, image and palm reports: see standin.h. Placeholder until written. */
#include "standin.h"

int touch_report(uint8_t *r, int len) { return 0; }
int make_buffer(int type, uint8_t *out, int max) { return -1; }
int image_chunk(uint8_t *r, int len) { return 0; }
