/*
 * Keeps the data elements of one DICOM group in a SortedList keyed by the element number as hex
 * text, and writes them to a stream, a byte array or XML. Every add path builds a DataElement,
 * initializes it with this group's tag and copies this group's Implicit flag and data source onto
 * it. Only an element whose Initialize succeeds is stored. When SaveGroupLength is set, each
 * binary save first writes a temporary element 0 whose value is TotalLength, then every stored
 * element in the list's key order.
 */
using System.Collections;
using System.IO;
using System.Xml;

namespace DICOMLib
{
	public class Group
	{
		/// <summary>
		/// Group number; its setter also updates _isPrivate.
		/// </summary>
		private ushort _tag;
		private bool _implicit;
		private bool _isPrivate;
		/// <summary>
		/// Passed to every DataElement this group creates.
		/// </summary>
		private readonly ushort _pixelDataGroupTag = 0x7FE0;

		public Group(ushort pixelDataGroupTag)
		{
			DataElements = new SortedList();
			_pixelDataGroupTag = pixelDataGroupTag;
		}

		private IDICOMDataSource _dataSource;
		internal IDICOMDataSource DataSource
		{
			get { return _dataSource; }
			set { _dataSource = value; }
		}

		public ushort Tag
		{
			get
			{
				return _tag;
			}
			set
			{
				_tag = value;
				// Odd group numbers are private groups, e.g. 0x0009 gives true and 0x0008 gives
				// false.
				_isPrivate = (_tag % 2) == 1;
			}
		}

		private string _accessName;
		public string AccessName
		{
			get { return _accessName; }
			set { _accessName = value; }
		}

		private ushort _mask;
		public ushort Mask
		{
			get { return _mask; }
			set { _mask = value; }
		}

		private bool _saveGroupLength;
		public bool SaveGroupLength
		{
			get { return _saveGroupLength; }
			set { _saveGroupLength = value; }
		}

		/// <summary>
		/// Lookup uses the same hex key that the add methods store under, so it returns null when
		/// the element is absent.
		/// </summary>
		public DataElement DataElement(ushort dataElementID)
		{
			string strElementID = DICOM.IntToHex(dataElementID, 2);
			return (DataElement) DataElements[strElementID];
		}

		/// <summary>
		/// Linear search by access name; returns the first match in key order, or null.
		/// </summary>
		public DataElement DataElement(string dataElementID)
		{
			DataElement objDataElement = null;
			foreach (DataElement item in DataElements.Values)
			{
				if (item.AccessName == dataElementID)
				{
					objDataElement = item;
					break;
				}
			}
			return objDataElement;
		}

		#region Public Properties

		public SortedList DataElements { get; private set; }


		/// <summary>
		/// Setting this pushes the flag down to every element already stored; elements added later
		/// get it at construction.
		/// </summary>
		public bool Implicit
		{
			get { return _implicit; }
			set
			{
				_implicit = value;
				foreach (DataElement dataElement in DataElements.Values)
				{
					dataElement.Implicit = value;
				}
			}
		}

		/// <summary>
		/// Sum of the stored elements' encoded sizes; it leaves out the optional group-length
		/// element.
		/// </summary>
		public int TotalLength
		{
			get
			{
				int totalLength = 0;
				foreach (DataElement dataElement in DataElements.Values)
				{
					totalLength += dataElement.TotalLength;
				}
				return totalLength;
			}
		}

		#endregion

		#region Methods

		public DataElement AddDataElement(ushort elementID)
		{
			return AddDataElement(elementID, null);
		}

		/// <summary>
		/// Returns null when the key is already taken or Initialize fails, so an existing element
		/// is never replaced here.
		/// </summary>
		public DataElement AddDataElement(ushort elementID, object value)
		{
			DataElement objDataElement = null;
			string elementIDHex = DICOM.IntToHex(elementID, 2);
			if (DataElements[elementIDHex] == null)
			{
				bool result;
				DataElement objTempDataElement = new DataElement(_pixelDataGroupTag) {Implicit = _implicit};
				result = objTempDataElement.Initialize(_tag, elementID, value);
				if (result)
				{
					objTempDataElement.DataSource = DataSource;
					DataElements.Add(elementIDHex, objTempDataElement);
					objDataElement = objTempDataElement;
				}
			}
			return objDataElement;
		}

		/// <summary>
		/// Same as the shorter overload, but passes the caller's VR and length to Initialize.
		/// </summary>
		public DataElement AddDataElement(ushort elementID, object value, string valueRepresentation, int valueLength)
		{
			DataElement objDataElement = null;
			string elementIDHex = DICOM.IntToHex(elementID, 2);
			if (DataElements[elementIDHex] == null)
			{
				bool result;
				DataElement objTempDataElement = new DataElement(_pixelDataGroupTag) {Implicit = _implicit};
				result = objTempDataElement.Initialize(_tag, elementID, value, valueRepresentation, valueLength, true);
				if (result)
				{
					objTempDataElement.DataSource = DataSource;
					DataElements.Add(elementIDHex, objTempDataElement);
					objDataElement = objTempDataElement;
				}
			}
			return objDataElement;
		}

