using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using soldeTec;
using taltaFen;
using VeltaLio;
using HelpAssembly;

namespace mivaRen
{
	public class AboutForm: Form
	{
		#region UI_Variables
		/// <summary>
		/// Created in the constructor after the labels exist. It is painted in OnPaint and has its
		/// buttons realigned in OnResize.
		/// </summary>
		private sydeTixTitleBar mTitleBar = null;

        /// <summary>
        /// The design size divides the screen working area in OnResize. Both constants are floats,
        /// so the scale factors keep their fractions.
        /// </summary>
        private const float nOriginalWidth = 240;
        private const float nOriginalHeight = 294;
		private System.Windows.Forms.Label brandNameLabel;
        private System.Windows.Forms.Label phonebookVersionLabel;
        private System.Windows.Forms.Label profileLabel;
        private System.Windows.Forms.Label copyrightLabel;
        private System.Windows.Forms.Label buildLabel;
        private System.Windows.Forms.Label phonebookVerNoLabel;
        private System.Windows.Forms.Label profileIDNoLabel;

        string imgDirectory;
        Bitmap bmpAbout;
        /// <summary>
        /// Source rectangle of the logo bitmap. The destination's top-left stays at 20,50, and its
        /// size is scaled only for the duration of one paint.
        /// </summary>
        Rectangle rAboutSrc = new Rectangle(0,0,40,40 );
        Rectangle rAboutDest = new Rectangle(20, 50, 40, 40);

		float ResizeHeight;
        float ResizeWidth;
		/// <summary>
		/// Filled once in MyInitializeComponent with each label's design bounds, and read on every
		/// rescale.
		/// </summary>
		private Dictionary<Control, Rectangle> ControlInitalRegion = new Dictionary<Control, Rectangle>();
        /// <summary>
        /// Both sizes start at 0, so the first Resize event always triggers a rescale.
        /// </summary>
        private int lastHeigh = 0;
        private int lastWidth = 0;
        /// <summary>
        /// True only when the profile has CustomerBrand "2" and PartnerBrand "0". It decides both
        /// whether the logo is loaded and whether it is drawn.
        /// </summary>
        private bool isPartnerBrand = false;
		#endregion 

