/*
 * Shows the details of one connect DataRow in a read-only dialog. The constructor copies the row's
 * columns into labels and looks up the region and country names through sydeTixData. It shows the
 * dial-properties button only for dial-up rows. That button opens DialPropertiesForm, and on OK
 * writes the resulting DialString to user preferences and to the store picked by the source type.
 * MyInitializeComponent records each control's design rectangle, and OnResize rescales every
 * control from the primary screen's working area whenever the form's size changes. A static flag,
 * set when construction ends and cleared on close, decides whether the title-bar buttons are
 * realigned.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using VeltaLio;
using System.Data;
using taltaFen;
using soldeTec;

namespace mivaRen
{
    /// <summary>
    /// The store a connect row is saved back to: the current connection, a bookmark or history.
    /// </summary>
    public class ConnectType
    {
        public const int Current = 0;
        public const int Bookmark = 1;
        public const int History = 2;
    }

    /// <summary>
    /// Takes the row and its source type at construction and keeps both for the dial-properties
    /// save.
    /// </summary>
    public class ConnectDataDetailsForm : Form
    {

        /// <summary>
        /// These are the denominators for the scale factors in OnResize; for example, a
        /// 480-pixel-wide working area gives dWidth = 480 / 240 = 2.0.
        /// </summary>
        private const float nOriginalWidth = 240; //pixel
        private const float nOriginalHeight = 294; //FORM height

        private static bool bFormCreated = false;
        private sydeTixTitleBar mTitleBar;
        private AppMenu mMenu;

        Label locationValueLabel;
        Label connectionTypeValueLabel;
        Label siteNameValueLabel;
        Label siteAddressValueLabel;
        Label phoneValueLabel;
        Label popIDValueLabel;
        Label connectionTypeLabel;
        Label siteNameLabel;
        Label siteAddressLabel;
        Label popIDLabel;
        Button dialPropertyBtn;

        /// <summary>
        /// The constructor casts columns of this row straight to string, so a DBNull in any column
        /// it reads throws InvalidCastException. The same row object is passed to DialString for
        /// both loading and saving.
        /// </summary>
        DataRow mRow;
        /// <summary>
        /// Compared against the ConnectType constants in dialPropertyBtn_Click.
        /// </summary>
        int mSrcType;

        /// <summary>
        /// Where the row shown comes from (a ConnectType).
        /// </summary>
        public class Mode
        {
            /// <summary>
            /// Has the same value as ConnectType.Bookmark, which is 1, so it can be passed as
            /// iSrcType.
            /// </summary>
            public const int bookmarkDialup = ConnectType.Bookmark;
        }
        
        /// <summary>
        /// Each control's unscaled rectangle is written once in MyInitializeComponent; after that,
        /// OnResize only reads it.
        /// </summary>
        Dictionary<Control, Rectangle> ControlInitalRegion = new Dictionary<Control,Rectangle>();
        /// <summary>
        /// Both start at 0, so the first Resize with a real size always passes the unchanged-size
        /// check and rescales.
        /// </summary>
        int lastHeigh = 0;
        int lastWidth = 0;
        
        public ConnectDataDetailsForm(DataRow iRow, int iSrcType)
        {
            mRow = iRow;
            mSrcType = iSrcType;

            // Must run before any label text is assigned below, because it is what creates the
            // labels.
            MyInitializeComponent();
            mMenu = new AppMenu();
            Menu = mMenu.GetMainMenu();
            mMenu.DisableMenu(true);
mTitleBar = new sydeTixTitleBar(this);
            mTitleBar.initializeTitle(jalsaLor3App.GetProductString(), ResWrapper.GetString("00004.ConnectDataDetails"));
            mTitleBar.initializeHelpButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.HelpBtnImage")), new EventHandler(helpBtn_Click));
            mTitleBar.initializeOkButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.OkBtnImage")), new EventHandler(okBtn_Click));
            connectionTypeValueLabel.Text = (string)mRow["RowType"];
            siteNameValueLabel.Text = (string) mRow["SiteName"];
            // Empty site name, address and phone fall back to localized "unknown" strings; city
            // and unique ID are shown as stored.
            if (siteNameValueLabel.Text == "")
                siteNameValueLabel.Text = ResWrapper.GetString("G0001.UnknownSite");
            siteAddressValueLabel.Text = (string) mRow["SiteAddress"];
            if (siteAddressValueLabel.Text == "")
                siteAddressValueLabel.Text = ResWrapper.GetString("G0001.UnknownAddress");
            locationValueLabel.Text = (string) mRow["CityName"];
            phoneValueLabel.Text = (string) mRow["SitePhone"];
            if (phoneValueLabel.Text == "")
                phoneValueLabel.Text = ResWrapper.GetString("G0001.UnknownPhone");
            popIDValueLabel.Text = (string) mRow["PopID"];

            // The region list is fetched for the row's country only and then filtered by region
            // code, so the location reads city, region, country.
            DataTable dt = sydeTixData.GetRegionNameList(null, (string) mRow["CountryISOCode"]);
            // Single quotes are doubled so a code containing an apostrophe cannot break the
            // DataTable.Select filter.
            DataRow[] dr = dt.Select("RegionISOCode = '" + mRow["RegionISOCode"].ToString().Replace("'", "''") + "'");
            // An unmatched region is left out, so the location reads "city, country".
            if(dr.Length > 0)
            {
                DataRow regionrow = dr[0];
                locationValueLabel.Text +=  ", " + (string) regionrow["Name"];
            }
            
            // The country list is fetched unfiltered and matched locally by the row's country
            // code.
            dt = sydeTixData.GetCountryNameList(null, null);
            dr = dt.Select("CountryISOCode = '" + mRow["CountryISOCode"].ToString().Replace("'", "''") + "'");
            // Unlike the region lookup, this assumes the country code always matches; an unmatched
            // code throws IndexOutOfRangeException.
            DataRow countryrow = dr[0];            
            locationValueLabel.Text +=  ", " + (string)countryrow["CountryName"];
            // Only dial-up entries can edit dialing properties, and history entries show the
            // button disabled.
            if((string)mRow["RowType"] != "DIALUP")
            {
                dialPropertyBtn.Visible = false;
            }else
            {
                dialPropertyBtn.Visible = true;
                if((string)mRow["TableIntent"] == "History")
                {
                    dialPropertyBtn.Enabled = false;
                }
            }
            
            
            // Setting the flag last lets OnResize start aligning title-bar buttons only after the
            // title bar exists.
            bFormCreated = true;
        }

        /// <summary>
        /// Only forwards to the base class; the title bar and menu are not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout used at run time: each control's design rectangle is recorded in
        /// ControlInitalRegion so OnResize can rescale it.
        /// </summary>
        private void MyInitializeComponent()
        {
            this.locationValueLabel = new System.Windows.Forms.Label();
            this.connectionTypeValueLabel = new System.Windows.Forms.Label();
            this.siteNameValueLabel = new System.Windows.Forms.Label();
            this.siteAddressValueLabel = new System.Windows.Forms.Label();
            this.phoneValueLabel = new System.Windows.Forms.Label();
            this.popIDValueLabel = new System.Windows.Forms.Label();
            this.connectionTypeLabel = new System.Windows.Forms.Label();
            this.siteNameLabel = new System.Windows.Forms.Label();
            this.siteAddressLabel = new System.Windows.Forms.Label();
            this.popIDLabel = new System.Windows.Forms.Label();
            this.dialPropertyBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // locationValueLabel
            // 
            this.locationValueLabel.Parent = this;
            ControlInitalRegion[locationValueLabel] = locationValueLabel.Bounds = new System.Drawing.Rectangle(8, 160, 228, 50);
            // 
            // connectionTypeValueLabel
            // 
            this.connectionTypeValueLabel.Parent = this;
            ControlInitalRegion[connectionTypeValueLabel] = connectionTypeValueLabel.Bounds = new System.Drawing.Rectangle(84, 45, 152, 20);
            // 
            // siteNameValueLabel
            // 
            this.siteNameValueLabel.Parent = this;
            ControlInitalRegion[siteNameValueLabel] = siteNameValueLabel.Bounds = new System.Drawing.Rectangle(8, 85, 228, 35);
            // 
            // siteAddressValueLabel
            // 
            this.siteAddressValueLabel.Parent = this;
            ControlInitalRegion[siteAddressValueLabel] = siteAddressValueLabel.Bounds = new System.Drawing.Rectangle(8, 140, 228, 20);
            // 
            // phoneValueLabel
            // 
            this.phoneValueLabel.Parent = this;
            ControlInitalRegion[phoneValueLabel] = phoneValueLabel.Bounds = new System.Drawing.Rectangle(8, 210, 228, 20);
            // 
            // popIDValueLabel
            // 
            this.popIDValueLabel.Parent = this;
            ControlInitalRegion[popIDValueLabel] = popIDValueLabel.Bounds = new System.Drawing.Rectangle(112, 255, 124, 20);
            // 
            // connectionTypeLabel
            // 
            this.connectionTypeLabel.Parent = this;
            this.connectionTypeLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            ControlInitalRegion[connectionTypeLabel] = connectionTypeLabel.Bounds = new System.Drawing.Rectangle(8, 45, 68, 20);
            // 
            // siteNameLabel
            // 
            this.siteNameLabel.Parent = this;
            ControlInitalRegion[siteNameLabel] = siteNameLabel.Bounds = new System.Drawing.Rectangle(8, 65, 228, 20);
            // 
            // siteAddressLabel
            // 
            this.siteAddressLabel.Parent = this;
            ControlInitalRegion[siteAddressLabel] = siteAddressLabel.Bounds = new System.Drawing.Rectangle(8, 120, 228, 20);
            // 
            // popIDLabel
            // 
            this.popIDLabel.Parent = this;
            this.popIDLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            ControlInitalRegion[popIDLabel] = popIDLabel.Bounds = new System.Drawing.Rectangle(8, 255, 96, 20);
            // 
            // dialPropertyBtn
            // 
            this.dialPropertyBtn.Parent = this;
            ControlInitalRegion[dialPropertyBtn] = dialPropertyBtn.Bounds = new System.Drawing.Rectangle(8, 232, 228, 20);
            this.dialPropertyBtn.TabIndex = 0;
            // 
            // Text/Label
            // 
            connectionTypeLabel.Text = ResWrapper.GetString("00004.Type");
            siteNameLabel.Text = ResWrapper.GetString("00004.SiteName");
            siteAddressLabel.Text = ResWrapper.GetString("00004.SiteLocation");
            popIDLabel.Text = ResWrapper.GetString("00004.UniqueID");
            dialPropertyBtn.Text = ResWrapper.GetString("00004.EditDialProperties");
            // 
            // Event
            // 
            dialPropertyBtn.Click += new EventHandler(dialPropertyBtn_Click);

            ControlBox = false;
            MaximizeBox = false;
            MinimizeBox = false;
            this.Text = "ConnectDataDetailsForm";
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            Resize += new EventHandler(OnResize);
            Closed += new EventHandler(OnClose);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Designer layout, never called by the constructor; MyInitializeComponent sets the real
        /// positions.
        /// </summary>
        private void InitializeComponent()
        {
            this.locationValueLabel = new System.Windows.Forms.Label();
            this.connectionTypeValueLabel = new System.Windows.Forms.Label();
            this.siteNameValueLabel = new System.Windows.Forms.Label();
            this.siteAddressValueLabel = new System.Windows.Forms.Label();
            this.phoneValueLabel = new System.Windows.Forms.Label();
            this.popIDValueLabel = new System.Windows.Forms.Label();
            this.connectionTypeLabel = new System.Windows.Forms.Label();
            this.siteNameLabel = new System.Windows.Forms.Label();
            this.siteAddressLabel = new System.Windows.Forms.Label();
            this.popIDLabel = new System.Windows.Forms.Label();
            this.dialPropertyBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // locationValueLabel
            // 
            this.locationValueLabel.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.locationValueLabel.ForeColor = System.Drawing.SystemColors.Desktop;
            this.locationValueLabel.Location = new System.Drawing.Point(8, 160);
            this.locationValueLabel.Name = "locationValueLabel";
            this.locationValueLabel.Size = new System.Drawing.Size(228, 45);
            this.locationValueLabel.Text = "CiTy, ReGiOn, CoUnTrY";
            // 
            // connectionTypeValueLabel
            // 
            this.connectionTypeValueLabel.Location = new System.Drawing.Point(84, 45);
            this.connectionTypeValueLabel.Name = "connectionTypeValueLabel";
            this.connectionTypeValueLabel.Size = new System.Drawing.Size(151, 20);
            this.connectionTypeValueLabel.Text = "CoNnEcTiOn TyPe";
            // 
            // siteNameValueLabel
            // 
            this.siteNameValueLabel.Location = new System.Drawing.Point(7, 85);
            this.siteNameValueLabel.Name = "siteNameValueLabel";
            this.siteNameValueLabel.Size = new System.Drawing.Size(228, 35);
            this.siteNameValueLabel.Text = "SiTe NaMe";
            // 
            // siteAddressValueLabel
            // 
            this.siteAddressValueLabel.Location = new System.Drawing.Point(8, 140);
            this.siteAddressValueLabel.Name = "siteAddressValueLabel";
            this.siteAddressValueLabel.Size = new System.Drawing.Size(228, 20);
            this.siteAddressValueLabel.Text = "SiTe AdDrEsS";
            // 
            // phoneValueLabel
            // 
            this.phoneValueLabel.Location = new System.Drawing.Point(8, 207);
            this.phoneValueLabel.Name = "phoneValueLabel";
            this.phoneValueLabel.Size = new System.Drawing.Size(228, 20);
            this.phoneValueLabel.Text = "PhOnE";
            // 
            // popIDValueLabel
            // 
            this.popIDValueLabel.Location = new System.Drawing.Point(112, 255);
            this.popIDValueLabel.Name = "popIDValueLabel";
            this.popIDValueLabel.Size = new System.Drawing.Size(124, 20);
            this.popIDValueLabel.Text = "PoP Id";
            // 
            // connectionTypeLabel
            // 
            this.connectionTypeLabel.Location = new System.Drawing.Point(8, 45);
            this.connectionTypeLabel.Name = "connectionTypeLabel";
            this.connectionTypeLabel.Size = new System.Drawing.Size(68, 20);
            this.connectionTypeLabel.Text = "TyPe:";
            this.connectionTypeLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // siteNameLabel
            // 
            this.siteNameLabel.Location = new System.Drawing.Point(8, 65);
            this.siteNameLabel.Name = "siteNameLabel";
            this.siteNameLabel.Size = new System.Drawing.Size(228, 20);
            this.siteNameLabel.Text = "SiTe NaMe:";
            // 
            // siteAddressLabel
            // 
            this.siteAddressLabel.Location = new System.Drawing.Point(8, 120);
            this.siteAddressLabel.Name = "siteAddressLabel";
            this.siteAddressLabel.Size = new System.Drawing.Size(228, 20);
            this.siteAddressLabel.Text = "SiTe AdDrEsS";
            // 
            // popIDLabel
            // 
            this.popIDLabel.Location = new System.Drawing.Point(8, 255);
            this.popIDLabel.Name = "popIDLabel";
            this.popIDLabel.Size = new System.Drawing.Size(96, 20);
            this.popIDLabel.Text = "UnIqUe ID:";
            this.popIDLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // dialPropertyBtn
            // 
            this.dialPropertyBtn.Location = new System.Drawing.Point(8, 232);
            this.dialPropertyBtn.Name = "dialPropertyBtn";
            this.dialPropertyBtn.Size = new System.Drawing.Size(228, 20);
            this.dialPropertyBtn.TabIndex = 0;
            this.dialPropertyBtn.Text = "EdIt DiAl PrOpErTiEs";
            this.dialPropertyBtn.Click += new System.EventHandler(this.dialPropertyBtn_Click);
            // 
            // ConnectDataDetailsForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.ControlBox = false;
            this.Controls.Add(this.dialPropertyBtn);
            this.Controls.Add(this.popIDLabel);
            this.Controls.Add(this.siteAddressLabel);
            this.Controls.Add(this.siteNameLabel);
            this.Controls.Add(this.connectionTypeLabel);
            this.Controls.Add(this.popIDValueLabel);
            this.Controls.Add(this.phoneValueLabel);
            this.Controls.Add(this.siteAddressValueLabel);
            this.Controls.Add(this.siteNameValueLabel);
            this.Controls.Add(this.connectionTypeValueLabel);
            this.Controls.Add(this.locationValueLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectDataDetailsForm";
            this.Text = "ConnectDataDetailsForm";
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Lets the custom title bar draw on the form's surface during each paint.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {   
            // The title bar paints before the base form's Paint handlers run.
            mTitleBar.OnPaint(e);
            base.OnPaint(e);
        }
        /// <summary>
        /// The form's name is passed as the help topic key.
        /// </summary>
        private void helpBtn_Click(object sender, EventArgs e)
        {
            HelpWrapper.DoHelp("ConnectDataDetailsForm");
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            
        }  

        private void okBtn_Click(object sender, EventArgs e)
        {            
            
        }  

        /// <summary>
        /// Builds a DialString from mRow and hands it to the dialog by reference. After the dialog
        /// closes, dString refers to whatever object the dialog left in the variable.
        /// </summary>
        private void dialPropertyBtn_Click(object sender, EventArgs e)
        {
           DialString dString = DialString.GetFromConnectRow(mRow);
           DialPropertiesForm dForm = new DialPropertiesForm(ref dString);
           if(dForm.ShowDialog() == DialogResult.OK)
           {
               // Settings are saved only when the dialog returns OK; a source type matching no
               // case is saved to user preferences only.
               dString.UpdateDialingRules();
                // User preferences are written before the store-specific save, whatever the source
                // type is.
                dString.SaveToUserPref();
               switch(mSrcType)
               {
                   case ConnectType.Current:
                       dString.SaveToCurrentConnect(mRow);
                        break;
                   case ConnectType.Bookmark:
                       dString.SaveToBookmark(mRow);
                       break;
                   case ConnectType.History:
                       dString.SaveToHistory(mRow);
                       break;
               }
             
           }
           // The dialog is disposed whether or not it was accepted.
           dForm.Dispose();
        }  

         private void OnResize(object sender, EventArgs e)
         {
             // bFormCreated is static, so the flag is shared by every instance; it stays false
             // until the constructor finishes, which keeps title-bar alignment from running on the
             // Resize raised during MyInitializeComponent.
             if (bFormCreated)
             {
                 mTitleBar.AllignHelpButton();
                 mTitleBar.AllignOkButton();
             }

             // Resize can fire again with an unchanged size; the early return skips rescaling when
             // neither dimension moved.
             if (lastHeigh == this.Height && lastWidth == this.Width)
             return;
             else
             {
                 lastHeigh = this.Height;
                 lastWidth = this.Width;
             }         

            
             #region update the Control's Size & Location
             // This is the height taken up by bars outside the working area, such as a taskbar or
             // menu bar.
             float dBarHeight = Screen.PrimaryScreen.Bounds.Height -
                       Screen.PrimaryScreen.WorkingArea.Height;
             // Height scale counts the bars outside the working area as part of the design height:
             // 294 design pixels plus 26 pixels of bars on a 320-pixel working area gives 320 /
             // 320 = 1.0.
             float dHeight = Screen.PrimaryScreen.WorkingArea.Height / (nOriginalHeight + dBarHeight);
             // Unlike the height factor, the width factor adds no bar allowance.
             float dWidth = (Screen.PrimaryScreen.WorkingArea.Width) / nOriginalWidth;
             // dFontSize is computed here but never read in this method.
             float dFontSize = dHeight * (92 / Device.Resolution);          
             
            
             this.SuspendLayout();

             // Every control is placed from its recorded design rectangle, never from its current
             // bounds, so repeated resizes do not compound the scaling.
             foreach (KeyValuePair<Control, Rectangle> c in ControlInitalRegion)
             {
                 // Device.AlignControl receives the control, its design rectangle, and both scale
                 // factors.
                 Device.AlignControl(c.Key, c.Value, dWidth, dHeight);
             }
             this.ResumeLayout();
             #endregion
        }
        /// <summary>
        /// Runs when the form closes, not when it is disposed.
        /// </summary>
        void OnClose(object sender, EventArgs e)
        {
            // Clearing the shared flag on close means a later instance starts with no title-bar
            // alignment until its own constructor completes.
            bFormCreated = false;
        }
    }

}
