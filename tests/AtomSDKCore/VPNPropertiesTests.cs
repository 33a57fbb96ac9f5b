/*
 * Tests the VPNProperties constructors: each keeps the object or text it was given, each rejects a
 * missing or blank value with its own error code, and paired switches turn each other off.
 */
using System;
using Atom.Core.Models;
using Atom.Core.Models.Exceptions;
using Atom.SDK.Core.Exceptions;
using Atom.SDK.Core.Models;
using Xunit;

namespace Atom.Tests.AtomSDKCore
{
    public class VPNPropertiesTests
    {
        /// <summary>
        /// One shared protocol instance lets Assert.Same confirm that it is stored without being
        /// copied.
        /// </summary>
        static readonly Protocol Udp = new Protocol("UDP");

        [Fact]
        public void Each_constructor_keeps_what_it_is_given()
        {
            var country = new Country { CountrySlug = "us" };
            var city = new City { Id = 7, CountrySlug = "us" };
            var channel = new Channel { Id = 3 };

            Assert.Same(country, new VPNProperties(country, Udp).Country);
            Assert.Same(Udp, new VPNProperties(country, Udp).Protocol);
            Assert.Same(city, new VPNProperties(city).City);
            Assert.Same(channel, new VPNProperties(channel, Udp).Channel);
            Assert.Equal("secret", new VPNProperties("secret").PSK);
            Assert.Equal("host.example", new VPNProperties("host.example", Udp).DedicatedHostName);
            var withConfig = new VPNProperties("host.example", Udp, "client\ndev tun");
            Assert.Equal("client\ndev tun", withConfig.Configuration);
            Assert.Same(Udp, new VPNProperties(Udp).Protocol);
        }

        [Fact]
        public void Empty_values_throw_with_their_codes()
        {
            // Runs a constructor that must throw ValidationException and checks its ErrorCode.
            void AssertCode(int code, Action create) => Assert.Equal(code, Assert.Throws<ValidationException>(create).ErrorCode);

            AssertCode(AtomErrorCodes.Code_5035, () => new VPNProperties((Country)null));
            // A slug of only whitespace counts as empty, just like a null country.
            AssertCode(AtomErrorCodes.Code_5035, () => new VPNProperties(new Country { CountrySlug = " " }));
            AssertCode(AtomErrorCodes.Code_5036, () => new VPNProperties(new Country { CountrySlug = "us" }, new Protocol(" ")));
            AssertCode(AtomErrorCodes.Code_5070, () => new VPNProperties("", Udp));
            AssertCode(AtomErrorCodes.Code_5084, () => new VPNProperties("host.example", Udp, ""));
            AssertCode(AtomErrorCodes.Code_5071, () => new VPNProperties((string)null));
            // A city with an Id but no CountrySlug is rejected.
            AssertCode(AtomErrorCodes.Code_5089, () => new VPNProperties(new City { Id = 1 }));
            AssertCode(AtomErrorCodes.Code_5088, () => new VPNProperties((Channel)null));

            var error = Assert.Throws<ValidationException>(() => new VPNProperties((Protocol)null));
            // A null protocol uses the same code as a blank slug, and the message is the text
            // stored for that code.
            Assert.Equal(AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5036), error.Message);
        }

        [Fact]
        public void Paired_switches_turn_each_other_off()
        {
            var properties = new VPNProperties(new Country { CountrySlug = "us" }) { UseOptimization = true };
            // Turning on smart dialing switches off optimization, and turning optimization back on
            // switches off smart dialing.
            properties.UseSmartDialing = true;
            Assert.False(properties.UseOptimization);
            properties.UseOptimization = true;
            Assert.False(properties.UseSmartDialing);

            properties.ManualPort = 443;
            properties.AutomaticPort = true;
            // Automatic port resets the manual port to 0, and setting a manual port turns
            // automatic off.
            Assert.Equal(0, properties.ManualPort);
            properties.ManualPort = 8080;
            Assert.False(properties.AutomaticPort);
        }
    }
}
