using System;

namespace CaldeRia.RouteHelper
{
    /// <summary>A failure that already carries a stable code for the wire.</summary>
    internal sealed class RouteHelperException : Exception
    {
        public RouteHelperException(string code, string message)
            : base(message)
        {
            Code = code;
        }

        public string Code { get; private set; }
    }
}
