/*
 * Builds and manages the application's main menu bar: File, Search and Help, with submenus for
 * updates, connection settings and rescans. The constructor creates every item and then runs a
 * hardware rescan. After that, callers switch items on and off through SetMenuState, DisableMenu
 * and SetMenuStateSearchForm. Click handlers open modal forms or start hardware and update work,
 * and they move the application to a new state through taltaFen.AppStatus. OnDataChange is passed
 * as the completion callback for wireless sniffing.
 */
namespace mivaRen
{
	using System;
	using System.Windows.Forms;

	public class AppMenu
	{
		/// <summary>
		/// Builds the items first and then calls the rescan handler directly, so hardware is
		/// enumerated and the state becomes AppChanged before the menu is ever shown. The handler
		/// ignores its null sender and args.
		/// </summary>
		public AppMenu()
		{
			InitializeComponent();
			this.menuRescanHW_Click(null, null);
		}

		/// <summary>
		/// Returns the same MainMenu instance every time; each enable or disable made later through
		/// this object shows on it.
		/// </summary>
		public MainMenu GetMainMenu()
		{
			return this.appMenu;
		}

		#region Windows Generated Code
		
		/// <summary>
		/// All three top-level menus start disabled, so nothing can be opened until a SetMenuState
		/// call for a state such as Ready re-enables them. Submenus are added in display order, so
		/// Update lists Settings, then Phonebook, then Software, whatever order they are created
		/// in.
		/// </summary>
		public void InitializeComponent()
		{
			this.appMenu = new MainMenu();
			this.menuFile = new MenuItem();
			this.menuSearch = new MenuItem();
			this.menuHelp = new MenuItem();
			this.appMenu.MenuItems.Add(this.menuFile);
			this.appMenu.MenuItems.Add(this.menuSearch);
			this.appMenu.MenuItems.Add(this.menuHelp);

			this.menuFile.Enabled = false;
			this.menuSearch.Enabled = false;
			this.menuHelp.Enabled = false;

			this.menuFileExit = new MenuItem();
			this.menuFileUpdate = new MenuItem();
			this.menuFileDialProperties = new MenuItem();
			this.menuFileConnectionSettings = new MenuItem();
			this.menuFileLoginInformation = new MenuItem();
			this.menuFileRescan = new MenuItem();
			this.menuFile.MenuItems.Add(this.menuFileExit);
			this.menuFile.MenuItems.Add(this.menuFileUpdate);
			this.menuFile.MenuItems.Add(this.menuFileDialProperties);
			this.menuFile.MenuItems.Add(this.menuFileConnectionSettings);
			this.menuFile.MenuItems.Add(this.menuFileLoginInformation);
			this.menuFile.MenuItems.Add(this.menuFileRescan);

			this.menuUpdateSettings = new MenuItem();
			this.menuUpdateSoftware = new MenuItem();
			this.menuUpdatePhonebook = new MenuItem();
			this.menuFileUpdate.MenuItems.Add(this.menuUpdateSettings);
			this.menuFileUpdate.MenuItems.Add(this.menuUpdatePhonebook);
			this.menuFileUpdate.MenuItems.Add(this.menuUpdateSoftware);

			this.menuConnectionGeneral = new MenuItem();
			this.menuConnectionDialup = new MenuItem();
			this.menuConnectionWireless = new MenuItem();
			this.menuFileConnectionSettings.MenuItems.Add(this.menuConnectionGeneral);
			this.menuFileConnectionSettings.MenuItems.Add(this.menuConnectionDialup);
			this.menuFileConnectionSettings.MenuItems.Add(this.menuConnectionWireless);

			this.menuRescanSSID = new MenuItem();
			this.menuRescanHW = new MenuItem();
			
			this.menuFileRescan.MenuItems.Add(this.menuRescanSSID);
			this.menuFileRescan.MenuItems.Add(this.menuRescanHW);
			
			this.menuSearchHistory = new MenuItem();
			this.menuSearchBookmarks = new MenuItem();
			this.menuSearchByLocation = new MenuItem();
			this.menuSearch.MenuItems.Add(this.menuSearchHistory);
			this.menuSearch.MenuItems.Add(this.menuSearchBookmarks);
			this.menuSearch.MenuItems.Add(this.menuSearchByLocation);

			this.menuHelpHelpTopics = new MenuItem();
			this.menuHelpAbout = new MenuItem();
			this.menuHelpTechSupport = new MenuItem();
			this.menuHelpConnectionLog = new MenuItem();
			this.menuHelpOnTheWeb = new MenuItem();
			this.menuHelp.MenuItems.Add(this.menuHelpHelpTopics);
			this.menuHelp.MenuItems.Add(this.menuHelpAbout);
			this.menuHelp.MenuItems.Add(this.menuHelpTechSupport);
			this.menuHelp.MenuItems.Add(this.menuHelpConnectionLog);
			this.menuHelp.MenuItems.Add(this.menuHelpOnTheWeb);

			// set up menu strings
			this.menuFile.Text = VeltaLio.ResWrapper.GetString("M0001.File");
			this.menuSearch.Text = VeltaLio.ResWrapper.GetString("M0002.Search");
			this.menuHelp.Text = VeltaLio.ResWrapper.GetString("M0003.Help");
			
			this.menuFileExit.Text = VeltaLio.ResWrapper.GetString("M0016.Exit");
			this.menuFileUpdate.Text = VeltaLio.ResWrapper.GetString("M0014.Update");
			this.menuFileDialProperties.Text = VeltaLio.ResWrapper.GetString("M0013.DialingProperties");
			this.menuFileConnectionSettings.Text = VeltaLio.ResWrapper.GetString("M0012.ConnectionSettings");
			this.menuFileLoginInformation.Text = VeltaLio.ResWrapper.GetString("M0011.LoginInformation");
			this.menuFileRescan.Text = VeltaLio.ResWrapper.GetString("M0015.Rescan");
			
			this.menuUpdateSettings.Text = VeltaLio.ResWrapper.GetString("M0023.Settings");
			this.menuUpdateSoftware.Text = VeltaLio.ResWrapper.GetString("M0022.Software");
			// remove "software update" for now.
			this.menuUpdateSoftware.Enabled = false;
			this.menuUpdatePhonebook.Text = VeltaLio.ResWrapper.GetString("M0021.PhoneBook");

			this.menuConnectionGeneral.Text = VeltaLio.ResWrapper.GetString("M0121.General");
			this.menuConnectionDialup.Text = VeltaLio.ResWrapper.GetString("M0122.Dialup");
			this.menuConnectionWireless.Text = VeltaLio.ResWrapper.GetString("M0125.Wireless");
			
			this.menuRescanSSID.Text = VeltaLio.ResWrapper.GetString("M0211.SSID");
			this.menuRescanHW.Text = VeltaLio.ResWrapper.GetString("M0212.HW");
			
			this.menuSearchHistory.Text = VeltaLio.ResWrapper.GetString("M0031.History");
			this.menuSearchBookmarks.Text = VeltaLio.ResWrapper.GetString("M0032.Bookmarks");
			this.menuSearchByLocation.Text = VeltaLio.ResWrapper.GetString("M0034.ByLocation");
			
			this.menuHelpHelpTopics.Text = VeltaLio.ResWrapper.GetString("M0031.HelpTopics");
			this.menuHelpAbout.Text = VeltaLio.ResWrapper.GetString("00007.About")
				+ " " + taltaFen.AppHelpers.GetPrivateProfileString("", "ProductName", "sydeTixConnect");
			this.menuHelpTechSupport.Text = VeltaLio.ResWrapper.GetString("M0033.TechnicalSupport");
			this.menuHelpConnectionLog.Text = VeltaLio.ResWrapper.GetString("M0034.ConnectionLog");
			this.menuHelpOnTheWeb.Text = taltaFen.AppHelpers.GetPrivateProfileString("", "AbbrCompanyName", "sydeTix")
				+ " " + VeltaLio.ResWrapper.GetString("FLX001.iPassontheWeb");
		
			// event handlers
			this.menuFileExit.Click += new EventHandler(this.menuFileExit_Click);
			this.menuUpdatePhonebook.Click += new EventHandler(this.menuUpdatePhonebook_Click);
			this.menuUpdateSoftware.Click += new EventHandler(this.menuUpdateSoftware_Click);
			this.menuUpdateSettings.Click += new EventHandler(this.menuUpdateSettings_Click);
			this.menuFileDialProperties.Click += new EventHandler(this.menuFileDialProperties_Click);
			this.menuConnectionGeneral.Click += new EventHandler(this.menuConnectionGeneral_Click);
			this.menuConnectionDialup.Click += new EventHandler(this.menuConnectionDialup_Click);
			this.menuConnectionWireless.Click += new EventHandler(this.menuConnectionWireless_Click);
			this.menuFileLoginInformation.Click += new EventHandler(this.menuFileLoginInformation_Click);
			this.menuRescanSSID.Click += new EventHandler(this.menuRescanSSID_Click);
			this.menuRescanHW.Click += new EventHandler(this.menuRescanHW_Click);	
		
			this.menuSearchHistory.Click += new EventHandler(this.menuSearchHistory_Click);
			this.menuSearchBookmarks.Click += new EventHandler(this.menuSearchBookmarks_Click);
			this.menuSearchByLocation.Click += new EventHandler(this.menuSearchByLocation_Click);
		
			this.menuHelpHelpTopics.Click += new EventHandler(this.menuHelpHelpTopics_Click);		
			this.menuHelpAbout.Click += new EventHandler(this.menuHelpAbout_Click);
			this.menuHelpTechSupport.Click += new EventHandler(this.menuHelpTechSupport_Click);
			this.menuHelpConnectionLog.Click += new EventHandler(this.menuHelpConnectionLog_Click);
			this.menuHelpOnTheWeb.Click += new EventHandler(this.menuHelpOnTheWeb_Click);
		}
		#endregion

