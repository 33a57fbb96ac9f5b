using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelraNex
{
    /// <summary>
    /// The signed-in user as the API's auth data describes it.
    /// </summary>
    public class AuthProfile
    {
        public JObject User { get; private set; }

        public bool IsPro => string.Equals(User?.Value<string>("plan"), "pro", StringComparison.OrdinalIgnoreCase);

        public bool IsFree => !IsPro;

        public async Task EnsureUserAsync()
        {
            if (User == null)
                User = await new TelraNexApi().GetAuthDataAsync();
        }

        /// <summary>
        /// Loads the user and hands it to the page.
        /// </summary>
        public async Task StartupAsync(Action<string> executeJavaScript)
        {
            await EnsureUserAsync();
            executeJavaScript("$profile.set(" + User.ToString(Formatting.None) + ");");
        }
    }
}
