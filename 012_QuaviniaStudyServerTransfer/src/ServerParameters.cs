/*
 * Defines plain data carriers for a client's requests: two frame-request shapes, a request to open
 * a file by name and scanner ID, and a loose key/value pair. Every type is marked Serializable and
 * holds only private fields behind get/set properties with no checks. The three request types pass
 * an optional client Guid to ClientIdentity, while KeyValue does not derive from it. No call order
 * is enforced: callers set whatever properties they need, and unset members keep their defaults of
 * zero, false or null.
 */
using System;

namespace Quavinia.StudyServer.Transfer
{
	/// <summary>
	/// Carries all three plane frame numbers at once plus a separate CSFrame value, with view
	/// settings shared across them; setters store any value, so negative frame numbers or a zero
	/// JPEGQuality pass through unchanged.
	/// </summary>
	[Serializable]
	public class ServerFrameParameters2 : ClientIdentity
	{
		public ServerFrameParameters2 () : base()
		{
		}
		public ServerFrameParameters2 (Guid clientId) : base(clientId)
		{
		}

		/// <summary>
		/// Runtime serialization records field names such as sliceNumberAxial, not property names
		/// such as FrameNumberAxial, so renaming a field breaks compatibility with peers that still
		/// use the old name.
		/// </summary>
		int sliceNumberAxial;
		public int FrameNumberAxial
		{
			get
			{
				return sliceNumberAxial;
			}
			set
			{
				sliceNumberAxial = value;
			}
		}

		int sliceNumberCoronal;
		public int FrameNumberCoronal
		{
			get
			{
				return sliceNumberCoronal;
			}
			set
			{
				sliceNumberCoronal = value;
			}
		}

		int sliceNumberSagittal;
		public int FrameNumberSagittal
		{
			get
			{
				return sliceNumberSagittal;
			}
			set
			{
				sliceNumberSagittal = value;
			}
		}

		/// <summary>
		/// SliceType is a bare int that is never checked against any set of allowed values; it is
		/// stored as given.
		/// </summary>
		int sliceType;
		public int SliceType
		{
			get
			{
				return sliceType;
			}
			set
			{
				sliceType = value;
			}
		}

		bool mip;
		public bool Mip
		{
			get
			{
				return mip;
			}
			set
			{
				mip = value;
			}
		}

		float sliceThickness;
		public float SliceThickness
		{
			get
			{
				return sliceThickness;
			}
			set
			{
				sliceThickness = value;
			}
		}

		int window;
		public int Window
		{
			get
			{
				return window;
			}
			set
			{
				window = value;
			}
		}

		int level;
		public int Level
		{
			get
			{
				return level;
			}
			set
			{
				level = value;
			}
		}

		/// <summary>
		/// Filter and RegionID stay null until set; no empty-string default is supplied.
		/// </summary>
		string filter;
		public string Filter
		{
			get
			{
				return filter;
			}
			set
			{
				filter = value;
			}
		}

		bool showRuler;
		public bool ShowRuler
		{
			get
			{
				return showRuler;
			}
			set
			{
				showRuler = value;
			}
		}

		bool showOverlay;
		public bool ShowOverlay
		{
			get
			{
				return showOverlay;
			}
			set
			{
				showOverlay = value;
			}
		}

		/// <summary>
		/// Zoom is a double with no enforced range, so zero or negative values are stored as given.
		/// </summary>
		double zoom;
		public double Zoom
		{
			get
			{
				return zoom;
			}
			set
			{
				zoom = value;
			}
		}

		int parentWidth;
		public int ParentWidth
		{
			get
			{
				return parentWidth;
			}
			set
			{
				parentWidth = value;
			}
		}

		int parentHeight;
		public int ParentHeight
		{
			get
			{
				return parentHeight;
			}
			set
			{
				parentHeight = value;
			}
		}

		int jpegQuality;
		public int JPEGQuality
		{
			get
			{
				return jpegQuality;
			}
			set
			{
				jpegQuality = value;
			}
		}

		string regionId;
		public string RegionID
		{
			get
			{
				return regionId;
			}
			set
			{
				regionId = value;
			}
		}

