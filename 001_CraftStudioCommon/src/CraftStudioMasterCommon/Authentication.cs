using System;
using System.Security.Cryptography;
using System.Text;

namespace CraftStudioMasterCommon
{
	public static class Authentication
	{
		/// <summary>
		/// Whether the account type is a paid one
		/// </summary>
		public static bool IsAccountTypePremium(UserAccountType _accountType)
		{
			return _accountType != UserAccountType.Free;
		}

		/// <summary>
		/// The key the master server hands to a user for a server: a digest of the user and its account type, keyed with the server's salt
		/// </summary>
		public static string ComputeAuthenticationKey(string _strUsername, UserAccountType _accountType, string _strServerSalt)
		{
			using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_strServerSalt)))
			{
				return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(_strUsername + "\n" + (byte)_accountType)));
			}
		}
	}
}
