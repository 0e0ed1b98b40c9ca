/*
 * Pairs a User with a flag that tells whether that user acts as the ordering doctor; both are
 * plain get and set properties.
 */
namespace Quavinia.Common.Logic.Entity
{
    public class Doctor
    {
        #region Backing Fields

        private User _user;

        #endregion

        #region Properties

        public User User
        {
            get { return _user; }
            set { _user = value; }
        }

        #endregion

        #region Backing Fields

        private bool _isOrdering;

        #endregion

        #region Properties

        public bool IsOrdering
        {
            get { return _isOrdering; }
            set { _isOrdering = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Assigns through the properties, so both values can still be changed after construction.
        /// </summary>
        public Doctor(User user, bool isOrdering)
        {
            User = user;
            IsOrdering = isOrdering;
        }

        #endregion
    }
}
