namespace HardwareAssembly
{
	/// <summary>
	/// Network interface types, as the adapter list reports them (IANA ifType numbers).
	/// </summary>
	public enum InterfaceTypes
	{
		IF_TYPE_ETHERNET_CSMACD = 6,
		IF_TYPE_IEEE80211 = 71
	}
}
