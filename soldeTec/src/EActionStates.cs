namespace soldeTec
{
	/// <summary>
	/// EActionStates contains the exect capture states
	/// for stdout stream.
	/// </summary>
	public enum EActionStates
	{
		/// <summary>
		/// Application started
		/// </summary>
		eAppLaunch = 1,

		/// <summary>
		/// Start connection process
		/// </summary>
		ePreConnect = 10,

		/// <summary>
		/// dial customer service
		/// </summary>
		ePreDial = 20,
        
        /// <summary>
        /// modem negotiation is done
        /// </summary>
        eModemNegotiated = 25,

		/// <summary>
		/// Start PPP tunnel creation
		/// </summary>
		ePreTunnel = 30,

		/// <summary>
		/// PPP tunnel connected
		/// </summary>
		eTunnel = 40,

		/// <summary>
		/// Connected with an IP address
		/// </summary>
		/// <remarks>
		/// Start OS spoof
		/// </remarks>
		ePostConnect = 50,

		/// <summary>
		/// Ok to start tunnel termination
		/// </summary>
		/// <remarks>
		/// Stop OS spoof
		/// </remarks>
		ePreDisconnect = 60,

		/// <summary>
		/// Connection is terminated
		/// </summary>
		ePostDisconnect = 70,

		/// <summary>
		/// Application exits
		/// </summary>
		eAppExit = 89,

		/// <summary>
		/// canceled
		/// </summary>
		eOnCancel = 86,

		/// <summary>
		/// On error
		/// </summary>
		eOnError = 99,

		// The same stages as the main program names them.
		appLaunch = eAppLaunch,
		connectionBegin = ePreConnect,
		stnDialBegin = ePreDial,
		stnModemNegotiated = eModemNegotiated,
		stnTunnelBegin = ePreTunnel,
		stnTunnelCreated = eTunnel,
		stnComplete = ePostConnect,
		Post = ePostConnect,
		OTHER = ePostConnect,
		disconnectBegin = ePreDisconnect,
		disconnectComplete = ePostDisconnect,
		userCancelled = eOnCancel,
		appExit = eAppExit,
		connectError = eOnError
	}
}
