/*
 * Models one DICOM sequence item, which holds either a raw byte payload (Value) or a set of
 * groups, each in turn holding data elements. LoadFromArray reads an item header at a given offset
 * and finds where the item ends, using either the explicit length or a scan for the matching
 * delimiter. It then either copies the bytes into Value or parses them element by element through
 * SetDataElement and DataElement.LoadFromArray, creating groups on demand. Save, SaveToArray and
 * SaveToXML write the same content back, and TotalLength and Length compute the header fields from
 * the current groups.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using DICOMLib;

namespace DICOMLib
{
	[ProgId("DICOMItem_NET.DICOMItem")]
	public class Item
	{
		/// <summary>
		/// Tag (FFFE,E000) read as a little-endian 32-bit value; ItemEndTag is (FFFE,E00D) read the
		/// same way.
		/// </summary>
		private const int ItemStartTag = unchecked((int)0xE000FFFE);
		private const int ItemEndTag = unchecked((int)0xE00DFFFE);
		private const ushort MetaInfoGroupTag = 2;

		/// <summary>
		/// Groups keyed by group number as hex text, so iteration follows key order.
		/// </summary>
		private readonly SortedList _groups = new SortedList();
		private readonly ushort _pixelDataGroupTag = 0x7FE0;

		public Item(ushort pixelDataGroupTag)
		{
			_pixelDataGroupTag = pixelDataGroupTag;
		}

		private bool _undefinedLength;
		public bool UndefinedLength
		{
			get
			{
				bool undefinedLength = _undefinedLength;
				return undefinedLength;
			}
			set
			{
				_undefinedLength = value;
			}
		}

		/// <summary>
		/// 8 header bytes, plus 8 more for the delimiter when the length is undefined, plus the
		/// payload. For example, groups of 40 and 20 bytes, with only the first saving its length,
		/// give 8+40+12+20 = 80.
		/// </summary>
		public int TotalLength
		{
			get
			{
				int totalLength = 8 + (_undefinedLength ? 8 : 0);
				// A one-dimensional Value means raw content, and the groups are then ignored.
				if (Util.SafeArrayRank(Value) == 1)
				{
					totalLength += Value.Length;
				}
				else
				{
					foreach (Group group in _groups.Values)
					{
						// 12 is the size of the group-length element that Group.Save writes in
						// front of the group's elements.
						totalLength += group.TotalLength + (group.SaveGroupLength ? 12 : 0);
					}
				}
				int functionReturnValue = totalLength;
				return functionReturnValue;
			}
		}

		/// <summary>
		/// Value written in the item header: -1 for undefined length, otherwise TotalLength minus
		/// the 8-byte header (80 gives 72).
		/// </summary>
		public int Length
		{
			get
			{
				int length;
				if (_undefinedLength)
				{
					length = -1;
				}
				else
				{
					length = TotalLength - 8;
				}
				return length;
			}
		}

		private bool _implicit;
		public bool Implicit
		{
			get
			{
				bool implicitRet = _implicit;
				return implicitRet;
			}
			set
			{
				_implicit = value;
				foreach (Group group in _groups.Values)
					group.Implicit = value;
			}
		}

		private byte[] _value;
		public byte[] Value
		{
			get { return _value; }
			private set { _value = value; }
		}

		#region Methods

		public Group Group(ushort vintGroupID)
		{
			string strGroupKey = DICOM.IntToHex(vintGroupID, 2);
			return (Group)_groups[strGroupKey];
		}

		private IDICOMDataSource _dataSource;
		internal IDICOMDataSource DataSource
		{
			get { return _dataSource; }
			set { _dataSource = value; }
		}

		internal bool Save(BinaryWriter bw)
		{
			if (bw == null) return false;

			// Length already yields -1 for undefined length, so the conditional below writes the
			// same value either way.
			int itemLength = Length;

			bw.Write(ItemStartTag);
			bw.Write(_undefinedLength ? -1 : itemLength);

			if (Util.SafeArrayRank(Value) == 1)
			{
				bw.Write(Value);
			}
			else
			{
				foreach (Group group in _groups.Values)
				{
					bool success = group.Save(bw);
					if (!success) return false;
				}
			}
			// An undefined-length item must end with the delimiter tag followed by a zero length.
			if (_undefinedLength)
			{
				bw.Write(ItemEndTag);
				bw.Write(0);
			}
			return true;
		}

		internal bool SaveToArray(ref byte[] rabytArray, ref int rlngUsedBytes)
		{
			int itemLength = Length;

			DICOM.ExpandArray(ref rabytArray, ref rlngUsedBytes, ItemStartTag);
			DICOM.ExpandArray(ref rabytArray, ref rlngUsedBytes, _undefinedLength ? -1 : itemLength);

			if (Util.SafeArrayRank(Value) == 1)
			{
				DICOM.ExpandArray(ref rabytArray, ref rlngUsedBytes, Value);
			}
			else
			{
				foreach (Group group in _groups.Values)
				{
					bool success = group.SaveToArray(ref rabytArray, ref rlngUsedBytes);
					if (!success) return false;
				}
			}
			if (_undefinedLength)
			{
				DICOM.ExpandArray(ref rabytArray, ref rlngUsedBytes, ItemEndTag);
				DICOM.ExpandArray(ref rabytArray, ref rlngUsedBytes, 0);
			}
			return true;
		}

		/// <summary>
		/// A raw-content item gets only an empty Value attribute; the results of the groups' XML
		/// writes are ignored.
		/// </summary>
		internal bool SaveToXML(ref XmlDocument rxmlDICOM, XmlNode rxmlParent)
		{
			if (rxmlDICOM == null) return false;
			if (rxmlParent == null) return false;

			XmlNode xmlItem = rxmlParent.AppendChild(rxmlDICOM.CreateElement("Item"));
			if (xmlItem == null) return false;

			if (Util.SafeArrayRank(Value) == 1)
			{
				XML.SetAttribute((XmlElement)xmlItem, "Value", "");
			}
			else
			{
				foreach (Group group in _groups.Values)
				{
					group.SaveToXML(ref rxmlDICOM, xmlItem);
				}
			}
			return true;
		}

		public bool SetDataElement(ushort vintGroupTag, ushort vintTag)
		{
			return SetDataElement(vintGroupTag, vintTag, null, "", 0);
		}

		public bool SetDataElement(ushort vintGroupTag, ushort vintTag, object vvarValue)
		{
			return SetDataElement(vintGroupTag, vintTag, vvarValue, "", 0);
		}

		/// <summary>
		/// Acts as replace: creates the group if missing (without group length), removes any
		/// existing element with that number, then adds a new one.
		/// </summary>
		public bool SetDataElement(ushort vintGroupTag, ushort vintTag, object vvarValue, string vstrValueRepresentation, int vlngValueLength)
		{
			Group objGroup = Group(vintGroupTag);
			if (objGroup == null)
			{
				objGroup = AddGroup(vintGroupTag, false);
				if (objGroup == null) return false;
			}
			DataElement objDataElement = objGroup.DataElement(vintTag);
			if (objDataElement != null)
				objGroup.RemoveDataElement(vintTag);
			objDataElement = objGroup.AddDataElement(vintTag, vvarValue, vstrValueRepresentation, vlngValueLength);
			return (objDataElement != null);
		}

		/// <summary>
		/// rlngBytesRecognized must point at the item tag; on success it points just past the item
		/// (and its delimiter, if any).
		/// </summary>
		public bool LoadFromArray(ref byte[] rabytArray, ref int rlngBytesRecognized,
									ref object rvarValue, bool vblnImage)
		{
			bool blnResult = false;
			int lngEndByte;
			bool blnFoundItemDelimitation = false;
			DataElement objDataElement;
			bool blnImplicit = false;
			bool blnImplicitInitialized = false;
			rvarValue = null;

			if (Util.SafeArrayRank(rabytArray) != 1) return false;

			int lngArraySize = rabytArray.Length;
			if (lngArraySize < rlngBytesRecognized) return false;
			if (lngArraySize == rlngBytesRecognized) return false;
			// At least the 8-byte tag-and-length header must remain.
			if (lngArraySize - rlngBytesRecognized < 8) return false;

			int lngLength = System.BitConverter.ToInt32(rabytArray, rlngBytesRecognized + 4);
			bool blnUndefinedLength = lngLength == -1;

			int lngStartByte = rlngBytesRecognized + 8;
			int lngStartData = rlngBytesRecognized + 8;

			if (blnUndefinedLength)
			{
				// Scans byte by byte for an end tag with zero length, counting nested
				// undefined-length item starts so that an inner delimiter doesn't end this item.
				int lngCounter = lngStartByte;
				int lngSequencesFound = 1;
				while (!blnFoundItemDelimitation && lngCounter + 7 < lngArraySize)
				{
					int lngGroupAndTag = System.BitConverter.ToInt32(rabytArray, lngCounter);
					int lngLengthOrData = System.BitConverter.ToInt32(rabytArray, lngCounter + 4);
					if (lngGroupAndTag == ItemEndTag && lngLengthOrData == 0)
					{
						lngSequencesFound--;
						blnFoundItemDelimitation = (lngSequencesFound <= 0);
					}
					else if (lngGroupAndTag == ItemStartTag && lngLengthOrData == -1)
					{
						lngSequencesFound++;
					}
					lngCounter++;
				}
				if (blnFoundItemDelimitation)
				{
					// The counter has already moved one past the delimiter position. For example,
					// data starting at 108 with the delimiter at 150 gives counter 151, end byte
					// 149, and recognized 158, just past the 8-byte delimiter.
					lngEndByte = lngCounter - 2;
					rlngBytesRecognized = lngEndByte + 8 + 1;
				}
				else
				{
					return false;
				}
			}
			else
			{
				// With a defined length, data starting at 108 and length 20 give end byte 127 and
				// recognized 128.
				if (lngLength < 0 || lngLength > lngArraySize - lngStartByte) return false;
				lngEndByte = lngStartByte + lngLength - 1;
				rlngBytesRecognized = lngEndByte + 1;
			}

			// With a defined length of zero, blnResult stays false and the method returns false,
			// although rlngBytesRecognized has already been advanced.
			if (lngLength != 0)
			{
				if (!vblnImage)
				{
					blnResult = true;
					while ((lngStartData <= lngEndByte) && blnResult)
					{
						ushort intGroupTag = System.BitConverter.ToUInt16(rabytArray, lngStartData);
						ushort intTag = System.BitConverter.ToUInt16(rabytArray, lngStartData + 2);
						// Element 0 is a group length and is handled below; every other element
						// replaces any existing one and then reads itself, advancing lngStartData.
						if (intTag != 0)
						{
							blnResult = SetDataElement(intGroupTag, intTag, null, "", 0);
							if (!blnResult) return false;
							objDataElement = GetDataElement(intGroupTag, intTag);
							if (objDataElement == null) return false;
							blnResult = objDataElement.LoadFromArray(ref rabytArray, ref lngStartData);
							if (!blnResult) return false;
							// Group 2 elements must be explicit, and all other elements must agree
							// with the first non-group-2 element on implicit versus explicit
							// encoding.
							if (objDataElement.GroupTag == MetaInfoGroupTag && objDataElement.Implicit) return false;
							if (objDataElement.GroupTag != MetaInfoGroupTag)
							{
								if (blnImplicitInitialized)
								{
									if (objDataElement.Implicit != blnImplicit) return false;
								}
								else
								{
									blnImplicit = objDataElement.Implicit;
									blnImplicitInitialized = true;
								}
							}
						}
						else
						{
							// The group-length value is read only to advance past it; the group is
							// created with SaveGroupLength set, unless it already exists, in which
							// case AddGroup changes nothing.
							objDataElement = new DataElement(_pixelDataGroupTag);
							blnResult = objDataElement.LoadFromArray(ref rabytArray, ref lngStartData);
							if (!blnResult) return false;
							AddGroup(objDataElement.GroupTag, true);
						}
					}
				}
				else
				{
					// Image items keep the whole data span as raw bytes, which switches the item
					// into raw-content mode.
					Value = new byte[lngEndByte - lngStartByte + 1];
					Buffer.BlockCopy(rabytArray, lngStartByte, Value, 0, lngEndByte - lngStartByte + 1);
					blnResult = true;
				}
			}
			if (!blnResult) return false;
			// Updated only on success, so a failed load leaves the previous flag.
			_undefinedLength = blnUndefinedLength;
			return true;
		}

		public DataElement GetDataElement(ushort groupID, ushort elementID)
		{
			Group objGroup = Group(groupID);
			return objGroup == null ? null : objGroup.DataElement(elementID);
		}

		public DataElement GetDataElementByAccessName(string vstrAccessName)
		{
			DataElement objDataElement = null;
			if (vstrAccessName.Trim() == "") return objDataElement;
			ushort intTag, intGroupTag, intMask, intMaskTag;
			bool blnSuccess = DICOM.DataElementDefinitionFromAccessName(vstrAccessName, out intGroupTag, out intMask,
																		out intTag, out intMaskTag);
			if (!blnSuccess) return objDataElement;
			Group objGroup = Group(intGroupTag);
			return objGroup == null ? null : objGroup.DataElement(intTag);
		}

		/// <summary>
		/// Searches every group by access name and returns the first match's value in group key
		/// order, or null.
		/// </summary>
		public object GetDataElementValueByAccessName(string vvarAccessName)
		{
			DataElement objDataElement = null;
			if (vvarAccessName.Trim() == "") return null;
			foreach (Group objGroup in _groups.Values)
			{
				objDataElement = objGroup.DataElement(vvarAccessName);
				if (objDataElement != null)
				{
					break;
				}
			}
			return objDataElement != null ? objDataElement.Value : null;
		}

		/// <summary>
		/// Returns null when the group definition is unknown or the group already exists. Group 2
		/// is always explicit, and other groups take this item's Implicit flag.
		/// </summary>
		public Group AddGroup(ushort groupID, bool saveGroupLength)
		{
			Group objNewGroup = null;
			string strAccessName;
			ushort intMask;
			bool blnResult = DICOM.GetGroupDefinition(groupID, out strAccessName, out intMask);
			if (!blnResult) return objNewGroup;
			string strGroupID = DICOM.IntToHex(groupID, 2);
			if (_groups[strGroupID] == null)
			{
				Group objTempItem = new Group(_pixelDataGroupTag)
										{
											Tag = groupID,
											SaveGroupLength = saveGroupLength,
											Implicit = (groupID != MetaInfoGroupTag) && _implicit,
											AccessName = strAccessName,
											Mask = intMask,
											DataSource = DataSource
										};
				_groups.Add(strGroupID, objTempItem);
				objNewGroup = objTempItem;
			}
			return objNewGroup;
		}

		/// <summary>
		/// Group 0 applies the state to every current group; any other number must already exist,
		/// or the method returns false.
		/// </summary>
		public bool SaveGroupLength(bool state, ushort vintGroupID)
		{
			Group objGroup;
			if (vintGroupID == 0)
			{
				foreach (Group itemGroup in _groups.Values)
				{
					objGroup = itemGroup;
					objGroup.SaveGroupLength = state;
				}
			}
			else
			{
				objGroup = Group(vintGroupID);
				if (objGroup != null)
				{
					objGroup.SaveGroupLength = state;
				}
				else
				{
					return false;
				}
			}
			return true;
		}
		#endregion
	}
}
