/*
 * Keeps one region of interest in memory as a parameter table, drawn regions, a selection, an
 * extended selection and 3D view settings, and moves it to and from XML under a single ROI root.
 * Load resets the parameters, parses the string and fills each part from its own child section.
 * GetXml writes the same layout back and leaves out parts that are empty. The host must subscribe
 * PixelSizeNeeded and NerveEnabled before calling Load, because Load asks both of them while it
 * reads regions.
 */
using System.Collections;
using System.Xml;
using Quavinia._3DCT.Viewing.Entity.Regions;
using Quavinia.Common.Diagnostics;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.XML;
using System;
using System.Drawing;

namespace Quavinia._3DCT.Viewing.Entity.RegionOfInterest
{
	public class ROI
	{
		private string _name = "";
		/// <summary>
		/// Keys are RoiParams values and values are RoiParam objects, so each parameter name
		/// appears at most once.
		/// </summary>
		private Hashtable _parameters = new Hashtable();
		private Regions.Regions _regions = new Regions.Regions();
		private Selection _selection = new Selection();
		private Roi3DParams _params3D = new Roi3DParams();
		private ExtendedSelection _extendedSelection = new ExtendedSelection();

		public event ROIFeatureEnabledDelegate NerveEnabled;

		public event ROIPixelSizeDelegate PixelSizeNeeded;

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public Regions.Regions Regions
		{
			get { return _regions; }
		}

		public Selection Selection
		{
			get { return _selection; }
		}

		public Roi3DParams Params3D
		{
			get { return _params3D; }
		}

		public ExtendedSelection ExtendedSelection
		{
			get { return _extendedSelection; }
		}

