/*
 * Exercises the running program's Wi-Fi features with a Python gateway script as its web proxy.
 * The Gateway fixture is shared by the class's tests. It starts an AppRun, points
 * MONO_REGISTRY_PATH at the device folder's registry, starts the gateway on a free loopback port
 * and waits for it to accept connections. It then waits for DemoHotspot to be listed and saves
 * user1/secret1 as the login information. The tests click the primary form's handlers on the UI
 * thread and wait on AppRun.State for connected or appIdle.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using AP_GI_1Assembly;
using HardwareAssembly;
using Microsoft.Win32;
using mivaRen;
using soldeTec;
using taltaFen;
using VeltaLio;
using WirelessAssembly;
using Xunit;

/// <summary>
/// The Wi-Fi jobs on the running program (AppRun), with the stand-in hotspot gateway
/// (stubs/gateway.py, accepting user1/secret1) as its web proxy.
/// </summary>
public class WifiTests : IClassFixture<WifiTests.Gateway>
{
	public class Gateway : IDisposable
	{
		public readonly AppRun App = new AppRun();
		readonly Process mGateway;

		public Gateway()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(App.Device, "registry"));
			// Binding a listener to port 0 lets the system choose a free port. That port is read
			// back and released for the gateway script.
			TcpListener aFree = new TcpListener(IPAddress.Loopback, 0);
			aFree.Start();
			int aPort = ((IPEndPoint)aFree.LocalEndpoint).Port;
			aFree.Stop();
			string aScript = Path.Combine(TestData.InstallDir, "..", "stubs", "gateway.py");
			// The script path is passed as $0 to sh -c, and exec replaces the shell, so mGateway
			// is the python process itself and Kill stops it. Standard error is discarded.
			mGateway = Process.Start(new ProcessStartInfo("sh", "-c 'exec python3 \"$0\" " + aPort + " 2>/dev/null' \"" + aScript + "\"") { UseShellExecute = false });
			// Polls for up to ten seconds until a TCP connect succeeds; a refused connect throws
			// SocketException and counts as not yet.
			Assert.True(AppRun.WaitFor(() => { try { new TcpClient("127.0.0.1", aPort).Close(); return true; } catch (SocketException) { return false; } }, 10), "gateway");
			// Sets the process-wide default proxy, so the program's web requests go through the
			// gateway.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + aPort);
			Assert.True(AppRun.WaitFor(() => Listed("DemoHotspot") != null, 20), "listed");
			// File → Login Information.
			sydeTixData.SetUserPrefValue("UserName", "user1");
			sydeTixData.SetUserPrefValue("UserPassword", "secret1");
			sydeTixData.SetUserPrefValue("LoginInfo.SavePasswordCheck", "true");
		}

		public void Dispose()
		{
			// Ends the program first, then stops the gateway and removes the device folder.
			App.Dispose();
			mGateway.Kill();
			mGateway.WaitForExit();
			Directory.Delete(App.Device, true);
		}
	}

	readonly string mDevice;

	public WifiTests(Gateway iGateway)
	{
		mDevice = iGateway.App.Device;
	}

	static PrimaryForm Form { get { return jalsaLor3App.thePrimaryForm; } }

	// A handler that opens a dialog, started without waiting for it.
	static void Open(object iForm, string iHandler)
	{
		// BeginInvoke queues the click on the UI thread and returns at once, so a handler that
		// waits on a modal dialog does not hold up the test.
		Form.BeginInvoke(new System.Action(() => AppRun.Click(iForm, iHandler)));
	}

	static T Dialog<T>() where T : Form
	{
		T aForm = null;
		// Returns the first open form of type T found within ten seconds, or fails with the type's
		// name.
		Assert.True(AppRun.WaitFor(() => (aForm = AppRun.OnUI(() => Application.OpenForms.OfType<T>().FirstOrDefault())) != null, 10), typeof(T).Name);
		return aForm;
	}

	static ListViewItem Listed(string iSSID)
	{
		return AppRun.OnUI(() => AppRun.Field<ListView>(Form, "wirelessListView").Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == iSSID));
	}

	static void Connect(System.Action iClick)
	{
		AppRun.OnUI(iClick);
		Assert.True(AppRun.WaitFor(() => EAppStates.connected.Equals(AppRun.State), 30), "connected");
	}

	static void WaitIdle()
	{
		Assert.True(AppRun.WaitFor(() => EAppStates.appIdle.Equals(AppRun.State), 30), "disconnected");
	}

	static string LastSession()
	{
		string aLog = jalsaLor3App.GetConnectionLogText(jalsaLor3App.GetConnectionLogs()[0]);
		// Keeps only the text from the last connect-attempt marker on, so the checks see just the
		// latest session in the first log.
		return aLog.Substring(aLog.LastIndexOf(ResWrapper.GetString("CL001.AttemptConnect")));
	}

	static void Associate(string iSSID)
	{
		Wireless aRadio = new Wireless();
		BaseDataTable aNetworks = aRadio.GetSSIDList("WLAN1");
		aNetworks.Columns.Add("IsSydeTix");
		// The SSID goes into the filter unquoted, so the names passed here contain no apostrophe.
		// The added IsSydeTix column is set to "Y" on the chosen row before Connect.
		DataRow aNetwork = aNetworks.Select("SSID = '" + iSSID + "'")[0];
		aNetwork["IsSydeTix"] = "Y";
		Assert.True(aRadio.Connect(aNetwork));
	}

	// The personal network as the file holds it.
	static DataRow SavedPersonalNetwork()
	{
		PersonalWiFiData aFile = new PersonalWiFiData();
		aFile.CreateDataSet();
		aFile.Load();
		return aFile.GetPersonalWiFiSSID("OfficeWPA");
	}

	[Fact]
	public void ListsTheNetworksInRangeWithTheirSignalImagesAndRescans()
	{
		// Known hotspots by signal from 6, others from 0, WEP ones from 12; WL23 ends the list at 29.
		Assert.Equal(new[] { 6, 7, 9, 12, 2 }, new[] { "DemoHotspot", "GIHotspot", "NXHotspot", "HomeWEP", "OfficeWPA" }.Select(s => Listed(s).ImageIndex));
		Assert.Equal(30, AppRun.Field<ImageList>(Form, "wirelessImageList").Images.Count);

		// A line added to the device's networks.txt puts a new network in range, which the rescan
		// handler must list within four seconds.
		File.AppendAllText(Path.Combine(mDevice, "networks.txt"), "CafeNet\t-80\t1\t1\t00:1A:2B:00:00:07\n");
		AppRun.OnUI(() => AppRun.Click(Form.mMenu, "menuRescanSSID_Click"));
		Assert.True(AppRun.WaitFor(() => Listed("CafeNet") != null, 4), "rescanned");
	}

	[Theory]
	[InlineData("GIHotspot", "GI.1", "reject", "logout")]
	[InlineData("ITHotspot", "IT.1", "fail", "logout")]
	[InlineData("NXHotspot", "nx.1", "reject", "success")]
	public void EachLoginPluginLogsInAndOutAtItsHotspot(string iSSID, string iAccessProc, string iRejected, string iLoggedOut)
	{
		// Each case tries a wrong password and expects that plugin's reject or fail result, then
		// logs in with the right one. The failed login leaves a code that DescribeFailReason turns
		// into the CF100 text.
		AuthenticationWrapper aPlugin = AuthenticationWrapper.SMakeInstance(TestData.InstallDir);
		Func<string, string> aLogin = iPassword =>
		{
			aPlugin.SetAuthenticator(iAccessProc, "user1@example.net", iPassword);
			aPlugin.APInit();
			return aPlugin.APLogin();
		};
		// An open network has no login page.
		Associate("DemoHotspot");
		Assert.Equal("notapplicable", aLogin("secret1"));

		Associate(iSSID);
		Assert.Equal(iRejected, aLogin("wrong"));
		ConnectionFailureReason.DescribeFailReason(ConnectionFailureReason.FailureCode);
		Assert.Equal(ResWrapper.GetString("CF100.ConnReason"), ConnectionFailureReason.FailureReason);
		Assert.Equal("accept", aLogin("secret1"));
		Assert.Equal(iLoggedOut, aPlugin.APLogout());
		aPlugin.APShutdown();
		// Logged out: the hotspot asks for the login again.
		Assert.Equal("accept", aLogin("secret1"));
		aPlugin.APLogout();
	}

	[Fact]
	public void GisParserReadsRepliesWithAttributesTextEmptyAndNestedElements()
	{
		GISMessageParser aParser = new GISMessageParser();
		// Parse runs on a task with a five-second limit, so a parse that never returns fails the
		// test instead of hanging it.
		Task<bool> aParse = Task.Run(() => aParser.Parse("<WISPAccessGatewayParam><AuthenticationReply>text"
			+ "<MessageType a=\"1\">120</MessageType><Delay/><Extra><Inner>x</Inner></Extra><ResponseCode>50</ResponseCode>"
			+ "</AuthenticationReply></WISPAccessGatewayParam>"));
		Assert.True(aParse.Wait(5000) && aParse.Result, "parsed");
		// Tags are looked up in lower case. The empty Delay element gives "", and the nested Extra
		// element and the leading text leave the other values intact.
		Assert.Equal("120", aParser.GetGISTagValue("messagetype"));
		Assert.Equal("", aParser.GetGISTagValue("delay"));
		Assert.Equal("50", aParser.GetGISTagValue("responsecode"));
	}

	[Fact]
	public void ConnectsToAHotspotAndDisconnectsWhenTheRadioIsSwitchedOff()
	{
		// The Wireless value under the power state key is set to 1 for the connect. Setting it to
		// 0 takes the program back to appIdle with a logout logged, and the value is removed
		// afterwards.
		RegistryKey aPower = Registry.LocalMachine.CreateSubKey(@"System\CurrentControlSet\Control\Power\State");
		aPower.SetValue("Wireless", 1);
		Connect(() => { Listed("GIHotspot").Selected = true; AppRun.Click(Form, "connectBtn_Click"); });
		Assert.Contains(ResWrapper.GetString("CL001.LoggedIn"), LastSession());

		aPower.SetValue("Wireless", 0);
		WaitIdle();
		Assert.Contains(ResWrapper.GetString("CL001.Logout"), LastSession());
		aPower.DeleteValue("Wireless");
	}

	[Fact]
	public void SetsUpConnectsBookmarksAndDeletesAPersonalWpaPskNetwork()
	{
		Open(Form, "customSSIDBtn_Click");
		WirelessSetupForm aSetup = Dialog<WirelessSetupForm>();
		TextBox aKey = AppRun.Field<TextBox>(aSetup, "wepTextBox");
		Connect(() =>
		{
			AppRun.Field<ComboBox>(aSetup, "SSidcomboBox").Text = "OfficeWPA";
			ComboBox aMode = AppRun.Field<ComboBox>(aSetup, "ModeTypecomboBox");
			// The mode item's text is replaced before it is selected, so the saved mode has to
			// come from the selected index and not the shown text.
			aMode.Items[2] = "WPA-PSK (in another language)";
			aMode.SelectedIndex = 2;
			// A five-character key keeps the connect button disabled, while the ten-character key
			// that follows is accepted.
			aKey.Text = "short";
			Assert.False(AppRun.Field<Button>(aSetup, "wirelessSetupConnectBtn").Enabled);
			aKey.Text = "secretkey1";
			AppRun.Click(aSetup, "wirelessSetupConnectBtn_Click");
		});
		Assert.Equal("OfficeWPA", new Wireless().GetCurrentSSID("WLAN1"));
		// Saved at once, under the mode name the code compares with.
		Assert.Equal("WPA-PSK/TKIP", SavedPersonalNetwork()["Mode"]);

		AppRun.OnUI(() => AppRun.Click(Form, "bookmarkBtn_Click"));
		// The bookmark button stores the current connection as a bookmark.
		Assert.True(sydeTixData.DoesBookmarkExist(sydeTixData.GetCurrentConnectRow()));
		AppRun.OnUI(() => AppRun.Click(Form, "disconnectBtn_Click"));
		WaitIdle();

		Open(Form, "customSSIDBtn_Click");
		aSetup = Dialog<WirelessSetupForm>();
		AppRun.OnUI(() => AppRun.Field<ComboBox>(aSetup, "SSidcomboBox").SelectedIndex = 0);
		Open(aSetup, "PersonalWiFiDeleteBtn_Click");
		// Answers Yes to the delete confirmation, returning the result as text because CloseDialog
		// takes a function that yields a value.
		AppRun.CloseDialog("MessageBoxForm", f => (f.DialogResult = DialogResult.Yes).ToString());
		AppRun.OnUI(() => aSetup.Close());
		Assert.True(AppRun.WaitFor(() => SavedPersonalNetwork() == null, 10), "deleted");

		DataTable aBookmarks = sydeTixData.GetAllBookmark();
		// Removes the bookmark made earlier for OfficeWPA directly through the data layer.
		sydeTixData.DeleteBookmark(aBookmarks.Rows.IndexOf(aBookmarks.Select("SSID = 'OfficeWPA'")[0]));

		// A name with a quote is found and deleted like any other.
		sydeTixData.SaveNetWorkSettings(new NetworkSettings { SSID = "Joe's Cafe", Mode = "Open", NetworkKey = "" }, "Joe's Cafe");
		Assert.True(sydeTixData.DoesPersonalWiFiNameExist("Joe's Cafe"));
		Assert.True(sydeTixData.DeletePersonalWiFi("Joe's Cafe"));
		Assert.False(sydeTixData.DoesPersonalWiFiNameExist("Joe's Cafe"));
	}

	[Fact]
	public void WirelessSettingsListTheAdapterWithItsMac()
	{
		Open(Form.mMenu, "menuConnectionWireless_Click");
		WirelessHardwareSettingsForm aSettings = Dialog<WirelessHardwareSettingsForm>();
		AppRun.OnUI(() =>
		{
			Assert.Equal(new object[] { "WLAN1" }, AppRun.Field<ComboBox>(aSettings, "adapterComboBox").Items.Cast<object>());
			Assert.Equal("00:16:6F:12:34:56", AppRun.Field<Label>(aSettings, "macValueLabel").Text);
			AppRun.Click(aSettings, "okBtn_Click");
			aSettings.DialogResult = DialogResult.OK;
		});
		// After OK, the data layer reports WLAN1 as the chosen wireless adapter.
		Assert.Equal("WLAN1", HALWrapper.GetWirelessAdapter());
	}
}
