/*
 * Lets the user narrow a phonebook by country, then region, then city, and lists the matching
 * access points as a tree grouped by access type and city; from a selected access point the user
 * can view details, add a bookmark or connect. Control is message driven: combo and tree events,
 * and completion callbacks from the data layer, raise short string triggers.
 * OnSearchLocationFormEvent handles each trigger under a lock, moves mUIState, and runs a fetch or
 * populate step; UpdateUIView then sets every control from the new state. Each fetch asks
 * sydeTixData for a table and gets it either at once or through a callback, and either way a
 * "found" trigger is posted; the matching populate step then re-reads the table and binds it. The
 * chosen codes live in fields shared by the find and by the three button handlers. OnResize
 * rescales every control from the design rectangles recorded when the form was built.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using soldeTec;
using taltaFen;
using VeltaLio;
using HardwareAssembly;
using HelpAssembly;
using SQMAssembly;


namespace mivaRen
{
/// <summary>
/// Modal form whose DialogResult becomes OK only at the end of connectBtn_Click, after the
/// connection row has been stored and SQM data recorded; cancel, help and the other buttons leave
/// it open.
/// </summary>
public	class SearchLocationForm : Form
	{
        /// <summary>
        /// Design-time client size in pixels that every rectangle in ControlInitalRegion is laid
        /// out for; OnResize divides the screen's working area by these, and the client area starts
        /// at 240 by 268, that is 294 less 26.
        /// </summary>
        private const float nOriginalWidth = 240f;
        private const float nOriginalHeight = 294f;

		/// <summary>
		/// States of the selection state machine in the order the user moves through them;
		/// setCountryBySelection and setRegionBySelection compare mUIState numerically against
		/// these values, so renumbering them changes which selections are accepted.
		/// </summary>
		private const int kUIStateIdle = 0;
		private const int kUIStateGettingCountries = 1;
		private const int kUIStateHaveCountriesList = 2;
		private const int kUIStateGettingRegions = 3;
		private const int kUIStateHaveRegionsList = 4;
		private const int kUIStateGettingCities = 5;
		private const int kUIStateHaveCitiesList = 6;
		private const int kUIStateCity = 7;
		private const int kUIStateFinding = 8;
		private const int kUIStateHaveList = 9;
		private const int kUIStateSelectPop = 10;
		private const int kUIStateEmptyList = 11;

		sydeTixTitleBar mTitleBar;
		AppMenu mMenu;
		private MessageQueue mMessageQueue = null;

		private Label countryLabel;
		private Label regionLabel;
		private Label cityLabel;

		private ComboBox countryComboBox;
		private ComboBox regionComboBox;
		private ComboBox cityComboBox;

		private Button detailsBtn;
		private Button bookmarkBtn;
		private Button connectBtn;

		private TreeView listTreeView;
		private Label noPopLabel;

		private TextBox dummyStatusTextBox;
		private NightRiderLabel statusLabel;

		/// <summary>
		/// Current state, one of the kUIState constants; it changes only inside
		/// OnSearchLocationFormEvent and is the only input UpdateUIView uses to decide what is
		/// shown.
		/// </summary>
		private int mUIState;
		/// <summary>
		/// Tables bound to the country, region and city combos, plus the found phonebook; a combo's
		/// SelectedIndex is used directly as the row index into its table.
		/// </summary>
		private DataTable mCountryDT;
		private DataTable mRegionDT;
		private DataTable mCityDT;
		private DataTable mFoundListDT;
		/// <summary>
		/// The leaf (access point) node the user has selected, whose Tag holds its PopID; null when
		/// a root or city node is picked or the list is rebuilt, and each button handler returns at
		/// once on null.
		/// </summary>
		private TreeNode mTreeViewSelectedNode;
		/// <summary>
		/// Root node of each access type in the tree, kept so the button handlers can find a leaf's
		/// access type by comparing its grandparent by reference.
		/// </summary>
		private TreeNode mModemNode;
		private TreeNode mGSMNode;
		private TreeNode mPHSNode;
		private TreeNode mWiredNode;
		private TreeNode mWirelessNode;
		/// <summary>
		/// Serializes state transitions between queued triggers and the combo handlers that call
		/// the state machine directly.
		/// </summary>
		private object mOnSearchLocationFormEventLock;
		/// <summary>
		/// Codes of the current country, region and city; every phonebook query takes them, and
		/// choosing a higher level clears the lower ones.
		/// </summary>
		private string mSelectedCountryISOCode = "";
		private string mSelectedRegionISOCode = "";
		private string mSelectedCityCode = "";
		/// <summary>
		/// Region and city codes of the toll-free modem fallback taken by buildModemListNodes;
		/// mStrCityISOCode stays empty when no fallback was used, and the button handlers test it
		/// to choose which codes build the connection row.
		/// </summary>
		private string mStrRegionISOCode = "";
		private string mStrCityISOCode = "";

		/// <summary>
		/// Status label backgrounds: the working color while a fetch or find is pending, the ready
		/// color while waiting for the user.
		/// </summary>
		public Color kWorkingColor = Color.LightSkyBlue;
		public Color kReadyColor = Color.SpringGreen;
		public Color kErrorColor = Color.LightPink;

		/// <summary>
		/// Design-time bounds of each scaled control; OnResize always scales from these originals
		/// rather than from current sizes, so repeated resizes do not compound rounding.
		/// </summary>
		private Dictionary< Control, Rectangle > ControlInitalRegion = new Dictionary< Control, Rectangle >( );
        /// <summary>
        /// Form size seen on the last OnResize, so a Resize event that brings no size change does
        /// no layout work.
        /// </summary>
        private int lastHeigh = 0;
        private int lastWidth = 0;
        /// <summary>
        /// Static flag set at the end of the constructor and cleared on close; OnResize aligns the
        /// title-bar buttons only while it is set, keeping resizes during construction away from a
        /// title bar that does not exist yet.
        /// </summary>
        private static bool bFormCreated = false;




		public SearchLocationForm( )
		{
			// The state is Idle before any control exists, so the first "sd" trigger lands in the
			// Idle case.
			mUIState = kUIStateIdle;
			MyInitializeComponent();

			// Drop-down lists take no typed text, so SelectedIndex is always -1 or a real row of
			// the bound table, which the set...BySelection methods rely on when they index Rows.
			countryComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			regionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			cityComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

			// The menu is put in its search-form state before the form is shown.
			mMenu = new AppMenu( );
			this.Menu = mMenu.GetMainMenu( );
			mMenu.SetMenuState( taltaFen.EAppStates.kVarietyOfScreens );
			mMenu.SetMenuStateSearchForm( );

			// The lock has to exist before the queue or any combo event can reach
			// OnSearchLocationFormEvent.
			mOnSearchLocationFormEventLock = new Object( );

			mTitleBar = new sydeTixTitleBar( this );
			mTitleBar.initializeTitle( jalsaLor3App.GetProductString( ), ResWrapper.GetString( "00003.SearchByLocation" ) );
			mTitleBar.initializeHelpButton( ResWrapper.GetImage( ResWrapper.GetString( "BG000.HelpBtnImage" ) ), new System.EventHandler( helpBtn_Click ) );
			mTitleBar.initializeCancelButton( ResWrapper.GetImage( ResWrapper.GetString( "BG000.CancelBtnImage" ) ), new System.EventHandler( cancelBtn_Click ) );

			// Queued triggers come back through OnMsgEvent; the queue's timer drives the status
			// label's animation through OnTimerTick.
			mMessageQueue = new MessageQueue( );
			mMessageQueue.MessageAvailEvent += new MessageAvailEventHandler( OnMsgEvent );
			mMessageQueue.MessageTimerTickEvent += new MessageTimerTickEventHandler( OnTimerTick );

            bFormCreated = true;

			postMessage( "sd" ); //start the state machine by raising the Start Discover event. From here on we are message driven and in the enter loop
		}


		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls in code, stores each control's design rectangle in
		/// ControlInitalRegion as its Bounds are set, and hides everything that UpdateUIView shows
		/// later by state. The three buttons share the bottom row with the status label, and no
		/// state shows both at once.
		/// </summary>
		private void MyInitializeComponent( )
		{
			countryLabel = new Label();
			regionLabel = new Label();
			cityLabel = new Label();
			noPopLabel = new Label();

			countryComboBox = new ComboBox();
			regionComboBox = new ComboBox();
			cityComboBox = new ComboBox();

			detailsBtn = new Button();
			bookmarkBtn = new Button();
			connectBtn = new Button();

			listTreeView = new TreeView();

			dummyStatusTextBox = new TextBox( );
			statusLabel = new NightRiderLabel( dummyStatusTextBox, this );
            // 
            // Parents 
            // 
            this.SuspendLayout();
            countryLabel.Parent = this;
            regionLabel.Parent = this;
            cityLabel.Parent = this;
            noPopLabel.Parent = this;

            countryComboBox.Parent = this;
            regionComboBox.Parent = this;
            cityComboBox.Parent = this;

            detailsBtn.Parent = this;
            bookmarkBtn.Parent = this;
            connectBtn.Parent = this;

            listTreeView.Parent = this;
            statusLabel.Parent = this;        

			// set location and Add a entry to map 
			this.ControlInitalRegion[ detailsBtn ] = this.detailsBtn.Bounds = new Rectangle( 0, 248, 80, 20 );

			this.ControlInitalRegion[ bookmarkBtn ] = this.bookmarkBtn.Bounds = new Rectangle( 84, 248, 80, 20 );

			this.ControlInitalRegion[ connectBtn ] = this.connectBtn.Bounds = new Rectangle( 168, 248, 80, 20 );
		 
		 

            // 
            // countryLabel 
            // 
            this.ControlInitalRegion[countryLabel] = this.countryLabel.Bounds = new Rectangle(8, 40, 88, 20);
            

            // 
            // regionLabel 
            // 
            this.ControlInitalRegion[regionLabel] = this.regionLabel.Bounds = new Rectangle(8, 64, 88, 20);
            

            // 
            // cityLabel 
            // 
            this.ControlInitalRegion[cityLabel] = this.cityLabel.Bounds = new Rectangle(8, 88, 88, 20);

            // 
            // countryComboBox 
            // 
            this.ControlInitalRegion[countryComboBox] = this.countryComboBox.Bounds = new Rectangle(100, 38, 138, 22);

            // 
            // regionComboBox 
            // 
            this.ControlInitalRegion[regionComboBox] = this.regionComboBox.Bounds = new Rectangle(100, 62, 138, 22);

            // 
            // cityComboBox 
            // 
            this.ControlInitalRegion[cityComboBox] = this.cityComboBox.Bounds = new Rectangle(100, 86, 138, 22);
            
            // 
            // listTreeView 
            // 
            this.ControlInitalRegion[listTreeView] = this.listTreeView.Bounds = new Rectangle(4, 122, 232, 120);
            // 
            // noPopLabel 
            // 
            this.ControlInitalRegion[noPopLabel] = this.noPopLabel.Bounds = new Rectangle(16, 132, 216, 90);
            // 
            // statusLabel 
            // 
            this.ControlInitalRegion[statusLabel] = this.statusLabel.Bounds = new Rectangle( 0, 248, 240, 22);

            noPopLabel.Text = ResWrapper.GetString("00003.NoPop");
			// 
			// countryLabel 
			// 
			this.countryLabel.Text = ResWrapper.GetString( "G0001.Country" );
			this.countryLabel.TextAlign = ContentAlignment.TopRight;
			this.countryLabel.Visible = false;

			// 
			// regionLabel 
			// 
			this.regionLabel.Text = ResWrapper.GetString( "G0001.Region" );
			this.regionLabel.TextAlign = ContentAlignment.TopRight;
			this.regionLabel.Visible = false;

			// 
			// cityLabel 
			// 
			this.cityLabel.Text = ResWrapper.GetString( "G0001.City" );
			this.cityLabel.TextAlign = ContentAlignment.TopRight;
			this.cityLabel.Visible = false;

			// 
			// countryComboBox 
			// 
			this.countryComboBox.Visible = false;
			this.countryComboBox.SelectedIndexChanged += new System.EventHandler(this.countryComboBox_SelectedIndexChanged);

			// 
			// regionComboBox 
			// 
			this.regionComboBox.Visible = false;
			this.regionComboBox.SelectedIndexChanged += new System.EventHandler(this.regionComboBox_SelectedIndexChanged);

			// 
			// cityComboBox 
			// 
			this.cityComboBox.Visible = false;
			this.cityComboBox.SelectedIndexChanged += new System.EventHandler(this.cityComboBox_SelectedIndexChanged);


			// 
			// detailsBtn 
			// 
			this.detailsBtn.Text = ResWrapper.GetString( "00003.DetailsBtn" );
			this.detailsBtn.Visible = false;
			this.detailsBtn.Click += new System.EventHandler(this.detailsBtn_Click);

			// 
			// bookmarkBtn 
			// 
			this.bookmarkBtn.Text = ResWrapper.GetString( "00003.BookmarkBtn" );
			this.bookmarkBtn.Visible = false;
			this.bookmarkBtn.Click += new System.EventHandler(this.bookmarkBtn_Click);

			// 
			// connectBtn 
			// 
			this.connectBtn.Text = ResWrapper.GetString( "00003.ConnectBtn" );
			this.connectBtn.Visible = false;
			this.connectBtn.Click += new System.EventHandler(this.connectBtn_Click );

			// 
			// listTreeView 
			// 
			this.listTreeView.Visible = false;
			this.listTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.listTreeView_AfterSelect);
			this.listTreeView.ImageIndex = -1;
			this.listTreeView.SelectedImageIndex = -1;

			// 
			// noPopLabel 
			// 
			this.noPopLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.noPopLabel.ForeColor = System.Drawing.Color.Red;
			this.noPopLabel.TextAlign = ContentAlignment.TopCenter;
			this.noPopLabel.Visible = false;


			// 
			// statusLabel 
			// 
			this.statusLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
			this.statusLabel.ForeColor = System.Drawing.Color.SlateGray;

			//
			// TabIndex
			//
			this.countryComboBox.TabIndex = 0;
			this.regionComboBox.TabIndex = 1;
			this.cityComboBox.TabIndex = 2;
			this.listTreeView.TabIndex = 3;
			this.detailsBtn.TabIndex = 4;
			this.bookmarkBtn.TabIndex = 5;
			this.connectBtn.TabIndex = 6;



			this.countryComboBox.SelectedIndex = -1;
			this.regionComboBox.SelectedIndex = -1;
			this.cityComboBox.SelectedIndex = -1;

			// 
			// SearchLocationForm 
			// 

			this.ControlBox = false;

            this.MaximizeBox = false;
            this.MinimizeBox = false;
			this.Text = "SeArCh By LoCaTiOn";


            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new Size( ( int ) nOriginalWidth, ( int ) ( nOriginalHeight - 26 ));

            this.Resize += new EventHandler(OnResize);
            this.Closed += new EventHandler(OnClose);
			this.ResumeLayout(false);
		}
		//Disable the form designer.
		private void InitializeComponent( )
		{
			//
			// Labels
			//
			this.countryLabel = new System.Windows.Forms.Label();
			this.regionLabel = new System.Windows.Forms.Label();
			this.cityLabel = new System.Windows.Forms.Label();
			//
			// ComboBoxes
			//
			this.countryComboBox = new System.Windows.Forms.ComboBox();
			this.regionComboBox = new System.Windows.Forms.ComboBox();
			this.cityComboBox = new System.Windows.Forms.ComboBox();
			//
			// Buttons
			//
			this.detailsBtn = new System.Windows.Forms.Button();
			this.bookmarkBtn = new System.Windows.Forms.Button();
			this.connectBtn = new System.Windows.Forms.Button();
			//
			// TreeViews
			//
			this.listTreeView = new System.Windows.Forms.TreeView();
			//
			// Panels
			//
			this.noPopLabel = new System.Windows.Forms.Label();
			this.dummyStatusTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();

			//
			// countryLabel
			//
			this.countryLabel.Location = new System.Drawing.Point(8, 40);
			this.countryLabel.Name = "countryLabel";
			this.countryLabel.Size = new System.Drawing.Size(84, 20);
			this.countryLabel.Text = "CoUnTrY";
			this.countryLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.countryLabel.Visible = false;
			//
			// regionLabel
			//
			this.regionLabel.Location = new System.Drawing.Point(8, 64);
			this.regionLabel.Name = "regionLabel";
			this.regionLabel.Size = new System.Drawing.Size(64, 20);
			this.regionLabel.Text = "ReGiOn";
			this.regionLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.regionLabel.Visible = false;
			//
			// cityLabel
			//
			this.cityLabel.Location = new System.Drawing.Point(8, 88);
			this.cityLabel.Name = "cityLabel";
			this.cityLabel.Size = new System.Drawing.Size(64, 20);
			this.cityLabel.Text = "CiTy";
			this.cityLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.cityLabel.Visible = false;
			//
			// countryComboBox
			//
			this.countryComboBox.Location = new System.Drawing.Point(96, 40);
			this.countryComboBox.Name = "countryComboBox";
			this.countryComboBox.Size = new System.Drawing.Size(142, 22);
			this.countryComboBox.TabIndex = 6;
			this.countryComboBox.Visible = false;
			this.countryComboBox.SelectedIndexChanged += new System.EventHandler(this.countryComboBox_SelectedIndexChanged);
			//
			// regionComboBox
			//
			this.regionComboBox.Location = new System.Drawing.Point(80, 64);
			this.regionComboBox.Name = "regionComboBox";
			this.regionComboBox.Size = new System.Drawing.Size(158, 22);
			this.regionComboBox.TabIndex = 5;
			this.regionComboBox.Visible = false;
			this.regionComboBox.SelectedIndexChanged += new System.EventHandler(this.regionComboBox_SelectedIndexChanged);
			//
			// cityComboBox
			//
			this.cityComboBox.Location = new System.Drawing.Point(80, 88);
			this.cityComboBox.Name = "cityComboBox";
			this.cityComboBox.Size = new System.Drawing.Size(158, 22);
			this.cityComboBox.TabIndex = 4;
			this.cityComboBox.Visible = false;
			this.cityComboBox.SelectedIndexChanged += new System.EventHandler(this.cityComboBox_SelectedIndexChanged);
			//
			// detailsBtn
			//
			this.detailsBtn.Location = new System.Drawing.Point(0, 248);
			this.detailsBtn.Name = "detailsBtn";
			this.detailsBtn.Size = new System.Drawing.Size(72, 20);
			this.detailsBtn.TabIndex = 3;
			this.detailsBtn.Text = "DeTaIlS";
			this.detailsBtn.Visible = false;
			this.detailsBtn.Click += new System.EventHandler(this.detailsBtn_Click);
			//
			// bookmarkBtn
			//
			this.bookmarkBtn.Location = new System.Drawing.Point(80, 248);
			this.bookmarkBtn.Name = "bookmarkBtn";
			this.bookmarkBtn.Size = new System.Drawing.Size(72, 20);
			this.bookmarkBtn.TabIndex = 2;
			this.bookmarkBtn.Text = "BoOkMaRk";
			this.bookmarkBtn.Visible = false;
			this.bookmarkBtn.Click += new System.EventHandler(this.bookmarkBtn_Click);
			//
			// connectBtn
			//
			this.connectBtn.Location = new System.Drawing.Point(168, 248);
			this.connectBtn.Name = "connectBtn";
			this.connectBtn.Size = new System.Drawing.Size(72, 20);
			this.connectBtn.TabIndex = 1;
			this.connectBtn.Text = "CoNnEcT";
			this.connectBtn.Visible = false;
			this.connectBtn.Click += new System.EventHandler(this.connectBtn_Click);
			//
			// listTreeView
			//
			this.listTreeView.Location = new System.Drawing.Point(4, 125);
			this.listTreeView.Name = "listTreeView";
			this.listTreeView.Size = new System.Drawing.Size(232, 120);
			this.listTreeView.TabIndex = 11;
			this.listTreeView.Visible = false;
			this.listTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.listTreeView_AfterSelect);
			//
			// noPopLabel
			//
			this.noPopLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.noPopLabel.ForeColor = System.Drawing.Color.Red;
			this.noPopLabel.Location = new System.Drawing.Point(16, 135);
			this.noPopLabel.Name = "noPopLabel";
			this.noPopLabel.Size = new System.Drawing.Size(216, 90);
			this.noPopLabel.Text = "label1";
			this.noPopLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.noPopLabel.Visible = false;
			//
			// dummyStatusTextBox
			//
			this.dummyStatusTextBox.Location = new System.Drawing.Point(0, 248);
			this.dummyStatusTextBox.Name = "dummyStatusTextBox";
			this.dummyStatusTextBox.Size = new System.Drawing.Size(240, 21);
			this.dummyStatusTextBox.TabIndex = 0;


			//
			// SearchLocationForm
			//
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.dummyStatusTextBox);
			this.Controls.Add(this.connectBtn);
			this.Controls.Add(this.bookmarkBtn);
			this.Controls.Add(this.detailsBtn);
			this.Controls.Add(this.cityComboBox);
			this.Controls.Add(this.regionComboBox);
			this.Controls.Add(this.countryComboBox);
			this.Controls.Add(this.cityLabel);
			this.Controls.Add(this.regionLabel);
			this.Controls.Add(this.countryLabel);
			this.Controls.Add(this.noPopLabel);
			this.Controls.Add(this.listTreeView);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SearchLocationForm";
			this.Text = "SeArCh By LoCaTiOn";
			this.ResumeLayout(false);

		}




		/// <summary>
		/// The title bar paints itself on every paint before the base handler raises Paint.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			mTitleBar.OnPaint( e );

			base.OnPaint( e );
		}


		/// <summary>
		/// Opens help at the topic keyed by this form's name.
		/// </summary>
		private void helpBtn_Click( object sender, EventArgs e )
		{
			HelpWrapper.DoHelp( "SearchLocationForm" );
		}
		/// <summary>
		/// Stops the message queue, so no further queued triggers reach the state machine.
		/// </summary>
		private void cancelBtn_Click( object sender, EventArgs e )
		{
			mMessageQueue.Stop( );
		}
		private void okBtn_Click( object sender, EventArgs e )
		{
		}

		/// <summary>
		/// Entry point for queued triggers: the first parameter is the trigger string, and a null
		/// first parameter is dropped.
		/// </summary>
		public void OnMsgEvent( object sender, MessageAvailEventArgs e )
		{
			if ( e.mParams[ 0 ] == null ) return;
			OnSearchLocationFormEvent( ( string ) e.mParams[ 0 ] );
		}

		/// <summary>
		/// Queues a trigger instead of running it now, so a transition can hand work to the next
		/// pass after it has set mUIState.
		/// </summary>
		protected void postMessage( string iStr )
		{
			mMessageQueue.PostMessage( new object [ ] { iStr } );
		}

		/// <summary>
		/// Each tick of the queue's timer advances the status label's animation.
		/// </summary>
		private void OnTimerTick( object sender, EventArgs e )
		{
			statusLabel.Pulse( );
		}






		/// <summary>
		/// Advances the state machine by one trigger: "sd" starts it, "cf", "rf" and "yf" follow
		/// finished country, region and city fetches, "CCs", "RCs" and "YCs" follow a country,
		/// region or city choice, "FBp" starts the find, "lf" follows the found list or a non-leaf
		/// tree pick, and "LTs" follows a leaf pick. Triggers that do not match the current state
		/// are ignored. The lock is reentrant on the same thread, so a combo event raised while a
		/// populate step binds data runs its nested call inside the same lock.
		/// </summary>
		protected void OnSearchLocationFormEvent(string iTrigger)
		{
			lock( mOnSearchLocationFormEventLock )
			{
			switch (mUIState)
			{
				case kUIStateIdle:		if ( iTrigger == "sd" )
										{
											// The fetch runs before the state moves, so the "cf"
											// it posts has to come back through the queue to be
											// matched against the GettingCountries case.
											causeGetCountries( );
											mUIState = kUIStateGettingCountries;
										}
										else
										{
										}
										break;
				case kUIStateGettingCountries:
										if ( iTrigger == "cf" )
										{
											populateCountryComboBox( );
											mUIState = kUIStateHaveCountriesList;
										}
										else
										{
										}
										break;
				case kUIStateHaveCountriesList:
										// A country choice starts the region fetch; an empty
										// trigger or any other trigger leaves the state as it is.
										if ( iTrigger == "CCs" )
										{
											causeGetRegions( );
											mUIState = kUIStateGettingRegions;
										}
										else if ( iTrigger == "" )
										{
										}
										else
										{
										}
										break;
				case kUIStateGettingRegions:
										if ( iTrigger == "rf" )
										{
											populateRegionComboBox( );
											mUIState = kUIStateHaveRegionsList;
										}
										else
										{
										}
										break;
				// Changing the country here rewinds to HaveCountriesList and posts "CCs" again, so
				// the next pass fetches regions for the new country; the later states use the same
				// rewind and replay for every combo above them.
				case kUIStateHaveRegionsList:
										if ( iTrigger == "RCs" )
										{
											causeGetCities( );
											mUIState = kUIStateGettingCities;
										}
										else if ( iTrigger == "CCs" )
										{
											mUIState = kUIStateHaveCountriesList;
											postMessage( iTrigger );
										}
										else
										{
										}
										break;
				case kUIStateGettingCities:
										if ( iTrigger == "yf" )
										{
											populateCityComboBox( );
											mUIState = kUIStateHaveCitiesList;
										}
										else
										{
										}
										break;
				case kUIStateHaveCitiesList :
										// Choosing a city moves to City and posts "FBp", so the
										// find starts on the next pass with no separate button
										// press.
										if ( iTrigger == "YCs" )
										{
											mUIState = kUIStateCity;
											postMessage( "FBp" );
										}
										else if ( iTrigger == "CCs" )
										{
											mUIState = kUIStateHaveCountriesList;
											postMessage( iTrigger );
										}
										else if ( iTrigger == "RCs" )
										{
											mUIState = kUIStateHaveRegionsList;
											postMessage( iTrigger );
										}
										else
										{
										}
										break;
				// In City a find is already queued; changing any combo first rewinds to the state
				// that owns that combo.
				case kUIStateCity:		if ( iTrigger == "FBp" )
										{
											causeFind( );
											mUIState = kUIStateFinding;
										}
										else if ( iTrigger == "CCs" )
										{
											mUIState = kUIStateHaveCountriesList;
											postMessage( iTrigger );
										}
										else if ( iTrigger == "RCs" )
										{
											mUIState = kUIStateHaveRegionsList;
											postMessage( iTrigger );
										}
										else if ( iTrigger == "YCs" )
										{
											mUIState = kUIStateHaveCitiesList;
											postMessage( iTrigger );
										}
										else
										{
										}
										break;
				case kUIStateFinding :
										if ( iTrigger == "lf" )
										{
											// populateListTree reports whether the phonebook had
											// any rows; with zero rows for the chosen city the
											// form goes to EmptyList and shows the no-POP message.
											if ( populateListTree( ) ) mUIState = kUIStateHaveList;
											else mUIState = kUIStateEmptyList;
										}
										else
										{
										}
										break;
				case kUIStateHaveList :
										// A leaf pick moves to SelectPop, which shows the Details,
										// Bookmark and Connect buttons.
										if ( iTrigger == "LTs" )
										{
											mUIState = kUIStateSelectPop;
										}
										else if ( iTrigger == "CCs" )
										{
											mUIState = kUIStateHaveCountriesList;
											postMessage( iTrigger );
										}
										else if ( iTrigger == "RCs" )
										{
											mUIState = kUIStateHaveRegionsList;
											postMessage( iTrigger );
										}
										else if ( iTrigger == "YCs" )
										{
											mUIState = kUIStateHaveCitiesList;
											postMessage( iTrigger );
										}
										else
										{
										}
										break;
				// Here "lf" comes from listTreeView_AfterSelect when a root or city node is
				// picked, and returns to HaveList so the buttons hide again.
				case kUIStateSelectPop :			
										if ( iTrigger == "" )
										{
										}
										else if ( iTrigger == "CCs" )
										{
											mUIState = kUIStateHaveCountriesList;
											postMessage( iTrigger );
										}
										else if ( iTrigger == "RCs" )
										{
											mUIState = kUIStateHaveRegionsList;
											postMessage( iTrigger );
										}
										else if ( iTrigger == "YCs" )
										{
											mUIState = kUIStateHaveCitiesList;
											postMessage( iTrigger );
										}
										else if ( iTrigger == "lf" )
										{
											mUIState = kUIStateHaveList;
										}
										else
										{
										}
										break;
				// With no list there is nothing to select; "lf" keeps the empty state and combo
				// changes rewind as in the other states.
				case kUIStateEmptyList :			
										if ( iTrigger == "" )
										{
										}
										else if ( iTrigger == "CCs" )
										{
											mUIState = kUIStateHaveCountriesList;
											postMessage( iTrigger );
										}
										else if ( iTrigger == "RCs" )
										{
											mUIState = kUIStateHaveRegionsList;
											postMessage( iTrigger );
										}
										else if ( iTrigger == "YCs" )
										{
											mUIState = kUIStateHaveCitiesList;
											postMessage( iTrigger );
										}
										else if ( iTrigger == "lf" )
										{
											mUIState = kUIStateEmptyList;
										}
										else
										{
										}
										break;
			}
			// The view is refreshed after every trigger, including one that matched no branch.
			UpdateUIView( );
			}
		}

		/// <summary>
		/// Sets each control's visibility and enabled state from mUIState alone, then makes each
		/// label copy its combo's visibility. While a fetch or find runs, the combos above it are
		/// disabled and the status label animates on the working color; while waiting for the user,
		/// the status label shows a prompt on the ready color.
		/// </summary>
		protected void UpdateUIView( )
		{
			// Localized text of the "any" region entry, read fresh on every refresh.
			string ANY = ResWrapper.GetString( "G0001.Any" );

			switch (mUIState)
			{
				case kUIStateIdle:	{
										countryLabel.Visible = false; countryComboBox.Visible = false;
                                        regionLabel.Visible = false; regionComboBox.Visible = false;
                                        cityLabel.Visible = false; cityComboBox.Visible = false;
										listTreeView.Visible = false;
										detailsBtn.Visible = false; bookmarkBtn.Visible = false; connectBtn.Visible = false;
										noPopLabel.Visible = false;
										
										statusLabel.Visible = false;
										statusLabel.Activate = false;
										break;
									}
				case kUIStateGettingCountries:	{
													countryComboBox.Visible = false;
                                                    regionComboBox.Visible = false;
                                                    cityComboBox.Visible = false;
													listTreeView.Visible = false;
													detailsBtn.Visible = false; bookmarkBtn.Visible = false; connectBtn.Visible = false;
													noPopLabel.Visible = false;

													statusLabel.Visible = true;
													statusLabel.BackColor = kWorkingColor;
													statusLabel.Activate = true;
													statusLabel.Text = ResWrapper.GetString( "00003.Working" );
													break;
												}
				case kUIStateHaveCountriesList:	{
													countryComboBox.Visible = true;
													regionComboBox.Visible = false;
													cityComboBox.Visible = false;
													listTreeView.Visible = false;
													detailsBtn.Visible = false; bookmarkBtn.Visible = false; connectBtn.Visible = false;
													noPopLabel.Visible = false;

													statusLabel.Visible = true;
													statusLabel.BackColor = kReadyColor;
													statusLabel.Activate = false;
													statusLabel.Text = ResWrapper.GetString( "00003.SelectCountry" );
													break;
												}
				case kUIStateGettingRegions:	{
													countryComboBox.Visible = true;
													countryComboBox.Enabled = false;
													regionComboBox.Visible = false;
													cityComboBox.Visible = false;
													listTreeView.Visible = false;
													detailsBtn.Visible = false; bookmarkBtn.Visible = false; connectBtn.Visible = false;
													noPopLabel.Visible = false;

													statusLabel.Visible = true;
													statusLabel.BackColor = kWorkingColor;
													statusLabel.Activate = true;
													statusLabel.Text = ResWrapper.GetString( "00003.Working" );
													break;
												}
				case kUIStateHaveRegionsList:	{
													countryComboBox.Visible = true;
													countryComboBox.Enabled = true;
													regionComboBox.Visible = true;
													// A region combo whose text equals the "any" entry
													// is shown but disabled.
													if ( regionComboBox.Text == ANY ) { regionComboBox.Enabled = false; }
													else { regionComboBox.Enabled = true; }
													cityComboBox.Visible = false;
													listTreeView.Visible = false;
													detailsBtn.Visible = false; bookmarkBtn.Visible = false; connectBtn.Visible = false;
													noPopLabel.Visible = false;

													statusLabel.Visible = true;
													statusLabel.BackColor = kReadyColor;
													statusLabel.Activate = false;
													// The prompt wording follows the country, so "US"
													// gets the select-state string and any code other
													// than the four listed gets the generic region
													// prompt.
													switch ( mSelectedCountryISOCode )
													{
														case "US" : statusLabel.Text = ResWrapper.GetString( "00003.SelectState" ); break;
														case "AU" : statusLabel.Text = ResWrapper.GetString( "00003.SelectTerritory" ); break;
														case "JP" : statusLabel.Text = ResWrapper.GetString( "00003.SelectPrefecture" ); break;
														case "CA" : statusLabel.Text = ResWrapper.GetString( "00003.SelectProvince" ); break;
														default   : statusLabel.Text = ResWrapper.GetString( "00003.SelectRegion" ); break;
													}
													break;
												}
				case kUIStateGettingCities:		{
													countryComboBox.Visible = true;
													countryComboBox.Enabled = false;
													regionComboBox.Visible = true;
													regionComboBox.Enabled = false;
													cityComboBox.Visible = false;
													listTreeView.Visible = false;
													detailsBtn.Visible = false; bookmarkBtn.Visible = false; connectBtn.Visible = false;
													noPopLabel.Visible = false;

													statusLabel.Visible = true;
													statusLabel.BackColor = kWorkingColor;
													statusLabel.Activate = true;
													statusLabel.Text = ResWrapper.GetString( "00003.Working" );
													break;
												}
				case kUIStateHaveCitiesList:	{
													countryComboBox.Visible = true;
													countryComboBox.Enabled = true;
													regionComboBox.Visible = true;
													if ( regionComboBox.Text == ANY ) { regionComboBox.Enabled = false; }
													else { regionComboBox.Enabled = true; }
													cityComboBox.Visible = true;
													cityComboBox.Enabled = true;
													listTreeView.Visible = false;
													detailsBtn.Visible = false; bookmarkBtn.Visible = false; connectBtn.Visible = false;
													noPopLabel.Visible = false;

													statusLabel.Visible = true;
													statusLabel.BackColor = kReadyColor;
													statusLabel.Activate = false;
													statusLabel.Text = ResWrapper.GetString( "00003.SelectCity" );
													break;
												}
				case kUIStateCity:				{
													countryComboBox.Visible = true;
													countryComboBox.Enabled = true;
													regionComboBox.Visible = true;
													if ( regionComboBox.Text == ANY ) { regionComboBox.Enabled = false; }
													else { regionComboBox.Enabled = true; }
													cityComboBox.Visible = true;
													cityComboBox.Enabled = true;
													listTreeView.Visible = false;
													detailsBtn.Visible = false; bookmarkBtn.Visible = false; connectBtn.Visible = false;
													noPopLabel.Visible = false;

													// The status label hides here because the find is
													// already queued and will show the working status
													// next.
													statusLabel.Visible = false;
													statusLabel.Activate = false;
													break;
												}
                case kUIStateFinding:
                                                {
                                                    countryComboBox.Visible = true;
                                                    countryComboBox.Enabled = false;
                                                    regionComboBox.Visible = true;
                                                    regionComboBox.Enabled = false;
                                                    cityComboBox.Visible = true;
                                                    cityComboBox.Enabled = false;
                                                    listTreeView.Visible = false;
                                                    detailsBtn.Visible = false; bookmarkBtn.Visible = false; connectBtn.Visible = false;
                                                    noPopLabel.Visible = false;

                                                    statusLabel.Visible = true;
                                                    statusLabel.BackColor = kWorkingColor;
                                                    statusLabel.Activate = true;
                                                    statusLabel.Text = ResWrapper.GetString("00003.Working");
                                                    break;
                                                }
				case kUIStateHaveList:			{
													countryComboBox.Visible = true;
													countryComboBox.Enabled = true;
													regionComboBox.Visible = true;
													if ( regionComboBox.Text == ANY ) { regionComboBox.Enabled = false; }
													else { regionComboBox.Enabled = true; }
													cityComboBox.Visible = true;
													cityComboBox.Enabled = true;
													listTreeView.Visible = true;
													detailsBtn.Visible = false; bookmarkBtn.Visible = false; connectBtn.Visible = false;
													noPopLabel.Visible = false;

													statusLabel.Visible = true;
													statusLabel.BackColor = kReadyColor;
													statusLabel.Activate = false;
													statusLabel.Text = ResWrapper.GetString( "00003.SelectPOP" );
													break;
												}
				case kUIStateSelectPop:			{
													countryComboBox.Visible = true;
													countryComboBox.Enabled = true;
													// Region combo visibility is not set in this state
													// and stays as HaveList left it.
													if ( regionComboBox.Text == ANY ) { regionComboBox.Enabled = false; }
													else { regionComboBox.Enabled = true; }
													cityComboBox.Visible = true;
													cityComboBox.Enabled = true;
													listTreeView.Visible = true;
													detailsBtn.Visible = true; detailsBtn.Enabled = true;
													bookmarkBtn.Visible = true;
                                                    // The leaf's Tag is its PopID, and Bookmark is
                                                    // disabled when that PopID already has a bookmark;
                                                    // the leaf is stored before "LTs" is posted, and
                                                    // "LTs" is the only way into this state.
                                                    if (sydeTixData.GetBookmark((string)mTreeViewSelectedNode.Tag) != null) bookmarkBtn.Enabled = false;
													else bookmarkBtn.Enabled = true;
													connectBtn.Visible = true; connectBtn.Enabled = true;
													noPopLabel.Visible = false;

													statusLabel.Visible = false;
													break;
												}
				// Region combo visibility is not set here and stays as Finding left it; noPopLabel
				// takes the place of the tree.
				case kUIStateEmptyList:			{
													countryComboBox.Visible = true;
													countryComboBox.Enabled = true;
													cityComboBox.Visible = true;
													cityComboBox.Enabled = true;
													listTreeView.Visible = false;
													detailsBtn.Visible = false; bookmarkBtn.Visible = false; connectBtn.Visible = false;
													noPopLabel.Visible = true;

													statusLabel.Visible = false;
													break;
												}
			}

			// Labels follow their combos, so a hidden combo never leaves its label showing.
			countryLabel.Visible = countryComboBox.Visible;
			regionLabel.Visible = regionComboBox.Visible;
			cityLabel.Visible = cityComboBox.Visible;
			// The region label's wording follows the country in the same way as the region prompt.
			switch ( mSelectedCountryISOCode )
			{
				case "US" : regionLabel.Text = ResWrapper.GetString( "G0001.State" ); break;
				case "AU" : regionLabel.Text = ResWrapper.GetString( "G0001.Territory" ); break;
				case "JP" : regionLabel.Text = ResWrapper.GetString( "G0001.Prefecture" ); break;
				case "CA" : regionLabel.Text = ResWrapper.GetString( "G0001.Province" ); break;
				default   : regionLabel.Text = ResWrapper.GetString( "G0001.Region" ); break;
			}
		}




		/// <summary>
		/// Clears the chosen country and region, unbinds all three combos, and requests the country
		/// table. The data layer either returns the table at once or returns null and calls
		/// gotCountries later; both paths end in gotCountries(true) posting "cf".
		/// </summary>
		private void causeGetCountries( )
		{
			mSelectedCountryISOCode = "";
			mSelectedRegionISOCode = "";
			countryComboBox.DataSource = null;
			regionComboBox.DataSource = null;
			cityComboBox.DataSource = null;

			string sTheCountryList = "";
			// Unless the AllCountry preference is exactly "TRUE", which is its default, the
			// CountryList preference is passed as the country filter; otherwise an empty filter
			// string is passed.
			if ( sydeTixData.GetUserPrefValue( "Preferences.Location.AllCountry", "TRUE" ) != "TRUE" )
			{
				sTheCountryList = sydeTixData.GetUserPrefValue( "Preferences.Location.CountryList", "" );
			}
			mCountryDT = sydeTixData.GetCountryNameList( new NotifyCompletion( gotCountries ), sTheCountryList );
			// A non-null result means the data was already loaded, so the completion is raised
			// here instead of by the data layer.
			if ( mCountryDT != null ) gotCountries( true ); //if the Phonebook data is complete on load
		}

		/// <summary>
		/// Completion callback for the country fetch; a failed fetch posts nothing, so the form
		/// stays in GettingCountries with the working status.
		/// </summary>
		private void gotCountries( bool iResult )
		{
			if ( iResult ) postMessage( "cf" );
			else
			{
			}
		}

		/// <summary>
		/// Runs on "cf": reads the now-available table again with no callback and the same country
		/// filter as causeGetCountries, and binds it with the CountryName column as the shown text.
		/// </summary>
		private void populateCountryComboBox( )
		{
			string sTheCountryList = ""; 
			if ( sydeTixData.GetUserPrefValue( "Preferences.Location.AllCountry", "TRUE" ) != "TRUE" )
			{
                sTheCountryList = sydeTixData.GetUserPrefValue("Preferences.Location.CountryList", "");
			}
			mCountryDT = sydeTixData.GetCountryNameList( null, sTheCountryList ); //if the Phonebook data is complete on load
			countryComboBox.DataSource = mCountryDT;
			countryComboBox.DisplayMember = "CountryName";

			// An empty table leaves the combo empty while the state is HaveCountriesList.
			if ( mCountryDT.Rows.Count > 0 )
			{
				// Clears any selection made by the binding, so no country counts as chosen until
				// the user picks one.
				countryComboBox.SelectedIndex = -1;
				if ( setCountryBySelection( ) )
				{
					if ( mCountryDT.Rows.Count == 1 ) postMessage( "CCs" );
				}
			}
			else
			{
			}
		}
		
		/// <summary>
		/// Stores the country code of the selected row and returns true only when a row is
		/// selected, the table exists and the state machine has left Idle; with index 2 it reads
		/// mCountryDT.Rows[2]["CountryISOCode"].
		/// </summary>
		private bool setCountryBySelection( )
		{
			if ( countryComboBox.SelectedIndex < 0 ) return false;
			if ( mCountryDT == null ) return false;
			if ( mUIState < kUIStateGettingCountries ) return false;

			DataRow theRow = mCountryDT.Rows[ countryComboBox.SelectedIndex ];
			mSelectedCountryISOCode = ( string ) theRow[ "CountryISOCode" ];

			return true;
		}
		
		private void countryComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Calls the state machine directly instead of through the queue, so the choice is
			// applied before the event returns.
			if ( setCountryBySelection( ) ) OnSearchLocationFormEvent( "CCs" );
		}
		




		/// <summary>
		/// Clears the region choice, unbinds the region and city combos and requests the regions of
		/// the chosen country, with the same immediate-or-callback completion as the country fetch.
		/// </summary>
		private void causeGetRegions( )
		{
			mSelectedRegionISOCode = "";
			regionComboBox.DataSource = null;
			cityComboBox.DataSource = null;
			mRegionDT = sydeTixData.GetRegionNameList( new NotifyCompletion( gotRegions ), mSelectedCountryISOCode );
			if ( mRegionDT != null ) gotRegions( true ); //if the Phonebook data is complete on load
		}
		
		/// <summary>
		/// Completion callback for the region fetch; a failure posts nothing and the form stays in
		/// GettingRegions.
		/// </summary>
		private void gotRegions( bool iResult )
		{
			if ( iResult ) postMessage( "rf" );
			else
			{
			}
		}

		/// <summary>
		/// Runs on "rf" and binds the regions by their Name column. With exactly one region it
		/// selects and records that region and posts "RCs", which HaveRegionsList turns into a city
		/// fetch; with several it clears the selection and waits for the user; an empty table
		/// leaves the combo empty.
		/// </summary>
		private void populateRegionComboBox( )
		{
			mRegionDT = sydeTixData.GetRegionNameList( null, mSelectedCountryISOCode );
			regionComboBox.DataSource = mRegionDT;
			regionComboBox.DisplayMember = "Name";

			if ( mRegionDT.Rows.Count > 0 )
			{
				if ( mRegionDT.Rows.Count == 1 ) 
				{
					regionComboBox.SelectedIndex = 0; //Set the 1 item as the selection.
					// setRegionBySelection refuses while regions are loading, so the code is taken here.
					mSelectedRegionISOCode = ( string ) mRegionDT.Rows[ 0 ][ "RegionISOCode" ];
					postMessage( "RCs" );             //Get cities.
				}
				else 
				{
					regionComboBox.SelectedIndex = -1; //unset all selections.
					// With no selected row this records nothing, so the region code stays empty
					// until the user chooses.
					setRegionBySelection( );
				}
			}
			else
			{
			}
		}
		
		/// <summary>
		/// Stores the region code of the selected row. Unlike the country check, it refuses until
		/// the state is HaveRegionsList, so selections raised while populateRegionComboBox binds
		/// during GettingRegions are ignored.
		/// </summary>
		private bool setRegionBySelection( )
		{
			if ( regionComboBox.SelectedIndex < 0 ) return false;
			if ( mRegionDT == null ) return false;
			if ( mUIState < kUIStateHaveRegionsList ) return false;

			DataRow theRow = mRegionDT.Rows[ regionComboBox.SelectedIndex ];
			mSelectedRegionISOCode = ( string ) theRow[ "RegionISOCode" ];

			return true;
		}
		
		private void regionComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Like the country handler, this calls the state machine directly.
			if ( setRegionBySelection( ) ) OnSearchLocationFormEvent( "RCs" );
		}
		




		/// <summary>
		/// Unbinds the city combo and requests the cities of the chosen country and region, with
		/// the same immediate-or-callback completion as the other fetches.
		/// </summary>
		private void causeGetCities( )
		{
			cityComboBox.DataSource = null;
			mCityDT = sydeTixData.GetCityNameList( new NotifyCompletion( gotCities ), mSelectedCountryISOCode, mSelectedRegionISOCode );
			if ( mCityDT != null ) gotCities( true ); //if the Phonebook data is complete on load
		}
		
		/// <summary>
		/// Completion callback for the city fetch; a failure posts nothing and the form stays in
		/// GettingCities.
		/// </summary>
		private void gotCities( bool iResult )
		{
			if ( iResult ) postMessage( "yf" );
			else
			{
			}
		}
		
		/// <summary>
		/// Runs on "yf" and binds the cities by their Name column. A single city is selected and
		/// "YCs" posted, which HaveCitiesList turns into the City state with the find queued;
		/// several cities wait for the user.
		/// </summary>
		private void populateCityComboBox( )
		{
			mCityDT = sydeTixData.GetCityNameList( null, mSelectedCountryISOCode, mSelectedRegionISOCode );
			cityComboBox.DataSource = mCityDT;
			cityComboBox.DisplayMember = "Name";

			if ( mCityDT.Rows.Count > 0 )
			{
				if ( mCityDT.Rows.Count == 1 )
				{
					cityComboBox.SelectedIndex = 0;
					postMessage( "YCs" );
				}
				else
				{
					cityComboBox.SelectedIndex = -1;
					setCityBySelection( );
				}
			}
			else
			{
			}
		}
		
		/// <summary>
		/// Has no state check, so it stores a code for any selected row, including one selected
		/// while cities load; the stored value is the row's EscapedName column, which the find and
		/// the button handlers pass as the city argument.
		/// </summary>
		private bool setCityBySelection( )
		{
			if ( cityComboBox.SelectedIndex < 0 ) return false;
			if ( mCityDT == null ) return false;

			DataRow theRow = mCityDT.Rows[ cityComboBox.SelectedIndex ];
			mSelectedCityCode = ( string ) theRow[ "EscapedName" ];

		    return true;
		}

		private void cityComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if ( setCityBySelection( ) )
			{
				// The city choice goes straight to the state machine, like the other two combos.
				OnSearchLocationFormEvent( "YCs" );
			}
		}




		/// <summary>
		/// Requests the phonebook entries for the chosen country, region and city, with the same
		/// immediate-or-callback completion as the other fetches.
		/// </summary>
		private void causeFind( )
		{
			mFoundListDT = sydeTixData.GetPhoneBook( new NotifyCompletion( gotFindList ), mSelectedCountryISOCode, mSelectedRegionISOCode, mSelectedCityCode );
			if ( mFoundListDT != null ) gotFindList( true ); //if the Phonebook data is complete on load
		}

		/// <summary>
		/// Completion callback for the find; "lf" moves Finding to a list or to the empty state.
		/// </summary>
		private void gotFindList( bool iResult )
		{
			if ( iResult ) postMessage( "lf" );
			else
			{
			}
		}

		/// <summary>
		/// Runs on "lf" in Finding. It clears the tree, the selected leaf and any earlier toll-free
		/// fallback, then reads the phonebook for the chosen codes. When the table has rows it adds
		/// one root per access type that the preferences and hardware allow. It returns false for a
		/// null or empty table, which sends the state machine to EmptyList.
		/// </summary>
		private bool populateListTree( )
		{
			listTreeView.Nodes.Clear( );
			mTreeViewSelectedNode = null;
			mStrCityISOCode = "";
            mFoundListDT = sydeTixData.GetPhoneBook(null, mSelectedCountryISOCode, mSelectedRegionISOCode, mSelectedCityCode);
			if ( ( mFoundListDT != null ) && ( mFoundListDT.Rows.Count > 0 ) )
			{
				buildModemListNodes( ); //by City, then by Phone number, Area code can not be a filter

				// When the modem builder took the toll-free fallback, the phonebook is read again
				// for the chosen codes before the remaining access types filter mFoundListDT.
				if ( mStrCityISOCode == ("TOLLFREE-" + mSelectedCountryISOCode) )
				{
					mFoundListDT = sydeTixData.GetPhoneBook( null, mSelectedCountryISOCode, mSelectedRegionISOCode, mSelectedCityCode );
				}
				
				buildGSMListNodes( ); //by City, then by Phone number, Area code can not be a filter
				buildPHSListNodes( ); //by City, then by Phone number, Area code can not be a filter
				buildWiredListNodes( ); //by City, then by Phone number, Area code can not be a filter
				buildWirelessListNodes( ); //by City, then by Phone number, Area code can not be a filter

				return true;
			}
			else return false;
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted DataTable.Select literal; "St.
		/// John's" becomes "St. John''s", giving the filter column = 'St. John''s'. Null is
		/// returned unchanged.
		/// </summary>
		private static string EscapeFilterValue( string iValue )
		{
			if ( iValue == null ) return iValue;
			return iValue.Replace( "'", "''" );
		}

		/// <summary>
		/// Adds the Modem root, with a node per city and a phone-number leaf per row. The ShowModem
		/// preference defaults to "TRUE": "FALSE" hides modems, "INSTALL" shows them only when
		/// HALWrapper reports a modem, and any other value shows them.
		/// </summary>
		private void buildModemListNodes( )
		{
			string lShowModemOption = sydeTixData.GetUserPrefValue( "Preferences.Hardware.ShowModem", "TRUE"  );
			if ( lShowModemOption == "INSTALL" )
			{
				if ( ! HALWrapper.IsModem( ) )
				{
					return;
				}
			}
			else if ( lShowModemOption == "FALSE" )
			{
				return;
			}
			
			BaseDataTable lTheModemSubset = ( BaseDataTable ) sydeTixData.FilterForAccessType( mFoundListDT, "Modem" );
			try
			{
				// With no modem rows for the chosen place, looks up toll-free modem numbers
				// instead and keeps the fallback codes for the button handlers; country "US" gives
				// the city code "TOLLFREE-US". An exception during this lookup is caught, and the
				// subset as it stood is used.
				if ( ( lTheModemSubset != null ) && ( lTheModemSubset.Rows.Count == 0 ) ) //no valid pop for modem - see if the region has tollfree pop
				{
					if ( ( mSelectedRegionISOCode != null ) )
					{
						mStrRegionISOCode = soldeTec.Region.GetTollFreeNumRegionCode( );
                        mStrCityISOCode = "TOLLFREE-" + mSelectedCountryISOCode;
						if ( ( mStrRegionISOCode != null ) )
						{
                            DataTable lDataTable = sydeTixData.GetPhoneBook(null, mSelectedCountryISOCode, mStrRegionISOCode, mStrCityISOCode);
							lTheModemSubset = ( BaseDataTable ) sydeTixData.FilterForAccessType( lDataTable, "Modem" );
						}
					}
				}
			}
			catch ( Exception )
			{
			}

			// The root's text carries its row count, for example "Modem (3)" for three rows; its
			// Tag names the access type.
			string lEntryStr = "Modem (" + lTheModemSubset.Rows.Count.ToString( ) + ")";
			mModemNode = new TreeNode( lEntryStr );
			mModemNode.Tag = "Modem";
			listTreeView.Nodes.Add( mModemNode );

			TreeNode t;
			// Column used to group rows by city; SelectDistinct gives one row per distinct value,
			// and each becomes a city node.
			string lFilterIndex = sydeTixData.GetPhonebookFilterIndex( "City" );
			foreach ( DataRow row in lTheModemSubset.SelectDistinct( "", lFilterIndex ) )
			{
				string lSecondTierStr = sydeTixData.GetPhonebookDisplayString( row, "City" );
				t = new TreeNode( lSecondTierStr );
				mModemNode.Nodes.Add( t );
				// Selects that city's rows; each becomes a leaf whose Tag is its PopID, the key
				// every button handler passes to the data layer.
				string lFilterStr = lFilterIndex + " = '" + EscapeFilterValue( ( string ) row[ lFilterIndex ] ) + "'";
				foreach ( DataRow record in lTheModemSubset.Select( lFilterStr ) )
				{
					string lThirdTierStr = sydeTixData.GetPhonebookDisplayString( record, "PhoneNumber" );
					TreeNode subt = new TreeNode( lThirdTierStr );
					subt.Tag = record[ "PopID" ];
					t.Nodes.Add( subt );
				}
			}
		}

		/// <summary>
		/// Builds the same three levels as the modem list for GSM rows, with no toll-free fallback.
		/// The ShowGSM preference defaults to "INSTALL", so GSM shows only when HALWrapper detects
		/// GSM hardware unless the preference says otherwise.
		/// </summary>
		private void buildGSMListNodes( )
		{
			string lShowGSMOption = sydeTixData.GetUserPrefValue( "Preferences.Hardware.ShowGSM", "INSTALL" );
			if ( lShowGSMOption == "INSTALL" )
			{
				if ( ! HALWrapper.IsGSM( ) )
				{
					return;
				}
			}
			else if ( lShowGSMOption == "FALSE" )
			{
				return;
			}

			BaseDataTable lTheGSMSubset = ( BaseDataTable ) sydeTixData.FilterForAccessType( mFoundListDT, "GSM" );

			string lEntryStr = "GSM (" + lTheGSMSubset.Rows.Count.ToString( ) + ")";
			mGSMNode = new TreeNode( lEntryStr );
			mGSMNode.Tag = "GSM";
			listTreeView.Nodes.Add( mGSMNode );

			TreeNode t;
			string lFilterIndex = sydeTixData.GetPhonebookFilterIndex( "City" );
			foreach ( DataRow row in lTheGSMSubset.SelectDistinct( "", lFilterIndex ) )
			{
				string lSecondTierStr = sydeTixData.GetPhonebookDisplayString( row, "City" );
				t = new TreeNode( lSecondTierStr );
				mGSMNode.Nodes.Add( t );
				string lFilterStr = lFilterIndex + " = '" + EscapeFilterValue( ( string ) row[ lFilterIndex ] ) + "'";
				foreach ( DataRow record in lTheGSMSubset.Select( lFilterStr ) )
				{
					string lThirdTierStr = sydeTixData.GetPhonebookDisplayString( record, "PhoneNumber" );
					TreeNode subt = new TreeNode( lThirdTierStr );
					subt.Tag = record[ "PopID" ];
					t.Nodes.Add( subt );
				}
			}
		}

		/// <summary>
		/// Same build for PHS rows; the ShowPHS preference defaults to "INSTALL", which ties the
		/// list to HALWrapper detecting PHS hardware.
		/// </summary>
		private void buildPHSListNodes( )
		{
			string lShowPHSOption = sydeTixData.GetUserPrefValue( "Preferences.Hardware.ShowPHS", "INSTALL" );
			if ( lShowPHSOption == "INSTALL" )
			{
				if ( ! HALWrapper.IsPHS( ) )
				{
					return;
				}
			}
			else if ( lShowPHSOption == "FALSE" )
			{
				return;
			}

			BaseDataTable lThePHSSubset = ( BaseDataTable ) sydeTixData.FilterForAccessType( mFoundListDT, "PHS" );

			string lEntryStr = "PHS (" + lThePHSSubset.Rows.Count.ToString( ) + ")";
			mPHSNode = new TreeNode( lEntryStr );
			mPHSNode.Tag = "PHS";
			listTreeView.Nodes.Add( mPHSNode );

			TreeNode t;
			string lFilterIndex = sydeTixData.GetPhonebookFilterIndex( "City" );
			foreach ( DataRow row in lThePHSSubset.SelectDistinct( "", lFilterIndex ) )
			{
				string lSecondTierStr = sydeTixData.GetPhonebookDisplayString( row, "City" );
				t = new TreeNode( lSecondTierStr );
				mPHSNode.Nodes.Add( t );
				string lFilterStr = lFilterIndex + " = '" + EscapeFilterValue( ( string ) row[ lFilterIndex ] ) + "'";
				foreach ( DataRow record in lThePHSSubset.Select( lFilterStr ) )
				{
					string lThirdTierStr = sydeTixData.GetPhonebookDisplayString( record, "PhoneNumber" );
					TreeNode subt = new TreeNode( lThirdTierStr );
					subt.Tag = record[ "PopID" ];
					t.Nodes.Add( subt );
				}
			}
		}

		/// <summary>
		/// Same build for wired rows, but each leaf shows the row's ShortLocation instead of a
		/// phone number; the ShowWired preference defaults to "INSTALL".
		/// </summary>
		private void buildWiredListNodes( )
		{
			string lShowWiredOption = sydeTixData.GetUserPrefValue( "Preferences.Hardware.ShowWired", "INSTALL" );
			if ( lShowWiredOption == "INSTALL" )
			{
				if ( ! HALWrapper.IsWired( ) )
				{
					return;
				}
			}
			else if ( lShowWiredOption == "FALSE" )
			{
				return;
			}

			BaseDataTable lTheWiredSubset = ( BaseDataTable ) sydeTixData.FilterForAccessType( mFoundListDT, "Wired" );

			string lEntryStr = "Wired Broadband (" + lTheWiredSubset.Rows.Count.ToString( ) + ")";
			mWiredNode = new TreeNode( lEntryStr );
			mWiredNode.Tag = "Wired";
			listTreeView.Nodes.Add( mWiredNode );

			TreeNode t;
			string lFilterIndex = sydeTixData.GetPhonebookFilterIndex( "City" );
			foreach ( DataRow row in lTheWiredSubset.SelectDistinct( "", lFilterIndex ) )
			{
				string lSecondTierStr = sydeTixData.GetPhonebookDisplayString( row, "City" );
				t = new TreeNode( lSecondTierStr );
				mWiredNode.Nodes.Add( t );
				string lFilterStr = lFilterIndex + " = '" + EscapeFilterValue( ( string ) row[ lFilterIndex ] ) + "'";
				foreach ( DataRow record in lTheWiredSubset.Select( lFilterStr ) )
				{
					string lThirdTierStr = sydeTixData.GetPhonebookDisplayString( record, "ShortLocation" );
					TreeNode subt = new TreeNode( lThirdTierStr );
					subt.Tag = record[ "PopID" ];
					t.Nodes.Add( subt );
				}
			}
		}

		/// <summary>
		/// Same build for wireless rows, with ShortLocation leaves; the ShowWireless preference
		/// defaults to "INSTALL", so the list depends on HALWrapper detecting wireless hardware.
		/// </summary>
		private void buildWirelessListNodes( )
		{
			string lShowWirelessOption = sydeTixData.GetUserPrefValue( "Preferences.Hardware.ShowWireless", "INSTALL" );
			if ( lShowWirelessOption == "INSTALL" )
			{
				if ( ! HALWrapper.IsWireless( ) )
				{
					return;
				}
			}
			else if ( lShowWirelessOption == "FALSE" )
			{
				return;
			}

			BaseDataTable lTheWirelessSubset = ( BaseDataTable ) sydeTixData.FilterForAccessType( mFoundListDT, "Wireless" );

			string lEntryStr = "Wireless Broadband (" + lTheWirelessSubset.Rows.Count.ToString( ) + ")";
			mWirelessNode = new TreeNode( lEntryStr );
			mWirelessNode.Tag = "Wireless";
			listTreeView.Nodes.Add( mWirelessNode );

			TreeNode t;
			string lFilterIndex = sydeTixData.GetPhonebookFilterIndex( "City" );
			foreach ( DataRow row in lTheWirelessSubset.SelectDistinct( "", lFilterIndex ) )
			{
				string lSecondTierStr = sydeTixData.GetPhonebookDisplayString( row, "City" );
				t = new TreeNode( lSecondTierStr );
				mWirelessNode.Nodes.Add( t );
				string lFilterStr = lFilterIndex + " = '" + EscapeFilterValue( ( string ) row[ lFilterIndex ] ) + "'";
				foreach ( DataRow record in lTheWirelessSubset.Select( lFilterStr ) )
				{
					string lThirdTierStr = sydeTixData.GetPhonebookDisplayString( record, "ShortLocation" );
					TreeNode subt = new TreeNode( lThirdTierStr );
					subt.Tag = record[ "PopID" ];
					t.Nodes.Add( subt );
				}
			}
		}

		/// <summary>
		/// Only a third-level node counts as a choice. Picking a root (no parent) or a city node
		/// (its parent is a root) clears the selection and posts "lf", which returns SelectPop to
		/// HaveList and hides the buttons. A leaf picked while the tree is shown posts "LTs"; a
		/// pick while the tree is hidden is dropped.
		/// </summary>
		private void listTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			mTreeViewSelectedNode = e.Node;
			if ( mTreeViewSelectedNode.Parent == null )
			{
				mTreeViewSelectedNode = null;
				postMessage( "lf" );
			}
			else if ( mTreeViewSelectedNode.Parent.Parent == null )
			{
				mTreeViewSelectedNode = null;
				postMessage( "lf" );
			}
			else if ( listTreeView.Visible )
			{
				postMessage( "LTs" );
			}
			else
			{
				mTreeViewSelectedNode = null;
			}
		}




		/// <summary>
		/// Builds the current connection row for the selected leaf and shows it in a details
		/// dialog. The access type comes from the leaf's grandparent: GSM, PHS or MODEM, while
		/// wired and wireless leaves pass null.
		/// </summary>
		private void detailsBtn_Click(object sender, System.EventArgs e)
		{
			if ( mTreeViewSelectedNode == null ) return;

			string lAccessType;
            if (mTreeViewSelectedNode.Parent.Parent == mGSMNode)
            {
                lAccessType = "GSM";
            }
            else if (mTreeViewSelectedNode.Parent.Parent == mPHSNode)
            {
                lAccessType = "PHS";
            }
            else if (mTreeViewSelectedNode.Parent.Parent == mModemNode)
            {
                lAccessType = "MODEM";
            }
            else lAccessType = null;

            System.Data.DataRow MakeRow = null;
            // Modem rows found through the toll-free fallback are built with the fallback region
            // and city codes, since those are the codes the leaf's PopID was listed under.
            if (lAccessType == "MODEM")
            {
                if (mStrCityISOCode == "")
                {
                    MakeRow = sydeTixData.MakeCurrentConnectRowFromPhonebook(
                        mSelectedCountryISOCode,
                        mSelectedRegionISOCode,
                        mSelectedCityCode,
                        (string)mTreeViewSelectedNode.Tag,
                        lAccessType
                    );
                }
                else if (mStrCityISOCode == ("TOLLFREE-" + mSelectedCountryISOCode))
                {
                    MakeRow = sydeTixData.MakeCurrentConnectRowFromPhonebook(
                        mSelectedCountryISOCode,
                        mStrRegionISOCode,
                        mStrCityISOCode,
                        (string)mTreeViewSelectedNode.Tag,
                        lAccessType
                    );
                }
            }
            else
            {
                MakeRow = sydeTixData.MakeCurrentConnectRowFromPhonebook(
                    mSelectedCountryISOCode,
                    mSelectedRegionISOCode,
                    mSelectedCityCode,
                    (string)mTreeViewSelectedNode.Tag,
                    lAccessType
                );
            }

			// A dial-up row gets the user's dial-string preferences; the stored current connect
			// row is then read back, and its full dialing string is computed and stored.
			if ( ( string ) MakeRow[ "RowType" ] == "DIALUP" )
			{
				DialString lTempDialStringInfo;
				lTempDialStringInfo = DialString.GetUserPrefDialString( );
				sydeTixData.SetDialStringInfoCurrentConnect( MakeRow,
					lTempDialStringInfo.OutsideLine, lTempDialStringInfo.DisableCallWaiting,
					lTempDialStringInfo.DialUsing, lTempDialStringInfo.UseLocationRules, lTempDialStringInfo.LocationSame, lTempDialStringInfo.FromCountryISOCode,
					lTempDialStringInfo.FromAreacode, lTempDialStringInfo.AreacodeRuleIndex, lTempDialStringInfo.CallingCardSequence, lTempDialStringInfo.CallingCardPIN );
				DataRow CurrentConnectRow = sydeTixData.GetCurrentConnectRow( );
				lTempDialStringInfo = DialString.GetFromConnectRow( CurrentConnectRow );
				lTempDialStringInfo.ToIsAllCity = CurrentConnectRow[ "DialStringToIsAllCity" ].ToString( );
				sydeTixData.SetAssembledDialStringCurrentConnect(
					CurrentConnectRow,
					lTempDialStringInfo.CalcDialingString( true ) );
			}
			else if ( ( string ) MakeRow[ "RowType" ] == "WIRELESS" )
			{
				// A wireless row is filled with network settings for the SSID of the PopID. A
				// non-empty WEP key sets privacy "0", key index "1" and the key length, for
				// example "10" for a 10-character key; a null or empty key sets privacy "1",
				// length "0" and an empty key.
				string lSSID = sydeTixData.GetSSIDByPopID( ( string ) mTreeViewSelectedNode.Tag );
				MakeRow[ "SSID" ] = lSSID;
				MakeRow[ "InfrastructureMode" ] = "1";
				MakeRow[ "AuthenticationMode" ] = "0";
				MakeRow[ "Enable8021x" ] = "0";
				MakeRow[ "IsSydeTix" ] = "Y";
				MakeRow[ "AccessProc" ] = sydeTixData.GetSSIDAccessProc( lSSID );

				string lWEP = sydeTixData.GetSSIDWEP( lSSID );
				bool lWEPSet = false;
				if ( lWEP != null )
				{
					if ( lWEP != "" )
					{
						lWEPSet = true;
						MakeRow[ "WepKey" ] = lWEP;
						MakeRow[ "KeyLength" ] = lWEP.Length.ToString( );
						MakeRow[ "KeyIndex" ] = "1";
						MakeRow[ "Privacy" ] = "0";
					}
				}
				if ( ! lWEPSet )
				{
					MakeRow[ "Privacy" ] = "1";
					MakeRow[ "KeyLength" ] = "0";
					MakeRow[ "WepKey" ] = "";
					MakeRow[ "KeyIndex" ] = "0";
				}
			}
			// The dialog's result is not acted on; the dialog is disposed once it closes.
			ConnectDataDetailsForm form = new ConnectDataDetailsForm( MakeRow, ConnectType.Current );
			if ( form.ShowDialog( ) == DialogResult.OK )
			{
			}
			form.Dispose( );

			// Focus returns to the tree with the same leaf selected; if this raises AfterSelect,
			// the "LTs" it posts matches no branch of the SelectPop case.
			listTreeView.Focus( );
			listTreeView.SelectedNode = mTreeViewSelectedNode;
		}

		/// <summary>
		/// Builds the same connection row as detailsBtn_Click, names it after its city and opens
		/// the add-bookmark dialog.
		/// </summary>
		private void bookmarkBtn_Click(object sender, System.EventArgs e)
		{
			if ( mTreeViewSelectedNode == null ) return;

			string lAccessType = "MODEM";
            // The starting "MODEM" value is always replaced by this chain, so wired and wireless
            // leaves pass null as in the other handlers.
            if (mTreeViewSelectedNode.Parent.Parent == mGSMNode) lAccessType = "GSM"; 
            else if (mTreeViewSelectedNode.Parent.Parent == mPHSNode) lAccessType = "PHS"; 
            else if (mTreeViewSelectedNode.Parent.Parent == mModemNode) lAccessType = "MODEM"; 
            else lAccessType = null;

            System.Data.DataRow MakeRow = null;
            if (lAccessType == "MODEM")
            {
                if (mStrCityISOCode == "")
                {
                    MakeRow = sydeTixData.MakeCurrentConnectRowFromPhonebook(
                        mSelectedCountryISOCode,
                        mSelectedRegionISOCode,
                        mSelectedCityCode,
                        (string)mTreeViewSelectedNode.Tag,
                        lAccessType
                    );
                }
                else if (mStrCityISOCode == ("TOLLFREE-" + mSelectedCountryISOCode))
                {
                    MakeRow = sydeTixData.MakeCurrentConnectRowFromPhonebook(
                        mSelectedCountryISOCode,
                        mStrRegionISOCode,
                        mStrCityISOCode,
                        (string)mTreeViewSelectedNode.Tag,
                        lAccessType
                    );
                }
            }
            else
            {
                MakeRow = sydeTixData.MakeCurrentConnectRowFromPhonebook(
                    mSelectedCountryISOCode,
                    mSelectedRegionISOCode,
                    mSelectedCityCode,
                    (string)mTreeViewSelectedNode.Tag,
                    lAccessType
                );
            }

			if ( ( string ) MakeRow[ "RowType" ] == "DIALUP" )
			{
				DialString lTempDialStringInfo;
				lTempDialStringInfo = DialString.GetUserPrefDialString( );
				sydeTixData.SetDialStringInfoCurrentConnect( MakeRow,
					lTempDialStringInfo.OutsideLine, lTempDialStringInfo.DisableCallWaiting,
					lTempDialStringInfo.DialUsing, lTempDialStringInfo.UseLocationRules, lTempDialStringInfo.LocationSame, lTempDialStringInfo.FromCountryISOCode,
					lTempDialStringInfo.FromAreacode, lTempDialStringInfo.AreacodeRuleIndex, lTempDialStringInfo.CallingCardSequence, lTempDialStringInfo.CallingCardPIN );
				DataRow CurrentConnectRow = sydeTixData.GetCurrentConnectRow( );
				lTempDialStringInfo = DialString.GetFromConnectRow( CurrentConnectRow );
				lTempDialStringInfo.ToIsAllCity = CurrentConnectRow[ "DialStringToIsAllCity" ].ToString( );
				sydeTixData.SetAssembledDialStringCurrentConnect(
					CurrentConnectRow,
					lTempDialStringInfo.CalcDialingString( true )
				);
			}
			else if ( ( string ) MakeRow[ "RowType" ] == "WIRELESS" )
			{
				string lSSID = sydeTixData.GetSSIDByPopID( ( string ) mTreeViewSelectedNode.Tag );
				MakeRow[ "SSID" ] = lSSID;
				MakeRow[ "InfrastructureMode" ] = "1";
				MakeRow[ "AuthenticationMode" ] = "0";
				MakeRow[ "Enable8021x" ] = "0";
				MakeRow[ "IsSydeTix" ] = "Y";
				MakeRow[ "AccessProc" ] = sydeTixData.GetSSIDAccessProc( lSSID );

				string lWEP = sydeTixData.GetSSIDWEP( lSSID );
				bool lWEPSet = false;
				if ( lWEP != null )
				{
					if ( lWEP != "" )
					{
						lWEPSet = true;
						MakeRow[ "WepKey" ] = lWEP;
						MakeRow[ "KeyLength" ] = lWEP.Length.ToString( );
						MakeRow[ "KeyIndex" ] = "1";
						MakeRow[ "Privacy" ] = "0";
					}
				}
				if ( ! lWEPSet )
				{
					MakeRow[ "Privacy" ] = "1";
					MakeRow[ "KeyLength" ] = "0";
					MakeRow[ "WepKey" ] = "";
					MakeRow[ "KeyIndex" ] = "0";
				}
			}
			// The bookmark's name defaults to the row's city name.
			MakeRow[ "ConnectName" ] = MakeRow[ "CityName" ].ToString( );

			AddBookmarkForm form = new AddBookmarkForm( MakeRow );
			// The dialog is shown again for as long as it closes with DialogResult.None.
			while ( form.ShowDialog( ) == DialogResult.None ){}
			form.Dispose( );

            // Refreshes the Bookmark button, which is disabled once the PopID has a bookmark.
            if (sydeTixData.GetBookmark((string)mTreeViewSelectedNode.Tag) != null) bookmarkBtn.Enabled = false;
			else bookmarkBtn.Enabled = true;

			listTreeView.Focus( );
			listTreeView.SelectedNode = mTreeViewSelectedNode;
		}

		/// <summary>
		/// Checks that credentials and a modem are set up, builds and stores the connection row for
		/// the selected leaf, records SQM data about it, and closes the form with DialogResult.OK.
		/// Each check that fails returns early and leaves the form open.
		/// </summary>
		private void connectBtn_Click(object sender, System.EventArgs e)
		{
			if ( mTreeViewSelectedNode == null ) return;

			// With no stored user name the login form is shown, again each time it returns Retry;
			// Cancel abandons the connect.
			if ( sydeTixData.GetUserPrefValue( "UserName", "" ) == null || sydeTixData.GetUserPrefValue( "UserName" , "" ) == "" )
			{
				LoginInformationForm lLoginInformationForm1;
				lLoginInformationForm1 = new LoginInformationForm( );

				while ( DialogResult.Retry == lLoginInformationForm1.ShowDialog( ) ){ }
				if ( lLoginInformationForm1.DialogResult == DialogResult.Cancel )
				{
					lLoginInformationForm1.Dispose( );
					return;
				}
				lLoginInformationForm1.Dispose( );
			}

			// The comparison ignores case, so "False" or "FALSE" also mean the password is not
			// saved. In both branches an empty stored password brings up the password form, and
			// any result other than OK abandons the connect.
			if ( String.Compare( sydeTixData.GetUserPrefValue( "LoginInfo.SavePasswordCheck", "false" ) , "false", true ) == 0 )
			{
				bool bTheyNeedThePw;
				bTheyNeedThePw = false;
				string lPW = sydeTixData.GetUserPrefValue( "UserPassword" , "" );
				if ( lPW == null || "" == lPW ) { bTheyNeedThePw = true; }

				if ( bTheyNeedThePw )
				{
					EnterPasswordForm lEnterPasswordForm;
					lEnterPasswordForm = new EnterPasswordForm( );
					if ( DialogResult.OK != lEnterPasswordForm.ShowDialog( ) ) return;
				}
			}
			else
			{
				if ( sydeTixData.GetUserPrefValue( "UserPassword", "" ) == null || sydeTixData.GetUserPrefValue( "UserPassword" , "" ) == "" )
				{
					EnterPasswordForm lEnterPasswordForm;
					lEnterPasswordForm = new EnterPasswordForm( );
					if ( DialogResult.OK != lEnterPasswordForm.ShowDialog( ) ) return;
				}
			}

    		string lAccessType;
            if (mTreeViewSelectedNode.Parent.Parent == mGSMNode) lAccessType = "GSM"; 
            else if (mTreeViewSelectedNode.Parent.Parent == mPHSNode) lAccessType = "PHS"; 
            else if (mTreeViewSelectedNode.Parent.Parent == mModemNode) lAccessType = "MODEM"; 
            else lAccessType = null;

            // Dial-up access types need a modem chosen in the preferences. With none, the dial-up
            // settings form opens on its second tab and the connect stops whatever the result, so
            // the user presses Connect again.
            if (lAccessType == "GSM" || lAccessType == "PHS" || lAccessType == "MODEM")
            {
                // The modem of this access type, as HALWrapper reads it when dialing.
                string ModemName = sydeTixData.GetUserPrefValue("DialConnectionSettings." + (lAccessType == "MODEM" ? "Modem" : lAccessType) + ".ModemName", "");
                if (ModemName == "")
                {
                    DialupConnectionSettingsForm lDialupConnectionSettingsForm = new DialupConnectionSettingsForm();
                    lDialupConnectionSettingsForm.tabControl1.SelectedIndex      = 1;
                    DialogResult lDialogResult = lDialupConnectionSettingsForm.ShowDialog();
                    lDialupConnectionSettingsForm.Dispose();
                    if (DialogResult.OK != lDialogResult) return;
                    return;
                }
            }

            System.Data.DataRow MakeRow = null;
            // Keeps the chosen codes because a toll-free modem connect swaps in the fallback codes
            // for the row build and the SQM lookup; they are put back after the SQM data is
            // recorded.
            string TempCityCode = mSelectedCityCode;
            string TempRegionCode = mSelectedRegionISOCode;
            string TollFreeCityCode = "TOLLFREE-" + mSelectedCountryISOCode;
            if (lAccessType == "MODEM")
            {
                if (mStrCityISOCode == TollFreeCityCode)
                {
                    mSelectedRegionISOCode = mStrRegionISOCode;
                    mSelectedCityCode = mStrCityISOCode;
                }
            }

            // The row is built from whichever region and city codes are now in effect, the
            // fallback ones for a toll-free modem.
            MakeRow = sydeTixData.MakeCurrentConnectRowFromPhonebook(
                mSelectedCountryISOCode,
                mSelectedRegionISOCode,
                mSelectedCityCode,
                (string)mTreeViewSelectedNode.Tag,
                lAccessType
            );

			if ( ( string ) MakeRow[ "RowType" ] == "DIALUP" )
			{
				DialString lTempDialStringInfo;
				lTempDialStringInfo = DialString.GetUserPrefDialString( );
				sydeTixData.SetDialStringInfoCurrentConnect( MakeRow,
					lTempDialStringInfo.OutsideLine, lTempDialStringInfo.DisableCallWaiting,
					lTempDialStringInfo.DialUsing, lTempDialStringInfo.UseLocationRules, lTempDialStringInfo.LocationSame, lTempDialStringInfo.FromCountryISOCode,
					lTempDialStringInfo.FromAreacode, lTempDialStringInfo.AreacodeRuleIndex, lTempDialStringInfo.CallingCardSequence, lTempDialStringInfo.CallingCardPIN );
				lTempDialStringInfo = DialString.GetFromConnectRow( MakeRow );
				lTempDialStringInfo.ToIsAllCity = MakeRow[ "DialStringToIsAllCity" ].ToString( );
				sydeTixData.SetAssembledDialStringCurrentConnect(
					MakeRow,
					lTempDialStringInfo.CalcDialingString( true )
				);
				// With SmartRedial set to "yes", the other leaves under the same city node are
				// also built into rows with dial strings, so a city with three numbers adds two
				// rows besides the chosen one.
				if ( sydeTixData.GetConfigValue( "SmartRedial" ) == "yes" )
				{
					foreach ( TreeNode t in mTreeViewSelectedNode.Parent.Nodes)
					{
						if ( t != mTreeViewSelectedNode )
						{
							DataRow row = sydeTixData.MakeSmartConnectRowFromPhonebook(
								mSelectedCountryISOCode,
								mSelectedRegionISOCode,
								mSelectedCityCode,
								( string ) t.Tag,
								lAccessType
							);
							sydeTixData.SetDialStringInfoCurrentConnect( row,
								lTempDialStringInfo.OutsideLine, lTempDialStringInfo.DisableCallWaiting,
								lTempDialStringInfo.DialUsing, lTempDialStringInfo.UseLocationRules, lTempDialStringInfo.LocationSame, lTempDialStringInfo.FromCountryISOCode,
								lTempDialStringInfo.FromAreacode, lTempDialStringInfo.AreacodeRuleIndex, lTempDialStringInfo.CallingCardSequence, lTempDialStringInfo.CallingCardPIN );
							lTempDialStringInfo = DialString.GetFromConnectRow( row );
							lTempDialStringInfo.ToIsAllCity = row[ "DialStringToIsAllCity" ].ToString( );
							sydeTixData.SetAssembledDialStringCurrentConnect(
								row,
								lTempDialStringInfo.CalcDialingString( true )
							);
						}
					}
				}
			}
			else if ( ( string ) MakeRow[ "RowType" ] == "WIRELESS" )
			{
				string lSSID = sydeTixData.GetSSIDByPopID( ( string ) mTreeViewSelectedNode.Tag );
				MakeRow[ "SSID" ] = lSSID;
				MakeRow[ "InfrastructureMode" ] = "1";
				MakeRow[ "AuthenticationMode" ] = "0";
				MakeRow[ "Enable8021x" ] = "0";
				MakeRow[ "IsSydeTix" ] = "Y";
				MakeRow[ "AccessProc" ] = sydeTixData.GetSSIDAccessProc( lSSID );
				
				string lWEP = sydeTixData.GetSSIDWEP( lSSID );
				bool lWEPSet = false;
				if ( lWEP != null )
				{
					if ( lWEP != "" )
					{
						lWEPSet = true;
						MakeRow[ "WepKey" ] = lWEP;
						MakeRow[ "KeyLength" ] = lWEP.Length.ToString( );
						MakeRow[ "KeyIndex" ] = "1";
						MakeRow[ "Privacy" ] = "0";
					}
				}
				if ( ! lWEPSet )
				{
					MakeRow[ "Privacy" ] = "1";
					MakeRow[ "KeyLength" ] = "0";
					MakeRow[ "WepKey" ] = "";
					MakeRow[ "KeyIndex" ] = "0";
				}
			}

			// Start SQM data
			SQM.StartSQMData();
			
			SQM.SetSQMStaticData(AppHelpers.GetAppVersion());

			// Looks up the chosen PopID in the phonebook read with the codes now in effect, and
			// takes the first match as the source of the SQM fields.
			System.Data.DataTable dTable = sydeTixData.GetPhoneBook(null, mSelectedCountryISOCode, mSelectedRegionISOCode, mSelectedCityCode);
			System.Data.DataRow[] dRow = dTable.Select("PopID = '" + EscapeFilterValue((string)mTreeViewSelectedNode.Tag) + "'");

			// RowType chooses the SQM record kind; any type other than DIALUP or WIRED is recorded
			// as wireless, with the SSID looked up by PopID.
			if (((string)MakeRow["RowType"] == "DIALUP"))
			{
				SQM.SetSQMFixedDialupData((string)dRow[0]["PopID"], (string)dRow[0]["ScriptFile"], (string)dRow[0]["AreaCode"] + "/" + (string)dRow[0]["Phone"], (string)dRow[0]["CountryISOCode"], (string)dRow[0]["RegionISOCode"], (string)dRow[0]["CityName"], APhonebook.CalculateSQMAccessType((string)dRow[0]["MediaAccessType"]), (string)dRow[0]["Source"]);
			}
			else if (((string)MakeRow["RowType"] == "WIRED"))
			{
				SQM.SetSQMFixedWiredData((string)dRow[0]["PopID"], (string)dRow[0]["CountryISOCode"], (string)dRow[0]["RegionISOCode"], (string)dRow[0]["CityName"], APhonebook.CalculateSQMAccessType((string)dRow[0]["MediaAccessType"]), (string)dRow[0]["Source"]);
			}
			else
			{
				string SSID;
			
				SSID = sydeTixData.GetSSIDByPopID((string)dRow[0]["PopID"]);
				SQM.SetSQMFixedWirelessData((string)dRow[0]["PopID"], (string)dRow[0]["CountryISOCode"], (string)dRow[0]["RegionISOCode"], (string)dRow[0]["CityName"], APhonebook.CalculateSQMAccessType((string)dRow[0]["MediaAccessType"], sydeTixData.IsSSIDKnown(SSID)), (string)dRow[0]["Source"],SSID,(string)dRow[0]["AccessProc"]);
			}
			// End SQM data

            if (mStrCityISOCode == TollFreeCityCode)
            {
				// Puts back the user's own region and city after a toll-free connect; when no swap
				// happened these assignments store the same values again.
				mSelectedRegionISOCode = TempRegionCode;
				mSelectedCityCode = TempCityCode;
			}

			// Setting DialogResult on a modal form closes it and reports OK to the caller.
			this.DialogResult = DialogResult.OK;
		}

        /// <summary>
        /// Rescales every recorded control from its design rectangle to fit the primary screen's
        /// working area, then places the status label along the bottom edge with a font scaled to
        /// match.
        /// </summary>
        private void OnResize(object sender, EventArgs e)
        {

            if (bFormCreated)
            {
                mTitleBar.AllignHelpButton();
                mTitleBar.AllignCancelButton();
            }

            // A Resize event with no change in size has nothing to relayout.
            if (this.lastHeigh == this.Height && this.lastWidth == this.Width)
                return;
            else
            {
                this.lastHeigh = this.Height;
                this.lastWidth = this.Width;
            }

            // Screen height outside the working area is added to the design height: a
            // 320-pixel-high screen with a 294-pixel working area gives 26, so fZoomHeight = 294 /
            // (294 + 26), about 0.92, and a 480-pixel-wide working area gives fZoomWidth = 480 /
            // 240 = 2.
            float fDeskHeight = Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height;
            float fZoomHeight = Screen.PrimaryScreen.WorkingArea.Height / (nOriginalHeight + fDeskHeight);
            float fZoomWidth = Screen.PrimaryScreen.WorkingArea.Width / nOriginalWidth;
            // fStatusZoom rescales the height zoom by 92 over the device resolution, so at a resolution
            // of 92 it equals fZoomHeight and at 192 it is a little under half of it. The status
            // label's height and font size both use it.
            float fStatusZoom = fZoomHeight * (92f / Device.Resolution);

            this.SuspendLayout();

            foreach (KeyValuePair<Control, Rectangle> iter in this.ControlInitalRegion)
            {
                // Each control is placed from its own design rectangle with both zoom factors.
                Device.AlignControl(iter.Key, iter.Value, fZoomWidth, fZoomHeight);
            }

            // The status label's size is then set from its own design rectangle; its top is the
            // form height less that height times fStatusZoom, which keeps it at the bottom.
            Rectangle Rec = ControlInitalRegion[statusLabel];
            statusLabel.Width = (int)(Rec.Width * fZoomWidth);
            statusLabel.Height = (int)(Rec.Height * fZoomHeight);

            float fHeight = statusLabel.Height * fStatusZoom;
            statusLabel.Top = this.Height - (int)fHeight;
            statusLabel.Left = 0;
            // A new font is built on each relayout, at 9 points times fStatusZoom.
            statusLabel.Font = new System.Drawing.Font("Tahoma", 9F * fStatusZoom, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
            
            this.ResumeLayout();
        }


        private void OnClose(object sender, EventArgs e)
        {
            // Clearing the static flag makes OnResize skip title-bar alignment until another
            // instance finishes its constructor.
            SearchLocationForm.bFormCreated = false;
            // The combo boxes are bound to the data layer's shared cache tables, which the next
            // search refills on its worker thread; a closed form lets go of them and of its queue.
            mMessageQueue.Stop( );
            // Unbinding all three combos in one statement drops the form's references to the data
            // layer's tables.
            countryComboBox.DataSource = regionComboBox.DataSource = cityComboBox.DataSource = null;
        }
    }
}