		#region Form_Init
        private void InitializeComponent()
        {
            this.brandNameLabel = new System.Windows.Forms.Label();
            this.phonebookVersionLabel = new System.Windows.Forms.Label();
            this.profileLabel = new System.Windows.Forms.Label();
            this.copyrightLabel = new System.Windows.Forms.Label();
            this.buildLabel = new System.Windows.Forms.Label();
            this.phonebookVerNoLabel = new System.Windows.Forms.Label();
            this.profileIDNoLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // brandNameLabel
            // 
            this.brandNameLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.brandNameLabel.Location = new System.Drawing.Point(76, 60);
            this.brandNameLabel.Name = "brandNameLabel";
            this.brandNameLabel.Size = new System.Drawing.Size(160, 24);
            this.brandNameLabel.Text = "BrAnD NaMe";
            this.brandNameLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // phonebookVersionLabel
            // 
            this.phonebookVersionLabel.Location = new System.Drawing.Point(16, 135);
            this.phonebookVersionLabel.Name = "phonebookVersionLabel";
            this.phonebookVersionLabel.Size = new System.Drawing.Size(128, 20);
            this.phonebookVersionLabel.Text = "PhOnEbOoK VeRsIoN";
            this.phonebookVersionLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // profileLabel
            // 
            this.profileLabel.Location = new System.Drawing.Point(16, 160);
            this.profileLabel.Name = "profileLabel";
            this.profileLabel.Size = new System.Drawing.Size(128, 20);
            this.profileLabel.Text = "PrOfIlE Id";
            this.profileLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // copyrightLabel
            // 
            this.copyrightLabel.Location = new System.Drawing.Point(12, 220);
            this.copyrightLabel.Name = "copyrightLabel";
            this.copyrightLabel.Size = new System.Drawing.Size(216, 20);
            this.copyrightLabel.Text = "CoPyRiGhT";
            this.copyrightLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // buildLabel
            // 
            this.buildLabel.Location = new System.Drawing.Point(60, 248);
            this.buildLabel.Name = "buildLabel";
            this.buildLabel.Size = new System.Drawing.Size(120, 20);
            this.buildLabel.Text = "BuIlD";
            this.buildLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // phonebookVerNoLabel
            // 
            this.phonebookVerNoLabel.Location = new System.Drawing.Point(148, 135);
            this.phonebookVerNoLabel.Name = "phonebookVerNoLabel";
            this.phonebookVerNoLabel.Size = new System.Drawing.Size(84, 20);
            this.phonebookVerNoLabel.Text = "VeRsIoN";
            // 
            // profileIDNoLabel
            // 
            this.profileIDNoLabel.Location = new System.Drawing.Point(148, 160);
            this.profileIDNoLabel.Name = "profileIDNoLabel";
            this.profileIDNoLabel.Size = new System.Drawing.Size(84, 20);
            this.profileIDNoLabel.Text = "VeRsIoN";
            // 
            // AboutForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.ControlBox = false;
            this.Controls.Add(this.profileIDNoLabel);
            this.Controls.Add(this.phonebookVerNoLabel);
            this.Controls.Add(this.buildLabel);
            this.Controls.Add(this.copyrightLabel);
            this.Controls.Add(this.profileLabel);
            this.Controls.Add(this.phonebookVersionLabel);
            this.Controls.Add(this.brandNameLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.Text = "AboutForm";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
            this.Resize += new System.EventHandler(this.OnResize);
            this.ResumeLayout(false);
        }

		public AboutForm()
		{
            // Builds the labels, their initial regions and the event hooks; InitializeComponent is
            // not called.
            MyInitializeComponent();

			this.Menu = null;

			//Create title bar
			mTitleBar = new sydeTixTitleBar(this);
			string frmTitle = ResWrapper.GetString("00007.About");
			mTitleBar.initializeTitle(jalsaLor3App.GetProductString(), frmTitle);

			Bitmap pathHelpImage = ResWrapper.GetImage(ResWrapper.GetString("BG000.HelpBtnImage"));
			mTitleBar.initializeHelpButton(pathHelpImage,new EventHandler(this.helpBtn_Click));

			Bitmap pathOKImage = ResWrapper.GetImage(ResWrapper.GetString("BG000.OkBtnImage"));
			mTitleBar.initializeOkButton(pathOKImage,new EventHandler(this.okBtn_Click));

			// Set only after the title bar and its buttons exist, since OnResize aligns those
			// buttons whenever this flag is true.
			bFormCreated = true;
		}


		protected override void Dispose(bool disposing)
		{
			// Release the objects created.
			base.Dispose( disposing );
		}
		/// <summary>
		/// Places the version and profile rows 30 pixels lower than InitializeComponent does and
		/// sets a client height of 268. Only the bounds stored in ControlInitalRegion are used for
		/// later scaling.
		/// </summary>
		private void MyInitializeComponent()
        {
            this.brandNameLabel = new System.Windows.Forms.Label();
            this.phonebookVersionLabel = new System.Windows.Forms.Label();
            this.profileLabel = new System.Windows.Forms.Label();
            this.copyrightLabel = new System.Windows.Forms.Label();
            this.buildLabel = new System.Windows.Forms.Label();
            this.phonebookVerNoLabel = new System.Windows.Forms.Label();
            this.profileIDNoLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            brandNameLabel.Parent = this;
            phonebookVersionLabel.Parent = this;
            profileLabel.Parent = this;
            copyrightLabel.Parent = this;
            buildLabel.Parent = this;
            phonebookVerNoLabel.Parent = this;
            profileIDNoLabel.Parent = this;

            ControlInitalRegion[brandNameLabel] = brandNameLabel.Bounds = new Rectangle(76, 60, 160, 24);
            ControlInitalRegion[phonebookVersionLabel] = phonebookVersionLabel.Bounds = new Rectangle(16, 165, 128, 20);
            ControlInitalRegion[phonebookVerNoLabel] = phonebookVerNoLabel.Bounds = new Rectangle(148, 165, 84, 20);
            ControlInitalRegion[profileLabel] = profileLabel.Bounds = new Rectangle(16, 190, 128, 20);
            ControlInitalRegion[profileIDNoLabel] = profileIDNoLabel.Bounds = new Rectangle(148, 190, 84, 20);
            ControlInitalRegion[copyrightLabel] = copyrightLabel.Bounds = new Rectangle(12, 220, 216, 20);
            ControlInitalRegion[buildLabel] = buildLabel.Bounds = new Rectangle(60, 248, 120, 20);


            brandNameLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            brandNameLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;

            phonebookVersionLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            profileLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            copyrightLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            buildLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;

            if (AppHelpers.GetPrivateProfileString("", "CustomerBrand", "0") == "2" && AppHelpers.GetPrivateProfileString("", "PartnerBrand", "0") == "0")
                isPartnerBrand = true;
            else
                isPartnerBrand = false;

            imgDirectory = AppHelpers.GetImageDir();
            if (!isPartnerBrand)
                bmpAbout = new Bitmap(FileHelpers.AppendPath(imgDirectory, "logo_partner_brand.bmp"));

            brandNameLabel.Text = AppHelpers.GetPrivateProfileString("", "ProductName", "sydeTixConnect");
            phonebookVersionLabel.Text = ResWrapper.GetString("00007.Phonebook");
            profileLabel.Text = ResWrapper.GetString("00007.ProfileID");  
            copyrightLabel.Text = ResWrapper.GetString("B0007.Copyright");
            buildLabel.Text = AppHelpers.GetAppVersion();
            phonebookVerNoLabel.Text = sydeTixData.GetPhoneBookVersion();
            profileIDNoLabel.Text = sydeTixData.GetConfigValue("ProfileID");
            ControlBox = false;

            MaximizeBox = false;
            MinimizeBox = false;

            Text = "AboutForm";
            AutoScaleDimensions = new System.Drawing.SizeF(96, 96);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            ClientSize = new System.Drawing.Size(240, 268);
            
            Resize += new System.EventHandler(this.OnResize);
            Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
            Closed += new EventHandler(OnClose);
            this.ResumeLayout(false);
        }
		#endregion

		#region UI_Events
		protected override void OnPaint(PaintEventArgs e)
		{
			//Create Title bar - including menu,help
			mTitleBar.OnPaint(e);

			// Raises the Paint event, which draws the logo after the title bar.
			base.OnPaint (e);
		}

		private void helpBtn_Click(object sender, System.EventArgs e)
		{
            HelpWrapper.DoHelp("AboutForm");
		}

		private void cancelBtn_Click(object sender, System.EventArgs e)
		{
            
		}

		private void okBtn_Click(object sender, System.EventArgs e)
		{
            
		}

		private void OnResize(object sender, EventArgs e)
		{
			// bFormCreated is static and is cleared on close, so the title bar buttons are
			// realigned only while a form built by the constructor is open.
			if(bFormCreated)
			{
				mTitleBar.AllignHelpButton();
				mTitleBar.AllignOkButton();
			}

            //Resize the form's controls dynamically.
            //Sometimes the resize event is raised when no actual resizing is done
            //(e.g. when the title bar is changed), hence check for actual resizing
            //by comparing with the previous height and width
            if (lastHeigh == this.Height && lastWidth == this.Width)
            {
            }
            else
            {
                // Remembering the outer size lets a later event at the same size skip the rescale.
                lastHeigh = this.Height;
                lastWidth = this.Width;

                // Scale factors are the screen working area over the 240x294 design size, e.g. a
                // 480x588 area gives 2.0 on both axes. The form's own size only triggers the
                // recalculation.
                ResizeHeight = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / nOriginalHeight;
                ResizeWidth = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / nOriginalWidth;
                this.SuspendLayout();

                // Only controls recorded in ControlInitalRegion are repositioned; each starts
                // again from its design rectangle, so repeated resizes do not compound the
                // scaling.
                foreach (KeyValuePair<Control, Rectangle> cr in ControlInitalRegion)
                {
                    // Each label gets its design rectangle and both factors.
                    Device.AlignControl(cr.Key, cr.Value, ResizeWidth, ResizeHeight);
                }
                this.ResumeLayout();
            }
		}
		private void OnClose(object sender, EventArgs e)
		{
			bFormCreated = false;
		}
		#endregion

		private void OnPaint(object sender, PaintEventArgs e)
		{
			
			// The 40x40 source is drawn at 40 times Device.ScalingFactor, e.g. 80x80 at a factor
			// of 2. The size is put back to 40 afterwards so the next paint does not scale it
			// again.
			rAboutDest.Height = rAboutSrc.Height * Device.ScalingFactor;
            rAboutDest.Width = rAboutSrc.Width * Device.ScalingFactor;
           
            // Uses the same condition that guarded loading bmpAbout, so the bitmap exists whenever
            // it is drawn.
            if(!isPartnerBrand)
                e.Graphics.DrawImage(bmpAbout, rAboutDest, rAboutSrc, GraphicsUnit.Pixel);
            rAboutDest.Height=40;
            rAboutDest.Width=40;
		}

		/// <summary>
		/// Static, so it is shared by every AboutForm instance.
		/// </summary>
		private static bool bFormCreated = false;
	}
}
