using System;
using Atom.SDK.Core.Models;

namespace Atom.SDK.Core
{
	/// <summary>
	/// This class is used as an argument of Connected event
	/// </summary>
    public class ConnectedEventArgs : EventArgs
    {
		/// <summary>
		/// Contains the last connection details of user
		/// </summary>
        public ConnectionDetails ConnectionDetails { get; set; }
    }
}
