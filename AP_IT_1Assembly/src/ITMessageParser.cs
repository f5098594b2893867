/*
 * Pulls tag=value pairs out of the HTML comments in a gateway response and keeps them in a
 * two-column Tag/Value table. Parse walks the comments one at a time, setITTagValue adds or
 * overwrites one row per tag, and GetITTagValue looks a row up by tag. Rows persist across Parse
 * calls, so one instance collects tags from every response it is given.
 */
using System;
using System.Text.RegularExpressions;
using System.Data;

using VeltaLio;

namespace AP_IT_1Assembly
{
	public class ITMessageParser
	{
		protected string buffer;
		protected string mMessageName;
		protected DataSet mDS;
		protected BaseDataTable mMainDT;
		protected string[] MainDTColumnNames = { "Tag", "Value" }; // Root data.
		protected string kCommentStart = "<!--";
		protected string kCommentEnd = "-->";

		public ITMessageParser()
		{
			mMessageName = "";
			mDS = new DataSet("ITMessageDS");

			mMainDT = new BaseDataTable(false, "ITMessageDT", MainDTColumnNames);

			mDS.Tables.Add(mMainDT);
		}

		public void DebugPrint()
		{
			DebugLogger.SLogLine(this, 10, "ITParseTable");
			foreach(DataRow row in mMainDT.Rows)
			{
				DebugLogger.SLogSuppLine(this, 10, row["Tag"] + " : " + row["Value"] );				
			}
		}

		public string GetITTagValue(string iTag)
		{
			// Single quotes are doubled for the DataTable filter syntax, so the tag it's becomes
			// 'it''s'; a null tag is looked up as empty, and no match returns null.
			string criteria = "Tag = '" + (iTag ?? "").Replace("'", "''") + "'";
			DataRow[] rows = mMainDT.Select(criteria);

			if (rows.Length == 0)
			{
				DebugLogger.SLogLine(this, 1, "End GetITMessageValue (null)");
				return null;
			}
			else
			{
				return (string)rows[0]["Value"];
			}
		}
		
		public bool Parse(string iMessage)
		{
			DebugLogger.SLogLine(this, 1, "Start ITMessageParser.Parse");
			DebugLogger.SLogLine(this, 5, "Msg: " + iMessage);

			bool result = false;

			string commentBody = StringHelpers.GetBracketedString(iMessage, kCommentStart, kCommentEnd);

			// While there are more comments, extract their contents
			// and then strip them from the message 
			while(commentBody != null)
			{
				// Update remaining message by removing the tag we pulled out
				iMessage = StringHelpers.StripToString(iMessage, commentBody);
				DebugLogger.SLogLine(this, 5, "Msg: " + iMessage);

				// Update commentBody by stripping the comment delimiters off it
				commentBody = StringHelpers.StripBracketedString(commentBody, kCommentStart, kCommentEnd);
				DebugLogger.SLogLine(this, 5, "Data: " + commentBody);

				// Splits on = and any whitespace after it, so error= 0 gives error and 0; a
				// comment with no = or with two of them does not give two parts and is skipped.
				string[] tagValuePair = Regex.Split(commentBody, @"=\s*");

				if (tagValuePair.Length == 2)
				{
					setITTagValue(tagValuePair[0], tagValuePair[1]); // Add/override tags in datatable
					// Parse returns true if at least one comment gave a pair.
					result = true;
				}

				// Get the next comment's contents
				commentBody = StringHelpers.GetBracketedString(iMessage, kCommentStart, kCommentEnd);
			}

			DebugLogger.SLogLine(this, 1, "End ITMessageParser.Parse");

			return result;
		}

		/// <summary>
		/// Consumes key from the front of buffer: buffer abcd with key ab leaves cd; a shorter
		/// buffer that is a prefix of key, such as abc against abcd, is emptied and also returns
		/// true; an empty buffer returns false.
		/// </summary>
		protected bool compareBuffer(string key)
		{
			if (buffer.Length > 0)
			{
				if (key.Length <= buffer.Length)
				{
					if (buffer.StartsWith(key))
					{
						buffer = buffer.Substring(key.Length);
						return true;
					}
					else
					{	
						return false;
					}
				}
				else
				{
					if (key.StartsWith(buffer))
					{
						buffer = "";
						return true;
					}
					else
					{	
						return false;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Drops leading whitespace from buffer and reports whether any was removed.
		/// </summary>
		protected bool skipWhitespace()
		{
			bool result = false;
			while ((buffer.Length > 0) && (Char.IsWhiteSpace(buffer[0])))
			{
				buffer = buffer.Substring(1);
				result = true;
			}

			return result;
		}

		protected void setITTagValue(string iTag, string iValue)
		{
			DebugLogger.SLogLine(this, 1, "Start SetITMessageValue");

			string criteria = "Tag = '" + (iTag ?? "").Replace("'", "''") + "'";

			DataRow[] rows = mMainDT.Select(criteria);

			if (rows.Length == 0)
			{
				DataRow newRow = mMainDT.NewRow();
				// New tags are stored lower-cased, while a matched row keeps its tag and only its
				// value changes.
				newRow["Tag"] = iTag.ToLower();
				newRow["Value"] = iValue;

				mMainDT.Rows.Add(newRow);
			}
			else
			{
				rows[0]["Value"] = iValue;
			}

			// Commits the edits so the table holds no pending row changes.
			mDS.AcceptChanges();
		
			DebugLogger.SLogLine(this, 1, "End SetITMessageValue");
		}
	}
}
