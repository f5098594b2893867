using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Xml;
using Microsoft.Win32;
using Microsoft.WindowsMobile.Configuration;

using soldeTec;
using taltaFen;
using HardwareAssembly;
using VeltaLio;
using HelpAssembly;
using System.Collections.Generic;

namespace mivaRen
{
	/// <summary>
	/// The primary launch-time window and state machine for PPC3.
	/// </summary>
	public class PrimaryForm : System.Windows.Forms.Form
	{
		private const float nOriginalWidth = 240.0f;
		private const float nOriginalHeight = 294.0f;
		private static bool bFormCreated = false;

		#region PrimaryForm variables
		/// <summary>
		/// States for the PrimaryForm's UI.
		/// </summary>
		public enum EPrimaryUIStates
		{
			eFatalError = -1,
			eStartUp,
			eReady,
			eConnecting,
			eCancelConnect,
			eConnected,
			eDisconnecting,
			eShutdown,
			eUpdatingPB,
			eUpdatingSW,
			eUpdatePhoneNo,
			eRescanningSSID,
			ePrevStateAfterUpdates
		}

		// Color codes for the status panel display
		/// <summary>
		/// The color to use for a working state (bluish).
		/// </summary>
		public Color kWorkingColor = Color.LightSkyBlue;

		/// <summary>
		/// The color to use for a state that's ready (greenish).
		/// </summary>
		public Color kReadyColor = Color.SpringGreen;

		/// <summary>
		/// The color to use for an error state (pinkish).
		/// </summary>
		public Color kErrorColor = Color.LightPink;

		/// <summary>
		/// Current state of sydeTix app UI.
		/// </summary>
		public EPrimaryUIStates mUIState;
		public EPrimaryUIStates mUIStateLastChanged;

		/// <summary>
		/// Instance of the application main menu.
		/// </summary>
		public AppMenu mMenu;
		
		/// <summary>
		/// Reference to the primary form used in this sydeTix application.
		/// </summary>
		public static PrimaryForm SPrimaryForm;
		
		/// <summary>
		/// MessageQueue connects system and UI states of operations so that we may
		/// handle them all in one thread.
		/// </summary>
		private MessageQueue mMessageQueue;
		
		/// <summary>
		/// Boolean to determine if this connection wireless. 
		/// </summary>
		public bool mIsAWirelessConnection = false;

		// mConnectStartTime records the starting time of a new connection
		/// <summary>
		/// To manage the number display of connection time.
		/// </summary>
		private DateTime mConnectStartTime = new DateTime();

		// mWirelessDT caches a list of visible SSIDs
		/// <summary>
		/// A cached SSID list of visible/known SSID's
		/// </summary>
		private BaseDataTable mWirelessDT = null;

		// For certain lengthy tasks, we like to show a progress indicator.
		// We use a timer to call back and pulse the status label.
		/// <summary>
		/// The counter used to indicate when it is time to rescan for SSIDs with wireless hardware present.
		/// </summary>
		private int mTickCounterForWireless;

		/// <summary>
		/// The counter used to indicate when it is time to update the SSID list with no wireless hardware present.
		/// </summary>
		private int mTickCounterForWiFiList;

		/// <summary>
		/// The wireless devicename for this Wi-Fi connection. 
		/// </summary>
		public string mStrWirelessDeviceName = "";

		/// <summary>
		/// Use to store Wireless key value
		/// </summary>
		public uint regKeyValWireless = 0;

		/// <summary>
		/// Use to store Device Membership key value
		/// </summary>
		public uint regKeyValWirelessDevice = 0;

		/// <summary>
		/// Whether personal Wi-Fi support is allowed by the configuration.
		/// </summary>
		private bool bPersonalWifi = true;
		#endregion
		#region Control Declarations
		private System.Windows.Forms.TextBox dummyStatusTextBox;
		private System.Windows.Forms.Timer connectTimer;
		private NightRiderLabel statusLabel;
		private System.Windows.Forms.Panel mainPanelNoWireless;
		private System.Windows.Forms.Panel mainPanelWireless;
		private System.Windows.Forms.Panel connectPanel;
		private System.Windows.Forms.Panel blankPanel;
		private System.Windows.Forms.Label connectTimeLabel;
		private System.Windows.Forms.Label connectLabel;
		private System.Windows.Forms.Button bookmarkBtn;
		private System.Windows.Forms.Button disconnectBtn;
		private System.Windows.Forms.Label noWirelessLabel1;
		private System.Windows.Forms.Label noWirelessLabel2;
		private System.Windows.Forms.Label noWirelessLabel3;
		private System.Windows.Forms.Button historyBtn;
		private System.Windows.Forms.Button bookmarksBtn;
		private System.Windows.Forms.Button searchByLocationBtn;
		private System.Windows.Forms.ListView wirelessListView;
		private System.Windows.Forms.Button connectBtn;
		private System.Windows.Forms.Button cancelConnectBtn;
		private System.Windows.Forms.Button customSSIDBtn;
		private System.Windows.Forms.ImageList wirelessImageList;
		private System.Windows.Forms.ContextMenu wirelessContextMenu;
		private System.Windows.Forms.MenuItem MenuItemConnect;
		private System.Windows.Forms.MenuItem MenuItemNSettings;
		#endregion
		#region Form Code
		private Bitmap Cust; //240x40 customer portion of icon
		private Bitmap Brand; //40x40 partner portion of icon
		bool fullCobrand = false;
		private Rectangle CustSrc = new Rectangle(0,0,180,40);
		private Rectangle CustDest = new Rectangle(2,2,0,0);
		private Rectangle BrandDest = new Rectangle(194, 2, 40, 40);
		private Rectangle BrandSrc = new Rectangle(0,0,40,40);
		Dictionary<Control, Rectangle> ControlInitalRegion = new Dictionary<Control, Rectangle>();
		private static float ResizeWidth;
		private static float ResizeHeight;
		private int lastHeigh = 0;
		private int lastWidth = 0;
		private static Font NewFont=null;

		/// <summary>
		/// The primary form for this application.
		/// </summary>
		public PrimaryForm()
		{
			// MyInitializeComponent creates all controls, so the context menu and panels below are
			// only usable after this call.
			Cursor.Current = Cursors.Default;

			MyInitializeComponent();

			mUIState = EPrimaryUIStates.eStartUp;
			mMenu = new AppMenu();

			Menu = mMenu.GetMainMenu();
			Icon = ResWrapper.GetIcon("icon.ico");
			Text = jalsaLor3App.GetProductString();

			SPrimaryForm = this;
			mMessageQueue = new MessageQueue();
			mMessageQueue.MessageAvailEvent += new MessageAvailEventHandler(this.OnMsgEvent);
			mMessageQueue.MessageTimerTickEvent += new MessageTimerTickEventHandler(this.OnTimerTick);

			//Create Context menu of wireless list view
			this.wirelessContextMenu.Popup += new EventHandler(this.wirelessContextMenu_Popup);
			this.mainPanelNoWireless.Visible = false;
			this.mainPanelWireless.Visible = false;
			this.connectPanel.Visible = false;
			this.blankPanel.Visible = true;
		}

