/*
 * The first test starts the program through AppRun and checks that the primary form is visible and
 * Thruput.exe starts within 20 seconds. Leaving the using block disposes the AppRun. The second
 * test checks that every EAppStates alias in a group equals the group's first name, that the
 * groups' first values are all different, and that none of them is zero.
 */
using System;
using System.Linq;
using mivaRen;
using taltaFen;
using Xunit;

public class StartupTests
{
	[Fact]
	public void StartsToReadyWithThruputAndExitsWithIt()
	{
		// Disposing the AppRun at the end of this block ends the program.
		using (new AppRun())
		{
			Assert.True(AppRun.OnUI(() => jalsaLor3App.thePrimaryForm.Visible));
			Assert.True(AppRun.WaitFor(AppRun.ThruputRunning, 20), "Thruput.exe started");
		}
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
		// Assert.All compares every name to the group's first. For example, connected, eConnected
		// and Connected pass only if all three hold one value.
		foreach (EAppStates[] aGroup in aGroups)
			Assert.All(aGroup, s => Assert.Equal(aGroup[0], s));
		// Distinct states, and none at the 0 that does not bring the window forward.
		Assert.Equal(aGroups.Length, aGroups.Select(g => g[0]).Distinct().Count());
		Assert.DoesNotContain(aGroups, g => (int)g[0] == 0);
	}
}
