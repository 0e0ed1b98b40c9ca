/*
 * Static helpers that translate view types: from lower-cased names, to slice types, to localized
 * display names, and into the panoramic and cross-section groups. Each mapping is a switch, so any
 * view type or name it does not list falls to a default instead of failing.
 */
using System;
using DICOMLib;
using Quavinia.Common.Resources;
using Quavinia.Common.Diagnostics;

namespace Quavinia.Common.Logic.Entity.Viewing
{
	public class Views
	{

        /// <summary>
        /// Case-insensitive. Unknown names fall back to Axial, as do names of view types that have
        /// no case here, such as mpr or oblique. A null name throws on ToLower.
        /// </summary>
        public static ViewType ViewFromString(string name)
		{
			name = name.ToLower();

			switch (name)
			{
				case "coronal":
					return ViewType.Coronal;
				case "axial":
					return ViewType.Axial;
				case "sagittal":
					return ViewType.Sagittal;
				case "frame":
					return ViewType.Frame;
				case "panoramic":
					return ViewType.Panoramic;
				case "tmjleft":
					return ViewType.TMJLeft;
				case "tmjright":
					return ViewType.TMJRight;
				case "crosssection":
					return ViewType.CrossSection;
				case "crosssectiontmjleft":
					return ViewType.CrossSectionTMJLeft;
				case "crosssectiontmjright":
					return ViewType.CrossSectionTMJRight;
				default:
					return ViewType.Axial;
			}
		}

		/// <summary>
		/// Both Frame and RawFrame map to the Frame slice; every other view, for example Panoramic
		/// or CrossSection, maps to Axial.
		/// </summary>
		public static SliceType ViewToSliceType(ViewType vt)
		{
			switch(vt)
			{
				case ViewType.Axial:
					return SliceType.Axial; 
				case ViewType.Coronal:
					return SliceType.Coronal;
				case ViewType.Sagittal:
					return SliceType.Sagittal;
				case ViewType.Frame:
					return SliceType.Frame;
				case ViewType.RawFrame:
					return SliceType.Frame;
				default:
					return SliceType.Axial;
			}
		}
        #region Static
        /// <summary>
        /// Looks up the localized text for each listed view through LanguageManager. View types
        /// with no case, such as the cross-section ones, return an empty string.
        /// </summary>
        public static string FullViewName(ViewType vt)
        {
            string err = "";
			switch(vt)
			{
				case ViewType.MPR:
					err = LanguageManager.GetString("MPRView");
					break;
				case ViewType.Coronal:
					err = LanguageManager.GetString("CoronalView");
					break;
				case ViewType.Axial:
					err = LanguageManager.GetString("AxialView");
					break;
				case ViewType.Frame:
					err = LanguageManager.GetString("FrameView");
					break;
				case ViewType.Panoramic:
					err = LanguageManager.GetString("PanoramicView");
					break;
				case ViewType.Oblique:
					err = LanguageManager.GetString("ObliqueView");
					break;
				case ViewType.RawFrame:
					err = LanguageManager.GetString("RawFrameView");
					break;
				case ViewType.Sagittal:
					err = LanguageManager.GetString("SagittalView");
					break;
				case ViewType.Selected:
					err = LanguageManager.GetString("SelectedView");
					break;
				case ViewType.TMJ:
					err = LanguageManager.GetString("TMJView");
					break;
				case ViewType.TMJLeft:
					err = LanguageManager.GetString("TMJViewLeft");
					break;
				case ViewType.TMJRight:
					err = LanguageManager.GetString("TMJViewRight");
					break;
				case ViewType._3D:
					err = LanguageManager.GetString("3DView");
					break;
			}
			return err;
        }

        /// <summary>
        /// TMJ and its left and right variants count as panoramic here, along with Panoramic
        /// itself.
        /// </summary>
        public static bool IsPanoramicViewType(ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.Panoramic:
                case ViewType.TMJLeft:
                case ViewType.TMJRight:
                case ViewType.TMJ:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// True only for the three cross-section types. None of these is in the panoramic group, so
        /// no view type satisfies both checks.
        /// </summary>
        public static bool IsCrossSectionViewType(ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.CrossSection:
                case ViewType.CrossSectionTMJLeft:
                case ViewType.CrossSectionTMJRight:
                    return true;

                default:
                    return false;
            }
        }
        #endregion
    }
}
