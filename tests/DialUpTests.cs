using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using mivaRen;
using soldeTec;
using taltaFen;
using VeltaLio;
using Xunit;

/// <summary>
/// Dial-up jobs on the running program and the stand-in modem: search, dialing properties, modem
/// choice, connect, disconnect, history, connection log, a failed dial.
/// </summary>
public class DialUpTests : IClassFixture<AppRun>
{
	private readonly AppRun mApp;

	public DialUpTests(AppRun iApp)
	{
		mApp = iApp;
	}

	/// <summary>
	/// Returns the first item whose column holds the value, or -1 when none does; Choose reads -1
	/// as not listed yet.
	/// </summary>
	static int Index(ComboBox iCombo, string iColumn, string iValue)
	{
		for (int i = 0; i < iCombo.Items.Count; i++)
			if ((string)((DataRowView)iCombo.Items[i])[iColumn] == iValue)
				return i;
		return -1;
	}

	static void Choose(Form iForm, string iCombo, string iColumn, string iValue)
	{
		ComboBox aCombo = AppRun.Field<ComboBox>(iForm, iCombo);
		// Polls for up to 20 seconds until the value is listed, reading the items through OnUI on
		// the form's own thread.
		Assert.True(AppRun.WaitFor(() => AppRun.OnUI(() => Index(aCombo, iColumn, iValue)) >= 0, 20), iValue);
		AppRun.OnUI(() => { if (aCombo.SelectedIndex != Index(aCombo, iColumn, iValue)) aCombo.SelectedIndex = Index(aCombo, iColumn, iValue); });
	}

