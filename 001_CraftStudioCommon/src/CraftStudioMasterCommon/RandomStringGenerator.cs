/*
 * Builds random strings of a requested length from ASCII letters and digits, using the
 * cryptographic random generator.
 */
using System.Security.Cryptography;

namespace CraftStudioMasterCommon
{
	public static class RandomStringGenerator
	{
		const string Characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

		public static string GenerateString(int _iLength)
		{
			return RandomNumberGenerator.GetString(Characters, _iLength);
		}
	}
}
