/*
 * Shows a login dialog that collects a user name, an optional domain, a password and an optional
 * project code, and stores them as user preferences through sydeTixData. The constructor builds
 * the controls with MyInitializeComponent, fills the domain and project combo boxes from config
 * lists, and then preselects entries from the stored "DomainType"/"ProjCodeType" values ("",
 * "custom" or "list"). The two SelectedIndexChanged handlers show the custom text box and label
 * only while the custom entry is selected. okBtn_Click validates the input, writes the preferences
 * and sets DialogResult. OnResize rescales every control from its recorded 240x294 design
 * rectangle.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using soldeTec;
using VeltaLio;


namespace mivaRen
{
    public class LoginInformationForm : System.Windows.Forms.Form
    {
        #region QVGA Form規格
        /// <summary>
        /// Design width and height in pixels. Every rectangle in ControlInitalRegion is in this
        /// coordinate space, and OnResize divides the screen size by these values to get its scale
        /// ratios.
        /// </summary>
        private const float nOriginalWidth = 240.0f;
        private const float nOriginalHeight = 294.0f;
        /// <summary>
        /// Holds each control's bounds in the design layout, filled once in MyInitializeComponent.
        /// OnResize always passes these original rectangles, not the controls' current bounds, to
        /// Device.AlignControl.
        /// </summary>
        private Dictionary<Control, Rectangle> ControlInitalRegion =
            new Dictionary<Control, Rectangle>();
        /// <summary>
        /// Static, so every instance shares it. The constructor sets it true as its last step and
        /// OnClose clears it; OnResize realigns the title bar buttons only while it is true.
        /// </summary>
        private static bool bFormCreated = false;
        #endregion

        private taltaFen.sydeTixTitleBar mTitleBar;
        private AppMenu mMenu;
        /// <summary>
        /// Item source for projCodeComboBox, built by populateProjList. It stays null when
        /// ShowProjectCode is "no".
        /// </summary>
        private ArrayList mProjList;
        /// <summary>
        /// Item source for domainComboBox, built by populateDomainList. okBtn_Click treats non-null
        /// as "a domain must be chosen".
        /// </summary>
        private ArrayList mDomainList;

        private System.Windows.Forms.Label userNameLabel;
        private System.Windows.Forms.Label domainLabel;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.Label projCodeLabel;
        private System.Windows.Forms.Label customProjCodeLabel;
        private System.Windows.Forms.TextBox userNameTextBox;
        private System.Windows.Forms.TextBox domainTextBox;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.TextBox customProjCodeTextBox;
        private System.Windows.Forms.ComboBox projCodeComboBox;
        private System.Windows.Forms.ComboBox domainComboBox;
        private System.Windows.Forms.Label customDomainLabel;
        private System.Windows.Forms.CheckBox savePasswordCheckBox;



        /// <summary>
        /// The order matters: the controls must exist before the menu, title bar and preference
        /// values touch them.
        /// </summary>
        public LoginInformationForm()
        {
            // Create menu
            MyInitializeComponent();
            mMenu = new AppMenu();
            this.Menu = mMenu.GetMainMenu();
            mMenu.DisableMenu(true);

            //Create top title
            mTitleBar = new taltaFen.sydeTixTitleBar(this);
            // The title bar is given this form, and its OK/Cancel/Help buttons are wired to the
            // handlers below.
            mTitleBar.initializeTitle(jalsaLor3App.GetProductString(),
                                        VeltaLio.ResWrapper.GetString("00005.LoginInfomation"));
            mTitleBar.initializeHelpButton(
                        VeltaLio.ResWrapper.GetImage(VeltaLio.ResWrapper.GetString("BG000.HelpBtnImage")),
                        new EventHandler(helpBtn_Click));
            mTitleBar.initializeCancelButton(
                        VeltaLio.ResWrapper.GetImage(VeltaLio.ResWrapper.GetString("BG000.CancelBtnImage")),
                        new EventHandler(cancelBtn_Click));
            mTitleBar.initializeOkButton(
                        VeltaLio.ResWrapper.GetImage(VeltaLio.ResWrapper.GetString("BG000.OkBtnImage")),
                        new EventHandler(okBtn_Click));

            //initial username
            userNameTextBox.Text = sydeTixData.GetUserPrefValue("UserName", "");

            // populate domain combo box
            if (populateDomainList() == false)
            {
                // Without a domain list, every domain control is hidden; okBtn_Click then finds
                // SelectedIndex below zero and mDomainList null, so it skips the domain step.
                this.domainComboBox.Visible = false;
                this.domainTextBox.Visible = false;
                this.domainLabel.Visible = false;
                this.customDomainLabel.Visible = false;
            }
            else
            {
                // Changing SelectedIndex below runs domainComboBox_SelectedIndexChanged, which
                // shows or hides domainTextBox to match.
                this.domainComboBox.DataSource = this.mDomainList;
                string sDomainType = sydeTixData.GetUserPrefValue("DomainType", "");
                string sDomainName = sydeTixData.GetUserPrefValue("DomainName", "");
                // No stored type: select the entry equal to the configured DomainName. The loop
                // does not break, so the last match wins; for example, items [a, b, Custom] with
                // config "b" select index 1.
                if (sDomainType == "")
                {
                    // no preference - select the configured domain
                    for (int i = 0; i < domainComboBox.Items.Count; i++)
                    {
                        if (domainComboBox.Items[i].ToString() == sydeTixData.GetConfigValue("DomainName"))
                            domainComboBox.SelectedIndex = i;
                    }
                }
                else if (sDomainType == "custom")
                {
                    // custom domain
                    for (int i = 0; i < domainComboBox.Items.Count; i++)
                    {
                        // The custom domain entry is recognised by the same resource string that
                        // marks the custom project code. If DomainEditable is not "yes", that
                        // entry is absent, so nothing is selected and the stored name is not
                        // restored.
                        if (domainComboBox.Items[i].ToString() ==
                            VeltaLio.ResWrapper.GetString("00005.CustomProjCode"))
                        {
                            domainComboBox.SelectedIndex = i;
                            domainTextBox.Text = sDomainName;
                        }
                    }
                }
                else if (sDomainType == "list")
                {
                    // from the config setting
                    for (int i = 0; i < domainComboBox.Items.Count; i++)
                    {
                        // Any other stored type matches no branch and leaves the default
                        // selection.
                        if (domainComboBox.Items[i].ToString() == sDomainName)
                        {
                            domainComboBox.SelectedIndex = i;
                        }
                    }
                }
            }

            // save password
            if (String.Compare(sydeTixData.GetConfigValue("AllowSavePassword"), "yes", true) == 0)
            {
                // With AllowSavePassword "yes", an unset LoginInfo.SavePasswordCheck defaults to
                // "true", so the box starts checked and the stored password is filled in.
                savePasswordCheckBox.Enabled = true;

                if (String.Compare(sydeTixData.GetUserPrefValue("LoginInfo.SavePasswordCheck", "true"), "true", true) == 0)
                {
                    savePasswordCheckBox.Checked = true;
                    passwordTextBox.Text = sydeTixData.GetUserPrefValue("UserPassword", "");
                }
                else
                {
                    savePasswordCheckBox.Checked = false;
                    // If the box was unchecked last time, the stored password is still shown when
                    // CachePassword is "yes"; otherwise the field starts empty.
                    if (String.Compare(sydeTixData.GetConfigValue("CachePassword"), "yes", true) == 0)
                    {
                        passwordTextBox.Text = sydeTixData.GetUserPrefValue("UserPassword", "");
                    }
                    else
                    {
                        passwordTextBox.Text = "";
                    }
                }
            }
            else // can not save password
            {
                savePasswordCheckBox.Enabled = false;
                // This writes the preference at once, during construction, so it stays "false"
                // even if the dialog is cancelled.
                sydeTixData.SetUserPrefValue("LoginInfo.SavePasswordCheck", "false");
                savePasswordCheckBox.Checked = false;

                if (String.Compare(sydeTixData.GetConfigValue("CachePassword"), "yes", true) == 0)
                {
                    passwordTextBox.Text = sydeTixData.GetUserPrefValue("UserPassword", "");
                }
                else
                {
                    passwordTextBox.Text = "";
                }
            }

            // populate ProjCode combo box
            if (populateProjList() == false)
            {
                // populateProjList returns false when ShowProjectCode is "no", or when there is no
                // config list and editing is not allowed.
                projCodeComboBox.Visible = false;
                projCodeLabel.Visible = false;
                customProjCodeTextBox.Visible = false;
                customProjCodeLabel.Visible = false;
            }
            else
            {
                this.projCodeComboBox.DataSource = this.mProjList;
                // "" and any unrecognised ProjCodeType both end up selecting the "no project code"
                // entry.
                string sProjCodeType = sydeTixData.GetUserPrefValue("ProjCodeType", "");
                string sProjCode = sydeTixData.GetUserPrefValue("ProjCode", "");
                if (sProjCodeType == "")
                {
                    // no preference - select no project code
                    for (int i = 0; i < projCodeComboBox.Items.Count; i++)
                    {
                        if (projCodeComboBox.Items[i].ToString() ==
                            VeltaLio.ResWrapper.GetString("00005.NoProjCode"))
                            projCodeComboBox.SelectedIndex = i;
                    }
                }
                else if (sProjCodeType == "custom")
                {
                    // custom project code
                    for (int i = 0; i < projCodeComboBox.Items.Count; i++)
                    {
                        // Selects the custom entry and restores the typed code.
                        // customProjCodeTextBox becomes visible through
                        // projCodeComboBox_SelectedIndexChanged.
                        if (projCodeComboBox.Items[i].ToString() ==
                            VeltaLio.ResWrapper.GetString("00005.CustomProjCode"))
                        {
                            projCodeComboBox.SelectedIndex = i;
                            customProjCodeTextBox.Text = sProjCode;
                        }
                    }
                }
                else if (sProjCodeType == "list")
                {
                    // from the config setting
                    for (int i = 0; i < projCodeComboBox.Items.Count; i++)
                    {
                        if (projCodeComboBox.Items[i].ToString() == sProjCode)
                        {
                            projCodeComboBox.SelectedIndex = i;
                        }
                    }
                }
                else
                {
                    // no preference - select no project code
                    for (int i = 0; i < projCodeComboBox.Items.Count; i++)
                    {
                        if (projCodeComboBox.Items[i].ToString() ==
                            VeltaLio.ResWrapper.GetString("00005.NoProjCode"))
                            projCodeComboBox.SelectedIndex = i;
                    }
                }
            }

            // load widgets
            userNameTextBox.Focus();
            mTitleBar.bDontClose = true;

            // Set last, so OnResize calls the title bar align methods only after the buttons have
            // been initialised above.
            bFormCreated = true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Creates and parents the controls and records each design rectangle. The chained
        /// assignment stores the same Rectangle both as Bounds and in ControlInitalRegion. It then
        /// sets the resource texts, the length limits, the handlers, DPI auto-scaling and the
        /// 240x294 client size, and hooks Resize and Closed.
        /// </summary>
        private void MyInitializeComponent()
        {
            // 
            // loginInformationForm
            // 
            this.userNameTextBox = new System.Windows.Forms.TextBox();
            this.domainComboBox = new System.Windows.Forms.ComboBox();
            this.domainTextBox = new System.Windows.Forms.TextBox();
            this.projCodeComboBox = new System.Windows.Forms.ComboBox();
            this.customProjCodeTextBox = new System.Windows.Forms.TextBox();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.savePasswordCheckBox = new System.Windows.Forms.CheckBox();
            this.userNameLabel = new System.Windows.Forms.Label();
            this.domainLabel = new System.Windows.Forms.Label();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.projCodeLabel = new System.Windows.Forms.Label();
            this.customProjCodeLabel = new System.Windows.Forms.Label();
            this.customDomainLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // userNameTextBox		
            // 
            this.userNameTextBox.Parent = this;
            // 
            // domainComboBox	
            // 
            this.domainComboBox.Parent = this;
            // 
            // domainTextBox		
            // 
            this.domainTextBox.Parent = this;
            // 
            // projCodeComboBox	
            // 
            this.projCodeComboBox.Parent = this;
            // 
            // customProjCodeTextBox	
            // 
            this.customProjCodeTextBox.Parent = this;
            // 
            // passwordTextBox		
            // 
            this.passwordTextBox.Parent = this;
            // 
            // savePasswordCheckBox	
            // 
            this.savePasswordCheckBox.Parent = this;
            // 
            // userNameLabel	
            // 
            this.userNameLabel.Parent = this;
            // 
            // domainLabel			
            // 
            this.domainLabel.Parent = this;
            // 
            // passwordLabel		
            // 
            this.passwordLabel.Parent = this;
            // 
            // projCodeLabel		
            // 
            this.projCodeLabel.Parent = this;
            // 
            // customProjCodeLabel	
            // 
            this.customProjCodeLabel.Parent = this;
            // 
            // customDomainLabel	
            // 
            this.customDomainLabel.Parent = this;

            //User name label location

            this.ControlInitalRegion[userNameLabel] = this.userNameLabel.Bounds = new Rectangle(1, 53, 100, 21);
            this.ControlInitalRegion[domainLabel] = this.domainLabel.Bounds = new Rectangle(1, 80, 100, 21);
            this.ControlInitalRegion[customDomainLabel] = this.customDomainLabel.Bounds = new Rectangle(1, 108, 100, 21);
            this.ControlInitalRegion[projCodeLabel] = this.projCodeLabel.Bounds = new Rectangle(1, 135, 100, 21);
            this.ControlInitalRegion[customProjCodeLabel] = this.customProjCodeLabel.Bounds = new Rectangle(1, 163, 100, 21);
            this.ControlInitalRegion[passwordLabel] = this.passwordLabel.Bounds = new Rectangle(1, 190, 100, 21);

            this.ControlInitalRegion[this.userNameTextBox] = this.userNameTextBox.Bounds = new Rectangle(104, 53, 124, 21);
            this.ControlInitalRegion[this.domainComboBox] = this.domainComboBox.Bounds = new Rectangle(104, 80, 124, 22);
            this.ControlInitalRegion[this.domainTextBox] = this.domainTextBox.Bounds = new Rectangle(104, 108, 124, 21);

            this.ControlInitalRegion[this.projCodeComboBox] = this.projCodeComboBox.Bounds = new Rectangle(104, 135, 124, 22);
            this.ControlInitalRegion[this.customProjCodeTextBox] = this.customProjCodeTextBox.Bounds = new Rectangle(104, 163, 124, 21);
            // 
            // passwordTextBox		
            // 
            this.ControlInitalRegion[passwordTextBox] = this.passwordTextBox.Bounds = new Rectangle(104, 190, 130, 21);
            // 
            // savePasswordCheckBox	
            // 
            this.ControlInitalRegion[savePasswordCheckBox] = this.savePasswordCheckBox.Bounds = new Rectangle(104, 229, 124, 26);

            //
            // labels 
            //
            userNameLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            domainLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            passwordLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            projCodeLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            customProjCodeLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            customDomainLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            // passwordTextBox 
            //
            passwordTextBox.PasswordChar = '*';
            userNameTextBox.MaxLength = 96;

            //
            // userNameLabel 
            //
            userNameLabel.Text = VeltaLio.ResWrapper.GetString("00005.UserName");
            // 
            // domainLabel 
            // 
            domainLabel.Text = VeltaLio.ResWrapper.GetString("00005.Domain");
            // 
            // passwordLabel 
            // 
            passwordLabel.Text = VeltaLio.ResWrapper.GetString("00005.Password");
            // 
            // projCodeLabel 
            // 
            projCodeLabel.Text = VeltaLio.ResWrapper.GetString("00005.ProjCode");
            // 
            // savePasswordCheckBox 
            // 
            savePasswordCheckBox.Text = VeltaLio.ResWrapper.GetString("00005.SavePassword");
            // 
            // customProjCodeLabel 
            // 
            customProjCodeLabel.Text = VeltaLio.ResWrapper.GetString("00005.Custom");
            // 
            // customDomainLabel 
            // 
            customDomainLabel.Text = VeltaLio.ResWrapper.GetString("00005.Custom");
            //
            // userNameTextBox 
            //
            userNameTextBox.Text = "";
            domainTextBox.Text = "";
            domainTextBox.MaxLength = 255;
            customProjCodeTextBox.MaxLength = 16;
            passwordTextBox.MaxLength = 15;

            //
            // projCodeComboBox 
            //
            projCodeComboBox.SelectedIndexChanged +=
                new System.EventHandler(this.projCodeComboBox_SelectedIndexChanged);
            this.domainComboBox.SelectedIndexChanged +=
                new System.EventHandler(this.domainComboBox_SelectedIndexChanged);

            //
            // LoginInformationForm 
            //
            this.ControlBox = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "LoginInformationForm";
            #region QVGA form规格通用部分
            this.AutoScaleDimensions = new System.Drawing.SizeF(96.0F, 96.0F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            ClientSize = new Size((int)nOriginalWidth,
                              (int)nOriginalHeight);
            this.Resize += new EventHandler(OnResize);
            this.Closed += new EventHandler(OnClose);
            #endregion

            this.ResumeLayout(false);
        }


        /// <summary>
        /// Method used to initialize the components required to display the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.userNameLabel = new System.Windows.Forms.Label();
            this.domainLabel = new System.Windows.Forms.Label();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.userNameTextBox = new System.Windows.Forms.TextBox();
            this.domainTextBox = new System.Windows.Forms.TextBox();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.savePasswordCheckBox = new System.Windows.Forms.CheckBox();
            this.projCodeComboBox = new System.Windows.Forms.ComboBox();
            this.projCodeLabel = new System.Windows.Forms.Label();
            this.customProjCodeTextBox = new System.Windows.Forms.TextBox();
            this.customProjCodeLabel = new System.Windows.Forms.Label();
            this.domainComboBox = new System.Windows.Forms.ComboBox();
            this.customDomainLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // userNameLabel
            // 
            this.userNameLabel.Location = new System.Drawing.Point(1, 53);
            this.userNameLabel.Name = "userNameLabel";
            this.userNameLabel.Size = new System.Drawing.Size(100, 21);
            this.userNameLabel.Text = "Benutzerdefiniert";
            this.userNameLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // domainLabel
            // 
            this.domainLabel.Location = new System.Drawing.Point(1, 80);
            this.domainLabel.Name = "domainLabel";
            this.domainLabel.Size = new System.Drawing.Size(100, 21);
            this.domainLabel.Text = "DoMaIn";
            this.domainLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // passwordLabel
            // 
            this.passwordLabel.Location = new System.Drawing.Point(1, 190);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(100, 21);
            this.passwordLabel.Text = "PaSsWoRd";
            this.passwordLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // userNameTextBox
            // 
            this.userNameTextBox.Location = new System.Drawing.Point(104, 53);
            this.userNameTextBox.Name = "userNameTextBox";
            this.userNameTextBox.Size = new System.Drawing.Size(124, 21);
            this.userNameTextBox.TabIndex = 9;
            // 
            // domainTextBox
            // 
            this.domainTextBox.Location = new System.Drawing.Point(104, 108);
            this.domainTextBox.Name = "domainTextBox";
            this.domainTextBox.Size = new System.Drawing.Size(124, 21);
            this.domainTextBox.TabIndex = 8;
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(104, 190);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.PasswordChar = '*';
            this.passwordTextBox.Size = new System.Drawing.Size(124, 21);
            this.passwordTextBox.TabIndex = 7;
            // 
            // savePasswordCheckBox
            // 
            this.savePasswordCheckBox.Location = new System.Drawing.Point(104, 229);
            this.savePasswordCheckBox.Name = "savePasswordCheckBox";
            this.savePasswordCheckBox.Size = new System.Drawing.Size(124, 26);
            this.savePasswordCheckBox.TabIndex = 6;
            this.savePasswordCheckBox.Text = "SaVe PaSsWoRd";
            // 
            // projCodeComboBox
            // 
            this.projCodeComboBox.Location = new System.Drawing.Point(104, 135);
            this.projCodeComboBox.Name = "projCodeComboBox";
            this.projCodeComboBox.Size = new System.Drawing.Size(124, 22);
            this.projCodeComboBox.TabIndex = 5;
            this.projCodeComboBox.SelectedIndexChanged += new System.EventHandler(this.projCodeComboBox_SelectedIndexChanged);
            // 
            // projCodeLabel
            // 
            this.projCodeLabel.Location = new System.Drawing.Point(1, 135);
            this.projCodeLabel.Name = "projCodeLabel";
            this.projCodeLabel.Size = new System.Drawing.Size(100, 21);
            this.projCodeLabel.Text = "PrOjEcT";
            this.projCodeLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // customProjCodeTextBox
            // 
            this.customProjCodeTextBox.Location = new System.Drawing.Point(104, 163);
            this.customProjCodeTextBox.MaxLength = 16;
            this.customProjCodeTextBox.Name = "customProjCodeTextBox";
            this.customProjCodeTextBox.Size = new System.Drawing.Size(124, 21);
            this.customProjCodeTextBox.TabIndex = 3;
            // 
            // customProjCodeLabel
            // 
            this.customProjCodeLabel.Location = new System.Drawing.Point(1, 163);
            this.customProjCodeLabel.Name = "customProjCodeLabel";
            this.customProjCodeLabel.Size = new System.Drawing.Size(100, 21);
            this.customProjCodeLabel.Text = "CuStOm";
            this.customProjCodeLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // domainComboBox
            // 
            this.domainComboBox.Location = new System.Drawing.Point(104, 80);
            this.domainComboBox.Name = "domainComboBox";
            this.domainComboBox.Size = new System.Drawing.Size(124, 22);
            this.domainComboBox.TabIndex = 1;
            this.domainComboBox.SelectedIndexChanged += new System.EventHandler(this.domainComboBox_SelectedIndexChanged);
            // 
            // customDomainLabel
            // 
            this.customDomainLabel.Location = new System.Drawing.Point(1, 108);
            this.customDomainLabel.Name = "customDomainLabel";
            this.customDomainLabel.Size = new System.Drawing.Size(100, 21);
            this.customDomainLabel.Text = "CuStOm";
            this.customDomainLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // LoginInformationForm
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.ControlBox = false;
            this.Controls.Add(this.customDomainLabel);
            this.Controls.Add(this.domainComboBox);
            this.Controls.Add(this.customProjCodeLabel);
            this.Controls.Add(this.customProjCodeTextBox);
            this.Controls.Add(this.projCodeLabel);
            this.Controls.Add(this.projCodeComboBox);
            this.Controls.Add(this.savePasswordCheckBox);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.domainTextBox);
            this.Controls.Add(this.userNameTextBox);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.domainLabel);
            this.Controls.Add(this.userNameLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoginInformationForm";
            this.Text = "LoginInformationForm";
            this.ResumeLayout(false);
        }

        #endregion

        #region Event Handler

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // The title bar is painted first; base.OnPaint then raises the Paint event.
            mTitleBar.OnPaint(e);
            base.OnPaint(e);
        }

        private void helpBtn_Click(object sender, EventArgs e)
        {
            HelpWrapper.DoHelp("LoginInformationForm");
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            // Setting DialogResult ends a dialog shown with ShowDialog; no preferences are written
            // on this path.
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// The checks run in order and write preferences as they go. An early return on an empty
        /// password therefore leaves the domain and UserName already saved.
        /// </summary>
        private void okBtn_Click(object sender, EventArgs e)
        {
            // check proper input
            if (userNameTextBox.Text == "")
            {
                taltaFen.AppHelpers.ErrorAppMessageBox(VeltaLio.ResWrapper.GetString("C0005.UserName"));
                return;
            }

            string theString;
            // A selected domain is saved as type "custom" with the typed name, or as "list" with
            // the item text. The custom match ignores case.
            if (domainComboBox.SelectedIndex >= 0)
            {
                theString = domainComboBox.Items[domainComboBox.SelectedIndex].ToString();
                if (String.Compare(VeltaLio.ResWrapper.GetString("00005.CustomProjCode"),
                                        theString, true) == 0)
                {
                    if ((userNameTextBox.Text != "") && (domainTextBox.Text == ""))
                    {
                        taltaFen.AppHelpers.ErrorAppMessageBox(
                                VeltaLio.ResWrapper.GetString("E0009.DomainEmpty"));
                        return;
                    }
                    soldeTec.sydeTixData.SetUserPrefValue("DomainType", "custom");
                    soldeTec.sydeTixData.SetUserPrefValue("DomainName", domainTextBox.Text);
                }
                else
                {
                    soldeTec.sydeTixData.SetUserPrefValue("DomainType", "list");
                    soldeTec.sydeTixData.SetUserPrefValue("DomainName", theString);
                }
            }
            else if (mDomainList != null)
            {
                // Reached only when the list exists but nothing is selected; a hidden domain list
                // writes no domain preferences.
                taltaFen.AppHelpers.ErrorAppMessageBox(VeltaLio.ResWrapper.GetString("C0004.SelectDomain"));
                return;
            }

            soldeTec.sydeTixData.SetUserPrefValue("UserName", userNameTextBox.Text);
            if ("" == passwordTextBox.Text)
            {
                taltaFen.AppHelpers.ErrorAppMessageBox(
                    VeltaLio.ResWrapper.GetString("E00010.PasswordEmpty"));
                return;
            }
            // The password is stored whether or not the box is checked; the check state only sets
            // the flag the constructor reads next time.
            soldeTec.sydeTixData.SetUserPrefValue("UserPassword", passwordTextBox.Text);
            if (savePasswordCheckBox.Checked)
            {
                soldeTec.sydeTixData.SetUserPrefValue("LoginInfo.SavePasswordCheck", "true");
            }
            else
            {
                soldeTec.sydeTixData.SetUserPrefValue("LoginInfo.SavePasswordCheck", "false");
            }

            // When the project controls are hidden, the stored ProjCodeType/ProjCode are left
            // unchanged here.
            if (projCodeComboBox.Visible)
            {
                if (projCodeComboBox.SelectedIndex >= 0)
                {
                    theString = projCodeComboBox.Items[projCodeComboBox.SelectedIndex].ToString();
                    // "No project code" clears both preferences, so the next load falls into the
                    // "" branch.
                    if (String.Compare(VeltaLio.ResWrapper.GetString("00005.NoProjCode"),
                                    theString, true) == 0)
                    {
                        // do not save projcode
                        soldeTec.sydeTixData.SetUserPrefValue("ProjCodeType", "");
                        soldeTec.sydeTixData.SetUserPrefValue("ProjCode", "");
                    }
                    else if (String.Compare(VeltaLio.ResWrapper.GetString("00005.CustomProjCode"),
                                        theString, true) == 0)
                    {
                        soldeTec.sydeTixData.SetUserPrefValue("ProjCodeType", "custom");
                        soldeTec.sydeTixData.SetUserPrefValue("ProjCode", customProjCodeTextBox.Text);
                    }
                    else
                    {
                        soldeTec.sydeTixData.SetUserPrefValue("ProjCodeType", "list");
                        soldeTec.sydeTixData.SetUserPrefValue("ProjCode", theString);
                    }
                }
                else
                {
                    // Nothing selected is saved the same way as "no project code".
                    soldeTec.sydeTixData.SetUserPrefValue("ProjCodeType", "");
                    soldeTec.sydeTixData.SetUserPrefValue("ProjCode", "");
                }
            }
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Returns true whenever a list exists. If there is no config list and DomainEditable is
        /// "yes", the list holds only the custom entry; if DomainEditable is not "yes", a null
        /// config list yields false.
        /// </summary>
        private bool populateDomainList()
        {
            this.mDomainList = soldeTec.sydeTixData.GetConfigList("DomainName");
            if (String.Compare(soldeTec.sydeTixData.GetConfigValue("DomainEditable"), "yes", true) == 0)
            {
                if (mDomainList == null)
                    this.mDomainList = new ArrayList();
                mDomainList.Add(VeltaLio.ResWrapper.GetString("00005.CustomProjCode"));
            }
            return mDomainList != null;
        }

        private void domainComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The comparison ignores case. Any entry other than the custom one hides the custom
            // text box and label.
            string sSelectedItem = domainComboBox.Items[domainComboBox.SelectedIndex].ToString();
            if (String.Compare(VeltaLio.ResWrapper.GetString("00005.CustomProjCode"), sSelectedItem, true) == 0)
            {
                //show the custom controls
                this.domainTextBox.Visible = true;
                this.customDomainLabel.Visible = true;
            }
            else
            {
                //hide the custom controls
                this.domainTextBox.Visible = false;
                this.customDomainLabel.Visible = false;
            }
        }

        private bool populateProjList()
        {
            // Comparing with "no" means any other value, including an empty one, goes on to load
            // the list.
            if (String.Compare(sydeTixData.GetConfigValue("ShowProjectCode"), "no", true) == 0)
                return false; // nothing needs to be created

            // For example, config list [P1, P2] with ProjCodeEditable "yes" gives [P1, P2,
            // NoProjCode, Custom]. When editing is not allowed, the list stays [P1, P2] and has no
            // "none" entry.
            mProjList = sydeTixData.GetConfigList("ProjCode");
            if (mProjList == null)
            {
                if (String.Compare(sydeTixData.GetConfigValue("ProjCodeEditable"), "yes", true) == 0)
                {
                    mProjList = new ArrayList();
                    mProjList.Add(VeltaLio.ResWrapper.GetString("00005.NoProjCode"));
                    mProjList.Add(VeltaLio.ResWrapper.GetString("00005.CustomProjCode"));
                    return true;
                }
                else
                {
                    // With no list and no editing, any stored project code is cleared when the
                    // form is built.
                    sydeTixData.SetUserPrefValue("ProjCode", "");
                    return false; // nothing to be displayed
                }
            }
            else
            {
                if (String.Compare(sydeTixData.GetConfigValue("ProjCodeEditable"), "yes", true) == 0)
                {
                    mProjList.Add(VeltaLio.ResWrapper.GetString("00005.NoProjCode"));
                    mProjList.Add(VeltaLio.ResWrapper.GetString("00005.CustomProjCode"));
                }
                return true;
            }
        }

        private void projCodeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Shows the custom project code field only while the custom entry is selected.
            string sSelectedItem = projCodeComboBox.Items[projCodeComboBox.SelectedIndex].ToString();
            if (String.Compare(VeltaLio.ResWrapper.GetString("00005.CustomProjCode"), sSelectedItem, true) == 0)
            {
                //show the custom controls
                this.customProjCodeTextBox.Visible = true;
                this.customProjCodeLabel.Visible = true;
            }
            else
            {
                //hide the custom controls
                this.customProjCodeTextBox.Visible = false;
                this.customProjCodeLabel.Visible = false;
            }
        }

        /// <summary>
        /// The last size the controls were scaled for. Both start at 0, so the first Resize always
        /// scales.
        /// </summary>
        private int lastHeigh = 0;
        private int lastWidth = 0;

        private void OnResize(object sender, EventArgs e)
        {
            if (bFormCreated == true)
            {
                // The title bar realignment runs on every Resize, before the unchanged-size check.
                mTitleBar.AllignHelpButton();
                mTitleBar.AllignCancelButton();
                mTitleBar.AllignOkButton();
            }

            // Returns early when the size has not changed, so the controls are not re-laid out for
            // nothing.
            if (lastHeigh == this.Height && lastWidth == this.Width)
                return;

            lastHeigh = this.Height;
            lastWidth = this.Width;
            // HeightOffset is the screen height outside the working area. For example, screen 320
            // and working area 294 give offset 26, so fRatioHeight = 294 / (294 + 26) ≈ 0.919. A
            // working-area width of 240 gives fRatioWidth 1.0.
            float HeightOffset = Screen.PrimaryScreen.Bounds.Height -
                                 Screen.PrimaryScreen.WorkingArea.Height;
            float fRatioHeight = Screen.PrimaryScreen.WorkingArea.Height / (nOriginalHeight + HeightOffset);
            float fRatioWidth = Screen.PrimaryScreen.WorkingArea.Width / nOriginalWidth;
            // Layout is suspended while all the controls are moved, then resumed once.
            this.SuspendLayout();
            foreach (var item in ControlInitalRegion)
            {
                // Each control gets its design rectangle and the two ratios.
                Device.AlignControl(item.Key, item.Value, fRatioWidth, fRatioHeight);
            }
            this.ResumeLayout();
        }

        private void OnClose(object sender, EventArgs e)
        {
            // Clears the shared flag, so a later Resize before the next constructor finishes skips
            // the title bar realignment.
            bFormCreated = false;
        }
        #endregion
    }
}
