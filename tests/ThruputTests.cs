/*
 * Runs Thruput.exe against a copied install and a local Python update server, then reads its
 * messages from the "ThruputToiPPC3" IPC queue. The constructor moves a fresh data copy into the
 * temp install's Support/Data and starts the server on a port it reports. It then points the proxy
 * and SQM URLs at that server, shows a window titled with the product name, and starts
 * Thruput.exe. Dispose undoes these steps, draining the queue before disposing it.
 * ThruputMessageTests writes a message as Thruput.exe would and checks that the running program
 * shows it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using mivaRen;
using soldeTec;
using SQMAssembly;
using taltaFen;
using ThruputAssembly;
using VeltaLio;
using Xunit;

/// <summary>
/// Thruput.exe as the program runs it: started with its four arguments on a copied install, the
/// main window present, against the stand-in update server on a free port.
/// </summary>
public class ThruputTests : IDisposable
{
	readonly string mInstall = Path.Combine(Path.GetTempPath(), "jl3thruput-" + Guid.NewGuid().ToString("N"));
	readonly string mSqmDir;
	readonly Process mServer;
	readonly Form mMainWindow;
	/// <summary>
	/// The reading end of the queue is created in the field initializer, before the constructor
	/// starts Thruput.exe.
	/// </summary>
	readonly IPCMessageQueue mFromThruput = new IPCMessageQueue("ThruputToiPPC3", true);

	public ThruputTests()
	{
		string aData = Path.Combine(mInstall, "Support", "Data");
		Directory.CreateDirectory(Path.GetDirectoryName(aData));
		Directory.Move(TestData.CopyDataDir(), aData);
		mSqmDir = Path.Combine(mInstall, "sqm");
		mServer = Process.Start(new ProcessStartInfo("python3", string.Join(" ", Path.Combine(TestData.InstallDir, "..", "stubs", "updateserver.py"),
			"0", Path.Combine(TestData.InstallDir, "..", "stubs", "updates"), mSqmDir)) { UseShellExecute = false, RedirectStandardOutput = true });
		// The server is started with port "0". The first line of its standard output is read as
		// the port, so the constructor blocks until the server prints it.
		string aServer = "http://127.0.0.1:" + mServer.StandardOutput.ReadLine().Trim();

		TestData.Load(aData);
		sydeTixData.SetConfigValue("ProxyServerURL", aServer + "/sydetix/proxy");
		sydeTixData.SetConfigValue("SqmLoaderURL", aServer + "/sqm");
		Thruput.SMakeInstance(mInstall, Path.Combine(mInstall, "Support"));
		AppHelpers.LoadUiConfigParams();
		mMainWindow = new Form { Text = AppHelpers.GetPrivateProfileString("", "ProductName", "") };
		mMainWindow.Show();
		Assert.True(Win32.CSharpCreateProcess(MiscHelpers.GetThruputAppExe(TestData.InstallDir),
			MiscHelpers.GetThruputAppParams(mInstall, Path.Combine(mInstall, "Support"), 0)));
	}

	public void Dispose()
	{
		Thruput.Terminate();
		Assert.True(AppRun.WaitFor(() => !AppRun.ThruputRunning(), 30), "Thruput.exe ended");
		// Reads and discards any messages still queued before disposing the queue.
		while (mFromThruput.IPCReadMessage() != null)
			;
		mFromThruput.Dispose(true);
		mMainWindow.Dispose();
		mServer.Kill();
		Directory.Delete(mInstall, true);
	}

	/// <summary>Messages from Thruput.exe up to and including iLast.</summary>
	List<string> MessagesUntil(string iLast)
	{
		List<string> aMessages = new List<string>();
		// Makes at most 60 reads and stops once iLast is in the list. A null read adds nothing but
		// still counts, so the list may lack iLast, which the callers' Assert.Contains reports.
		// Each message is ASCII with trailing NULs removed.
		for (int i = 0; i < 60 && !aMessages.Contains(iLast); i++)
		{
			byte[] aMessage = mFromThruput.IPCReadMessage();
			if (aMessage != null)
				aMessages.Add(Encoding.ASCII.GetString(aMessage).TrimEnd('\0'));
		}
		return aMessages;
	}

	[Fact]
	public void PhonebookUpdateIsDownloadedThenAppliedAtExit()
	{
		Assert.True(Thruput.UpdateData(false));
		Assert.Contains("thruput:T0000.DataDownloadSuccess", MessagesUntil("thruput:T0000.DataDownloadSuccess"));
		// After the download, no TP* file is yet in the install folder. The update is only applied
		// after NotifyDataReleased.
		Assert.Empty(Directory.GetFiles(mInstall, "TP*"));

		Thruput.NotifyDataReleased();
		Assert.Contains("thruput:T0011.DataUpdateComplete", MessagesUntil("thruput:T0011.DataUpdateComplete"));
		// Reloads the data layer from the updated folder to read the new phonebook version and
		// entries.
		TestData.Load(Path.Combine(mInstall, "Support", "Data"));
		Assert.Equal("2024.2", sydeTixData.GetPhoneBookVersion());
		Assert.Contains(sydeTixData.GetPhoneBook(null, "US", "CA", "San Jose").Select(), r => (string)r["SiteName"] == "Harbor Library");
	}

	[Fact]
	public void AfterAConnectTheQualityRecordIsPostedAndTheAutoUpdateRuns()
	{
		SQM.SMakeInstance(mInstall, Path.Combine(mInstall, "Support", "Data"));
		SQM.StartSQMData();
		SQM.SetSQMFixedWirelessData("P106", "US", "CA", "", "0x10", "", "DemoHotspot", "NONE.1");
		sydeTixData.SetUserPrefValue("Update.Settings.AutoCheck", "TRUE");
		jalsaLor3App.DoPostConnectAction();
		// Waits up to 30 seconds for exactly one file in the server's sqm folder and for no Q*
		// file left in the SQM log directory.
		Assert.True(AppRun.WaitFor(() => Directory.Exists(mSqmDir) && Directory.GetFiles(mSqmDir).Length == 1 && !Directory.GetFiles(SQM.GetSQMLogDirectory(), "Q*").Any(), 30));
		Assert.Contains("\"P106\"", File.ReadAllText(Directory.GetFiles(mSqmDir)[0]));
		List<string> aMessages = MessagesUntil("thruput:T0000.DataDownloadSuccess");
		Assert.Contains("thruput:T0000.DataDownloadSuccess", aMessages);
		// The auto update during the post-connect action reports a download success but no
		// phonebook update status.
		Assert.DoesNotContain("thruput:T0010.UpdatePBUpdateStatus", aMessages);
	}
}

public class ThruputMessageTests : IClassFixture<AppRun>
{
	[Fact]
	public void MoveFailureFromThruputIsShownToTheUser()
	{
		// Thruput.exe's message to the running program, as it sends it.
		Assert.True(new IPCMessageQueue("ThruputToiPPC3", false).IPCWriteMessage("thruput:T0011.DataMoveFailure"));
		Assert.Equal(ResWrapper.GetString("T0010.DataMoveFailure"), AppRun.CloseDialog("MessageBoxForm", f => AppRun.Field<string>(f, "msgbox_text")));
	}
}

