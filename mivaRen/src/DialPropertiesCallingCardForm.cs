/*
 * Lets the user edit the calling-card dial sequence and PIN held by mDialString: the constructor
 * fills the two text boxes from it, and the OK handler writes the box texts back. Each control's
 * starting bounds are recorded in ControlInitalRegion. When the form's size changes, every
 * recorded rectangle is passed to VeltaLio.Device.AlignControl along with the ratio of the primary
 * screen's working area to 240 by 294. The static bFormCreated gates title-bar button alignment:
 * it is set at the end of the constructor and cleared when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace mivaRen
{
	public class DialPropertiesCallingCardForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Static, so it is shared by every instance of this form; OnResize touches mTitleBar only
        /// while it is true, because the Resize handler is hooked in MyInitializeComponent before
        /// mTitleBar exists.
        /// </summary>
        private static bool bFormCreated = false;
        private const float nOriginalWidth = 240.0f;
        private const float nOriginalHeight = 294.0f;

        /// <summary>
        /// Starting rectangles that OnResize always scales from, rather than each control's current
        /// bounds.
        /// </summary>
        private System.Collections.Generic.Dictionary<System.Windows.Forms.Control, Rectangle> ControlInitalRegion =
                  new System.Collections.Generic.Dictionary<Control, Rectangle>();
        /// <summary>
        /// Last height and width that OnResize saw; an unchanged size skips the rescale.
        /// </summary>
        private int lastHeigh = 0;
        private int lastWidth = 0;

		private taltaFen.sydeTixTitleBar mTitleBar; 
        private AppMenu mMenu;
        private System.Windows.Forms.TextBox pinCallingCardTextBox;
        private System.Windows.Forms.Label pinCallingCardLabel;
        private System.Windows.Forms.Label dialSequenceCallingCardLabel;
        private System.Windows.Forms.TextBox dummydialSequenceCallingCardTextBox;
        /// <summary>
        /// Built around the hidden dummy box, which is the one whose bounds are recorded for
        /// rescaling.
        /// </summary>
        private VeltaLio.LimitingTextBox dialSequenceCallingCardTextBox;
        private DialString mDialString;

		public DialPropertiesCallingCardForm(ref DialString iDialString)
		{
			mDialString = iDialString;
			MyInitializeComponent();
            
			mMenu = new AppMenu();
            this.Menu = mMenu.GetMainMenu();
			mMenu.DisableMenu(true); 

			mTitleBar=new taltaFen.sydeTixTitleBar(this);
			mTitleBar.initializeTitle(jalsaLor3App.GetProductString(),VeltaLio.ResWrapper.GetString("00019.DialPropertiesCallingCard"));
			mTitleBar.initializeHelpButton(VeltaLio.ResWrapper.GetImage(VeltaLio.ResWrapper.GetString("BG000.HelpBtnImage")),new EventHandler(helpBtn_Click));
			mTitleBar.initializeCancelButton(VeltaLio.ResWrapper.GetImage(VeltaLio.ResWrapper.GetString("BG000.CancelBtnImage")), new EventHandler(cancelBtn_Click));
			mTitleBar.initializeOkButton(VeltaLio.ResWrapper.GetImage(VeltaLio.ResWrapper.GetString("BG000.OkBtnImage")), new EventHandler(okBtn_Click));
			
			// Set before setupCallingCard so that any resize after this point also aligns the
			// title-bar buttons.
			bFormCreated = true;
			setupCallingCard();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

        /// <summary>
        /// Only the dummy dial-sequence box and the other three controls enter ControlInitalRegion;
        /// the dial sequence accepts up to 255 characters, upper-cased, from the resource character
        /// list plus the digits 0 to 9, and the PIN accepts up to 32 characters shown as '*'.
        /// </summary>
        private void MyInitializeComponent()
        {
            this.pinCallingCardTextBox = new System.Windows.Forms.TextBox();
            this.dummydialSequenceCallingCardTextBox = new System.Windows.Forms.TextBox();
            this.pinCallingCardLabel = new System.Windows.Forms.Label();
            this.dialSequenceCallingCardLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            this.pinCallingCardTextBox.Parent = this;
            this.dummydialSequenceCallingCardTextBox.Parent = this;
            this.pinCallingCardLabel.Parent = this;
            this.dialSequenceCallingCardLabel.Parent = this;

            ControlInitalRegion[this.pinCallingCardTextBox] = 
                this.pinCallingCardTextBox.Bounds = new Rectangle(108, 88, 116, 22);
            ControlInitalRegion[this.dummydialSequenceCallingCardTextBox] = 
                this.dummydialSequenceCallingCardTextBox.Bounds = new Rectangle(8, 60, 216, 22);
            ControlInitalRegion[this.pinCallingCardLabel] = 
                this.pinCallingCardLabel.Bounds = new Rectangle(8, 88, 96, 20);
            ControlInitalRegion[this.dialSequenceCallingCardLabel] =
                this.dialSequenceCallingCardLabel.Bounds = new Rectangle(8, 40, 120, 20);
           
            this.dialSequenceCallingCardTextBox = new VeltaLio.LimitingTextBox(dummydialSequenceCallingCardTextBox);
            this.dialSequenceCallingCardTextBox.ForceUpper = true;
            this.dialSequenceCallingCardTextBox.CaseInsensitive = true;
            this.dialSequenceCallingCardTextBox.Parent = this;
           
            this.dialSequenceCallingCardTextBox.MaxLength = 255;
            
            this.pinCallingCardLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;


            this.pinCallingCardTextBox.MaxLength = 32;
            this.pinCallingCardTextBox.PasswordChar = '*';
            this.pinCallingCardTextBox.Text = "";
            this.dummydialSequenceCallingCardTextBox.Text = "";
            this.pinCallingCardLabel.Text = VeltaLio.ResWrapper.GetString("00006.Pin");
            this.dialSequenceCallingCardLabel.Text = VeltaLio.ResWrapper.GetString("00006.DialSequence");
           
           
            this.dialSequenceCallingCardTextBox.AllowedChars = VeltaLio.ResWrapper.GetString("00006.DialSequenceAllowedChars") + "0123456789";
           
            this.dummydialSequenceCallingCardTextBox.Visible = false;
            this.ControlBox = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "DialingPropertiesCallingCardForm";
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Resize += new System.EventHandler(this.OnResize);
            this.Closed += new System.EventHandler(this.OnClose);
            this.ResumeLayout(false);
        }

        private void InitializeComponent()
		{
            this.pinCallingCardTextBox = new System.Windows.Forms.TextBox();
            this.dummydialSequenceCallingCardTextBox = new System.Windows.Forms.TextBox();
            this.pinCallingCardLabel = new System.Windows.Forms.Label();
            this.dialSequenceCallingCardLabel = new System.Windows.Forms.Label();
            // 
            // pinCallingCardTextBox
            // 
            this.pinCallingCardTextBox.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.pinCallingCardTextBox.Location = new System.Drawing.Point(108, 88);
            this.pinCallingCardTextBox.MaxLength = 32;
            this.pinCallingCardTextBox.PasswordChar = '*';
            this.pinCallingCardTextBox.Size = new System.Drawing.Size(116, 22);
            this.pinCallingCardTextBox.Text = "";
            // 
            // dummydialSequenceCallingCardTextBox
            // 
            this.dummydialSequenceCallingCardTextBox.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.dummydialSequenceCallingCardTextBox.Location = new System.Drawing.Point(8, 60);
            this.dummydialSequenceCallingCardTextBox.Size = new System.Drawing.Size(216, 22);
            this.dummydialSequenceCallingCardTextBox.Text = "";
            this.dummydialSequenceCallingCardTextBox.Visible = false;
            // 
            // pinCallingCardLabel
            // 
            this.pinCallingCardLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.pinCallingCardLabel.Location = new System.Drawing.Point(8, 88);
            this.pinCallingCardLabel.Size = new System.Drawing.Size(96, 20);
            this.pinCallingCardLabel.Text = "PiN";
            this.pinCallingCardLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // dialSequenceCallingCardLabel
            // 
            this.dialSequenceCallingCardLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.dialSequenceCallingCardLabel.Location = new System.Drawing.Point(8, 40);
            this.dialSequenceCallingCardLabel.Size = new System.Drawing.Size(120, 20);
            this.dialSequenceCallingCardLabel.Text = "DiAl SeQuEnCe";
            // 
            // DialPropertiesCallingCardForm
            // 
            this.ControlBox = false;
            this.Controls.Add(this.pinCallingCardTextBox);
            this.Controls.Add(this.dummydialSequenceCallingCardTextBox);
            this.Controls.Add(this.pinCallingCardLabel);
            this.Controls.Add(this.dialSequenceCallingCardLabel);
           
           this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "DialingPropertiesCallingCardForm";
			  
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The title bar is drawn before the base form paints.
			mTitleBar.OnPaint(e);
			base.OnPaint(e);
		}
		

		private void helpBtn_Click(object sender, EventArgs e) 
		{
            HelpWrapper.DoHelp("DialPropertiesForm");
		}

		
		private void cancelBtn_Click(object sender, EventArgs e) 
		{
		}

		private void okBtn_Click(object sender, EventArgs e) 
		{
			// The texts are copied as typed, with no checks, and only when OK is clicked.
			mDialString.CallingCardSequence = this.dialSequenceCallingCardTextBox.Text;
			mDialString.CallingCardPIN = this.pinCallingCardTextBox.Text;		
		}

		private void setupCallingCard( )
		{
			
			dialSequenceCallingCardTextBox.Text = mDialString.CallingCardSequence;
			pinCallingCardTextBox.Text = mDialString.CallingCardPIN;
		}


        private void OnResize(object sender, EventArgs e)
        {
            if (bFormCreated)
            {
                mTitleBar.AllignHelpButton();
                mTitleBar.AllignCancelButton();
                mTitleBar.AllignOkButton();
            }
            if (lastHeigh == this.Height &&
                    lastWidth == this.Width)
            {}
            else
            {
                lastHeigh = this.Height;
                lastWidth = this.Width;
                // The ratios come from the screen's working area, not from the form; for example,
                // a 480 by 588 working area gives ratio_x = 480 / 240 = 2.0 and ratio_y = 588 /
                // 294 = 2.0.
                float ratio_y = (float)System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / nOriginalHeight;
                float ratio_x = (float)System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / nOriginalWidth;
                this.SuspendLayout();
                foreach (KeyValuePair<System.Windows.Forms.Control, Rectangle> keyvar in ControlInitalRegion)
                {
                    VeltaLio.Device.AlignControl(keyvar.Key, keyvar.Value, ratio_x, ratio_y);
                }
                this.ResumeLayout();
            }
        }

        private void OnClose(object sender, EventArgs e)
        {
            bFormCreated = false;
        }

	
	}
}