		/// <summary>
		/// Resolves the access name to an element number; the group number it yields is not used,
		/// and the element is created under this group's tag.
		/// </summary>
		public DataElement AddDataElement(string elementID, object value, string valueRepresentation, int valueLength)
		{
			DataElement objDataElement = null;
			ushort elementIDHex, intMask, intGroupTag, intMaskTag;
			bool result = DICOM.DataElementDefinitionFromAccessName(elementID, out intGroupTag, out intMask,
																	out elementIDHex, out intMaskTag);
			if (!result)
			{
				return objDataElement;
			}
			// If there is a mask for the data element an algorithm does search for a free data element tag.
			if (intMaskTag != 65535)
			{
				// FindFreeTag searches the masked range for an unused number among DataElements; 0
				// means none was found.
				elementIDHex = DICOM.FindFreeTag(ref elementIDHex, intMaskTag, DataElements);
				if (elementIDHex == 0) return objDataElement;
			}
			string strElementIDHex = DICOM.IntToHex(elementIDHex, 2);
			if (DataElements[strElementIDHex] == null)
			{
				bool blnResult;
				DataElement objTempDataElement = new DataElement(_pixelDataGroupTag) {Implicit = _implicit};
				blnResult = objTempDataElement.Initialize(_tag, elementIDHex, value, valueRepresentation, valueLength, true);
				if (blnResult)
				{
					objTempDataElement.DataSource = _dataSource;
					DataElements.Add(strElementIDHex, objTempDataElement);
					objDataElement = objTempDataElement;
				}
			}
			return objDataElement;
		}

		public void RemoveDataElement(ushort dataElementID)
		{
			string elementIDHex = DICOM.IntToHex(dataElementID, 2);
			DataElements.Remove(elementIDHex);
		}

		/// <summary>
		/// Finds the element by access name, then removes it by its hex key; when nothing matches,
		/// the removal is attempted with an empty key.
		/// </summary>
		public void RemoveDataElement(string dataElementID)
		{
			string elementIDHex = "";
			foreach (DataElement item in DataElements.Values)
			{
				if (item.AccessName == dataElementID)
				{
					elementIDHex = DICOM.IntToHex(item.Tag, 2);
					break;
				}
			}
			DataElements.Remove(elementIDHex);
		}

		/// <summary>
		/// Stops at the first failing element and returns false; whatever was already written stays
		/// in the stream.
		/// </summary>
		internal bool Save(BinaryWriter bw)
		{
			DataElement objDataElement;
			bool blnResult;
			if (SaveGroupLength)
			{
				// The group-length element is never stored in DataElements; it is built fresh on
				// each save so its value matches the current TotalLength.
				DataElement objTempDataElement = new DataElement(_pixelDataGroupTag) {Implicit = _implicit};
				objDataElement = objTempDataElement;
				blnResult = objDataElement.Initialize(_tag, 0, TotalLength);
				if (!blnResult) return false;
				blnResult = objDataElement.Save(bw);
				if (!blnResult) return false;
			}
			foreach (DataElement newDataElement in DataElements.Values)
			{
				blnResult = newDataElement.Save(bw);
				if (!blnResult) return false;
			}
			return true;
		}

		/// <summary>
		/// Same order and failure rule as Save, appending to the caller's array and advancing the
		/// used-byte count.
		/// </summary>
		internal bool SaveToArray(ref byte[] rarrbytArray, ref int rlngUsedBytes)
		{
			DataElement objDataElement;
			bool blnResult;
			if (SaveGroupLength)
			{
				DataElement objTempDataElement = new DataElement(_pixelDataGroupTag) { Implicit = _implicit };
				objDataElement = objTempDataElement;
				blnResult = objDataElement.Initialize(_tag, 0, TotalLength);
				if (!blnResult) return false;
				blnResult = objDataElement.SaveToArray(ref rarrbytArray, ref rlngUsedBytes);
				if (!blnResult) return false;
			}
			foreach (DataElement newDataElement in DataElements.Values)
			{
				blnResult = newDataElement.SaveToArray(ref rarrbytArray, ref rlngUsedBytes);
				if (!blnResult) return false;
			}
			return true;
		}

		/// <summary>
		/// Writes no group-length element, even when SaveGroupLength is set.
		/// </summary>
		internal bool SaveToXML(ref XmlDocument rxmlDICOM, XmlNode rxmlParent)
		{
			bool blnResult;
			foreach (DataElement dataElement in DataElements.Values)
			{
				blnResult = dataElement.SaveToXML(ref rxmlDICOM, rxmlParent);
				if (!blnResult) return false;
			}
			return true;
		}
		#endregion
	}
}
