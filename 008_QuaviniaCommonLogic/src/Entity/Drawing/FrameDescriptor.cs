/*
 * Describes one displayed frame by slice type, frame number, region and axial panel location, and
 * can carry the frame's image as base64 JPEG text in Content. ID flattens the identifying fields
 * into a semicolon-separated key, and IsEqual compares two descriptors by those fields using rules
 * that depend on region and view. Copy transfers every field, the image included, and GetPicture
 * and SetPicture convert between Content and a Bitmap.
 */
using System;
using System.Drawing;
using System.IO;
using DICOMLib;
namespace Quavinia.Common.Logic.Entity.Drawing
{
	// Defines descriptor for the frame
	public class FrameDescriptor
	{
    private AxialPanelLocation axialLocation;
    #region Private Fields
		private int _frameNumber = 0; // number
		private SliceType _view = SliceType.Axial; // sliceType
		private string _regionID = ""; // used for axial/cross-sections
		private string _content = "";
    #endregion

    #region Public Methods

    /// <summary>
    /// Matches case-insensitively because the input is lowered first; any text other than
    /// panoramic, oblique or tmj, including an empty string, yields MPR. A null argument throws on
    /// ToLower.
    /// </summary>
    public static AxialPanelLocation AxialLocationFromString(string val)
    {
      string lowCase = val.ToLower();

      switch (lowCase)
      {
        case "panoramic":
          {
            return AxialPanelLocation.Panoramic;
          }
        case "oblique":
          {
            return AxialPanelLocation.Oblique;
          }
        case "tmj":
          {
            return AxialPanelLocation.TMJ;
          }
        default:
          {
            return AxialPanelLocation.MPR;
          }
      }
    }
    #region Public Properties
    public AxialPanelLocation AxialLocation
    {
      get { return axialLocation; }
      set { axialLocation = value; }
    }
    #endregion

    #endregion

    /// <summary>
    /// Starts at MPR, the one location that ID leaves out of the key.
    /// </summary>
    public FrameDescriptor()
		{
      AxialLocation = AxialPanelLocation.MPR;
		}

		public int FrameNumber
		{
			get
			{
				return _frameNumber;
			} 
			set
			{
				_frameNumber = value;
			}
		}

		public SliceType View
		{
			get
			{
				return _view;
			} 
			set
			{
				_view = value;
			}
		}

		public string RegionID
		{ 
			get
			{ 
				return _regionID;
			} 
			set
			{ 
				_regionID = value;
			}
		}

		/// <summary>
		/// Example: an axial view, frame 5, region R1 at the Panoramic location gives
		/// "Axial;5;R1;Panoramic"; at MPR the last part is dropped, giving "Axial;5;R1".
		/// </summary>
		public string ID
		{
			get
			{
				// Important: don't change the order of fields!!!
				string str = Convert.ToString(_view); 
				str += ";" + Convert.ToString(_frameNumber);
				str += ";" + _regionID;
        if (AxialLocation != AxialPanelLocation.MPR)
          str += ";" + AxialLocation.ToString();

				return str; 
			}
		}


		public string Content
		{
			get
			{
				return _content;
			} 
			set
			{
				_content = value;
			}
		}

  /// <summary>
  /// View and axial location must match. With the same non-empty region, axial frames also need
  /// equal frame numbers, while other views match on region alone. Otherwise both regions must be
  /// empty and the frame numbers equal, so regions R1 and R2 never match. A null argument throws.
  /// </summary>
  public bool IsEqual(FrameDescriptor desc)
  {
    bool eq = false;

    if (View == desc.View &&
        AxialLocation == desc.AxialLocation)
    {
      if (RegionID == desc.RegionID && desc.RegionID != "")
      {
        if (View == SliceType.Axial)
          eq = desc.FrameNumber == _frameNumber;
        else
          eq = true;
      }
      else
      {
        eq = desc.FrameNumber == _frameNumber && desc.RegionID == "" && _regionID == "";
      }
    }

    return eq;
  }

  public void Copy(FrameDescriptor desc)
  {
    _frameNumber = desc.FrameNumber;
    _view = desc.View;
    _regionID = desc.RegionID;
    _content = desc.Content;
    AxialLocation = desc.AxialLocation;
  }

		// handles content that mains picture
		public Bitmap GetPicture()
		{
			// decode content base64
			if (_content == "")
        return null;
			
			Byte[] pic = Convert.FromBase64String(_content);
			MemoryStream mem = new MemoryStream(pic,0,pic.Length);
			mem.Write(pic, 0, pic.Length);
			Bitmap bmp = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(mem, true);
			return bmp;
		}

		/// <summary>
		/// The image is always re-encoded as JPEG, so a picture read back through GetPicture may
		/// differ from the one stored. Null clears Content, and GetPicture then returns null.
		/// </summary>
		public void SetPicture(Bitmap bmp)
		{
			if (bmp == null)
				_content = "";
			else
			{
				System.IO.MemoryStream stream = new MemoryStream();
				bmp.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
				byte[] bytes = stream.ToArray();
				_content = System.Convert.ToBase64String(bytes);
			}
		}
  }
}
