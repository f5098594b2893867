using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using mivaRen;
using soldeTec;
using taltaFen;
using VeltaLio;
using Xunit;

/// <summary>
/// The Help menu and the device's notifications on the running program: help topics in the viewer
/// stand-in, About, Technical support, On the web, the Wi-Fi adapter detached and attached again.
/// </summary>
public class HelpTests : IClassFixture<AppRun>
{
	private readonly AppRun mApp;

	public HelpTests(AppRun iApp)
	{
		mApp = iApp;
	}

	static AppMenu Menu
	{
		get { return jalsaLor3App.thePrimaryForm.mMenu; }
	}

	/// <summary>Whether the stand-in browser or help viewer was asked to open this.</summary>
	public static bool Opened(string iDevice, string iLine)
	{
		string aFile = Path.Combine(iDevice, "run", "opened.txt");
		// Polls for up to ten seconds for a line equal to iLine; the file may not exist yet when
		// polling starts.
		return AppRun.WaitFor(() => File.Exists(aFile) && File.ReadAllLines(aFile).Contains(iLine), 10);
	}

	/// <summary>Chooses a Help menu item, returns the text of the dialog it opens and closes that.</summary>
	static string FromMenu(string iHandler, string iForm, Func<Form, string> iText)
	{
		// BeginInvoke lets the handler run without the test thread waiting on it, so CloseDialog
		// can find and close the dialog the handler opens.
		jalsaLor3App.thePrimaryForm.BeginInvoke(new MethodInvoker(() => AppRun.Click(Menu, iHandler)));
		return AppRun.CloseDialog(iForm, iText);
	}

	public static void Notify(string iArgs)
	{
		Process aNotify = Process.Start(new ProcessStartInfo(Path.Combine(TestData.InstallDir, "..", "stubs", "notify"), iArgs) { UseShellExecute = false, RedirectStandardOutput = true });
		// If the notifier has not ended within ten seconds, the test fails with the arguments as
		// its message.
		Assert.True(aNotify.WaitForExit(10000), iArgs);
	}

	[Fact]
	public void HelpOpensTheViewerAtTheTopicOfEachScreen()
	{
		AppRun.OnUI(() => AppRun.Click(Menu, "menuHelpHelpTopics_Click"));
		// The bookmarks form's Help button must open that form's own topic, which is checked below
		// along with the main contents topic.
		AppRun.OnUI(() => { BookmarksForm f = new BookmarksForm(); f.Show(); AppRun.Click(f, "helpBtn_Click"); f.Close(); });
		string aPage = File.ReadAllText("/windows/jalsaLor3Help.htm");
		foreach (string aTopic in new[] { "MAIN_CONTENTS", "bookmarkForm" })
		{
			Assert.True(Opened(mApp.Device, @"peghelp.exe file:\Windows\jalsaLor3Help.htm#" + aTopic), aTopic);
			// Each topic must also exist as a named anchor in the installed help page.
			Assert.Contains("name=\"" + aTopic + "\"", aPage);
		}
	}

	[Fact]
	public void AboutAndTechnicalSupportOpenFromTheHelpMenuAndClose()
	{
		// The About box shows the version held in the shipped phonebook data.
		Assert.Equal("2024.1", FromMenu("menuHelpAbout_Click", "AboutForm", f => AppRun.Field<Label>(f, "phonebookVerNoLabel").Text));
		Assert.Contains("http://www.example.com", FromMenu("menuHelpTechSupport_Click", "TechnicalSupportForm",
			f => string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text))));
	}

	[Fact]
	public void OnTheWebOpensTheHomePageWhereTheMenuEnablesIt()
	{
		AppRun.OnUI(() =>
		{
			// Sets the menu to the login-information editor's state to check that On the web is
			// enabled there, then puts it back to Ready for later tests in the shared fixture.
			Menu.SetMenuState(EAppStates.EditorLoginInformationModal);
			Assert.True(AppRun.Field<MenuItem>(Menu, "menuHelpOnTheWeb").Enabled);
			AppRun.Click(Menu, "menuHelpOnTheWeb_Click");
			Menu.SetMenuState(EAppStates.Ready);
		});
		Assert.True(Opened(mApp.Device, "iexplore http://www.example.com"));
	}

	[Fact]
	public void ADetachedWifiAdapterEndsItsConnectionAndLeavesTheListAndMenuUntilAttached()
	{
		sydeTixData.SetUserPrefValue("UserName", "alice");
		sydeTixData.SetUserPrefValue("UserPassword", "secret");
		ListView aView = AppRun.Field<ListView>(jalsaLor3App.thePrimaryForm, "wirelessListView");
		Func<ListViewItem> aHotspot = () => AppRun.OnUI(() => aView.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == "DemoHotspot"));
		Assert.True(AppRun.WaitFor(() => aHotspot() != null, 30), "listed");
		AppRun.OnUI(() => { aHotspot().Selected = true; AppRun.Click(jalsaLor3App.thePrimaryForm, "connectBtn_Click"); });
		Assert.True(AppRun.WaitFor(() => EAppStates.connected.Equals(AppRun.State), 30), "connected");

		Panel aList = AppRun.Field<Panel>(jalsaLor3App.thePrimaryForm, "mainPanelWireless");
		MenuItem aRescan = AppRun.Field<MenuItem>(Menu, "menuRescanSSID");
		Notify("detach WLAN1");
		// After the detach notice the connection must end with the program back at ready, the
		// wireless list hidden and Rescan disabled. Attaching must show both again and list the
		// hotspot again.
		Assert.True(AppRun.WaitFor(() => EAppStates.appIdle.Equals(AppRun.State) && AppRun.OnUI(() => !aList.Visible && !aRescan.Enabled), 30), "detached");
		Notify("attach WLAN1");
		Assert.True(AppRun.WaitFor(() => AppRun.OnUI(() => aList.Visible && aRescan.Enabled) && aHotspot() != null, 30), "attached");
	}
}

