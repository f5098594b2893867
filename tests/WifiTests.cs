using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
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
/// The Wi-Fi jobs in the program started to its ready state on a copy of the stand-in device, with
/// the stand-in hotspot gateway (stubs/gateway.py, accepting user1/secret1) as its web proxy.
/// </summary>
public class WifiTests : IClassFixture<WifiTests.Program>
{
	public class Program : IDisposable
	{
		public readonly string Device = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		readonly Process mGateway;
		readonly Thread mApp;

		public Program()
		{
			string aStubs = Path.Combine(TestData.InstallDir, "..", "stubs");
			Directory.CreateDirectory(Device);
			foreach (string aFile in Directory.GetFiles(Path.Combine(aStubs, "device")))
				File.Copy(aFile, Path.Combine(Device, Path.GetFileName(aFile)));
			Environment.SetEnvironmentVariable("STUB_DEVICE", Device);
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Device, "registry"));
			TcpListener aFree = new TcpListener(IPAddress.Loopback, 0);
			aFree.Start();
			int aPort = ((IPEndPoint)aFree.LocalEndpoint).Port;
			aFree.Stop();
			mGateway = Process.Start(new ProcessStartInfo("sh", "-c 'exec python3 \"$0\" " + aPort + " 2>/dev/null' \"" + Path.Combine(aStubs, "gateway.py") + "\"") { UseShellExecute = false });
			Assert.True(StartupTests.WaitFor(() => { try { new TcpClient("127.0.0.1", aPort).Close(); return true; } catch (SocketException) { return false; } }, 10), "gateway");
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + aPort);

			ThreadMgr.SThreadMgr = null;
			mApp = new Thread(() => typeof(jalsaLor3App).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
			mApp.Start();
			Assert.True(StartupTests.WaitFor(() => EAppStates.appIdle.Equals(StartupTests.State()) && Listed("DemoHotspot") != null, 60), "ready");
			// File → Login Information.
			sydeTixData.SetUserPrefValue("UserName", "user1");
			sydeTixData.SetUserPrefValue("UserPassword", "secret1");
			sydeTixData.SetUserPrefValue("LoginInfo.SavePasswordCheck", "true");
		}

		public void Dispose()
		{
			AppStatus.SSetAppState(EAppStates.GearDown);
			mApp.Join(60000);
			mGateway.Kill();
			mGateway.WaitForExit();
			Environment.SetEnvironmentVariable("STUB_DEVICE", null);
			Directory.Delete(Device, true);
		}
	}

	readonly Program mProgram;

	public WifiTests(Program iProgram)
	{
		mProgram = iProgram;
	}

	static PrimaryForm Form { get { return jalsaLor3App.thePrimaryForm; } }

	static T Field<T>(object iObject, string iName)
	{
		return (T)iObject.GetType().GetField(iName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(iObject);
	}

	static object OnUI(Func<object> iCall)
	{
		return Form.Invoke(iCall);
	}

	// A form's handler, run on the window's thread; without waiting when it opens a dialog.
	static void Click(object iForm, string iHandler, bool iWait = true)
	{
		System.Action aCall = () => iForm.GetType().GetMethod(iHandler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(iForm, new object[] { null, EventArgs.Empty });
		if (iWait)
			Form.Invoke(aCall);
		else
			Form.BeginInvoke(aCall);
	}

	static T OpenDialog<T>() where T : Form
	{
		T aForm = null;
		Assert.True(StartupTests.WaitFor(() => (aForm = (T)OnUI(() => Application.OpenForms.OfType<T>().FirstOrDefault())) != null, 10), typeof(T).Name);
		return aForm;
	}

	static ListViewItem Listed(string iSSID)
	{
		return (ListViewItem)OnUI(() => Field<ListView>(Form, "wirelessListView").Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == iSSID));
	}

	static void Connect(System.Action iClick)
	{
		iClick();
		Assert.True(StartupTests.WaitFor(() => EAppStates.connected.Equals(StartupTests.State()), 30), "connected");
	}

	static string LastSession()
	{
		string aLog = jalsaLor3App.GetConnectionLogText(jalsaLor3App.GetConnectionLogs()[0]);
		return aLog.Substring(aLog.LastIndexOf(ResWrapper.GetString("CL001.AttemptConnect")));
	}

	static void Associate(string iSSID)
	{
		Wireless aRadio = new Wireless();
		BaseDataTable aNetworks = aRadio.GetSSIDList("WLAN1");
		aNetworks.Columns.Add("IsSydeTix");
		DataRow aNetwork = aNetworks.Select("SSID = '" + iSSID + "'")[0];
		aNetwork["IsSydeTix"] = "Y";
		Assert.True(aRadio.Connect(aNetwork));
	}

	[Fact]
	public void ListsTheNetworksInRangeWithTheirSignalImagesAndRescans()
	{
		// Known hotspots by signal from 6, others from 0, WEP ones from 12; WL23 ends the list at 29.
		Assert.Equal(new[] { 6, 7, 9, 12, 2 }, new[] { "DemoHotspot", "GIHotspot", "NXHotspot", "HomeWEP", "OfficeWPA" }.Select(s => Listed(s).ImageIndex));
		Assert.Equal(30, Field<ImageList>(Form, "wirelessImageList").Images.Count);

		File.AppendAllText(Path.Combine(mProgram.Device, "networks.txt"), "CafeNet\t-80\t1\t1\t00:1A:2B:00:00:07\n");
		Click(Form.mMenu, "menuRescanSSID_Click");
		Assert.True(StartupTests.WaitFor(() => Listed("CafeNet") != null, 4), "rescanned");
	}

	[Theory]
	[InlineData("GIHotspot", "GI.1", "reject", "logout")]
	[InlineData("ITHotspot", "IT.1", "fail", "logout")]
	[InlineData("NXHotspot", "nx.1", "reject", "success")]
	public void EachLoginPluginLogsInAndOutAtItsHotspot(string iSSID, string iAccessProc, string iRejected, string iLoggedOut)
	{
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
		Task<bool> aParse = Task.Run(() => aParser.Parse("<WISPAccessGatewayParam><AuthenticationReply>text"
			+ "<MessageType a=\"1\">120</MessageType><Delay/><Extra><Inner>x</Inner></Extra><ResponseCode>50</ResponseCode>"
			+ "</AuthenticationReply></WISPAccessGatewayParam>"));
		Assert.True(aParse.Wait(5000) && aParse.Result, "parsed");
		Assert.Equal("120", aParser.GetGISTagValue("messagetype"));
		Assert.Equal("", aParser.GetGISTagValue("delay"));
		Assert.Equal("50", aParser.GetGISTagValue("responsecode"));
	}

	[Fact]
	public void ConnectsToAHotspotAndDisconnectsWhenTheRadioIsSwitchedOff()
	{
		RegistryKey aPower = Registry.LocalMachine.CreateSubKey(@"System\CurrentControlSet\Control\Power\State");
		aPower.SetValue("Wireless", 1);
		Connect(() => { OnUI(() => Listed("GIHotspot").Selected = true); Click(Form, "connectBtn_Click"); });
		Assert.Contains(ResWrapper.GetString("CL001.LoggedIn"), LastSession());

		aPower.SetValue("Wireless", 0);
		Assert.True(StartupTests.WaitFor(() => EAppStates.appIdle.Equals(StartupTests.State()), 30), "disconnected");
		Assert.Contains(ResWrapper.GetString("CL001.Logout"), LastSession());
		aPower.DeleteValue("Wireless");
	}

	[Fact]
	public void SetsUpConnectsBookmarksAndDeletesAPersonalWpaPskNetwork()
	{
		Click(Form, "customSSIDBtn_Click", false);
		WirelessSetupForm aSetup = OpenDialog<WirelessSetupForm>();
		Connect(() => OnUI(() =>
		{
			Field<ComboBox>(aSetup, "SSidcomboBox").Text = "OfficeWPA";
			ComboBox aMode = Field<ComboBox>(aSetup, "ModeTypecomboBox");
			aMode.Items[2] = "WPA-PSK (in another language)";
			aMode.SelectedIndex = 2;
			Field<TextBox>(aSetup, "wepTextBox").Text = "short";
			Assert.False(Field<Button>(aSetup, "wirelessSetupConnectBtn").Enabled);
			Field<TextBox>(aSetup, "wepTextBox").Text = "secretkey1";
			Click(aSetup, "wirelessSetupConnectBtn_Click");
			return null;
		}));
		Assert.Equal("OfficeWPA", new Wireless().GetCurrentSSID("WLAN1"));
		// Saved at once, under the mode name the code compares with.
		Assert.Equal("WPA-PSK/TKIP", SavedPersonalNetwork()["Mode"]);

		Click(Form, "bookmarkBtn_Click");
		Assert.True(sydeTixData.DoesBookmarkExist(sydeTixData.GetCurrentConnectRow()));
		Click(Form, "disconnectBtn_Click");
		Assert.True(StartupTests.WaitFor(() => EAppStates.appIdle.Equals(StartupTests.State()), 30), "disconnected");

		Click(Form, "customSSIDBtn_Click", false);
		aSetup = OpenDialog<WirelessSetupForm>();
		OnUI(() => Field<ComboBox>(aSetup, "SSidcomboBox").SelectedIndex = 0);
		Click(aSetup, "PersonalWiFiDeleteBtn_Click", false);
		Form aConfirm = null;
		Assert.True(StartupTests.WaitFor(() => (aConfirm = (Form)OnUI(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm"))) != null, 10), "confirm");
		OnUI(() => aConfirm.DialogResult = DialogResult.Yes);
		OnUI(() => aSetup.DialogResult = DialogResult.Cancel);
		Assert.True(StartupTests.WaitFor(() => SavedPersonalNetwork() == null, 10), "deleted");

		DataTable aBookmarks = sydeTixData.GetAllBookmark();
		sydeTixData.DeleteBookmark(aBookmarks.Rows.IndexOf(aBookmarks.Select("SSID = 'OfficeWPA'")[0]));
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
	public void WirelessSettingsListTheAdapterWithItsMac()
	{
		Click(Form.mMenu, "menuConnectionWireless_Click", false);
		WirelessHardwareSettingsForm aSettings = OpenDialog<WirelessHardwareSettingsForm>();
		OnUI(() =>
		{
			Assert.Equal(new object[] { "WLAN1" }, Field<ComboBox>(aSettings, "adapterComboBox").Items.Cast<object>());
			Assert.Equal("00:16:6F:12:34:56", Field<Label>(aSettings, "macValueLabel").Text);
			Click(aSettings, "okBtn_Click");
			return aSettings.DialogResult = DialogResult.OK;
		});
		Assert.Equal("WLAN1", HALWrapper.GetWirelessAdapter());
	}
}
