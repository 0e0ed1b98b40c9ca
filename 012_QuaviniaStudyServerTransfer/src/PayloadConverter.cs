using System;
using System.Drawing;
using System.IO;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using DICOMLib;

namespace Quavinia.StudyServer.Transfer
{
  public static class PayloadConverter
  {
    #region Public Members

    public static byte[] Serialize(object objectToSerializeToBytes)
    {
      BinaryFormatter formatter = new BinaryFormatter();

      using (MemoryStream bytes = new MemoryStream())
      {
        formatter.Serialize(bytes, objectToSerializeToBytes);

        return bytes.ToArray();
      }
    }

    public static object Deserialize(byte[] bytesToDeserialize)
    {
      BinaryFormatter formatter = new BinaryFormatter();
      formatter.Binder = new PayloadBinder();

      using (Stream bytes = new MemoryStream(bytesToDeserialize))
      {
        return formatter.Deserialize(bytes);
      }
    }

    public static byte[] CompressAndSerialize(ServerFrame inputObject)
    {
      // Create compression method params

      if (inputObject.CompMethod == DICOMLib.CompressionMethod.None)
      {
        inputObject.CompMethod           = DICOMLib.CompressionMethod.Wavelet;
        inputObject.CompressionQuality   = 20;
      }

      inputObject.SizeX                = inputObject.FrameResult.GetLength(0);
      inputObject.SizeY                = inputObject.FrameResult.GetLength(1);

      // Compress
      byte[] outArray;
      int length = DICOMLib.Compression.CompressFrame(inputObject.FrameResult, out outArray, inputObject.CompMethod,
        inputObject.CompressionQuality);

      // Now replace the source frame and the compressed frame inside the serializable object
      inputObject.FrameResult     = null;
      inputObject.CompressedFrame = outArray;

      // Serialize the object and return the serialized bytes
      return Serialize(inputObject);
    }

    public static byte[] CompressAndSerialize(ServerFrame2 inputObject)
    {
      return Serialize(inputObject);
    }

    public static object DeserializeAndDecompress(byte[] inputBytes)
    {
      ServerFrame inputObject = (ServerFrame)Deserialize(inputBytes);

      ushort[,] frame = new ushort [inputObject.SizeX, inputObject.SizeY];

      int length = DICOMLib.Compression.UncompressFrame(inputObject.CompressedFrame, ref frame,
        inputObject.CompMethod, inputObject.CompressionQuality);

      inputObject.FrameResult     = frame;
      inputObject.CompressedFrame = null;

      return inputObject;
    }

    #endregion

    /// <summary>
    /// The bytes come from the other side of the connection, so only the types the payloads are
    /// made of are rebuilt; any other type is refused with a SerializationException. A KeyValue
    /// holds a study parameter: a primitive, string, DateTime or byte array (these need no binding),
    /// a StudyType or a CompressionMethod.
    /// </summary>
    private class PayloadBinder : SerializationBinder
    {
      private static readonly Type[] _payloadTypes =
      {
        typeof(ClientIdentity), typeof(OpenParameters), typeof(OpenResult), typeof(KeyValue), typeof(XMLParameters),
        typeof(ServerFrameParameters), typeof(ServerFrameParameters2), typeof(ServerCSFrameParameters),
        typeof(ServerFrame), typeof(ServerFrame2), typeof(CompressionMethod), typeof(StudyType), typeof(Guid), typeof(Bitmap)
      };

      public override Type BindToType(string assemblyName, string typeName)
      {
        foreach (Type type in _payloadTypes)
          if (type.FullName == typeName)
            return type;

        throw new SerializationException("Not a payload type: " + typeName);
      }
    }

  }
}