/// <summary>A phonebook without its version row (none downloaded yet) in About and updates.</summary>
public class PhonebookVersionTests
{
	[Fact]
	public void PhonebookVersionWithoutAVersionRowIsZero()
	{
		string aDir = TestData.CopyDataDir();
		// Removing abook.xml from the copy leaves the phonebook without its version row.
		File.Delete(Path.Combine(aDir, "abook.xml"));
		TestData.Load(aDir);
		Assert.Equal("0", sydeTixData.GetPhoneBookVersion());
	}
}

/// <summary>
/// The program started with the install's optional files: the debug log on for some classes and
/// the built-in hardware test stub in place of the device's hardware.
/// </summary>
public class ConfiguredApp : IDisposable
{
	public static readonly string LogDir = Path.Combine(TestData.InstallDir, "DebugLog");
	public readonly AppRun App;

	public ConfiguredApp()
	{
		string aLog = Path.Combine(TestData.InstallDir, "DebugLogConfig.cfg"), aStub = Path.Combine(TestData.InstallDir, "HALTestStubConfig.cfg");
		// Only two classes are listed for the debug log, so HALWrapper is not among them, which
		// the first test checks.
		File.WriteAllText(aLog, "ENABLE=TRUE\nFILESIZE=1000000\nMAXFILES=3\nmivaRen.PowerNotificationHandler=5\nmivaRen.PrimaryForm=1\n");
		File.WriteAllText(aStub, "HAL test stub\nSTUB=TRUE\nWIRELESS=TRUE\nDIALUP=TRUE\nMODEMNAME=Stub Modem\nMODEMTYPE=modem\nSSID=StubNet\n");
		try
		{
			App = new AppRun();
		}
		finally
		{
			// The files are deleted even when the start fails, so fixtures started after this one
			// run without them.
			File.Delete(aLog);
			File.Delete(aStub);
		}
	}

	public static string Log()
	{
		// Joins every file in the log directory, since the log may be spread over several files.
		return string.Join("", Directory.GetFiles(LogDir).Select(File.ReadAllText));
	}

	public void Dispose()
	{
		App.Dispose();
		// Clears the static logger so the next program start makes a new one.
		DebugLogger.SDebugLogger = null;
		Directory.Delete(LogDir, true);
	}
}

public class ConfiguredAppTests : IClassFixture<ConfiguredApp>
{
	[Fact]
	public void DebugLogHoldsTheListedClassesTheDiagnosticResultAndThePowerNotice()
	{
		HelpTests.Notify("power on");
		// The power notice posted by the notifier must reach the log within ten seconds.
		Assert.True(AppRun.WaitFor(() => ConfiguredApp.Log().Contains("received POWER_STATE_ON notification"), 10), "power on");
		Assert.Contains("DiagTest: Okay", ConfiguredApp.Log());
		Assert.DoesNotContain("HardwareAssembly.HALWrapper", ConfiguredApp.Log());
	}

	[Fact]
	public void HardwareTestStubListsItsModemAndScansAgain()
	{
		AppRun.OnUI(() =>
		{
			DialupConnectionSettingsForm aForm = new DialupConnectionSettingsForm();
			aForm.Show();
			Assert.Equal("Stub Modem", AppRun.Field<ListBox>(aForm, "modemListBox").Items[0]);
			aForm.Close();
		});
		for (int aScan = 1; aScan <= 2; aScan++)
		{
			// Counts the finished scans before the ticks, so each round needs a scan newer than
			// the last one. Two rounds show that the rescan repeats.
			int aDone = Regex.Matches(ConfiguredApp.Log(), "end refreshData").Count;
			// The main window's timer rescans on every 45th tick.
			AppRun.OnUI(() => { for (int i = 0; i < 45; i++) AppRun.Click(jalsaLor3App.thePrimaryForm, "OnTimerTick"); });
			Assert.True(AppRun.WaitFor(() => Regex.Matches(ConfiguredApp.Log(), "end refreshData").Count > aDone, 10), "scan " + aScan);
		}
	}
}
