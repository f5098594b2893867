/*
 * Edits one wireless connection held in a DataRow: its SSID, its security mode and key, and two
 * advanced flags. The SSID, mode and encrypted key are also copied into a NetworkSettings object,
 * which is saved as a personal network. The constructor loads the row into the controls; when the
 * row's SSID is empty, it instead binds a combo of saved personal networks, and picking one loads
 * its mode and decrypted key. Edits raise change handlers that call updateButtons, which sets
 * button visibility and enabled state from mIntent, two page-modified flags and the validity
 * checks. Wherever an SSID is read, the combo is the source while it is enabled, and the read-only
 * text box otherwise.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Data;

using VeltaLio;

using taltaFen;

using soldeTec;

namespace mivaRen
{
    /// <summary>
    /// The dialog keeps the caller's row in mConnectRow and writes into it directly. The per-page
    /// Apply buttons, Connect, Bookmark and OK each choose which apply methods run and where the
    /// result goes.
    /// </summary>
    public class WirelessSetupForm : Form
    {
        private sydeTixTitleBar mTitleBar;
        private AppMenu mMenu;
        /// <summary>
        /// These are the design width and height of the layout. OnResize divides the screen's
        /// working area by them to get the scale factors applied to every recorded control.
        /// </summary>
        private const float nOriginalWidth = 240.0f;
        private const float nOriginalHeight = 294.0f;

        private Panel panel1;
        private TabControl wirelessSetupTabControl;
        private Button wirelessSetupBookmarkBtn;
        private Button wirelessSetupConnectBtn;
        private TabPage wirelessSetupSSIDTabPage;
        private TextBox ssidTextBox;
        private Label ssidLabel;
        private Button ssidApplyBtn;
        private TabPage wirelessSetupWEPTabPage;
        private Label wepKeyLabel;
        private Button wepApplyBtn;
        private TextBox dummyWepTextBox;
        /// <summary>
        /// This box is built from dummyWepTextBox in MyInitializeComponent. It is the box every key
        /// read and write uses, while the dummy box also stays on the WEP page.
        /// </summary>
        private VeltaLio.LimitingTextBox wepTextBox;
        private TabPage wirelessSetupAdvancedTabPage;
        private CheckBox adHocCheckBox;
        private CheckBox sharedModeCheckBox;
        private Label sharedModeLabel;
        private Label adHocLabel;
        private Button advancedApplyBtn;
        /// <summary>
        /// This is assigned only at the end of the constructor, after the first updateButtons call.
        /// Code that runs during loading therefore must not write to it.
        /// </summary>
        private DataRow mConnectRow;
        private string mIntent;                                         //  "New", "History", "Bookmark" or "Settings"
        /// <summary>
        /// This is passed as the position to ReplaceHistory and ReplaceBookmark. The Connect
        /// handler also compares it with 8.
        /// </summary>
        private int mIntentIndex;
        /// <summary>
        /// This is set by either checkbox handler and cleared by the Advanced Apply handler and at
        /// the end of the constructor. In History and Bookmark intents, it alone enables Advanced
        /// Apply.
        /// </summary>
        private bool mAdvancedPageModified;
        private ComboBox ModeTypecomboBox;
        private Label ModeTypelabel;
        /// <summary>
        /// This is set by every key text change, including text written by code, and cleared by WEP
        /// Apply and at the end of the constructor. WEP Apply also needs the key checks to pass.
        /// </summary>
        private bool mWEPPageModified;
        private Button PersonalWiFiDeleteBtn;
        private ComboBox SSidcomboBox;
        /// <summary>
        /// This flag is static, so it is shared by every instance. The constructor sets it, OnClose
        /// clears it, and OnResize reads it.
        /// </summary>
        private static bool bFormCreated = false;
        /// <summary>
        /// This is filled by applyWEPSettings or applyNetworkSettings and then passed to
        /// SaveNetWorkSettings. It holds the key already encrypted.
        /// </summary>
        NetworkSettings m_cnetworksettings;
        private static readonly char[] HEX_CHARS = "0123456789ABCDEF".ToCharArray();
        // The stored mode names, in ModeTypecomboBox order, whatever the items' translated text.
        private static readonly string[] MODE_NAMES = { "None", "WEP", "WPA-PSK/TKIP" };
        /// <summary>
        /// MyInitializeComponent records the design bounds of each placed control here, and
        /// OnResize rescales from them. The Advanced page checkboxes, their labels and
        /// dummyWepTextBox are not recorded, so they keep fixed bounds.
        /// </summary>
        private Dictionary<Control, Rectangle> ControlInitalRegion = new Dictionary<Control, Rectangle>();
        /// <summary>
        /// This is the last form size OnResize laid out for. It starts at 0, so the first resize
        /// with a real size always lays out.
        /// </summary>
        int lastHeigh = 0;
        int lastWidth = 0;

        /// <summary>
        /// iRow must hold a string SSID, where "" selects the new-connection path. An existing row
        /// also needs string TableIntent, AuthenticationMode, InfrastructureMode, KeyIndex and
        /// Privacy values. iShowWEPPageFirst is honoured only for existing rows.
        /// </summary>
        public WirelessSetupForm( DataRow iRow, int iIntentIndex, bool iShowWEPPageFirst )
        {
            // The controls must exist before the resource texts below replace their placeholder
            // texts.
            MyInitializeComponent();
            // The abort flag is checked several times during construction so a cancel raised
            // meanwhile closes the dialog before it is shown.
            if (AbortConnect.Abort)
            {
                DialogResult = DialogResult.Cancel;
                this.Close();
            }
            m_cnetworksettings = new NetworkSettings();
            mMenu = new AppMenu();
            this.Menu = mMenu.GetMainMenu();
            mMenu.DisableMenu(true);

            mTitleBar = new sydeTixTitleBar(this);
            mTitleBar.initializeTitle(jalsaLor3App.GetProductString(), ResWrapper.GetString("00012.WirelessConnectionSettings"));
            mTitleBar.initializeHelpButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.HelpBtnImage")), new EventHandler(helpBtn_Click));
            mTitleBar.initializeCancelButton( ResWrapper.GetImage(ResWrapper.GetString("BG000.CancelBtnImage")), new EventHandler(cancelBtn_Click));
            mTitleBar.initializeOkButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.OkBtnImage")), new EventHandler(okBtn_Click));
            mTitleBar.bDontClose = true;

            // Bookmark and Connect start hidden and disabled. The updateButtons call at the end of
            // the constructor decides their final state from the intent and the validity checks.
            wirelessSetupBookmarkBtn.Enabled = false;
            wirelessSetupBookmarkBtn.Visible = false;
            wirelessSetupConnectBtn.Enabled = false;
            wirelessSetupConnectBtn.Visible = false;

            ssidLabel.Text = ResWrapper.GetString("00012.SSIDLabel");
            wirelessSetupSSIDTabPage.Text = ResWrapper.GetString("00012.SSIDTab");
            wirelessSetupWEPTabPage.Text = ResWrapper.GetString("00012.WEPTab");
            wirelessSetupBookmarkBtn.Text = ResWrapper.GetString("00012.WirelessBookmarkBtn");
            wirelessSetupConnectBtn.Text = ResWrapper.GetString("00012.WirelessConnectBtn");
            wepKeyLabel.Text = ResWrapper.GetString("00012.WEPKey");
            adHocLabel.Text = ResWrapper.GetString("00012.AdHoc");
            sharedModeLabel.Text = ResWrapper.GetString("00012.SharedMode");
            wirelessSetupAdvancedTabPage.Text = ResWrapper.GetString("00012.Advanced");

            ssidApplyBtn.Text = ResWrapper.GetString("00012.WirelessApply");
            wepApplyBtn.Text = ResWrapper.GetString("00012.WirelessApply");
            advancedApplyBtn.Text = ResWrapper.GetString("00012.WirelessApply");

            // The three items are replaced by index, so the order stays None, WEP, WPA-PSK.
            // MODE_NAMES, getAuthenticationindex and the Privacy switches all depend on that
            // order.
            ModeTypecomboBox.Items[0] = ResWrapper.GetString("00012.None");
            ModeTypecomboBox.Items[1] = ResWrapper.GetString("00012.WEP");
            ModeTypecomboBox.Items[2] = ResWrapper.GetString("00012.WPAPSK");
            PersonalWiFiDeleteBtn.Text = ResWrapper.GetString("00001.BookmarkDeleteBtn");
            ModeTypelabel.Text = ResWrapper.GetString("00001.AuthenticationLabel");
           
            if (AbortConnect.Abort)
            {
                DialogResult = DialogResult.Cancel;
                this.Close();
            }

            // This is stored before either branch, because the button handlers use it later to
            // locate the history or bookmark entry.
            mIntentIndex = iIntentIndex;

            // An empty SSID means a new connection, so the user picks or types a name in the combo
            // instead of the read-only text box.
            if ((string)iRow["SSID"] == "")
            {
                // The New intent falls into the last branch of updateButtons. There Connect and
                // Bookmark are shown and the Apply buttons are hidden.
                mIntent = "New";
                ssidTextBox.Visible = false;
                // The text box is cleared while hidden. Once populateSSidCombobox enables the
                // combo, isValidSsid and the apply methods read the combo instead.
                ssidTextBox.ReadOnly = false;
                ssidTextBox.Text = "";
                wepTextBox.Text = "";
                adHocCheckBox.Checked = false;
                sharedModeCheckBox.Checked = false;

                this.SSidcomboBox.Visible = true;
                // The key field starts disabled. populateSSidCombobox then sets the mode to None,
                // and that handler disables the field again and clears it.
                wepKeyLabel.Enabled = false;
                wepTextBox.Enabled = false;

                // DropDown style lets the user type a network name that is not in the saved list,
                // as well as pick one.
                SSidcomboBox.DropDownStyle = ComboBoxStyle.DropDown;
                populateSSidCombobox();
                // With at least one saved personal network, Delete, Connect and Bookmark start
                // enabled. updateButtons at the end of the constructor still re-checks Connect and
                // Bookmark.
                if (SSidcomboBox.Items.Count > 0)
                {
                    PersonalWiFiDeleteBtn.Enabled = true;
                    this.wirelessSetupConnectBtn.Enabled = true;
                    this.wirelessSetupBookmarkBtn.Enabled = true;
                }
            }
            else
            {
                ssidTextBox.Visible = true;
                SSidcomboBox.Visible = false;
                SSidcomboBox.Enabled = false;

                // For an existing row, the intent comes from the row itself and drives
                // updateButtons and the Apply handlers.
                mIntent = (string)iRow["TableIntent"];

                // Delete works only on the saved-network combo, which is hidden on this path.
                PersonalWiFiDeleteBtn.Visible = false;
                PersonalWiFiDeleteBtn.Enabled = false;

                // Index 1 is the second tab added, the WEP page.
                if (iShowWEPPageFirst)
                    this.wirelessSetupTabControl.SelectedIndex = 1;

                // The SSID of an existing row cannot be edited here. The text box is the SSID
                // source on this path, since the combo was disabled above.
                ssidTextBox.ReadOnly = true;

                if (mIntent != "History" && mIntent != "Bookmark" &&
                    (iRow["ConnectSource"] as string) != "Bookmark" &&
                    (iRow["ConnectSource"] as string) != "History")
                {
                    // Only rows that did not come from history or a bookmark are overlaid with the
                    // saved personal-network entry. The stored key then goes through the same
                    // Decryptdetails call below, since both are kept encrypted.
                    DataRow temprow = sydeTixData.GetPersonalWiFiSSID(null, (string)iRow["SSID"]);
                    if (temprow != null)
                    {
                        string privacy = getPrivacy(temprow["Mode"] as string);
                        // These writes change the caller's DataRow itself, before the user does
                        // anything. The saved name and mode replace the row's SSID and Privacy.
                        iRow["SSID"] = temprow["PersonalWiFiName"];
                        iRow["Privacy"] = privacy;
                        iRow["WepKey"] = temprow["NetworkKey"];
                        iRow["KeyLength"] = "";
                        iRow["KeyIndex"] = 1;

                    }
                }

                // A non-string SSID value, such as DBNull, shows as an empty box.
                ssidTextBox.Text = iRow["SSID"] is string ? iRow["SSID"] as string : "";
                
                // A stored "1" checks shared mode, and an InfrastructureMode of "0" checks ad hoc.
                // applyAdvancedSettings writes the same mapping back.
                sharedModeCheckBox.Checked = ((string)iRow["AuthenticationMode"]) == "1";
                adHocCheckBox.Checked = ((string)iRow["InfrastructureMode"]) == "0";

                // KeyIndex is cast to string here, yet the personal-network branch above stores
                // the int 1. A boxed int fails this cast, so only a string KeyIndex is safe on
                // this path.
                int keyIndex = Convert.ToInt32((string)iRow["KeyIndex"]);
                // Privacy codes map to the ModeTypecomboBox order: "0" is index 1, "6" is index 2,
                // and any other code is index 0. applyNetworkSettings writes the same mapping
                // back, so both places must change together.
                switch ((string)iRow["Privacy"])
                {
                    case "0":
                        ModeTypecomboBox.SelectedIndex = 1;
                        break;
                    case "6":
                        ModeTypecomboBox.SelectedIndex = 2;
                        wepTextBox.MaxLength = 63;
                        break;
                    default:
                        ModeTypecomboBox.SelectedIndex = 0;
                        break;
                }

                // A null key becomes "" before decrypting. The combo index was set just above, and
                // its SelectedIndexChanged handler clears wepTextBox, so the key has to be written
                // after it.
                string strWepkey = (string)iRow["WepKey"]==null?"":iRow["WepKey"] as string;
                string strdecryptedWepKey=AppHelpers.Decryptdetails(strWepkey);
                wepTextBox.Text = strdecryptedWepKey;

              
            }
            // This is called by hand so the buttons reflect the loaded SSID. Setting mIntent and
            // the text earlier may have fired it before mIntent was set.
            ssidTextBox_TextChanged(null, null);

            // These flags are cleared after loading, because filling wepTextBox and the checkboxes
            // raised change events that set them. Without this, the Apply buttons would start out
            // enabled.
            mWEPPageModified = false;
            mAdvancedPageModified = false;
            // This runs with mIntent and the loaded values final, and with both modified flags
            // already cleared.
            updateButtons();

            mConnectRow = iRow;
            // OnResize only realigns the title-bar buttons once this static flag is set. OnClose
            // clears it again, so only one live form is expected at a time.
            bFormCreated = true;
            if (AbortConnect.Abort)
            {
                DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the live layout. Most controls get their bounds through a chained assignment that
        /// also records them in ControlInitalRegion. wepTextBox is created from dummyWepTextBox and
        /// added to the WEP page after it. ClientSize is set twice, and the later 237 by 268 is the
        /// value kept.
        /// </summary>
        private void MyInitializeComponent()
        {
            this.wirelessSetupTabControl = new System.Windows.Forms.TabControl();
            this.wirelessSetupSSIDTabPage = new System.Windows.Forms.TabPage();
            this.SSidcomboBox = new System.Windows.Forms.ComboBox();
            this.ssidApplyBtn = new System.Windows.Forms.Button();
            this.ssidTextBox = new System.Windows.Forms.TextBox();
            this.ssidLabel = new System.Windows.Forms.Label();
            this.wirelessSetupWEPTabPage = new System.Windows.Forms.TabPage();
            this.ModeTypecomboBox = new System.Windows.Forms.ComboBox();
            this.ModeTypelabel = new System.Windows.Forms.Label();
            this.wepApplyBtn = new System.Windows.Forms.Button();
            this.wepKeyLabel = new System.Windows.Forms.Label();
            this.dummyWepTextBox = new System.Windows.Forms.TextBox();
            this.wirelessSetupAdvancedTabPage = new System.Windows.Forms.TabPage();
            this.sharedModeCheckBox = new System.Windows.Forms.CheckBox();
            this.adHocLabel = new System.Windows.Forms.Label();
            this.sharedModeLabel = new System.Windows.Forms.Label();
            this.advancedApplyBtn = new System.Windows.Forms.Button();
            this.adHocCheckBox = new System.Windows.Forms.CheckBox();
            this.PersonalWiFiDeleteBtn = new System.Windows.Forms.Button();
            this.wirelessSetupBookmarkBtn = new System.Windows.Forms.Button();
            this.wirelessSetupConnectBtn = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.wirelessSetupTabControl.SuspendLayout();
            this.wirelessSetupSSIDTabPage.SuspendLayout();
            this.wirelessSetupWEPTabPage.SuspendLayout();
            this.wirelessSetupAdvancedTabPage.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // wirelessSetupTabControl
            // 
            this.wirelessSetupTabControl.Controls.Add(this.wirelessSetupSSIDTabPage);
            this.wirelessSetupTabControl.Controls.Add(this.wirelessSetupWEPTabPage);
            this.wirelessSetupTabControl.Controls.Add(this.wirelessSetupAdvancedTabPage);
            this.wirelessSetupTabControl.SelectedIndex = 0;
            ControlInitalRegion[this.wirelessSetupTabControl] = this.wirelessSetupTabControl.Bounds = new System.Drawing.Rectangle(0, 0, 240, 220);

            // 
            // wirelessSetupSSIDTabPage
            // 
            this.wirelessSetupSSIDTabPage.Controls.Add(this.PersonalWiFiDeleteBtn);
            this.wirelessSetupSSIDTabPage.Controls.Add(this.SSidcomboBox);
            this.wirelessSetupSSIDTabPage.Controls.Add(this.ssidApplyBtn);
            this.wirelessSetupSSIDTabPage.Controls.Add(this.ssidTextBox);
            this.wirelessSetupSSIDTabPage.Controls.Add(this.ssidLabel);
            ControlInitalRegion[this.wirelessSetupSSIDTabPage] = this.wirelessSetupSSIDTabPage.Bounds = new System.Drawing.Rectangle(4, 4, 240, 192);
            this.wirelessSetupSSIDTabPage.Text = "sSiD";
            // 
            // SSidcomboBox
            // 
            ControlInitalRegion[this.SSidcomboBox] = this.SSidcomboBox.Bounds = new System.Drawing.Rectangle(7, 31, 226, 22);
            this.SSidcomboBox.SelectedIndexChanged += new System.EventHandler(SSidcomboBox_SelectedIndexChanged);
            this.SSidcomboBox.TextChanged += new System.EventHandler(SSidcomboBox_TextChanged);
            // 
            // ssidApplyBtn
            // 
            ControlInitalRegion[this.ssidApplyBtn] = this.ssidApplyBtn.Bounds = new System.Drawing.Rectangle(128, 158, 104, 20);
            this.ssidApplyBtn.Text = "aPpLy";
            this.ssidApplyBtn.Click += new System.EventHandler(this.ssidApplyBtn_Click);
            // 
            // ssidTextBox
            // 
            ControlInitalRegion[this.ssidTextBox] = this.ssidTextBox.Bounds = new System.Drawing.Rectangle(8, 32, 224, 22);
            this.ssidTextBox.Text = "";
            this.ssidTextBox.MaxLength = 32;
            this.ssidTextBox.TextChanged += new System.EventHandler(ssidTextBox_TextChanged);
            // 
            // ssidLabel
            // 
            ControlInitalRegion[this.ssidLabel] = this.ssidLabel.Bounds = new System.Drawing.Rectangle(8, 8, 216, 20);
            this.ssidLabel.Text = "SsId";
            // 
            // wirelessSetupWEPTabPage
            // 
            this.wirelessSetupWEPTabPage.Controls.Add(this.ModeTypecomboBox);
            this.wirelessSetupWEPTabPage.Controls.Add(this.ModeTypelabel);
            this.wirelessSetupWEPTabPage.Controls.Add(this.wepApplyBtn);
            this.wirelessSetupWEPTabPage.Controls.Add(this.wepKeyLabel);
            this.wirelessSetupWEPTabPage.Controls.Add(this.dummyWepTextBox);
            ControlInitalRegion[this.wirelessSetupWEPTabPage] = this.wirelessSetupWEPTabPage.Bounds = new System.Drawing.Rectangle(4, 4, 240, 192);
            this.wirelessSetupWEPTabPage.Text = "wEp";
            // 
            // ModeTypecomboBox
            // 
            this.ModeTypecomboBox.Items.Add("NoNe");
            this.ModeTypecomboBox.Items.Add("WeP ");
            this.ModeTypecomboBox.Items.Add("WpA-pSk/TkIp");
            ControlInitalRegion[this.ModeTypecomboBox] = this.ModeTypecomboBox.Bounds = new System.Drawing.Rectangle(128, 13, 105, 22);
            this.ModeTypecomboBox.SelectedIndexChanged += new System.EventHandler(this.AuthenticationTypecomboBox_SelectedIndexChanged);
            // 
            // ModeTypelabel
            // 
            ControlInitalRegion[this.ModeTypelabel] = this.ModeTypelabel.Bounds = new System.Drawing.Rectangle(8, 15, 88, 22);
            this.ModeTypelabel.Text = "Authentication";
            // 
            // wepApplyBtn
            // 
            ControlInitalRegion[this.wepApplyBtn] = this.wepApplyBtn.Bounds = new System.Drawing.Rectangle(128, 156, 104, 22);
            this.wepApplyBtn.Text = "aPpLy";
            this.wepApplyBtn.Click += new System.EventHandler(this.wepApplyBtn_Click);
            // 
            // wepKeyLabel
            // 
            ControlInitalRegion[this.wepKeyLabel] = this.wepKeyLabel.Bounds = new System.Drawing.Rectangle(8, 41, 114, 22);
            this.wepKeyLabel.Text = "wEp kEy";
            // 
            // dummyWepTextBox
            // 
            this.dummyWepTextBox.Text = "";
            this.dummyWepTextBox.PasswordChar='*';
            this.wepTextBox = new VeltaLio.LimitingTextBox(this.dummyWepTextBox);
            this.wepTextBox.AllowedChars = null;
            
            ControlInitalRegion[this.wepTextBox] = this.wepTextBox.Bounds = new System.Drawing.Rectangle(128, 39, 105, 22);
            this.wepTextBox.TextChanged += new System.EventHandler(this.wepTextBox_TextChanged);
            this.wirelessSetupWEPTabPage.Controls.Add(this.wepTextBox);
            // 
            // wirelessSetupAdvancedTabPage
            // 
            this.wirelessSetupAdvancedTabPage.Controls.Add(this.sharedModeCheckBox);
            this.wirelessSetupAdvancedTabPage.Controls.Add(this.adHocLabel);
            this.wirelessSetupAdvancedTabPage.Controls.Add(this.sharedModeLabel);
            this.wirelessSetupAdvancedTabPage.Controls.Add(this.advancedApplyBtn);
            this.wirelessSetupAdvancedTabPage.Controls.Add(this.adHocCheckBox);
            ControlInitalRegion[this.wirelessSetupAdvancedTabPage] = this.wirelessSetupAdvancedTabPage.Bounds = new System.Drawing.Rectangle(4, 4, 240, 192);
            this.wirelessSetupAdvancedTabPage.Text = "aDvAnCeD";
            // 
            // sharedModeCheckBox
            // 
            this.sharedModeCheckBox.Bounds = new System.Drawing.Rectangle(8, 8, 29, 16);
            this.sharedModeCheckBox.CheckStateChanged += new System.EventHandler(this.sharedModeCheckBox_CheckStateChanged);
            // 
            // adHocLabel
            // 
            this.adHocLabel.Bounds = new System.Drawing.Rectangle(43, 50, 181, 30);
            this.adHocLabel.Text = "aD hOc";
            // 
            // sharedModeLabel
            // 
            this.sharedModeLabel.Bounds = new System.Drawing.Rectangle(43, 8, 181, 30);
            this.sharedModeLabel.Text = "sHaReD mOdE";
            // 
            // advancedApplyBtn
            // 
            ControlInitalRegion[this.advancedApplyBtn] = this.advancedApplyBtn.Bounds = new System.Drawing.Rectangle(128, 158, 104, 20);
            this.advancedApplyBtn.Text = "aPpLy";
            this.advancedApplyBtn.Click += new System.EventHandler(this.advancedApplyBtn_Click);
            // 
            // adHocCheckBox
            // 
            this.adHocCheckBox.Bounds = new System.Drawing.Rectangle(8, 50, 29, 16);
            this.adHocCheckBox.CheckStateChanged += new System.EventHandler(this.adHocCheckBox_CheckStateChanged);
            // 
            // PersonalWiFiDeleteBtn
            // 
            ControlInitalRegion[this.PersonalWiFiDeleteBtn] = this.PersonalWiFiDeleteBtn.Bounds = new System.Drawing.Rectangle(128, 112, 104, 20);
            this.PersonalWiFiDeleteBtn.Text = "Delete";
            this.PersonalWiFiDeleteBtn.Click += new System.EventHandler(this.PersonalWiFiDeleteBtn_Click);
            // 
            // wirelessSetupBookmarkBtn
            // 
            ControlInitalRegion[this.wirelessSetupBookmarkBtn] = this.wirelessSetupBookmarkBtn.Bounds = new System.Drawing.Rectangle(8, 255, 80, 20);
            this.wirelessSetupBookmarkBtn.Text = "bOoKmArK";
            this.wirelessSetupBookmarkBtn.Click += new System.EventHandler(this.wirelessSetupBookmarkBtn_Click);
            // 
            // wirelessSetupConnectBtn
            // 
            ControlInitalRegion[this.wirelessSetupConnectBtn] = this.wirelessSetupConnectBtn.Bounds = new System.Drawing.Rectangle(152, 255, 80, 20);
            this.wirelessSetupConnectBtn.Text = "cOnNeCt";
            this.wirelessSetupConnectBtn.Click += new System.EventHandler(this.wirelessSetupConnectBtn_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.wirelessSetupTabControl);
            ControlInitalRegion[this.panel1] = this.panel1.Bounds = new System.Drawing.Rectangle(0, 30, 240, 225);


            // tabIndex
            ModeTypecomboBox.TabIndex = 1;
            wepTextBox.TabIndex = 4;
            wepApplyBtn.TabIndex = 5;
           
            sharedModeCheckBox.TabIndex = 1;
            adHocCheckBox.TabIndex = 2;

            advancedApplyBtn.TabIndex = 3;

            SSidcomboBox.TabIndex = 1;
            PersonalWiFiDeleteBtn.TabIndex = 2;

            wirelessSetupBookmarkBtn.TabIndex = 6;
            wirelessSetupConnectBtn.TabIndex = 7;
                       
            // 
            // WirelessSetupForm
            // 
            ClientSize = new Size(240, 294);
            this.ControlBox = false;
            Controls.Add(this.panel1);
            Controls.Add(this.wirelessSetupConnectBtn);
            Controls.Add(this.wirelessSetupBookmarkBtn);

            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "wIrElEsSsEtUpFoRm";

            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new System.Drawing.Size(237, 268);
            this.Resize += new System.EventHandler(this.OnResize);
            this.Closed += new EventHandler(OnClose);

            this.ResumeLayout(false);
        }
        /// <summary>
        /// Lays out the same controls with Location, Size and Name and makes no ControlInitalRegion
        /// entries, so OnResize has nothing from here to rescale. It also hooks the tab control's
        /// SelectedIndexChanged to the empty handler.
        /// </summary>
        private void InitializeComponent()
        {

            this.wirelessSetupTabControl = new System.Windows.Forms.TabControl();
            this.wirelessSetupSSIDTabPage = new System.Windows.Forms.TabPage();
            this.PersonalWiFiDeleteBtn = new System.Windows.Forms.Button();
            this.SSidcomboBox = new System.Windows.Forms.ComboBox();
            this.ssidApplyBtn = new System.Windows.Forms.Button();
            this.ssidTextBox = new System.Windows.Forms.TextBox();
            this.ssidLabel = new System.Windows.Forms.Label();
            this.wirelessSetupWEPTabPage = new System.Windows.Forms.TabPage();
            this.ModeTypecomboBox = new System.Windows.Forms.ComboBox();
            this.ModeTypelabel = new System.Windows.Forms.Label();
            this.wepApplyBtn = new System.Windows.Forms.Button();
            this.wepKeyLabel = new System.Windows.Forms.Label();
            this.dummyWepTextBox = new System.Windows.Forms.TextBox();
            this.wirelessSetupAdvancedTabPage = new System.Windows.Forms.TabPage();
            this.sharedModeCheckBox = new System.Windows.Forms.CheckBox();
            this.adHocLabel = new System.Windows.Forms.Label();
            this.sharedModeLabel = new System.Windows.Forms.Label();
            this.advancedApplyBtn = new System.Windows.Forms.Button();
            this.adHocCheckBox = new System.Windows.Forms.CheckBox();
            this.wirelessSetupBookmarkBtn = new System.Windows.Forms.Button();
            this.wirelessSetupConnectBtn = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.wirelessSetupTabControl.SuspendLayout();
            this.wirelessSetupSSIDTabPage.SuspendLayout();
            this.wirelessSetupWEPTabPage.SuspendLayout();
            this.wirelessSetupAdvancedTabPage.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // wirelessSetupTabControl
            // 
            this.wirelessSetupTabControl.Controls.Add(this.wirelessSetupSSIDTabPage);
            this.wirelessSetupTabControl.Controls.Add(this.wirelessSetupWEPTabPage);
            this.wirelessSetupTabControl.Controls.Add(this.wirelessSetupAdvancedTabPage);
            this.wirelessSetupTabControl.Location = new System.Drawing.Point(0, 0);
            this.wirelessSetupTabControl.Name = "wirelessSetupTabControl";
            this.wirelessSetupTabControl.SelectedIndex = 0;
            this.wirelessSetupTabControl.Size = new System.Drawing.Size(240, 193);
            this.wirelessSetupTabControl.TabIndex = 0;
            this.wirelessSetupTabControl.SelectedIndexChanged += new System.EventHandler(this.wirelessSetupTabControl_SelectedIndexChanged);
            // 
            // wirelessSetupSSIDTabPage
            // 
            this.wirelessSetupSSIDTabPage.Controls.Add(this.PersonalWiFiDeleteBtn);
            this.wirelessSetupSSIDTabPage.Controls.Add(this.SSidcomboBox);
            this.wirelessSetupSSIDTabPage.Controls.Add(this.ssidApplyBtn);
            this.wirelessSetupSSIDTabPage.Controls.Add(this.ssidTextBox);
            this.wirelessSetupSSIDTabPage.Controls.Add(this.ssidLabel);
            this.wirelessSetupSSIDTabPage.Location = new System.Drawing.Point(0, 0);
            this.wirelessSetupSSIDTabPage.Name = "wirelessSetupSSIDTabPage";
            this.wirelessSetupSSIDTabPage.Size = new System.Drawing.Size(240, 170);
            this.wirelessSetupSSIDTabPage.Text = "sSiD";
            // 
            // SSidcomboBox
            // 
            this.SSidcomboBox.Location = new System.Drawing.Point(7, 31);
            this.SSidcomboBox.Name = "SSidcomboBox";
            this.SSidcomboBox.Size = new System.Drawing.Size(226, 22);
            this.SSidcomboBox.TabIndex = 1;
            this.SSidcomboBox.SelectedIndexChanged += new System.EventHandler(SSidcomboBox_SelectedIndexChanged);
            this.SSidcomboBox.TextChanged += new System.EventHandler(SSidcomboBox_TextChanged);

            // ssidApplyBtn
            // 
            this.ssidApplyBtn.Location = new System.Drawing.Point(128, 112);
            this.ssidApplyBtn.Name = "ssidApplyBtn";
            this.ssidApplyBtn.Size = new System.Drawing.Size(104, 20);
            this.ssidApplyBtn.TabIndex = 2;
            this.ssidApplyBtn.Text = "aPpLy";
            // 
            // ssidTextBox
            // 
            this.ssidTextBox.Location = new System.Drawing.Point(8, 32);
            this.ssidTextBox.MaxLength = 32;
            this.ssidTextBox.Name = "ssidTextBox";
            this.ssidTextBox.Size = new System.Drawing.Size(224, 21);
            this.ssidTextBox.TabIndex = 3;
            this.ssidTextBox.TextChanged += new System.EventHandler(ssidTextBox_TextChanged);
            // 
            // ssidLabel
            // 
            this.ssidLabel.Location = new System.Drawing.Point(8, 8);
            this.ssidLabel.Name = "ssidLabel";
            this.ssidLabel.Size = new System.Drawing.Size(216, 20);
            this.ssidLabel.Text = "SsId";
            // 
            // wirelessSetupWEPTabPage
            // 
            this.wirelessSetupWEPTabPage.Controls.Add(this.ModeTypecomboBox);
            this.wirelessSetupWEPTabPage.Controls.Add(this.ModeTypelabel);
            this.wirelessSetupWEPTabPage.Controls.Add(this.wepApplyBtn);
            this.wirelessSetupWEPTabPage.Controls.Add(this.wepKeyLabel);
            this.wirelessSetupWEPTabPage.Controls.Add(this.dummyWepTextBox);
            this.wirelessSetupWEPTabPage.Location = new System.Drawing.Point(0, 0);
            this.wirelessSetupWEPTabPage.Name = "wirelessSetupWEPTabPage";
            this.wirelessSetupWEPTabPage.Size = new System.Drawing.Size(240, 170);
            this.wirelessSetupWEPTabPage.Text = "wEp";
            // 
            // ModeTypecomboBox
            // 
            this.ModeTypecomboBox.Items.Add("NoNe");
            this.ModeTypecomboBox.Items.Add("WeP ");
            this.ModeTypecomboBox.Items.Add("WpA-pSk/TkIp");
            this.ModeTypecomboBox.Location = new System.Drawing.Point(127, 12);   
            this.ModeTypecomboBox.Name = "ModeTypecomboBox";
            this.ModeTypecomboBox.Size = new System.Drawing.Size(105, 22);
            this.ModeTypecomboBox.TabIndex = 0;
            this.ModeTypecomboBox.SelectedIndexChanged += new System.EventHandler(this.AuthenticationTypecomboBox_SelectedIndexChanged);
            // 
            // ModeTypelabel
            // 
            this.ModeTypelabel.Location = new System.Drawing.Point(8, 14);
            this.ModeTypelabel.Name = "ModeTypelabel";
            this.ModeTypelabel.Size = new System.Drawing.Size(88, 20);
            this.ModeTypelabel.Text = "MoDe";
            // 
            // wepApplyBtn
            // 
            this.wepApplyBtn.Location = new System.Drawing.Point(128, 101);
            this.wepApplyBtn.Name = "wepApplyBtn";
            this.wepApplyBtn.Size = new System.Drawing.Size(104, 20);
            this.wepApplyBtn.TabIndex = 4;
            this.wepApplyBtn.Text = "aPpLy";
            this.wepApplyBtn.Click += new System.EventHandler(this.wepApplyBtn_Click);
            // 
            // wepKeyLabel
            // 
            this.wepKeyLabel.Location = new System.Drawing.Point(8, 46);
            this.wepKeyLabel.Name = "wepKeyLabel";
            this.wepKeyLabel.Size = new System.Drawing.Size(88, 20);
            this.wepKeyLabel.Text = "NeTwOrK kEy";
            // 
            // dummyWepTextBox
            // 
            this.dummyWepTextBox.Location = new System.Drawing.Point(127, 43);
            this.dummyWepTextBox.Name = "dummyWepTextBox";
            this.dummyWepTextBox.Size = new System.Drawing.Size(105, 21);
            this.dummyWepTextBox.TabIndex = 8;
            // 
            // wirelessSetupAdvancedTabPage
            // 
            this.wirelessSetupAdvancedTabPage.Controls.Add(this.sharedModeCheckBox);
            this.wirelessSetupAdvancedTabPage.Controls.Add(this.adHocLabel);
            this.wirelessSetupAdvancedTabPage.Controls.Add(this.sharedModeLabel);
            this.wirelessSetupAdvancedTabPage.Controls.Add(this.advancedApplyBtn);
            this.wirelessSetupAdvancedTabPage.Controls.Add(this.adHocCheckBox);
            this.wirelessSetupAdvancedTabPage.Location = new System.Drawing.Point(0, 0);
            this.wirelessSetupAdvancedTabPage.Name = "wirelessSetupAdvancedTabPage";
            this.wirelessSetupAdvancedTabPage.Size = new System.Drawing.Size(232, 167);
            this.wirelessSetupAdvancedTabPage.Text = "aDvAnCeD";
            // 
            // sharedModeCheckBox
            // 
            this.sharedModeCheckBox.Location = new System.Drawing.Point(8, 8);
            this.sharedModeCheckBox.Name = "sharedModeCheckBox";
            this.sharedModeCheckBox.Size = new System.Drawing.Size(16, 16);
            this.sharedModeCheckBox.TabIndex = 0;
            this.sharedModeCheckBox.CheckStateChanged += new System.EventHandler(this.sharedModeCheckBox_CheckStateChanged);
            // 
            // adHocLabel
            // 
            this.adHocLabel.Location = new System.Drawing.Point(32, 48);
            this.adHocLabel.Name = "adHocLabel";
            this.adHocLabel.Size = new System.Drawing.Size(192, 40);
            this.adHocLabel.Text = "aD hOc";
            // 
            // sharedModeLabel
            // 
            this.sharedModeLabel.Location = new System.Drawing.Point(32, 8);
            this.sharedModeLabel.Name = "sharedModeLabel";
            this.sharedModeLabel.Size = new System.Drawing.Size(192, 40);
            this.sharedModeLabel.Text = "sHaReD mOdE";
            // 
            // advancedApplyBtn
            // 
            this.advancedApplyBtn.Location = new System.Drawing.Point(128, 112);
            this.advancedApplyBtn.Name = "advancedApplyBtn";
            this.advancedApplyBtn.Size = new System.Drawing.Size(104, 20);
            this.advancedApplyBtn.TabIndex = 3;
            this.advancedApplyBtn.Text = "aPpLy";
            this.advancedApplyBtn.Click += new System.EventHandler(this.advancedApplyBtn_Click);
            // 
            // adHocCheckBox
            // 
            this.adHocCheckBox.Location = new System.Drawing.Point(8, 48);
            this.adHocCheckBox.Name = "adHocCheckBox";
            this.adHocCheckBox.Size = new System.Drawing.Size(16, 16);
            this.adHocCheckBox.TabIndex = 4;
            this.adHocCheckBox.CheckStateChanged += new System.EventHandler(this.adHocCheckBox_CheckStateChanged);
            //
            // PersonalWiFiDeleteBtn
            // 
            this.PersonalWiFiDeleteBtn.Location = new System.Drawing.Point(128, 112);
            this.PersonalWiFiDeleteBtn.Name = "PersonalWiFiDeleteBtn";
            this.PersonalWiFiDeleteBtn.Size = new System.Drawing.Size(104, 20);
            this.PersonalWiFiDeleteBtn.TabIndex = 0;
            this.PersonalWiFiDeleteBtn.Text = "Delete";
            this.PersonalWiFiDeleteBtn.Click += new System.EventHandler(this.PersonalWiFiDeleteBtn_Click);
            // 
            // wirelessSetupBookmarkBtn
            // 
            this.wirelessSetupBookmarkBtn.Location = new System.Drawing.Point(8, 242);
            this.wirelessSetupBookmarkBtn.Name = "wirelessSetupBookmarkBtn";
            this.wirelessSetupBookmarkBtn.Size = new System.Drawing.Size(80, 20);
            this.wirelessSetupBookmarkBtn.TabIndex = 2;
            this.wirelessSetupBookmarkBtn.Text = "bOoKmArK";
            this.wirelessSetupBookmarkBtn.Click += new System.EventHandler(this.wirelessSetupBookmarkBtn_Click);
            // 
            // wirelessSetupConnectBtn
            // 
            this.wirelessSetupConnectBtn.Location = new System.Drawing.Point(152, 242);
            this.wirelessSetupConnectBtn.Name = "wirelessSetupConnectBtn";
            this.wirelessSetupConnectBtn.Size = new System.Drawing.Size(80, 20);
            this.wirelessSetupConnectBtn.TabIndex = 1;
            this.wirelessSetupConnectBtn.Text = "cOnNeCt";
            this.wirelessSetupConnectBtn.Click += new System.EventHandler(this.wirelessSetupConnectBtn_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.wirelessSetupTabControl);
            this.panel1.Location = new System.Drawing.Point(0, 39);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 195);
            // 
            // WirelessSetupForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(240, 268);
            this.ControlBox = false;
            Controls.Add(this.panel1);
            Controls.Add(this.wirelessSetupConnectBtn);
            Controls.Add(this.wirelessSetupBookmarkBtn);

            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WirelessSetupForm";
            this.Text = "wIrElEsSsEtUpFoRm";
            this.Closed += new EventHandler(OnClose);
            this.Resize += new System.EventHandler(this.OnResize);
            this.wirelessSetupTabControl.ResumeLayout(false);
            this.wirelessSetupSSIDTabPage.ResumeLayout(false);
            this.wirelessSetupWEPTabPage.ResumeLayout(false);
            this.wirelessSetupAdvancedTabPage.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            // The title bar is drawn first, then base.OnPaint raises the Paint event for any other
            // handlers.
            mTitleBar.OnPaint(e);
            
            base.OnPaint(e);
        }

        private void helpBtn_Click(object sender, EventArgs e)
        {
            HelpWrapper.DoHelp("wirelesstab");
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            // For a form shown with ShowDialog, setting DialogResult ends the dialog, so nothing
            // is written to the row.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// An invalid key or SSID shows one shared error and keeps the dialog open. Exceptions are
        /// logged, and the dialog then stays open.
        /// </summary>
        private void okBtn_Click(object sender, EventArgs e)
        {
            try
            {
               
                if (!isValidWep() || (!isValidSsid()) || !isValidWPA())
                {
                    MessageBox.Show(ResWrapper.GetString("E0001.SettingsError"));
                    return;
                }
                // OK applies only the network settings. The advanced flags and the misc fields in
                // the row are not updated on this path.
                applyNetworkSettings();
                sydeTixData.SaveNetWorkSettings(m_cnetworksettings, ssidTextBox.Text);
                DialogResult = DialogResult.OK;
                this.Close();
            }
            catch(Exception expcetion)
            {
                VeltaLio.DebugLogger.SLogLine(this, 0, "Caught exception in wireless setup form" + expcetion.Message);
            }
        }
        
        /// <summary>
        /// This is the inverse of the constructor's mapping. For example, shared checked with ad
        /// hoc unchecked writes AuthenticationMode "1" and InfrastructureMode "1".
        /// </summary>
        private void applyAdvancedSettings()
        {
            mConnectRow["AuthenticationMode"] = sharedModeCheckBox.Checked ? "1" : "0";
            mConnectRow["InfrastructureMode"] = adHocCheckBox.Checked ? "0" : "1";
        }
        /// <summary>
        /// This writes only the SSID, always from the text box, and leaves the other row fields as
        /// they were.
        /// </summary>
        private void applySSIDSettings()
        {
            mConnectRow["SSID"] = ssidTextBox.Text;
        }
        /// <summary>
        /// ModeTypecomboBox must have a selection, because MODE_NAMES is indexed by it. This
        /// differs from applyNetworkSettings in that KeyLength is "" and the SSID always comes from
        /// the text box.
        /// </summary>
        private void applyWEPSettings()
        {
            // Index 0 writes "1", index 1 writes "0" and index 2 writes "6". With no selection, no
            // case matches and Privacy keeps its old value.
            switch(ModeTypecomboBox.SelectedIndex)
            {
                case 0: mConnectRow["Privacy"] = "1";
                    break;
                case 1: mConnectRow["Privacy"] = "0";
                    break;
                case 2: mConnectRow["Privacy"] = "6";
                    break;
            }
            mConnectRow["WepKey"] = AppHelpers.Encryptdetails(wepTextBox.Text);
            mConnectRow["KeyLength"] = "";
            mConnectRow["KeyIndex"] = "0";

            m_cnetworksettings.SSID = ssidTextBox.Text;
            m_cnetworksettings.SSID = ssidTextBox.Text;
            m_cnetworksettings.Mode = MODE_NAMES[ModeTypecomboBox.SelectedIndex];
            m_cnetworksettings.NetworkKey = AppHelpers.Encryptdetails(wepTextBox.Text);

          
        }
        /// <summary>
        /// When the combo is enabled it is the SSID source, otherwise the read-only text box is.
        /// isValidSsid and the button handlers use the same rule. The key is stored encrypted in
        /// both the row and the personal-network settings.
        /// </summary>
        private void applyNetworkSettings() 
       {
            // This uses the same index-to-Privacy mapping as applyWEPSettings and the
            // constructor's switch.
            switch(ModeTypecomboBox.SelectedIndex)
            {
                case 0: mConnectRow["Privacy"] = "1";
                    break;
                case 1: mConnectRow["Privacy"] = "0";
                    break;
                case 2: mConnectRow["Privacy"] = "6";
                    break;
            }
            mConnectRow["WepKey"] = AppHelpers.Encryptdetails(wepTextBox.Text);
            // Unlike applyWEPSettings, this path stores KeyLength as "0".
            mConnectRow["KeyLength"] = "0";
            mConnectRow["KeyIndex"] = "0";
            if (SSidcomboBox.Enabled)
            {
                m_cnetworksettings.SSID = SSidcomboBox.Text;
                mConnectRow["SSID"] = SSidcomboBox.Text; 
            }
            else
            {
                mConnectRow["SSID"] = ssidTextBox.Text;
                m_cnetworksettings.SSID = ssidTextBox.Text;
            }
            m_cnetworksettings.Mode = MODE_NAMES[ModeTypecomboBox.SelectedIndex];
            m_cnetworksettings.NetworkKey = AppHelpers.Encryptdetails(wepTextBox.Text);
            mConnectRow["KeyIndex"] = "0"; 
        }

        /// <summary>
        /// This must run after applyNetworkSettings, because AccessProc is looked up from the SSID
        /// that method just wrote into the row. ConnectName must be a string.
        /// </summary>
        private void applyMiscSettings()
        {
            mConnectRow["AccessProc"] = soldeTec.sydeTixData.GetSSIDAccessProc(mConnectRow["SSID"] as string);
            // An empty ConnectName is filled from the SSID text box, but only when the combo is
            // not the SSID source. In that case it stays empty.
            if ((string)mConnectRow["ConnectName"] == "")
            {
                if (SSidcomboBox.Enabled)
                {
                    mConnectRow["ConnectName"] = "";
                }
                else
                {
                    mConnectRow["ConnectName"] = ssidTextBox.Text;
                }
            }

            // Every path through this method stores "0" here, whatever the row held before.
            mConnectRow["Enable8021x"] = "0";

        }

        /// <summary>
        /// The constructor also calls this with null arguments. The handler ignores both arguments
        /// and only refreshes the buttons.
        /// </summary>
        private void ssidTextBox_TextChanged(object sender, EventArgs e)
        {
            updateButtons();
        }

        /// <summary>
        /// This also fires when code writes the key, for example in the constructor, on a mode
        /// change or on a saved-network pick. That is why the constructor clears the flag
        /// afterwards.
        /// </summary>
        private void wepTextBox_TextChanged(object sender, EventArgs e)
        {
            mWEPPageModified = true;
            updateButtons();
        }
        /// <summary>
        /// History hides the per-page Apply buttons and disables every field in the first block.
        /// The second block then shows the Apply buttons again, so History ends with them visible
        /// but its fields still read-only. Other intents use Connect and Bookmark, which are
        /// enabled only when all three checks pass.
        /// </summary>
        private void updateButtons()
        {
            if (mIntent == "History")
            {
                ssidApplyBtn.Visible = false;
                wepApplyBtn.Visible = false;
                advancedApplyBtn.Visible = false;
                ModeTypecomboBox.Enabled = false;
                wepTextBox.Enabled = false;
                wepKeyLabel.Enabled = false;
                ModeTypelabel.Enabled = false;            
                sharedModeCheckBox.Enabled = false;
                adHocCheckBox.Enabled = false;
                adHocLabel.Enabled = false;
                sharedModeLabel.Enabled = false;
            }

            // In the Bookmark intent the fields stay editable. Only the Apply buttons show, each
            // gated by its own page flag.
            if (mIntent == "History" || mIntent == "Bookmark")
            {
                wirelessSetupBookmarkBtn.Visible = false;
                wirelessSetupConnectBtn.Visible = false;
                ssidApplyBtn.Visible = true;
                wepApplyBtn.Visible = true;
                advancedApplyBtn.Visible = true;
                // Advanced Apply depends on the modified flag alone, because no validation covers
                // the two checkboxes.
                advancedApplyBtn.Enabled = mAdvancedPageModified;
                ssidApplyBtn.Enabled = false;
                // WEP Apply needs both a valid key and a change since the last apply. The SSID
                // Apply button is never enabled here.
                wepApplyBtn.Enabled = isValidWep() && isValidWPA() && mWEPPageModified;
            }
            else
            {
                // Every intent other than History and Bookmark, New included, uses the bottom
                // Connect and Bookmark buttons. Both are enabled together or disabled together.
                ssidApplyBtn.Visible = false;
                wepApplyBtn.Visible = false;
                advancedApplyBtn.Visible = false;
                wirelessSetupBookmarkBtn.Visible = true;
                wirelessSetupConnectBtn.Visible = true;

                if (isValidWep() && isValidSsid() && isValidWPA())
                {
                    wirelessSetupBookmarkBtn.Enabled = true;
                    wirelessSetupConnectBtn.Enabled = true;
                }
                else
                {
                    wirelessSetupBookmarkBtn.Enabled = false;
                    wirelessSetupConnectBtn.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Only an empty name fails, so a name of spaces passes. The 32-character limit comes from
        /// the text box's MaxLength, and the combo sets none.
        /// </summary>
        private bool isValidSsid()
        {
            bool result = true;
            string strSsid = "";

            if (SSidcomboBox.Enabled)
            {
                 strSsid = SSidcomboBox.Text;
            }
            else
            {
                strSsid = ssidTextBox.Text;
            }
            if (strSsid == "")
                result = false;

            return result;
        }

        /// <summary>
        /// Only WEP mode (index 1) restricts the key. 5 or 13 characters are taken as text, and 10
        /// or 26 must be hex. Any other length fails, including an empty key. Other modes always
        /// pass.
        /// </summary>
        private bool isValidWep()
        {
            // The result starts false, so in WEP mode any length not listed below fails. With no
            // mode selected (index -1), the key passes.
            bool result = false;

            if (ModeTypecomboBox.SelectedIndex == 1)
            {
                switch (wepTextBox.Text.Length)
                {

                    case 5:
                        result = true;
                        break;
                    case 10:
                        // For example, "0a1B2c3D4e" is ten hex characters and passes. Changing its
                        // last character to 'g' makes it fail.
                        if (isValidHexString(wepTextBox.Text))
                        {
                            result = true;
                        }
                        break;
                    case 13:
                        result = true;
                        break;
                    case 26:
                        if (isValidHexString(wepTextBox.Text))
                        {
                            result = true;
                        }
                        break;
                }
            }
            else
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// This returns false for null and for "". Otherwise it is true only when every character
        /// is hex, and it stops at the first character that is not.
        /// </summary>
        private bool isValidHexString(string strInput)
        {
            bool flag = false;

            if (strInput == null)
            {
                return flag;
            }

            // Each character is checked through IsHexChar, so lower-case hex digits count as valid
            // too.
            foreach (char c in strInput)
            {
                if (IsHexChar(c))
                {
                    flag = true;
                }
                else
                {
                    flag = false;
                    break;
                }
            }
            return flag;
        }
        private bool IsHexChar(char c)
        {

            c = Char.ToUpper(c);
            // BinarySearch needs HEX_CHARS to stay in ascending order. The input is upper-cased
            // first, so 'a'..'f' also match.
            return Array.BinarySearch<char>(HEX_CHARS, c) >= 0;
        }
        /// <summary>
        /// WPA-PSK (index 2) needs a passphrase of 8 to 63 characters. The 63 limit matches the
        /// MaxLength set when that mode is selected.
        /// </summary>
        private bool isValidWPA()
        {
            bool result = true;

            // The length is checked only in WPA-PSK mode. For example, a 7-character passphrase
            // fails and an 8-character one passes.
            if (ModeTypecomboBox.SelectedIndex == 2)
            {
                if (wepTextBox.Text.Length < 8 || wepTextBox.Text.Length > 63)
                    result = false;
            }

            return result;
        }

        /// <summary>
        /// A name that already matches a known network is refused before anything is saved. An
        /// exception from that lookup is swallowed, and the flow goes on to validation.
        /// </summary>
        private void wirelessSetupConnectBtn_Click(object sender, EventArgs e)
        {
            string strssid = "";
            try
            {
                strssid = "";
                // This uses the same SSID-source rule as isValidSsid and the apply methods.
                if (SSidcomboBox.Enabled)
                {
                    strssid = SSidcomboBox.Text;
                }
                else
                {
                    strssid = ssidTextBox.Text;
                }
                if (sydeTixData.IsSSIDKnown(strssid))
                {
                    AppHelpers.ErrorAppMessageBox(ResWrapper.GetString("00012.BadSSIDNameError"));
                    return;
                }

            }
            catch (Exception)
            {
            }

            try
            {
                if (!isValidWep() || (!isValidSsid()) || !isValidWPA())
                {
                    MessageBox.Show(ResWrapper.GetString("E0001.SettingsError"));
                    return;
                }

                // applyNetworkSettings reads the SSID from the combo while it is still enabled.
                // applyMiscSettings then reads that SSID back from the row.
                applyNetworkSettings();
                applyAdvancedSettings();
                applyMiscSettings();
                // Settings are saved as a personal network only when the row did not come from a
                // bookmark or history entry.
                if ((string)mConnectRow["ConnectSource"] != "Bookmark" && (string)mConnectRow["ConnectSource"] != "History")
                {
                    // The save uses the SSID that applyNetworkSettings copied into
                    // m_cnetworksettings.
                    sydeTixData.SaveNetWorkSettings(m_cnetworksettings, m_cnetworksettings.SSID);
                }
            }
            catch(Exception expcetion)
            {
                // After a logged exception, execution continues past this block to the usage data
                // and closes the dialog with OK. A failed validation returns earlier, from inside
                // the try.
                VeltaLio.DebugLogger.SLogLine(this, 0, "Caught exception in wireless setup form" + expcetion.Message);
            }
            // The combo is disabled after applying, so later SSID reads in this method and in
            // applyMiscSettings use the saved row.
            SSidcomboBox.Enabled = false;
            // Usage data is started and given the app version before the per-connection fields are
            // set below.
            SQMAssembly.SQM.StartSQMData();
            SQMAssembly.SQM.SetSQMStaticData(AppHelpers.GetAppVersion());
            string sSSIDsource = "";

            // The source is looked up only for known SSIDs. Otherwise an empty source goes to the
            // current-connection record and the usage data.
            if (sydeTixData.IsSSIDKnown((string)mConnectRow["SSID"]))
            {
                sSSIDsource = sydeTixData.GetSSIDSource((string)mConnectRow["SSID"]);
            }


            sydeTixData.SetCurrentConnectNamedField("Source", sSSIDsource);

            // Every row field cast here must be a string. The access type is worked out from
            // MediaAccessType and from whether the SSID is known.
            SQMAssembly.SQM.SetSQMFixedWirelessData((string)mConnectRow["PopID"],
                (string)mConnectRow["CountryISOCode"], (string)mConnectRow["RegionISOCode"],
                (string)mConnectRow["CityName"], soldeTec.APhonebook.CalculateSQMAccessType((string)mConnectRow["MediaAccessType"], sydeTixData.IsSSIDKnown((string)mConnectRow["SSID"])),
                sSSIDsource, (string)mConnectRow["SSID"],
                (string)mConnectRow["AccessProc"]);

            // The connect-issued state is set only for intent index 8. Other callers keep their
            // own state.
            if (mIntentIndex == 8)
               AppStatus.SSetAppState(EAppStates.WirelessConnectIssued);
            
            // Setting DialogResult before Close tells the caller the connect went ahead.
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void wirelessSetupBookmarkBtn_Click(object sender, EventArgs e)
        {
            string strSSID = "";

            if (SSidcomboBox.Enabled)
            {
                strSSID = SSidcomboBox.Text;
            }
            else
            {
                strSSID = ssidTextBox.Text;
            }
            // The known-SSID check blocks only new entries. Editing an existing bookmark or
            // history item may keep its known name.
            if ((sydeTixData.IsSSIDKnown(strSSID)) && (mIntent == "New"))
            {
                AppHelpers.ErrorAppMessageBox(ResWrapper.GetString("00012.BadSSIDNameError"));
            }
            else
            {
                // The empty-name check comes after the known-name check. An empty name with a New
                // intent reaches it only if IsSSIDKnown("") is false.
                if (strSSID == "")
                {
                    AppHelpers.ErrorAppMessageBox(ResWrapper.GetString("E0002.Itemnotselected"));
                    return;
                }
                // The row is fully written before AddBookmarkForm receives it. This path saves no
                // personal network.
                applyNetworkSettings();
                applyAdvancedSettings();
                applyMiscSettings();                
                AddBookmarkForm fm = new AddBookmarkForm(mConnectRow);

                // The bookmark dialog's result is not read. This dialog stays open after the
                // bookmark dialog closes.
                fm.ShowDialog();
                fm.Dispose();
            }
           
        }

        /// <summary>
        /// The modified flag is cleared after writing back, so Apply disables until the next
        /// checkbox change.
        /// </summary>
        private void advancedApplyBtn_Click(object sender, EventArgs e)
        {
            applyAdvancedSettings();
            // In any other intent, the flags change only mConnectRow in memory.
            if (mIntent == "History")
            {
                sydeTixData.ReplaceHistory(mConnectRow, mIntentIndex);
            }
            else if (mIntent == "Bookmark")
            {
                sydeTixData.ReplaceBookmark(mConnectRow, mIntentIndex);
            }
            mAdvancedPageModified = false;
            updateButtons();
        }

        private void ssidApplyBtn_Click(object sender, EventArgs e)
        {
            // Unlike the other Apply handlers, this leaves the modified flags alone and does not
            // call updateButtons.
            applySSIDSettings();
            if (mIntent == "History")
            {
                sydeTixData.ReplaceHistory(mConnectRow, mIntentIndex);
            }
            else if (mIntent == "Bookmark")
            {
                sydeTixData.ReplaceBookmark(mConnectRow, mIntentIndex);
            }
        }

        /// <summary>
        /// The Settings intent also saves the personal network, keyed by the read-only SSID text.
        /// </summary>
        private void wepApplyBtn_Click(object sender, EventArgs e)
        {
            // applyWEPSettings fills both mConnectRow and m_cnetworksettings, so each branch below
            // saves the values it needs.
            applyWEPSettings();
            if (mIntent == "History")
            {
                sydeTixData.ReplaceHistory(mConnectRow, mIntentIndex);
            }
            else if (mIntent == "Bookmark")
            {
                sydeTixData.ReplaceBookmark(mConnectRow, mIntentIndex);
            }
            else if (mIntent == "Settings")
            {
                sydeTixData.SaveNetWorkSettings(m_cnetworksettings, ssidTextBox.Text);
            }

            mWEPPageModified = false;
            updateButtons();
        }

        /// <summary>
        /// CheckStateChanged fires for changes made in code as well as by the user. That is why the
        /// constructor clears the flag after loading.
        /// </summary>
        private void sharedModeCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            mAdvancedPageModified = true;
            updateButtons();
        }

        private void adHocCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            mAdvancedPageModified = true;
            updateButtons();
        }

        /// <summary>
        /// WEP and WPA-PSK both allow 63 characters, and the shorter WEP lengths are enforced only
        /// by isValidWep. Clearing the key below fires wepTextBox_TextChanged, which marks the WEP
        /// page modified.
        /// </summary>
        private void AuthenticationTypecomboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (ModeTypecomboBox.SelectedIndex)
            {
                case 0:
                    wepKeyLabel.Enabled = false;
                    wepTextBox.Enabled = false;
                    break;
                case 2:
                    wepKeyLabel.Enabled = true;
                    wepTextBox.Enabled = true;
                    wepTextBox.MaxLength = 63;
                    break;

                case 1:
                default:
                    wepKeyLabel.Enabled = true;
                    wepTextBox.Enabled = true;
                    wepTextBox.MaxLength = 63;
                    break;

            }
            // Changing mode clears the key, so a key valid in one mode is never carried into
            // another.
            wepTextBox.Text = "";
            updateButtons();
        }
        private void wirelessSetupTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The combo is disabled while its DataSource is swapped, so events raised during rebinding
        /// treat ssidTextBox as the source. It ends enabled in both branches, with no item selected
        /// and the mode set to None.
        /// </summary>
        private void populateSSidCombobox()
        {
            this.SSidcomboBox.Enabled = false;
            this.SSidcomboBox.DataSource = null;
            System.Data.DataTable dtbl = sydeTixData.GetAllPersonalWiFiData("");
            if (dtbl != null && dtbl.Rows.Count > 0)
            {
                this.SSidcomboBox.DataSource = dtbl;
                // The combo's Text is the personal network name. GetPersonalWiFiSSID and
                // DeletePersonalWiFi both look networks up by this name.
                this.SSidcomboBox.DisplayMember = "PersonalWiFiName";
                this.SSidcomboBox.Enabled = true;
                // No item is selected after binding, so no saved key loads until the user picks a
                // network.
                this.SSidcomboBox.SelectedIndex = -1;
                // Setting the mode to None makes its handler disable and clear the key field.
                ModeTypecomboBox.SelectedIndex = 0;


            }
            else
            {
                this.SSidcomboBox.SelectedIndex = -1;
                this.SSidcomboBox.Enabled = true;
                ModeTypecomboBox.SelectedIndex = 0;

            }

        }

        private void PersonalWiFiDeleteBtn_Click(object sender, EventArgs e)
        {
            // An empty combo text means there is nothing to delete. The user sees an error and no
            // confirmation is asked.
            if (this.SSidcomboBox.Text == "")
            {
                MessageBox.Show(ResWrapper.GetString("E0002.Itemnotselected"));
                return;
            }
            if (MessageBox.Show(ResWrapper.GetString("C0001.CoinfirmBookmarkDelete") + " '" + SSidcomboBox.Text + "'?", ResWrapper.GetString("00001.BookmarkDeleteBtn"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                // The selection moves to the previous item after a delete, with -1 as the floor.
                // If exactly one item is left, it is selected instead.
                int oldselecedindex = this.SSidcomboBox.SelectedIndex - 1;
                if (oldselecedindex < -1)
                {
                    oldselecedindex = -1;
                }
                // The list is reloaded only when the delete succeeds. Otherwise the combo and the
                // selection stay as they were.
                if (sydeTixData.DeletePersonalWiFi(this.SSidcomboBox.Text))
                {
                    populateSSidCombobox();
                    if (SSidcomboBox.Items.Count == 1)
                    {
                        oldselecedindex = 0;
                    }
                    // Setting the index raises SSidcomboBox_SelectedIndexChanged, which loads the
                    // chosen network's mode and key.
                    SSidcomboBox.SelectedIndex = oldselecedindex;
                    // With nothing selected, the mode is reset to None, which also clears the key
                    // field.
                    if(oldselecedindex == -1)
                    {
                        this.ModeTypecomboBox.SelectedIndex = 0;
                    }
                    updateButtons();
                }
               
            }        
        }

        /// <summary>
        /// This also fires when code sets SelectedIndex, for example after a delete, and not only
        /// when the user picks a network.
        /// </summary>
        private void SSidcomboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Picking a saved network loads its mode and decrypted key. The mode is set first
            // because changing it clears the key.
            if (SSidcomboBox.Text != "")
            {
                System.Data.DataRow dtRow = sydeTixData.GetPersonalWiFiSSID(null, SSidcomboBox.Text);
                if (dtRow != null)
                {
                    ModeTypecomboBox.SelectedIndex = getAuthenticationindex(dtRow["Mode"] as string);
                    wepTextBox.Text = AppHelpers.Decryptdetails(dtRow["NetworkKey"] as string);                   
                }
            }

        }
        /// <summary>
        /// This maps a stored mode name back to its ModeTypecomboBox index, the reverse of
        /// MODE_NAMES. For example, " WEP " trims to "WEP" and gives 1.
        /// </summary>
        private int getAuthenticationindex(string strAuthenticator)
        {
            int index = 0;
            // strAuthenticator is trimmed before matching, so a null Mode throws here. Any
            // unmatched text maps to index 0, so an unknown stored mode shows as the first entry.
            switch (strAuthenticator.Trim())
            {
                case "None":
                    index = 0;
                    break;
                case "WEP":
                    index = 1;
                    break;
                case "WPA-PSK/TKIP":
                    index = 2;
                    break;


            }
            return index;
        }
        /// <summary>
        /// This maps "Disabled", "WEP" and "TKIP" to 0, 1 and 2 after trimming, and any other text
        /// to -1. A null argument throws at Trim.
        /// </summary>
        private int getEncrytionindex(string strEncryptor)
        {
            int index = -1;
            switch (strEncryptor.Trim())
            {
                case "Disabled":
                    index = 0;
                    break;
                case "WEP":
                    index = 1;
                    break;
                case "TKIP":
                    index = 2;
                    break;
            }
            return index;
        }

        /// <summary>
        /// This maps a stored personal-network mode name to the Privacy code the connect row uses:
        /// "WPA-PSK/TKIP" gives "6", "WEP" gives "0", and anything else, null included, gives "1".
        /// These codes must stay in step with applyWEPSettings, applyNetworkSettings and the
        /// constructor's Privacy switch.
        /// </summary>
        private string getPrivacy(string Authentication)
        {
            VeltaLio.DebugLogger.SLogLine(this, 5, "Personal Wi-Fi Launch-getPrivacy start");

            int privacy;
            // Unlike getAuthenticationindex, this does not trim the name. For example, " WEP"
            // falls to the default and gives "1".
            switch (Authentication)
            {
                case "WPA-PSK/TKIP":
                    privacy = 6;
                    break;

                case "WEP":
                    privacy = 0;
                    break;

                default:
                    privacy = 1;
                    break;
            }
            VeltaLio.DebugLogger.SLogLine(this, 10, "Personal Wi-Fi Launch-getPrivacy End");
            return privacy.ToString();
        }

        private void OnResize(object sender, EventArgs e)
        {
            // The title-bar buttons are realigned only after the constructor has finished, because
            // earlier Resize events can fire while the form is still being built.
            if (bFormCreated)
            {
                mTitleBar.AllignHelpButton();

                mTitleBar.AllignCancelButton();
            }
            // Layout is only redone when the size actually changes. Each control is scaled from
            // its original bounds in ControlInitalRegion, not its current bounds, so repeated
            // resizes do not compound.
            if (lastHeigh == Height && lastWidth == Width)
                return;

            lastHeigh = Height;
            lastWidth = Width;
            float diffHeight = Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height;

            // Height scales against the 294-pixel design height plus the screen area outside the
            // working area. For example, a 320-high screen with a 294 working area gives
            // 294/(294+26), about 0.92.
            float ScaleHeight = Screen.PrimaryScreen.WorkingArea.Height / (nOriginalHeight + diffHeight);
            // Width scales without any adjustment. For example, a working area 480 wide gives
            // 480/240 = 2.0.
            float ScaleWidth = Screen.PrimaryScreen.WorkingArea.Width / nOriginalWidth;


            float BackColorPosition = ScaleHeight * (92f / VeltaLio.Device.Resolution);

            // Layout is suspended so that every recorded control moves in one pass before the form
            // lays out again.
            this.SuspendLayout();

            foreach (var item in ControlInitalRegion)
            {
                VeltaLio.Device.AlignControl(item.Key, item.Value, ScaleWidth, ScaleHeight);
            }

            this.ResumeLayout();
        }

        private void OnClose(Object sender, EventArgs e)
        {
            // OnResize skips the title-bar alignment until another instance is constructed.
            bFormCreated = false;
        }

        private void SSidcomboBox_TextChanged(object sender, EventArgs e)
        {
            // Typing a new name into the DropDown combo revalidates it, so Connect and Bookmark
            // track whether the name is empty.
            updateButtons();
        }
    }
}