		/// <summary>
		///     Load a Region Of Interest description from an XML string
		/// </summary>
		/// <param name="xmlString"></param>
		public void Load(string xmlString)
		{
			// Remove existing ROI
			Clear();
			// Create an istance of an XML parser
			var xmlDocument = new XmlDocument();
			// With no resolver, parsing never fetches external DTDs or entities.
			xmlDocument.XmlResolver = null;
			try
			{
				// Is the xml string valid?
				if (xmlString != "")
				{
					// parse the xml string
					xmlDocument.LoadXml(xmlString);
					// Parameters
					var xmlParametersNode = Quavinia.Common.XML.XML.SafeElementNode(xmlDocument, "//ROI//Parameters");
					if (xmlParametersNode != null)
					{
						XmlNodeList xmlParameterNodeList = xmlParametersNode.ChildNodes;
						foreach (XmlNode xmlParameterNode in xmlParameterNodeList)
						{
							string pName = xmlParameterNode.Name;
							string pValue = xmlParameterNode.InnerText;
							var iName = RoiParam.NameFromString(pName);
							// Elements whose names RoiParam.NameFromString maps to None are
							// skipped.
							if (iName != RoiParams.None)
							{
								var parameter = new RoiParam(iName, pValue);
								// Hashtable.Add throws on a repeated key. Two elements with the
								// same parameter name therefore reach the catch, which logs the
								// error and empties the whole table.
								_parameters.Add(iName, parameter);
							}
						}
					}
					// Regions
					_regions.Clear();
					XmlNode xmlRegions = Quavinia.Common.XML.XML.SafeElementNode(xmlDocument, "//ROI//Regions");
					if (xmlRegions != null)
					{
						// If read pixel size form DICOM image
						SizeF pixelSize = new SizeF(0.4f, 0.4f); // default pixel size
						// If no handler is attached, every region gets 0.4 by 0.4. Otherwise the
						// handler's out value replaces the default.
						if (PixelSizeNeeded != null)
							PixelSizeNeeded(out pixelSize);
						// By default there is already a regions
						// remove the default regions
						_regions.AddDefaultRegion = false;
						XmlNodeList xmlRegion = xmlRegions.ChildNodes;
						foreach (XmlNode xmlRegionNode in xmlRegion)
						{
							// A region element without a Type attribute makes this line throw.
							// Load then stops, and regions already added stay in the list.
							var regionTypeName = xmlRegionNode.Attributes["Type"].Value;
							var region = Quavinia._3DCT.Viewing.Entity.Regions.Regions.CreateRegionByName(regionTypeName) ;
							region.PixelSize = pixelSize;
							region.LoadFromXml(xmlRegionNode);

							bool enable = true;
							// Nerve regions are kept only when the handler reports true. With no
							// handler, enable stays true and nerves load like any other region.
							if (region is Nerve)
								if (NerveEnabled != null)
									NerveEnabled(out enable);
							if (enable)
							{
								region.RegState = RegionState.Completed;
								_regions.Add(region);
							}
						}
					}
					// Selections
					_selection.Clear();
					XmlNode xmlSelections = Quavinia.Common.XML.XML.SafeElementNode(xmlDocument, "//ROI//Selections");
					if (xmlSelections != null)
					{
						_selection.LoadFromXml(xmlSelections);
					}
					// Extended selections
					_extendedSelection.Clear();
					XmlNode xmlExtendedSelections = Quavinia.Common.XML.XML.SafeElementNode(xmlDocument, "//ROI//ExtendedSelection");
					if (xmlExtendedSelections != null)
					{
						_extendedSelection.LoadFromXml(xmlExtendedSelections);
					}
					// View3D
					XmlNode xmlView3D = Quavinia.Common.XML.XML.SafeElementNode(xmlDocument, "//ROI//View3D");
					if (xmlView3D != null)
					{
						_params3D.LoadFromXml(xmlView3D);
					}
				}
				else
				 {
					// An empty string gives no parameters and no loaded regions, and asks Regions
					// for its default region instead. Selection, extended selection and 3D
					// settings are left as they were.
					_regions.Clear();
					_regions.AddDefaultRegion = true;
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				// Clear resets only the parameter table, so anything loaded before the failure
				// stays in place.
				Clear();
			}
		}

		public void Clear()
		{
			_parameters = new Hashtable();
		}

		public void AddParam(RoiParams paramName, object value)
		{
			RoiParam param;
			if (!_parameters.Contains(paramName))
			{
				param = new RoiParam(paramName, value);
				_parameters[param.ParamName] = param;
			}
			else
			{
				// An existing entry is updated in place, so other holders of that RoiParam see the
				// new value.
				param = (RoiParam)_parameters[paramName];
				param.Value = value;
			}
		}

		public string GetXml()
		{
			string xml = "";
			XmlDocument xmlDoc = new XmlDocument();
			XmlNode elementRoi = xmlDoc.CreateElement("ROI");
			xmlDoc.AppendChild(elementRoi);
			XmlNode elementParameters = xmlDoc.CreateElement("Parameters");
			elementRoi.AppendChild(elementParameters);
			foreach (DictionaryEntry entry in _parameters)
			{
				var key = (RoiParams)entry.Key;
				var p = (RoiParam)entry.Value;
				// The enum name becomes the element name, which Load maps back through
				// RoiParam.NameFromString.
				XmlNode elementParameter = xmlDoc.CreateElement(key.ToString());
				XmlNode textNode = xmlDoc.CreateTextNode(p.StringValue);
				elementParameters.AppendChild(elementParameter);
				elementParameter.AppendChild(textNode);
			}
			// Node with regions
			if (_regions.List.Count > 0)
			{
				// Regions
				XmlNode elementRegions = xmlDoc.CreateElement("Regions");
				elementRoi.AppendChild(elementRegions);
				XmlNode previousElement = null;
				foreach (Quavinia.Common.Logic.Entity.Drawing.Region region in _regions.List)
				{
					XmlNode elementRegion = xmlDoc.CreateElement("Region");
					region.WriteToXml(xmlDoc, elementRegion);
					// Each region is inserted right after the one before it, so the XML keeps the
					// list order that Load reads back.
					if (previousElement == null)
					{
						elementRegions.AppendChild(elementRegion);
					}
					else
					{
						// After previous node
						elementRegions.InsertAfter(elementRegion, previousElement);
					}
					previousElement = elementRegion;
				}
			}
			// Selections
			if (_selection.Count > 0)
			{
				XmlNode elementSelection = xmlDoc.CreateElement("Selections");
				elementRoi.AppendChild(elementSelection);
				_selection.WriteToXml(xmlDoc, elementSelection);
			}

			if (_extendedSelection.Count() > 0)
			{
				XmlNode xmlExtendedSelection = xmlDoc.CreateElement("ExtendedSelection");
				elementRoi.AppendChild(xmlExtendedSelection);
				_extendedSelection.WriteToXml(xmlDoc, xmlExtendedSelection);
			}
			// View3D
			if (_params3D.Initialized)
			{

				XmlNode elementView3D = xmlDoc.CreateElement("View3D");
				elementRoi.AppendChild(elementView3D);
				_params3D.WriteToXml(xmlDoc, elementView3D);
			}

			// InnerXml has no XML declaration, so the result can go straight back into Load.
			xml = xmlDoc.InnerXml;

			return xml;
		}

		private object GetObjectValue(RoiParams name)
		{
			if (_parameters.Contains(name))
			{
				return ((RoiParam)_parameters[name]).Value;
			}
			
			return null;
			
		}

		public object GetValue(RoiParams name, object defaultValue)
		{
			object value = GetObjectValue(name);
			// A stored null value also falls back to defaultValue.
			if (value == null)
			{
				return defaultValue;
			}
			
			return value;
			
		}

		public bool IsMissing(RoiParams name)
		{
			// This checks only whether the key exists, so a parameter stored with a null value
			// still counts as present here, even though GetValue returns the default for it.
			return (!_parameters.Contains(name));
		}

	}
}
