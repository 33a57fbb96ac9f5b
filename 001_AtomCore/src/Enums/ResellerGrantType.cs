/*
 * Named constants for token grant types, the auth request's parameter keys, and HTTP request
 * methods.
 */
namespace Atom.Core.Enums
{
    internal enum ResellerGrantType
    {
        secret,
        refresh,
    }

    internal enum ResellerKey
    {
        secretKey,
        grantType,
        refreshToken
    }

    internal enum WebRequestMethod
    {
        Get,
        Post,
    }
}
