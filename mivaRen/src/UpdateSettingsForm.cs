/*
 * Shows a three-tab settings form for the automatic update check, hardware type filters and a
 * country filter. It reads user preference strings on Load and writes each tab's values back when
 * that tab's Apply button is pressed. The country list loads in steps: the constructor posts a
 * trigger to a message queue, and the queue handler drives a small state machine that fetches the
 * country table and fills the list view in batches, posting a new trigger after each batch until
 * every row is in. While loading, a working label stands in for the list, and the location Apply
 * returns early until the list is visible. On every size change, the design-time rectangles
 * recorded at construction are rescaled by the ratio of the screen working area to a fixed
 * reference size.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using taltaFen;
using soldeTec;
using HelpAssembly;
using VeltaLio;

namespace mivaRen
{
    public class UpdateSettingsForm : System.Windows.Forms.Form
    {
#region Controls
        /// <summary>
        /// Each CountriesFound message adds at most this many rows to the country list before the
        /// next batch is posted.
        /// </summary>
        private int mIncrement = 20;
        /// <summary>
        /// Reference width and height that OnResize divides the screen working area by to get its
        /// scale ratios.
        /// </summary>
        private const float nOriginalWidth = 240;
        private const float nOriginalHeight = 294;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TabControl preferencesTabControl;

        //Prefs 1
        private System.Windows.Forms.TabPage generalTabPage;
        private System.Windows.Forms.CheckBox autoUpdateCheckBox;
        private System.Windows.Forms.Label autoCheckUpdateLabel;
        private System.Windows.Forms.Button generalApplyBtn;

        //Prefs 2
        private System.Windows.Forms.TabPage hardwareTabPage;
        private System.Windows.Forms.Label hardwareLabel;
        private System.Windows.Forms.CheckBox modemCheckBox;
        private System.Windows.Forms.CheckBox gsmCheckBox;
        private System.Windows.Forms.CheckBox wiredCheckBox;
        private System.Windows.Forms.CheckBox wirelessCheckBox;
        private System.Windows.Forms.CheckBox phsCheckBox;
        private System.Windows.Forms.Button hardwareApplyBtn;
        /// <summary>
        /// When checked, Apply stores "INSTALL" for every hardware key, so the detected hardware
        /// decides what is shown.
        /// </summary>
        private System.Windows.Forms.CheckBox installedCheckBox;
        private System.Windows.Forms.CheckBox allCheckBox;

        //Prefs 3
        private System.Windows.Forms.TabPage locationTabPage;
        private System.Windows.Forms.Label locationCountryLabel;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        /// <summary>
        /// Shows one checkable item per country table row, added in row order, so item i always
        /// pairs with row i.
        /// </summary>
        private System.Windows.Forms.ListView countryListView;
        /// <summary>
        /// Shown in place of the country list while UpdateUIView reports an Inactive or Preparing
        /// state.
        /// </summary>
        private System.Windows.Forms.Label workingLabel;
        private System.Windows.Forms.Button countryApplyBtn;
#endregion Controls

        /// <summary>
        /// Values for mUIState, compared only for equality in switches. OnPreferencesFormEvent
        /// moves between the first four, and cancelBtn_Click sets Exiting.
        /// </summary>
        private const int kState_Inactive = 0;
        private const int kState_Preparing = 1;
        private const int kState_PreparingLV = 2;
        private const int kState_Ready = 3;
        private const int kState_Exiting = 4;

        /// <summary>
        /// Trigger strings carried as the first element of each queued message and matched by
        /// string equality in OnPreferencesFormEvent.
        /// </summary>
        private const string kTrigger_LoadCountries = "loadcountries";
        private const string kTrigger_CountriesFound = "countiesfound";
        private const string kTrigger_ListViewFilled = "listviewfilled";

        /// <summary>
        /// Preference keys. Hardware keys hold "INSTALL", "TRUE" or "FALSE", the country list key
        /// holds comma-separated ISO codes, and the other two hold "TRUE" or "FALSE".
        /// </summary>
        private const string kPrefHardwareShowModemKey = "Preferences.Hardware.ShowModem";
        private const string kPrefHardwareShowGSMKey = "Preferences.Hardware.ShowGSM";
        private const string kPrefHardwareShowWiredKey = "Preferences.Hardware.ShowWired";
        private const string kPrefHardwareShowWirelessKey = "Preferences.Hardware.ShowWireless";
        private const string kPrefHardwareShowPHSKey = "Preferences.Hardware.ShowPHS";
        private const string kPrefLocationAllCountryKey = "Preferences.Location.AllCountry";
        private const string kPrefLocationCountryListKey = "Preferences.Location.CountryList";
        private const string kPrefUpdateAutoCheckKey = "Update.Settings.AutoCheck";

        private taltaFen.sydeTixTitleBar mTitleBar;
        private AppMenu mMenu;

        private VeltaLio.MessageQueue mMessageQueue;

        /// <summary>
        /// Lock that serialises the state transitions in OnPreferencesFormEvent.
        /// </summary>
        private object mOnPreferencesFormEventLock;
        private int mUIState;

        /// <summary>
        /// Country table read by its CountryName and CountryISOCode columns; it stays null until
        /// causeGetCountries or populateCountryListView fills it.
        /// </summary>
        private System.Data.DataTable mCountryDT;
        /// <summary>
        /// Row index where the next batch begins; populateCountryListView advances it after each
        /// partial batch.
        /// </summary>
        private int mCurrentStart;

        /// <summary>
        /// Design-time bounds of each control, filled in MyInitializeComponent; OnResize always
        /// scales from these, never from current bounds.
        /// </summary>
        private Dictionary<Control, Rectangle> ControlInitalRegion = new Dictionary<Control, Rectangle>();
        /// <summary>
        /// Zero start values mean the first resize to a non-zero size always rescales.
        /// </summary>
        private int lastHeigh = 0; 
        private int lastWidth = 0;

        /// <summary>
        /// Static, so it is shared by every instance of this form; OnClose clears it.
        /// </summary>
        private static bool bFormCreated = false;
        public UpdateSettingsForm()
        {
            //
            // Required for Windows Form Designer support
            //
            MyInitializeComponent();

            // The menu is built from AppMenu and then disabled for as long as this form holds it.
            mMenu = new AppMenu();
            Menu = mMenu.GetMainMenu();
            mMenu.DisableMenu(true);

            // The state is set to Inactive before any message is posted, so the LoadCountries
            // trigger posted at the end is accepted.
            mUIState = kState_Inactive;
            mOnPreferencesFormEventLock = new object();

            // The title bar is built here and later used by OnPaint and OnResize, so it must exist
            // before either runs with bFormCreated set.
            mTitleBar = new sydeTixTitleBar(this);
            mTitleBar.initializeTitle(jalsaLor3App.GetProductString(), ResWrapper.GetString("00017.UpdateSettings"));
            mTitleBar.initializeHelpButton(
                ResWrapper.GetImage(ResWrapper.GetString("BG000.HelpBtnImage")),
                new System.EventHandler(helpBtn_Click));
            mTitleBar.initializeCancelButton(
                ResWrapper.GetImage(ResWrapper.GetString("BG000.CancelBtnImage")),
                new System.EventHandler(cancelBtn_Click));

            workingLabel.Text = ResWrapper.GetString("00003.Working");
            generalTabPage.Text = ResWrapper.GetString("00017.GeneralTab");
            generalApplyBtn.Text = ResWrapper.GetString("00017.ApplyBtn");
            hardwareTabPage.Text = ResWrapper.GetString("00017.HardwareTab");
            installedCheckBox.Text = ResWrapper.GetString("00017.InstalledHardware");
            hardwareApplyBtn.Text = ResWrapper.GetString("00017.ApplyBtn");
            wirelessCheckBox.Text = ResWrapper.GetString("00017.WirelessHardware");
            wiredCheckBox.Text = ResWrapper.GetString("00017.WiredHardware");
            gsmCheckBox.Text = ResWrapper.GetString("00017.GSMHardware");
            modemCheckBox.Text = ResWrapper.GetString("00017.ModemHardware");
            phsCheckBox.Text = ResWrapper.GetString("00017.PHSHardware");
            hardwareLabel.Text = ResWrapper.GetString("00017.OnlyShow");
            locationTabPage.Text = ResWrapper.GetString("00017.LocationTab");
            countryApplyBtn.Text = ResWrapper.GetString("00017.ApplyBtn");
            columnHeader1.Text = ResWrapper.GetString("G0001.Country");
            allCheckBox.Text = ResWrapper.GetString("00017.AllCountries");
            locationCountryLabel.Text = ResWrapper.GetString("00017.OnlyShow");


            // The handler is attached before postMessage is called, so the first trigger has a
            // receiver.
            mMessageQueue = new MessageQueue();
            mMessageQueue.MessageAvailEvent += new MessageAvailEventHandler(OnMsgEvent);
            // The flag is raised only after mTitleBar exists, which lets OnResize call the title
            // bar alignment methods.
            bFormCreated = true;
            // Country loading starts through the message queue rather than by a direct call, so it
            // runs through the state machine from Inactive.
            postMessage(kTrigger_LoadCountries);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
#region windows control layout

        /// <summary>
        /// Each control's design-time bounds are recorded in ControlInitalRegion so OnResize can
        /// scale from them.
        /// </summary>
        void MyInitializeComponent()
        {
            panel1 = new System.Windows.Forms.Panel();
            preferencesTabControl = new System.Windows.Forms.TabControl();
            hardwareTabPage = new System.Windows.Forms.TabPage();
            locationTabPage = new System.Windows.Forms.TabPage();
            generalTabPage = new System.Windows.Forms.TabPage();

            phsCheckBox = new System.Windows.Forms.CheckBox();
            installedCheckBox = new System.Windows.Forms.CheckBox();
            wirelessCheckBox = new System.Windows.Forms.CheckBox();
            wiredCheckBox = new System.Windows.Forms.CheckBox();
            gsmCheckBox = new System.Windows.Forms.CheckBox();
            modemCheckBox = new System.Windows.Forms.CheckBox();
            allCheckBox = new System.Windows.Forms.CheckBox();
            autoUpdateCheckBox = new System.Windows.Forms.CheckBox();
            hardwareLabel = new System.Windows.Forms.Label();
            workingLabel = new System.Windows.Forms.Label();
            locationCountryLabel = new System.Windows.Forms.Label();
            autoCheckUpdateLabel = new System.Windows.Forms.Label();
            hardwareApplyBtn = new System.Windows.Forms.Button();
            countryApplyBtn = new System.Windows.Forms.Button();
            generalApplyBtn = new System.Windows.Forms.Button();
            countryListView = new System.Windows.Forms.ListView();
            columnHeader1 = new System.Windows.Forms.ColumnHeader();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.Parent = this;
            // 
            // preferencesTabControl
            // 
            preferencesTabControl.Parent = panel1;
            preferencesTabControl.Controls.Add(generalTabPage);
            preferencesTabControl.Controls.Add(hardwareTabPage);
            preferencesTabControl.Controls.Add(locationTabPage);

            //
            // generalTabPage
            // 
            generalTabPage.Parent = preferencesTabControl;

            // 
            // hardwareTabPage
            // 
            hardwareTabPage.Parent = preferencesTabControl;

            // 
            // locationTabPage
            // 
            locationTabPage.Parent = preferencesTabControl;

            // 
            // generalApplyBtn
            // 
            generalApplyBtn.Parent = generalTabPage;

            // 
            // autoUpdateCheckBox
            // 
            autoUpdateCheckBox.Parent = generalTabPage;

            // 
            // autoCheckUpdateLabel
            // 
            autoCheckUpdateLabel.Parent = generalTabPage;

            // 
            // workingLabel
            // 
            workingLabel.Parent = locationTabPage;

            // 
            // countryApplyBtn
            // 
            countryApplyBtn.Parent = locationTabPage;

            // 
            // countryListView
            // 
            countryListView.Parent = locationTabPage;

            // 
            // allCheckBox
            // 
            allCheckBox.Parent = locationTabPage;

            // 
            // locationCountryLabel
            // 
            locationCountryLabel.Parent = locationTabPage;

            // 
            // phsCheckBox
            // 
            phsCheckBox.Parent = hardwareTabPage;

            // 
            // installedCheckBox
            // 
            installedCheckBox.Parent = hardwareTabPage;

            // 
            // wirelessCheckBox
            // 
            wirelessCheckBox.Parent = hardwareTabPage;

            // 
            // wiredCheckBox
            // 
            wiredCheckBox.Parent = hardwareTabPage;

            // 
            // gsmCheckBox
            // 
            gsmCheckBox.Parent = hardwareTabPage;

            // 
            // modemCheckBox
            // 
            modemCheckBox.Parent = hardwareTabPage;

            // 
            // hardwareLabel
            // 
            hardwareLabel.Parent = hardwareTabPage;

            // 
            // hardwareApplyBtn
            // 
            hardwareApplyBtn.Parent = hardwareTabPage;

            countryListView.Columns.Add(columnHeader1);

            ControlInitalRegion[panel1] = panel1.Bounds = new System.Drawing.Rectangle(0, 44, 240, 217);
            ControlInitalRegion[hardwareTabPage] = hardwareTabPage.Bounds = new Rectangle(4, 4, 232, 190);
            ControlInitalRegion[installedCheckBox] = installedCheckBox.Bounds = new Rectangle(12, 26, 200, 20);
            ControlInitalRegion[wirelessCheckBox] = wirelessCheckBox.Bounds = new Rectangle(12, 106, 148, 20);
            ControlInitalRegion[gsmCheckBox] = gsmCheckBox.Bounds = new Rectangle(12, 66, 148, 20);
            ControlInitalRegion[phsCheckBox] = phsCheckBox.Bounds = new Rectangle(12, 86, 148, 20);
            ControlInitalRegion[modemCheckBox] = modemCheckBox.Bounds = new Rectangle(12, 46, 148, 20);
            ControlInitalRegion[wiredCheckBox] = wiredCheckBox.Bounds = new Rectangle(12, 126, 148, 20);
            ControlInitalRegion[hardwareLabel] = hardwareLabel.Bounds = new Rectangle(8, 8, 220, 20);
            ControlInitalRegion[locationTabPage] = locationTabPage.Bounds = new Rectangle(4, 4, 232, 190);
            ControlInitalRegion[workingLabel] = workingLabel.Bounds = new Rectangle(20, 91, 184, 29);
            ControlInitalRegion[countryListView] = countryListView.Bounds = new Rectangle(8, 56, 216, 92);
            ControlInitalRegion[locationCountryLabel] = locationCountryLabel.Bounds = new Rectangle(4, 4, 224, 20);
            ControlInitalRegion[generalTabPage] = generalTabPage.Bounds = new Rectangle(4, 4, 232, 190);
            ControlInitalRegion[autoUpdateCheckBox] = autoUpdateCheckBox.Bounds = new Rectangle(4, 8, 20, 20);
            ControlInitalRegion[autoCheckUpdateLabel] = autoCheckUpdateLabel.Bounds = new Rectangle(25, 8, 198, 40);
            ControlInitalRegion[countryApplyBtn] = countryApplyBtn.Bounds = new Rectangle(124, 158, 104, 20);
            ControlInitalRegion[hardwareApplyBtn] = hardwareApplyBtn.Bounds = new Rectangle(124, 158, 104, 20);
            ControlInitalRegion[generalApplyBtn] = generalApplyBtn.Bounds = new Rectangle(124, 158, 104, 20);
            ControlInitalRegion[allCheckBox] = allCheckBox.Bounds = new Rectangle(8, 20, 100, 20);
            ControlInitalRegion[preferencesTabControl] = preferencesTabControl.Bounds = new System.Drawing.Rectangle(0, 0, 240, 214);

            // 
            // PreferencesForm
            // 

            
            workingLabel.Text = ResWrapper.GetString("00003.Working");
            generalTabPage.Text = ResWrapper.GetString("00017.GeneralTab");
            generalApplyBtn.Text = ResWrapper.GetString("00017.ApplyBtn");
            autoCheckUpdateLabel.Text = ResWrapper.GetString("00017.AutoCheck");
            hardwareTabPage.Text = ResWrapper.GetString("00017.HardwareTab");
            installedCheckBox.Text = ResWrapper.GetString("00017.InstalledHardware");
            hardwareApplyBtn.Text = ResWrapper.GetString("00017.ApplyBtn");
            wirelessCheckBox.Text = ResWrapper.GetString("00017.WirelessHardware");
            wiredCheckBox.Text = ResWrapper.GetString("00017.WiredHardware");
            gsmCheckBox.Text = ResWrapper.GetString("00017.GSMHardware");
            modemCheckBox.Text = ResWrapper.GetString("00017.ModemHardware");
            phsCheckBox.Text = ResWrapper.GetString("00017.PHSHardware");
            hardwareLabel.Text = ResWrapper.GetString("00017.OnlyShow");
            locationTabPage.Text = ResWrapper.GetString("00017.LocationTab");
            countryApplyBtn.Text = ResWrapper.GetString("00017.ApplyBtn");
            columnHeader1.Text = ResWrapper.GetString("G0001.Country");
            allCheckBox.Text = ResWrapper.GetString("00017.AllCountries");
            locationCountryLabel.Text = ResWrapper.GetString("00017.OnlyShow");
            workingLabel.Font = new Font("Tahoma", 12, FontStyle.Bold);
            autoCheckUpdateLabel.Font = new Font("Tahoma", 9, FontStyle.Regular);


            preferencesTabControl.SelectedIndex = 0;
            Load += new System.EventHandler(PreferencesForm_Load);
            // 
            // installedCheckBox
            // 
            installedCheckBox.CheckStateChanged += new EventHandler(installedCheckBox_CheckStateChanged);
            // 
            // hardwareApplyBtn
            // 
            hardwareApplyBtn.Click += new System.EventHandler(this.hardwareApplyBtn_Click);
            // 
            // countryApplyBtn
            // 
            countryApplyBtn.Click += new System.EventHandler(this.countryApplyBtn_Click);
            // 
            // allCheckBox
            // 
            allCheckBox.CheckStateChanged += new EventHandler(allCheckBox_CheckStateChanged);
            // 
            // generalApplyBtn
            // 
            generalApplyBtn.Click += new System.EventHandler(this.generalApplyBtn_Click);
            // 
            // autoUpdateCheckBox
            // 
            autoUpdateCheckBox.CheckStateChanged += new System.EventHandler(this.autoUpdateCheckBox_CheckStateChanged);

            phsCheckBox.Click += new System.EventHandler(this.installedCheckBox_Click);
            installedCheckBox.Click += new System.EventHandler(this.installedCheckBox_Click);
            wirelessCheckBox.Click += new System.EventHandler(this.installedCheckBox_Click);
            wiredCheckBox.Click += new System.EventHandler(this.installedCheckBox_Click);
            gsmCheckBox.Click += new System.EventHandler(this.installedCheckBox_Click);
            modemCheckBox.Click += new System.EventHandler(this.installedCheckBox_Click);

            countryListView.ItemCheck += new ItemCheckEventHandler(this.countryListView_ItemCheck);
            allCheckBox.Click += new System.EventHandler(this.allCheckBox_Click);

            preferencesTabControl.TabIndex = 0;
            autoUpdateCheckBox.TabIndex = 1;
            generalApplyBtn.TabIndex = 2;
            installedCheckBox.TabIndex = 1;
            modemCheckBox.TabIndex = 2;
            gsmCheckBox.TabIndex = 3;
            phsCheckBox.TabIndex = 4;
            wiredCheckBox.TabIndex = 5;
            wirelessCheckBox.TabIndex = 6;
            this.hardwareApplyBtn.TabIndex = 7;
            this.allCheckBox.TabIndex = 1;
            this.countryListView.TabIndex = 2;
            this.countryApplyBtn.TabIndex = 3;
            this.workingLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.columnHeader1.Width = 200;
            this.countryListView.CheckBoxes = true;
            this.countryListView.HeaderStyle = ColumnHeaderStyle.None;
            this.countryListView.View = View.Details;
            ControlBox = false;
            MaximizeBox = false;
            MinimizeBox = false;
            Text = "PreferencesForm";

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Resize += new EventHandler(OnResize);
            Closed += new EventHandler(this.OnClose);
            ResumeLayout(false);
        }

        /// <summary>
        /// Not called by the constructor; MyInitializeComponent builds and lays out the form
        /// instead.
        /// </summary>
        void InitializeComponent()
        {
            //
            // panel1
            //
            panel1 = new System.Windows.Forms.Panel();

            // 
            // preferencesTabControl
            // 
            preferencesTabControl = new System.Windows.Forms.TabControl();

            // 
            // generalTabPage
            // 
            generalTabPage = new System.Windows.Forms.TabPage();
            autoCheckUpdateLabel = new System.Windows.Forms.Label();
            generalApplyBtn = new System.Windows.Forms.Button();
            autoUpdateCheckBox = new System.Windows.Forms.CheckBox();

            // 
            // hardwareTabPage
            // 
            hardwareTabPage = new System.Windows.Forms.TabPage();
            phsCheckBox = new System.Windows.Forms.CheckBox();
            installedCheckBox = new System.Windows.Forms.CheckBox();
            hardwareApplyBtn = new System.Windows.Forms.Button();
            wirelessCheckBox = new System.Windows.Forms.CheckBox();
            wiredCheckBox = new System.Windows.Forms.CheckBox();
            gsmCheckBox = new System.Windows.Forms.CheckBox();
            modemCheckBox = new System.Windows.Forms.CheckBox();
            hardwareLabel = new System.Windows.Forms.Label();

            // 
            // locationTabPage
            // 
            locationTabPage = new System.Windows.Forms.TabPage();
            workingLabel = new System.Windows.Forms.Label();
            countryApplyBtn = new System.Windows.Forms.Button();
            countryListView = new System.Windows.Forms.ListView();
            columnHeader1 = new System.Windows.Forms.ColumnHeader();
            allCheckBox = new System.Windows.Forms.CheckBox();
            locationCountryLabel = new System.Windows.Forms.Label();

            panel1.SuspendLayout();
            preferencesTabControl.SuspendLayout();
            generalTabPage.SuspendLayout();
            hardwareTabPage.SuspendLayout();
            locationTabPage.SuspendLayout();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.Controls.Add(preferencesTabControl);
            panel1.Location = new System.Drawing.Point(0, 44);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(240, 217);
            // 
            // preferencesTabControl
            // 
            preferencesTabControl.Controls.Add(generalTabPage);
            preferencesTabControl.Controls.Add(hardwareTabPage);
            preferencesTabControl.Controls.Add(locationTabPage);
            preferencesTabControl.Location = new System.Drawing.Point(0, 0);
            preferencesTabControl.Name = "preferencesTabControl";
            preferencesTabControl.SelectedIndex = 0;
            preferencesTabControl.Size = new System.Drawing.Size(240, 214);
            preferencesTabControl.TabIndex = 0;

            // 
            // generalTabPage
            // 
            generalTabPage.Controls.Add(autoCheckUpdateLabel);
            generalTabPage.Controls.Add(generalApplyBtn);
            generalTabPage.Controls.Add(autoUpdateCheckBox);
            generalTabPage.Location = new System.Drawing.Point(0, 0);
            generalTabPage.Name = "generalTabPage";
            generalTabPage.Size = new System.Drawing.Size(240, 191);
            generalTabPage.Text = "GeNeRal";
            // 
            // autoCheckUpdateLabel
            // 
            autoCheckUpdateLabel.Location = new System.Drawing.Point(35, 8);
            autoCheckUpdateLabel.Name = "autoCheckUpdateLabel";
            autoCheckUpdateLabel.Size = new System.Drawing.Size(187, 40);
            autoCheckUpdateLabel.Text = "AuToMaTiCaLlY ChEcK FoR UpDaTeS";
            // 
            // generalApplyBtn
            // 
            generalApplyBtn.Location = new System.Drawing.Point(124, 158);
            generalApplyBtn.Name = "generalApplyBtn";
            generalApplyBtn.Size = new System.Drawing.Size(104, 20);
            generalApplyBtn.TabIndex = 1;
            generalApplyBtn.Text = "ApPlY";
            generalApplyBtn.Click += new System.EventHandler(generalApplyBtn_Click);
            //
            //autoUpdateCheckBox
            //
            autoUpdateCheckBox.Location = new System.Drawing.Point(4, 8);
            autoUpdateCheckBox.Name = "autoUpdateCheckBox";
            autoUpdateCheckBox.Size = new System.Drawing.Size(20, 20);
            autoUpdateCheckBox.TabIndex = 2;
            //
            // hardwareTabPage
            //
            hardwareTabPage.Controls.Add(phsCheckBox);
            hardwareTabPage.Controls.Add(installedCheckBox);
            hardwareTabPage.Controls.Add(hardwareApplyBtn);
            hardwareTabPage.Controls.Add(wirelessCheckBox);
            hardwareTabPage.Controls.Add(wiredCheckBox);
            hardwareTabPage.Controls.Add(gsmCheckBox);
            hardwareTabPage.Controls.Add(modemCheckBox);
            hardwareTabPage.Controls.Add(hardwareLabel);
            hardwareTabPage.Location = new System.Drawing.Point(0, 0);
            hardwareTabPage.Name = "hardwareTabPage";
            hardwareTabPage.Size = new System.Drawing.Size(232, 188);
            hardwareTabPage.Text = "HaRdWaRe";  
            // 
            // phsCheckBox
            // 
            phsCheckBox.Location = new System.Drawing.Point(12, 86);
            phsCheckBox.Name = "phsCheckBox";
            phsCheckBox.Size = new System.Drawing.Size(148, 20);
            phsCheckBox.TabIndex = 0;
            phsCheckBox.Text = "PhS";
            // 
            // installedCheckBox
            // 
            installedCheckBox.Location = new System.Drawing.Point(12, 26);
            installedCheckBox.Name = "installedCheckBox";
            installedCheckBox.Size = new System.Drawing.Size(148, 20);
            installedCheckBox.TabIndex = 1;
            installedCheckBox.Text = "InStAlLeD HaRdWaRe";
            installedCheckBox.CheckStateChanged += new System.EventHandler(this.installedCheckBox_CheckStateChanged);
            // 
            // hardwareApplyBtn
            // 
            hardwareApplyBtn.Location = new System.Drawing.Point(124, 158);
            hardwareApplyBtn.Name = "hardwareApplyBtn";
            hardwareApplyBtn.Size = new System.Drawing.Size(104, 20);
            hardwareApplyBtn.TabIndex = 2;
            hardwareApplyBtn.Text = "ApPlY";
            hardwareApplyBtn.Click += new System.EventHandler(this.hardwareApplyBtn_Click);
            // 
            // wirelessCheckBox
            // 
            wirelessCheckBox.Location = new System.Drawing.Point(12, 106);
            wirelessCheckBox.Name = "wirelessCheckBox";
            wirelessCheckBox.Size = new System.Drawing.Size(148, 20);
            wirelessCheckBox.TabIndex = 3;
            wirelessCheckBox.Text = "WiReLeSs BrOaDbAnD";
            // 
            // wiredCheckBox
            // 
            wiredCheckBox.Location = new System.Drawing.Point(12, 126);
            wiredCheckBox.Name = "wiredCheckBox";
            wiredCheckBox.Size = new System.Drawing.Size(148, 20);
            wiredCheckBox.TabIndex = 4;
            wiredCheckBox.Text = "WiReD BrOaDbAnD";
            wiredCheckBox.Visible = false;
            // 
            // gsmCheckBox
            // 
            gsmCheckBox.Location = new System.Drawing.Point(12, 66);
            gsmCheckBox.Name = "gsmCheckBox";
            gsmCheckBox.Size = new System.Drawing.Size(148, 20);
            gsmCheckBox.TabIndex = 5;
            gsmCheckBox.Text = "GsM";
            // 
            // modemCheckBox
            // 
            modemCheckBox.Location = new System.Drawing.Point(12, 46);
            modemCheckBox.Name = "modemCheckBox";
            modemCheckBox.Size = new System.Drawing.Size(148, 20);
            modemCheckBox.TabIndex = 6;
            modemCheckBox.Text = "MoDeM";
            // 
            // hardwareLabel
            // 
            hardwareLabel.Location = new System.Drawing.Point(8, 4);
            hardwareLabel.Name = "hardwareLabel";
            hardwareLabel.Size = new System.Drawing.Size(220, 20);
            hardwareLabel.Text = "OnLy ShOw InFoRmAtIoN FoR";
            // 
            // locationTabPage
            // 
            locationTabPage.Controls.Add(workingLabel);
            locationTabPage.Controls.Add(countryApplyBtn);
            locationTabPage.Controls.Add(countryListView);
            locationTabPage.Controls.Add(allCheckBox);
            locationTabPage.Controls.Add(locationCountryLabel);
            locationTabPage.Location = new System.Drawing.Point(0, 0);
            locationTabPage.Name = "locationTabPage";
            locationTabPage.Size = new System.Drawing.Size(232, 188);
            locationTabPage.Text = "LoCaTiOn";
            // 
            // workingLabel
            // 
            workingLabel.Font = new Font("Tahoma", 12, FontStyle.Bold);
            workingLabel.Location = new System.Drawing.Point(20, 91);
            workingLabel.Name = "workingLabel";
            workingLabel.Size = new System.Drawing.Size(184, 29);
            workingLabel.Text = "SeArChInG";
            workingLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // countryApplyBtn
            // 
            countryApplyBtn.Location = new System.Drawing.Point(124, 158);
            countryApplyBtn.Name = "countryApplyBtn";
            countryApplyBtn.Size = new System.Drawing.Size(104, 20);
            countryApplyBtn.TabIndex = 1;
            countryApplyBtn.Text = "ApPlY";
            countryApplyBtn.Click += new System.EventHandler(this.countryApplyBtn_Click);
            // 
            // countryListView
            // 
            countryListView.CheckBoxes = true;
            countryListView.Columns.Add(columnHeader1);
            countryListView.HeaderStyle = ColumnHeaderStyle.None;
            countryListView.Location = new System.Drawing.Point(8, 56);
            countryListView.Name = "countryListView";
            countryListView.Size = new System.Drawing.Size(216, 92);
            countryListView.TabIndex = 2;
            countryListView.View = View.Details;
            // 
            // columnHeader1
            // 
            columnHeader1.Text = "CoUnTrY";
            columnHeader1.Width = 200;
            // 
            // allCheckBox
            // 
            allCheckBox.Location = new System.Drawing.Point(8, 20);
            allCheckBox.Name = "allCheckBox";
            allCheckBox.Size = new System.Drawing.Size(100, 20);
            allCheckBox.TabIndex = 3;
            allCheckBox.Text = "AlL CoUnTrIeS";
            allCheckBox.CheckStateChanged += new EventHandler(allCheckBox_CheckStateChanged);
            // 
            // locationCountryLabel
            // 
            locationCountryLabel.Location = new System.Drawing.Point(3, 2);
            locationCountryLabel.Name = "locationCountryLabel";
            locationCountryLabel.Size = new System.Drawing.Size(224, 20);
            locationCountryLabel.Text = "OnLy ShOw InFoRmAtIoN FoR";
            // 
            // PreferencesForm
            // 
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            ClientSize = new System.Drawing.Size(240, 294);
            ControlBox = false;
            Controls.Add(panel1);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "UpdateSettingsForm";
            Text = "PreferencesForm";
            Load += new System.EventHandler(this.PreferencesForm_Load);
            panel1.ResumeLayout(false);
            preferencesTabControl.ResumeLayout(false);
            generalTabPage.ResumeLayout(false);
            hardwareTabPage.ResumeLayout(false);
            locationTabPage.ResumeLayout(false);
            ResumeLayout(false);
        }
#endregion windows control layout

        protected override void OnPaint(PaintEventArgs e)
        {
            // The title bar is painted before the base form paint.
            mTitleBar.OnPaint(e);
            base.OnPaint(e);
        }
        private void helpBtn_Click(object sender, EventArgs e)
        {
            HelpWrapper.DoHelp("UpdateSettingsForm");
        }

        /// <summary>
        /// In the Exiting state OnPreferencesFormEvent accepts no trigger and UpdateUIView changes
        /// nothing, so the controls keep whatever visibility they last had.
        /// </summary>
        private void cancelBtn_Click(object sender, EventArgs e)
        {
            // Halts further country batches.
            mUIState = kState_Exiting;
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
        }

       /// <summary>
       /// mParams[0] is cast to string, so a non-null element of another type raises an
       /// InvalidCastException here.
       /// </summary>
       public void OnMsgEvent(object sender, MessageAvailEventArgs e)
       {
           // Messages carry an object array whose first element is the trigger string; a null
           // trigger is dropped.
           if (e.mParams[0] == null)
               return;
           OnPreferencesFormEvent((string)e.mParams[0]);
       }

        protected void postMessage(string iStr)
        {
            // A one-element array is used, matching the single element that OnMsgEvent reads.
            mMessageQueue.PostMessage(new object[] { iStr });
        }

        /// <summary>
        /// With 45 country rows the accepted triggers run LoadCountries (Inactive to Preparing),
        /// CountriesFound (rows 0-19, to PreparingLV), CountriesFound (rows 20-39), CountriesFound
        /// (rows 40-44, which then posts ListViewFilled) and finally ListViewFilled (to Ready).
        /// With an empty table, the first batch adds nothing and posts ListViewFilled at once.
        /// </summary>
        protected void OnPreferencesFormEvent(string iTrigger)
        {
            // Proceed from the Start State
            lock (mOnPreferencesFormEventLock)
            {
                // Triggers that do not match the current state are ignored, so a stray or repeated
                // message cannot restart loading.
                switch (mUIState)
                {
                    case kState_Inactive:
                        {
                            if (iTrigger == kTrigger_LoadCountries)
                            {
                                // The fetch begins before the state becomes Preparing; the
                                // CountriesFound trigger it may post is only accepted once that
                                // state is set.
                                causeGetCountries();
                                mUIState = kState_Preparing;
                            }
                            break;
                        }
                    case kState_Preparing:
                        {
                            if (iTrigger == kTrigger_CountriesFound)
                            {
                                // BeginUpdate is called once on the first batch and matched by
                                // EndUpdate when ListViewFilled arrives, spanning all batches.
                                countryListView.BeginUpdate();
                                populateCountryListView();
                                mUIState = kState_PreparingLV;
                            }
                            break;
                        }
                    case kState_PreparingLV:
                        {
                            if (iTrigger == kTrigger_ListViewFilled)
                            {
                                // This closes the BeginUpdate opened on the first batch, so the
                                // list view redraws once with every country present.
                                countryListView.EndUpdate();
                                mUIState = kState_Ready;
                            }
                            else if (iTrigger == kTrigger_CountriesFound)
                            {
                                populateCountryListView();
                                mUIState = kState_PreparingLV;
                            }
                            break;
                        }
                    // Ready and Exiting take no trigger, so once loading finishes or is cancelled,
                    // extra messages cannot refill the list.
                    case kState_Ready:
                        {
                            break;
                        }
                    case kState_Exiting:
                        {
                            break;
                        }
                }
            }
            // The view is refreshed after every trigger, even an ignored one; PreparingLV leaves
            // visibility unchanged so the working label stays up until all batches are in.
            UpdateUIView();
        }

        /// <summary>
        /// Maps the state to control visibility. Inactive and Preparing hide the list behind the
        /// working label, and Ready does the reverse. PreparingLV has an empty case and Exiting has
        /// none, so both leave visibility as it was.
        /// </summary>
        protected void UpdateUIView()
        {
            switch (mUIState)
            {
                case kState_Inactive:
                    {
                        countryListView.Visible = false;
                        workingLabel.Visible = true;
                        break;
                    }
                case kState_Preparing:
                    {
                        countryListView.Visible = false;
                        workingLabel.Visible = true;
                        break;
                    }
                case kState_PreparingLV:
                    {
                        break;
                    }
                case kState_Ready:
                    {
                        countryListView.Visible = true;
                        workingLabel.Visible = false;
                        break;
                    }
            }
        }
        /// <summary>
        /// The installed-only box is driven by the modem key alone, because the hardware Apply
        /// writes "INSTALL" to all five keys together. Setting Checked raises the CheckStateChanged
        /// handlers, which enable or disable the hardware boxes and the country list to match.
        /// </summary>
        private void PreferencesForm_Load(object sender, EventArgs e)
        {
            // Preferences->Hardware
            if (soldeTec.sydeTixData.GetUserPrefValue(kPrefHardwareShowModemKey, "INSTALL") == "INSTALL")
            {
                installedCheckBox.Checked = true;
            }
            // Each box shows whether the search lists the type: "INSTALL" when the hardware is there.
            modemCheckBox.Checked = isShown(kPrefHardwareShowModemKey, HardwareAssembly.HALWrapper.IsModem());
            gsmCheckBox.Checked = isShown(kPrefHardwareShowGSMKey, HardwareAssembly.HALWrapper.IsGSM());
            wiredCheckBox.Checked = isShown(kPrefHardwareShowWiredKey, HardwareAssembly.HALWrapper.IsWired());
            wirelessCheckBox.Checked = isShown(kPrefHardwareShowWirelessKey, HardwareAssembly.HALWrapper.IsWireless());
            phsCheckBox.Checked = isShown(kPrefHardwareShowPHSKey, HardwareAssembly.HALWrapper.IsPHS());
            // A missing preference defaults to "TRUE", so all countries are selected until the
            // user saves a list.
            if (soldeTec.sydeTixData.GetUserPrefValue(kPrefLocationAllCountryKey, "TRUE") == "TRUE")
                allCheckBox.Checked = true;
            else
            {
                allCheckBox.Checked = false;
            }
            // A missing preference defaults to "FALSE", so the automatic check starts off.
            autoUpdateCheckBox.Checked = (soldeTec.sydeTixData.GetUserPrefValue(kPrefUpdateAutoCheckKey, "FALSE") == "TRUE");

            // Resets the batch start; the first batch reads from row 0.
            mCurrentStart = 0;
        }

        /// <summary>
        /// "TRUE" always shows the type, and "INSTALL" shows it only when the hardware is detected.
        /// Any other value, such as "FALSE", hides it. For example, a stored "INSTALL" with IsGSM()
        /// false gives an unchecked GSM box.
        /// </summary>
        private bool isShown(string iKey, bool iInstalled)
        {
            string lShow = soldeTec.sydeTixData.GetUserPrefValue(iKey, "INSTALL");
            return lShow == "TRUE" || (lShow == "INSTALL" && iInstalled);
        }

       private void installedCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            // In installed-only mode the individual hardware boxes are disabled but keep their
            // check states.
            modemCheckBox.Enabled = !installedCheckBox.Checked;
            gsmCheckBox.Enabled = !installedCheckBox.Checked;
            wiredCheckBox.Enabled = !installedCheckBox.Checked;
            wirelessCheckBox.Enabled = !installedCheckBox.Checked;
            phsCheckBox.Enabled = !installedCheckBox.Checked;
        }

        /// <summary>
        /// In installed-only mode the individual boxes are ignored and every key gets "INSTALL". On
        /// the next Load, isShown then sets those boxes from the detected hardware, not from what
        /// they showed before.
        /// </summary>
        private void hardwareApplyBtn_Click(object sender, EventArgs e)
        {
            // Apply buttons are disabled after saving and enabled again by any change on their
            // tab, showing whether unsaved changes exist.
            hardwareApplyBtn.Enabled = false;

            if (installedCheckBox.Checked)
            {
                soldeTec.sydeTixData.SetUserPrefValue(kPrefHardwareShowModemKey, "INSTALL");
                soldeTec.sydeTixData.SetUserPrefValue(kPrefHardwareShowGSMKey, "INSTALL");
                soldeTec.sydeTixData.SetUserPrefValue(kPrefHardwareShowWiredKey, "INSTALL");
                soldeTec.sydeTixData.SetUserPrefValue(kPrefHardwareShowWirelessKey, "INSTALL");
                soldeTec.sydeTixData.SetUserPrefValue(kPrefHardwareShowPHSKey, "INSTALL");
            }
            else
            {
                // Without installed-only mode, each key records its box directly as "TRUE" or
                // "FALSE".
                if (modemCheckBox.Checked)
                    soldeTec.sydeTixData.SetUserPrefValue(kPrefHardwareShowModemKey, "TRUE");
                else
                    soldeTec.sydeTixData.SetUserPrefValue(kPrefHardwareShowModemKey, "FALSE");
                if (gsmCheckBox.Checked)
                    soldeTec.sydeTixData.SetUserPrefValue(kPrefHardwareShowGSMKey, "TRUE");
                else
                    soldeTec.sydeTixData.SetUserPrefValue(kPrefHardwareShowGSMKey, "FALSE");
                if (wiredCheckBox.Checked)
                    soldeTec.sydeTixData.SetUserPrefValue(kPrefHardwareShowWiredKey, "TRUE");
                else
                    soldeTec.sydeTixData.SetUserPrefValue(kPrefHardwareShowWiredKey, "FALSE");
                if (wirelessCheckBox.Checked) 
                    soldeTec.sydeTixData.SetUserPrefValue(kPrefHardwareShowWirelessKey, "TRUE");
                else
                    soldeTec.sydeTixData.SetUserPrefValue(kPrefHardwareShowWirelessKey, "FALSE");
                if (phsCheckBox.Checked)
                    soldeTec.sydeTixData.SetUserPrefValue(kPrefHardwareShowPHSKey, "TRUE");
                else
                    soldeTec.sydeTixData.SetUserPrefValue(kPrefHardwareShowPHSKey, "FALSE");
            }

        }

        private void allCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            // With all countries chosen the individual list cannot be edited, though its check
            // states are kept.
            countryListView.Enabled = !allCheckBox.Checked;
        }

        /// <summary>
        /// Only while the list is visible are list item indexes and table rows known to line up,
        /// which the loop below relies on.
        /// </summary>
        private void countryApplyBtn_Click(object sender, EventArgs e)
        {
            // Don't process unless countries have loaded
            if (! countryListView.Visible)
                return;

            // The button is disabled even when the empty-selection error is shown, so the user
            // must change a check before saving again.
            countryApplyBtn.Enabled = false;

            if (allCheckBox.Checked)
            {
                soldeTec.sydeTixData.SetUserPrefValue(kPrefLocationAllCountryKey, "TRUE");
                // Choosing all countries clears the stored list, and the checkboxes are reset to
                // match it.
                soldeTec.sydeTixData.SetUserPrefValue(kPrefLocationCountryListKey, "");
                // The stored list is now empty, so this unchecks every item to match.
                updateListViewCheckBox();
            }
            else
            {
                // Save List
                string lCountryCodes = "";
                for (int i = 0; i < countryListView.Items.Count; i++)
                {
                    if (countryListView.Items[i].Checked)
                    {
                        // Selected ISO codes are stored comma-separated, e.g. "US,CA". List item i
                        // matches table row i because items were added in row order.
                        if (lCountryCodes.Length > 0)
                            lCountryCodes += ",";
                        lCountryCodes += (string)mCountryDT.Rows[i]["CountryISOCode"];
                    }
                }
                // An empty selection saves nothing.
                if (lCountryCodes.Length > 0)
                {
                    // This path writes AllCountry as "FALSE" only together with a non-empty code
                    // list.
                    soldeTec.sydeTixData.SetUserPrefValue(kPrefLocationAllCountryKey, "FALSE");
                    soldeTec.sydeTixData.SetUserPrefValue(kPrefLocationCountryListKey, lCountryCodes);
                }
                else // Must have at least 1 country selected
                    AppHelpers.ErrorAppMessageBox(ResWrapper.GetString("E0004.OneCountrySelected"));
            }
        }

        /// <summary>
        /// Starts the country fetch. Either the table comes back at once or the gotCountries
        /// callback reports later, and both routes post CountriesFound through gotCountries.
        /// </summary>
        private void causeGetCountries()
        {
            // GetCountryNameList may return the table at once or later through the gotCountries
            // callback; a non-null result is handled immediately here.
            mCountryDT = soldeTec.sydeTixData.GetCountryNameList(new NotifyCompletion(gotCountries), "");
            if (mCountryDT != null)
                gotCountries(true);
        }

        private void gotCountries(bool iResult)
        {
            // On failure no trigger is posted, so the state stays Preparing and the working label
            // remains shown.
            if(iResult)
                postMessage(kTrigger_CountriesFound);
            else
            {
                // Error getting countries
            }
        }

        private void populateCountryListView()
        {
            // Avoid continuing if cancel on this screen has been canceled
            if (mUIState == kState_Exiting)
                return;
            // If the table was not returned synchronously, it is fetched here without a callback
            // before the first batch.
            if (mCountryDT == null)
                mCountryDT = soldeTec.sydeTixData.GetCountryNameList(null, null);
            // Countries are added in batches of mIncrement (20) rows per message. With 45 rows the
            // batches cover 0-19, 20-39 and 40-44, then ListViewFilled is posted.
            int max = mCurrentStart + mIncrement;
            int i = mCurrentStart;
            // The loop stops at the end of the batch or the end of the table, whichever comes
            // first.
            while (i < max && i < mCountryDT.Rows.Count)
            {
                ListViewItem item = new ListViewItem();
                item.Text = (string)mCountryDT.Rows[i]["CountryName"];
                this.countryListView.Items.Add(item);
                i++;
            }
            // Only after the last batch do the saved selections get applied, because
            // updateListViewCheckBox indexes list items by row and needs every row present.
            if (i == mCountryDT.Rows.Count)
            {
                updateListViewCheckBox();
                postMessage(kTrigger_ListViewFilled);
            }
            else
            {
                // Posting CountiesFound again lets the message queue run the next batch, so the
                // screen is not held for the whole list in one call.
                mCurrentStart = i;
                postMessage(kTrigger_CountriesFound);
            }
        }

        /// <summary>
        /// All items are cleared first, and then each stored code is compared with every row's ISO
        /// code by exact, case-sensitive string equality. For example, "US, CA" splits into "US"
        /// and "CA" and checks those two rows. Codes that match no row are ignored, and repeated
        /// codes just check the same row again.
        /// </summary>
        private void updateListViewCheckBox()
        {
            // Reflect current selections
            string ls = soldeTec.sydeTixData.GetUserPrefValue(kPrefLocationCountryListKey, "");
            // The split also accepts spaces after commas. An empty stored value gives one empty
            // entry, which matches no ISO code, so nothing is checked.
            string[] lSelCountries = Regex.Split(ls, @",\s*");
            int i;
            // Item i is assumed to exist for every row, so this must only run once the list is
            // full.
            for (i = 0; i < mCountryDT.Rows.Count; i++)
            {
                this.countryListView.Items[i].Checked = false;
            }
            for (int j = 0; j < lSelCountries.Length; j++)
            {
                for (i = 0; i < mCountryDT.Rows.Count; i++)
                {
                    if ((string)mCountryDT.Rows[i]["CountryISOCode"] == lSelCountries[j])
                        this.countryListView.Items[i].Checked = true;
                }
            }
        }

        /// <summary>
        /// Saves the auto-check box as "TRUE" or "FALSE" and disables the button until the box
        /// changes again.
        /// </summary>
        private void generalApplyBtn_Click(object sender, EventArgs e)
        {
            generalApplyBtn.Enabled = false;
            if (autoUpdateCheckBox.Checked)
            {
                soldeTec.sydeTixData.SetUserPrefValue(kPrefUpdateAutoCheckKey, "TRUE");
            }
            else
            {
                soldeTec.sydeTixData.SetUserPrefValue(kPrefUpdateAutoCheckKey, "FALSE");
            }
        }

        /// <summary>
        /// Unlike the hardware boxes, this uses CheckStateChanged, so the programmatic set in Load
        /// also counts as a change.
        /// </summary>
        private void autoUpdateCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            if (!generalApplyBtn.Enabled)
            {
                generalApplyBtn.Enabled = true;
            }
        }

        /// <summary>
        /// A single handler shared by all six hardware checkboxes; any click marks the hardware tab
        /// as changed.
        /// </summary>
        private void installedCheckBox_Click(object sender, EventArgs e)
        {
            if (!hardwareApplyBtn.Enabled)
            {
                hardwareApplyBtn.Enabled = true;
            }
        }

        /// <summary>
        /// Any item check change marks the location tab as changed.
        /// </summary>
        private void countryListView_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (!countryApplyBtn.Enabled)
            {
                countryApplyBtn.Enabled = true;
            }
        }

        /// <summary>
        /// Clicking the all-countries box also counts as a change on the location tab.
        /// </summary>
        private void allCheckBox_Click(object sender, EventArgs e)
        {
            if (!countryApplyBtn.Enabled)
            {
                countryApplyBtn.Enabled = true;
            }
        }

        private void OnResize(object sender, EventArgs e)
        {
            
            // The title bar buttons are only aligned after the constructor has built the title
            // bar; Resize can fire during layout before that.
            if (bFormCreated)
            {
                mTitleBar.AllignHelpButton();
                mTitleBar.AllignCancelButton();

            }

            // Resize can fire more than once for the same size; the cached height and width skip
            // rescaling when nothing changed.
            if (lastHeigh == this.Height && lastWidth == this.Width)
            {
                //already resized!
            }
            else
            {
                // The size is cached before scaling, so a Resize raised during the layout below
                // sees an unchanged size and returns.
                lastHeigh = this.Height;
                lastWidth = this.Width;

                // Working area is divided by the design-time size (240 x 294), so a 480 x 588 area
                // gives ratios of 2.0; integer height over the float constant yields a float
                // ratio, not a truncated one.
                float heighratio = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / nOriginalHeight;

                // The ratios come from the screen working area, not the form's own size, so every
                // rescale on the same screen yields the same positions.
                float widthratio = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / nOriginalWidth;

                // This value is computed but not passed to AlignControl.
                float unitcorrector = heighratio * (92f / Device.Resolution);

                SuspendLayout();
                // Every control is re-placed from its design-time rectangle, never from its
                // current bounds, so repeated resizes do not compound scaling errors.
                foreach (KeyValuePair<Control, Rectangle> cnr in ControlInitalRegion)
                {
                    // Each control is passed its recorded design-time rectangle and both ratios.
                    Device.AlignControl(cnr.Key, cnr.Value, widthratio, heighratio);
                }
                ResumeLayout();
            }
        }

        /// <summary>
        /// Wired to Closed in MyInitializeComponent; once the flag is cleared, OnResize stops
        /// aligning title bar buttons.
        /// </summary>
        private void OnClose(object sender, EventArgs e)
        { 
            bFormCreated = false; 
        }

    }
}