	/// <summary>Opens the search, picks the place and returns the access points listed under the type.</summary>
	internal static TreeNode[] Search(out SearchLocationForm oForm, string iCountry, string iRegion, string iCity, string iType)
	{
		// An out parameter cannot be used inside a lambda, so the form built on the UI thread goes
		// to aForm and oForm together.
		SearchLocationForm aForm = oForm = AppRun.OnUI(() => { SearchLocationForm f = new SearchLocationForm(); f.Show(); return f; });
		Choose(aForm, "countryComboBox", "CountryName", iCountry);
		// A null region skips the region box, for a country whose single region is searched
		// without a choice.
		if (iRegion != null)
			Choose(aForm, "regionComboBox", "Name", iRegion);
		Choose(aForm, "cityComboBox", "Name", iCity);
		TreeView aTree = AppRun.Field<TreeView>(aForm, "listTreeView");
		TreeNode aType = null;
		AppRun.WaitFor(() => (aType = AppRun.OnUI(() => aTree.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text.StartsWith(iType)))) != null, 20);
		// Access points sit two levels below the type node, so the children of its children are
		// returned. If no type node appears within 20 seconds, the result is empty and the
		// caller's Contains fails rather than throwing.
		return aType == null ? new TreeNode[0] : AppRun.OnUI(() => aType.Nodes.Cast<TreeNode>().SelectMany(c => c.Nodes.Cast<TreeNode>()).ToArray());
	}

	internal static void Close(Form iForm)
	{
		AppRun.OnUI(() => iForm.Close());
	}

	[Fact]
	public void SearchListsTheAccessPointsOfTheChosenPlace()
	{
		SearchLocationForm aForm;
		// A country with a single region searches that region.
		Assert.Contains(Search(out aForm, "Germany", null, "Berlin", "Modem"), n => n.Text == "30 5550100");
		Close(aForm);
		// A city whose name holds an apostrophe.
		Assert.Contains(Search(out aForm, "United States", "Idaho", "Coeur d'Alene", "Modem"), n => n.Text == "208 5550142");
		Close(aForm);
		// A phonebook row with a blank city stands for every city of its region.
		Assert.Contains(Search(out aForm, "United States", "California", "San Jose", "Wireless"), n => n.Text.Contains("Demo Cafe"));
		Close(aForm);
	}

	[Fact]
	public void DialingPropertiesAndTheModemChoiceAreSaved()
	{
		// Both dialogs are created, filled and confirmed on the UI thread through their private OK
		// handlers.
		AppRun.OnUI(() =>
		{
			DialString aDial = DialString.GetUserPrefDialString();
			DialPropertiesForm aForm = new DialPropertiesForm(ref aDial);
			AppRun.Field<TextBox>(aForm, "outsideLineTextBox").Text = "9";
			AppRun.Field<CheckBox>(aForm, "sameLocationCheckBox").Checked = false;
			AppRun.Field<TextBox>(aForm, "fromAreaCodeTextBox").Text = "212";
			AppRun.Click(aForm, "okBtn_Click");
			aForm.Dispose();
			// Only SaveToUserPref stores the edited dial string, and GetUserPrefDialString reads
			// it back below.
			aDial.SaveToUserPref();

			DialupConnectionSettingsForm aSettings = new DialupConnectionSettingsForm();
			aSettings.Show();
			AppRun.Field<ListBox>(aSettings, "modemListBox").SelectedIndex = 0;
			AppRun.Click(aSettings, "okBtn_Click");
			aSettings.Close();
		});
		DialString aSaved = DialString.GetUserPrefDialString();
		Assert.Equal(new object[] { "9", false, "212" }, new object[] { aSaved.OutsideLine, aSaved.LocationSame, aSaved.FromAreacode });
		foreach (string aType in new[] { "Modem", "GSM", "PHS" })
			Assert.Equal("Hayes Compatible on COM1:", sydeTixData.GetUserPrefValue("DialConnectionSettings." + aType + ".ModemName", ""));
	}

	internal static void LogIn()
	{
		sydeTixData.SetUserPrefValue("UserName", "alice");
		sydeTixData.SetUserPrefValue("UserPassword", "secret");
		sydeTixData.SetUserPrefValue("LoginInfo.SavePasswordCheck", "true");
		sydeTixData.SetUserPrefValue("DialConnectionSettings.Modem.ModemName", "Hayes Compatible on COM1:");
		sydeTixData.SetUserPrefValue("DialConnectionSettings.Modem.ModemType", "modem");
	}

	/// <summary>Connects from the search's San Jose modem, as its Connect button and the main window do.</summary>
	internal static void ConnectFromSearch()
	{
		SearchLocationForm aForm;
		TreeNode aModem = Search(out aForm, "United States", "California", "San Jose", "Modem")[0];
		AppRun.OnUI(() => { AppRun.Field<TreeView>(aForm, "listTreeView").SelectedNode = aModem; AppRun.Click(aForm, "connectBtn_Click"); });
		Assert.Equal(DialogResult.OK, AppRun.OnUI(() => aForm.DialogResult));
		Close(aForm);
		// After the search closes with OK, the establish-connect state is posted on the status bus
		// to start the connection.
		AppStatus.SSetAppState(EAppStates.eEstablishConnect);
	}

	[Fact]
	public void ConnectsDisconnectsAndConnectsAgainFromHistory()
	{
		LogIn();
		ConnectFromSearch();
		Assert.True(AppRun.WaitFor(() => EAppStates.connected.Equals(AppRun.State), 30), "connected");
		// The run/rasentry.txt file in the device copy must hold the San Jose number that was
		// dialed.
		Assert.Contains("5550100", File.ReadAllText(Path.Combine(mApp.Device, "run", "rasentry.txt")));
		AppRun.OnUI(() => AppRun.Click(jalsaLor3App.thePrimaryForm, "disconnectBtn_Click"));
		Assert.True(AppRun.WaitFor(() => EAppStates.appIdle.Equals(AppRun.State), 30), "disconnected");

		HistoryForm aHistory = AppRun.OnUI(() => new HistoryForm());
		AppRun.OnUI(() =>
		{
			aHistory.Show();
			AppRun.Field<ListBox>(aHistory, "historyListBox").SelectedIndex = 0;
		});
		// Without a modem the dial-up row is refused, and the buttons stay usable.
		sydeTixData.SetUserPrefValue("DialConnectionSettings.Modem.ModemName", "");
		// BeginInvoke returns at once, while Invoke would wait for the handler to finish. This
		// leaves the test thread free to close the message box that the refused row opens.
		aHistory.BeginInvoke(new System.Action(() => AppRun.Click(aHistory, "historyConnectBtn_Click")));
		AppRun.CloseDialog("MessageBoxForm", f => f.Text);
		// After the refusal the Connect button must still be enabled, so the row can be connected
		// once LogIn restores the modem.
		Assert.True(AppRun.OnUI(() => AppRun.Field<Button>(aHistory, "historyConnectBtn").Enabled));
		LogIn();
		AppRun.OnUI(() =>
		{
			AppRun.Click(aHistory, "historyConnectBtn_Click");
			Assert.Equal(DialogResult.OK, aHistory.DialogResult);
			aHistory.Close();
		});
		AppStatus.SSetAppState(EAppStates.eEstablishConnect);
		Assert.True(AppRun.WaitFor(() => EAppStates.connected.Equals(AppRun.State), 30), "connected again");
		AppRun.OnUI(() => AppRun.Click(jalsaLor3App.thePrimaryForm, "disconnectBtn_Click"));
		Assert.True(AppRun.WaitFor(() => EAppStates.appIdle.Equals(AppRun.State), 30), "disconnected again");

		string aLog = string.Join("", jalsaLor3App.GetConnectionLogs().Select(jalsaLor3App.GetConnectionLogText));
		Assert.Contains(ResWrapper.GetString("CL001.LoggedIn"), aLog);
		Assert.Contains(ResWrapper.GetString("CL001.Disconnecting"), aLog);
		Assert.Contains(Directory.GetFiles(Path.Combine(AppHelpers.GetDataDir(), "SQMData")), f => File.ReadAllText(f).Contains("10.64.3.17"));
	}

	[Fact]
	public void FailedDialShowsTheRasErrorAndReturnsToReady()
	{
		string aDial = Path.Combine(mApp.Device, "dial.txt");
		string aResult = File.ReadAllText(aDial);
		File.WriteAllText(aDial, "678\t0.0.0.0\t0\n");
		try
		{
			LogIn();
			ConnectFromSearch();
			// ErrorForm and the program's own message box open one over the other; a dialog closes
			// only once it is on top, as a user closes them.
			Form[] aDialogs = null;
			Assert.True(AppRun.WaitFor(() => (aDialogs = AppRun.OnUI(() => Application.OpenForms.Cast<Form>().Where(f => f.Visible && (f is ErrorForm || f.GetType().Name == "MessageBoxForm")).ToArray())).Length == 2, 30), "dialogs");
			Assert.Equal(ResWrapper.GetString("E0004.RASPhoneNumberError") + "678", AppRun.OnUI(() => AppRun.Field<TextBox>(aDialogs.OfType<ErrorForm>().Single(), "errorTextBox").Text));
			// Closing in reverse order of OpenForms takes the top dialog first; the loop retries
			// until none is visible.
			Assert.True(AppRun.WaitFor(() => AppRun.OnUI(() => { foreach (Form f in aDialogs.Reverse().Where(f => f.Visible)) f.Close(); return !aDialogs.Any(f => f.Visible); }), 20), "closed");
			Assert.True(AppRun.WaitFor(() => EAppStates.appIdle.Equals(AppRun.State), 30), "ready");
		}
		finally
		{
			// Putting the original result back lets later dials in the shared fixture succeed.
			File.WriteAllText(aDial, aResult);
		}
	}
}