		/// <summary>
		/// Dispose any disposable resources used by this form.
		/// </summary>
		/// <param name="disposing">Is the runtime calling Dispose?</param>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		/// <summary>
		/// Important!!: Testing has shown that if you specify anchoring on a control
		/// it can negatively effect resizing.  In testing we found that they should be
		/// set on a control by control basis.  Use the editor if possible to set the anchor
		/// and if that doesn't work then don't set it all.
		/// Adjust all dimensions from mock of size 240x268
		/// </summary>
		private void MyInitializeComponent()
		{
			#region Get Image and calculate scale factor

			//This is not 100% accurate. The computed resolution and scaling is an estimate.
			//The resolution is read once at startup; a change of the device dpi needs a restart.

			Graphics g = this.CreateGraphics();
			Device.SetResolution(g.DpiX);
			Device.ScalingFactor = (int)(Device.Resolution / Device.DefaultDpi);

			g.Dispose(); //Cant have extra objects hanging around.

			//Create Panels
			mainPanelNoWireless = new System.Windows.Forms.Panel();
			mainPanelWireless = new System.Windows.Forms.Panel();
			connectPanel = new System.Windows.Forms.Panel();
			blankPanel = new System.Windows.Forms.Panel();


			//Get graphics
			String fullBrand = AppHelpers.GetPrivateProfileString("", "CustomerBrand", "0");
			if (fullBrand == "1") fullCobrand=true;
			String resPath = AppHelpers.GetImageDir();

			if (fullCobrand)
			{
				Cust = new Bitmap(FileHelpers.AppendPath(resPath, "cobrand.bmp"));
			}
				else
			{
				Cust = new Bitmap(FileHelpers.AppendPath(resPath, "logo_customer_brand.bmp"));
				Brand = new Bitmap(FileHelpers.AppendPath(resPath, "logo_partner_brand.bmp"));
			}
			#endregion
			#region Component Creation
			//Setup the timer and statuslabel
			this.dummyStatusTextBox = new TextBox();
			this.connectTimer = new Timer();
			this.connectTimer.Interval = 1000;
			this.statusLabel = new NightRiderLabel(this.dummyStatusTextBox, this);

			//Set All Controls For Each Panel
			this.cancelConnectBtn = new Button();
			this.disconnectBtn = new Button();
			this.bookmarkBtn = new Button();
			this.connectLabel = new Label();
			this.connectTimeLabel = new Label();
			this.historyBtn = new Button();
			this.bookmarksBtn = new Button();
			this.searchByLocationBtn = new Button();
			this.noWirelessLabel1 = new Label();
			this.noWirelessLabel2 = new Label();
			this.noWirelessLabel3 = new Label();
			this.wirelessListView = new ListView();
			this.connectBtn = new Button();
			this.customSSIDBtn = new Button();
			this.SuspendLayout();
			#endregion
			#region Reparenting
			//Reparent All Components
			this.blankPanel.Parent = this;
			this.statusLabel.Parent = this;
			this.mainPanelNoWireless.Parent = this;
			this.mainPanelWireless.Parent = this;
			this.connectPanel.Parent = this;
			this.cancelConnectBtn.Parent = this.connectPanel;
			this.disconnectBtn.Parent = this.connectPanel;
			this.bookmarkBtn.Parent = this.connectPanel;
			this.connectLabel.Parent = this.connectPanel;
			this.connectTimeLabel.Parent = this.connectPanel;
			this.historyBtn.Parent = this.mainPanelNoWireless;
			this.bookmarksBtn.Parent = this.mainPanelNoWireless;
			this.searchByLocationBtn.Parent = this.mainPanelNoWireless;
			this.noWirelessLabel1.Parent = this.mainPanelNoWireless;
			this.noWirelessLabel2.Parent = this.mainPanelNoWireless;
			this.noWirelessLabel3.Parent = this.mainPanelNoWireless;
			this.wirelessListView.Parent = this.mainPanelWireless;
			this.connectBtn.Parent = this.mainPanelWireless;
			this.customSSIDBtn.Parent = this.mainPanelWireless;
			#endregion
			#region Image Loading and Scaling Dimension generation

			//This is used to resize controls after initial load time, not every time and not in paint!!
			ControlInitalRegion[this.statusLabel] = this.statusLabel.Bounds = new Rectangle(0,248,240,22);
			ControlInitalRegion[this.mainPanelNoWireless] = this.mainPanelNoWireless.Bounds = new Rectangle(2, 48, 236, 196);
			ControlInitalRegion[this.mainPanelWireless] = this.mainPanelWireless.Bounds = new Rectangle(2, 48, 236, 196);
			ControlInitalRegion[this.connectPanel] = this.connectPanel.Bounds = new Rectangle(2, 48, 236, 196);
			ControlInitalRegion[this.blankPanel] = this.blankPanel.Bounds = new Rectangle(2, 48, 236, 196);

			ControlInitalRegion[this.connectTimeLabel] = this.connectTimeLabel.Bounds = new Rectangle(28,92,176,20);
			ControlInitalRegion[this.connectLabel] = this.connectLabel.Bounds = new Rectangle(28,116,176,20);
			ControlInitalRegion[this.bookmarkBtn] = this.bookmarkBtn.Bounds = new Rectangle(28,140,176,20);
			ControlInitalRegion[this.disconnectBtn] = this.disconnectBtn.Bounds = new Rectangle(28,164,176,20);
			ControlInitalRegion[this.cancelConnectBtn] = this.cancelConnectBtn.Bounds = new Rectangle(28,48,176,20);

			ControlInitalRegion[this.historyBtn] = this.historyBtn.Bounds = new Rectangle(28,116,176,20);
			ControlInitalRegion[this.bookmarksBtn] = this.bookmarksBtn.Bounds = new Rectangle(28,140,176,20);
			ControlInitalRegion[this.searchByLocationBtn] = this.searchByLocationBtn.Bounds = new Rectangle(28,164,176,20);

			ControlInitalRegion[this.noWirelessLabel1] = this.noWirelessLabel1.Bounds = new Rectangle(4,16,232,20);
			ControlInitalRegion[this.noWirelessLabel2] = this.noWirelessLabel2.Bounds = new Rectangle(4,36,232,20);
			ControlInitalRegion[this.noWirelessLabel3] = this.noWirelessLabel3.Bounds = new Rectangle(4,56,232,20);

			ControlInitalRegion[this.wirelessListView] = this.wirelessListView.Bounds = new Rectangle(4,2,228,164);
			ControlInitalRegion[this.customSSIDBtn] = this.customSSIDBtn.Bounds = new Rectangle(4,172,96,20);
			ControlInitalRegion[this.connectBtn] = this.connectBtn.Bounds = new Rectangle(136,172,96,20);
#endregion
			#region Attrubutes
			//Set Attributes of certain controls
			this.wirelessListView.View = System.Windows.Forms.View.SmallIcon;
			this.connectLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.noWirelessLabel1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.noWirelessLabel2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.noWirelessLabel3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.connectTimeLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.statusLabel.ForeColor = System.Drawing.Color.SlateGray;
			this.noWirelessLabel1.ForeColor = System.Drawing.Color.Red;			
			this.noWirelessLabel3.ForeColor = System.Drawing.Color.Red;
			#endregion
			#region Event Handlers
			//Sudo Event wirring
			this.connectTimer.Tick += new EventHandler(this.connectTimer_Tick);

			//Mainpanel event wiring
			this.disconnectBtn.Click += new EventHandler(this.disconnectBtn_Click);
			this.bookmarkBtn.Click += new EventHandler(this.bookmarkBtn_Click);
			this.historyBtn.Click += new EventHandler(this.historyBtn_Click);
			this.bookmarksBtn.Click += new EventHandler(this.bookmarksBtn_Click);
			this.searchByLocationBtn.Click += new EventHandler(this.searchByLocationBtn_Click);
			this.connectBtn.Click += new EventHandler(this.connectBtn_Click);
			this.customSSIDBtn.Click += new EventHandler(this.customSSIDBtn_Click);
			this.wirelessListView.SelectedIndexChanged += new EventHandler(this.wirelessListView_SelectedIndexChanged);
			this.cancelConnectBtn.Click +=new EventHandler(cancelConnectBtn_Click);
			#endregion
			#region Text Setting
			//Set text and Fonts
			this.disconnectBtn.Text = ResWrapper.GetString("00001.DisconnectBtn");
			this.bookmarkBtn.Text = ResWrapper.GetString("00001.BookmarkConnectionBtn");
			this.historyBtn.Text = ResWrapper.GetString("M0031.History");
			this.bookmarksBtn.Text = ResWrapper.GetString("M0032.Bookmarks");
			this.searchByLocationBtn.Text = ResWrapper.GetString("00001.SearchLocationBtn");
			this.noWirelessLabel1.Text = ResWrapper.GetString("G0011.NoWireless1");
			this.noWirelessLabel2.Text = ResWrapper.GetString("G0011.NoWireless2");
			this.noWirelessLabel3.Text = ResWrapper.GetString("G0011.NoWireless3");
			this.connectBtn.Text = ResWrapper.GetString("00001.WirelessConnectBtn");
			this.customSSIDBtn.Text = ResWrapper.GetString("00001.PersonalWifi");
			this.cancelConnectBtn.Text = ResWrapper.GetString("00001.Cancel");
			#endregion
			#region Right Click Menu
			//Add items to the right click menu of wirelessListView
			this.wirelessContextMenu = new System.Windows.Forms.ContextMenu();
			this.MenuItemConnect = new System.Windows.Forms.MenuItem();
			this.MenuItemNSettings = new System.Windows.Forms.MenuItem();

			this.MenuItemConnect.Text = ResWrapper.GetString("00001.WirelessConnectBtn");
			this.MenuItemNSettings.Text = ResWrapper.GetString("00001.CustomWifi");
			this.MenuItemNSettings.Enabled = false;
			this.wirelessContextMenu.MenuItems.Add(this.MenuItemConnect);
			this.wirelessContextMenu.MenuItems.Add(this.MenuItemNSettings);
			this.wirelessListView.ContextMenu = wirelessContextMenu;
			this.MenuItemConnect.Click += new System.EventHandler(this.MenuItemConnect_Click);
			this.MenuItemNSettings.Click += new System.EventHandler(this.MenuItemNSettings_Click);
			#endregion
			#region Image List
			this.wirelessImageList = new ImageList();
			this.wirelessImageList.ImageSize = new Size(Device.ScalingFactor*56,Device.ScalingFactor*16);
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL0Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL1Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL2Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL3Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL4Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL5Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL6Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL7Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL8Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL9Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL10Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL11Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL12Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL13Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL14Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL15Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL16Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL17Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL12Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL13Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL14Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL15Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL16Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL17Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL18Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL19Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL20Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL21Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL22Image")));
			this.wirelessImageList.Images.Add(ResWrapper.GetImage(ResWrapper.GetString("BW000.WL23Image")));
			this.wirelessListView.SmallImageList = this.wirelessImageList;
#endregion
			#region Misc Stuff

			//Miscellaneous
			this.AutoScaleDimensions = new System.Drawing.SizeF(96.0F, 96.0F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
																
			this.Resize+=new EventHandler(OnResize);

			this.Paint += new PaintEventHandler(OnPaint);
			this.ResumeLayout(false);

			#endregion
			#region Initial Resizing
			this.statusLabel.Font = new Font("Tahoma",9, FontStyle.Bold|FontStyle.Italic);
			this.cancelConnectBtn.Font = new Font("Tahoma",9, FontStyle.Bold);
			bFormCreated = true;
			this.ResumeLayout(false);
			#endregion
		}

		/// <summary>
		/// The designer version of the layout. The form builds its controls through
		/// MyInitializeComponent, and this method is not called in the code shown.
		/// </summary>
		private void InitializeComponent()
		{
			this.dummyStatusTextBox = new TextBox();
			this.connectTimer = new System.Windows.Forms.Timer();
			this.mainPanelNoWireless = new System.Windows.Forms.Panel();
			this.noWirelessLabel1 = new Label();
			this.searchByLocationBtn = new Button();
			this.bookmarksBtn = new Button();
			this.historyBtn = new Button();
			this.noWirelessLabel2 = new Label();
			this.noWirelessLabel3 = new Label();
			this.mainPanelWireless = new System.Windows.Forms.Panel();
			this.customSSIDBtn = new Button();
			this.connectBtn = new Button();
			this.wirelessListView = new System.Windows.Forms.ListView();
			this.connectPanel = new System.Windows.Forms.Panel();
			this.cancelConnectBtn = new Button();
			this.connectTimeLabel = new Label();
			this.connectLabel = new Label();
			this.bookmarkBtn = new Button();
			this.disconnectBtn = new Button();
			this.blankPanel = new System.Windows.Forms.Panel();

			this.mainPanelNoWireless.SuspendLayout();
			this.mainPanelWireless.SuspendLayout();
			this.connectPanel.SuspendLayout();
			this.SuspendLayout();

			this.dummyStatusTextBox.Location = new System.Drawing.Point(0, 248);
			this.dummyStatusTextBox.Name = "dummyStatusTextBox";
			this.dummyStatusTextBox.Size = new System.Drawing.Size(240, 21);
			this.dummyStatusTextBox.TabIndex = 3;
			this.dummyStatusTextBox.Text = "StAtUs TeXt";
			// 
			// mainPanelNoWireless
			// 
			this.mainPanelNoWireless.BackColor = System.Drawing.Color.Red;
			this.mainPanelNoWireless.Controls.Add(this.noWirelessLabel1);
			this.mainPanelNoWireless.Controls.Add(this.searchByLocationBtn);
			this.mainPanelNoWireless.Controls.Add(this.bookmarksBtn);
			this.mainPanelNoWireless.Controls.Add(this.historyBtn);
			this.mainPanelNoWireless.Location = new System.Drawing.Point(2, 48);
			this.mainPanelNoWireless.Name = "mainPanelNoWireless";
			this.mainPanelNoWireless.Size = new System.Drawing.Size(236, 196);
			// 
			// noWirelessLabel1
			// 
			this.noWirelessLabel1.ForeColor = System.Drawing.Color.Red;
			this.noWirelessLabel1.Location = new System.Drawing.Point(16, 16);
			this.noWirelessLabel1.Name = "noWirelessLabel1";
			this.noWirelessLabel1.Size = new System.Drawing.Size(208, 36);
			this.noWirelessLabel1.Text = "no wireless";
			// 
			// searchByLocationBtn
			// 
			this.searchByLocationBtn.Location = new System.Drawing.Point(28, 164);
			this.searchByLocationBtn.Name = "searchByLocationBtn";
			this.searchByLocationBtn.Size = new System.Drawing.Size(176, 20);
			this.searchByLocationBtn.TabIndex = 1;
			this.searchByLocationBtn.Text = "SeArCh By LoCaTiOn";
			this.searchByLocationBtn.Click += new System.EventHandler(this.searchByLocationBtn_Click);
			// 
			// bookmarksBtn
			// 
			this.bookmarksBtn.Location = new System.Drawing.Point(28, 140);
			this.bookmarksBtn.Name = "bookmarksBtn";
			this.bookmarksBtn.Size = new System.Drawing.Size(176, 20);
			this.bookmarksBtn.TabIndex = 2;
			this.bookmarksBtn.Text = "BoOkMaRkS";
			this.bookmarksBtn.Click += new System.EventHandler(this.bookmarksBtn_Click);
			// 
			// historyBtn
			// 
			this.historyBtn.Location = new System.Drawing.Point(28, 116);
			this.historyBtn.Name = "historyBtn";
			this.historyBtn.Size = new System.Drawing.Size(176, 20);
			this.historyBtn.TabIndex = 3;
			this.historyBtn.Text = "HiStOrY";
			this.historyBtn.Click += new System.EventHandler(this.historyBtn_Click);
			// 
			// noWirelessLabel2
			// 
			this.noWirelessLabel2.Location = new System.Drawing.Point(0, 0);
			this.noWirelessLabel2.Name = "noWirelessLabel2";
			this.noWirelessLabel2.Size = new System.Drawing.Size(100, 20);
			// 
			// noWirelessLabel3
			// 
			this.noWirelessLabel3.Location = new System.Drawing.Point(0, 0);
			this.noWirelessLabel3.Name = "noWirelessLabel3";
			this.noWirelessLabel3.Size = new System.Drawing.Size(100, 20);
			// 
			// mainPanelWireless
			// 
			this.mainPanelWireless.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(255)), ((System.Byte)(128)));
			this.mainPanelWireless.Controls.Add(this.customSSIDBtn);
			this.mainPanelWireless.Controls.Add(this.connectBtn);
			this.mainPanelWireless.Controls.Add(this.wirelessListView);
			this.mainPanelWireless.Location = new System.Drawing.Point(2, 48);
			this.mainPanelWireless.Name = "mainPanelWireless";
			this.mainPanelWireless.Size = new System.Drawing.Size(236, 196);
			// 
			// customSSIDBtn
			// 
			this.customSSIDBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left))));
			this.customSSIDBtn.Location = new System.Drawing.Point(4, 172);
			this.customSSIDBtn.Name = "customSSIDBtn";
			this.customSSIDBtn.Size = new System.Drawing.Size(96, 20);
			this.customSSIDBtn.TabIndex = 0;
			this.customSSIDBtn.Text = "SeTtInGs";
			// 
			// connectBtn
			// 
			this.connectBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
			this.connectBtn.Location = new System.Drawing.Point(136, 172);
			this.connectBtn.Name = "connectBtn";
			this.connectBtn.Size = new System.Drawing.Size(96, 20);
			this.connectBtn.TabIndex = 1;
			this.connectBtn.Text = "CoNnEcT";
			// 
			// wirelessListView
			// 
			this.wirelessListView.Location = new System.Drawing.Point(4, 4);
			this.wirelessListView.Name = "wirelessListView";
			this.wirelessListView.Size = new System.Drawing.Size(228, 164);
			this.wirelessListView.TabIndex = 2;
			this.wirelessListView.View = System.Windows.Forms.View.SmallIcon;
			// 
			// connectPanel
			// 
			this.connectPanel.BackColor = System.Drawing.Color.Blue;
			this.connectPanel.Controls.Add(this.cancelConnectBtn);
			this.connectPanel.Controls.Add(this.connectTimeLabel);
			this.connectPanel.Controls.Add(this.connectLabel);
			this.connectPanel.Controls.Add(this.bookmarkBtn);
			this.connectPanel.Controls.Add(this.disconnectBtn);
			this.connectPanel.Location = new System.Drawing.Point(2, 48);
			this.connectPanel.Name = "connectPanel";
			this.connectPanel.Size = new System.Drawing.Size(236, 196);
			// 
			// cancelConnectBtn
			// 
			this.cancelConnectBtn.Location = new System.Drawing.Point(28, 48);
			this.cancelConnectBtn.Name = "cancelConnectBtn";
			this.cancelConnectBtn.Size = new System.Drawing.Size(176, 20);
			this.cancelConnectBtn.TabIndex = 0;
			this.cancelConnectBtn.Text = "CaNcEl";
			this.cancelConnectBtn.Click +=new EventHandler(cancelConnectBtn_Click);
			// 
			// connectTimeLabel
			// 
			this.connectTimeLabel.Location = new System.Drawing.Point(28, 92);
			this.connectTimeLabel.Name = "connectTimeLabel";
			this.connectTimeLabel.Size = new System.Drawing.Size(172, 20);
			this.connectTimeLabel.Text = "CoNnEcT TiMe";
			this.connectTimeLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// connectLabel
			// 
			this.connectLabel.Location = new System.Drawing.Point(28, 116);
			this.connectLabel.Name = "connectLabel";
			this.connectLabel.Size = new System.Drawing.Size(176, 20);
			this.connectLabel.Text = "CoNnEcT To";
			this.connectLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// bookmarkBtn
			// 
			this.bookmarkBtn.Location = new System.Drawing.Point(28, 140);
			this.bookmarkBtn.Name = "bookmarkBtn";
			this.bookmarkBtn.Size = new System.Drawing.Size(176, 20);
			this.bookmarkBtn.TabIndex = 3;
			this.bookmarkBtn.Text = "BoOkMaRk CoNnEcTiOn";
			// 
			// disconnectBtn
			// 
			this.disconnectBtn.Location = new System.Drawing.Point(28, 164);
			this.disconnectBtn.Name = "disconnectBtn";
			this.disconnectBtn.Size = new System.Drawing.Size(176, 20);
			this.disconnectBtn.TabIndex = 4;
			this.disconnectBtn.Text = "DiScOnNeCt";
			// 
			// blankPanel
			// 
			this.blankPanel.Location = new System.Drawing.Point(2, 48);
			this.blankPanel.Name = "blankPanel";
			this.blankPanel.Size = new System.Drawing.Size(236, 196);
			// 
			// PrimaryForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.Controls.Add(this.mainPanelNoWireless);
			this.Controls.Add(this.mainPanelWireless);
			this.Controls.Add(this.connectPanel);
			this.Controls.Add(this.dummyStatusTextBox);
			this.Controls.Add(this.blankPanel);
			this.Name = "PrimaryForm";
			this.Text = "PrImArY FoRm";

			this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);

			this.mainPanelNoWireless.ResumeLayout(false);
			this.mainPanelWireless.ResumeLayout(false);
			this.connectPanel.ResumeLayout(false);
			this.ResumeLayout(false);


		}

		#endregion
		#region Event Handling
		public void OnMsgEvent(object sender, MessageAvailEventArgs e)
		{
			// This function maintains the thread-switching benefits of the message
			// queues while allowing for arbitrary types to be passed through the 
			// message queue.  The mParams are objects now.
			// By convention the first parm is a uniquely-typed message id.

			// Now that we have PostMessage routines, we just need to extract the data
			// here and call the handler.

			if(e.mParams[0] == null)
				return;

			// The first element is a message id. Only id 0 (an app state change) is handled, and
			// other ids are ignored.
			switch((int) e.mParams[0])
			{
				case 0:
					// State change
					UpdateState((EAppStates) e.mParams[1]);
					break;
			
				default:
					break;
			}
		}

		public void PostMessageAppState(EAppStates iState)
		{
			// The id 0 here must match the case in OnMsgEvent. The state is posted to the queue so
			// the update runs on the queue's handler thread.
			mMessageQueue.PostMessage(new object[]{0,iState});			
		}

		/// <summary>
		/// Pushes the application state that matches the current UI state.
		/// </summary>
		public void UpdateUIState()
		{
			switch (mUIState)
			{
				case EPrimaryUIStates.eConnected:
					AppStatus.SSetAppState(EAppStates.ePostGetSoftwareUpdate);
					break;

				case EPrimaryUIStates.eReady:
					AppStatus.SSetAppState(EAppStates.eApplicationReady);
					break;
			}
		}

		/// <summary>
		/// The state machine that manages the state of the UI.  Should be in 
		/// sync with the AppStatus state at all times, and should not need to query it.
		/// Only called from OnMsgEvent to allow for consistant state transition handling.
		/// </summary>
		/// <param name="iState">The new state to transition to.</param>
		private void UpdateState(EAppStates iState)
		{
			switch (iState)
			{
				case EAppStates.eConnected:
					mUIState = EPrimaryUIStates.eConnected;
					mConnectStartTime = System.DateTime.Now;
					connectTimer.Enabled = true;
					break;

				case EAppStates.eFatalError:
				case EAppStates.eSetupFailure:
					mUIState = EPrimaryUIStates.eFatalError;
					break;

				case EAppStates.eInit:
				case EAppStates.eLoadConfig:
					mUIState = EPrimaryUIStates.eStartUp;
					break;
				
				case EAppStates.eApplicationReady:
					mUIState = EPrimaryUIStates.eReady;
					break;
				
				case EAppStates.eEstablishConnect:
					mUIState = EPrimaryUIStates.eConnecting;
					break;
				
				// UpdateUI sees eCancelConnect and raises eDisconnect itself.
				case EAppStates.eDialCancel:
					// CancelConnect button was pressed while dialer is connecting
					//	this state is not recognized by the dialing logic.
					mUIState = EPrimaryUIStates.eCancelConnect;
					break;
				
				case EAppStates.eMediaSense:
					RefreshData();
					break;
			
				case EAppStates.eValidateUser:
					break;

				case EAppStates.eDisconnect:
					mUIState = EPrimaryUIStates.eDisconnecting;
					connectTimer.Enabled = false;
					break;

				case EAppStates.eQuit:
					mUIState = EPrimaryUIStates.eShutdown;
					break;

				case EAppStates.eObtainIP:
					break;

				case EAppStates.eGetPhoneBookZip:
					break;

				case EAppStates.eGetPhoneBookTimestamp:
					break;

				case EAppStates.eGetPhoneBookMRU:
					break;

				case EAppStates.eGetPhoneBookFilesEx:
					mUIState = EPrimaryUIStates.eUpdatingPB;
					break;
				
				case EAppStates.eGetSoftwareUpdate:
					mUIState = EPrimaryUIStates.eUpdatingSW;
					break;
				
				case EAppStates.eGetCTLNumber:
					mUIState = EPrimaryUIStates.eUpdatePhoneNo;
					break;
				
				case EAppStates.eRescanSSID:
					mUIState = EPrimaryUIStates.eRescanningSSID;
					break;

				case EAppStates.ePostGetSoftwareUpdate:
					mUIState = EPrimaryUIStates.ePrevStateAfterUpdates;
					break;

				case EAppStates.eNeedUserTSANandTSPort:
					break;

				case EAppStates.eNeedUserPhone:
					break;

				// Returning here skips UpdateUI and the menu update, so the UI keeps its previous
				// state after the error box.
				case EAppStates.eConnectionFailed:
					ConnectionFailureReason.DescribeFailReason(ConnectionFailureReason.FailureCode);

					AppHelpers.ErrorAppMessageBox(ConnectionFailureReason.FailureReason );
					return;

				default:
					break;
			}

			UpdateUI();
			mMenu.SetMenuState(iState);
		}
		
		/// <summary>
		/// Refresh the display when returning to the app.
		/// </summary>
		private void UpdateUI()
		{
			switch (mUIState)
			{
				case EPrimaryUIStates.eStartUp:
					statusLabel.BackColor = kWorkingColor;
					statusLabel.Activate = true;
					statusLabel.Text = ResWrapper.GetString("00002.Loading");
					connectPanel.Visible = false;
					blankPanel.Visible = true;
					break;

				case EPrimaryUIStates.eReady:
					// mUIStateLastChanged is recorded only for the stable states (ready,
					// connected, disconnecting, shutdown and fatal error), not for the transient
					// ones.
					mUIStateLastChanged = mUIState;
					statusLabel.BackColor = kReadyColor;
					statusLabel.Activate = false;
					statusLabel.Text = ResWrapper.GetString("00002.Ready");
					connectPanel.Visible = false;
					blankPanel.Visible = false;
					break;

				case EPrimaryUIStates.eUpdatePhoneNo:
					DataRow dr = sydeTixData.GetCurrentConnectRow();
					connectLabel.Text = (string)dr["DialStringAssembled"];
					break;

				case EPrimaryUIStates.eConnecting:
					statusLabel.BackColor = kWorkingColor;
					statusLabel.Activate = true;
					statusLabel.Text = ResWrapper.GetString("00002.Connecting");
					connectPanel.Visible = true;
					blankPanel.Visible = false;
					bookmarkBtn.Enabled = false;
					disconnectBtn.Enabled = false;
					// Display cancel button only when connecting - not requestion phone no
					cancelConnectBtn.Visible = true;
					cancelConnectBtn.Enabled = true;
					DataRow conDr = sydeTixData.GetCurrentConnectRow();
					connectTimeLabel.Text = "";
					// A connect that has already failed may have dropped the row.
					switch(conDr == null ? "" : (string)conDr["RowType"])
					{
						case "DIALUP":
							connectLabel.Text = (string)conDr["DialStringAssembled"];
							break;
						case "WIRED":
							break;
						case "WIRELESS":
							connectLabel.Text = (string)conDr["SSID"];
							break;
					}
					break;

				case EPrimaryUIStates.eCancelConnect:
					statusLabel.BackColor = kWorkingColor;
					statusLabel.Activate = true;
					statusLabel.Text = ResWrapper.GetString("00001.CancelingConnection");
					connectPanel.Visible = true;
					blankPanel.Visible = false;
					bookmarkBtn.Enabled = false;
					disconnectBtn.Enabled = false;
					cancelConnectBtn.Enabled = false;
					// Fire off a disconnect
					AppStatus.SSetAppState(EAppStates.eDisconnect);
					break;

				case EPrimaryUIStates.eUpdatingSW:
					statusLabel.BackColor = kWorkingColor;
					statusLabel.Activate = true;
					statusLabel.Text = ResWrapper.GetString("E0008.UpdateSW");
					break;
				
				case EPrimaryUIStates.eUpdatingPB:
					statusLabel.BackColor = kWorkingColor;
					statusLabel.Activate = true;
					statusLabel.Text = ResWrapper.GetString("E0007.UpdatePB");
					break;

				case EPrimaryUIStates.eRescanningSSID:
					WirelessSniff();
					break;

				// This state is changed back to eConnected right away, so later checks see
				// Connected.
				case EPrimaryUIStates.ePrevStateAfterUpdates:
					mUIState = EPrimaryUIStates.eConnected;
					statusLabel.BackColor = kReadyColor;
					statusLabel.Activate = false;
					statusLabel.Text = ResWrapper.GetString("00002.Connected");
					connectPanel.Visible = true;
					blankPanel.Visible = false;
					break;

				case EPrimaryUIStates.eConnected:
					mUIStateLastChanged = mUIState;
					statusLabel.BackColor = kReadyColor;
					statusLabel.Activate = false;
					statusLabel.Text = ResWrapper.GetString("00002.Connected");
					connectPanel.Visible = true;
					blankPanel.Visible = false;
					DataRow currCn = sydeTixData.GetCurrentConnectRow();
					if(sydeTixData.DoesBookmarkExist(currCn))
						this.bookmarkBtn.Enabled = false;
					else
						this.bookmarkBtn.Enabled = true;
					disconnectBtn.Enabled = true;
					cancelConnectBtn.Visible = false;
					break;

				case EPrimaryUIStates.eDisconnecting:
					mUIStateLastChanged = mUIState;
					statusLabel.BackColor = kWorkingColor;
					statusLabel.Activate = true;
					if (AbortConnect.Abort == true)
						statusLabel.Text = ResWrapper.GetString("00001.CancelingConnection");
					else
						statusLabel.Text = ResWrapper.GetString("00002.Disconnecting");

					connectPanel.Visible = true;
					blankPanel.Visible = false;
					bookmarkBtn.Enabled = false;
					disconnectBtn.Enabled = false;
					break;

				case EPrimaryUIStates.eShutdown:
					mUIStateLastChanged = mUIState;
					statusLabel.BackColor = kWorkingColor;
					statusLabel.Activate = true;
					statusLabel.Text = ResWrapper.GetString("00002.Shutdown");
					connectPanel.Visible = false;
					blankPanel.Visible = true;
					bookmarkBtn.Enabled = false;
					disconnectBtn.Enabled = false;
					break;

				case EPrimaryUIStates.eFatalError:
					mUIStateLastChanged = mUIState;
					statusLabel.BackColor = kErrorColor;
					statusLabel.Activate = false;
					statusLabel.Text = ResWrapper.GetString("00002.FatalAppError");
					connectPanel.Visible = false;
					blankPanel.Visible = true;
					bookmarkBtn.Enabled = false;
					disconnectBtn.Enabled = false;
					break;
			}

			string sPersonalWiFi;
			if (mUIState == EPrimaryUIStates.eReady)
			{
				// Turn off personal wifi support		
				sPersonalWiFi = sydeTixData.GetConfigValue("PersonalWiFi");
				// Personal Wi-Fi is only ever switched off, by the value "no" in any case. Nothing
				// here re-enables it.
				if( (sPersonalWiFi != null)	&& (sPersonalWiFi != "") )
				{
					sPersonalWiFi = sPersonalWiFi.ToLower();
					if( sPersonalWiFi == "no")
					{ 
						this.customSSIDBtn.Enabled = false;
						this.MenuItemNSettings.Enabled = false;
						bPersonalWifi = false;
					}
				}

				if (HALWrapper.IsWireless())
				{
					mainPanelNoWireless.Visible = false;
					historyBtn.Visible = false;
					bookmarksBtn.Visible = false;
					searchByLocationBtn.Visible = false;
					noWirelessLabel1.Visible = false;
					noWirelessLabel2.Visible = false;
					noWirelessLabel3.Visible = false;
					// Initializing only when the wireless panel was hidden keeps repeated Ready
					// updates from restarting the sniff and the counter.
					if (mainPanelWireless.Visible == false)
					{
						WirelessInitialize();
						mTickCounterForWireless = 0;
					}
					mainPanelWireless.Visible = true;
				}
				else
				{
					mTickCounterForWiFiList = 0;
					mainPanelNoWireless.Visible = true;
					historyBtn.Visible = true;
					bookmarksBtn.Visible = true;
					searchByLocationBtn.Visible = true;
					noWirelessLabel1.Visible = true;
					noWirelessLabel2.Visible = true;
					noWirelessLabel3.Visible = true;
					mainPanelWireless.Visible = false;
				}

			}
			else if(mUIState == EPrimaryUIStates.eConnected || mUIState == EPrimaryUIStates.eConnecting
				 || mUIState == EPrimaryUIStates.eUpdatePhoneNo || mUIState == EPrimaryUIStates.eCancelConnect
				 || mUIState == EPrimaryUIStates.eDisconnecting || mUIState == EPrimaryUIStates.ePrevStateAfterUpdates)
			{
				mainPanelNoWireless.Visible = false;
				mainPanelWireless.Visible = false;
			}
			// For updatepb and updatesw, appropriately set visibility of controls 
			else if( (mUIState == EPrimaryUIStates.eUpdatingPB || mUIState == EPrimaryUIStates.eUpdatingSW) && connectPanel.Visible == true)
			{
				mainPanelNoWireless.Visible=false;
				mainPanelWireless.Visible=false;
			}
			else if( (mUIState == EPrimaryUIStates.eUpdatingPB || mUIState == EPrimaryUIStates.eUpdatingSW) && connectPanel.Visible == false)
			{
				mainPanelNoWireless.Visible=true;
				historyBtn.Visible = true;
				bookmarksBtn.Visible = true;
				searchByLocationBtn.Visible = true;
				noWirelessLabel1.Visible = true;
				noWirelessLabel2.Visible = true;
				noWirelessLabel3.Visible = true;
				mainPanelWireless.Visible=false;
			}
			else
			{
				mainPanelNoWireless.Visible = true;
				mainPanelWireless.Visible = false;
			}
		}
		#endregion
		#region General Event Handling
		private void disconnectBtn_Click(object sender, System.EventArgs e)
		{
			SQMAssembly.SQM.SetDisconnectReason("1");//Manual disconnect
			AppStatus.SSetAppState(EAppStates.eDisconnect);
		}

		private void bookmarkBtn_Click(object sender, System.EventArgs e)
		{
			//Let's gets the current connection and convert it to a bookmark.
			DataRow conRow = sydeTixData.GetCurrentConnectRow(); 
			sydeTixData.MakeBookmarkFromCurrentConnectRow(conRow, conRow["ConnectName"].ToString());
			this.bookmarkBtn.Enabled = false;
		}

		private void cancelConnectBtn_Click(object sender, System.EventArgs e)
		{
			AbortConnect.Abort = true;
			DebugLogger.SLogLine(this, 20, "User pressed Cancel Connect button");
			AppStatus.SSetAppState(EAppStates.eDialCancel);
		}
		#endregion
		#region Tick and Sniff
		private void OnTimerTick(object sender, System.EventArgs e)
		{
			statusLabel.Pulse();

			if (mUIState == EPrimaryUIStates.eReady)
			{
				if (mainPanelWireless.Visible)
				{
					mTickCounterForWireless++;
					// At 45 ticks the list is rescanned, and only while Ready with the wireless
					// panel showing. The tick period is set by MessageQueue.
					if (mTickCounterForWireless >= 45)
					{
						mTickCounterForWireless = 0;
						WirelessSniff();
					}
				}
				else if (mainPanelNoWireless.Visible)
				{
					mTickCounterForWiFiList++;
					if (mTickCounterForWiFiList > 120)
					{
						mTickCounterForWiFiList = 0;
					}
				}
			}
			// This check sits outside the increment block. It fires only on the tick where the
			// counter has just reached exactly 120. The counter wraps to 0 on the following tick,
			// once it exceeds 120.
			if(mTickCounterForWiFiList == 120 && mUIState == EPrimaryUIStates.eReady && mainPanelNoWireless.Visible)
			{
				HALWrapper.EnumerateWifiHardware();
			}
		}

		private void connectTimer_Tick(object sender, System.EventArgs e)
		{
			TimeSpan ts = System.DateTime.Now - mConnectStartTime;
			// For example, 1 day 2 h 3 min 4 s shows as "1:02:03:04". The "##0" format prints 0
			// days as "0".
			connectTimeLabel.Text = ts.Days.ToString("##0") + ":" + ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00");
			if (mIsAWirelessConnection == true)
			{
				ReadRegistryForDisconnection();
			}
		}
		#endregion
		#region Popup Menus
		private void historyBtn_Click(object sender, System.EventArgs e)
		{
			HistoryForm histForm = new HistoryForm();
			if (histForm.ShowDialog() == DialogResult.OK)
			{
				AppStatus.SSetAppState(EAppStates.eEstablishConnect);
			}
			histForm.Dispose();
		}

		private void bookmarksBtn_Click(object sender, System.EventArgs e)
		{
			BookmarksForm bmForm = new BookmarksForm();
			if (bmForm.ShowDialog() == DialogResult.OK)
			{
				AppStatus.SSetAppState(EAppStates.eEstablishConnect);
			}
			bmForm.Dispose();
		}

		private void searchByLocationBtn_Click(object sender, System.EventArgs e)
		{
			SearchLocationForm locForm = new SearchLocationForm();
			if (locForm.ShowDialog() == DialogResult.OK)
				AppStatus.SSetAppState(EAppStates.eEstablishConnect);
			locForm.Dispose();
		}
		#endregion
		#region Wireless Specific Code
		private void RefreshData()
		{
			DebugLogger.SLogLine(this, 1, "start refreshData");
			
			// Get local copy of sniff data to process
			BaseDataTable localDT = HardwareAssembly.HALWrapper.GetSniffResult();

			// Show controls 
			if (localDT == null || localDT.Rows.Count == 0)
			{
				historyBtn.Visible = true;
				bookmarksBtn.Visible = true;
				searchByLocationBtn.Visible = true;
				noWirelessLabel1.Visible = true;
				noWirelessLabel2.Visible = true;
				noWirelessLabel3.Visible = true;
				// Enumerate wi-fi cards 
				// Need to enumerate if there's a slot that was in use the last time and now is offline
				// and or if there's a slot that was offline the last time and now is not offline
				HardwareAssembly.HALWrapper.EnumerateHardware();
			}
			else
			{
				wirelessListView.Visible = true;
				connectBtn.Visible = true;
				customSSIDBtn.Visible = true;
			}
			
			if(mUIState == EPrimaryUIStates.eReady)
			{
				if (HALWrapper.IsWireless())
				{
					// A null sniff table leads to a new sniff and an early return. The cached list
					// is left as it was.
					if (localDT == null)
					{
						DebugLogger.SLogError(this, 0, "Cannot populate wireless sniff list; null data table");
						WirelessSniff();
						DebugLogger.SLogLine(this, 1, "end refreshData");
						return;
					}
					filterSniff(ref localDT);

					// Stays true only when the row count and every SSID in order match the cached
					// table; false triggers a repopulate.
					bool isDataSame = true;
					if(mWirelessDT != null)
					{
						if(localDT.Rows.Count == mWirelessDT.Rows.Count)
						{
							for(int i=0;i<localDT.Rows.Count;i++)
							{
								// One SSID mismatch at the same index is enough to force a
								// rebuild. A reorder of the same SSIDs therefore also counts as a
								// change.
								if((string)localDT.Rows[i]["SSID"] != (string)mWirelessDT.Rows[i]["SSID"])
								{
									isDataSame = false;
									break;
								}
							}
						}
						else
						{
							isDataSame = false;
						}
					}
					else
					{
						isDataSame = false;
					}

					if(!isDataSame)
					{
						mWirelessDT = localDT;
						WirelessListViewPopulate();
					}

					// If the unit encounters a condition where the link goes into
					//	autoconfig, a NULL value should be returned for the SSID. 
					//	It is then necessary to connect to a new SSID.						
					if (HALWrapper.GetCurrentSSID() == "")
					{
						if (mWirelessDT.Rows.Count > 0)
							HALWrapper.UnreliableConnectToWireless(mWirelessDT.Rows[0]);
					}
				}					
			}
			DebugLogger.SLogLine(this, 1, "end refreshData");
		}

		private void WirelessInitialize()
		{
			DebugLogger.SLogLine(this, 1, "start wirelessInitialize");
			connectBtn.Enabled = false;
			if (bPersonalWifi)
				customSSIDBtn.Enabled = true;

			WirelessSniff();
			
			// Passing nulls re-evaluates the Connect button state after the list may have changed.
			wirelessListView_SelectedIndexChanged(null, null);
			DebugLogger.SLogLine(this, 1, "end wirelessInitialize");
		}

		private void WirelessSniff()
		{
			DebugLogger.SLogLine(this, 1, "start wirelessSniff");
			statusLabel.Text = ResWrapper.GetString("00001.ScanningLabel");
			statusLabel.BackColor = kWorkingColor;
			statusLabel.Activate = true;
			// Refresh paints the scanning status before DoSniff runs. Completion is reported
			// through the menu's OnDataChange.
			this.Refresh();

			HALWrapper.DoSniff(new taltaFen.NotifyCompletion(this.mMenu.OnDataChange));

			DebugLogger.SLogLine(this, 1, "end wirelessSniff");
		}

		/// <summary>
		/// A destructive filter for PrimaryForm only.
		/// </summary>
		/// <param name="oSniff">
		/// Input/output structure of all the APs we can see. Filtered out to show the sydeTix only ones.
		/// </param>
		private static void filterSniff(ref BaseDataTable oSniff)
		{			
			DebugLogger.SLogLine(null, 1, "Start FilterSSIDList");

			// This adds the IsSydeTix column to the caller's table itself, and AcceptChanges
			// commits it before the clone below copies the schema. A second call on the same table
			// would try to add the column again.
			oSniff.Columns.Add("IsSydeTix");
			oSniff.AcceptChanges();

			BaseDataTable oSniffCopy = oSniff.Clone();

			//Now sort the aps found in asecending order of RSSI,so filter list will have aps in descending order of RSSI
			DataRow[] dr = oSniff.Sort("RSSI ASC");

			// mixedmode is "YES" if we can connect public/private hotspot also. NO is only public
			// This part of code will make sure that only public hotspots are visible in that mode 
			string mixedmode = soldeTec.sydeTixData.GetConfigValue("PersonalWiFi");
				
			for(int i=0; i<dr.Length; i++)
			{
				if( (dr[i]["SSID"] == null) ||
					((string)dr[i]["SSID"] == ""))
					continue;
				// InfrastructureMode "0" rows are skipped, so only rows with any other mode value
				// reach the list.
				if( (string)dr[i]["InfrastructureMode"] == "0")
					continue;
				if( soldeTec.sydeTixData.IsSSIDKnown((string)dr[i]["SSID"]))
				{
					dr[i]["IsSydeTix"] = "Y";
				}
				else // not known(not an sydetix ap)
				{
					// With PersonalWiFi unset, empty or "NO" (any case), unknown SSIDs are dropped
					// entirely, so only known hotspots remain.
					if(mixedmode == null || mixedmode=="" || mixedmode.ToUpper() == "NO")
						continue;
					else
						dr[i]["IsSydeTix"] = "N";

				}
				// ImportRowUnique on "SSID" keeps only one row per SSID. Which duplicate survives
				// depends on the RSSI ascending order the rows are visited in.
				oSniffCopy.ImportRowUnique(dr[i], "SSID");
			}
			oSniffCopy.AcceptChanges();

			// Now recreate oSniff from oSniffCopy
			oSniff.Clear();
			// Rows are re-imported sorted by IsSydeTix descending, so known ("Y") hotspots come
			// before unknown ("N") ones; within each group the order left by the earlier RSSI sort
			// is kept only as far as Sort keeps it.
			oSniff.ImportFromDataRows(oSniffCopy.Sort("IsSydeTix DESC"));
			oSniff.AcceptChanges();

			DebugLogger.SLogLine(null, 1, "End FilterSSIDList");
		}

		/// <summary>
		/// Once the connect button is pressed set AppState to connect and return back if either successfull 
		/// or if failed so that the user knows the connection failure reason.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void connectBtn_Click(object sender, System.EventArgs e)
		{
			int iIndex = wirelessGetSelected();
			if (iIndex < 0)
				return;

			// The list view index is used directly as a row index, which relies on
			// WirelessListViewPopulate adding one item per row in table order.
			DataRow selRow = mWirelessDT.Rows[iIndex];
			DataRow connectRow=null;
			LoginInformationForm lif;
			// Make sure user has a valid name/password
			if ((string)selRow["IsSydeTix"] == "Y")
			{
				if( (sydeTixData.GetUserPrefValue("UserName", "") == null) ||
					(sydeTixData.GetUserPrefValue("UserName", "") == ""))
				{
					lif = new LoginInformationForm();
					// The login dialog is shown again for as long as it returns Retry.
					while(lif.ShowDialog()==DialogResult.Retry)
					{
					}
					if (lif.DialogResult == DialogResult.Cancel)
					{
						lif.Dispose();
						return;
					}
					lif.Dispose();
				}
			}
			
			// Start Connecting
			connectBtn.Enabled = false;
			customSSIDBtn.Enabled = false;
			
			// Personal Wi-Fi process call
			if((string)selRow["IsSydeTix"]=="N" && (string)selRow["Privacy"]=="1")
			{
				DataRow dr = null;
				dr = soldeTec.sydeTixData.getBookMarkDetails((string)selRow["SSID"]);
				if(dr != null)
				{
					dr["ConnectSource"]="Bookmark";
					dr["ConnectionSource"]="";
					// has been seen before      
					soldeTec.sydeTixData.MakeCurrentConnectRowFromBookmark(dr);
					soldeTec.sydeTixData.SetCurrentConnectNamedField("Prefix", "");
					soldeTec.sydeTixData.SetCurrentConnectNamedField("Suffix", "");
					AppStatus.SSetAppState(EAppStates.eEstablishConnect);    
					return;
				}
				dr = soldeTec.sydeTixData.getHistoryDetails((string)selRow["SSID"]);
				if(dr !=null)
				{
					dr["ConnectSource"]="History";
					dr["ConnectionSource"]="";
					// have seen before                 
					soldeTec.sydeTixData.MakeCurrentConnectRowFromHistory(dr);
					soldeTec.sydeTixData.SetCurrentConnectNamedField("Prefix", "");
					soldeTec.sydeTixData.SetCurrentConnectNamedField("Suffix", "");
					AppStatus.SSetAppState(EAppStates.eEstablishConnect);    
					return;
				}
				
				NetworkSettings newWirelessNetSettings = new NetworkSettings();
				
				// Creating new wirelessnetsettings. IF w/o wep then it does not have to show up this screen.
				newWirelessNetSettings.SSID = selRow["SSID"] as string;
				newWirelessNetSettings.Mode = ResWrapper.GetString("00012.Open");
				newWirelessNetSettings.NetworkKey = "";
				// Save NetworkSettings object
				soldeTec.sydeTixData.SaveNetWorkSettings(newWirelessNetSettings, newWirelessNetSettings.SSID);
			}	

			// Provide info in history and last connection tables and logs.
			if((string)selRow["IsSydeTix"]=="N" && (string)selRow["Privacy"]=="0")
			{
				DataRow dr = null;
				dr = soldeTec.sydeTixData.getBookMarkDetails((string)selRow["SSID"]);
				if(dr != null)
				{
					dr["ConnectSource"]="Bookmark";
					dr["ConnectionSource"]="";
					//has been seen before
					soldeTec.sydeTixData.MakeCurrentConnectRowFromBookmark(dr);
				}
				else
				{
					dr = soldeTec.sydeTixData.getHistoryDetails((string)selRow["SSID"]);
					if(dr !=null)
					{
						dr["ConnectSource"]="History";
						dr["ConnectionSource"]="";
						//have seen before
						soldeTec.sydeTixData.MakeCurrentConnectRowFromHistory(dr);
					}
					else
					{
						dr = soldeTec.sydeTixData.GetPersonalWiFiSSID(null,(string)selRow["SSID"]);
						if(dr!=null)
						{
							string privacy = getPrivacy(dr["Mode"] as string);
							// The selected row is overwritten with the stored personal Wi-Fi
							// values. The cached mWirelessDT row changes as well.
							selRow["SSID"]=dr["PersonalWiFiName"];
							selRow["Privacy"]=privacy;
							selRow["WepKey"]=dr["NetworkKey"];
							selRow["KeyLength"]="";
							connectRow=soldeTec.sydeTixData.MakeCurrentConnectRowFromSSID(selRow);

							SQMAssembly.SQM.StartSQMData();
							SQMAssembly.SQM.SetSQMStaticData(AppHelpers.GetAppVersion());
					
							string sqmSSIDSource = "";
							if(sydeTixData.IsSSIDKnown((string)selRow["SSID"]))
							{
								sqmSSIDSource = sydeTixData.GetSSIDSource((string)selRow["SSID"]);
							}
				
							soldeTec.sydeTixData.SetCurrentConnectNamedField(
								"Source", sqmSSIDSource);

							SQMAssembly.SQM.SetSQMFixedWirelessData(
							(string)connectRow["PopID"], 
							(string)connectRow["CountryISOCode"], 
							(string)connectRow["RegionISOCode"], 
							(string)connectRow["CityName"],
							APhonebook.CalculateSQMAccessType( (string)connectRow["MediaAccessType"], 
							sydeTixData.IsSSIDKnown((string)selRow["SSID"]) ),
							sqmSSIDSource,							
							(string)connectRow["SSID"], 
							(string)connectRow["AccessProc"]);
						}
						else
						{
							//Just to be safe change privacy to wpapsk
							if(isWPAPSKHotspot((string)selRow["SSID"]))
							{
								// "6" is the same privacy value that getPrivacy returns for
								// WPA-PSK/TKIP.
								selRow["Privacy"] = "6";
							}

							connectRow=soldeTec.sydeTixData.MakeCurrentConnectRowFromSSID(selRow);
							WirelessSetupForm wifiForm = new WirelessSetupForm(connectRow, -1, true);
							if(wifiForm.ShowDialog() == DialogResult.OK)
							{
								dr = soldeTec.sydeTixData.GetPersonalWiFiSSID(null,(string)selRow["SSID"]);
								if(dr!=null)
								{
									string privacy = getPrivacy(dr["Mode"] as string);
									connectRow["SSID"]=dr["PersonalWiFiName"];
									connectRow["Privacy"]=privacy;
									connectRow["WepKey"]=dr["NetworkKey"];
									connectRow["KeyLength"]="";
								}
							}
							else
							{
								wifiForm.Dispose();
								// Cancelling the setup dialog re-enables only the personal Wi-Fi
								// button. The connect button stays disabled.
								if(bPersonalWifi)
									customSSIDBtn.Enabled = true;
								return;
							}
							wifiForm.Dispose();
						}
					}
				}
				soldeTec.sydeTixData.SetCurrentConnectNamedField("Prefix", "");
				soldeTec.sydeTixData.SetCurrentConnectNamedField("Suffix", "");
				AppStatus.SSetAppState(EAppStates.eEstablishConnect);    
				return;
			}
			
			// Ask for password incase save password check is false
			if( (string)selRow["IsSydeTix"] == "Y")
			{
				// A stored SavePasswordCheck of "false" (any case) and a stored password that is
				// empty or missing both lead to the password prompt. Cancelling the prompt aborts
				// the connect.
				if(string.Compare(soldeTec.sydeTixData.GetUserPrefValue("LoginInfo.SavePasswordCheck","false"),"false",true) == 0)
				{
					bool isPwdNull = false;
					string strUserPwd = soldeTec.sydeTixData.GetUserPrefValue("UserPassword", "");
					if( (strUserPwd == null) || ("" == strUserPwd) )
					{
						isPwdNull = true;
					}

					if(isPwdNull == true)
					{
						EnterPasswordForm f = new EnterPasswordForm();
						if( DialogResult.OK != f.ShowDialog() )
							return;
					}
				}
				else if( (soldeTec.sydeTixData.GetUserPrefValue("UserPassword", "") == null) ||
					(soldeTec.sydeTixData.GetUserPrefValue("UserPassword", "") == "") )
				{
					EnterPasswordForm f = new EnterPasswordForm();
					if( DialogResult.OK != f.ShowDialog() )
						return;
				}
			}				

			// Proceed to connect
			selRow["AccessProc"] = sydeTixData.GetSSIDAccessProc(selRow["SSID"] as string);
			selRow["WepKey"] = sydeTixData.GetSSIDWEP(selRow["SSID"] as string);
			connectRow = sydeTixData.MakeCurrentConnectRowFromSSID(selRow);
			soldeTec.sydeTixData.SetCurrentConnectNamedField("Prefix", soldeTec.sydeTixData.GetPrefixBySSID((string)selRow["SSID"]));
			soldeTec.sydeTixData.SetCurrentConnectNamedField("Suffix", soldeTec.sydeTixData.GetSuffixBySSID((string)selRow["SSID"]));

			SQMAssembly.SQM.StartSQMData();
			SQMAssembly.SQM.SetSQMStaticData(AppHelpers.GetAppVersion());

			string sqmSSIDSource2 = "";
			if(sydeTixData.IsSSIDKnown((string)selRow["SSID"]))
			{
				sqmSSIDSource2 = sydeTixData.GetSSIDSource((string)selRow["SSID"]);
			}
				
			soldeTec.sydeTixData.SetCurrentConnectNamedField(
				"Source", sqmSSIDSource2);

			SQMAssembly.SQM.SetSQMFixedWirelessData(
					(string)connectRow["PopID"], 
					(string)connectRow["CountryISOCode"], 
					(string)connectRow["RegionISOCode"], 
					(string)connectRow["CityName"],
					APhonebook.CalculateSQMAccessType( (string)connectRow["MediaAccessType"], 
					sydeTixData.IsSSIDKnown((string)selRow["SSID"]) ),
					sqmSSIDSource2,							
					(string)connectRow["SSID"], 
					(string)connectRow["AccessProc"]);
			
			AppStatus.SSetAppState(EAppStates.eEstablishConnect);    
		}

		private void customSSIDBtn_Click(object sender, System.EventArgs e)
		{
			// Create this new to pass to the form. Only has 3 fields initially filled:
			// MediaAccessType: for ease of determining privacy and clientsideencryption types.
			// IsSydeTix: all this button allows is custom wifi which uses only cp.
			// Privacy: will default to WEP.

			if (mWirelessDT == null)
				return;

			// The new row is never added to the table. It only carries the three seeded fields
			// into MakeCurrentConnectRowFromSSID.
			DataRow tempSSIDRow = mWirelessDT.NewRow();
			tempSSIDRow["MediaAccessType"] = "0x1000010";
			tempSSIDRow["IsSydeTix"] = "N";
			tempSSIDRow["Privacy"] = "1";

			DataRow customConnectRow = soldeTec.sydeTixData.MakeCurrentConnectRowFromSSID(tempSSIDRow);

			// Change from 'Connect' to 'Custom SSID' 
			customConnectRow["TableIntent"] = "Settings";
			WirelessSetupForm wifiForm = new WirelessSetupForm(customConnectRow, 3, true);
			if (wifiForm.ShowDialog() == DialogResult.OK)
			{
				int nIndex = wirelessGetIndex((string)customConnectRow["SSID"]);
				// When the entered SSID is in the visible list, that row takes on the dialog's
				// security fields and becomes the connect row. Otherwise the dialog's own row is
				// used as is.
				if (nIndex > -1)
				{
					DataRow dr = mWirelessDT.Rows[nIndex];
					dr["Privacy"] = customConnectRow["Privacy"];
					dr["WepKey"] = customConnectRow["WepKey"];
					dr["KeyLength"] = customConnectRow["KeyLength"];
					dr["KeyIndex"] = customConnectRow["KeyIndex"];
					customConnectRow = soldeTec.sydeTixData.MakeCurrentConnectRowFromSSID(dr);

					SQMAssembly.SQM.StartSQMData();
					SQMAssembly.SQM.SetSQMStaticData(AppHelpers.GetAppVersion());
					
					string sqmSSIDSource2 = "";
					if(sydeTixData.IsSSIDKnown((string)customConnectRow["SSID"]))
					{
						sqmSSIDSource2 = sydeTixData.GetSSIDSource((string)customConnectRow["SSID"]);
					}
				
					soldeTec.sydeTixData.SetCurrentConnectNamedField(
						"Source", sqmSSIDSource2);

					
					SQMAssembly.SQM.SetSQMFixedWirelessData(
						(string)customConnectRow["PopID"], 
						(string)customConnectRow["CountryISOCode"], 
						(string)customConnectRow["RegionISOCode"], 
						(string)customConnectRow["CityName"],
						APhonebook.CalculateSQMAccessType( (string)customConnectRow["MediaAccessType"], 
						sydeTixData.IsSSIDKnown((string)customConnectRow["SSID"]) ),
						sqmSSIDSource2,							
						(string)customConnectRow["SSID"], 
						(string)customConnectRow["AccessProc"]);
				}
				AppStatus.SSetAppState(EAppStates.eEstablishConnect);    
			}
			wifiForm.Dispose();
			soldeTec.sydeTixData.SetCurrentConnectNamedField("Prefix", "");
			soldeTec.sydeTixData.SetCurrentConnectNamedField("Suffix", "");
		}

		private void PersonalSSIDBtn_Click(object sender, System.EventArgs e)
		{
			if (mWirelessDT ==null)
				return;
			int iIndex = wirelessGetSelected();
			if (iIndex < 0)
				return;

			DataRow selRow = mWirelessDT.Rows[iIndex];
			DataRow connectRow = null;
			
			connectRow = sydeTixData.MakeCurrentConnectRowFromSSID(selRow);
			// Change from 'Connect' to 'Custom SSID' 
			connectRow["TableIntent"] = "Settings";

			// WirelessSetupForm needs to know if this SSID has Personal Wi-Fi SSID already.
			// If this has an entry in Personal Wi-Fi SSID, we reset AvailableSSID dataset
			// to be passed to WirelessSetupForm
			DataRow pwDr = sydeTixData.GetPersonalWiFiSSID(null,(string)selRow["SSID"]);
			if(pwDr!=null)
			{
				string privacy = getPrivacy(pwDr["Mode"] as string);
				connectRow["SSID"]=pwDr["PersonalWiFiName"];
				connectRow["Privacy"]=privacy;
				connectRow["WepKey"]=pwDr["NetworkKey"];
				connectRow["KeyLength"]="";
				connectRow["KeyIndex"]=1;
			}
			WirelessSetupForm wifiForm = new WirelessSetupForm(connectRow, 8, true);
			if (wifiForm.ShowDialog() == DialogResult.OK)
			{
			}
			wifiForm.Dispose();
			soldeTec.sydeTixData.SetCurrentConnectNamedField("Prefix", "");
			soldeTec.sydeTixData.SetCurrentConnectNamedField("Suffix", "");
		}

		private void wirelessListView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (mWirelessDT == null)
			{
				connectBtn.Enabled = false;
				return;
			}

			int iIndex = wirelessGetSelected();
			if (iIndex < 0)
				connectBtn.Enabled = false;
			else
				connectBtn.Enabled = true;
		}

		private int wirelessGetSelected()
		{
			// The SelectedIndices is a collection that might have no members.
			// Handle that somewhat gracefully
			int iIndex = -1;
			if(wirelessListView.SelectedIndices.Count>0)
			{
				iIndex = wirelessListView.SelectedIndices[0];
			}
			return iIndex;
		}
		
		private int wirelessGetIndex(string ssid)
		{
			int idx = -1;
			if (wirelessListView.Items.Count > 0)
			{
				for (int i = 0; i < wirelessListView.Items.Count; i++)
				{
					if (wirelessListView.Items[i].Text == ssid)
					{
						idx = i;
						break;
					}
				}
			}
			return idx;
		}

		private void WirelessListViewPopulate()
		{
			DebugLogger.SLogLine(this, 1, "start wirelessListViewPopulate");

			// Save the SSID of the currently selected element
			string selectedSSID = string.Empty;
			//view as a list
			ListView.SelectedIndexCollection selindices = wirelessListView.SelectedIndices;
			if ( selindices.Count != 0 )
			{
				//only select first element that is currently selected
				selectedSSID = wirelessListView.Items[selindices[0]].Text;
			}

			// Clear then re-create list widget items
			wirelessListView.Items.Clear();
			
			if (mWirelessDT == null)
				return;
			
			ListViewItem lvi;
			
			// ImageIndex refers to the correct image index
			
			if (mWirelessDT.Rows.Count > 0)
			{
				for (int i = 0; i < mWirelessDT.Rows.Count; i++)
				{
					lvi = new ListViewItem();
					lvi.Text = (string)mWirelessDT.Rows[i]["SSID"];
					int rssi = Convert.ToInt32((string)mWirelessDT.Rows[i]["RSSI"]);
					// RSSI bands map to base images 0 to 5. For example -60 gives 1, -75 gives 3,
					// and -95 gives 5.
					if( rssi >=-57)
						lvi.ImageIndex = 0;
					else if( (rssi < -57) && (rssi >= -67))
						lvi.ImageIndex = 1;
					else if( (rssi < -67) && (rssi >= -71))
						lvi.ImageIndex = 2;
					else if( (rssi < -71) && (rssi >= -81))
						lvi.ImageIndex = 3;
					else if( (rssi < -81) && (rssi >= -90))
						lvi.ImageIndex = 4;
					else
						lvi.ImageIndex = 5;

					// Offsets pick the image group: known adds 6 (6 to 11), unknown with Privacy
					// "0" adds 12 (12 to 17), and known with Privacy "0" adds 6 then 18, giving 24
					// to 29. Unknown with any other Privacy stays in 0 to 5. The image list is
					// filled in this index order, so its Add order must not change.
					if ((string)mWirelessDT.Rows[i]["IsSydeTix"] == "Y")
						lvi.ImageIndex = lvi.ImageIndex + 6;
					if ((string)mWirelessDT.Rows[i]["IsSydeTix"] == "N" && (string)mWirelessDT.Rows[i]["Privacy"] == "0")
						lvi.ImageIndex = lvi.ImageIndex+12;
					if ((string)mWirelessDT.Rows[i]["IsSydeTix"] == "Y" && (string)mWirelessDT.Rows[i]["Privacy"] == "0")
						lvi.ImageIndex = lvi.ImageIndex+18;

					wirelessListView.Items.Add(lvi);
				}
				// Now do checkmark
				for (int i = 0; i < wirelessListView.Items.Count; i++)
					wirelessListView.Items[i].Checked = false;
			}
			else
			{
				DebugLogger.SLogLine(this, 5, "empty ssid list");
			}
			// Restore the selection of the original SSID
			if (selectedSSID != string.Empty)
			{
				//item should be visible too otherwise it will be selected by app but will not be visible to the user
				ListView.ListViewItemCollection coll = wirelessListView.Items;
				for(int i=0; i<coll.Count; i++)
				{
					//visuall selected item
					if((wirelessListView.Items.Count > 0) && coll[i].Text == selectedSSID)
					{
						wirelessListView.Items[i].Selected = true;
						wirelessListView.Focus();
						break;
					}
				}
			}

			DebugLogger.SLogLine(this, 1, "end wirelessListViewPopulate");
		}
		#endregion
		#region WiFi popup menu functions
		private void MenuItemConnect_Click(object sender, System.EventArgs e)
		{
			//“Connect”: equal to “Connect” button
			connectBtn_Click( sender, e);
		}

		private void MenuItemNSettings_Click(object sender, System.EventArgs e)
		{
			//“Personal Wi-Fi Settings”: opens the personal Wi-Fi settings of the selected SSID
			PersonalSSIDBtn_Click( sender, e);
		}

		private void wirelessContextMenu_Popup(object sender, EventArgs e)
		{
			ListView.SelectedIndexCollection selectedIndices = wirelessListView.SelectedIndices;
			
			if ( selectedIndices.Count == 0 )
			{
				MenuItemConnect.Enabled = false;
				MenuItemNSettings.Enabled = false;
			}
			else
			{
				MenuItemConnect.Enabled = true;
				// The menu row is read by list index from mWirelessDT, which assumes the list and
				// table are in the same order.
				DataRow dr = mWirelessDT.Rows[selectedIndices[0]];

				if( (dr["IsSydeTix"] as string == "N") && bPersonalWifi )
				{
					//Only Non sydeTix ssid with personal Wi-Fi allowed can enable Personal Wi-Fi settings
					MenuItemNSettings.Enabled = true;
				}
				else
				{
					MenuItemNSettings.Enabled = false;
				}
			}
		}
		#endregion
		#region Personal Wifi utility functions
		private string getPrivacy(string Authentication)
		{
			DebugLogger.SLogLine(this, 5, "Personal Wi-Fi Launch-getPrivacy start");
			int privacy=1;
			// Modes map to privacy strings: "WPA-PSK/TKIP" gives "6", "WEP" gives "0", and
			// anything else, including null, gives "1".
			switch(Authentication)
			{
				case "WPA-PSK/TKIP":
					privacy=6;
					break;
				case "WEP":
					privacy=0;
					break;
				default:
					privacy=1;
					break;
			}
			DebugLogger.SLogLine(this, 5, "Personal Wi-Fi Launch-getPrivacy End");
			return privacy.ToString();
		}
		#endregion
		#region Scaling methods
		private void OnResize(object sender, EventArgs e)
		{
			if (bFormCreated)
			{
				// The layout is recomputed only when the form's size actually changes, because the
				// font and bounds are rebuilt each time.
				if(lastHeigh == this.Height && lastWidth == this.Width)
				{
					return;
				}
				lastHeigh = this.Height;
				lastWidth = this.Width;
				
				// Scale factors are the working area against the 240x294 design size. For example,
				// a 480x588 area gives 2.0 on both axes.
				ResizeHeight = (float)System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height/nOriginalHeight;
				ResizeWidth = (float)System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width/nOriginalWidth;
				// The title bar correction scales by 92 over the device dpi. At 96 dpi with
				// ResizeHeight 1, YAdjust is about 0.958.
				float YAdjust = ResizeHeight*((float)92/Device.Resolution); //This corrects for the title bar in gray status mode
				this.SuspendLayout();
				foreach(KeyValuePair<Control,Rectangle> c in ControlInitalRegion)
				{
					Device.AlignControl(c.Key,c.Value,ResizeWidth, ResizeHeight);					
				}
				//Well, almost (These are logically equivilent to the foreach loop)
				Rectangle temp;
				temp = ControlInitalRegion[statusLabel];
				statusLabel.Width = (int)(temp.Width*ResizeWidth);
				statusLabel.Height = (int)(temp.Height*ResizeHeight);
				//Helps fix inital size issue
				if(mainPanelWireless.Top != 44)
					mainPanelWireless.Top = Device.ScalingFactor * 44;
				if(mainPanelNoWireless.Top != 44)
					mainPanelNoWireless.Top = Device.ScalingFactor * 44;
				if(blankPanel.Top != 44)
					blankPanel.Top = Device.ScalingFactor * 44;
				if(connectPanel.Top != 44)
					connectPanel.Top = Device.ScalingFactor * 44;

				//this moves the whole status bar down
				float newheight = statusLabel.Height*YAdjust;
				
				statusLabel.Top = this.ClientSize.Height - (int)newheight; //the bottom of the client area, under any title bar and menu
				statusLabel.Left = 0;

				// The panels fill the space from their top down to 5 pixels above the status
				// label. Buttons are then stacked upward from each panel's bottom with 5-pixel
				// gaps.
				mainPanelWireless.Height = mainPanelNoWireless.Height = blankPanel.Height = connectPanel.Height = (statusLabel.Top-5)-mainPanelWireless.Top;

				connectBtn.Top = customSSIDBtn.Top = mainPanelWireless.Height - connectBtn.Height;

				wirelessListView.Height = connectBtn.Top - 5; //5 is the static offset for padding

				searchByLocationBtn.Top = mainPanelNoWireless.Height-searchByLocationBtn.Height;
				bookmarksBtn.Top = searchByLocationBtn.Top-5-bookmarksBtn.Height;
				historyBtn.Top = bookmarksBtn.Top-5-historyBtn.Height;

				//Connect panel
				disconnectBtn.Top = connectPanel.Height-disconnectBtn.Height;
				bookmarkBtn.Top = disconnectBtn.Top-5-bookmarkBtn.Height;
				connectLabel.Top = bookmarkBtn.Top-5-connectLabel.Height;
				connectTimeLabel.Top = connectLabel.Top-5-connectTimeLabel.Height;
				cancelConnectBtn.Top = connectTimeLabel.Top-5-cancelConnectBtn.Height;

				statusLabel.Font = new Font("Tahoma",9*YAdjust, FontStyle.Bold|FontStyle.Italic);
				this.ResumeLayout();
			}
		}
		#endregion
		#region Cobrand Code
		private void OnPaint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
			// A full cobrand draws the whole 240-wide customer bitmap, and no partner logo is
			// drawn.
			if (fullCobrand)
			{
				CustSrc.Width = 240;
			}
			
			// CustSrc is in the "original size". Multiplying by resizewidth gives us fractional 
			// pixels as a "virtual resize". CustDest is the rect on the screen and the
			// destination for the CustSrc image.
			CustSrc.Height = (int)(Device.ScalingFactor*CustSrc.Height/ResizeHeight);
			// For example, with ScalingFactor 1 and ResizeWidth 2.0, the 180-wide source becomes
			// 360.
			CustSrc.Width = (int)(Device.ScalingFactor*CustSrc.Width*ResizeWidth);
			CustDest.Width = CustSrc.Width*Device.ScalingFactor;
			CustDest.Height= CustSrc.Height*Device.ScalingFactor;
			
				e.Graphics.DrawImage(Cust,
				CustDest,
				CustSrc,
				GraphicsUnit.Pixel);

			// These restore the base source size so the next paint starts from the original
			// dimensions.
			CustSrc.Height = 40; //put cust base height back
			if (fullCobrand)
				CustSrc.Width = 240;
			else
				CustSrc.Width = 180;

			if (!fullCobrand)
			{
				// BrandDest.X is scaled from 194 and reset to 194 afterwards. That keeps each
				// paint from multiplying the previous result.
				BrandDest.X = (int)(BrandDest.X*ResizeWidth);
				
				BrandDest.Width = BrandSrc.Width * Device.ScalingFactor;
				BrandDest.Height = BrandSrc.Height * Device.ScalingFactor;

				e.Graphics.DrawImage(Brand, BrandDest, BrandSrc, GraphicsUnit.Pixel);

				BrandDest.X = 194;
			}

			}catch(System.ObjectDisposedException){
				// The garbage collector was a little too aggressive.
			}
		}
		#endregion
		#region Wireless Regkey reader
		
		/// <summary>
		/// Reads from registry for wireless disconnection									
		/// </summary>
		private void ReadRegistryForDisconnection() 
		{
			// The key is opened on every connect-timer tick and is never closed here.
			RegistryKey regKey= Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Power\State");
			uint regKeyValue;
			uint wirelessDeviceRegValue;

			try
			{
				if(regKey != null)
				{	
					regKeyValue = (uint)(int)regKey.GetValue("Wireless",0);		                                         

					// Any change of the Wireless power-state value from the stored regKeyValWireless is
					// taken as a disconnect, but only while Connected.
					if(regKeyValue != regKeyValWireless)
					{												
						if(mUIState == EPrimaryUIStates.eConnected)
						{
							AppStatus.SSetAppState(EAppStates.eDisconnect);
							
						}						
					}

					//If Wireless flag was not changed, we will keep checking wireless Device key.
					//if Device Key value is changed, then we have disconnected.									
					if(mUIState == EPrimaryUIStates.eConnected)
					{						
						// This runs even after a disconnect was just posted above, because
						// mUIState changes only when the queued message is handled later.
						wirelessDeviceRegValue = (uint)(int)regKey.GetValue( @"{98C5250D-C29A-4985-AE5F-AFE5367E5006}" 
														  + @"\" + mStrWirelessDeviceName,0); 

						if(wirelessDeviceRegValue != regKeyValWirelessDevice)
							AppStatus.SSetAppState(EAppStates.eDisconnect);
						
					}
				}
			}
			catch
			{
				try
				{
					wirelessDeviceRegValue = (uint)(int)regKey.GetValue(@"{98C5250D-C29A-4985-AE5F-AFE5367E5006}" 
						+ @"\" + mStrWirelessDeviceName, 0); 
					if(wirelessDeviceRegValue != regKeyValWirelessDevice)
						AppStatus.SSetAppState(EAppStates.eDisconnect);
				}
				catch
				{
				}
			}
		}

		#endregion

		#region WorkAround for wired bouns secure
		/// <summary>
		/// Queries the device configuration whether the given SSID uses WPA-PSK encryption.
		/// </summary>
		private bool isWPAPSKHotspot(string strssid)
		{
			try
			{
				//call netcfg using Configuration API to know the encryption of the network
				System.Xml.XmlDocument document = new System.Xml.XmlDocument();

				// The SSID is XML-escaped before it is placed in the attribute, so quotes and
				// angle brackets cannot break the query document.
				string escapedSsid = (strssid ?? "").Replace("&", "&amp;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
				
				//This is to query enryption type of the network
				document.LoadXml("<wap-provisioningdoc>" 
					+ "<characteristic type=\"Wi-fi\">"
					+ "<characteristic type=\"access-point\">"
					+ "<characteristic type=\"" + escapedSsid + "\">"
					+ "<parm-query name=\"Encryption\" />"
					+ "</characteristic>"
					+ "</characteristic>"
					+ "</characteristic>"
					+ "</wap-provisioningdoc>");

				System.Xml.XmlDocument resultDoc = ConfigurationManager.ProcessConfiguration(document, false);
				XmlNodeReader reader = null;
				reader =new XmlNodeReader(resultDoc);
				while(reader.Read())
				{
					System.Xml.XmlNodeType nType = reader.NodeType;
					if(nType == System.Xml.XmlNodeType.Element)
					{
						if(reader.Name == "parm")
						{
							if(reader.AttributeCount  > 1)
							{
								// Only a parm whose second attribute equals "4" counts as WPA-PSK.
								// Any exception, including from the configuration call, is
								// swallowed and returns false.
								if(reader.GetAttribute(1).ToString() == "4")
								{
									return true;
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return false;
		}
		#endregion
	}
}
