/*
 * Exception that carries an integer error code beside its message; the code stays settable after
 * construction.
 */
namespace Atom.Core.Models.Exceptions
{
    using System;

    public class ValidationException : Exception
    {
        public ValidationException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        #region Public Properties
        public int ErrorCode { get; set; }
        #endregion
    }
}
