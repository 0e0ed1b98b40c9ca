/* Stand-in for QuaviniaCompression.dll (the suite's 12-bit lossy JPEG codec, not in the repository;
   no served package does 12-bit JPEG): a plain codec that keeps the frame at 12-bit precision,
   built as libQuaviniaCompression.so and reached from DICOMLib.Compression through a Mono dllmap.
   Each pixel is divided by scaler (the study's rescale slope), rounded and held to 0..4095 as the
   12-bit coder's LUT does, and stored as 16 bits little-endian; decoding multiplies by scaler.
   quality is accepted and not used. */

int XCJ12bCompressImage(const unsigned short *buf, int width, int height, int quality,
                        unsigned char *out, int outSize, int *compLen, double scaler)
{
    long n = (long)width * height, i;
    *compLen = 0;
    if (n <= 0 || scaler <= 0 || outSize < 2 * n) return 0;
    for (i = 0; i < n; i++) {
        double v = buf[i] / scaler + 0.5;
        unsigned s = v > 4095 ? 4095 : (unsigned)v;
        out[2 * i] = s & 0xFF;
        out[2 * i + 1] = s >> 8;
    }
    *compLen = (int)(2 * n);
    return 1;
}

short XCJ12bDecompressImage(const unsigned char *in, int len, unsigned short *out,
                            int *width, int *height, double scaler)
{
    long n = (long)*width * *height, i;
    if (n <= 0 || scaler <= 0 || len < 2 * n) return 0;
    for (i = 0; i < n; i++) {
        double v = (in[2 * i] | in[2 * i + 1] << 8) * scaler + 0.5;
        out[i] = v > 65535 ? 65535 : (unsigned short)v;
    }
    return 1;
}
