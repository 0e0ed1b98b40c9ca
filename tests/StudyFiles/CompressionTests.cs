/*
 * Checks the library's frame compression round trip on small 16-bit test frames. Frame builds one
 * 7 by 45 frame; each method compresses it, reports its length, and must give back the same number
 * of bytes and the same shape, exactly for the lossless methods and within 16 levels for the lossy
 * ones. Other tests feed corrupted, truncated or wrongly shaped input and expect a result of 0,
 * check that encapsulated pixel data keeps only its fragment bytes, and run RLE on a frame that
 * grows under compression and on 400 frames at once.
 */
using System;
using DICOMLib;
using Xunit;

namespace Tests.StudyFiles
{
    /// <summary>One 16-bit frame through each compression method and back.</summary>
    public class CompressionTests
    {
        private static ushort[,] Frame()
        {
            // runs for RLE, a ramp, and noise; two sides of different length so a swap shows
            var random = new Random(3);
            // Seven rows by 45 columns: the unequal sides make a transposed result show up as a
            // mismatch.
            var frame = new ushort[7, 45];
            for (int i = 0; i < 7; i++)
                for (int j = 0; j < 45; j++)
                    frame[i, j] = (ushort)(j < 10 ? 1024 : j < 20 ? 40 * i + j : random.Next(0, 4096));
            return frame;
        }

        [Theory]
        [InlineData(CompressionMethod.None, false)]
        [InlineData(CompressionMethod.ZLib, false)]
        [InlineData(CompressionMethod.RLE, false)]
        [InlineData(CompressionMethod.JPEG13Bit, true)]
        [InlineData(CompressionMethod.Wavelet, true)]
        public void FrameComesBackFromEachMethod(CompressionMethod method, bool lossy)
        {
            ushort[,] frame = Frame();
            byte[] compressed;
            // The returned length must match the buffer it hands back.
            int length = Compression.CompressFrame(frame, out compressed, method, 20);
            Assert.True(length > 0);
            Assert.Equal(length, compressed.Length);
            Assert.Equal(lossy, Compression.IsLossyCompression(method));

            var back = new ushort[7, 45];
            // The uncompressed result is a byte count: 7 × 45 values of 2 bytes each is 630.
            Assert.Equal(frame.Length * 2, Compression.UncompressFrame(compressed, ref back, method, 20));
            if (!lossy)
                Assert.Equal(frame, back);
            else
            {
                Assert.Equal(new[] { 7, 45 }, new[] { back.GetLength(0), back.GetLength(1) });
                for (int i = 0; i < 7; i++)
                    for (int j = 0; j < 45; j++)
                        Assert.InRange(back[i, j] - frame[i, j], -16, 16);
            }
        }

        [Fact]
        public void FramesThatDoNotMatchTheirHeaderAreRefused()
        {
            ushort[,] frame = Frame();
            byte[] zlib, rle;
            Compression.CompressFrame(frame, out zlib, CompressionMethod.ZLib, 0);
            Compression.CompressFrame(frame, out rle, CompressionMethod.RLE, 0);

            zlib[0]++;
            ushort[,] back = new ushort[7, 45];
            // A changed first byte makes decompression return 0.
            Assert.Equal(0, Compression.UncompressFrame(zlib, ref back, CompressionMethod.ZLib, 0));
            // A refused frame replaces the caller's array with an empty one through the ref
            // argument.
            Assert.Empty(back);

            ushort[,] other = new ushort[45, 7];
            // The same 315 values in a 45 by 7 array are refused too, so the shape is checked as
            // well as the count.
            Assert.Equal(0, Compression.UncompressFrame(rle, ref other, CompressionMethod.RLE, 0));
            // One byte short is enough for RLE to refuse the frame; JPEG is cut by two bytes
            // below.
            Array.Resize(ref rle, rle.Length - 1);
            back = new ushort[7, 45];
            Assert.Equal(0, Compression.UncompressFrame(rle, ref back, CompressionMethod.RLE, 0));

            byte[] jpeg;
            Compression.CompressFrame(frame, out jpeg, CompressionMethod.JPEG13Bit, 20);
            Array.Resize(ref jpeg, jpeg.Length - 2);
            back = new ushort[7, 45];
            Assert.Equal(0, Compression.UncompressFrame(jpeg, ref back, CompressionMethod.JPEG13Bit, 20));
        }

        [Fact]
        public void EncapsulatedPixelDataHoldsOnlyTheFragmentBytes()
        {
            byte[] data = { 0xFE, 0xFF, 0x00, 0xE0, 4, 0, 0, 0, 1, 2, 3, 4, 0xFE, 0xFF, 0x00, 0xE0, 2, 0, 0, 0, 5, 6 };
            var image = new Image(true);
            Assert.True(image.LoadFromArray(data, 0, data.Length));
            // The loaded value is the six fragment bytes joined in order, without the bytes around
            // each fragment.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, image.Value);
        }

        [Fact]
        public void LargeNoisyFrameComesBackFromRle()
        {
            // 1024 by 1024 of noise does not compress: the encoder's output passes 2 MiB
            var random = new Random(5);
            var frame = new ushort[1024, 1024];
            for (int i = 0; i < 1024; i++)
                for (int j = 0; j < 1024; j++)
                    frame[i, j] = (ushort)random.Next(0, 65536);
            byte[] rle;
            // Noise across the full 16-bit range leaves no runs, so the RLE output is larger than
            // the 2,097,152 raw bytes.
            Assert.True(Compression.CompressFrame(frame, out rle, CompressionMethod.RLE, 0) > frame.Length * 2);
            var back = new ushort[1024, 1024];
            Assert.Equal(frame.Length * 2, Compression.UncompressFrame(rle, ref back, CompressionMethod.RLE, 0));
            Assert.Equal(frame, back);
        }

        [Fact]
        public void RleFramesCompressedAtOnceComeBackWhole()
        {
            // 400 frames are compressed and read back in parallel; an assertion failing inside
            // Parallel.For surfaces as an AggregateException.
            System.Threading.Tasks.Parallel.For(0, 400, n =>
            {
                var frame = new ushort[64, 64];
                for (int i = 0; i < 64; i++)
                    for (int j = 0; j < 64; j++)
                        frame[i, j] = (ushort)(n * 7 + i * (n % 5) + j);
                byte[] rle;
                Compression.CompressFrame(frame, out rle, CompressionMethod.RLE, 0);
                var back = new ushort[64, 64];
                Assert.Equal(frame.Length * 2, Compression.UncompressFrame(rle, ref back, CompressionMethod.RLE, 0));
                Assert.Equal(frame, back);
            });
        }
    }
}