		/// <summary>
		/// Matches the taltaFen.NotifyCompletion signature so DoSniff can call it when it finishes;
		/// iFlag is ignored and every completion moves the state to AppChanged.
		/// </summary>
		public void OnDataChange(bool iFlag)
		{
			// should just set state to EAppStates.AppChanged
			taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.AppChanged);
		}

		/// <summary>
		/// Only the three top-level items and the Help submenu are touched. The File and Search
		/// submenu items keep their own Enabled values, so re-enabling a parent later brings back
		/// those earlier states. With iExceptHelp true, Help stays usable but offers only Help
		/// Topics.
		/// </summary>
		public void DisableMenu(bool iExceptHelp)
		{
			this.menuFile.Enabled = false;
			this.menuSearch.Enabled= false;
			if (!iExceptHelp) this.menuHelp.Enabled = false;
			else
			{
				this.menuHelp.Enabled = true;
				this.menuHelpHelpTopics.Enabled = true;
				this.menuHelpAbout.Enabled = false;
				this.menuHelpTechSupport.Enabled = false;
				this.menuHelpConnectionLog.Enabled = false;
				this.menuHelpOnTheWeb.Enabled = false;
			}
		}

		/// <summary>
		/// Each case sets only the items it names, and items it leaves out keep their previous
		/// state. States not listed fall to default and change nothing.
		/// </summary>
		public void SetMenuState(taltaFen.EAppStates iState)
		{
			switch (iState)
			{
				case taltaFen.EAppStates.ViewHardware:
				case taltaFen.EAppStates.ViewHardwareModal:
				case taltaFen.EAppStates.AppChanged:
				{
					// Wireless-only items follow IsWireless and dialup follows IsModem. For
					// example, with a wireless adapter and no modem, SSID rescan and wireless
					// settings are enabled and dialup settings are disabled.
					this.menuRescanSSID.Enabled = HardwareAssembly.HALWrapper.IsWireless();
					this.menuConnectionDialup.Enabled = HardwareAssembly.HALWrapper.IsModem();
					this.menuConnectionWireless.Enabled = this.menuRescanSSID.Enabled;
					break;
				}
				case taltaFen.EAppStates.ViewConnection:
				case taltaFen.EAppStates.ViewConnectionModal:
				{
					// Viewing a connection leaves the menu exactly as it was.
					break;
				}
				// these states disable the menu bar
				case taltaFen.EAppStates.SearchForConnection:
				case taltaFen.EAppStates.EditorUserProfileModal:
				case taltaFen.EAppStates.Startup:
				case taltaFen.EAppStates.Connecting:
				case taltaFen.EAppStates.Disconnecting:
				case taltaFen.EAppStates.GearDown:
				case taltaFen.EAppStates.Abort:
				{
					// The SSID rescan, dialup, wireless, update settings and phonebook items are
					// not set here. They stay out of reach only because their parent menus are
					// disabled.
					this.menuFile.Enabled = false;
					this.menuFileExit.Enabled = false;
					this.menuFileUpdate.Enabled = false;
					this.menuFileDialProperties.Enabled = false;
					this.menuFileConnectionSettings.Enabled = false;
					this.menuConnectionGeneral.Enabled = false;
					this.menuFileLoginInformation.Enabled = false;
					this.menuFileRescan.Enabled = false;
					this.menuRescanHW.Enabled = false;
					this.menuSearch.Enabled = false;
					this.menuSearchHistory.Enabled = false;
					this.menuSearchBookmarks.Enabled = false;
					this.menuSearchByLocation.Enabled = false;
					this.menuHelp.Enabled = false;
					this.menuHelpHelpTopics.Enabled = false;
					this.menuHelpAbout.Enabled = false;
					this.menuHelpTechSupport.Enabled = false;
					this.menuHelpConnectionLog.Enabled = false;
					this.menuHelpOnTheWeb.Enabled = false;
					break;
				}
				// This is the case that restores the phonebook item after its click handler
				// disables it. On the Web stays disabled even here.
				case taltaFen.EAppStates.Ready:
				case taltaFen.EAppStates.SearchForHardware:
				{
					this.menuFile.Enabled = true;
					this.menuFileExit.Enabled = true;
					this.menuFileUpdate.Enabled = true;
					this.menuFileDialProperties.Enabled = true;
					this.menuFileConnectionSettings.Enabled = true;
					this.menuConnectionGeneral.Enabled = true;
					this.menuFileLoginInformation.Enabled = true;
					this.menuFileRescan.Enabled = true;
					this.menuRescanHW.Enabled = true;
					this.menuSearch.Enabled = true;
					this.menuSearchHistory.Enabled = true;
					this.menuSearchBookmarks.Enabled = true;
					this.menuSearchByLocation.Enabled = true;
					this.menuHelp.Enabled = true;
					this.menuHelpHelpTopics.Enabled = true;
					this.menuHelpAbout.Enabled = true;
					this.menuHelpTechSupport.Enabled = true;
					this.menuHelpConnectionLog.Enabled = true;
					this.menuHelpOnTheWeb.Enabled = false;
					this.menuRescanSSID.Enabled = HardwareAssembly.HALWrapper.IsWireless();
					this.menuConnectionDialup.Enabled = HardwareAssembly.HALWrapper.IsModem();
					this.menuConnectionWireless.Enabled = this.menuRescanSSID.Enabled;
					this.menuUpdatePhonebook.Enabled = true;
					break;
				}
				// In these editor states File keeps only Exit and Update, and Help is fully
				// enabled, including On the Web.
				case taltaFen.EAppStates.EditorConnectionSettingsModal:
				case taltaFen.EAppStates.EditorLoginInformationModal:
				{
					this.menuFile.Enabled = true;
					this.menuFileExit.Enabled = true;
					this.menuFileUpdate.Enabled = true;
					this.menuFileDialProperties.Enabled = false;
					this.menuFileConnectionSettings.Enabled = false;
					this.menuConnectionGeneral.Enabled = false;
					this.menuFileLoginInformation.Enabled = false;
					this.menuFileRescan.Enabled = false;
					this.menuRescanHW.Enabled = false;
					this.menuSearch.Enabled = false;
					this.menuSearchHistory.Enabled = false;
					this.menuSearchBookmarks.Enabled = false;
					this.menuSearchByLocation.Enabled = false;
					this.menuHelp.Enabled = true;
					this.menuHelpHelpTopics.Enabled = true;
					this.menuHelpAbout.Enabled = true;
					this.menuHelpTechSupport.Enabled = true;
					this.menuHelpConnectionLog.Enabled = true;
					this.menuHelpOnTheWeb.Enabled = true;
					this.menuUpdatePhonebook.Enabled = true;
					break;
				}
				// While connected, only Exit and Help are left usable, and within Help the
				// connection log and On the Web are turned off.
				case taltaFen.EAppStates.Connected:
				{
					this.menuFile.Enabled = true;
					this.menuFileExit.Enabled = true;
					this.menuFileUpdate.Enabled = false;
					this.menuFileDialProperties.Enabled = false;
					this.menuFileConnectionSettings.Enabled = false;
					this.menuConnectionGeneral.Enabled = false;
					this.menuFileLoginInformation.Enabled = false;
					this.menuFileRescan.Enabled = false;
					this.menuRescanHW.Enabled = false;
					this.menuSearch.Enabled = false;
					this.menuSearchHistory.Enabled = false;
					this.menuSearchBookmarks.Enabled = false;
					this.menuSearchByLocation.Enabled = false;
					this.menuHelp.Enabled = true;
					this.menuHelpHelpTopics.Enabled = true;
					this.menuHelpAbout.Enabled = true;
					this.menuHelpTechSupport.Enabled = true;
					this.menuHelpConnectionLog.Enabled = false;
					this.menuHelpOnTheWeb.Enabled = false;
					break;
				}
				case taltaFen.EAppStates.UpdatePhonebook:
				case taltaFen.EAppStates.UpdateSoftware:
				{
					// Only the phonebook item changes, so a second phonebook update cannot be
					// started while one is running.
					this.menuUpdatePhonebook.Enabled = false;
					break;
				}
				default:
				{
					break;
				}
			}
		}

