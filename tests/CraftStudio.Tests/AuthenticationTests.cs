/*
 * Checks that ComputeAuthenticationKey depends on user name, account type and salt alike: the same
 * inputs give the same key twice, and changing any one of them gives another key; a free account
 * is also checked not to be premium.
 */
using CraftStudioMasterCommon;
using Xunit;

namespace CraftStudio.Tests
{
    public class AuthenticationTests
    {
        [Fact]
        public void KeyDependsOnUserAccountTypeAndSalt()
        {
            string strKey = Authentication.ComputeAuthenticationKey("alice", UserAccountType.Free, "salt");
            Assert.Equal(strKey, Authentication.ComputeAuthenticationKey("alice", UserAccountType.Free, "salt"));
            Assert.NotEqual(strKey, Authentication.ComputeAuthenticationKey("bob", UserAccountType.Free, "salt"));
            Assert.NotEqual(strKey, Authentication.ComputeAuthenticationKey("alice", UserAccountType.RPCraftStudio, "salt"));
            Assert.NotEqual(strKey, Authentication.ComputeAuthenticationKey("alice", UserAccountType.Free, "pepper"));
            Assert.False(Authentication.IsAccountTypePremium(UserAccountType.Free));
        }
    }
}
