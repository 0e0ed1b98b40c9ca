/*
 * Describes a named window/level preset and provides static helpers for display contrast. The
 * static helpers share no state with instances. The range getters allow CT levels from -1000 to
 * 5000 and windows from 1 to 6000, and allow other study types 1 to 65535 for both. GetWindowLevel
 * and GetOffsetScaling convert between window/level and the offset/scaling of a palette of
 * numColors entries, and each undoes the other apart from integer truncation and clamping.
 * GetNextValue turns a mouse drag into a new window and level.
 */
using System;

using System.Drawing;
using Quavinia._3DCT.Viewing;

namespace Quavinia._3DCT.Viewing.Entity.Drawing
{
    public class WinLev
    {
        public static string WinLevDefault = "Default";
        public static string WinLevCurrent = "(Current)";

        private string _name = "";
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Default wins over current when both flags are set; otherwise Name is returned, so two
        /// presets with the same Name share an ID.
        /// </summary>
        public string ID
        {
           get 
           {
               string id = Name;
               if (IsDefault)
                   id = WinLevDefault;
               else if (IsCurrent)
                   id = WinLevCurrent;
               return id;           
           }
        }

        private int _window = 0;
        public int Window
        {
            get { return _window; }
            set { _window = value; }
        }

        private int _level = 0;
        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }

        private bool _isDefault = false;
        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; }
        }

        private bool _isCurrent = false;
        public bool IsCurrent
        {
            get { return _isCurrent; }
            set { _isCurrent = value; }
        }

        public override string ToString()
        {
            return _name;
        }

        public static int GetMinWindow(DICOMLib.StudyType studyType)
        {
            return 1;
        }
        public static int GetMinLevel(DICOMLib.StudyType studyType)
        {
            int level = 1;
            switch (studyType)
            {
                case DICOMLib.StudyType.Reconstructed:
                    level = -1000;
                    break;
                default:
                    level = 1;
                    break;
            }

            return level;
        }

        public static int GetMaxWindow(DICOMLib.StudyType studyType)
        {
            int window;
            switch (studyType)
            {
                case DICOMLib.StudyType.Reconstructed:
                    window = 6000;
                    break;
                default:
                    window = 65535;
                    break;
            }

            return window;
        }

        public static int GetMaxLevel(DICOMLib.StudyType studyType)
        {
            int level;
            switch (studyType)
            {
                case DICOMLib.StudyType.Reconstructed:
                    level = 5000;
                    break;
                default:
                    level = 65535;
                    break;
            }

            return level;
        }

        public static void GetWindowLevel(double offset, double scaling, int numColors, out int window, out int level)
        {
            // A zero scaling is treated as 1, so it does not collapse the window to zero.
            if (scaling == 0)
                scaling = 1;

            // Example: numColors 256, scaling 2 and offset 28 give window 512 and level (128 - 28)
            // * 2 = 200.
            window = (int)(numColors * scaling);
            level = (int)(((numColors / 2.0) - offset) * scaling);            
        }

        public static void GetOffsetScaling(int window, int level, long numColors, out double offset, out double scaling)
        {
            if (window < 1)
                window = 1; //to not devide with zero

            // Reverses GetWindowLevel: window 512, level 200 and numColors 256 give scaling 2 and
            // offset 256 * (0.5 - 200/512) = 28.
            scaling = (double)window / (double)numColors;
            offset = numColors * (0.5 - (double)level / (double)window);
            offset = Math.Max(-32767, offset); //handles cases for negative levels for non CT data
        }

        public static void GetNextValue(int windowStart, int levelStart, out int windowEnd, out int levelEnd, Point startPos, Point endPos, bool projection)
        {
            // The drag change is divided by this value, so non-projection views change half as
            // fast as projection views for the same drag.
            int sensitivity;
            if (projection)
                sensitivity = 10;
            else
                sensitivity = 20;
            
            // The change grows with the square of the horizontal drag in integer arithmetic, and
            // dragging right widens the window. For example, moving 40 pixels right with
            // sensitivity 20 adds 40 * 40 / 20 = 80.
            windowEnd = Math.Max(1, windowStart - (startPos.X - endPos.X) * Math.Abs(endPos.X - startPos.X) / sensitivity);
            // Dragging up, to a smaller Y, raises the level. For example, 10 pixels up with
            // sensitivity 20 adds 10 * 10 / 20 = 5.
            levelEnd = levelStart + (startPos.Y - endPos.Y) * Math.Abs(endPos.Y - startPos.Y) / sensitivity;

            int minLevel, maxLevel;
            // Projection views use the range 0 to 65535, and other views use the CT level range
            // -1000 to 5000.
            if (projection)
            {
                minLevel = 0;
                maxLevel = 65535;
            }
            else
            {
                minLevel = -1000;
                maxLevel = 5000;
            }

            if (levelEnd < minLevel || levelEnd > minLevel || windowEnd > maxLevel-minLevel || windowEnd <= 0)
            {
                if (levelEnd < minLevel)
                    levelEnd = minLevel;
                else if (levelEnd > maxLevel)
                    levelEnd = maxLevel;

                // The window is capped at the span of the chosen level range: 6000 for
                // non-projection views and 65535 for projection views.
                if (windowEnd > maxLevel-minLevel) //do not allow this
                {
                    windowEnd = maxLevel-minLevel;  //to prevent glitches on color for other values than CT
                }
                else if (windowEnd < 1)
                {
                    windowEnd = 1;
                }
            }

        }

    }
}
