namespace Atom.Core.Models.Exceptions
{
    using System;
    using Utilities;

    public class ValidationException : Exception
    {
        #region Public Properties
        /// <summary>
        /// Defaults to zero when not set; set it when raising the exception.
        /// </summary>
        public int ErrorCode { get; set; }
        #endregion
    }
}
