namespace Atom.Core.Networking.Messages
{
    /// <summary>
    /// Defines a method as a handler for a specific packet.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    public class MessageHandlerAttribute : System.Attribute
    {
        /// <summary>
        /// Gets or sets the protocol of the handler.
        /// </summary>
        public MessageProtocol Protocol { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageHandlerAttribute"/> class.
        /// </summary>
        /// <param name="protocol">The protocol of the handler.</param>
        public MessageHandlerAttribute(MessageProtocol protocol)
        {
            Protocol = protocol;
        }
    }
}
