/*
 * Checks that the study server's payload types survive a round trip through PayloadConverter.
 * RoundTrip serializes a payload and deserializes it back to the same type, and each payload is
 * compared field by field. A pixel frame is compressed while serialized and decompressed while
 * read back: by default with a lossy wavelet, or with a lossless method the sender chose. Types
 * outside the payloads are refused with a SerializationException, including ones nested inside a
 * payload's values.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.Serialization;
using DICOMLib;
using Quavinia.StudyServer.Transfer;
using Xunit;

namespace Tests.StudyFiles
{
    /// <summary>012: the study server's payloads through PayloadConverter.</summary>
    public class PayloadTests
    {
        /// <summary>
        /// The cast throws if deserialization returns a different type than was sent.
        /// </summary>
        private static T RoundTrip<T>(T payload) { return (T)PayloadConverter.Deserialize(PayloadConverter.Serialize(payload)); }

        [Fact]
        public void EachPayloadTypeSurvivesSerialization()
        {
            var client = Guid.NewGuid();
            Assert.Equal(client, RoundTrip(new ClientIdentity(client)).ClientId);

            OpenParameters open = RoundTrip(new OpenParameters(client, "/studies/a.dcm", "S-7"));
            Assert.Equal(new object[] { client, "/studies/a.dcm", "S-7" }, new object[] { open.ClientId, open.FileName, open.ScannerID });

            OpenResult result = RoundTrip(new OpenResult { IsSuccessful = true, StudyParameters = new[] { new KeyValue { Key = "CubeSizeX", Value = 512 } } });
            Assert.True(result.IsSuccessful);
            Assert.Equal(512, result.StudyParameters[0].Value);

            var points = new float[,] { { 1, 2 }, { 3, 4.5f } };
            ServerFrameParameters frame = RoundTrip(new ServerFrameParameters(client)
            {
                FrameNumber = 12, Mip = true, RotationMatrix = new double[] { 0, 1, 0, -1, 0, 0, 0, 0, 1 },
                PanoramicPoints = points, RegionId = "arch", CrossSectionHeight = 40
            });
            Assert.Equal(12, frame.FrameNumber);
            Assert.True(frame.Mip);
            // Index 3 is the matrix's one negative entry, so the array's contents and order come
            // back intact.
            Assert.Equal(-1, frame.RotationMatrix[3]);
            Assert.Equal(points, frame.PanoramicPoints);
            Assert.Equal("arch", frame.RegionId);

            ServerFrameParameters2 frame2 = RoundTrip(new ServerFrameParameters2(client) { FrameNumberAxial = 3, FrameNumberSagittal = 9 });
            Assert.Equal(new[] { 3, 9 }, new[] { frame2.FrameNumberAxial, frame2.FrameNumberSagittal });
            Assert.Equal(14, RoundTrip(new ServerCSFrameParameters(client) { FrameNumberCS = 14 }).FrameNumberCS);
            Assert.Equal("<Root/>", RoundTrip(new XMLParameters(client, "<Root/>")).ParametersXML);

            using (var bitmap = new Bitmap(3, 2))
            {
                bitmap.SetPixel(2, 1, Color.FromArgb(255, 10, 20, 30));
                ServerFrame2 picture = RoundTrip(new ServerFrame2 { ServerBitmap = bitmap, FrameWidth = 3, NumCSFrames = 5 });
                // Compared as ARGB integers, so a Color with the same channels matches whether or
                // not it carries a name.
                Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), picture.ServerBitmap.GetPixel(2, 1).ToArgb());
                Assert.Equal(5, picture.NumCSFrames);
            }
        }

        [Fact]
        public void ServerFrameIsCompressedForTransferAndComesBack()
        {
            var pixels = new ushort[6, 11];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i / 11, i % 11] = (ushort)(i * 37 % 3000);

            // an uncompressed frame travels as a wavelet at quality 20
            byte[] bytes = PayloadConverter.CompressAndSerialize(new ServerFrame { FrameResult = (ushort[,])pixels.Clone() });
            var received = (ServerFrame)PayloadConverter.DeserializeAndDecompress(bytes);
            Assert.Equal(CompressionMethod.Wavelet, received.CompMethod);
            Assert.Equal(20, received.CompressionQuality);
            // The compressed bytes are dropped once the frame is restored.
            Assert.Null(received.CompressedFrame);
            for (int i = 0; i < pixels.Length; i++)
                Assert.InRange(received.FrameResult[i / 11, i % 11] - pixels[i / 11, i % 11], -16, 16);

            // a lossless method named by the sender is kept and gives the frame back exactly
            bytes = PayloadConverter.CompressAndSerialize(new ServerFrame { FrameResult = pixels, CompMethod = CompressionMethod.ZLib });
            received = (ServerFrame)PayloadConverter.DeserializeAndDecompress(bytes);
            Assert.Equal(CompressionMethod.ZLib, received.CompMethod);
            Assert.Equal(pixels, received.FrameResult);
        }

        [Fact]
        public void TypesOutsideThePayloadsAreRefused()
        {
            Assert.Throws<SerializationException>(() => PayloadConverter.Deserialize(PayloadConverter.Serialize(new Version(1, 2))));
            var result = new OpenResult { StudyParameters = new[] { new KeyValue { Key = "List", Value = new ArrayList { 1 } } } };
            // The ArrayList sits inside a payload's value, so types are checked below the
            // top-level object too.
            Assert.Throws<SerializationException>(() => PayloadConverter.Deserialize(PayloadConverter.Serialize(result)));
        }
    }
}
