/*
 * A TextBox that rejects typed characters not in AllowedChars and can force the whole text to
 * upper or lower case. OnKeyPress filters each key and clears mChangeHandled for accepted keys.
 * OnTextChanged then applies the case rule once and sets the flag again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaLio
{
	/// <summary>
	/// Summary description for LimitingTextBox.
	/// </summary>
	public class LimitingTextBox : TextBox
	{
		private string  mAllowedChars;
		private bool    mForceUpper;
		private bool    mForceLower;
		private bool    mCaseInsensitive;

		/// <summary>
		/// Starts false, so the first text change after construction also gets the case rule.
		/// </summary>
		private bool    mChangeHandled = false;


		public string AllowedChars
		{            
			get{return mAllowedChars;}  
			set{mAllowedChars = value;}
		}
	
		public bool ForceUpper
		{            
			get{return mForceUpper;}  
			set{mForceUpper = value;}
		}

		public bool ForceLower
		{            
			get{return mForceLower;}  
			set{mForceLower = value;}
		}

		public bool CaseInsensitive
		{            
			get{return mCaseInsensitive;}  
			set{mCaseInsensitive = value;}
		}

		public LimitingTextBox(): base()
		{
			// An empty set blocks every key except backspace until AllowedChars is assigned. Null
			// turns filtering off.
			mAllowedChars    = "";
			mForceUpper      = false;
			mForceLower      = false;
			mCaseInsensitive = false;
		}

		public LimitingTextBox(TextBox iReplace):base()
		{
			mAllowedChars    = "";
			mForceUpper      = false;
			mForceLower      = false;
			mCaseInsensitive = false;

			this.PasswordChar = iReplace.PasswordChar;
			this.Location = iReplace.Location;
			this.Text = iReplace.Text;
			this.Size = iReplace.Size;

            // The original box is only hidden. This one must still be added to a parent.
            iReplace.Visible = false;
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{		
			if( mAllowedChars == null )
			{
				mChangeHandled = false;
				base.OnKeyPress (e);
				return;
			}

			string checkChars;
			string enteredChar;
			if (mCaseInsensitive)
			{
				checkChars  = mAllowedChars.ToUpper();
				enteredChar = e.KeyChar.ToString().ToUpper();
			}
			else
			{
				checkChars  = mAllowedChars;
				enteredChar = e.KeyChar.ToString();
			}

			// Always handle the backspace
			if (e.KeyChar == (char) 8)
			{
				base.OnKeyPress (e);
				return;
			}

			// Check for the next allowable charater
			if (checkChars.IndexOfAny(enteredChar.ToCharArray()) < 0)
			{
				// Marking the key handled keeps the TextBox from inserting it.
				e.Handled = true;
				return;
			}

			mChangeHandled = false;
			base.OnKeyPress (e);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			if( mChangeHandled == false )
			{
				int currentCursor = this.SelectionStart;
				if( mForceUpper == true )
				{
					// ForceUpper wins when both flags are set. Assigning Text resets the caret, so
					// its old position is restored afterward.
					this.Text = this.Text.ToUpper();
					this.SelectionStart = currentCursor;
				}
				else if( mForceLower == true )
				{
					this.Text = this.Text.ToLower();
					this.SelectionStart = currentCursor;
				}
				mChangeHandled = true;
			}
			base.OnTextChanged (e);
		}
	}
}
