/*
 * Holds VPN credentials; Validate copies them into the fields serialized as vpnUsername and
 * vpnPassword, deriving a password from the username when none is set, then checks the lengths.
 */
using System;
using Newtonsoft.Json;

namespace Atom.Core.Models
{
    public class Credentials
    {
        public Credentials(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; set; }

        public string Password { get; set; }

        [JsonProperty("vpnUsername")]
        internal string _username { get; set; }
        [JsonProperty("vpnPassword")]
        internal string _password { get; set; }

        public void Validate()
        {
            _username = Username;
            _password = Password;
            
            if (_password == null)
            {
                var length = _username.Length;
				
                // With no password, a username over 30 characters is split: for 40 characters, the
                // first 10 become the password and the last 30 the username, while a shorter name
                // serves as both.
                if (length > 30)
                {
                    _password = _username.Remove(length - 30);
                    _username = _username.Substring(length - 30);
                } else
                {
                    _password = _username;
                }
            }

            if (_password.Length > 256)
            {
                throw new ArgumentException("Password cannot be longer than 256 characters.", nameof(Password));
            }

            // Username and password together may not exceed 548 characters, so a 256-character
            // password leaves 292 for the username.
            if (_username.Length > 548 - _password.Length)
            {
                throw new ArgumentException("Username is too long. Reduce its length and/or use longer password.", nameof(Username));
            }
        }
    }
}
