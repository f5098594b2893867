/*
 * Lets the user pick a wireless adapter from the list the hardware layer reports, shows that
 * adapter's MAC and IP address, and hands the choice back to the hardware layer when OK is
 * clicked. The constructor builds the controls, menu and title bar, binds the adapter list and
 * preselects the adapter last stored. Changing the selection refreshes the address labels, and
 * HardwareChanged rebinds the list when adapters appear or vanish. On resize each control is
 * placed from its stored starting bounds, scaled by the screen's working area against a 240 by 294
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VeltaLio;
using HardwareAssembly;
using taltaFen;


namespace mivaRen
{
    public class WirelessHardwareSettingsForm : Form
    {
        /// <summary>
        /// Reference layout size; OnResize divides the working area by these, so a 480 by 588
        /// working area gives dx = dy = 2.0.
        /// </summary>
        const float nOriginalWidth  = 240.0f;
        const float nOriginalHeight = 294.0f;

        sydeTixTitleBar				mTitleBar;
        AppMenu						mMenu;

        private System.Windows.Forms.ComboBox adapterComboBox;
        private System.Windows.Forms.Label adapterLabel;
        private System.Windows.Forms.Label macLabel;
        private System.Windows.Forms.Label macValueLabel;
        private System.Windows.Forms.Label ipLabel;
        private System.Windows.Forms.Label ipValueLabel;

        /// <summary>
        /// Starting bounds of each control in reference coordinates, filled by
        /// MyInitializeComponent and passed to Device.AlignControl on every resize.
        /// </summary>
        private Dictionary<Control, Rectangle> ControlInitalRegion = new Dictionary<Control, Rectangle>();
        /// <summary>
        /// Static, so shared by every instance; true from the end of the constructor until Closed
        /// fires.
        /// </summary>
        static bool bFormCreated = false; 
        /// <summary>
        /// Last form size handled; OnResize returns early when the size is unchanged.
        /// </summary>
        int lastHeigh = 0;
        int lastWidth = 0;
        /**
         * <summary>Constructor</summary>
         */
        public WirelessHardwareSettingsForm()
        {
			MyInitializeComponent();

			// Build the Menu Component
			mMenu = new AppMenu();
			this.Menu = mMenu.GetMainMenu();
			mMenu.DisableMenu( true );

			// Build Title Component
			mTitleBar = new sydeTixTitleBar(this);
			mTitleBar.initializeTitle(jalsaLor3App.GetProductString(), ResWrapper.GetString("00012.WirelessHardware"));
			mTitleBar.initializeHelpButton(
				ResWrapper.GetImage(ResWrapper.GetString("BG000.HelpBtnImage")), 
				new EventHandler(this.helpBtn_Click));

			mTitleBar.initializeCancelButton(
				ResWrapper.GetImage(ResWrapper.GetString("BG000.CancelBtnImage")), 
				new EventHandler(this.cancelBtn_Click));
			mTitleBar.initializeOkButton(
				ResWrapper.GetImage(ResWrapper.GetString("BG000.OkBtnImage")), 
				new EventHandler(this.okBtn_Click));

			ipLabel.Visible = false;
			ipValueLabel.Visible = false;

			// Items are the adapter name strings, compared below with the stored adapter; with no
			// match the selection stays where binding left it.
			adapterComboBox.DataSource = HALWrapper.WirelessAdapters();
			string lastAdapter = HALWrapper.GetWirelessAdapter();
			for ( int i = 0; i < adapterComboBox.Items.Count; i++ )
			{
				// The scan does not stop at a match, so with repeated names the last one wins.
				if ( (string)adapterComboBox.Items[i] == lastAdapter )
					adapterComboBox.SelectedIndex = i;
			}

			AppStatus.SSetAppState( EAppStates.APPSTATE_HARDWARE );

            // Set last because resize events raised while the controls are built, such as the
            // ClientSize assignment, come before mTitleBar exists and must skip the button
            // alignment.
            bFormCreated = true;
        }

		/**
		 * <summary>Free Up all the Memory</summary>
		 */
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		/**
		 * <summary>Initialize the Component</summary>
		 */
		private void MyInitializeComponent()
		{
			this.adapterComboBox = new System.Windows.Forms.ComboBox();
			this.adapterLabel = new System.Windows.Forms.Label();
			this.macLabel = new System.Windows.Forms.Label();
			this.macValueLabel = new System.Windows.Forms.Label();
			this.ipLabel = new System.Windows.Forms.Label();
			this.ipValueLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// Add the Control to the Controls List
			// 
			this.adapterComboBox.Parent = this;
			this.adapterLabel.Parent = this;
			this.macLabel.Parent = this;
			this.macValueLabel.Parent = this;
			this.ipLabel.Parent = this;
			this.ipValueLabel.Parent = this;

            // Store the initial bounds
			ControlInitalRegion[adapterComboBox] = this.adapterComboBox.Bounds = new Rectangle(112, 48, 120, 20);
            ControlInitalRegion[macValueLabel] = this.macValueLabel.Bounds = new Rectangle(112, 80, 120, 20);
            ControlInitalRegion[ipValueLabel] = this.ipValueLabel.Bounds = new Rectangle(112, 112, 120, 20);
            ControlInitalRegion[adapterLabel] = this.adapterLabel.Bounds = new Rectangle(8, 48, 100, 20);
            ControlInitalRegion[macLabel] = this.macLabel.Bounds = new Rectangle(8, 80, 100, 20);
            ControlInitalRegion[ipLabel] = this.ipLabel.Bounds = new Rectangle(8, 112, 100, 20);

			// 
			// adapterComboBox
			// 
			this.adapterComboBox.SelectedIndexChanged += new System.EventHandler(this.adapterComboBox_SelectedIndexChanged);
			// 
			// adapterLabel
			// 
			this.adapterLabel.Text = ResWrapper.GetString( "00012.AdapterLabel" );
			// 
			// macLabel
			// 
			this.macLabel.Text = ResWrapper.GetString( "00012.MACLabel" );
			// 
			// ipLabel
			// 
			this.ipLabel.Text = ResWrapper.GetString( "00012.IPLabel" );
			// 
			// WirelessHardwareSettingsForm
			// 
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "WirelessHardwareSettingsForm";
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			// 
			// Attach Event Handlers
			// 
			this.Resize += new System.EventHandler(this.OnResize);
			this.Closed += new System.EventHandler(this.OnClose);
			this.ResumeLayout(false);

		}

		/**
		 * <summary>Initialize the Component</summary>
		 */
		private void InitializeComponent()
		{
			this.adapterComboBox = new System.Windows.Forms.ComboBox();
			this.adapterLabel = new System.Windows.Forms.Label();
			this.macLabel = new System.Windows.Forms.Label();
			this.macValueLabel = new System.Windows.Forms.Label();
			this.ipLabel = new System.Windows.Forms.Label();
			this.ipValueLabel = new System.Windows.Forms.Label();

			// 
			// adapterComboBox
			// 
			this.adapterComboBox.Location = new System.Drawing.Point(112, 48);
			this.adapterComboBox.Size = new System.Drawing.Size(120, 22);
			this.adapterComboBox.SelectedIndexChanged += new System.EventHandler(this.adapterComboBox_SelectedIndexChanged);
			// 
			// adapterLabel
			// 
			this.adapterLabel.Location = new System.Drawing.Point(8, 48);
			this.adapterLabel.Text = "wIrElEsS aDaPtEr";
			// 
			// macLabel
			// 
			this.macLabel.Location = new System.Drawing.Point(8, 80);
			this.macLabel.Text = "mAc AdDrEsS";
			// 
			// macValueLabel
			// 
			this.macValueLabel.Location = new System.Drawing.Point(112, 80);
			this.macValueLabel.Size = new System.Drawing.Size(120, 20);
			// 
			// ipLabel
			// 
			this.ipLabel.Location = new System.Drawing.Point(8, 112);
			this.ipLabel.Text = "iP aDdReSs";
			// 
			// ipValueLabel
			// 
			this.ipValueLabel.Location = new System.Drawing.Point(112, 112);
			this.ipValueLabel.Size = new System.Drawing.Size(120, 20);
			// 
			// WirelessHardwareSettingsForm
			// 
			this.Controls.Add(this.ipValueLabel);
			this.Controls.Add(this.ipLabel);
			this.Controls.Add(this.macValueLabel);
			this.Controls.Add(this.macLabel);
			this.Controls.Add(this.adapterLabel);
			this.Controls.Add(this.adapterComboBox);
			this.Text = "WirelessHardwareSettingsForm";

		}

        /**
         * <summary>Form Is About to Paint</summary>
         * <param name="e">Paint Event Arguments</param>
         */
        protected override void OnPaint( PaintEventArgs e )
		{
			mTitleBar.OnPaint( e );
            
            base.OnPaint(e);
        }

		/**
		 * <summary>Handle the Click when the help Button is pressed</summary>
		 * <param name="sender">Object Sending the Event</param>
		 * <param name="e">Event Arguments</param>
		 */
		private void helpBtn_Click( object sender, System.EventArgs e )
		{
			HelpWrapper.DoHelp("wirelessconnectionsettings");
		}

		/**
		 * <summary>Handle the Click when the Cancel Button is pressed</summary>
		 * <param name="sender">Object Sending the Event</param>
		 * <param name="e">Event Arguments</param>
		 */
		private void cancelBtn_Click( object sender, System.EventArgs e )
		{
		}

		/**
		 * <summary>Handle the Click when the OK Button is pressed</summary>
		 * <param name="sender">Object Sending the Event</param>
		 * <param name="e">Event Arguments</param>
		 */
		private void okBtn_Click( object sender, System.EventArgs e )
		{
			// An empty list stores null; otherwise the bound value is stored. Cancel does nothing,
			// so only OK writes the choice.
			if ( adapterComboBox.Items.Count > 0 )
				HardwareAssembly.HALWrapper.SetWirelessAdapter(adapterComboBox.SelectedValue.ToString());
			else
				HardwareAssembly.HALWrapper.SetWirelessAdapter(null);
		}

		/**
		 * <summary>Handle the SelectedIndexChanged Event when the Device Added/Removed</summary>
		 * <param name="sender">Object Sending the Event</param>
		 * <param name="e">Event Arguments</param>
		 */
		private void adapterComboBox_SelectedIndexChanged( object sender, System.EventArgs e )
		{
			string		sMAC		= "";
			string		sIP			= "";

			// With no adapters both labels are set to empty strings.
			if ( adapterComboBox.Items.Count > 0 )
			{
				sMAC = HardwareAssembly.HALWrapper.GetMACAddress(adapterComboBox.SelectedValue.ToString()).ToString();
			    sIP = HardwareAssembly.HALWrapper.GetIPAddress(adapterComboBox.SelectedValue.ToString());
			}

			macValueLabel.Text	= sMAC;
			ipValueLabel.Text	= sIP;
		}

		/**
		 * <summary>Hardware Changed</summary>
		 * <param name="sender">Object Sending the Event</param>
		 * <param name="arg">Event Arguments</param>
		 */
		public void HardwareChanged( object sender, string arg )
		{
			string[]	newAdapters		= HardwareAssembly.HALWrapper.WirelessAdapters();
			// Captured before rebinding so the new list can be compared with the old one.
			string[]	oldAdapters		= adapterComboBox.DataSource as string[];
			string		sSelectedItem	= adapterComboBox.SelectedItem as string;

			adapterComboBox.DataSource			= newAdapters;

			// A newly added adapter wins and ends the scan; otherwise the earlier selection is
			// restored. Old {A,B} with B selected and new {A,B,C}: i=1 selects B, then i=2 finds C
			// new, selects index 2 and stops.
			for ( int i = 0; i < newAdapters.Length; i++ )
			{
				bool alreadyExists = false;

				foreach ( string oldAdapter in oldAdapters )
					if ( newAdapters[ i ] == oldAdapter )
						alreadyExists = true;

				if (! alreadyExists )
				{
					adapterComboBox.SelectedIndex = i;
					break;
				}
				if( newAdapters[i] == sSelectedItem)
				{
					adapterComboBox.SelectedIndex = i;
				}
			}
		}

        private void OnResize(object sender, EventArgs e)
        {
			if(bFormCreated)
			{
				mTitleBar.AllignHelpButton();
				mTitleBar.AllignCancelButton();
				mTitleBar.AllignOkButton();
			}
			// Button alignment runs on every Resize event; only the rescale is skipped when the
			// size has not changed.
			if ((lastHeigh == this.Height) && (lastWidth == this.Width))
				return;
			lastHeigh = this.Height;
			lastWidth = this.Width;

            // Scale comes from the primary screen's working area, not from the form's own size.
            float dy = (float)System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / nOriginalHeight;
            float dx = (float)System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / nOriginalWidth;
            
            // Suspending layout lets all the moves apply in one layout pass.
            this.SuspendLayout();

            foreach( KeyValuePair<Control,Rectangle> pair in ControlInitalRegion)
            {
                Device.AlignControl(pair.Key, pair.Value, dx, dy );
            }  
        
            this.ResumeLayout();
        }


        private void OnClose(object sender, EventArgs e)
        {
            bFormCreated = false;
        }
    }
}
