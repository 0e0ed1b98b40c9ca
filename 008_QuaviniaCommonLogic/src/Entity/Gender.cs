/*
 * Maps a gender enum value to a display label and to a one-letter code, and maps the code back.
 * Text exposes the label for the wrapped value. GenderList is built on first read, and that same
 * three-item list is then returned to every caller.
 */
using System.Collections.Generic;


namespace Quavinia.Common.Logic.Entity
{
    public class Gender
    {

        #region Private Variables
        private GenderType gender;
        private static List<Gender> _genderList = null;
        #endregion

        #region Constructors

        public Gender(GenderType genderType)
        {
            GenderType = genderType;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The same codes are used for writing and for parsing, so GetGenderType reverses
        /// GetGenderString for all three values.
        /// </summary>
        private struct GenderString
        {
            public const string Male = "M";
            public const string Female = "F";
            public const string Unspecified = "";
        }

        #endregion

        #region Static Methods

        public static List<Gender> GenderList
        {
            get
            {
                if (_genderList == null)
                {
                    // Unspecified is placed first, so it is the list's first entry.
                    _genderList = new List<Gender>() { 
                        new Gender(GenderType.Unspecified),
                        new Gender(GenderType.Male),
                        new Gender(GenderType.Female)
                    };

                }
                return _genderList;
            }
        }


        /// <summary>
        /// Unspecified, or any value without a case, gives an empty string.
        /// </summary>
        public static string GetGenderDisplay(GenderType genderType)
        {
            string result = string.Empty;

            switch (genderType)
            {
                case GenderType.Male:
                    result = "Male";
                    break;
                case GenderType.Female:
                    result = "Female";
                    break;
            }

            return result;
        }

        public static string GetGenderString(GenderType genderType)
        {
            string result = string.Empty;

            switch (genderType)
            {
                case GenderType.Male:
                    result = GenderString.Male;
                    break;
                case GenderType.Female:
                    result = GenderString.Female;
                    break;
            }


            return result;
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "M" gives Male, but "m", null or any other text
        /// gives Unspecified.
        /// </summary>
        public static GenderType GetGenderType(string sex)
        {
            GenderType result = GenderType.Unspecified;

            switch (sex)
            {
                case GenderString.Male:
                    result = GenderType.Male;
                    break;
                case GenderString.Female:
                    result = GenderType.Female;
                    break;
            }

            return result;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Computed on each read from the current GenderType, so it follows later changes to that
        /// property.
        /// </summary>
        public string Text
        {
            get
            {
                return GetGenderDisplay(GenderType);
            }
        }

        public GenderType GenderType
        {
            get { return gender; }
            set { gender = value; }
        }

        #endregion
    }
}
