/*
 * A file-open form that browses one directory at a time. A combo box lists subfolders, with ".."
 * everywhere but the root "\\", and a list box lists files matching Filter. OK returns the chosen
 * name in FileName and the joined path in FilePath. ShowDialog fills both lists from
 * InitialDirectory before showing the form, and picking a folder changes InitialDirectory and
 * refills them. The layout is built in code, and each control's design bounds are recorded so the
 * resize handler can rescale them to the screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace VeltaLio
{
    public class FullOpenFileDialog : Form
    {
        #region private data
        private ComboBox subFolderComboBox;
        private const float nOriginalWidth = 240;
        private const float nOriginalHeight = 294;
        private PictureBox pictureBox1;
        private ListBox fileListBox;
        private Button okBtn;
        private Button cancelBtn;
        private Label currentDirLabel;

        private string[] mDirectories;
        private string[] mFiles;
        public string Filter = "*.*";
        public string InitialDirectory = "\\";
        public string FileName = "";
        public string FilePath = "";
        /// <summary>
        /// Design bounds of each control in the 240x294 layout, kept unscaled so every resize
        /// starts from the originals instead of compounding earlier scaling.
        /// </summary>
        private Dictionary<Control, Rectangle> ControlInitalRegion = new Dictionary<Control, Rectangle>();
        #endregion
        public FullOpenFileDialog()
        {
            MyInitializeComponent();
            this.Menu = null;
        }

        protected override void Dispose(System.Boolean disposing)
        {
            base.Dispose(disposing);
        }

        private void MyInitializeComponent()
        {
            this.SuspendLayout();
            global::System.Resources.ResourceManager resources = new global::System.Resources.ResourceManager(typeof(FullOpenFileDialog));

            this.subFolderComboBox = new System.Windows.Forms.ComboBox();
            this.fileListBox = new System.Windows.Forms.ListBox();
            this.okBtn = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.currentDirLabel = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();

            ControlInitalRegion[subFolderComboBox] = subFolderComboBox.Bounds = new Rectangle(40, 40, 192, 22);
            this.subFolderComboBox.SelectedIndexChanged += new System.EventHandler(this.subFolderComboBox_SelectedIndexChanged);

            ControlInitalRegion[fileListBox] = fileListBox.Bounds = new Rectangle(8, 80, 224, 170);
            this.fileListBox.SelectedIndexChanged += new System.EventHandler(this.fileListBox_SelectedIndexChanged);

            ControlInitalRegion[okBtn] = okBtn.Bounds = new Rectangle(160, 255, 72, 20);
            this.okBtn.Text = "OK";
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);

            ControlInitalRegion[cancelBtn] = cancelBtn.Bounds = new Rectangle(8, 255, 72, 20);
            this.cancelBtn.Text = "Cancel";
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);

            ControlInitalRegion[currentDirLabel] = currentDirLabel.Bounds = new Rectangle(8, 11, 228, 20);

            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            ControlInitalRegion[pictureBox1] = pictureBox1.Bounds = new Rectangle(8, 40, 24, 24);

            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;

            this.ControlBox = false;
            this.pictureBox1.Parent = this;
            this.currentDirLabel.Parent = this;
            this.cancelBtn.Parent = this;
            this.okBtn.Parent = this;
            this.fileListBox.Parent = this;
            this.subFolderComboBox.Parent = this;

            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Open File";
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Resize += new System.EventHandler(FullOpenFileDialog_Resize);
            this.ResumeLayout(false);

        }

        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FullOpenFileDialog));
            this.subFolderComboBox = new System.Windows.Forms.ComboBox();
            this.fileListBox = new System.Windows.Forms.ListBox();
            this.okBtn = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.currentDirLabel = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();

            this.subFolderComboBox.Location = new System.Drawing.Point(40, 40);
            this.subFolderComboBox.Name = "subFolderComboBox";
            this.subFolderComboBox.Size = new System.Drawing.Size(192, 22);
            this.subFolderComboBox.TabIndex = 5;
            this.subFolderComboBox.SelectedIndexChanged += new System.EventHandler(this.subFolderComboBox_SelectedIndexChanged);

            this.fileListBox.Location = new System.Drawing.Point(8, 80);
            this.fileListBox.Name = "fileListBox";
            this.fileListBox.Size = new System.Drawing.Size(224, 170);
            this.fileListBox.TabIndex = 4;
            this.fileListBox.SelectedIndexChanged += new System.EventHandler(this.fileListBox_SelectedIndexChanged);

            this.okBtn.Location = new System.Drawing.Point(160, 255);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new System.Drawing.Size(72, 20);
            this.okBtn.TabIndex = 3;
            this.okBtn.Text = "OK";
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);

            this.cancelBtn.Location = new System.Drawing.Point(8, 255);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(72, 20);
            this.cancelBtn.TabIndex = 2;
            this.cancelBtn.Text = "Cancel";
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);

            this.currentDirLabel.Location = new System.Drawing.Point(8, 11);
            this.currentDirLabel.Name = "currentDirLabel";
            this.currentDirLabel.Size = new System.Drawing.Size(228, 20);

            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(8, 40);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(24, 34);

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.ControlBox = false;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.currentDirLabel);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.fileListBox);
            this.Controls.Add(this.subFolderComboBox);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FullOpenFileDialog";
            this.Text = "Open File";
            this.Resize += new System.EventHandler(this.FullOpenFileDialog_Resize);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Hides Form.ShowDialog so the lists are filled first. A call made through a Form
        /// reference reaches the base method and skips the filling.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            populateFolderComboBox();
            populateFileList();
            return base.ShowDialog();
        }
        public void SetStrings(string iDialogName, string iOKBtnName, string iCancelBtnName)
        {
            this.Text = iDialogName;
            okBtn.Text = iOKBtnName;
            cancelBtn.Text = iCancelBtnName;
        }
        private void cancelBtn_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            // OK is enabled only after a file is selected, so SelectedIndex is non-negative here.
            // FilePath joins the current InitialDirectory with that name through AppendPath.
            FileName = fileListBox.Items[fileListBox.SelectedIndex].ToString();
            FilePath = InitialDirectory;
            FilePath = FileHelpers.AppendPath(FilePath, FileName);
            DialogResult = DialogResult.OK;
        }

        private void subFolderComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Change the InitalDirectory to the currently selected Folder
            // If the path is .. then change the Initial Directory to the parent

            if (subFolderComboBox.SelectedIndex < 0) return;
            // Kept so that when a directory cannot be listed, the catch restores the previous one
            // and refills the lists. An exception thrown during that refill is not caught here.
            string aPreviousDirectory = InitialDirectory;
            string aSubFolder = subFolderComboBox.Items[subFolderComboBox.SelectedIndex].ToString();
            if (aSubFolder == "..")
            {
                InitialDirectory = FileHelpers.GetParent(InitialDirectory);

            }
            else
            {
                InitialDirectory = FileHelpers.AppendPath(InitialDirectory, aSubFolder);
            }
            try
            {
                populateFolderComboBox();
                populateFileList();
            }
            catch (Exception)
            {
                InitialDirectory = aPreviousDirectory;
                populateFolderComboBox();
                populateFileList();
            }
        }

        private bool handleFolderSelect(string iString)
        {
            return true;
        }

        private void populateFolderComboBox()
        {
            currentDirLabel.Text = InitialDirectory;
            subFolderComboBox.Items.Clear();
            // ".." is left out at the root, so the user cannot move above "\\".
            if (InitialDirectory != "\\")
                subFolderComboBox.Items.Add("..");

            mDirectories = Directory.GetDirectories(InitialDirectory);
            foreach (string aPath in mDirectories)
            {
                string aChild = FileHelpers.GetChild(aPath);
                subFolderComboBox.Items.Add(aChild);

            }
            // With no selection, the next pick always raises SelectedIndexChanged, even for an
            // entry that was chosen before. The handler returns early on a negative index.
            subFolderComboBox.SelectedIndex = -1;

        }

        private void populateFileList()
        {
            fileListBox.Items.Clear();
            // Filter is used as a search pattern against file names, so the default "*.*" matches
            // every file.
            mFiles = Directory.GetFiles(this.InitialDirectory, Filter);
            foreach (string aPath in mFiles)
            {
                string aChild = FileHelpers.GetChild(aPath);
                fileListBox.Items.Add(aChild);

            }
            fileListBox.SelectedIndex = -1;
            // Disabled until fileListBox_SelectedIndexChanged sees a real selection, so
            // okBtn_Click always has an index.
            okBtn.Enabled = false;

        }

        private void fileListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (fileListBox.SelectedIndex < 0) return;
            okBtn.Enabled = true;

        }
        private void FullOpenFileDialog_Resize(object sender, EventArgs e)
        {
            // Both scale factors use the primary screen's working area. Y divides the working
            // height by the design height plus the taskbar height, and X divides the working width
            // by the design width. For example, a 320x320 screen with a 26-pixel taskbar has a
            // working height of 294, so Y = 294/320 ≈ 0.92 and X = 320/240 ≈ 1.33.
            float nTaskBarHeight = Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height;

            float nYScaleFactor = Screen.PrimaryScreen.WorkingArea.Height
                / (FullOpenFileDialog.nOriginalHeight + nTaskBarHeight);

            float nXScaleFactor = Screen.PrimaryScreen.WorkingArea.Width
                / FullOpenFileDialog.nOriginalWidth;

            float nFontScaleFactor = nYScaleFactor * (92f / VeltaLio.Device.Resolution);

            this.SuspendLayout();

            foreach (KeyValuePair<Control, Rectangle> ctrl in ControlInitalRegion)
            {
                Device.AlignControl(ctrl.Key, ctrl.Value, nXScaleFactor, nYScaleFactor);
            }
            this.ResumeLayout();

            // Set after layout so the icon matches the combo box's actual height, which may not be
            // the scaled 22.
            pictureBox1.Height = subFolderComboBox.Height;
        }
    }
}
