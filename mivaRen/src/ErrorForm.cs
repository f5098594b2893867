/*
 * A modal dialog that shows one error message under a red, localized heading. The caller sets
 * ErrorText and then calls ShowDialog, which moves the text into the box and clears the stored
 * value. The OK button in the title bar clears it as well. A static bFormCreated, set by the
 * constructor and cleared on close, gates the title-bar OK-button alignment on resize.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace mivaRen
{
	public class ErrorForm : System.Windows.Forms.Form
	{
		taltaFen.sydeTixTitleBar mTitleBar;
		private System.Windows.Forms.Label errorTitleLabel;
		private System.Windows.Forms.TextBox errorTextBox;
		private string mErrorText;
		static bool bFormCreated = false;
		public string ErrorText
		{
			get
			{
				return this.mErrorText;
			}
			set
			{
				this.mErrorText = value;
			}
		}

		public ErrorForm()
		{
			InitializeComponent();
			this.Menu = null;
			this.mTitleBar = new taltaFen.sydeTixTitleBar(this);
			this.mTitleBar.initializeTitle(jalsaLor3App.GetProductString(), VeltaLio.ResWrapper.GetString("00015.Error"));
			this.mTitleBar.initializeOkButton(VeltaLio.ResWrapper.GetImage(VeltaLio.ResWrapper.GetString("BG000.OkBtnImage")), new System.EventHandler(this.okBtn_Click));
			this.errorTitleLabel.Text = VeltaLio.ResWrapper.GetString("00015.ErrorTitle01");
			ErrorForm.bFormCreated = true;
		}

		protected override void Dispose(	bool disposing)
		{
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			this.errorTextBox = new System.Windows.Forms.TextBox();
			this.errorTitleLabel = new System.Windows.Forms.Label();

			this.SuspendLayout();
			// 
			// errorTextBox
			// 
			this.errorTextBox.Location = new System.Drawing.Point(12, 108);
			this.errorTextBox.Multiline = true;
			this.errorTextBox.Size = new System.Drawing.Size(220, 120);
			this.errorTextBox.Text = "";
			//
			// errorTitleLabel
			//
			this.errorTitleLabel.Font = new System.Drawing.Font( "Tahoma", 9F, System.Drawing.FontStyle.Bold );
			this.errorTitleLabel.ForeColor = System.Drawing.Color.Red;
			this.errorTitleLabel.Location = new System.Drawing.Point(12, 76);
			this.errorTitleLabel.Size = new System.Drawing.Size(220, 20);
			this.errorTitleLabel.Text = "An ErRoR HaS OcCuRrEd";
			// 
			// ErrorForm
			// 
			this.ClientSize = new System.Drawing.Size(240, 300);
			this.ControlBox = false;
			this.Controls.Add(this.errorTitleLabel);
			this.Controls.Add(this.errorTextBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "ErrorForm";
			this.Resize += new EventHandler(OnResize);
			this.Closed += new System.EventHandler(this.OnClose);
			this.ResumeLayout(false);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			this.mTitleBar.OnPaint(e);
			base.OnPaint(e);
		}

		private void helpBtn_Click(
			object sender, 
			EventArgs e)
		{
		}

		private void cancelBtn_Click(
			object sender, 
			EventArgs e)
		{
			this.mErrorText = null;
		}

		private void okBtn_Click(
			object sender, 
			EventArgs e)
		{
			this.mErrorText = null;
		}

		/// <summary>
		/// This method hides Form.ShowDialog rather than overriding it. The text is copied only
		/// when the call goes through an ErrorForm reference.
		/// </summary>
		public DialogResult ShowDialog()
		{
			this.errorTextBox.Text = this.mErrorText;
			// The stored text is cleared after copying, so the next dialog shows only text that
			// was set again.
			this.mErrorText = null;
			this.Menu = null;
			return base.ShowDialog();
		}


		private void OnResize(object sender, EventArgs e)
		{
			if (bFormCreated)
			{
				mTitleBar.AllignOkButton();
			}
		}
		private void OnClose(object sender, EventArgs e)
		{
			bFormCreated = false;
		}
	}
}
