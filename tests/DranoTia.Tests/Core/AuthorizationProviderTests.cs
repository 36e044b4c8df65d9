/*
 * Checks the rule order of AuthorizationProvider through one example. With no matching rule,
 * access is denied. A deny rule for one identity overrides the wildcard grant, and a list of
 * identities is granted when one of them is.
 */
using System.Collections.Generic;
using BrineLia.Auth;
using Xunit;

namespace DranoTia.Tests.Core
{
    public class AuthorizationProviderTests
    {
        [Fact]
        public void Denies_by_default_and_lets_an_identity_rule_decide_before_the_wildcard()
        {
            var provider = new AuthorizationProvider(new List<AuthorizationRule>());
            provider.AddAuthorizationRule("*", "CaptureSignature", "entity1");
            provider.AddAuthorizationRule("badKid", "CaptureSignature", "entity1", false);

            Assert.True(provider.IsAccessGranted("serverKid", "CaptureSignature", "entity1"));
            Assert.False(provider.IsAccessGranted("badKid", "CaptureSignature", "entity1"));
            Assert.False(provider.IsAccessGranted("serverKid", "Finish", "entity1"));
            Assert.False(provider.IsAccessGranted("serverKid", "CaptureSignature", "entity2"));
            // The list holds badKid, which is denied, and serverKid, which is granted through the
            // wildcard; the result is granted.
            Assert.True(provider.IsAccessGranted(new List<string> { "badKid", "serverKid" }, "CaptureSignature", "entity1"));

            // A rule added again for the same triple updates the existing one.
            provider.AddAuthorizationRule("badKid", "CaptureSignature", "entity1");
            // Re-added without the false argument, the rule now grants.
            Assert.True(provider.IsAccessGranted("badKid", "CaptureSignature", "entity1"));
        }
    }
}
