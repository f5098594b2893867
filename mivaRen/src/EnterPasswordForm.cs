/*
 * Shows a password prompt with a masked text box, a label and a custom title bar whose Help,
 * Cancel and OK buttons are wired in the constructor. OK stores the typed password in the user
 * preferences and turns the save-password preference off. On each real size change, the controls
 * are placed again by scaling their recorded design rectangles by the primary screen's working
 * area relative to a 240 by 294 design. A static flag, raised only once the title bar exists and
 * cleared on close, gates button alignment during resizes.
 */
#define MD_SUPPORT
#define TRACE

using System;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using VeltaLio;
using soldeTec;
using taltaFen;
//-----------------------------------------------

namespace mivaRen {
	public class EnterPasswordForm : System.Windows.Forms.Form {
		/// <summary>
		/// Set true only at the end of the constructor, after mTitleBar is built, so OnResize does
		/// not touch the title bar before it exists; OnClose resets it.
		/// </summary>
		private static bool bFormCreated = false;
		
		/// <summary>
		/// Design-time reference size; OnResize divides the screen working area by these to get the
		/// scale ratios.
		/// </summary>
		private const float nOriginalWidth = 240F;
		private const float nOriginalHeight = 294F;
		/// <summary>
		/// Design rectangles recorded in MyInitializeComponent, keyed by control; OnResize always
		/// scales from these, not from current bounds, so repeated resizes do not compound.
		/// </summary>
		private Dictionary<Control, Rectangle> ControlInitalRegion = new Dictionary<Control, Rectangle>();
		// some help for the 2nd time we get resized
		private int lastHeigh = 0;
		private int lastWidth = 0;

		private taltaFen.sydeTixTitleBar	mTitleBar;
		private AppMenu						mMenu;


		private System.Windows.Forms.TextBox passwordTextBox;	
		private System.Windows.Forms.Label passwordLabel;


		public EnterPasswordForm() {
			MyInitializeComponent();
			mMenu = new AppMenu();
			Menu = mMenu.GetMainMenu();
			mMenu.DisableMenu(true);

			mTitleBar = new taltaFen.sydeTixTitleBar(this);
			mTitleBar.initializeTitle(jalsaLor3App.GetProductString(),
					ResWrapper.GetString("00022.Password"));
			mTitleBar.initializeHelpButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.HelpBtnImage")),
					new EventHandler(this.helpBtn_Click));
			mTitleBar.initializeCancelButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.CancelBtnImage")),
					new EventHandler(this.cancelBtn_Click));
			mTitleBar.initializeOkButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.OkBtnImage")), 
					new EventHandler(this.okBtn_Click));
			bFormCreated = true;
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
		}
		private void MyInitializeComponent() {
			// 
			// passwordTextBox
			// 
			passwordTextBox = new TextBox();
			passwordLabel	= new Label();

			this.SuspendLayout();

			passwordTextBox.Parent	=	this;
			passwordLabel.Parent	=	this;

			ControlInitalRegion[passwordTextBox] = passwordTextBox.Bounds = new Rectangle(36, 64, 188, 22);
			ControlInitalRegion[passwordLabel] = passwordLabel.Bounds = new Rectangle(8, 40, 132, 20);

			passwordTextBox.PasswordChar = '*';
			passwordTextBox.MaxLength = 15;
			// 
			// passwordLabel
			// 
			passwordLabel.Text = ResWrapper.GetString("00022.PasswordLabel");

			ControlBox = false;
			MaximizeBox = false;
			MinimizeBox = false;
			this.Text = "LoginInformationForm"; // the "control box" text on the top left side

			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);

			this.Resize += new EventHandler(OnResize);
			this.Closed += new EventHandler(OnClose);

			this.ResumeLayout(false);
		}




		private void InitializeComponent() {

			// 
			// passwordTextBox
			// 
			this.passwordTextBox		=		new System.Windows.Forms.TextBox();
			this.passwordTextBox.Location	=	new System.Drawing.Point(36, 64);
			this.passwordTextBox.Size	=		new System.Drawing.Size(188, 22);
			this.passwordTextBox.MaxLength =	15;
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Text =			"passwordTextBox";
			// 
			// passwordLabel
			// 
			this.passwordLabel			=		new System.Windows.Forms.Label();
			this.passwordLabel.Location	=		new System.Drawing.Point(8, 40);
			this.passwordLabel.Size		=		new System.Drawing.Size(132, 20);
			this.passwordLabel.Text =			"EnTeR PaSsWoRd";
			// 
			// EnterPasswordForm
			// 
			ControlBox = false;
			this.Controls.Add(passwordLabel);
			this.Controls.Add(passwordTextBox);
			MaximizeBox = false;
			MinimizeBox = false;
			this.Text = "EnTeR PaSsWoRd FoRm";

		}





		//-------------------------------------------------------------------

		protected override void OnPaint(PaintEventArgs e) {

			// The title bar paints first, then the base form paints.
			mTitleBar.OnPaint(e);
			
			base.OnPaint(e);
		}

		//-------------------------------------------------------------------
		//----------------------------------------
		//	These are in three places, can't make into a general function 
		//	because of circular reference.
		//	EnterPasswordForm, EnterNickNameForm, BusyForm
		private void helpBtn_Click(object sender, EventArgs e) {
			HelpWrapper.DoHelp("PasswordForm");
		}
		
		//----------------------------------------
		private void cancelBtn_Click(object sender, EventArgs e) {
		}

		//----------------------------------------
		private void okBtn_Click(object sender, EventArgs e) {

			soldeTec.sydeTixData.SetUserPrefValue("LoginInfo.SavePasswordCheck", "false");
			// Stores the raw text box value; MaxLength caps it at 15 characters.
			soldeTec.sydeTixData.SetUserPrefValue("UserPassword", passwordTextBox.Text);
		}

		//-------------------------------------------------------------------
		private void OnResize(Object sender, EventArgs e) {
			if (bFormCreated) {
				mTitleBar.AllignHelpButton();
				mTitleBar.AllignCancelButton();
				mTitleBar.AllignOkButton();
			}
			
			// The ratios depend only on the screen, so an unchanged form size would produce the
			// same layout; skip the work.
			if ((lastHeigh == this.Height) && (lastWidth == this.Width)) {
				return;
			} else {
				lastHeigh = this.Height;
				lastWidth = this.Width;
			}
			// See the comments in the LibraryMainForm Sub OnResize
			float heightRatio = Screen.PrimaryScreen.WorkingArea.Height / nOriginalHeight;
			// Example: a 480 by 640 working area gives widthRatio 480/240 = 2 and heightRatio
			// 640/294 ≈ 2.18; the int divided by the float constant yields a fractional ratio.
			float widthRatio = Screen.PrimaryScreen.WorkingArea.Width / nOriginalWidth;
			this.SuspendLayout();

			foreach (KeyValuePair<Control, Rectangle> ctrlAndRect in ControlInitalRegion)
			{
				Device.AlignControl(ctrlAndRect.Key, ctrlAndRect.Value, widthRatio, heightRatio);
			}

			this.ResumeLayout();

		}
		//-------------------------------------------------------------------

		private void OnClose(Object sender, EventArgs e) {
			bFormCreated = false;
		}
	}

}
