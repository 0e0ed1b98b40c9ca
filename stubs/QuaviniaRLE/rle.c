/* Stand-in for QuaviniaRLE.dll (the suite's RLE codec, not in the repository): a run-length codec
   over 16-bit pixels, built as libQuaviniaRLE.so and reached from DICOMLib.Compression through a
   Mono dllmap. Layout of the output buffer: 16 header bytes (which the caller replaces with its
   own), then the payload. Payload: a control byte c; c < 128: c + 1 literal pixels follow;
   c >= 128: the next pixel repeats c - 125 times (3..130). Pixels are little-endian. */
#include <string.h>

typedef struct { unsigned char Marker[4]; int Method; short Xs; short Ys; int Size; } RLEHeader;

static const unsigned char marker[4] = { 'Q', 'R', 'L', 'E' };

static unsigned char *put(unsigned char *o, unsigned short v) { o[0] = v & 0xFF; o[1] = v >> 8; return o + 2; }

int RLECompress(const unsigned short *in, unsigned char *out, RLEHeader *h)
{
    long n = (long)h->Xs * h->Ys, i = 0, lit = 0;
    unsigned char *o = out + 16, *ctl = 0;
    if (h->Xs <= 0 || h->Ys <= 0) return 0;
    while (i < n) {
        long run = 1;
        while (i + run < n && run < 130 && in[i + run] == in[i]) run++;
        if (run >= 3) {
            *o++ = (unsigned char)(run + 125);
            o = put(o, in[i]);
            i += run;
            lit = 0;
        } else {
            if (lit == 0 || lit == 128) { ctl = o++; lit = 0; }
            *ctl = (unsigned char)lit++;
            o = put(o, in[i++]);
        }
    }
    memcpy(h->Marker, marker, 4);
    memcpy(out, marker, 4);
    h->Size = (int)(o - out - 16);
    return h->Size;
}

int RLEDecompress(const unsigned char *in, unsigned short *out, RLEHeader *h)
{
    long n = (long)h->Xs * h->Ys, i = 0, p = 0, k;
    if (n <= 0 || memcmp(h->Marker, marker, 4) != 0) return 0;
    while (p < h->Size && i < n) {
        unsigned c = in[p++];
        long count = c < 128 ? c + 1 : c - 125, step = c < 128 ? 2 : 0;
        if (i + count > n || p + (c < 128 ? 2 * count : 2) > h->Size) return 0;
        for (k = 0; k < count; k++, p += step)
            out[i++] = (unsigned short)(in[p] | in[p + 1] << 8);
        if (c >= 128) p += 2;
    }
    return (i == n && p == h->Size) ? 1 : 0;
}
