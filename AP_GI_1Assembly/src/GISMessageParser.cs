using System;
using System.Data;
using VeltaLio;

namespace AP_GI_1Assembly
{
    /// <summary>
    /// This class defines a GIS parser object that parses a GIS message (in the XML format) 
    /// into a PPC data structure.
    /// </summary>
    public class GISMessageParser
    {
        /// <summary>
        /// Holds the unparsed rest of the message; every helper consumes from its front, so the
        /// order of calls decides what is read next.
        /// </summary>
        protected string buffer;
        protected string mMessageName;

        /// <summary>
        /// A prefix, not a full tag, so a start tag with attributes such as
        /// "&lt;WISPAccessGatewayParam xmlns=...&gt;" still matches.
        /// </summary>
        protected string kGISStart = "<WISPAccessGatewayParam";
        protected string kGISEnd = "</WISPAccessGatewayParam";
        protected string kCommentStart = "<!--";
        protected string kCommentEnd = "-->";

        // Each DataTable in a DataSet could have a name so we could have multiple dataTables
        // In this case, we have only one table.
        protected DataSet mDS;      // DataSet = Table 1
        protected BaseDataTable mMainDT; // DataTable = Table 1.1
        protected string[] MainDTColumnNames = new string[] { "Tag", "Value" };   // Columns of Table 1.1

        public GISMessageParser()
        {
            mMessageName = "";

            mDS = new DataSet("GISMessageDS");
            // Each row is one Tag/Value pair; a tag appears at most once because setGISTagValue
            // overwrites an existing row.
            mMainDT = new BaseDataTable(false, "GISMessageDT", MainDTColumnNames);
            mDS.Tables.Add(mMainDT);        // add this table to the DataSet
        }

        /// <summary>
        /// Return the message name.
        /// </summary>
        /// <returns></returns>
        public string GetGISMessageName()
        {
            return mMessageName;
        }

        /// <summary>
        /// Print the table tabs.
        /// </summary>
        public void DebugPrint()
        {
            DebugLogger.SLogLine(this, 10, "GISParseTable");
            foreach (DataRow dr in mMainDT.Rows)
            {
                DebugLogger.SLogSuppLine(this, 10, dr["Tag"] + " : " + dr["Value"]);
            }
        }

       /// <summary>
        /// Get GIS message value (dataRow value) by its tag.
        /// </summary>
        /// <param name="iTag">the tag specified in the message</param>
        /// <returns>the value for item iTag</returns>
       public string GetGISTagValue(string iTag)
        {
            // Single quotes are doubled so a tag such as a'b becomes the filter literal 'a''b'
            // instead of ending the string early.
            string sql = "Tag = '" + escapeFilterValue(iTag) + "'";
            DataRow[] rows = mMainDT.Select(sql);
            // No value for the tag
            if (rows.Length == 0)
            {
                DebugLogger.SLogLine(this, (int)DebugLogger.DebugLevel.DEBUG, "End GetGISMessageValue (null)");
                // Null means the tag was absent, while an empty string means a self-closing tag
                // was present.
                return null;
            }
            else
                return (string)rows[0]["Value"];
        }

