/*
 * Carries one client's settings for producing a frame, bundled with the client id inherited from
 * ClientIdentity so both travel in a single serialized payload. PayloadConverter's binder lists
 * this type among those it will rebuild. Each property wraps a field with no checks, so ranges and
 * array shapes are left to whoever reads them.
 */
using System;

using DICOMLib;

namespace Quavinia.StudyServer.Transfer
{
  [Serializable]
  public class ServerFrameParameters : ClientIdentity
  {
    public ServerFrameParameters()
    {
    }

    /// <summary>
    /// Passes the id to the base constructor, since ClientIdentity's setter is private and cannot
    /// be called from here.
    /// </summary>
    public ServerFrameParameters(Guid clientId)
      : base(clientId)
    {
    }

    private int _FrameNumber;
    private int _SliceType;
    private bool _Mip;
    private float _SliceThickness;
    /// <summary>
    /// Array fields hold the reference given to the setter, not a copy, so changing the array after
    /// assignment changes what gets serialized.
    /// </summary>
    private double[] _RotationMatrix;
    private string _RegionId;
    private float[,] _PanoramicPoints;
    private float[,] _OffsetCurvePoints1;
    private float[,] _OffsetCurvePoints2;
    /// <summary>
    /// Stored separately from RotationMatrix; nothing in this class ties the flag to the matrix's
    /// contents.
    /// </summary>
    private bool _IsOriginalRotMatrix;
    private int _CurrentAxialFrameNumber;
    private int _CrossSectionHeight;

    /// <summary>
    /// Frame number
    /// </summary>
    public int FrameNumber
    {
      get { return this._FrameNumber; }
      set { this._FrameNumber = value; }
    }

    /// <summary>
    /// Slice type
    /// </summary>
    public int SliceType
    {
      get { return this._SliceType; }
      set { this._SliceType = value; }
    }

    public bool Mip
    {
      get { return this._Mip; }
      set { this._Mip = value; }
    }

    public float SliceThickness
    {
      get { return this._SliceThickness; }
      set { this._SliceThickness = value; }
    }

    public double[] RotationMatrix
    {
      get { return this._RotationMatrix; }
      set { this._RotationMatrix = value; }
    }

    public string RegionId
    {
      get { return this._RegionId; }
      set { this._RegionId = value; }
    }

    public float[,] PanoramicPoints
    {
      get { return this._PanoramicPoints; }
      set { this._PanoramicPoints = value; }
    }

    public float[,] OffsetCurvePoints1
    {
      get { return this._OffsetCurvePoints1; }
      set { this._OffsetCurvePoints1 = value; }
    }

    public float[,] OffsetCurvePoints2
    {
      get { return this._OffsetCurvePoints2; }
      set { this._OffsetCurvePoints2 = value; }
    }

    public bool IsOriginalRotMatrix
    {
      get { return this._IsOriginalRotMatrix; }
      set { this._IsOriginalRotMatrix = value; }
    }

    public int CurrentAxialFrameNumber
    {
      get { return this._CurrentAxialFrameNumber; }
      set { this._CurrentAxialFrameNumber = value; }
    }

    public int CrossSectionHeight
    {
      get { return this._CrossSectionHeight; }
      set { this._CrossSectionHeight = value; }
    }
  }
}
