using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using mivaRen;
using taltaFen;
using VeltaLio;
using Xunit;

public class StartupTests
{
	internal static object State()
	{
		return typeof(jalsaLor3App).GetField("mAppState", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
	}

	static bool ThruputRunning()
	{
		Win32.ProcessEntry[] aProcesses = Win32.ProcessEntry.GetProcesses();
		return aProcesses.Any(p => p.ExeFile == "Thruput.exe");
	}

	internal static bool WaitFor(Func<bool> iCondition, int iSeconds)
	{
		for (int i = 0; i < iSeconds * 10 && !iCondition(); i++)
			Thread.Sleep(100);
		return iCondition();
	}

	[Fact]
	public void StartsToReadyWithThruputAndExitsWithIt()
	{
		// The program makes its own thread manager, as at a real start.
		ThreadMgr.SThreadMgr = null;
		Thread aApp = new Thread(() => typeof(jalsaLor3App).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
		aApp.Start();
		Assert.True(WaitFor(() => EAppStates.appIdle.Equals(State()), 60), "ready");
		Assert.True(jalsaLor3App.thePrimaryForm.Visible);
		Assert.True(WaitFor(ThruputRunning, 20), "Thruput.exe started");

		AppStatus.SSetAppState(EAppStates.GearDown);
		Assert.True(aApp.Join(60000), "exit");
		Assert.True(WaitFor(() => !ThruputRunning(), 20), "Thruput.exe ended");
	}

	[Fact]
	public void EachStateNameReachesTheNextStageUnderItsOwnName()
	{
		EAppStates[][] aGroups = {
			new[] { EAppStates.appLaunch, EAppStates.eInit, EAppStates.Startup },
			new[] { EAppStates.appIdle, EAppStates.eApplicationReady, EAppStates.Ready },
			new[] { EAppStates.beginConnect, EAppStates.eEstablishConnect, EAppStates.EditorUserProfileModal, EAppStates.WirelessConnectIssued },
			new[] { EAppStates.connected, EAppStates.eConnected, EAppStates.Connected },
			new[] { EAppStates.disconnectBegin, EAppStates.disconnecting, EAppStates.eDisconnect, EAppStates.Disconnecting },
			new[] { EAppStates.disconnectComplete, EAppStates.appInitExit, EAppStates.GearDown, EAppStates.eQuit },
			new[] { EAppStates.deinitializeApp, EAppStates.appInitDeinit },
			new[] { EAppStates.connectionCanceled, EAppStates.eDialCancel, EAppStates.Abort },
			new[] { EAppStates.connectFailed, EAppStates.eConnectionFailed },
			new[] { EAppStates.initialIdle, EAppStates.AppChanged, EAppStates.eMediaSense },
			new[] { EAppStates.systemNotification, EAppStates.eSystemNotification },
			new[] { EAppStates.appError, EAppStates.eApplicationError } };
		foreach (EAppStates[] aGroup in aGroups)
			Assert.All(aGroup, s => Assert.Equal(aGroup[0], s));
		// Distinct states, and none at the 0 that does not bring the window forward.
		Assert.Equal(aGroups.Length, aGroups.Select(g => g[0]).Distinct().Count());
		Assert.DoesNotContain(aGroups, g => (int)g[0] == 0);
	}
}
