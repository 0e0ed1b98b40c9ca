/*
 * A row of the Activity table: a user name and when it was last checked.
 */
using System;

namespace Quavinia.Common.Logic.Entity
{
    public class Activity
    {
        #region Properties
        public int ActivityID { get; set; }

        public string UserName { get; set; }

        public DateTime LastChecked { get; set; }
        #endregion
    }
}
