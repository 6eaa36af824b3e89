/*
 * Account types stored as one byte; every type except Free counts as premium.
 */
namespace CraftStudioMasterCommon
{
	public enum UserAccountType : byte
	{
		Free = 0,
		RPCraftStudio = 1
	}
}
