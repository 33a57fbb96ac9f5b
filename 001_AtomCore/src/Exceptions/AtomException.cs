namespace Atom.Core.Exceptions
{
    /// <summary>
    /// An error of the SDK with its numeric code; the event arguments hand it to the client.
    /// </summary>
    public class AtomException : Exception
    {
        public AtomException(int errorCode, string errorMessage, Exception innerException = null) : base(errorMessage, innerException)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }

        public string ErrorMessage => Message;
    }
}
