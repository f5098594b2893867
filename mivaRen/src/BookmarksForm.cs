/*
 * Shows the stored connection bookmarks and lets the user delete one, open its details or connect
 * with it. Its three buttons are enabled only while a row is selected. On load the list is filled
 * from sydeTixData through a copied table. Connecting copies the chosen bookmark into the current
 * connection row, asks for a missing login or password, checks for a modem on dial-up, records SQM
 * data and sets the dialog result to OK. Help goes through the static HelpWrapper instance that
 * SMakeInstance sets, and resizing rescales each control from its recorded starting rectangle
 * against the primary screen.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using taltaFen;
using SQMAssembly;
using VeltaLio;
using Microsoft.Win32;
using soldeTec;
using HelpAssembly;
using HardwareAssembly;

namespace mivaRen
{
	/// <summary>
	/// Keeps one shared HelpAssembly.Help in the static SHelp field, so any form can ask for help
	/// without holding a reference.
	/// </summary>
	public class HelpWrapper : BaseAssemblyWrapper
	{
		protected HelpAssembly.Help mHelp;
		/// <summary>
		/// If the Help constructor throws, the exception is swallowed and SHelp is set to null, so
		/// a failed load also clears any earlier instance; callers must check the returned value.
		/// </summary>
		public static HelpWrapper SMakeInstance( string iHelpDir )
		{
			HelpWrapper lTmp;
			try
			{
				lTmp = new HelpWrapper( iHelpDir );
			}
			catch
			{
				lTmp = null;
			}
			SHelp = lTmp;
			return lTmp;
		}
		public HelpWrapper( string iHelpDir )
		{
			mHelp = new HelpAssembly.Help( iHelpDir );
		}
		/// <summary>
		/// Works on the static SHelp, not on this instance, so calling it on any HelpWrapper clears
		/// the shared one and DoHelp then returns false.
		/// </summary>
		public void Unload()
		{
			if ( SHelp == null )
				return;
			SHelp.mHelp = null;
			SHelp = null;
		}
		/// <summary>
		/// Returns false when no instance was made or after Unload; otherwise it passes the topic
		/// string to the Help object and returns its answer.
		/// </summary>
		public static bool DoHelp(string iString)
		{
			if (SHelp == null)
				return false;
			return SHelp.mHelp.DoHelp(iString);
		}
		public static HelpWrapper SHelp = null;
	}

  public class BookmarksForm : System.Windows.Forms.Form
  {

    //
    // Private members
    //
    const float nOriginalWidth = 240.0f;
    /// <summary>
    /// The 240 by 294 base size that OnResize divides the screen working area by; for height, the
    /// taskbar height is added to the base first.
    /// </summary>
    const float nOriginalHeight = 294.0f;
    /// <summary>
    /// Bounds given to each control in MyInitializeComponent; OnResize always scales from these, so
    /// every resize starts from the same base rather than from the current bounds.
    /// </summary>
    Dictionary<Control, Rectangle> ControlInitalRegion = new Dictionary<Control, Rectangle>();
    /// <summary>
    /// Last seen form size, used by OnResize to skip rescaling when the size has not changed.
    /// </summary>
    int lastHeigh = 0;
    int lastWidth = 0;
    private taltaFen.sydeTixTitleBar mTitleBar;
    private AppMenu mMenu;
    /// <summary>
    /// Static, so it is shared by all instances; it keeps OnResize from touching the title bar
    /// before mTitleBar is built, and is cleared on Closed.
    /// </summary>
    private static bool bFormCreated = false;

    //
    // public Methods
    //
    public BookmarksForm()
    {
      // Controls must exist before the title bar, menu state and focus calls below; the designer
      // InitializeComponent is not called from the constructor.
      MyInitializeComponent();
      mMenu = new AppMenu();
      Menu = mMenu.GetMainMenu();
      mMenu.SetMenuStateSearchForm();

      mTitleBar = new taltaFen.sydeTixTitleBar(this);
      mTitleBar.initializeTitle(jalsaLor3App.GetProductString(), ResWrapper.GetString("00020.Bookmarks"));
      mTitleBar.initializeHelpButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.HelpBtnImage")), new System.EventHandler(helpBtn_Click));
      mTitleBar.initializeCancelButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.CancelBtnImage")), new System.EventHandler(cancelBtn_Click));
      bookmarkListBox.Focus();
      // Set last, so OnResize aligns the title bar buttons only once mTitleBar has been
      // constructed.
      bFormCreated = true;

    }
    //
    // public override methods
    //
    protected override void Dispose( bool disposing )
    {
      base.Dispose( disposing );
    }

    /// <summary>
    /// Designer layout; the constructor uses MyInitializeComponent instead, whose list box starts
    /// at y 51 rather than 23 and whose tab order differs.
    /// </summary>
    private void InitializeComponent()
    {
      this.bookmarkListBox = new System.Windows.Forms.ListBox();
      this.bookmarkDeleteBtn = new System.Windows.Forms.Button();
      this.bookmarkDetailsBtn = new System.Windows.Forms.Button();
      this.bookmarkConnectBtn = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // bookmarkListBox
      // 
      this.bookmarkListBox.Location = new System.Drawing.Point(8, 23);
      this.bookmarkListBox.Name = "bookmarkListBox";
      this.bookmarkListBox.Size = new System.Drawing.Size(224, 212);
      this.bookmarkListBox.TabIndex = 3;
      // 
      // bookmarkDeleteBtn
      // 
      this.bookmarkDeleteBtn.Location = new System.Drawing.Point(8, 244);
      this.bookmarkDeleteBtn.Name = "bookmarkDeleteBtn";
      this.bookmarkDeleteBtn.Size = new System.Drawing.Size(72, 20);
      this.bookmarkDeleteBtn.TabIndex = 2;
      this.bookmarkDeleteBtn.Text = "DeLeTe";
      // 
      // bookmarkDetailsBtn
      // 
      this.bookmarkDetailsBtn.Location = new System.Drawing.Point(84, 244);
      this.bookmarkDetailsBtn.Name = "bookmarkDetailsBtn";
      this.bookmarkDetailsBtn.Size = new System.Drawing.Size(72, 20);
      this.bookmarkDetailsBtn.TabIndex = 1;
      this.bookmarkDetailsBtn.Text = "DeTaIlS";
      // 
      // bookmarkConnectBtn
      // 
      this.bookmarkConnectBtn.Location = new System.Drawing.Point(160, 244);
      this.bookmarkConnectBtn.Name = "bookmarkConnectBtn";
      this.bookmarkConnectBtn.Size = new System.Drawing.Size(72, 20);
      this.bookmarkConnectBtn.TabIndex = 0;
      this.bookmarkConnectBtn.Text = "CoNnEcT";
      // 
      // BookmarksForm
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.ClientSize = new System.Drawing.Size(240, 294);
      this.ControlBox = false;
      this.Controls.Add(this.bookmarkConnectBtn);
      this.Controls.Add(this.bookmarkDetailsBtn);
      this.Controls.Add(this.bookmarkDeleteBtn);
      this.Controls.Add(this.bookmarkListBox);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "BookmarksForm";
      this.Text = "BoOkMaRkS";
      this.Load += new System.EventHandler(this.BookmarksForm_Load);
      this.ResumeLayout(false);

    }

    /// <summary>
    /// Creates and parents the controls, records their starting bounds for OnResize, wires the
    /// events and loads localized button text; all buttons start disabled until a row is selected.
    /// </summary>
    private void MyInitializeComponent()
    {
      this.bookmarkListBox = new System.Windows.Forms.ListBox();
      this.bookmarkConnectBtn = new System.Windows.Forms.Button();
      this.bookmarkDetailsBtn = new System.Windows.Forms.Button();
      this.bookmarkDeleteBtn = new System.Windows.Forms.Button();

      this.SuspendLayout();

      this.bookmarkListBox.Parent = this;
      this.bookmarkConnectBtn.Parent = this;
      this.bookmarkDetailsBtn.Parent = this;
      this.bookmarkDeleteBtn.Parent = this;

      this.bookmarkDetailsBtn.Enabled = false;
      this.bookmarkDeleteBtn.Enabled = false;
      this.bookmarkConnectBtn.Enabled = false;

      ControlInitalRegion[this.bookmarkListBox] = this.bookmarkListBox.Bounds = new System.Drawing.Rectangle(8, 51, 224, 184);
      ControlInitalRegion[this.bookmarkDetailsBtn] = this.bookmarkDetailsBtn.Bounds = new System.Drawing.Rectangle(84, 244, 72, 20);
      ControlInitalRegion[this.bookmarkDeleteBtn] = this.bookmarkDeleteBtn.Bounds = new System.Drawing.Rectangle(8, 244, 72, 20);
      ControlInitalRegion[this.bookmarkConnectBtn] = this.bookmarkConnectBtn.Bounds = new System.Drawing.Rectangle(160, 244, 72, 20);

      this.bookmarkListBox.TabIndex = 0;
      this.bookmarkDeleteBtn.TabIndex = 1;
      this.bookmarkDetailsBtn.TabIndex = 2;
      this.bookmarkConnectBtn.TabIndex = 3;

      this.bookmarkDetailsBtn.Click += new System.EventHandler(bookmarkDetailsBtn_Click);
      this.bookmarkDeleteBtn.Click += new System.EventHandler(bookmarkDeleteBtn_Click);
      this.bookmarkConnectBtn.Click += new System.EventHandler(bookmarkConnectBtn_Click);
      this.bookmarkListBox.SelectedIndexChanged += new System.EventHandler(bookmarkListBox_SelectedIndexChanged);

      this.Load += new System.EventHandler(this.BookmarksForm_Load);


      // Language specific strings
      this.bookmarkDetailsBtn.Text = ResWrapper.GetString("00001.BookmarkDetailsBtn");
      this.bookmarkDeleteBtn.Text = ResWrapper.GetString("00001.BookmarkDeleteBtn");
      this.bookmarkConnectBtn.Text = ResWrapper.GetString("00001.BookmarkConnectBtn");

      // Custom settings for form
      this.ControlBox = false;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      AutoScaleDimensions = new SizeF(96F, 96F);
      AutoScaleMode = AutoScaleMode.Dpi;

      this.ClientSize = new System.Drawing.Size(240, 268);

      Resize += new EventHandler(this.OnResize);      
      Closed += new EventHandler(this.OnClose);
      this.ResumeLayout(false);

    }

    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
    {

      // The title bar draws itself through the form's paint event, so mTitleBar must already be
      // set, which the constructor does before the form is shown.
      mTitleBar.OnPaint(e);
      base.OnPaint(e);
    }

    private void helpBtn_Click(object sender, System.EventArgs e)
    {
      // "bookmarkForm" is the help topic key; if help was never loaded, DoHelp returns false and
      // nothing happens.
      HelpWrapper.DoHelp("bookmarkForm");
    }
    private void cancelBtn_Click(object sender, System.EventArgs e)
    {
    }
    private void okBtn_Click(object sender, System.EventArgs e)
    {
    }
    //
    // Controls
    //
    private System.Windows.Forms.ListBox bookmarkListBox;

    private System.Windows.Forms.Button bookmarkDetailsBtn;
    private System.Windows.Forms.Button bookmarkDeleteBtn;
    private System.Windows.Forms.Button bookmarkConnectBtn;

    private DataTable m_dtTable;
    private DataTable m_dtTempTable;
    private void BookmarksForm_Load(object sender, System.EventArgs e)
    {
      bookmarkInitialize();
    }

    //
    // private methods
    //
    private void bookmarkInitialize()
    {
      // Buttons are turned off before repopulating; populate leaves the selection at -1, so the
      // check that follows keeps them off.
      bookmarkConnectBtn.Enabled = false;
      bookmarkDetailsBtn.Enabled = false;
      bookmarkDeleteBtn.Enabled = false;
      bookmarkListBoxPopulate();
      bookmarkListBox_SelectedIndexChanged(null, null);
    }
    private void bookmarkDeleteBtn_Click(object sender, System.EventArgs e)
    {
      if (MessageBox.Show(ResWrapper.GetString("C0001.CoinfirmBookmarkDelete") + " '" + bookmarkListBox.Text + "'?",
        ResWrapper.GetString("00001.BookmarkDeleteBtn"),
        MessageBoxButtons.YesNo,
        MessageBoxIcon.Exclamation,
        MessageBoxDefaultButton.Button1) == DialogResult.Yes)
      {
        // The index to select after deletion is one above the deleted row; for example, deleting
        // row 3 selects row 2, while deleting row 0 gives -1, leaving nothing selected and the
        // buttons disabled.
        int nSelectedIndex = (bookmarkListBox.SelectedIndex) - 1;
        // Deletion is by list position, which matches the order GetAllBookmark returns and
        // GetBookmark reads.
        sydeTixData.DeleteBookmark(bookmarkListBox.SelectedIndex);
        bookmarkListBoxPopulate();
        bookmarkListBox.SelectedIndex = nSelectedIndex;
        bookmarkListBox_SelectedIndexChanged(null, null);
      }
    }

    private void bookmarkDetailsBtn_Click(object sender, System.EventArgs e)
    {
      // The row type picks the dialog: DIALUP and WIRED open the connection details form, and any
      // other type opens the wireless setup form, which also gets the list index.
      DataRow drBookmark = sydeTixData.GetBookmark(bookmarkListBox.SelectedIndex);
      if ((string)drBookmark["RowType"] == "DIALUP" || (string)drBookmark["RowType"] == "WIRED")
      {
        ConnectDataDetailsForm aForm = new ConnectDataDetailsForm(drBookmark, ConnectDataDetailsForm.Mode.bookmarkDialup);
        if (aForm.ShowDialog() == DialogResult.OK)
        {
        }
        aForm.Dispose();
      }
      else
      {
        WirelessSetupForm aForm = new WirelessSetupForm(drBookmark, bookmarkListBox.SelectedIndex, false);
        if (aForm.ShowDialog() == DialogResult.OK)
        {
        }
        aForm.Dispose();
      }
    }

    private void bookmarkConnectBtn_Click(object sender, System.EventArgs e)
    {
      DataRow drBookmark = sydeTixData.GetBookmark(bookmarkListBox.SelectedIndex);
      // The bookmark is marked as the source before it is copied into the current connection row.
      drBookmark["ConnectSource"] = "Bookmark";
      drBookmark["ConnectionSource"] = "Bookmark";
      sydeTixData.MakeCurrentConnectRowFromBookmark(drBookmark);

      // Wireless bookmarks ask for login details only when IsSydeTix is "Y"; every other row type
      // always asks when no user name is stored.
      if ((string)drBookmark["RowType"] == "WIRELESS")
      {
        if ("Y".Equals(drBookmark["IsSydeTix"]))
        {
          if (sydeTixData.GetUserPrefValue("UserName", "") == null ||
               sydeTixData.GetUserPrefValue( "UserName", "") == "")
          {
            LoginInformationForm aForm = new LoginInformationForm();
            // The login dialog is shown again for as long as it returns Retry; Cancel stops the
            // connect, although the current connection row has already been replaced above.
            while (aForm.ShowDialog() == DialogResult.Retry)
            {
            }
            if (aForm.DialogResult == DialogResult.Cancel)
            {
              aForm.Dispose();
              return;
            }
            aForm.Dispose();
          }
        }
      }
      else
      {
        if (sydeTixData.GetUserPrefValue("UserName", "") == null ||
        sydeTixData.GetUserPrefValue("UserName", "") == "")
        {
          LoginInformationForm aForm = new LoginInformationForm();
          while (aForm.ShowDialog() == DialogResult.Retry)
          {
          }
          if (aForm.DialogResult == DialogResult.Cancel)
          {
            aForm.Dispose();
            return;
          }
          aForm.Dispose();
        }
      }

      // The password is required on the same conditions as the login details: for every
      // non-wireless bookmark, and for wireless ones only when IsSydeTix is "Y".
      if ((string)drBookmark["RowType"] != "WIRELESS")
      {
        // A null or empty stored password opens the password dialog, and any result other than OK
        // stops the connect.
        string strTmp = sydeTixData.GetUserPrefValue("UserPassword", "");
        if (strTmp == null || "" == strTmp)
        {
          EnterPasswordForm aForm = new EnterPasswordForm();
          if (DialogResult.OK != aForm.ShowDialog())
            return;
        }
      }
      else if ((string)drBookmark["RowType"] == "WIRELESS" && "Y".Equals(drBookmark["IsSydeTix"]))
      {
        string strTmp = sydeTixData.GetUserPrefValue("UserPassword", "");
        if (strTmp == null || "" == strTmp)
        {
          EnterPasswordForm aForm = new EnterPasswordForm();
          if (DialogResult.OK != aForm.ShowDialog())
            return;
        }
      }

      // Dial-up cannot go on without a modem, so a bookmark is refused before the buttons are
      // disabled and SQM data is started.
      if ((string)drBookmark["RowType"] == "DIALUP"
        && sydeTixData.GetUserPrefValue("DialConnectionSettings.Modem.ModemName", "") == "")
      {
        taltaFen.AppHelpers.ErrorAppMessageBox(ResWrapper.GetString("E0003.NoModemSelected"));
        return;
      }

      // Buttons are disabled once all checks pass, so the same bookmark cannot be connected twice
      // while SQM data is set.
      bookmarkConnectBtn.Enabled = false;
      bookmarkDetailsBtn.Enabled = false;
      bookmarkDeleteBtn.Enabled = false;
      // SQM data is started before the static and fixed data are set; for dial-up the phone is
      // sent as AreaCode plus "/" plus Phone, for example "425" and "5550100" give "425/5550100".
      SQM.StartSQMData();
      SQM.SetSQMStaticData(taltaFen.AppHelpers.GetAppVersion());
      if ((string)drBookmark["RowType"] == "DIALUP")
      {
        SQM.SetSQMFixedDialupData((string)drBookmark["PopID"], (string)drBookmark["ScriptFile"],
                                       (string)drBookmark["AreaCode"] + "/" + (string)drBookmark["Phone"], (string)drBookmark["CountryISOCode"],
                                       (string)drBookmark["RegionISOCode"], (string)drBookmark["CityName"],
                                       APhonebook.CalculateSQMAccessType((string)drBookmark["MediaAccessType"]),
                                        (string)drBookmark["Source"]);
      }
      else if ((string)drBookmark["RowType"] == "WIRED")
      {
        SQM.SetSQMFixedWiredData((string)drBookmark["PopID"], (string)drBookmark["CountryISOCode"],
                                              (string)drBookmark["RegionISOCode"], (string)drBookmark["CityName"],
                                              APhonebook.CalculateSQMAccessType((string)drBookmark["MediaAccessType"]), (string)drBookmark["Source"]);
      }
      else
      {
        // For wireless rows the access type also depends on whether the SSID is already known.
        SQM.SetSQMFixedWirelessData((string)drBookmark["PopID"], (string)drBookmark["CountryISOCode"],
                                                    (string)drBookmark["RegionISOCode"], (string)drBookmark["CityName"],
                                      APhonebook.CalculateSQMAccessType((string)drBookmark["MediaAccessType"], sydeTixData.IsSSIDKnown((string)drBookmark["SSID"])),
                                      (string)drBookmark["Source"], (string)drBookmark["SSID"], (string)drBookmark["AccessProc"]);
      }
      // Setting DialogResult to OK ends the modal dialog for the caller.
      DialogResult = DialogResult.OK;
    }
    /// <summary>
    /// Binds the list to a clone of the bookmark table with every row imported, hiding the list
    /// while it rebinds.
    /// </summary>
    private void bookmarkListBoxPopulate()
    {
      // We populate a dummy one first
      bookmarkListBox.Visible = false;
      // The old binding is dropped before the new table is loaded.
      bookmarkListBox.DataSource = null;
      m_dtTable = sydeTixData.GetAllBookmark();
      m_dtTempTable = m_dtTable.Clone();
      if (m_dtTable.Rows.Count > 0)
      {
        foreach (DataRow dr in m_dtTable.Rows)
        {
          m_dtTempTable.ImportRow(dr);
        }
      }
      bookmarkListBox.DataSource = m_dtTempTable;
      bookmarkListBox.DisplayMember = "ConnectName";
      // No selection after each repopulate, so the buttons stay disabled until the user picks a
      // row.
      bookmarkListBox.SelectedIndex = -1;
      bookmarkListBox.Visible = true;
    }

    private void bookmarkListBox_SelectedIndexChanged(object sender, System.EventArgs e)
    {

      if (bookmarkListBox.SelectedIndex < 0)
      {
        bookmarkConnectBtn.Enabled = false;
        bookmarkDetailsBtn.Enabled = false;
        bookmarkDeleteBtn.Enabled = false;
      }
      else
      {
        bookmarkConnectBtn.Enabled = true;
        bookmarkDetailsBtn.Enabled = true;
        bookmarkDeleteBtn.Enabled = true;
      }
    }
    #region Dynamic Layout and resize code
    /// <summary>
    /// The title bar buttons are aligned on every resize, but controls are rescaled only when the
    /// size has changed, and only from the primary screen's size, not the form's; for example, a
    /// 480 by 640 screen with a 614 high working area gives a bar height of 26, a Y factor of 614 /
    /// 320 = 1.919 and an X factor of 480 / 240 = 2.
    /// </summary>
    private void OnResize(object sender, System.EventArgs e)
    {

      if (bFormCreated)
      {
        mTitleBar.AllignHelpButton();
        mTitleBar.AllignCancelButton();
      }
      if ((lastHeigh == Height) && (lastWidth == Width)) return;
      lastHeigh = Height;
      lastWidth = Width;
      float barHeight = (Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height);
      float scaleFactorY = ((float)Screen.PrimaryScreen.WorkingArea.Height) / (nOriginalHeight + barHeight);
      float scaleFactorX = ((float)Screen.PrimaryScreen.WorkingArea.Width) / nOriginalWidth;
      float scaleFactorFont = scaleFactorY * (92.0f / Device.Resolution);

      SuspendLayout();
      foreach (KeyValuePair<Control, Rectangle> rgInitail in ControlInitalRegion)
        Device.AlignControl(rgInitail.Key, rgInitail.Value, scaleFactorX, scaleFactorY);
      ResumeLayout();
    }
    #endregion
    private void OnClose(object sender, System.EventArgs e)
    {
      // Clears the shared flag so a later instance's early resizes skip the title bar until its
      // constructor finishes.
      bFormCreated = false;
    }

  }
}