        /// <summary>
        /// Parse a GIS message to the data table.
        /// </summary>
        /// <param name="iMessage">the GIS message to be parsed</param>
        public bool Parse(string iMessage)
        {

            DebugLogger.SLogLine(this, (int) DebugLogger.DebugLevel.DEBUG, "Start GISMessageParser.Parse");
            DebugLogger.SLogResponseInfo(this, (int)DebugLogger.DebugLevel.TRIVIAL, iMessage);

            // Do sanity checking of the input.
            if (iMessage == null || iMessage == "")
                return false;

            // Set up the actual string to be parsed.
            int startIndex = iMessage.IndexOf(kGISStart);
            if (startIndex < 0)
            {
                return false;
            }
            // Drops everything before the gateway start tag, such as a prolog or an HTML wrapper.
            buffer = iMessage.Substring(startIndex);

            // Start the process of parsing.
            bool finished = false;
            string messageName = "";

            while (!finished && buffer.Length>0)
            {
                // On a match compareBuffer also consumes the start-tag prefix; otherwise the
                // buffer advances one character at a time.
                if (!compareBuffer(kGISStart))
                {
                    buffer = buffer.Substring(1);
                }
                else
                {
                    // We have found a valid start tag for an GIS message.
            
                    // Get past the start tag.
                    skipWhitespace();
                    // Consumes any attributes and the closing '>' of the gateway start tag.
                    skipPastChar('>');

                    // Read in until we hit the end tag.

                    skipInnerspace();

                    // Read in until we get to the "</WISPAccessGatewayParam" substring.  

                    if (!compareBuffer("<"))
                        break;
                    // The first child element's name becomes the message name, and its closing tag
                    // marks the end of the tag loop. The leading '<' has already been consumed.
                    messageName = nextString();
                    if (messageName.Length <= 0)
                        break;

                    mMessageName = messageName;

                    skipWhitespace();
                    if (!compareBuffer(">"))
                        break;

                    skipInnerspace();

                    string endName = "";
                    endName = "</" + messageName;
                    // Each pass reads one child element; text up to the next '<' is passed over.
                    while (buffer.Length > 0 && !compareBuffer(endName))
                    {
                        // Get to the next start tag

                        if (compareBuffer("<"))
                        {
                            // nextString stops at whitespace, '/' or '>', so attributes remain in
                            // the buffer after the tag name.
                            string tag = nextString();
                            if (tag.Length > 0)
                            {
                                // Skip past any attributes and whitespace in front of the value.
                                while (buffer.Length > 0 && buffer[0] != '>' && !buffer.StartsWith("/>"))
                                    buffer = buffer.Substring(1);

                                // Check for a single, open tag.
                                if (compareBuffer("/>"))
                                {
                                    // No value to speak of.
                                    tag = HttpHelpers.StripEscapeChars(tag);
                                    setGISTagValue(tag, "");
                                }
                                else
                                {
                                    // Check for a start tag.
                                    if (compareBuffer(">"))
                                    {
                                        // Found a start tag. Read in until we find 
                                        // the matching end tag.

                                        string value = "";
                                        // The loop ends as soon as any text or CDATA is gathered,
                                        // so only the first text run or CDATA block before the
                                        // next '<' forms the value. "</" is consumed here when it
                                        // matches.
                                        while (buffer.Length > 0 && !compareBuffer("</") && (value == ""))
                                        {
                                            // Check for embedded XML tags, and gather
                                            // up the result if so.
                                            string s = stringToChar('<');
                                            // stringToChar does not consume the '<', so the CDATA
                                            // check below still sees it.
                                            if (s.Length > 0)
                                            {
                                                s = HttpHelpers.StripEscapeChars(s);
                                                value += s;
                                            }

                                            // Treat a CDATA specially.
                                            if (compareBuffer("<![CDATA["))
                                            {
                                                // "<![CDATA[" was consumed by compareBuffer, so the
                                                // value is the CDATA content up to the first ']'. A
                                                // ']' inside the content therefore truncates the
                                                // value.
                                                s = stringToChar(']');
                                                value += s;
                                                // Moves past the "]]>" that closes the CDATA
                                                // section.
                                                skipPastChar('>');
                                            }
                                            // A nested element: its start tag is skipped below.
                                            else if (s.Length == 0)
                                                break;
                                        }

                                        // An empty element such as "<Tag></Tag>" stores no row at
                                        // all, unlike "<Tag/>".
                                        if (value.Length > 0)
                                            setGISTagValue(tag, value);

                                        // Moves past the rest of the closing tag, such as "Tag>"
                                        // after "</" was consumed.
                                        skipPastChar('>');
                                    }
                                }
                            }
                        }
                        else
                            stringToChar('<');

                        skipInnerspace();
                    }

                    // endName lacks the '>', so it must be consumed here before the gateway end
                    // tag can be checked.
                    if (compareBuffer(">"))
                    {
                        skipInnerspace();

                        if (compareBuffer(kGISEnd))
                        {
                            // We're finished.
                            finished = true;
                        }
                    }
                }
            }

            DebugLogger.SLogLine(this, (int)DebugLogger.DebugLevel.DEBUG, "End GISMessageParser.Parse");

            // True only when the closing gateway tag was reached; rows stored before a failure
            // remain in the table.
            return finished;
        }

        ///////////////////////////////////////////////////////////////////////
        //
        // Utility Functions
        //
        ///////////////////////////////////////////////////////////////////////