		int csFrame;
		public int CSFrame
		{
			get
			{
				return csFrame;
			}
			set
			{
				csFrame = value;
			}
		}
	}

	/// <summary>
	/// Compared with ServerFrameParameters2, this shape drops coronal, sagittal, Zoom and ShowRuler
	/// and adds FrameNumberCS, plus its own Width and Height next to ParentWidth and ParentHeight.
	/// The two classes share no base beyond ClientIdentity, so a setting added to one has to be
	/// added to the other separately.
	/// </summary>
	[Serializable]
	public class ServerCSFrameParameters : ClientIdentity
	{
		public ServerCSFrameParameters () : base()
		{
		}
		public ServerCSFrameParameters (Guid clientId) : base(clientId)
		{
		}

		// Axial frame number
		int sliceNumberAxial;
		public int FrameNumberAxial
		{
			get
			{
				return sliceNumberAxial;
			}
			set
			{
				sliceNumberAxial = value;
			}
		}

		// CS frame number
		int sliceNumberCS;
		public int FrameNumberCS
		{
			get
			{
				return sliceNumberCS;
			}
			set
			{
				sliceNumberCS = value;
			}
		}

		int sliceType;
		public int SliceType
		{
			get
			{
				return sliceType;
			}
			set
			{
				sliceType = value;
			}
		}

		bool mip;
		public bool Mip
		{
			get
			{
				return mip;
			}
			set
			{
				mip = value;
			}
		}

		float sliceThickness;
		public float SliceThickness
		{
			get
			{
				return sliceThickness;
			}
			set
			{
				sliceThickness = value;
			}
		}

		int window;
		public int Window
		{
			get
			{
				return window;
			}
			set
			{
				window = value;
			}
		}

		int level;
		public int Level
		{
			get
			{
				return level;
			}
			set
			{
				level = value;
			}
		}

		string filter;
		public string Filter
		{
			get
			{
				return filter;
			}
			set
			{
				filter = value;
			}
		}

		bool showOverlay;
		public bool ShowOverlay
		{
			get
			{
				return showOverlay;
			}
			set
			{
				showOverlay = value;
			}
		}

		int parentWidth;
		public int ParentWidth
		{
			get
			{
				return parentWidth;
			}
			set
			{
				parentWidth = value;
			}
		}

		int parentHeight;
		public int ParentHeight
		{
			get
			{
				return parentHeight;
			}
			set
			{
				parentHeight = value;
			}
		}

		int jpegQuality;
		public int JPEGQuality
		{
			get
			{
				return jpegQuality;
			}
			set
			{
				jpegQuality = value;
			}
		}

		string regionId;
		public string RegionID
		{
			get
			{
				return regionId;
			}
			set
			{
				regionId = value;
			}
		}

		/// <summary>
		/// Width and Height are stored independently of ParentWidth and ParentHeight; nothing here
		/// ties one pair to the other or derives one from it.
		/// </summary>
		int width;
		public int Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		int height;
		public int Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}
	}


	[Serializable]
	public class OpenParameters : ClientIdentity
	{
		public OpenParameters () : base()
		{
		}
		/// <summary>
		/// Assigns through the properties, so null file names or scanner IDs are accepted and
		/// stored as given.
		/// </summary>
		public OpenParameters (Guid clientId, string fileName, string scannerID): base(clientId)
		{
			FileName = fileName;
			ScannerID = scannerID;
		}

		string fileName;
		public string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				fileName = value;
			}
		}

		string scannerId;
		public string ScannerID
		{
			get
			{
				return scannerId;
			}
			set
			{
				scannerId = value;
			}
		}
	}

	/// <summary>
	/// Does not derive from ClientIdentity, so it carries no client Guid.
	/// </summary>
	[Serializable]
	public class KeyValue
	{
		string key;
		public string Key
		{
			get
			{
				return key;
			}
			set
			{
				key = value;
			}
		}

		/// <summary>
		/// Value is typed as object; under runtime serialization the instance it holds must itself
		/// be serializable, or serializing the KeyValue fails.
		/// </summary>
		object val;
		public object Value
		{
			get
			{
				return val;
			}
			set
			{
				val = value;
			}
		}

	}

}
