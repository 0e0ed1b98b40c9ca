/*
 * The outcome of an operation: successful unless it was built as failed or holds the exception
 * that made it fail.
 */
using System;

namespace Quavinia.Framework.Common.Errors
{
    public class Result
    {
        #region Private Fields
        private readonly bool _isSuccessful = true;
        #endregion

        #region Constructors
        public Result()
        {

        }

        public Result(bool isSuccessful)
        {
            _isSuccessful = isSuccessful;
        }
        #endregion

        #region Properties
        public Exception Exception { get; set; }

        public bool IsSuccessful
        {
            get { return _isSuccessful && Exception == null; }
        }
        #endregion
    }
}