        /// <summary>
        /// This method compares a key to the current buffer.
        /// If the buffer begins with the key, that portion of the buffer is
        /// cut off, and we return true.
        /// </summary>
        /// <param name="key">key to be compared to buffer</param>
        /// <returns>whether the key is in the buffer</returns>
        protected bool compareBuffer(string key)
        {
            // Returning false on an empty buffer lets callers' loops end without matching a key
            // against nothing.
            if (buffer.Length <= 0)
                return false;

            if (key.Length <= buffer.Length)
            {
                if (buffer.StartsWith(key))
                {
                    buffer = buffer.Substring(key.Length);
                    return true;
                }
            }
            else
            {
                // The buffer is shorter than the key.
                // Check the other direction, now.
                if (key.StartsWith(buffer))
                {
                    // Since we know we've hit the end, return true.
                    buffer = "";
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Skip whitespace in the buffer.
        /// </summary>
        /// <returns>true if we skipped any whitespace</returns>
        protected bool skipWhitespace()
        {
            bool skipped = false;

            while (buffer.Length > 0 && Char.IsWhiteSpace(buffer[0]))
            {
                buffer = buffer.Substring(1);
                skipped = true;
            }

            return skipped;
        }

        /// <summary>
        /// Skip whitespace and comments in the buffer.
        /// </summary>
        protected void skipInnerspace()
        {
            bool skipped = false;

            // This repeats because comments and whitespace can alternate any number of times. An
            // unterminated comment consumes the rest of the buffer.
            do
            {
                skipped = false;

                // Check for a comment.
                if (compareBuffer(kCommentStart))
                {
                    skipped = true;

                    while (buffer.Length > 0 && !compareBuffer(kCommentEnd))
                    {
                        buffer = buffer.Substring(1);
                    }
                }

                if (skipWhitespace()) skipped = true;
            }
            while (skipped && buffer.Length > 0);
        }

        /// <summary>
        /// Read past the first instance of the given character.
        /// </summary>
        /// <param name="key">the char to skip past</param>
        protected void skipPastChar(char key)
        {
            if (buffer.Length <= 0)
                return;
            // If the character never appears, the whole buffer is consumed.
            while (buffer.Length > 0 && buffer[0] != key)
            {
                buffer = buffer.Substring(1);
            }
            if (buffer.Length > 0)
                buffer = buffer.Substring(1);
        }


        /// <summary>
        /// Grab the next input string from the buffer.
        /// </summary>
        /// <returns>the next input string in the buffer</returns>
        protected string nextString()
        {
            int i = 0;
            while (buffer.Length-i > 0 && !Char.IsWhiteSpace(buffer[i]) && buffer[i] != '/' && buffer[i] != '>')
            {
                i++;
            }
            // An empty return means the buffer was empty or started with whitespace, '/' or
            // '>'; nothing is consumed in that case.
            if (i == 0)
                return "";

            string val = buffer.Substring(0, i);
            buffer = buffer.Substring(i);
            return val;
        }


        /// <summary>
        /// Grab the next input string from the buffer,
        /// up until we find the given character.
        /// </summary>
        /// <param name="key">the character to go to in the buffer</param>
        /// <returns>the next input string until the found character</returns>
        protected string stringToChar(char key)
        {
            int i = 0;
            while (buffer.Length - i > 0 && buffer[i] != key)
            {
                i++;
            }
            // The key itself is left in the buffer; an empty return also results when the buffer
            // already starts with the key.
            if (i == 0)
                return "";

            string val = buffer.Substring(0, i);
            buffer = buffer.Substring(i);
            return val;
        }

        /// <summary>
        /// Set the value of a TAG in the GIS Main Table (Table 1.1).
        /// </summary>
        /// <param name="iTag">The tag/key in Table .1</param>
        /// <param name="iValue">Th value of the tag</param>
        protected void setGISTagValue(string iTag, string iValue)
        {
            DebugLogger.SLogLine(this, (int)DebugLogger.DebugLevel.DEBUG, "Start SetGISMessageValue");

            // Check for matching values.
            string sql = "Tag = '" + escapeFilterValue(iTag) + "'";
            DataRow[] rows = mMainDT.Select(sql);
            
            // No value for the tag
            if (rows.Length == 0)
            {
                DataRow newRow = mMainDT.NewRow();
                // The tag is lowercased only when a row is first inserted; an update keeps the
                // stored tag and replaces the value, so the last duplicate wins.
                newRow["Tag"] = iTag.ToLower();
                newRow["Value"] = iValue;
                mMainDT.Rows.Add(newRow);
            }
            else
            {
                rows[0]["Value"] = iValue;
            }
            // Commits the rows so that every row is in the Unchanged state after each set.
            mDS.AcceptChanges();

            DebugLogger.SLogLine(this, (int)DebugLogger.DebugLevel.DEBUG, "End SetGISMessageValue");
        }

        /// <summary>
        /// Escape a value for use inside a quoted DataTable filter literal.
        /// </summary>
        /// <param name="iValue">the value to escape</param>
        /// <returns>the escaped value</returns>
        private static string escapeFilterValue(string iValue)
        {
            // A null tag becomes an empty literal, so the filter matches only a row with an empty
            // tag.
            if (iValue == null)
                return "";
            return iValue.Replace("'", "''");
        }

    }
}
