/*
 * Tests SDK helpers: reversible text encryption and hex hashing, switching between the primary and
 * secondary API base URLs after a failure, picking the nearest country, filtering protocols, and
 * turning VPN properties into request parameters.
 */
using System.Collections.Generic;
using System.Linq;
using Atom.Core.Models;
using Atom.SDK.Core;
using Atom.SDK.Core.Helpers;
using Atom.SDK.Core.Models;
using Xunit;

namespace Atom.Tests.AtomSDKCore
{
    public class SdkHelpersTests
    {
        [Fact]
        public void Text_encrypts_and_decrypts_back_and_hashes_to_hex()
        {
            var encrypted = CryptoHelper.Encrypt("vpn password");
            Assert.NotEqual("vpn password", encrypted);
            Assert.Equal("vpn password", CryptoHelper.Decrypt(encrypted));

            var hash = CryptoHelper.Hash("abc");
            // 128 hex characters means a 64-byte digest, and the fixed prefix ties the result to
            // one algorithm and encoding.
            Assert.Equal(128, hash.Length);
            Assert.StartsWith("ddaf35a193617aba", hash);
        }

        [Fact]
        public void A_failing_base_url_fails_over_and_back()
        {
            // Common keeps the base URLs in static state that all of these calls read and change.
            var primary = Common.ApiUrls.base_url;
            var secondary = Common.ApiUrls.secondary_base_url;

            Common.LastSuccessURL = primary;
            // When the failing host is the current one, the other base URL is chosen and retry
            // stays false.
            Common.ChangeBaseURL(primary.GetHostName(), out bool retry);
            Assert.Equal(secondary, Common.CurrentBaseURL);
            Assert.False(retry);

            Common.ChangeBaseURL(secondary.GetHostName(), out retry);
            Assert.Equal(primary, Common.CurrentBaseURL);
            Assert.False(retry);

            Common.LastSuccessURL = "https://other.example/";
            // A failure on an unknown host resets to the primary URL and asks the caller to retry.
            Common.ChangeBaseURL("other.example", out retry);
            Assert.Equal(primary, Common.CurrentBaseURL);
            Assert.True(retry);
        }

        [Fact]
        public void The_closest_country_skips_the_ignored_ones()
        {
            var countries = new[]
            {
                new Country { CountrySlug = "fr", Latitude = 48.85, Longitude = 2.35 },
                new Country { CountrySlug = "de", Latitude = 52.52, Longitude = 13.40 },
                new Country { CountrySlug = "us", Latitude = 38.90, Longitude = -77.03 },
            };

            // Among the three, France's coordinates are nearest to the point given, and leaving
            // "fr" out makes Germany the nearest.
            Assert.Equal("fr", countries.GetClosestCountry(50.85, 4.35).CountrySlug);
            Assert.Equal("de", countries.GetClosestCountry(50.85, 4.35, new[] { "fr" }).CountrySlug);
            // A null sequence gives null instead of throwing.
            Assert.Null(((IEnumerable<Country>)null).GetClosestCountry(0, 0));
            // The two points are about 880 km apart, so the distance is returned in metres.
            Assert.InRange(HelperMethods.GetCoordinatesDistance(48.85, 2.35, 52.52, 13.40), 870000, 890000);
        }

        [Fact]
        public void Only_supported_protocols_pass_and_parameters_come_from_the_properties()
        {
            var protocols = new List<Protocol> { new Protocol("UDP"), new Protocol("WireGuard"), new Protocol("IKEv2") };
            Assert.Equal(new[] { "UDP", "IKEv2" }, protocols.FilteredProtocol().Select(p => p.ProtocolSlug));
            // Support is checked by exact slug, so lowercase "udp" fails even though "UDP" passes.
            Assert.False(new Protocol("udp").IsSupportedProtocol());

            var properties = new VPNProperties(new City { Id = 7, CountrySlug = "us" }, new Protocol("ikev2")) { SecondaryProtocol = new Protocol("TCP") };
            // The reseller id 0 and the blank username add nothing; the lowercase "ikev2" comes
            // out as "IKEv2" and the city id as the string "7".
            var parameters = properties.ToParams().WithDeviceType().WithResellerId(0).WithUsername(" ");
            Assert.Equal(new Dictionary<string, object>
            {
                ["sCountrySlug"] = "us",
                ["iCityId"] = "7",
                ["sProtocolSlug1"] = "IKEv2",
                ["sProtocolSlug2"] = "TCP",
                ["sDeviceType"] = "windows",
            }, parameters);
        }
    }
}
