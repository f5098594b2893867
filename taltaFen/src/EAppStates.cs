namespace taltaFen
{
	/// <summary>
	/// Application states. The status bus (AppStatus), the application controller (jalsaLor3App),
	/// the main window (PrimaryForm) and the menu bar (AppMenu) each name the states in their own
	/// words. A state travels bus -> controller -> main window -> menu, so the names that stand for
	/// one state share one value. The value 0 is the state before anything is posted; a state of
	/// 0 does not bring the window forward.
	/// </summary>
	public enum EAppStates
	{
		notInstalled = 0,

		// States known under several names.
		appLaunch = 1, eInit = appLaunch, Startup = appLaunch,
		appIdle = 2, eApplicationReady = appIdle, Ready = appIdle,
		beginConnect = 3, eEstablishConnect = beginConnect, EditorUserProfileModal = beginConnect, WirelessConnectIssued = beginConnect,
		connected = 4, eConnected = connected, Connected = connected,
		disconnectBegin = 5, disconnecting = disconnectBegin, eDisconnect = disconnectBegin, Disconnecting = disconnectBegin,
		disconnectComplete = 6, appInitExit = disconnectComplete, GearDown = disconnectComplete, eQuit = disconnectComplete,
		deinitializeApp = 7, appInitDeinit = deinitializeApp,
		connectionCanceled = 8, eDialCancel = connectionCanceled, Abort = connectionCanceled,
		connectFailed = 9, eConnectionFailed = connectFailed,
		initialIdle = 10, AppChanged = initialIdle, eMediaSense = initialIdle,
		systemNotification = 11, eSystemNotification = systemNotification,
		appError = 12, eApplicationError = appError,

		// Application controller.
		appExit = 20,
		appTerminate,
		cancelConnectCancelTun,
		configureDataComplete,
		connectAuthFailed,
		connectDeviceFailed,
		connectNetworkFailed,
		connectPosted,
		connectTimeout,
		connectTunnelFailed,
		connectionLost,
		deinitializeFinal,
		deleteOldFiles,

		// Status bus.
		eExceptionState = 40,
		eConnecting,
		eStillConnected,
		eDisconnecting,
		eShuttingDown,
		eExit,
		eFatalErrorState,
		ePrematureDisconnect,
		eUpdatingPB,
		eUpdatingSW,
		eRescanningSSID,
		ePrevStateAfterUpdates,
		eDataChange,
		eNoStateChange,
		eInitialize,
		eLoading,
		eFirstReady,
		eReadyIdle,

		// Main window.
		eFatalError = 60,
		eSetupFailure,
		eLoadConfig,
		eValidateUser,
		eObtainIP,
		eGetPhoneBookZip,
		eGetPhoneBookTimestamp,
		eGetPhoneBookMRU,
		eGetPhoneBookFilesEx,
		eGetSoftwareUpdate,
		eGetCTLNumber,
		eRescanSSID,
		ePostGetSoftwareUpdate,
		eNeedUserTSANandTSPort,
		eNeedUserPhone,

		// Menu bar.
		ViewHardware = 80,
		ViewHardwareModal,
		ViewConnection,
		ViewConnectionModal,
		SearchForConnection,
		Connecting,
		SearchForHardware,
		EditorConnectionSettingsModal,
		EditorLoginInformationModal,
		UpdatePhonebook,
		UpdateSoftware,
		SSIDRescan,

		// Update notices, hardware and screens.
		eAppDataDownlaodSuccess = 100,
		eAppSWDownlaodSuccess,
		AS_HARDWARE_ENUMERATED,
		AS_DIAL_NEXT_CANDIDATE_POP,
		APPSTATE_HARDWARE,
		kVarietyOfScreens
	}
}
