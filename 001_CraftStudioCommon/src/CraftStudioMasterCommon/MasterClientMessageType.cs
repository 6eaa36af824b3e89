namespace CraftStudioMasterCommon
{
	/// <summary>
	/// Messages a game server sends to the master server
	/// </summary>
	public enum MasterClientMessageType : byte
	{
		AdvertisingRequest = 0
	}
}
