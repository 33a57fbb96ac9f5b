/*
 * Base for Atom modules that obtains an access token. Validate reuses the token cached in
 * AppConfig under AccessTokenKey while it is young enough. Otherwise it posts a Validator to the
 * validate endpoint of ActiveBaseUrl and caches the reply. Any exception on that path swaps
 * ActiveBaseUrl between the primary and secondary URLs of ApiConfig and retries once, and that
 * retry has no catch of its own.
 */
using System;
using System.Threading.Tasks;
using Atom.Core.Auth;
using Atom.Core.Helpers;
using Atom.Core.Models;
using Atom.Core.Models.ApiModels;

namespace Atom.Core.Managers
{
    /// <summary>
    /// Provides a base class for all Atom modules.
    /// </summary>
    public abstract class Manager
    {
        protected AtomConfiguration AtomConfiguration { get; set; }

        AccessToken AuthInfo { get; set; }

        internal ApiUrl ApiConfig { get; set; }

        internal string ActiveBaseUrl { get; set; }

        internal string AccessTokenKey { get; }

        /// <summary>
        /// Validates the authentication information with the server and returns valid information.
        /// </summary>
        /// <returns></returns>
        internal async Task<AccessToken> Validate()
        {
            // A null client token is hashed as "anonymous", so a hashed device id is still sent.
            var deviceId = Security.AtomHash(AtomConfiguration.AppInfo.ClientToken ?? "anonymous");
            var validator = new Validator()
            {
                deviceId = deviceId,
                appId = AtomConfiguration.AppInfo.AppId,
                apiKey = Security.AtomHash(AtomConfiguration.AppInfo.ApiKey),
                appInfo = new
                {
                    BaseUrl = ActiveBaseUrl
                },
                deviceInfo = AtomInfo.AtomSystemInfo
            };

            try
            {
                AccessToken token;
                if (AppConfig.Contains(AccessTokenKey))
                    token = AppConfig.Retrieve<AccessToken>(AccessTokenKey);
                else
                    return await RequestToken(validator, ActiveBaseUrl);

                // The cached token is reused only while fewer than Expiry seconds have passed
                // since GeneratedAt; once that age is reached it is dropped from AppConfig.
                if (!((DateTime.Now - token.GeneratedAt).TotalSeconds < token.Expiry))
                {
                    AppConfig.Delete(AccessTokenKey);
                    // The recursive call finds no cached key and so requests a fresh token.
                    return await Validate();
                }
                else
                    return token;
            }
            catch (Exception)
            {
                // Any URL other than the primary, including one not in ApiConfig, switches to the
                // primary.
                ActiveBaseUrl = ActiveBaseUrl == ApiConfig.PrimaryBaseUrl ? ApiConfig.SecondaryBaseUrl : ApiConfig.PrimaryBaseUrl;
                return await RequestToken(validator, ActiveBaseUrl);
            }
        }

        async Task<AccessToken> RequestToken(Validator validator, string baseUrl)
        {
            // Failures here, including the first request made from inside the try in Validate, are
            // what trigger the URL swap there.
            var token = await ApiExtensions.Post<AccessToken>(HelperMethods.MakeUrl(baseUrl, AtomEndPoints.Validate), validator);

            SaveToken(token);

            return token;
        }

        void SaveToken(AccessToken token)
        {
            AppConfig.Save(AccessTokenKey, token);
        }
    }
}
