/*
 * Exchanges a secret key for an access token. Validate calls GetToken, which posts the AuthParams
 * body to the given URL through WebRequestHelper and parses any JSON reply into an ApiEnvelope.
 * Validate then returns the envelope's Data on success or throws. The secret key and the other
 * constructor values are set once and kept for the object's lifetime, while each call builds a
 * fresh request body.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Atom.Core.Document;
using Atom.Core.Enums;
using Atom.Core.Helpers;
using Atom.Core.IModels;
using Atom.Core.Keys;
using Atom.Core.Log;
using Atom.Core.Models.ApiModels;

namespace Atom.Core.Auth
{
    internal class Validator {
        // Public
        public bool IsWebRequestMade { get; set; }

        // Private
        private string SecretKey { get; set; }
        private bool IsAccessTokenValid {
            get {
                return true;
            }
        }

        // Constructor
        public Validator(AccessToken authInfo,
            string secretKey, string accessTokenKey)
        {
            this.AuthInfo = authInfo;
            this.SecretKey = secretKey;
            this.AccessTokenKey = accessTokenKey;
        }

        // Public Methods
        public async Task<AccessToken> Validate(string url)
        {
            // GetToken returns null when the service sends no body; that ends in the API
            // exception below, with no message.
            ApiEnvelope<AccessToken> webResponse = await GetToken(url);
            // Comparing with true sends a null envelope into the failure branch instead of
            // dereferencing it.
            if (webResponse?.Success == true)
            {
                return webResponse.Data;
            }
            else
            {
                // Failed envelopes and missing bodies reach here; a failed envelope's message
                // comes from the service's error object, which must be present.
                throw new Exception("API Exception: " +
                    webResponse?.Error.ErrorMessage);
            }
        }

        // Private Methods
        private async Task<ApiEnvelope<AccessToken>>
            GetToken(string url)
        {
            try
            {
                // The method is passed as the enum member's name, so Post becomes the string
                // "Post".
                WebResponseModel response = await WebRequestHelper
                    .Request(WebRequestMethod.Post.ToString(),
                    url, AuthParams);


                if(response.ServerResponse != null)
                {
                    return JsonHelper.Deserialize<ApiEnvelope<AccessToken>>
                        (response.ServerResponse);
                }

                return null;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        // Properties
        private Dictionary<string, object> AuthParams
        {
            get
            {
                // A new dictionary is built on each read. Its keys match the ResellerKey member
                // names, grantType carries the enum member secret, and refreshToken is sent with a
                // null value.
                return new Dictionary<string, object>() {
                    {"secretKey", SecretKey},
                    {"grantType", ResellerGrantType.secret},
                    {"refreshToken", null }
                };
            }
        }

        private AccessToken AuthInfo { set; get; }
        private string AccessTokenKey { get; set; }
    }
}
