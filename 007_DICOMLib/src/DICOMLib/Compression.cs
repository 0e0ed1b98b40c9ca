using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace DICOMLib
{
    //**************************************************************************
    /// <summary>
    /// This class handles the compression and decompression of image frames.
    /// Related to DICOM.
    /// </summary>
    //**************************************************************************
    public static class Compression
    {
        #region Private delegates and static members

        // DLL for C-JPEG with 13 bits support routines
        [DllImport("QuaviniaCompression.dll")]
        public static extern Int32 XCJ12bCompressImage(ref UInt16 buffer, Int32 imageWidth, Int32 imageHeight, Int32 quality, ref byte outputBuffer, Int32 outputBufferSize, out Int32 compressedSize, Double scaler);

        // DLL for C-JPEG with 13 bits support routines
        [DllImport("QuaviniaCompression.dll")]
        public static extern Int16 XCJ12bDecompressImage(ref byte compressedImage, Int32 compressedSize, ref UInt16 decompressedImage, ref Int32 imageWidth, ref Int32 imageHeight, Double scaler);

        // DLL for ZLIB routines (http://www.gzip.org/zlib/); the lengths are zlib's uLong, as wide as a pointer on 64-bit Linux
        [DllImport("zlibwapi.dll", EntryPoint = "compress")]
        public static extern Int32 ZLIBCompress(ref byte outputBuffer, ref UIntPtr outputBufferSize, ref UInt16 inputBuffer, UIntPtr inputBufferSize);

        // DLL for ZLIB routines (http://www.gzip.org/zlib/)
        [DllImport("zlibwapi.dll", EntryPoint = "uncompress")]
        public static extern Int32 ZLIBUncompress(ref UInt16 outputBuffer, ref UIntPtr outputBufferSize, ref byte inputBuffer, UIntPtr inputBufferSize);

        // DLL for RLE routines
        [DllImport("QuaviniaRLE.dll")]
        public static extern Int32 RLECompress(ref UInt16 inputBuffer, ref byte outputBuffer, ref RLEHeader header);

        // DLL for RLE routines
        [DllImport("QuaviniaRLE.dll")]
        public static extern Int32 RLEDecompress(ref byte inputBuffer, ref UInt16 outputBuffer, ref RLEHeader header);

        #endregion

        #region Public methods

        // Same method but without rescale slope, for retrocompatibility and code simplicity
        /// <summary>
        /// Compresses a 2D frame (2D array of pixels).
        /// </summary>
        /// <param name="frame">Input uncompressed frame.</param>
        /// <param name="compressedFrame">Output compressed frame.</param>
        /// <param name="compressionMethod">Compression method.</param>
        /// <param name="compressionQuality">Compression quality.</param>
        public static int CompressFrame(UInt16[,] frame, out byte[] compressedFrame, CompressionMethod compressionMethod, Int16 compressionQuality)
        {
            return CompressFrame(frame, out compressedFrame, compressionMethod, compressionQuality, 1);
        }


        /// <summary>
        /// Compresses a 2D frame (2D array of pixels).
        /// </summary>
        /// <param name="frame">Input uncompressed frame.</param>
        /// <param name="compressedFrame">Output compressed frame.</param>
        /// <param name="compressionMethod">Compression method.</param>
        /// <param name="compressionQuality">Compression quality.</param>
        /// <param name="rescaleSlope">Directly used in the LUT calculations to set the ramp level.</param>
        public static int CompressFrame(UInt16[,] frame, out byte[] compressedFrame, CompressionMethod compressionMethod, Int16 compressionQuality, Double rescaleSlope)
        {
            Int32 compressedBytes = 0;
            compressedFrame = new byte[0];

            switch (compressionMethod)
            {
                // No compression
                case CompressionMethod.None:
                    // Rows times columns times two bytes, since every pixel is a 16-bit value. For
                    // example, a 512 by 512 frame gives 524288 bytes, copied raw with no header.
                    compressedBytes = frame.Length * 2;
                    compressedFrame = new byte[compressedBytes];
                    Buffer.BlockCopy(frame, 0, compressedFrame, 0, compressedBytes);
                break;

                // ZLIB
                case CompressionMethod.ZLib:
                    // The ZLIB output carries a 12-byte header in front of the zlib stream, so the
                    // returned count is the stream length plus 12.
                    compressedBytes= CompressFrameZLIB(frame, out compressedFrame);
                break;

                // BZIP2
                case CompressionMethod.BZip2:
                    // BZip2, JPEG13BitMax, JPEG2000 and JPEG2000Max fall through with zero bytes
                    // and an empty output array.
                    break;

                // RLE
                case CompressionMethod.RLE:
                    // RLE is always called with method 0 here, so the header written by this path
                    // always records method 0.
                    compressedBytes = CompressFrameRLE(frame, out compressedFrame, 0);
                break;

                // C-JPEG with 13 bits internal support
                case CompressionMethod.JPEG13Bit:
                    compressedBytes = CompressFrameJPEG13b(frame, out compressedFrame, compressionQuality, rescaleSlope);
                break;

                case CompressionMethod.JPEG13BitMax:
                    break;

                // JPEG2000
                case CompressionMethod.JPEG2000:
                    break;

                case CompressionMethod.JPEG2000Max:
                    break;

                case CompressionMethod.Wavelet:
                    compressedBytes = CompressFrameWavelet(frame, out compressedFrame, compressionQuality);
                break;

                default:
                    // Only values outside the enum reach here; known but unhandled methods return
                    // zero instead of throwing.
                    throw new ArgumentOutOfRangeException("compressionMethod");
            }

            return compressedBytes;
        }


        // Same method but without rescale slope, for retrocompatibility and code simplicity
        /// <summary>
        /// Uncompresses a 2D frame (2D array of pixels).
        /// </summary>
        /// <param name="compressedFrame">Input compressed frame.</param>
        /// <param name="frame">Output uncompressed frame.</param>
        /// <param name="compressionMethod">Compression method.</param>
        /// <param name="compressionQuality">Compression quality.</param>
        public static int UncompressFrame(byte[] compressedFrame, ref UInt16[,] frame, CompressionMethod compressionMethod, Int16 compressionQuality)
        {
            return UncompressFrame(compressedFrame, ref frame, compressionMethod, compressionQuality, 1);
        }


        /// <summary>
        /// Uncompresses a 2D frame (2D array of pixels).
        /// </summary>
        /// <param name="compressedFrame">Input compressed frame.</param>
        /// <param name="frame">Output uncompressed frame.</param>
        /// <param name="compressionMethod">Compression method.</param>
        /// <param name="compressionQuality">Compression quality.</param>
        /// <param name="rescaleSlope">Directly used in the LUT calculations to set the ramp level.</param>
        public static int UncompressFrame(byte[] compressedFrame, ref UInt16[,] frame, CompressionMethod compressionMethod, Int16 compressionQuality, Double rescaleSlope)
        {
            Int32 compressedBytes = 0;

            switch (compressionMethod)
            {
                // No compression
                case CompressionMethod.None:
                    // The caller must pass a frame already sized to the image, because the byte
                    // count comes from the output array and not from the input.
                    compressedBytes = frame.Length * 2;
                    Buffer.BlockCopy(compressedFrame, 0, frame, 0, compressedBytes);
                break;

                // ZLIB
                case CompressionMethod.ZLib:
                    // The ZLIB path replaces the caller's array with one sized from the embedded
                    // header, so a preallocated frame is not reused.
                    compressedBytes = UncompressFrameZLIB(compressedFrame, out frame);
                break;

                // BZIP2
                case CompressionMethod.BZip2:
                    break;

                // RLE
                case CompressionMethod.RLE:
                    compressedBytes = UncompressFrameRLE(compressedFrame, ref frame);
                break;

                // C-JPEG with 13 bits internal support
                case CompressionMethod.JPEG13Bit:
                    compressedBytes = UncompressFrameJPEG13b(compressedFrame, ref frame, compressionQuality, rescaleSlope);
                break;

                case CompressionMethod.JPEG13BitMax:
                    break;

                // JPEG2000
                case CompressionMethod.JPEG2000:
                    break;

                case CompressionMethod.JPEG2000Max:
                    break;

                case CompressionMethod.Wavelet:
                    compressedBytes = UncompressFrameWavelet(compressedFrame, ref frame);
                break;

                default:
                    throw new ArgumentOutOfRangeException("compressionMethod");
            }

            return compressedBytes;
        }


        // Same method but without rescale slope, for retrocompatibility and code simplicity
        /// <summary>
        /// Compresses a frame using JPEG 13 bits with internal support.
        /// </summary>
        /// <param name="frame">Input uncompressed frame.</param>
        /// <param name="compressedFrame">Output compressed frame.</param>
        /// <param name="quality">The lower this number is, the higher the compression is.</param>
        public static int CompressFrameJPEG13b(UInt16[,] frame, out byte[] compressedFrame, Int16 quality)
        {
            return CompressFrameJPEG13b(frame, out compressedFrame, quality, 1);
        }


        /// <summary>
        /// Compresses a frame using JPEG 13 bits with internal support.
        /// </summary>
        /// <param name="frame">Input uncompressed frame.</param>
        /// <param name="compressedFrame">Output compressed frame.</param>
        /// <param name="quality">The lower this number is, the higher the compression is.</param>
        /// <param name="rescaleSlope">Directly used in the LUT calculations to set the ramp level.</param>
        public static int CompressFrameJPEG13b(UInt16[,] frame, out byte[] compressedFrame, Int16 quality, Double rescaleSlope)
        {
            // The slope is passed unchanged to the native coder as its scaler, so both sides of a
            // round trip must use the same value.
            Double scaler  = rescaleSlope; // Because its default value was the original rescale slope
            Int32 compLen;

            Int32 imagH = frame.GetLength(0);
            Int32 imagW = frame.GetLength(1);
            // The output buffer is the size of the raw frame, two bytes per pixel, and is trimmed
            // to the real length after the native call.
            Int32 buffSize = imagH * imagW * 2;

            compressedFrame = new byte[buffSize];

            // A zero return code means failure, and compLen must lie within the buffer.
            Int32 ret = XCJ12bCompressImage(ref frame[0, 0], imagW, imagH, quality, ref compressedFrame[0], buffSize, out compLen, scaler);
            if (ret == 0 || compLen <= 0 || compLen > buffSize)
            {
                compressedFrame = new byte[0];
                return 0;
            }

            // Copying to an exact-length array keeps the padding of the oversized work buffer out
            // of the result.
            byte[] cmpBuff = new byte[compLen];
            Buffer.BlockCopy(compressedFrame, 0, cmpBuff, 0, compLen);
            compressedFrame = cmpBuff;

            return compLen;
        }


        // Same method but without rescale slope, for retrocompatibility and code simplicity
        /// <summary>
        /// Uncompresses a frame using JPEG 13 bits with internal support.
        /// </summary>
        /// <param name="compressedFrame">Input compressed frame.</param>
        /// <param name="frame">Output uncompressed frame.</param>
        /// <param name="quality">The lower this number is, the higher the compression is.</param>
        public static int UncompressFrameJPEG13b(Byte[] compressedFrame, ref UInt16[,] frame, Int16 quality)
        {
            return UncompressFrameJPEG13b(compressedFrame, ref frame, quality, 1);
        }


        /// <summary>
        /// Uncompresses a frame using JPEG 13 bits with internal support.
        /// </summary>
        /// <param name="compressedFrame">Input compressed frame.</param>
        /// <param name="frame">Output uncompressed frame.</param>
        /// <param name="quality">The lower this number is, the higher the compression is.</param>
        /// <param name="rescaleSlope">Directly used in the LUT calculations to set the ramp level.</param>
        public static int UncompressFrameJPEG13b(Byte[] compressedFrame, ref UInt16[,] frame, Int16 quality, Double rescaleSlope)
        {
            Double scaler = rescaleSlope; // Because its default value was the original rescale slope

            Int32 imagH   = frame.GetLength(0);
            Int32 imagW   = frame.GetLength(1);
            // The frame must be preallocated with the image dimensions, because the native decoder
            // writes into it directly and receives its width and height.
            Int32 compLen = compressedFrame.Length;

            Int16 ret = XCJ12bDecompressImage(ref compressedFrame[0], compLen, ref frame[0, 0], ref imagW, ref imagH, scaler);
            if (ret == 0) return 0;

            // This returns the compressed input length, not the number of decoded bytes.
            return compLen;
        }


        /// <summary>
        /// Compress a frame using ZLIB.
        /// </summary>
        /// <param name="frame">Input uncompressed frame.</param>
        /// <param name="compressedFrame">Output compressed frame.</param>
        public static int CompressFrameZLIB(UInt16[,] frame, out byte[] compressedFrame)
        {
            compressedFrame = new byte[0];
            if (frame == null || frame.Length == 0) return 0;
            Int32 imageX           = frame.GetLength(0);
            Int32 imageY           = frame.GetLength(1);
            Int32 uncompressedSize = imageX * imageY * 2;
            // The destination gets 1 percent plus 12 bytes of headroom for data that does not
            // compress. For example, 524288 input bytes give 529543. compress() then overwrites
            // this size with the actual output length.
            Int32 compressedSize   = Convert.ToInt32(uncompressedSize + uncompressedSize * 0.01 + 12.0);
            
            // Allocate the destination memory
            byte[] destBuffer = new byte[compressedSize];

            // Compress data
            UIntPtr zlibSize = (UIntPtr)(uint)compressedSize;
            Int32 res = ZLIBCompress(ref destBuffer[0], ref zlibSize, ref frame[0, 0], (UIntPtr)(uint)uncompressedSize);
            compressedSize = (Int32)(uint)zlibSize;
            // A nonzero zlib status means failure and yields zero with an empty output array.
            if (res != 0) return 0;

            // Write to compressed frame
            compressedFrame = new byte[compressedSize + 12];
            // The 12-byte header holds three little-endian Int32 values: the uncompressed size,
            // the first dimension and the second dimension. UncompressFrameZLIB reads them back in
            // the same order.
            Buffer.BlockCopy(BitConverter.GetBytes(uncompressedSize), 0, compressedFrame, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(imageX), 0, compressedFrame, 4, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(imageY), 0, compressedFrame, 8, 4);
            Buffer.BlockCopy(destBuffer, 0, compressedFrame, 12, compressedSize);

            return compressedSize + 12;
        }


        /// <summary>
        /// Uncompress a frame using ZLIB.
        /// </summary>
        /// <param name="compressedFrame">Input compressed frame.</param>
        /// <param name="frame">Output uncompressed frame.</param>
        public static int UncompressFrameZLIB(byte[] compressedFrame, out UInt16[,] frame)
        {
            Int32 res;
            frame = new UInt16[0, 0];

            // A stream of 12 bytes or fewer holds no compressed payload after the header.
            if (compressedFrame == null || compressedFrame.Length <= 12) return 0;

            Int32 compressedSize   = compressedFrame.Length - 12;
            Int32 uncompressedSize = BitConverter.ToInt32(compressedFrame, 0);
            Int32 imageX           = BitConverter.ToInt32(compressedFrame, 4);
            Int32 imageY           = BitConverter.ToInt32(compressedFrame, 8);
            // Dimensions that are not positive would make allocation fail or index an empty array,
            // so they are rejected before any allocation.
            if (imageX <= 0 || imageY <= 0) return 0;
            // The product is taken in 64 bits so large dimensions cannot overflow into a false
            // match. The stored size must equal the frame's byte count, because uncompress writes
            // that many bytes into the frame.
            if ((Int64)uncompressedSize != (Int64)imageX * imageY * 2) return 0;

            frame = new UInt16[imageX, imageY];
            UIntPtr zlibSize = (UIntPtr)(uint)uncompressedSize;
            res   = ZLIBUncompress(ref frame[0, 0], ref zlibSize, ref compressedFrame[12], (UIntPtr)(uint)compressedSize);
            uncompressedSize = (Int32)(uint)zlibSize;

            // uncompress overwrites uncompressedSize with the number of bytes it actually
            // produced, so that value is what this returns on success.
            return (res != 0) ? 0 : uncompressedSize;
        }


        // Same method but with only the first 2 arguments, for retrocompatibility and code simplicity
        /// <summary>
        /// Compress a frame using RLE.
        /// </summary>
        /// <param name="frame">Input uncompressed frame.</param>
        /// <param name="compressedFrame">Output compressed frame.</param>
        public static int CompressFrameRLE(UInt16[,] frame, out byte[] compressedFrame)
        {
            return CompressFrameRLE(frame, out compressedFrame, 0);
        }


        /// <summary>
        /// Compress a frame using RLE.
        /// </summary>
        /// <param name="frame">Input uncompressed frame.</param>
        /// <param name="compressedFrame">Output compressed frame.</param>
        /// <param name="method">Method written to the RLE header.</param>
        public static int CompressFrameRLE(UInt16[,] frame, out byte[] compressedFrame, Int32 method)
        {
            compressedFrame = new byte[0];
            if (frame == null || frame.Length == 0) return 0;
            Int32 imageX = frame.GetLength(0);
            Int32 imageY = frame.GetLength(1);
            RLEHeader header;

            // Compress 
            header = new RLEHeader
            {
                Xs = Convert.ToInt16(imageX),
                Ys = Convert.ToInt16(imageY)
            };
            // The scratch buffer is sized from the frame for the encoder's worst case: 16 header
            // bytes, then every pixel a literal of two bytes and a control byte per 128 pixels.
            byte[] scratch = new byte[16 + frame.Length * 2 + frame.Length / 128 + 1];
            Int32 res = RLECompress(ref frame[0, 0], ref scratch[0], ref header);
            // A nonpositive return or size from the native encoder counts as failure.
            if (res <= 0 || header.Size <= 0) return 0;

            // Write to compressed frame
            compressedFrame = new byte[header.Size + 16];
            // The 16-byte header holds a 4-byte marker, an Int32 method, two Int16 sizes and an
            // Int32 payload size. UncompressFrameRLE parses these same offsets.
            Buffer.BlockCopy(header.Marker,                  0, compressedFrame, 0,  4); // Marker
            Buffer.BlockCopy(BitConverter.GetBytes(method),  0, compressedFrame, 4,  4); // Method
            Buffer.BlockCopy(BitConverter.GetBytes(header.Xs), 0, compressedFrame, 8,  2); // X size
            Buffer.BlockCopy(BitConverter.GetBytes(header.Ys), 0, compressedFrame, 10, 2); // Y size
            Buffer.BlockCopy(BitConverter.GetBytes(header.Size), 0, compressedFrame, 12, 4); // Compressed size
            // The copy starts at offset 16 of the scratch buffer, so the native encoder's payload
            // is taken from there and its first 16 bytes are replaced by the header built above.
            Buffer.BlockCopy(scratch,    16, compressedFrame, 16, header.Size);

            return header.Size + 16;
        }


        /// <summary>
        /// Uncompress a frame using RLE.
        /// </summary>
        /// <param name="compressedFrame">Input compressed frame.</param>
        /// <param name="frame">Output uncompressed frame.</param>
        public static int UncompressFrameRLE(byte[] compressedFrame, ref UInt16[,] frame)
        {
            if (compressedFrame == null || compressedFrame.Length <= 16) return 0;
            Int32     uncompressedSize;
            RLEHeader header = new RLEHeader
            {
                Marker = new byte[4],
                Method = BitConverter.ToInt32(compressedFrame, 4),
                Xs = BitConverter.ToInt16(compressedFrame, 8),
                Ys = BitConverter.ToInt16(compressedFrame, 10),
                Size = BitConverter.ToInt32(compressedFrame, 12),
            };
            Buffer.BlockCopy(compressedFrame, 0, header.Marker, 0, 4);
            // The caller's frame must already match the stored dimensions, because the native
            // decoder writes into it directly.
            if (header.Xs != frame.GetLength(0) || header.Ys != frame.GetLength(1))
            {
                return 0;
            }
            // The declared payload must fit inside the bytes actually supplied after the header,
            // so the decoder never reads past the array.
            if (header.Size <= 0 || header.Size > compressedFrame.Length - 16)
            {
                return 0;
            }

            // The product is computed from the Int16 header sizes in Int32 arithmetic. For
            // example, 512 by 512 gives 524288.
            uncompressedSize     = header.Xs * header.Ys * 2;
            var res              = RLEDecompress(ref compressedFrame[16], ref frame[0, 0], ref header);

            return (res > 0) ? uncompressedSize : 0;
        }


        /// <summary>
        /// Compress a frame with an integer Haar wavelet (WaveletLevels levels), detail coefficients
        /// divided by a step that grows as the quality falls (quality 100 keeps them all), then
        /// deflated. Layout: Int32 first dimension, Int32 second dimension, Int32 step, deflate stream
        /// of Int32 coefficients.
        /// </summary>
        /// <param name="frame">Input uncompressed frame.</param>
        /// <param name="compressedFrame">Output compressed frame.</param>
        /// <param name="quality">The lower this number is, the higher the compression is.</param>
        public static int CompressFrameWavelet(UInt16[,] frame, out byte[] compressedFrame, Int16 quality)
        {
            compressedFrame = new byte[0];
            if (frame == null || frame.Length == 0) return 0;
            Int32 rows = frame.GetLength(0), cols = frame.GetLength(1);
            Int32 step = 1 + Math.Max(0, 100 - (Int32)quality) / 20;
            Int32[] coefficients = new Int32[frame.Length];
            int i = 0;
            foreach (UInt16 pixel in frame) coefficients[i++] = pixel;

            Int32 w = cols, h = rows;
            for (int level = 0; level < WaveletLevels; level++, w = (w + 1) / 2, h = (h + 1) / 2)
                Haar(coefficients, cols, w, h, true);
            for (i = 0; i < coefficients.Length; i++)
                if (i % cols >= w || i / cols >= h)
                    coefficients[i] = (Int32)Math.Round((double)coefficients[i] / step, MidpointRounding.AwayFromZero);

            using (MemoryStream output = new MemoryStream())
            {
                output.Write(BitConverter.GetBytes(rows), 0, 4);
                output.Write(BitConverter.GetBytes(cols), 0, 4);
                output.Write(BitConverter.GetBytes(step), 0, 4);
                byte[] raw = new byte[coefficients.Length * 4];
                Buffer.BlockCopy(coefficients, 0, raw, 0, raw.Length);
                using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress, true))
                    deflate.Write(raw, 0, raw.Length);
                compressedFrame = output.ToArray();
            }
            return compressedFrame.Length;
        }


        /// <summary>
        /// Uncompress a frame written by CompressFrameWavelet. The frame is replaced when its size
        /// differs from the stored one.
        /// </summary>
        /// <param name="compressedFrame">Input compressed frame.</param>
        /// <param name="frame">Output uncompressed frame.</param>
        public static int UncompressFrameWavelet(byte[] compressedFrame, ref UInt16[,] frame)
        {
            if (compressedFrame == null || compressedFrame.Length <= 12) return 0;
            Int32 rows = BitConverter.ToInt32(compressedFrame, 0), cols = BitConverter.ToInt32(compressedFrame, 4);
            Int32 step = BitConverter.ToInt32(compressedFrame, 8);
            if (rows <= 0 || cols <= 0 || step <= 0) return 0;

            byte[] raw = new byte[(Int64)rows * cols * 4];
            using (DeflateStream deflate = new DeflateStream(new MemoryStream(compressedFrame, 12, compressedFrame.Length - 12), CompressionMode.Decompress))
            {
                int read = 0, n;
                while (read < raw.Length && (n = deflate.Read(raw, read, raw.Length - read)) > 0) read += n;
                if (read != raw.Length) return 0;
            }
            Int32[] coefficients = new Int32[rows * cols];
            Buffer.BlockCopy(raw, 0, coefficients, 0, raw.Length);

            Int32[] widths = new Int32[WaveletLevels + 1], heights = new Int32[WaveletLevels + 1];
            widths[0] = cols;
            heights[0] = rows;
            for (int level = 1; level <= WaveletLevels; level++)
            {
                widths[level] = (widths[level - 1] + 1) / 2;
                heights[level] = (heights[level - 1] + 1) / 2;
            }
            for (int i = 0; i < coefficients.Length; i++)
                if (i % cols >= widths[WaveletLevels] || i / cols >= heights[WaveletLevels])
                    coefficients[i] *= step;
            for (int level = WaveletLevels - 1; level >= 0; level--)
                Haar(coefficients, cols, widths[level], heights[level], false);

            if (frame == null || frame.GetLength(0) != rows || frame.GetLength(1) != cols)
                frame = new UInt16[rows, cols];
            for (int i = 0; i < coefficients.Length; i++)
                frame[i / cols, i % cols] = (UInt16)Math.Min(UInt16.MaxValue, Math.Max(0, coefficients[i]));
            return rows * cols * 2;
        }


        private const int WaveletLevels = 3;

        // One level of the reversible integer Haar (S) transform over the top-left w x h block:
        // rows, then columns (the inverse runs them the other way round).
        private static void Haar(Int32[] c, Int32 stride, Int32 w, Int32 h, bool forward)
        {
            Int32[] line = new Int32[Math.Max(w, h)];
            for (int pass = 0; pass < 2; pass++)
            {
                bool rowsPass = forward == (pass == 0);
                int lines = rowsPass ? h : w, n = rowsPass ? w : h, along = rowsPass ? 1 : stride, across = rowsPass ? stride : 1;
                for (int j = 0; j < lines; j++)
                {
                    for (int k = 0; k < n; k++) line[k] = c[j * across + k * along];
                    int half = (n + 1) / 2;
                    for (int k = 0; k < n / 2; k++)
                    {
                        if (forward)
                        {
                            Int32 d = line[2 * k] - line[2 * k + 1];
                            c[j * across + k * along] = line[2 * k + 1] + (d >> 1);
                            c[j * across + (half + k) * along] = d;
                        }
                        else
                        {
                            Int32 b = line[k] - (line[half + k] >> 1);
                            c[j * across + 2 * k * along] = line[half + k] + b;
                            c[j * across + (2 * k + 1) * along] = b;
                        }
                    }
                    if (n % 2 == 1)
                        c[j * across + (forward ? n / 2 : n - 1) * along] = line[forward ? n - 1 : n / 2];
                }
            }
        }


        /// <summary>
        /// Gets checked study_manager compression method.
        /// If the study is a projection the compression will be lossy.
        /// </summary>
        /// <param name="drvIn">study_manager to be checked.</param>
        /// <param name="outComp">New compression method.</param>
        /// <returns>The method to compress the new image.</returns>
        public static CompressionMethod CheckCompression(StudyManager drvIn, CompressionMethod outComp)
        {
            CompressionMethod retComp = CompressionMethod.None;
            if (drvIn == null) return retComp;

            CompressionMethod inputComp = drvIn.Compressionmethod;

            // A projection never switches to a lossy output: a lossy request keeps the study's
            // current method. A study that is not a projection and is already lossy stays on its
            // current method whatever is requested.
            if (drvIn.IsProjection())
            {
                retComp = IsLossyCompression(outComp) ? inputComp : outComp;
            }
            else
            {
                retComp = IsLossyCompression(inputComp) ? inputComp : outComp;
            }

            return retComp;
        }


        ///<summary>Check a compression method to see if it is lossy or not</summary>
        ///<param name="comp">Compression method.</param>
        public static bool IsLossyCompression(CompressionMethod comp)
        {
            // The rule depends on enum order: JPEG13Bit (4) and above count as lossy, and the
            // lossless methods have to stay below it.
            return (comp >= CompressionMethod.JPEG13Bit);
        }


        ///<summary>Converts a compression method from string to CompressionMethod.</summary>
        ///<param name="compressionMethod">String containing the compression method.</param>
        public static CompressionMethod ConvertCompressionMethod(string compressionMethod)
        {
            CompressionMethod comp;

            switch (compressionMethod)
            {
                case "0":
                case "None":
                    comp = CompressionMethod.None;
                    break;

                case "1":
                case "ZLib":
                    comp = CompressionMethod.ZLib;
                    break;

                case "2":
                case "BZip2":
                    comp = CompressionMethod.BZip2;
                    break;

                case "3":
                case "RLE":
                    comp = CompressionMethod.RLE;
                    break;

                case "1000":
                case "JPEG13Bit":
                // Both the codes "1000" and "1020" map to JPEG13Bit.
                case "1020":
                    comp = CompressionMethod.JPEG13Bit;
                    break;

                case "1100":
                case "JPEG13BitMax":
                    comp = CompressionMethod.JPEG13BitMax;
                    break;

                case "2000":
                case "JPEG2000":
                    comp = CompressionMethod.JPEG2000;
                    break;

                case "2100":
                case "JPEG2000Max":
                    comp = CompressionMethod.JPEG2000Max;
                    break;

                // Unknown text, including case variants, maps to None rather than raising an
                // error.
                default:
                    comp = CompressionMethod.None;
                    break;
            }

            return comp;
        }
        #endregion
    }
}