		/// <summary>
		/// Gives File access to the settings editors but not to Exit, Update or Rescan, and turns
		/// off Search. The wireless and dialup items and the update submenu are not touched.
		/// </summary>
		public void SetMenuStateSearchForm()
		{
			this.menuFile.Enabled = true;
			this.menuFileExit.Enabled = false;
			this.menuFileUpdate.Enabled= false;
			this.menuFileDialProperties.Enabled = true;
			this.menuFileConnectionSettings.Enabled = true;
			this.menuConnectionGeneral.Enabled = true;
			this.menuFileLoginInformation.Enabled = true;
			this.menuFileRescan.Enabled = false;
			this.menuRescanHW.Enabled =  false;
			this.menuSearch.Enabled = false;
			this.menuSearchHistory.Enabled = false;
			this.menuSearchBookmarks.Enabled = false;
			this.menuSearchByLocation.Enabled = false;
			this.menuHelp.Enabled = true;
			this.menuHelpHelpTopics.Enabled = true;
			this.menuHelpAbout.Enabled = true;
			this.menuHelpTechSupport.Enabled = true;
			this.menuHelpConnectionLog.Enabled = true;
			this.menuHelpOnTheWeb.Enabled = false;
		}
		#region Event Handlers

		/// <summary>
		/// The steps run in order. The abort flag is raised first, then the preferences are
		/// written, and only then does GearDown start, so the data is stored before shutdown.
		/// </summary>
		private void menuFileExit_Click(object sender, System.EventArgs e)
		{
			taltaFen.AbortConnect.Abort = true;
			// cleanup the password field if necc
			if (string.Compare(soldeTec.sydeTixData.GetUserPrefValue("LoginInfo.SavePasswordCheck", "false"), "false", true) == 0)
			{
				// The check is case-insensitive, and a missing preference counts as "false". The
				// stored password is kept only when the value is something other than "false",
				// such as "true".
				soldeTec.sydeTixData.SetUserPrefValue("UserPassword", "");
			}
			// send personal SSID etc.
			soldeTec.sydeTixData.SavePersonalWifiDetails();

			taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.GearDown);
		}
	
		private void menuUpdateSettings_Click(object sender, System.EventArgs e)
		{
			// A form shown with ShowDialog is not disposed when it closes, so each handler of this
			// kind calls Dispose itself.
			UpdateSettingsForm f = new UpdateSettingsForm();
			f.ShowDialog();
			f.Dispose();
		}

		private void menuUpdatePhonebook_Click(object sender, System.EventArgs e)
		{
			// Disabled before the update begins so the item cannot be clicked again while it runs.
			// SetMenuState turns it back on for Ready or for the editor states.
			this.menuUpdatePhonebook.Enabled = false;
			ThruputAssembly.Thruput.UpdateData(false);
		}

		private void menuUpdateSoftware_Click(object sender, System.EventArgs e)
		{
			this.menuUpdatePhonebook.Enabled = false;
		}

		private void menuFileDialProperties_Click(object sender, System.EventArgs e)
		{
			// current values
			DialString userDialString = DialString.GetUserPrefDialString();

			// The form edits userDialString by reference, but the values are persisted only when the
			// dialog returns OK. Cancel discards them.
			DialPropertiesForm f = new DialPropertiesForm(ref userDialString);
			if (f.ShowDialog() == DialogResult.OK)
			{
				// save back
				userDialString.SaveToUserPref();
			}
			f.Dispose();
		}

		private void menuConnectionGeneral_Click(object sender, System.EventArgs e)
		{
			GeneralConnectionSettingsForm f = new GeneralConnectionSettingsForm();
			f.ShowDialog();
			f.Dispose();
		}

		private void menuConnectionDialup_Click(object sender, System.EventArgs e)
		{
			DialupConnectionSettingsForm f = new DialupConnectionSettingsForm();
			f.ShowDialog();
			f.Dispose();
		}

		private void menuConnectionWireless_Click(object sender, System.EventArgs e)
		{
			WirelessHardwareSettingsForm f = new WirelessHardwareSettingsForm();
			// no other choice here
			f.ShowDialog();
			// The sniff runs after the dialog closes, whatever result it returns. OnDataChange
			// then sets AppChanged, which makes SetMenuState re-read the wireless and modem
			// checks.
			f.Dispose();
			HardwareAssembly.HALWrapper.DoSniff(new taltaFen.NotifyCompletion(OnDataChange));
		}
		
		private void menuFileLoginInformation_Click(object sender, System.EventArgs e)
		{
			LoginInformationForm f = new LoginInformationForm();
			f.ShowDialog();
			f.Dispose();
		}

		private void menuRescanSSID_Click(object sender, System.EventArgs e)
		{
			// The SearchForHardware state set straight after falls into the same SetMenuState case
			// as Ready, which enables the full menu.
			taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.SSIDRescan);
			taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.SearchForHardware);
			// No handler takes SSIDRescan, so the scan is started here; it reports back through
			// OnDataChange, as after the wireless settings.
			HardwareAssembly.HALWrapper.DoSniff(new taltaFen.NotifyCompletion(OnDataChange));
		}

		private void menuRescanHW_Click(object sender, System.EventArgs e)
		{
			// Hardware is enumerated before AppChanged is raised, so anything reacting to that
			// state sees the new results.
			HardwareAssembly.HALWrapper.EnumerateHardware();
			taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.AppChanged);	
		}

		private void menuSearchHistory_Click(object sender, System.EventArgs e)
		{
			HistoryForm f = new HistoryForm();
			// Only OK moves the application to EditorUserProfileModal, a state in which
			// SetMenuState disables the whole menu bar. Cancel leaves the state unchanged; the
			// bookmarks and location searches below follow the same rule.
			if (f.ShowDialog() == DialogResult.OK)
			{
				taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.EditorUserProfileModal);
			}
			f.Dispose();
		}

		private void menuSearchBookmarks_Click(object sender, System.EventArgs e)
		{
			BookmarksForm f = new BookmarksForm();
			if (f.ShowDialog() == DialogResult.OK)
			{
				taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.EditorUserProfileModal);
			}
			f.Dispose();		
		}

		private void menuSearchByLocation_Click(object sender, System.EventArgs e)
		{
			SearchLocationForm f = new SearchLocationForm();
			if (f.ShowDialog() == DialogResult.OK)
			{
				taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.EditorUserProfileModal);
			}
			f.Dispose();
		}

		private void menuHelpHelpTopics_Click(object sender, System.EventArgs e)
		{
			// Opens the help contents through HelpWrapper, using the "MAIN_CONTENTS" key.
			HelpWrapper.DoHelp("MAIN_CONTENTS"); 
		}
	
		private void menuHelpAbout_Click(object sender, System.EventArgs e)
		{
			AboutForm f = new AboutForm();
			f.ShowDialog();
			f.Dispose();
		}

		private void menuHelpTechSupport_Click(object sender, System.EventArgs e)
		{
			TechnicalSupportForm f = new TechnicalSupportForm();
			f.ShowDialog();
			f.Dispose();
		}

		private void menuHelpConnectionLog_Click(object sender, System.EventArgs e)
		{
			ConnectionLogForm f = new ConnectionLogForm();
			f.ShowDialog();
			f.Dispose();
		}

		private void menuHelpOnTheWeb_Click(object sender, System.EventArgs e)
		{
			string url
				= taltaFen.AppHelpers.GetPrivateProfileString("", "sydeTixHomeUrl", "www.vendor.example");
			// The browser is started with a fixed executable path and the full URL as its
			// argument.
			VeltaLio.Win32.CSharpCreateProcess(@"\windows\iexplore", "http://" + url);
		}

		#endregion

		#region Member variables

		/// <summary>
		/// Built once in InitializeComponent and handed out by GetMainMenu.
		/// </summary>
		private MainMenu appMenu;
		
		/// <summary>
		/// The three top-level menus. Disabling one of them hides every item under it, whatever
		/// Enabled value those items hold.
		/// </summary>
		private MenuItem menuFile;
		private MenuItem menuSearch;
		private MenuItem menuHelp;

		private MenuItem menuFileExit;
		private MenuItem menuFileUpdate;
		private MenuItem menuFileDialProperties;
		private MenuItem menuFileConnectionSettings;
		private MenuItem menuFileLoginInformation;
		private MenuItem menuFileRescan;

		private MenuItem menuSearchHistory;
		private MenuItem menuSearchBookmarks;
		private MenuItem menuSearchByLocation;

		private MenuItem menuHelpHelpTopics;
		private MenuItem menuHelpAbout;
		private MenuItem menuHelpTechSupport;
		private MenuItem menuHelpConnectionLog;
		private MenuItem menuHelpOnTheWeb;

		private MenuItem menuUpdateSettings;
		private MenuItem menuUpdateSoftware;
		private MenuItem menuUpdatePhonebook;

		private MenuItem menuConnectionGeneral;
		private MenuItem menuConnectionDialup;
		private MenuItem menuConnectionWireless;

		private MenuItem menuRescanSSID;
		private MenuItem menuRescanHW;

		#endregion
	}
}
