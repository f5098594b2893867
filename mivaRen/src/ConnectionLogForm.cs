/*
 * Shows the connection log files one at a time in a multiline text box, with back and forward
 * buttons to step through the list that jalsaLor3App.GetConnectionLogs returns. The constructor
 * builds the controls, menu and title bar, sets the index to -1 for an empty list or to 0
 * otherwise, and calls updateDisplay(0) to show the first log. updateDisplay moves the index,
 * clamps it, sets which buttons are enabled and loads the text. OnResize scales each control from
 * its recorded starting rectangle to the screen size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace mivaRen
{
	public class ConnectionLogForm : System.Windows.Forms.Form
	{
		const float nOriginalWidth = 240.0f;
		const float nOriginalHeight = 294.0f;
		taltaFen.sydeTixTitleBar mTitleBar;
		/// <summary>
		/// Holds the starting bounds set in MyInitializeComponent. OnResize always scales from
		/// these, so repeated resizes do not build on each other.
		/// </summary>
		Dictionary<Control, System.Drawing.Rectangle> ControlInitalRegion = new Dictionary<Control, Rectangle>();

		AppMenu mMenu;
		/// <summary>
		/// This flag is static, so every instance shares it. It is set at the end of the
		/// constructor and cleared on close, and OnResize uses it to decide whether to align the
		/// title-bar buttons.
		/// </summary>
		static bool bFormCreated = false;
		string[] mLogFiles;
		int mIndex;
		private System.Windows.Forms.Button backBtn;
		private System.Windows.Forms.Button forwardBtn;
		private System.Windows.Forms.TextBox logTextBox;

		public ConnectionLogForm()
		{
			MyInitializeComponent();
			this.mMenu = new AppMenu();
			this.Menu = this.mMenu.GetMainMenu();
			this.mMenu.DisableMenu(true);
			this.mTitleBar = new taltaFen.sydeTixTitleBar(this);
			this.mTitleBar.initializeTitle(jalsaLor3App.GetProductString(), VeltaLio.ResWrapper.GetString("00014.ConnectionLog"));
			this.mTitleBar.initializeHelpButton(VeltaLio.ResWrapper.GetImage(VeltaLio.ResWrapper.GetString("BG000.HelpBtnImage")), new System.EventHandler(this.helpBtn_Click));
			this.mTitleBar.initializeOkButton(VeltaLio.ResWrapper.GetImage(VeltaLio.ResWrapper.GetString("BG000.OkBtnImage")), new System.EventHandler(this.okBtn_Click));
			this.mLogFiles = jalsaLor3App.GetConnectionLogs();
			if(this.mLogFiles.Length == 0)
				this.mIndex = -1;
			else
				this.mIndex = 0;
			// With an empty list the index is -1, so updateDisplay returns at once and the text
			// box stays blank.
			this.updateDisplay(0);
			bFormCreated = true;
		}

		protected override void Dispose(	bool disposing)
		{
			base.Dispose(disposing);
		}

		private void MyInitializeComponent()
		{
			this.logTextBox = new System.Windows.Forms.TextBox();
			this.backBtn = new System.Windows.Forms.Button();
			this.forwardBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();

			this.logTextBox.Parent = this;
			this.backBtn.Parent = this;
			this.forwardBtn.Parent = this;

			ControlInitalRegion[logTextBox] = this.logTextBox.Bounds = new Rectangle(4, 55, 232, 172);
			ControlInitalRegion[backBtn] = this.backBtn.Bounds = new Rectangle(8, 244, 72, 20);
			ControlInitalRegion[forwardBtn] = this.forwardBtn.Bounds = new Rectangle(164, 244, 72, 20);

			logTextBox.TabIndex = 0;
			backBtn.TabIndex = 1;
			forwardBtn.TabIndex = 2;

			this.backBtn.Font = new Font("Tahoma", 9f, FontStyle.Bold);
			this.forwardBtn.Font = new Font("Tahoma", 9f, FontStyle.Bold);
			this.logTextBox.AcceptsReturn = true;
			this.logTextBox.Multiline = true;
			this.logTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.logTextBox.Text = "";
			this.backBtn.Text = "<<";
			this.forwardBtn.Text = ">>";
			this.backBtn.Click += new System.EventHandler(this.backBtn_Click);
			this.forwardBtn.Click += new System.EventHandler(this.forwardBtn_Click);

			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "ConnectionLogForm";
			this.AutoScaleDimensions = new System.Drawing.SizeF(96.0f, 96.0f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Resize += new EventHandler(OnResize);
			this.Closed += new System.EventHandler(this.OnClose);

			this.ResumeLayout(false);
		}

		void InitializeComponent()
		{
			this.logTextBox = new System.Windows.Forms.TextBox();
			this.backBtn = new System.Windows.Forms.Button();
			this.forwardBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// logTextBox
			// 
			this.logTextBox.AcceptsReturn = true;
			this.logTextBox.Location = new System.Drawing.Point(4, 64);
			this.logTextBox.Multiline = true;
			this.logTextBox.Name = "logTextBox";
			this.logTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.logTextBox.Size = new System.Drawing.Size(232, 172);
			this.logTextBox.TabIndex = 2;
			// 
			// backBtn
			// 
			this.backBtn.Location = new System.Drawing.Point(8, 244);
			this.backBtn.Name = "backBtn";
			this.backBtn.Size = new System.Drawing.Size(72, 20);
			this.backBtn.TabIndex = 1;
			this.backBtn.Text = "<<";
			this.backBtn.Click += new System.EventHandler(this.backBtn_Click);
			// 
			// forwardBtn
			// 
			this.forwardBtn.Location = new System.Drawing.Point(164, 244);
			this.forwardBtn.Name = "forwardBtn";
			this.forwardBtn.Size = new System.Drawing.Size(72, 20);
			this.forwardBtn.TabIndex = 0;
			this.forwardBtn.Text = ">>";
			this.forwardBtn.Click += new System.EventHandler(this.forwardBtn_Click);
			// 
			// ConnectionLogForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.forwardBtn);
			this.Controls.Add(this.backBtn);
			this.Controls.Add(this.logTextBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConnectionLogForm";
			this.Text = "ConnectionLogForm";
			this.ResumeLayout(false);
		}


		protected override void OnPaint(PaintEventArgs e)
		{
			this.mTitleBar.OnPaint(e);
			base.OnPaint(e);
		}

		private void helpBtn_Click(
			System.Object sender, 
			System.EventArgs e)
		{
			HelpWrapper.DoHelp("ConnectionLogForm");
		}

		private void cancelBtn_Click(
			System.Object sender, 
			System.EventArgs e)
		{
		}

		private void okBtn_Click(
			System.Object sender, 
			System.EventArgs e)
		{
		}

		private void updateDisplay(int iInc)
		{
			if(this.mIndex == -1)
				return;
			this.mIndex += iInc;
			// The index is clamped at both ends. For example, with 3 logs at index 2, a step of +1
			// gives 3, which is clamped back to 2; forward is then disabled and back stays
			// enabled.
			if(this.mIndex > this.mLogFiles.Length - 1)
				this.mIndex = this.mLogFiles.Length - 1;
			else if(this.mIndex < 0)
				this.mIndex = 0;
			this.forwardBtn.Enabled = this.mIndex < this.mLogFiles.Length - 1;
			this.backBtn.Enabled = this.mIndex > 0;
			this.logTextBox.Text = jalsaLor3App.GetConnectionLogText(this.mLogFiles[this.mIndex]);
		}

		private void backBtn_Click(
			System.Object sender, 
			System.EventArgs e)
		{
			this.updateDisplay(-1);
		}

		private void forwardBtn_Click(
			System.Object sender, 
			System.EventArgs e)
		{
			this.updateDisplay(1);
		}


		int lastHeigh = 0;
		int lastWidth = 0;
		private void OnResize(object sender, EventArgs e)
		{
			// Setting ClientSize in MyInitializeComponent raises Resize before mTitleBar is
			// assigned, and the flag is still false during that first construction.
			if (bFormCreated)
			{
				mTitleBar.AllignHelpButton();
				mTitleBar.AllignOkButton();
			}

			// The rescale is skipped when Height and Width are unchanged, since the title-bar
			// alignment above runs on every Resize.
			if (lastHeigh == this.Height && lastWidth == this.Width)
				return;
			lastHeigh = this.Height;
			lastWidth = this.Width;

			float nMenuBarHeight = Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height;
			// The reference height includes the menu bar. With a screen 320 high and a working
			// area 294 high, the bar is 26, so the scale is 294 / 320 = 0.91875. The width scale
			// for a working area 480 wide is 480 / 240 = 2.
			float nScaleZoom = (Screen.PrimaryScreen.WorkingArea.Height / (nOriginalHeight + nMenuBarHeight));
			float nScaleWidthZoom = Screen.PrimaryScreen.WorkingArea.Width / nOriginalWidth;
			float DPIScaleZOom = (nScaleZoom * (92.0f / VeltaLio.Device.Resolution));

			this.SuspendLayout();

			foreach( KeyValuePair<Control,Rectangle> control in ControlInitalRegion )
			{
				VeltaLio.Device.AlignControl( control.Key, control.Value, nScaleWidthZoom, nScaleZoom );
			}

			this.ResumeLayout();
		}

		private void OnClose(object sender, EventArgs e)
		{
			bFormCreated = false;
		}

	}
}
