/*
 * Carries one frame, raw in FrameResult or compressed in CompressedFrame; PayloadConverter fills
 * SizeX and SizeY so the receiver can size the raw array.
 */
using System;
using DICOMLib;

namespace Quavinia.StudyServer.Transfer
{
  [Serializable]
  public class ServerFrame
  {
    #region Public Members

    public ushort[,] FrameResult
    {
      get { return this._FrameResult; }
      set { this._FrameResult = value; }
    }

    public byte[] CompressedFrame
    {
      get { return this._CompressedFrame; }
      set { this._CompressedFrame = value; }
    }

    /// <summary>
    /// Left at None, PayloadConverter picks Wavelet at quality 20.
    /// </summary>
    public DICOMLib.CompressionMethod CompMethod = DICOMLib.CompressionMethod.None;

    public short CompressionQuality = 0;
    public int SizeX = 0;
    public int SizeY = 0;

    // Frame result

    private ushort[,] _FrameResult;

    // Compressed frame result
    private byte[] _CompressedFrame;

    #endregion

  }
}
