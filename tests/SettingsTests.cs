/*
 * Drives the running program's settings dialogs through AppRun, then reloads each store from its
 * file, as a restart does, to check what was written. Press and PressOk queue handlers that open
 * modal dialogs with BeginInvoke. The test thread then finds the new form with Opened and answers
 * message boxes with Message. Handlers that return at once are called through AppRun.OnUI. The
 * tests change the shared program's prefs, config table, bookmarks and actions, and put them back
 * in finally blocks. Dispose closes any forms a failed test left open.
 */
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
/// Bookmarks, login information, post-connect programs and update settings on the running
/// program, read back from their files as a restart reads them.
/// </summary>
public class SettingsTests : IClassFixture<AppRun>, IDisposable
{
	private readonly AppRun mApp;

	public SettingsTests(AppRun iApp)
	{
		mApp = iApp;
	}

	/// <summary>Closes what a failed test left open, so the program can still exit.</summary>
	public void Dispose()
	{
		// Closes forms newest first, so a dialog goes before the form that opened it. The primary
		// form is left open.
		AppRun.OnUI(() => { foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().Where(f => f != jalsaLor3App.thePrimaryForm).ToArray()) f.Close(); });
	}

	/// <summary>Calls a handler that opens a modal dialog, without waiting for it.</summary>
	static void Press(object iForm, string iHandler)
	{
		// Queues the handler on the primary form's UI thread and returns without waiting. This
		// leaves the test thread free to handle the modal dialog the handler opens.
		jalsaLor3App.thePrimaryForm.BeginInvoke(new MethodInvoker(() => AppRun.Click(iForm, iHandler)));
	}

	/// <summary>Taps a dialog's title-bar OK button, without waiting for what it opens.</summary>
	static void PressOk(Form iForm)
	{
		Control aOk = AppRun.Field<Control>(AppRun.Field<sydeTixTitleBar>(iForm, "mTitleBar"), "mOkBtn");
		// OnClick is protected, so it is invoked through reflection. That raises the button's
		// Click as a tap would, queued the same way as Press.
		jalsaLor3App.thePrimaryForm.BeginInvoke(new MethodInvoker(() => typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(aOk, new object[] { EventArgs.Empty })));
	}

	/// <summary>Taps OK, expects the message it refuses with, and the dialog still open.</summary>
	static void RefusedOk(Form iForm, string iMessageKey)
	{
		PressOk(iForm);
		Assert.Equal(ResWrapper.GetString(iMessageKey), Message());
		// WaitFor is true only if the form turns invisible within three seconds, so false means
		// the dialog stayed open.
		Assert.False(AppRun.WaitFor(() => !AppRun.OnUI(() => iForm.Visible), 3), "dialog stays");
	}

	static Form Opened(string iTypeName)
	{
		Form aForm = null;
		// Polls for up to 20 seconds for the most recently opened visible form whose type has the
		// given simple name. The assignment inside the lambda keeps the match so it can be
		// returned.
		Assert.True(AppRun.WaitFor(() => (aForm = AppRun.OnUI(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == iTypeName && f.Visible))) != null, 20), iTypeName);
		return aForm;
	}

	static string Message()
	{
		// Closes the open message box and returns the text held in its private msgbox_text field.
		return AppRun.CloseDialog("MessageBoxForm", f => AppRun.Field<string>(f, "msgbox_text"));
	}

	static T Shown<T>(Func<T> iNew) where T : Form
	{
		// Creates and shows the form on the UI thread, so the form belongs to that thread.
		return AppRun.OnUI(() => { T f = iNew(); f.Show(); return f; });
	}

	/// <summary>The store as a restart loads it from its file.</summary>
	static DataRow[] Saved(BaseConnectData iStore)
	{
		// Uses a fresh store instance, gives it a data set, loads it from its file and returns
		// every row. The rows reflect the file, not the running program's tables.
		iStore.CreateDataSet();
		iStore.Load(true);
		return iStore.GetDataTable().Select();
	}

	static DataTable Config()
	{
		// Returns the running program's own config table, reached through the private mConfigIni
		// and its mMainDT. Tests edit its rows and restore them in finally blocks.
		return AppRun.Field<DataTable>(AppRun.Field<object>(sydeTixData.SiPassData, "mConfigIni"), "mMainDT");
	}

	static void Disconnect()
	{
		// Requires the connected state first, then presses Disconnect and waits for appIdle. Each
		// wait lasts at most 30 seconds.
		Assert.True(AppRun.WaitFor(() => EAppStates.connected.Equals(AppRun.State), 30), "connected");
		AppRun.OnUI(() => AppRun.Click(jalsaLor3App.thePrimaryForm, "disconnectBtn_Click"));
		Assert.True(AppRun.WaitFor(() => EAppStates.appIdle.Equals(AppRun.State), 30), "disconnected");
	}

	[Fact]
	public void SearchResultIsBookmarkedKeptConnectedAndDeleted()
	{
		// Ticks modulo 100000 gives a name such as "SJ 42817", which is unlikely to match a
		// bookmark left by an earlier run.
		string aName = "SJ " + DateTime.Now.Ticks % 100000;
		SearchLocationForm aSearch;
		TreeNode aModem = DialUpTests.Search(out aSearch, "United States", "California", "San Jose", "Modem")[0];
		AppRun.OnUI(() => AppRun.Field<TreeView>(aSearch, "listTreeView").SelectedNode = aModem);
		Press(aSearch, "bookmarkBtn_Click");
		// OK with an empty name is refused and the dialog stays.
		Form aAdd = Opened("AddBookmarkForm");
		AppRun.OnUI(() => AppRun.Field<TextBox>(aAdd, "nameTextBox").Text = "");
		RefusedOk(aAdd, "C0002.NameError");
		// The second try fills in the name and calls okBtn_Click on the same dialog.
		AppRun.CloseDialog("AddBookmarkForm", f => { AppRun.Field<TextBox>(f, "nameTextBox").Text = aName; AppRun.Click(f, "okBtn_Click"); return ""; });
		DialUpTests.Close(aSearch);
		// The bookmark read back from the file carries the San Jose modem entry's PopID.
		Assert.Contains(Saved(new Bookmark()), r => (string)r["ConnectName"] == aName && (string)r["PopID"] == "P100");

		// Connect from Search -> Bookmarks; with no password saved it is asked for.
		DialUpTests.LogIn();
		sydeTixData.SetUserPrefValue("UserPassword", "");
		Press(jalsaLor3App.thePrimaryForm.mMenu, "menuSearchBookmarks_Click");
		Form aList = Opened("BookmarksForm");
		AppRun.OnUI(() => { ListBox l = AppRun.Field<ListBox>(aList, "bookmarkListBox"); l.SelectedIndex = l.FindStringExact(aName); });
		Press(aList, "bookmarkConnectBtn_Click");
		// DialogResult is set before okBtn_Click so that the modal call returns OK.
		AppRun.CloseDialog("EnterPasswordForm", f => { AppRun.Field<TextBox>(f, "passwordTextBox").Text = "secret"; f.DialogResult = DialogResult.OK; AppRun.Click(f, "okBtn_Click"); return ""; });
		Disconnect();
		// The connect wrote the bookmark's number into the device folder's rasentry.txt.
		Assert.Contains("5550100", File.ReadAllText(Path.Combine(mApp.Device, "run", "rasentry.txt")));

		BookmarksForm aBookmarks = Shown(() => new BookmarksForm());
		AppRun.OnUI(() => { ListBox l = AppRun.Field<ListBox>(aBookmarks, "bookmarkListBox"); l.SelectedIndex = l.FindStringExact(aName); });
		Press(aBookmarks, "bookmarkDeleteBtn_Click");
		AppRun.CloseDialog("MessageBoxForm", f => { f.DialogResult = DialogResult.Yes; return ""; });
		DialUpTests.Close(aBookmarks);
		// Deletion is confirmed by reloading the file repeatedly for up to ten seconds.
		Assert.True(AppRun.WaitFor(() => !Saved(new Bookmark()).Any(r => (string)r["ConnectName"] == aName), 10), "deleted");
	}

	[Fact]
	public void WirelessRowsAreFoundBySsidAndEditsAreSaved()
	{
		// Every column is set to "" first, so no field is null. Then SSID, MediaAccessType and
		// ConnectName are set, and the row is stored as bookmark JOES and as a history row.
		DataRow aRow = sydeTixData.GetAllBookmark().NewRow();
		foreach (DataColumn aColumn in aRow.Table.Columns)
			aRow[aColumn] = "";
		// The apostrophe checks that lookups by SSID cope with a quote in the value.
		aRow["SSID"] = "Joe's Cafe";
		aRow["MediaAccessType"] = "0x10";
		aRow["ConnectName"] = "JOES";
		sydeTixData.MakeBookmarkFromCurrentConnectRow(aRow, "JOES");
		sydeTixData.MakeHistoryFromCurrentConnectRow(aRow);
		try
		{
			// A bookmark edited in place, a history row replaced by an edited copy.
			DataRow aBookmark = sydeTixData.getBookMarkDetails("Joe's Cafe");
			aBookmark["WepKey"] = "edited";
			// The bookmark row is replaced at its own index in the bookmark table.
			sydeTixData.ReplaceBookmark(aBookmark, sydeTixData.GetAllBookmark().Rows.IndexOf(aBookmark));
			DataRow aHistory = sydeTixData.getHistoryDetails("Joe's Cafe");
			DataRow aCopy = aHistory.Table.NewRow();
			aCopy.ItemArray = aHistory.ItemArray;
			aCopy["WepKey"] = "edited";
			// The edited copy goes in at the index of the history row it was copied from.
			sydeTixData.ReplaceHistory(aCopy, sydeTixData.GetAllHistory().Rows.IndexOf(aHistory));
			Assert.Contains(Saved(new Bookmark()), r => (string)r["SSID"] == "Joe's Cafe" && (string)r["WepKey"] == "edited");
			Assert.Contains(Saved(new History()), r => (string)r["SSID"] == "Joe's Cafe" && (string)r["WepKey"] == "edited");
		}
		finally
		{
			// Finds the bookmark by ConnectName and deletes it by index. ClearHistory then empties
			// all of the history.
			sydeTixData.DeleteBookmark(sydeTixData.GetAllBookmark().Rows.IndexOf(sydeTixData.GetAllBookmark().Select("ConnectName = 'JOES'")[0]));
			sydeTixData.ClearHistory();
		}
	}

	static LoginInformationForm LogInWith(string iUser, string iDomain)
	{
		LoginInformationForm aForm = Shown(() => new LoginInformationForm());
		AppRun.OnUI(() =>
		{
			AppRun.Field<TextBox>(aForm, "userNameTextBox").Text = iUser;
			ComboBox aDomains = AppRun.Field<ComboBox>(aForm, "domainComboBox");
			// Choosing the last domain item makes the typed domain the one that is saved. The
			// first test reads DomainType back as custom.
			aDomains.SelectedIndex = aDomains.Items.Count - 1;
			AppRun.Field<TextBox>(aForm, "domainTextBox").Text = iDomain;
			AppRun.Field<TextBox>(aForm, "passwordTextBox").Text = "pw1";
			AppRun.Field<CheckBox>(aForm, "savePasswordCheckBox").Checked = true;
		});
		Press(aForm, "okBtn_Click");
		// The wait's outcome is not asserted here; the second test checks DialogResult itself.
		AppRun.WaitFor(() => AppRun.OnUI(() => aForm.DialogResult == DialogResult.OK), 10);
		return aForm;
	}

	[Fact]
	public void LoginInformationIsSavedAndReadBackAfterARestart()
	{
		DialUpTests.Close(LogInWith("bob", "corp.example"));
		UserPrefs aPrefs = new UserPrefs();
		aPrefs.CreateDataSet();
		// A new UserPrefs loaded from its file sees what a restart would see.
		aPrefs.Load(false);
		Assert.Equal(new[] { "bob", "pw1", "custom", "corp.example", "true" },
			new[] { "UserName", "UserPassword", "DomainType", "DomainName", "LoginInfo.SavePasswordCheck" }.Select(l => aPrefs.GetUserPrefValue(l, "")));

		// A configuration without a domain list and without a custom domain.
		DataTable aConfig = Config();
		DataRow aList = aConfig.Select("Label = 'DomainName0'")[0];
		DataRow aEditable = aConfig.Select("Label = 'DomainEditable'")[0];
		// With DomainName0 removed and DomainEditable set to "no", the domain combo box is hidden,
		// and login succeeds with an empty domain.
		aConfig.Rows.Remove(aList);
		aEditable["Value"] = "no";
		try
		{
			LoginInformationForm aForm = LogInWith("carol", "");
			Assert.False(AppRun.OnUI(() => AppRun.Field<ComboBox>(aForm, "domainComboBox").Visible));
			Assert.Equal(DialogResult.OK, AppRun.OnUI(() => aForm.DialogResult));
			DialUpTests.Close(aForm);
			Assert.Equal("carol", sydeTixData.GetUserPrefValue("UserName", ""));
		}
		finally
		{
			// Adds a DomainName0 row holding example.net back. The saved domain is set to list
			// with example.net.
			aConfig.Rows.Add("DomainName0", "example.net");
			aEditable["Value"] = "yes";
			sydeTixData.SetUserPrefValue("DomainType", "list");
			sydeTixData.SetUserPrefValue("DomainName", "example.net");
		}
	}

	static GeneralConnectionSettingsForm Settings(bool iBrowser)
	{
		GeneralConnectionSettingsForm aForm = Shown(() => new GeneralConnectionSettingsForm());
		// Sets the default-browser box from iBrowser. Cleanup passes false, which is why
		// LaunchBrowser later reads "no".
		AppRun.OnUI(() => AppRun.Field<CheckBox>(aForm, "defaultWebBrowserCheckBox").Checked = iBrowser);
		return aForm;
	}

	[Fact]
	public void BrowserAndProgramsRunAfterTheNextConnect()
	{
		GeneralConnectionSettingsForm aSettings = Settings(true);
		Press(aSettings, "addBtn_Click");
		// OK with an empty program is refused and the dialog stays.
		Form aAdd = Opened("AddPostActionForm");
		AppRun.OnUI(() => AppRun.Field<TextBox>(aAdd, "actionDescriptionTextBox").Text = "Notes");
		RefusedOk(aAdd, "C0004.EmptyActionError");
		AppRun.OnUI(() =>
		{
			// With a program and a parameter set, the next connect's post-connect run writes
			// "iexplore.exe after-connect" to opened.txt.
			AppRun.Field<TextBox>(aAdd, "programTextBox").Text = @"\windows\iexplore.exe";
			AppRun.Field<TextBox>(aAdd, "parameterTextBox").Text = "after-connect";
			aAdd.DialogResult = DialogResult.OK;
			AppRun.Click(aAdd, "okBtn_Click");
		});
		Assert.True(AppRun.WaitFor(() => AppRun.OnUI(() => AppRun.Field<ListView>(aSettings, "actionListView").Items.Count) == 1, 10));
		AppRun.OnUI(() => AppRun.Click(aSettings, "okBtn_Click"));
		DialUpTests.Close(aSettings);

		// Legacy programs in the configuration, with a gap in their numbering.
		DataTable aConfig = Config();
		// Adds Action0 and Action2 with no Action1, each as program then parameter separated by a
		// comma. Both must run despite the gap.
		DataRow[] aLegacy = { aConfig.Rows.Add("Action0", @"\windows\iexplore.exe,legacy0"), aConfig.Rows.Add("Action2", @"\windows\iexplore.exe,legacy2") };
		string aOpened = Path.Combine(mApp.Device, "run", "opened.txt");
		try
		{
			DialUpTests.LogIn();
			DialUpTests.ConnectFromSearch();
			Disconnect();
			// "iexplore.exe " with a trailing space is the browser started without a parameter
			// because the browser box was checked. The other three lines are the added program and
			// the two config entries.
			string[] aWanted = { "iexplore.exe ", "iexplore.exe after-connect", "iexplore.exe legacy0", "iexplore.exe legacy2" };
			// Each wanted line must appear in opened.txt within ten seconds.
			Assert.True(AppRun.WaitFor(() => File.Exists(aOpened) && aWanted.All(File.ReadAllLines(aOpened).Contains), 10), "programs run");
		}
		finally
		{
			foreach (DataRow aRow in aLegacy)
				aConfig.Rows.Remove(aRow);
			aSettings = Settings(false);
			AppRun.OnUI(() =>
			{
				// The program added above is item 0. Deleting it and pressing OK saves an empty
				// list with the browser box off.
				AppRun.Field<ListView>(aSettings, "actionListView").Items[0].Selected = true;
				AppRun.Click(aSettings, "deleteBtn_Click");
				AppRun.Click(aSettings, "okBtn_Click");
			});
			DialUpTests.Close(aSettings);
		}
		Assert.Equal("no", sydeTixData.GetConfigValue("LaunchBrowser"));
		Assert.Empty(sydeTixData.GetActionTable(EActionStates.Post, true, true).Rows);

		// Past ten programs, a new one still goes last.
		for (int i = 0; i < 11; i++)
			sydeTixData.ActionAddRow(EActionStates.Post, "Program" + i, @"\windows\iexplore.exe", "", false, true);
		// Rows[10] is the eleventh row added, Program10, which shows the eleventh program went
		// last.
		Assert.Equal("Program10", sydeTixData.GetActionTable(EActionStates.Post, false, true).Rows[10]["Description"]);
		// Deleting index 0 eleven times removes all eleven rows added above.
		for (int i = 0; i < 11; i++)
			sydeTixData.ActionDeleteByIndex(EActionStates.Post, 0, false, true);
	}

	/// <summary>The search preferences as a first search leaves them.</summary>
	static void ResetSearchPrefs()
	{
		// Sets INSTALL for GSM, Wired, Wireless and PHS, TRUE for modem and all countries, and an
		// empty country list.
		foreach (string aType in new[] { "GSM", "Wired", "Wireless", "PHS" })
			sydeTixData.SetUserPrefValue("Preferences.Hardware.Show" + aType, "INSTALL");
		sydeTixData.SetUserPrefValue("Preferences.Hardware.ShowModem", "TRUE");
		sydeTixData.SetUserPrefValue("Preferences.Location.AllCountry", "TRUE");
		sydeTixData.SetUserPrefValue("Preferences.Location.CountryList", "");
	}

	[Fact]
	public void SearchListsOnlyTheChosenCountriesAndAccessTypes()
	{
		ResetSearchPrefs();
		UpdateSettingsForm aForm = Shown(() => new UpdateSettingsForm());
		try
		{
			Func<string, CheckBox> aBox = n => AppRun.Field<CheckBox>(aForm, n);
			// The boxes show what the search lists: INSTALL lists the hardware there.
			Assert.Equal(new[] { true, true, false, false }, AppRun.OnUI(() => new[] { "modemCheckBox", "wirelessCheckBox", "wiredCheckBox", "gsmCheckBox" }.Select(n => aBox(n).Checked).ToArray()));
			AppRun.OnUI(() =>
			{
				// Leaves only wired access chosen and applies it. Tab index 2 holds the country
				// list.
				aBox("installedCheckBox").Checked = aBox("modemCheckBox").Checked = aBox("wirelessCheckBox").Checked = false;
				aBox("wiredCheckBox").Checked = true;
				AppRun.Click(aForm, "hardwareApplyBtn_Click");
				AppRun.Field<TabControl>(aForm, "preferencesTabControl").SelectedIndex = 2;
			});
			ListView aCountries = AppRun.Field<ListView>(aForm, "countryListView");
			// The country list fills after its tab is shown, so the test waits up to 20 seconds
			// for items.
			Assert.True(AppRun.WaitFor(() => AppRun.OnUI(() => aCountries.Visible && aCountries.Items.Count > 0), 20), "countries");
			AppRun.OnUI(() => aBox("allCheckBox").Checked = false);
			// Press is used because the refusal arrives as a modal message box. With All unchecked
			// and no country checked, AllCountry stays TRUE.
			Press(aForm, "countryApplyBtn_Click");
			Assert.Equal(ResWrapper.GetString("E0004.OneCountrySelected"), Message());
			Assert.Equal("TRUE", sydeTixData.GetUserPrefValue("Preferences.Location.AllCountry", ""));
			AppRun.OnUI(() =>
			{
				// Checking United States and applying is accepted with no message box.
				aCountries.Items.Cast<ListViewItem>().Single(i => i.Text == "United States").Checked = true;
				AppRun.Click(aForm, "countryApplyBtn_Click");
			});
			DialUpTests.Close(aForm);

			SearchLocationForm aSearch;
			Assert.Contains(DialUpTests.Search(out aSearch, "United States", "California", "Los Angeles", "Wired"), n => n.Text == "Business Center");
			// The search now shows only the wired node, and the country combo box holds one
			// country.
			Assert.Equal(new[] { "Wired Broadband (1)" }, AppRun.OnUI(() => AppRun.Field<TreeView>(aSearch, "listTreeView").Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray()));
			Assert.Equal(1, AppRun.OnUI(() => AppRun.Field<ComboBox>(aSearch, "countryComboBox").Items.Count));
			DialUpTests.Close(aSearch);
		}
		finally
		{
			ResetSearchPrefs();
		}
	}
}
